using System;

namespace ObvoTor.ViewModels
{
	/// <summary>
	/// View model of CustomDialog; the dialog closes when Close is raised.
	/// </summary>
	public class CustomDialogVM : ViewModelBase
	{
		public event EventHandler Close;

		protected void OnClose ()
		{
			var handler = Close;
			if (handler != null)
				handler (this, EventArgs.Empty);
		}
	}
}
