using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using ObvoTor.BL;
using ObvoTor.BL.Models;
using ObvoTor.BL.Senders;
using ObvoTor.Common;

namespace ObvoTor.ViewModels.NoteViewModels
{
	/// <summary>
	/// One note from a mail and its ancestors in the conversation: each mail can be checked, and
	/// the checked ones are joined into the note.
	/// </summary>
	public class ConversationViewModel : NoteViewModel
	{
		private readonly SingleMailViewModel _startMail;
		private readonly ObservableCollection<SingleMailViewModel> _mails = new ObservableCollection<SingleMailViewModel> ();

		private String _title;
		private Boolean? _allSelected = true;

		private int _reportedCount;
		private OperationCompletedEventArgs _firstFailure;
		private Boolean _loaded;

		/// <summary>
		/// The start mail comes first, then, unless loadStartItemOnly, its ancestors from the
		/// nearest up.
		/// </summary>
		public ConversationViewModel (INoteSender sender, MailModel model, Boolean loadStartItemOnly) : base (sender)
		{
			_startMail = new SingleMailViewModel (null, model);
			_mails.Add (_startMail);

			if (!loadStartItemOnly)
			{
				foreach (var mailModel in model.GetConversation ())
					_mails.Add (new SingleMailViewModel (null, mailModel));
			}

			Title = _startMail.Title;

			if (sender != null)
				sender.SendFinished += sender_SendFinished;
		}

		public ObservableCollection<SingleMailViewModel> Mails
		{
			get { return _mails; }
		}

		public String Title
		{
			get { return _title; }
			set
			{
				UpdateTitleError (value);
				_title = value;
				OnPropertyChanged ("Title");
				OnPropertyChanged ("IsComplete");
			}
		}

		/// <summary>
		/// Tri-state: true or false when all mails are, null when mixed or partly selected. Setting
		/// true or false selects or clears every mail; setting null leaves them alone.
		/// </summary>
		public Boolean? AllSelected
		{
			get { return _allSelected; }
			set
			{
				_allSelected = value;
				OnPropertyChanged ("AllSelected");
				if (value.HasValue)
				{
					foreach (var mail in _mails)
						mail.IsSelected = value;
				}
				OnPropertyChanged ("IsComplete");
			}
		}

		public override Boolean IsComplete
		{
			get
			{
				return _loaded && Errors.Count == 0 && _mails.Any (m => m.IsSelected != false);
			}
		}

		/// <summary>
		/// Recomputes AllSelected from the mails: all true gives true, all false gives false, a mix
		/// or any partly selected mail gives null.
		/// </summary>
		public void UpdateSelectedMail ()
		{
			Boolean hasTrue = false;
			Boolean hasFalse = false;
			foreach (var mail in _mails)
			{
				if (mail.IsSelected == true)
					hasTrue = true;
				else if (mail.IsSelected == false)
					hasFalse = true;
				else
				{
					hasTrue = true;
					hasFalse = true;
				}

				if (hasTrue && hasFalse)
					break;
			}
			if (hasTrue && hasFalse)
				AllSelected = null;
			else
				AllSelected = hasTrue;
		}

		public override void SafeInit (Dispatcher dispatcher)
		{
			foreach (var mail in _mails)
			{
				mail.Loaded += mail_Loaded;
				mail.SafeInit (dispatcher);
			}
		}

		/// <summary>
		/// Once every mail has reported: with a selection in the start mail, only the mails with a
		/// selected part stay checked (partly); then Loaded is raised, with the first failure if
		/// any mail failed. Mails report one at a time, on the dispatcher thread.
		/// </summary>
		private void mail_Loaded (object sender, OperationCompletedEventArgs e)
		{
			if (!e.Success && _firstFailure == null)
				_firstFailure = e;
			_reportedCount++;
			if (_reportedCount < _mails.Count)
				return;

			if (_startMail.MailModel.IsBodyPartSelected)
			{
				foreach (var mail in _mails)
				{
					if (mail.MailModel.IsBodyPartSelected)
					{
						// Only the selected part is clipped, so its attachments start unselected.
						mail.IsSelected = null;
						foreach (var attachment in mail.AttachmentsVM.Attachments)
							attachment.IsSelected = false;
					}
					else
						mail.IsSelected = false;
				}
			}
			UpdateSelectedMail ();

			_loaded = _firstFailure == null;
			if (_loaded)
				OnFinishLoading (true, "", null);
			else
				OnFinishLoading (false, _firstFailure.Message, _firstFailure.AlertBoxContent);
		}

		private void sender_SendFinished (object sender, OperationCompletedEventArgs e)
		{
			OnFinishSend (e.Success, e.Message);
		}

		public override void Clip (ClipInfoContainer clipData)
		{
			if (NoteSender != null)
			{
				var selected = _mails.Where (m => m.IsSelected != false).ToList ();
				var noteContainer = new ENoteContainer (Title,
											String.Join ("<hr><br>", selected.Select (m => m.GetProcessedContent ())),
											selected.SelectMany (m => m.AttachmentsVM.GetAttachments ()).ToList (),
											selected.SelectMany (m => m.GetImageResources ()).ToList (),
											_startMail.GetAuthor ());
				NoteSender.SendNote (noteContainer, clipData, false);
			}
			else
				LogWrapper.Warn ("ConversationViewModel NoteSender is null");
		}

		public override void Dispose ()
		{
			if (NoteSender != null)
				NoteSender.SendFinished -= sender_SendFinished;
			foreach (var mail in _mails)
			{
				mail.Loaded -= mail_Loaded;
				mail.Dispose ();
			}
			base.Dispose ();
		}
	}
}
