using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ObvoTor.BL.Models;

namespace ObvoTor.ViewModels
{
	/// <summary>
	/// The attachments of a note; only the selected ones are clipped.
	/// </summary>
	public class AttachmentsViewModel : ViewModelBase
	{
		private readonly ObservableCollection<ItemAttachmentViewModel> _attachments = new ObservableCollection<ItemAttachmentViewModel> ();
		private readonly ICommand _selectAllAttachmentsCommand;

		public AttachmentsViewModel ()
		{
			_selectAllAttachmentsCommand = new RelayCommand (SelectAllAttachments);
		}

		public ObservableCollection<ItemAttachmentViewModel> Attachments
		{
			get { return _attachments; }
		}

		public ICommand SelectAllAttachmentsCommand
		{
			get { return _selectAllAttachmentsCommand; }
		}

		/// <summary>
		/// Tells the view the list or its selection changed.
		/// </summary>
		public void UpdateSelectedAttachments ()
		{
			OnPropertyChanged ("Attachments");
		}

		public IEnumerable<IResource> GetAttachments ()
		{
			return _attachments.Where (a => a.IsSelected).Select (a => (IResource) a.Attachment).ToList ();
		}

		private void SelectAllAttachments ()
		{
			foreach (var attachment in _attachments)
				attachment.IsSelected = true;
		}
	}
}
