using System;
using System.Linq;
using System.Windows.Input;
using ObvoTor.BL;
using ObvoTor.BL.Models;

namespace ObvoTor.ViewModels
{
	/// <summary>
	/// The options window: default notebook or the last one used, and the explicit tags added to
	/// every clip.
	/// </summary>
	public class SettingsViewModel : ClipperDataViewModelBase
	{
		private readonly OLClipperSettings _settings;

		/// <summary>
		/// Raised by Save with the new settings.
		/// </summary>
		public event EventHandler<SettingsChangedEventArgs> SettingsChanged;

		public SettingsViewModel (EvernoteConnector connector, OLClipperSettings settings)
			: base (connector, settings.NotebookName, settings.ExplicitTags)
		{
			_settings = settings;
			_useLastNotebook = settings.UseLastNotebook;
			_addExplicitTags = settings.AddExplicitTags;

			SaveCommand = new RelayCommand (Save);
		}

		private Boolean _useLastNotebook;
		public Boolean UseLastNotebook
		{
			get { return _useLastNotebook; }
			set
			{
				_useLastNotebook = value;
				OnPropertyChanged ("UseLastNotebook");
			}
		}

		private Boolean _addExplicitTags;
		public Boolean AddExplicitTags
		{
			get { return _addExplicitTags; }
			set
			{
				_addExplicitTags = value;
				OnPropertyChanged ("AddExplicitTags");
			}
		}

		public ICommand SaveCommand { get; private set; }

		/// <summary>
		/// Asks the clipper for notebooks and tags. It may run before InitViewDispatcher.
		/// </summary>
		public void GetEvernoteData ()
		{
			SendRequests ();
		}

		/// <summary>
		/// The stored notebook name is kept when the last notebook is used or none is chosen.
		/// </summary>
		private void Save ()
		{
			var notebookName = UseLastNotebook || SelectedNotebook == null ? _settings.NotebookName : SelectedNotebook.Name;
			var settings = new OLClipperSettings (_settings.UserName, notebookName, UseLastNotebook, AddExplicitTags, Tags.ToList ());
			new TagOLSettingsValidator ().Fix (settings);

			var handler = SettingsChanged;
			if (handler != null)
				handler (this, new SettingsChangedEventArgs (settings));
			OnRequestClose ();
		}
	}
}
