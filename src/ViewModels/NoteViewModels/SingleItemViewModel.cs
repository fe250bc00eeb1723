/*
 * Turns one loaded item into a note that can be sent. The constructor sets the title, subscribes
 * to the sender's finish event and creates an empty attachment list. SafeInit must then be called:
 * it hooks the model's Loaded event and runs the model's Init on the dispatcher. When loading
 * ends, the model's resources become attachments, all of them selected, and the outcome is
 * reported through OnFinishLoading. Clip packs the title, processed content, attachments, inline
 * images and author into one container and passes it to the sender. Dispose unhooks the sender and
 * disposes the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObvoTor.BL.Models;
using System.ComponentModel;
using ObvoTor.BL;
using ObvoTor.BL.Senders;
using System.Windows.Threading;
using ObvoTor.Common;
using ObvoTor.UI;

namespace ObvoTor.ViewModels.NoteViewModels
{
	public class SingleItemViewModel : NoteViewModel, IDataErrorInfo
	{
		private readonly OutlookItemModel _model;

		private String _title;
		public String Title
		{
			get
			{
				return _title;
			}
			set
			{
				// Validation receives the incoming value, so it runs before the field changes. The
				// placeholder flag is raised as well because it is derived from Title.
				UpdateTitleError (value);
				_title = value;
				OnPropertyChanged ("Title");
				OnPropertyChanged ("TitlePlaceholderVisibility");
			}
		}

		public Boolean TitlePlaceholderVisibility
		{
			get
			{
				return String.IsNullOrEmpty (Title);
			}
		}

		public String Subtitle
		{
			get
			{
				return _model.Subtitle;
			}
		}

		protected Boolean? _isSelected = true;
		public virtual Boolean? IsSelected
		{
			get { return _isSelected; }
			set
			{
				_isSelected = value;
				OnPropertyChanged ("IsSelected");
			}
		}

		private AttachmentsViewModel _attachmentsVM;
		public AttachmentsViewModel AttachmentsVM
		{
			get {
				return _attachmentsVM;
			}
			set {
				_attachmentsVM = value;
				OnPropertyChanged ("AttachmentsVM");
			}
		}

		private Dispatcher _dispatcher;

		/// <summary>
		/// Holds the load failure message so that OnFinishLoading can report it.
		/// </summary>
		private String _modelError = "";

		public SingleItemViewModel (INoteSender sender, OutlookItemModel model) : base (sender)
		{
			_model = model;

			Title = _model.Subject;
			// A subject that is null, empty or only whitespace is replaced by the localized
			// untitled-note text.
			if (Title.IsNullOrWhiteSpace ())
				Title = LocalizationManager.GetLocalisationString ("Str_UntitledNote");

			if (sender != null)
				sender.SendFinished += sender_SendFinished;

			AttachmentsVM = new AttachmentsViewModel ();

			AttachmentsVM.UpdateSelectedAttachments ();

			
			// IsComplete depends on the title validation done above, so bindings are told to read
			// it again.
			OnPropertyChanged ("IsComplete");
		}

		/// <summary>
		/// Attached in SafeInit. It runs once the model reports that loading has finished, whether
		/// it succeeded or not.
		/// </summary>
		private void _model_Loaded (object sender, OperationCompletedEventArgs e)
		{
			OnPropertyChanged ("Content");
			if (!e.Success)
			{
				_modelError = e.Message;
			}

			// Attachments are added only for a loaded model. A failed load reaches OnFinishLoading
			// with no attachments.
			if (_model.IsLoaded)
			{
				// The attachments collection is changed on the stored dispatcher, which SafeInit
				// must have set first.
				Utils.SafeInvoke (_dispatcher, () =>
				{
					foreach (var resource in _model.Resources)
					{
						AttachmentsVM.Attachments.Add (new ItemAttachmentViewModel (resource));
					}
					// Each loaded resource starts out selected before the selection summary is
					// refreshed.
					AttachmentsVM.SelectAllAttachmentsCommand.Execute (null);
					AttachmentsVM.UpdateSelectedAttachments ();
				}, "SingleItemViewModel AddAttachments");
			}

			OnFinishLoading (_model.IsLoaded, _modelError, e.AlertBoxContent);
		}

		private void sender_SendFinished (object sender, OperationCompletedEventArgs e)
		{
			OnFinishSend (e.Success, e.Message);
		}

		public override Boolean IsComplete
		{
			get
			{
				// A note counts as ready only if validation found no errors and the model is
				// loaded.
				return Errors.Count == 0 && _model.IsLoaded;
			}
		}

		public override void SafeInit (Dispatcher dispatcher)
		{
			// The handler is subscribed before Init, so a Loaded event raised during Init still
			// reaches it.
			_model.Loaded += _model_Loaded;
			_dispatcher = dispatcher;
			Utils.SafeInvoke (dispatcher, () =>
				{
					_model.Init ();
				}, "SingleItemViewModel ModelInit");
		}

		public override void Clip (ClipInfoContainer clipData)
		{
			// Without a sender, the clip is only logged and nothing is sent.
			if (NoteSender != null)
			{
				var noteContainer = new ENoteContainer (Title,
											GetProcessedContent (),
											AttachmentsVM.GetAttachments (),
											GetImageResources (),
											GetAuthor());
				NoteSender.SendNote (noteContainer, clipData, false);
			}
			else
				LogWrapper.Warn ("SingleItemViewModel NoteSender is null");
		}

		public virtual String Content
		{
			get
			{
				// The model's own flag decides between the selected part and the whole body. The
				// same choice is made in GetProcessedContent and GetImageResources.
				return _model.IsBodyPartSelected ? _model.SelectedPart : _model.Body;
			}
		}

		public virtual String GetProcessedContent ()
		{
			return _model.IsBodyPartSelected ? _model.GetProcessedSelectedPart () : _model.GetProcessedBody ();
		}

		public virtual IEnumerable<IResource> GetImageResources ()
		{
			return (_model.IsBodyPartSelected ? _model.InlinedSelectedResources : _model.InlinedResources).Cast<IResource> ();
		}

		public override void Dispose ()
		{
			if (NoteSender != null)
				NoteSender.SendFinished -= sender_SendFinished;
			base.Dispose ();
			_model.Dispose ();
		}

		public String GetAuthor ()
		{
			return _model.GetAuthor ();
		}
	}
}
