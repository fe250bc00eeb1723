using System;

namespace ObvoTor.ViewModels
{
	/// <summary>
	/// View model of CustomDialog; the dialog closes when Close is raised.
	/// </summary>
	public class CustomDialogVM : ViewModelBase
	{
		public event EventHandler Close;
	}
}
