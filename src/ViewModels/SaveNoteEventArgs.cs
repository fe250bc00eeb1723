using System;

namespace ObvoTor.ViewModels
{
	/// <summary>
	/// The name of the notebook a note was clipped to.
	/// </summary>
	public class SaveNoteEventArgs : EventArgs
	{
		public SaveNoteEventArgs (String notebook)
		{
			Notebook = notebook;
		}

		public String Notebook { get; private set; }
	}
}
