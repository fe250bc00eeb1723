using System.Windows;
using System.Windows.Controls;

namespace ObvoTor.UI.Modules
{
    /// <summary>
    /// Placeholder shown over a module until its preview is ready: a running progress bar while
    /// loading, a message and a sub-message below it.
    /// </summary>
    public partial class LoadingPanel : UserControl
    {
        public LoadingPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// While true the indeterminate progress bar is shown.
        /// </summary>
        public bool IsLoading
        {
            get { return LoadingProgressBar.Visibility == Visibility.Visible; }
            set { LoadingProgressBar.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string Message
        {
            get { return MessageTextBlock.Text; }
            set { MessageTextBlock.Text = value; }
        }

        public string SubMessage
        {
            get { return SubMessageTextBlock.Text; }
            set { SubMessageTextBlock.Text = value; }
        }
    }
}
