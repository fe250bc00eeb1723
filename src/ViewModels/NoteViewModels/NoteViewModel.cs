using System;
using System.Collections.Generic;
using System.Windows.Threading;
using ObvoTor.BL;
using ObvoTor.BL.Senders;
using ObvoTor.Common;

namespace ObvoTor.ViewModels.NoteViewModels
{
	/// <summary>
	/// Base of the note view models shown in the clip window: loads its items, reports through
	/// Loaded, clips through NoteSender and reports through SendFinished.
	/// </summary>
	public abstract class NoteViewModel : ViewModelBase, IDisposable
	{
		private readonly Dictionary<String, String> _errors = new Dictionary<String, String> ();

		private Boolean _browserScrollEllipsisVisible;

		protected NoteViewModel (INoteSender sender)
		{
			NoteSender = sender;
		}

		public INoteSender NoteSender { get; private set; }

		/// <summary>
		/// Validation errors by property name; any entry keeps the note from being complete.
		/// </summary>
		public Dictionary<String, String> Errors
		{
			get { return _errors; }
		}

		/// <summary>
		/// All current errors, one a line (IDataErrorInfo).
		/// </summary>
		public String Error
		{
			get { return String.Join (Environment.NewLine, Errors.Values); }
		}

		/// <summary>
		/// The error of one property, or null when it has none (IDataErrorInfo).
		/// </summary>
		public String this [String columnName]
		{
			get
			{
				String error;
				return Errors.TryGetValue (columnName, out error) ? error : null;
			}
		}

		/// <summary>
		/// A blank title adds the Title error, which blocks IsComplete; a non-blank one removes it.
		/// </summary>
		protected void UpdateTitleError (String title)
		{
			if (title.IsNullOrWhiteSpace ())
			{
				if (!Errors.ContainsKey ("Title"))
					Errors.Add ("Title", "Title cannot be empty");
			}
			else
				if (Errors.ContainsKey ("Title"))
					Errors.Remove ("Title");
		}

		/// <summary>
		/// True when the preview was cut at its maximal height, so a "..." is shown under it.
		/// </summary>
		public Boolean BrowserScrollEllipsisVisible
		{
			get { return _browserScrollEllipsisVisible; }
			set
			{
				_browserScrollEllipsisVisible = value;
				OnPropertyChanged ("BrowserScrollEllipsisVisible");
			}
		}

		public abstract Boolean IsComplete { get; }

		/// <summary>
		/// Starts loading the items; UI work goes through the dispatcher. Ends with Loaded.
		/// </summary>
		public abstract void SafeInit (Dispatcher dispatcher);

		/// <summary>
		/// Sends the note with the chosen notebook, tags and comment. Ends with SendFinished.
		/// </summary>
		public abstract void Clip (ClipInfoContainer clipData);

		/// <summary>
		/// The sender belongs to this note, so it is disposed with it.
		/// </summary>
		public virtual void Dispose ()
		{
			if (NoteSender != null)
				NoteSender.Dispose ();
		}

		public event EventHandler<OperationCompletedEventArgs> Loaded;

		public event EventHandler<OperationCompletedEventArgs> SendFinished;

		protected void OnFinishLoading (Boolean success, String message, String alertBoxContent)
		{
			var h = Loaded;
			if (h != null)
				h (this, new OperationCompletedEventArgs (success, message, alertBoxContent));
			OnPropertyChanged ("IsComplete");
		}

		protected void OnFinishSend (Boolean success, String message)
		{
			var h = SendFinished;
			if (h != null)
				h (this, new OperationCompletedEventArgs (success, message));
			OnPropertyChanged ("IsComplete");
		}
	}
}
