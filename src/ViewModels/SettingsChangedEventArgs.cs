using System;
using ObvoTor.BL.Models;

namespace ObvoTor.ViewModels
{
	/// <summary>
	/// The settings saved in the options window.
	/// </summary>
	public class SettingsChangedEventArgs : EventArgs
	{
		public SettingsChangedEventArgs (OLClipperSettings settings)
		{
			Settings = settings;
		}

		public OLClipperSettings Settings { get; private set; }
	}
}
