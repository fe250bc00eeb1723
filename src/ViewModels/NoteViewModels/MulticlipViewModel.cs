using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using ObvoTor.BL;
using ObvoTor.BL.Models;
using ObvoTor.BL.Senders;
using ObvoTor.Common;
using ObvoTor.UI;

namespace ObvoTor.ViewModels.NoteViewModels
{
	/// <summary>
	/// Several items clipped at once, each into its own note under its own title.
	/// </summary>
	public class MulticlipViewModel : NoteViewModel
	{
		private readonly ObservableCollection<MultiClipIconWrapper> _items = new ObservableCollection<MultiClipIconWrapper> ();

		private Dispatcher _dispatcher;
		private int _reportedCount;
		private String _loadError;
		private Boolean _loaded;

		private ClipInfoContainer _clipData;
		private LoadingDialog _loadingDialog;
		private readonly AutoResetEvent _sendDone = new AutoResetEvent (false);
		private Boolean _sendSuccess;
		private volatile Boolean _canceled;
		private int _errorsCount;

		public MulticlipViewModel (INoteSender sender, List<OutlookItemModel> models) : base (sender)
		{
			foreach (var model in models)
				_items.Add (new MultiClipIconWrapper (model));
		}

		public ObservableCollection<MultiClipIconWrapper> Items
		{
			get { return _items; }
		}

		/// <summary>
		/// True once every item has reported and at least one has loaded; items that failed to load
		/// are counted as not clipped.
		/// </summary>
		public override Boolean IsComplete
		{
			get { return _loaded; }
		}

		public override void SafeInit (Dispatcher dispatcher)
		{
			_dispatcher = dispatcher;
			foreach (var item in _items)
			{
				var model = item.Model;
				model.Loaded += model_Loaded;
				Utils.SafeInvoke (dispatcher, () =>
					{
						model.Init ();
					}, "MulticlipViewModel ModelInit");
			}
		}

		/// <summary>
		/// Models report one at a time, on the dispatcher thread; Loaded is raised after the last.
		/// </summary>
		private void model_Loaded (object sender, OperationCompletedEventArgs e)
		{
			if (!e.Success && _loadError == null)
				_loadError = e.Message;
			_reportedCount++;
			if (_reportedCount < _items.Count)
				return;

			_loaded = _items.Any (i => i.Model.IsLoaded);
			OnFinishLoading (_loaded, _loaded ? "" : _loadError, null);
		}

		/// <summary>
		/// Sends the items one after another on a worker thread, with a cancelable progress dialog.
		/// </summary>
		public override void Clip (ClipInfoContainer clipData)
		{
			if (NoteSender == null)
			{
				LogWrapper.Warn ("MulticlipViewModel NoteSender is null");
				return;
			}

			_clipData = clipData;
			_canceled = false;
			_errorsCount = 0;

			Utils.SafeInvoke (_dispatcher, () =>
				{
					_loadingDialog = new LoadingDialog ("", true);
					_loadingDialog.Canceled += loadingDialog_Canceled;
					_loadingDialog.Show ();
				}, "MulticlipViewModel ShowLoadingDialog");

			// STA, because the models hold Outlook COM objects.
			var thread = new Thread (SendItems) { IsBackground = true };
			thread.SetApartmentState (ApartmentState.STA);
			thread.Start ();
		}

		/// <summary>
		/// Each note is sent only after the previous one has finished. An item that did not load
		/// or whose note failed is marked with SendError; a summary is shown when any failed.
		/// </summary>
		private void SendItems ()
		{
			NoteSender.SendFinished += sender_SendFinished;
			try
			{
				for (int i = 0; i < _items.Count; i++)
				{
					if (_canceled)
						break;
					UpdateLoadingDialog (i);

					var item = _items[i];
					var model = item.Model;
					if (!model.IsLoaded)
					{
						MarkFailed (item);
						continue;
					}

					try
					{
						var noteContainer = new ENoteContainer (item.Title,
													model.GetProcessedBody (),
													model.Resources,
													model.InlinedResources,
													model.GetAuthor ());
						NoteSender.SendNote (noteContainer, _clipData, false);
						_sendDone.WaitOne ();
						// A note cut short by Cancel is not counted as failed.
						if (!_sendSuccess && !_canceled)
							MarkFailed (item);
					}
					catch (Exception ex)
					{
						LogWrapper.Error ("MulticlipViewModel SendItems error", ex);
						MarkFailed (item);
					}
				}
			}
			finally
			{
				NoteSender.SendFinished -= sender_SendFinished;
				var dialog = _loadingDialog;
				_loadingDialog = null;
				if (dialog != null)
					dialog.DispatchedClose ();

				String message = "";
				if (_errorsCount > 0)
				{
					message = String.Format ("{0} item{1} haven't been clipped.", _errorsCount, _errorsCount > 1 ? "s" : "");
					Utils.SafeInvoke (_dispatcher, () =>
						{
							MessageWindow.ShowWindow (message);
						}, "MulticlipViewModel ShowErrors");
				}
				OnFinishSend (_errorsCount == 0, message);
			}
		}

		private void MarkFailed (MultiClipIconWrapper item)
		{
			item.SendError = true;
			_errorsCount++;
		}

		private void sender_SendFinished (object sender, OperationCompletedEventArgs e)
		{
			_sendSuccess = e.Success;
			_sendDone.Set ();
		}

		/// <summary>
		/// Stops after the current note; the sender stops waiting for its reply. The dialog closes
		/// itself.
		/// </summary>
		private void loadingDialog_Canceled (object sender, EventArgs e)
		{
			_canceled = true;
			_loadingDialog = null;
			NoteSender.Cancel ();
			_sendDone.Set ();
		}

		/// <summary>
		/// Shows which item is being sent, of how many, and the failures so far.
		/// </summary>
		private void UpdateLoadingDialog (int index)
		{
			var dialog = _loadingDialog;
			if (dialog != null)
			{
				var sb = new StringBuilder ();
				sb.Append (LocalizationManager.GetLocalisationString ("Str_Convertingitem"));
				sb.Append (" ");
				sb.Append (index + 1);
				sb.Append (LocalizationManager.GetLocalisationString ("Str_AttachmentsOf"));
				sb.Append (_items.Count);
				sb.Append (_errorsCount > 0 ? ", " + _errorsCount + " errors" : "");
				dialog.DispatchedChangeText (sb.ToString ());
			}
		}

		public override void Dispose ()
		{
			foreach (var item in _items)
			{
				item.Model.Loaded -= model_Loaded;
				item.Model.Dispose ();
			}
			base.Dispose ();
		}
	}
}
