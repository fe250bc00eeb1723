/*
 * A loading window shows a message, optionally with a cancel button that raises Canceled and then
 * closes the window. Its Dispatched members run reads, text changes and closing on the window's
 * dispatcher thread, so worker threads can drive it.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace ObvoTor.UI
{
	/// <summary>
	/// Interaction logic for LoadingDialog.xaml
	/// </summary>
	public partial class LoadingDialog
	{
        /// <summary>
        /// Invokes synchronously on the dispatcher even when already on its thread, blocking the
        /// caller until IsActive is read.
        /// </summary>
        public bool DispatchedIsActive {
            get
            {
                var result = false;
                this.Dispatcher.Invoke(DispatcherPriority.Normal,new System.Threading.ThreadStart(() =>
                                                                                     {
                                                                                         result = IsActive;
                                                                                     }));
                return result;
            }
        }

	    public event EventHandler Canceled;

		public LoadingDialog(string message)
		{
			InitializeComponent();
			this.MessageTextBlock.Text = message;
            ResizeMode = ResizeMode.NoResize;
		}

	    public LoadingDialog (string message, bool cancelable)
	    {
            InitializeComponent();
	        // The cancel button is made visible only when cancelable is true; otherwise its
	        // visibility is left as built.
	        if (cancelable)
	        {
	            this.CancelButton.Visibility = Visibility.Visible;
	        }
	        this.MessageTextBlock.Text = message;
	        ResizeMode = ResizeMode.NoResize;
	    }

	    public void DispatchedChangeText(string message)
		{
			if (!this.Dispatcher.CheckAccess())
			{
				// Render priority lets the new text appear ahead of lower-priority queued work,
				// and Invoke blocks the worker until the text is set.
				this.Dispatcher.Invoke(DispatcherPriority.Render,
					new System.Threading.ThreadStart(() => this.MessageTextBlock.Text = message));
			}
			else
				this.MessageTextBlock.Text = message;
		}

	    public void DispatchedClose() {
	        if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new System.Threading.ThreadStart(this.Close));
	        }
	        else { this.Close(); }
	    }

	    private void CancelButton_OnClick (object sender, RoutedEventArgs e)
	    {
	        if (this.Canceled != null)
	        {
                this.Canceled(this,EventArgs.Empty);
	        }
	        this.Close();
	    }
	}
}
