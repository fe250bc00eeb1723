using System;
using System.Windows;
using System.Windows.Media;
using ObvoTor.BL.Models;

namespace ObvoTor.ViewModels.NoteViewModels
{
	/// <summary>
	/// One line of the multiclip list: the item, its editable note title, its icon from the icon
	/// sheet and whether its clip failed.
	/// </summary>
	public class MultiClipIconWrapper : ViewModelBase
	{
		private String _title;
		private ImageSource _icon;
		private Boolean _sendError;

		public MultiClipIconWrapper (OutlookItemModel model)
		{
			Model = model;
			_title = model.Subject;
		}

		public OutlookItemModel Model { get; private set; }

		public String Title
		{
			get { return _title; }
			set
			{
				_title = value;
				OnPropertyChanged ("Title");
			}
		}

		public ImageSource Icon
		{
			get { return _icon; }
			set
			{
				_icon = value;
				OnPropertyChanged ("Icon");
			}
		}

		/// <summary>
		/// The 16x16 cell of the icon sheet for the item's kind; the mail icon for other kinds.
		/// </summary>
		public Int32Rect IconRect
		{
			get
			{
				int x = 0;
				if (Model is AppointmentModel || Model is MeetingModel)
					x = 17;
				else if (Model is TaskModel)
					x = 50;
				else if (Model is ContactModel)
					x = 67;
				return new Int32Rect (x, 0, 16, 16);
			}
		}

		public Boolean SendError
		{
			get { return _sendError; }
			set
			{
				_sendError = value;
				OnPropertyChanged ("SendError");
			}
		}
	}
}
