using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using ObvoTor.BL;
using ObvoTor.BL.Models;
using ObvoTor.Common;

namespace ObvoTor.ViewModels
{
	/// <summary>
	/// Notebooks and tag suggestions from the clipper plus the chosen tags, shared by the clip and
	/// options windows. Connector replies come on worker threads and are applied on the view's
	/// dispatcher; those that come before InitViewDispatcher are kept until it is called.
	/// </summary>
	public abstract class ClipperDataViewModelBase : ViewModelBase, IDisposable
	{
		private readonly EvernoteConnector _connector;
		private readonly String _notebookName;
		private readonly List<EvernoteTag> _allTags = new List<EvernoteTag> ();
		private readonly HashSet<String> _requestedLinkedTags = new HashSet<String> ();
		private readonly List<Action> _pendingActions = new List<Action> ();
		private readonly Object _dispatcherLock = new Object ();
		private Dispatcher _dispatcher;
		/// <summary>
		/// True while the selection is the first notebook only because the named one has not come yet.
		/// </summary>
		private Boolean _fallbackSelected;

		/// <summary>
		/// Asks the window to close.
		/// </summary>
		public event EventHandler RequestClose;

		protected ClipperDataViewModelBase (EvernoteConnector connector, String notebookName, IEnumerable<String> tags)
		{
			_connector = connector;
			_notebookName = notebookName;

			Notebooks = new ObservableCollection<EvernoteNotebook> ();
			Tags = new ObservableCollection<String> ();
			TagSuggestions = new ObservableCollection<String> ();
			if (tags != null)
				foreach (var tag in tags)
					AddTag (tag);

			CompleteTagCommand = new RelayCommand (CompleteTag);
			RemoveTagCommand = new ParameterCommand (tag => Tags.Remove (tag as String));
			CancelCommand = new RelayCommand (OnRequestClose);

			_connector.EventGetNotebooks += connector_EventGetNotebooks;
			_connector.EventGetTags += connector_EventGetTags;
			_connector.EventGetError += connector_EventGetError;
		}

		/// <summary>
		/// Sorted by each notebook's SortOrder.
		/// </summary>
		public ObservableCollection<EvernoteNotebook> Notebooks { get; private set; }

		private EvernoteNotebook _selectedNotebook;
		public EvernoteNotebook SelectedNotebook
		{
			get { return _selectedNotebook; }
			set { ChangeNotebook (value, false); }
		}

		/// <summary>
		/// The chosen tags.
		/// </summary>
		public ObservableCollection<String> Tags { get; private set; }

		/// <summary>
		/// Names of the clipper's tags that belong to no notebook or to the chosen one.
		/// </summary>
		public ObservableCollection<String> TagSuggestions { get; private set; }

		private String _tagText = "";
		/// <summary>
		/// Text typed in the tag box; CompleteTagCommand turns it into a tag.
		/// </summary>
		public String TagText
		{
			get { return _tagText; }
			set
			{
				_tagText = value;
				OnPropertyChanged ("TagText");
			}
		}

		public ICommand CompleteTagCommand { get; private set; }

		/// <summary>
		/// Takes the tag to remove as parameter.
		/// </summary>
		public ICommand RemoveTagCommand { get; private set; }

		public ICommand CancelCommand { get; private set; }

		/// <summary>
		/// Keeps the dispatcher for all later updates and runs those that came before it.
		/// </summary>
		public virtual void InitViewDispatcher (Dispatcher dispatcher)
		{
			List<Action> pending;
			lock (_dispatcherLock)
			{
				_dispatcher = dispatcher;
				pending = new List<Action> (_pendingActions);
				_pendingActions.Clear ();
			}
			foreach (var action in pending)
				Utils.SafeInvoke (dispatcher, action, "ClipperDataViewModelBase pending update");
		}

		/// <summary>
		/// Unsubscribes from the connector.
		/// </summary>
		public virtual void Dispose ()
		{
			_connector.EventGetNotebooks -= connector_EventGetNotebooks;
			_connector.EventGetTags -= connector_EventGetTags;
			_connector.EventGetError -= connector_EventGetError;
		}

		/// <summary>
		/// Asks the clipper for the personal, business and linked notebooks and the tags, off the UI thread.
		/// </summary>
		protected void SendRequests ()
		{
			ThreadPool.QueueUserWorkItem (state =>
			{
				try
				{
					_connector.GetNotebooks (EvernoteRequest.NotebookType.Personal);
					_connector.GetNotebooks (EvernoteRequest.NotebookType.Business);
					_connector.GetNotebooks (EvernoteRequest.NotebookType.Linked);
					_connector.GeTags ();
				}
				catch (Exception ex)
				{
					LogWrapper.Error ("ClipperDataViewModelBase.SendRequests error", ex);
				}
			});
		}

		/// <summary>
		/// Runs the action on the view's dispatcher, or keeps it until InitViewDispatcher.
		/// </summary>
		protected void RunOnView (Action action, String name)
		{
			lock (_dispatcherLock)
			{
				if (_dispatcher == null)
				{
					_pendingActions.Add (action);
					return;
				}
			}
			Utils.SafeInvoke (_dispatcher, action, name);
		}

		/// <summary>
		/// Shows a clipper error; here it is only logged.
		/// </summary>
		protected virtual void ShowClipperError (String text)
		{
			LogWrapper.Warn ("Clipper error: " + text);
		}

		protected void OnRequestClose ()
		{
			var handler = RequestClose;
			if (handler != null)
				handler (this, EventArgs.Empty);
		}

		/// <summary>
		/// Adds the trimmed tag unless it is empty, already chosen (ignoring case) or over
		/// EvernoteConnector.MaxTagCount.
		/// </summary>
		protected Boolean AddTag (String tag)
		{
			tag = tag == null ? "" : tag.Trim ();
			if (tag.Length == 0 || Tags.Count >= EvernoteConnector.MaxTagCount)
				return false;
			if (Tags.Any (t => String.Equals (t, tag, StringComparison.OrdinalIgnoreCase)))
				return false;
			Tags.Add (tag);
			return true;
		}

		private void CompleteTag ()
		{
			AddTag (TagText);
			TagText = "";
		}

		private void ChangeNotebook (EvernoteNotebook notebook, Boolean fallback)
		{
			_fallbackSelected = fallback;
			if (Equals (_selectedNotebook, notebook))
				return;
			_selectedNotebook = notebook;
			OnPropertyChanged ("SelectedNotebook");

			if (notebook != null && notebook.Linked && _requestedLinkedTags.Add (notebook.Uid))
			{
				var uid = notebook.Uid;
				ThreadPool.QueueUserWorkItem (state =>
				{
					try
					{
						_connector.GetLinkedNotebookTags (uid);
					}
					catch (Exception ex)
					{
						LogWrapper.Error ("ClipperDataViewModelBase.GetLinkedNotebookTags error", ex);
					}
				});
			}
			UpdateTagSuggestions ();
			CommandManager.InvalidateRequerySuggested ();
		}

		private void AddNotebooks (List<EvernoteNotebook> notebooks)
		{
			foreach (var notebook in notebooks)
			{
				if (Notebooks.Contains (notebook))
					continue;
				int index = 0;
				while (index < Notebooks.Count && Notebooks [index].SortOrder.CompareTo (notebook.SortOrder) <= 0)
					index++;
				Notebooks.Insert (index, notebook);
			}

			// The named notebook wins once it comes; until then the first one is chosen.
			if (SelectedNotebook == null || _fallbackSelected)
			{
				var named = Notebooks.FirstOrDefault (n => n.Name == _notebookName);
				if (named != null)
					ChangeNotebook (named, false);
				else if (Notebooks.Count > 0)
					ChangeNotebook (Notebooks [0], true);
			}
		}

		private void AddTags (List<EvernoteTag> tags)
		{
			foreach (var tag in tags)
				if (!_allTags.Contains (tag))
					_allTags.Add (tag);
			UpdateTagSuggestions ();
		}

		private void UpdateTagSuggestions ()
		{
			var uid = SelectedNotebook != null ? SelectedNotebook.Uid : null;
			TagSuggestions.Clear ();
			foreach (var name in _allTags
				.Where (t => t.ParentNotebookUID.Length == 0 || t.ParentNotebookUID == uid)
				.Select (t => t.Name)
				.Distinct (StringComparer.CurrentCultureIgnoreCase)
				.OrderBy (n => n, StringComparer.CurrentCultureIgnoreCase))
			{
				TagSuggestions.Add (name);
			}
		}

		private void connector_EventGetNotebooks (List<EvernoteNotebook> notebooks)
		{
			if (notebooks != null)
				RunOnView (() => AddNotebooks (notebooks), "ClipperDataViewModelBase AddNotebooks");
		}

		private void connector_EventGetTags (List<EvernoteTag> tags)
		{
			if (tags != null)
				RunOnView (() => AddTags (tags), "ClipperDataViewModelBase AddTags");
		}

		private void connector_EventGetError (EvernoteErrorInfoContainer error)
		{
			var text = error.ToString ();
			RunOnView (() => ShowClipperError (text), "ClipperDataViewModelBase ShowClipperError");
		}

		/// <summary>
		/// A command that passes its parameter on; always enabled.
		/// </summary>
		private class ParameterCommand : ICommand
		{
			private readonly Action<Object> _execute;

			public ParameterCommand (Action<Object> execute)
			{
				_execute = execute;
			}

			public event EventHandler CanExecuteChanged
			{
				add { }
				remove { }
			}

			public Boolean CanExecute (Object parameter)
			{
				return true;
			}

			public void Execute (Object parameter)
			{
				_execute (parameter);
			}
		}
	}
}
