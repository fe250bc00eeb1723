using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using ObvoTor.BL;
using ObvoTor.BL.Models;
using ObvoTor.Common;
using ObvoTor.ViewModels.NoteViewModels;

namespace ObvoTor.ViewModels
{
	/// <summary>
	/// The clip window: notebook, tags and comment for the note, an info box, and Clip and Cancel.
	/// </summary>
	public class EvernoteViewModel : ClipperDataViewModelBase
	{
		private readonly NoteViewModel _note;
		private EvernoteNotebook _clipNotebook;
		private Boolean _isClipping;

		/// <summary>
		/// Raised with the notebook's name when the note has reached the clipper.
		/// </summary>
		public event EventHandler<SaveNoteEventArgs> SaveNote;

		public EvernoteViewModel (EvernoteConnector connector, NoteViewModel note, String notebookName, IEnumerable<String> explicitTags)
			: base (connector, notebookName, explicitTags)
		{
			_note = note;
			_note.PropertyChanged += note_PropertyChanged;
			_note.SendFinished += note_SendFinished;

			ClipCommand = new RelayCommand (Clip, CanClip);
		}

		private String _comment = "";
		public String Comment
		{
			get { return _comment; }
			set
			{
				_comment = value;
				OnPropertyChanged ("Comment");
			}
		}

		private String _infoText = "";
		public String InfoText
		{
			get { return _infoText; }
			private set
			{
				_infoText = value;
				OnPropertyChanged ("InfoText");
			}
		}

		private Boolean _isInfoBoxVisible;
		public Boolean IsInfoBoxVisible
		{
			get { return _isInfoBoxVisible; }
			private set
			{
				_isInfoBoxVisible = value;
				OnPropertyChanged ("IsInfoBoxVisible");
			}
		}

		/// <summary>
		/// Enabled when the note is complete, a notebook is chosen and no clip is under way.
		/// </summary>
		public ICommand ClipCommand { get; private set; }

		public void ShowInfoBox (String text)
		{
			RunOnView (() =>
			{
				InfoText = text;
				IsInfoBoxVisible = true;
			}, "EvernoteViewModel ShowInfoBox");
		}

		/// <summary>
		/// Keeps the dispatcher, asks the clipper for notebooks and tags, and starts loading the note
		/// once the window and its loading panel have rendered.
		/// </summary>
		public override void InitViewDispatcher (Dispatcher dispatcher)
		{
			base.InitViewDispatcher (dispatcher);
			SendRequests ();
			dispatcher.BeginInvoke (DispatcherPriority.Background, (Action)(() => _note.SafeInit (dispatcher)));
		}

		/// <summary>
		/// Unsubscribes from the connector and the note, and disposes the note.
		/// </summary>
		public override void Dispose ()
		{
			base.Dispose ();
			_note.PropertyChanged -= note_PropertyChanged;
			_note.SendFinished -= note_SendFinished;
			_note.Dispose ();
		}

		protected override void ShowClipperError (String text)
		{
			base.ShowClipperError (text);
			ShowInfoBox (text);
		}

		private Boolean CanClip ()
		{
			return !_isClipping && SelectedNotebook != null && _note.IsComplete;
		}

		private void Clip ()
		{
			_isClipping = true;
			_clipNotebook = SelectedNotebook;
			var clipInfo = new ClipInfoContainer (_clipNotebook, Tags.ToList (), Comment);
			ThreadPool.QueueUserWorkItem (state =>
			{
				try
				{
					_note.Clip (clipInfo);
				}
				catch (Exception ex)
				{
					LogWrapper.Error ("EvernoteViewModel.Clip error", ex);
					RunOnView (() => ClipFailed (ex.Message), "EvernoteViewModel ClipFailed");
				}
			});
		}

		private void ClipFailed (String message)
		{
			_isClipping = false;
			ShowInfoBox (message);
			CommandManager.InvalidateRequerySuggested ();
		}

		private void note_SendFinished (Object sender, OperationCompletedEventArgs e)
		{
			RunOnView (() =>
			{
				if (e.Success)
				{
					var handler = SaveNote;
					if (handler != null)
						handler (this, new SaveNoteEventArgs (_clipNotebook.Name));
					OnRequestClose ();
				}
				else
					ClipFailed (e.Message);
			}, "EvernoteViewModel SendFinished");
		}

		private void note_PropertyChanged (Object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsComplete")
				RunOnView (CommandManager.InvalidateRequerySuggested, "EvernoteViewModel IsComplete");
		}
	}
}
