using System;
using System.Windows;
using System.Windows.Interop;

namespace ObvoTor.UI
{
    /// <summary>
    /// A small modal window with a message and an OK button.
    /// </summary>
    public partial class MessageWindow : Window
    {
        private MessageWindow(string message)
        {
            InitializeComponent();
            MessageTextBlock.Text = message;
        }

        /// <summary>
        /// Shows the message modally, owned by the given window handle when it is not zero.
        /// </summary>
        public static void ShowWindow(string message, IntPtr owner = default(IntPtr))
        {
            var window = new MessageWindow(message);
            if (owner != IntPtr.Zero)
            {
                new WindowInteropHelper(window) { Owner = owner };
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            window.ShowDialog();
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
