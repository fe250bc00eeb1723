/*
 * Mail version of the single-item view model. It adds sender and received-date display. It chooses
 * between the whole body and the selected part from IsSelected rather than from the model's flag.
 * Any true or false value means the whole body, and null means the selected part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObvoTor.BL.Models;
using ObvoTor.BL.Senders;
using ObvoTor.Common;

namespace ObvoTor.ViewModels.NoteViewModels
{
	public class SingleMailViewModel : SingleItemViewModel
	{
		private readonly MailModel _mailModel;

		public MailModel MailModel
		{
			get
			{
				return _mailModel;
			}
		}

		public SingleMailViewModel (INoteSender sender, MailModel model)
			: base (sender, model)
		{
			_mailModel = model;
		}

		public override Boolean? IsSelected
		{
			get { return _isSelected; }
			set
			{
				_isSelected = value;
				OnPropertyChanged ("IsSelected");
				// Content depends on IsSelected here, so it is raised as well.
				OnPropertyChanged ("Content");
			}
		}

		public override String Content
		{
			get
			{
				// Example: IsSelected = false has a value, so the whole body is returned. Null
				// returns the selected part.
				return _isSelected.HasValue ? _mailModel.Body : _mailModel.SelectedPart;
			}
		}

		public override String GetProcessedContent ()
		{
			return _isSelected.HasValue ? _mailModel.GetProcessedBody () : _mailModel.GetProcessedSelectedPart ();
		}

		public override IEnumerable<IResource> GetImageResources ()
		{
			return (_isSelected.HasValue ? _mailModel.InlinedResources : _mailModel.InlinedSelectedResources).Cast<IResource> ();
		}

		public String Sender
		{
			get
			{
				return _mailModel.Sender.FormattedName;
			}
		}

		public String DateReceived
		{
			get
			{
				return OLStringFormatHelper.GetValidDateTime (_mailModel.DateReceived);
			}
			
		}

	}
}
