using System;
using ObvoTor.BL.Models;

namespace ObvoTor.ViewModels
{
	/// <summary>
	/// One attachment in the attachment list, with its check box state.
	/// </summary>
	public class ItemAttachmentViewModel : ViewModelBase
	{
		private Boolean _isSelected;

		public ItemAttachmentViewModel (ResourceAttachment attachment)
		{
			Attachment = attachment;
		}

		public ResourceAttachment Attachment { get; private set; }

		public Boolean IsSelected
		{
			get { return _isSelected; }
			set
			{
				_isSelected = value;
				OnPropertyChanged ("IsSelected");
			}
		}

		public String Name
		{
			get { return Attachment.FileName; }
		}
	}
}
