/*
 * Shows a non-resizable window for a CustomDialogVM and closes it when the view model raises
 * Close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ObvoTor.ViewModels;
using System.Windows.Threading;

namespace ObvoTor.UI
{
    /// <summary>
    /// Interaction logic for CustomDialog.xaml
    /// </summary>
    public partial class CustomDialog : Window
    {
        public CustomDialogVM VM { get; set; }

        public CustomDialog(CustomDialogVM vm)
        {
            VM = vm;
            vm.Close += (s, e) =>
                        {
                            // Invoke marshals Close onto the window's UI thread, so the view model
                            // may raise Close from any thread.
                            Dispatcher.Invoke(new Action(Close), DispatcherPriority.Normal);
                        };
            InitializeComponent();
            // Bindings resolve against the window, reaching view model members through VM.
            DataContext = this;
            ResizeMode = ResizeMode.NoResize;
        }
    }
}
