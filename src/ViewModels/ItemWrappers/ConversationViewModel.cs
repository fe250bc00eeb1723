/*
 * Builds a single note from a mail conversation. It keeps one MailViewModel per message in
 * MailsList, merges their participants and attachments, and joins the selected messages' HTML into
 * one body. The constructor initialises only the starting mail and keeps it as _itemVM. Init later
 * finds the chain of earlier messages, initialises them, and sets up selection and participants.
 * Each message's IsSelected (true, false or null) decides whether GetContent includes it and feeds
 * the three-state IsChecked. UpdateSelectedMail recomputes IsChecked from the list, and the
 * IsChecked setter pushes a definite value down to every message. CleanUpCommand disposes the HTML
 * converters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using ObvoTor.BL.Models;
using ObvoTor.UI;
using Microsoft.Office.Interop.Outlook;
using System.Windows.Input;
using ObvoTor.Common;
using System.Linq;

namespace ObvoTor.ViewModels.ItemWrappers
{
	public class ConversationViewModel : ItemViewModel
	{
		#region private fields
		string _participants;
		MailItem _item;
		MailViewModel _itemVM;
		private Visibility _allMessagesCheckBoxVisibility = Visibility.Collapsed;
		private bool? _isAllChecked = true;
		/// <summary>
		/// Holds each distinct sender and recipient found across all initialised messages. Init
		/// joins their formatted names into Participants.
		/// </summary>
		private readonly List<RecipientModel> _conversationParticipants = new List<RecipientModel>();
		private ICommand _cleanUpCommand;
		#endregion

		#region properties

		public bool LoadStartItemOnly { get; set; }
		public string Participants
		{
			get { return _participants; }
			set { _participants = value; OnPropertyChanged("Participants"); }
		}
		public bool? IsChecked
		{
			get { return this._isAllChecked; }
			// A null value, meaning mixed, only updates the checkbox. True or false is copied to
			// every message.
			set
			{
				this._isAllChecked = value;
				OnPropertyChanged("IsChecked");
				foreach (var msgVM in MailsList)
				{
					if(value.HasValue)
						msgVM.IsSelected = value;
				}
			}
		}

		public Visibility AllMessagesCheckBoxVisibility
		{
			get { return _allMessagesCheckBoxVisibility; }
			set { _allMessagesCheckBoxVisibility = value; OnPropertyChanged("AllMessagesCheckBoxVisibility"); }
		}

		public ObservableCollection<MailViewModel> MailsList { get; set; }

		#endregion

		public ConversationViewModel(MailItem item)
		{
			this._item = item;

			DisposeInspector = false;
			CleanHTML = true; // To be consistent with converted mail itself

			MailsList = new ObservableCollection<MailViewModel>();

			// The next line's MailsList[0] relies on this call having added the start mail before
			// it returns.
			InitMail(null, _item);

			_itemVM = MailsList[0];

			OnPropertyChanged("AllMessagesEnabled");
			OnPropertyChanged("AttachmentsControlEnabled");
		}

		public override bool IsComplete
		{
			get
			{
				// Complete only once loading has finished and no errors were recorded.
				return this.Errors.Count == 0 && this._loaded;
			}
		}

		public override string GetContent()
		{
			LogWrapper.Debug("MailConversationViewModel.GetContent {");
			StringBuilder sb = new StringBuilder();
			foreach (MailViewModel msgVM in MailsList)
			{
				// Null means the message has a partial text selection and still counts as
				// included. Every message after the first is preceded by a horizontal rule.
				if (msgVM.IsSelected == null || msgVM.IsSelected == true)
				{
					if (sb.Length > 0)
						sb.Append("<hr><br>");
					sb.Append(msgVM.GetContent());
					sb.Append("\n");
				}
			}

			LogWrapper.Debug("} MailConversationViewModel.GetContent");
			return sb.ToString();
		}

		public override List<IResource> GetImageResources()
		{
			List<IResource> resources = new List<IResource>();
			// Image resources are gathered from every message, whether or not it is selected.
			foreach (MailViewModel msgVM in MailsList)
			{
				resources.AddRange(msgVM.GetImageResources());
			}

			return resources;
		}

		/// <summary>
		/// Collapses the message selections into one checkbox state. For example, [true, true]
		/// gives true, [true, false] gives null, and any null gives null. An empty list gives
		/// false.
		/// </summary>
		public void UpdateSelectedMail()
		{
			bool hasTrue = false;
			bool hasFalse = false;
			foreach (MailViewModel msgVM in MailsList)
			{
				if (msgVM.IsSelected == true)
					hasTrue = true;
				else if (msgVM.IsSelected == false)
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
			{
				this.IsChecked = null;
			}
			else
			{
				IsChecked = hasTrue;
			}
		}

		public ICommand CleanUpCommand
		{
			get
			{
				return _cleanUpCommand ?? (_cleanUpCommand = new RelayCommand(CleanUp, null));
			}
		}

		private void CleanUp()
		{
			try
			{
				// The conversation's own converter is disposed first. A failure on one message is
				// logged and the loop moves on to the next message.
				if (this._htmlConverter != null)
					this._htmlConverter.Dispose();

				foreach (MailViewModel msgVM in MailsList)
				{
					try
					{
						msgVM.DisposeConverter();
					}
					catch (Exception ex)
					{
						LogWrapper.Error("Unable to clean up temporary files in " + msgVM.Title, ex);
					}
				}
			}
			catch(Exception ex)
			{
				LogWrapper.Error("CleanUp error ", ex);
			}
		}

		#region protected/private methods

		protected override string OriginalItemBody { get { return _item.HTMLBody; } }

		protected override Inspector GetInspector()
		{
			return _item.GetInspector;
		}

		protected override void SaveItem()
		{
			_item.Save();
		}


		protected override Attachments GetAttachments()
		{
			return _item.Attachments;
		}

		protected override string AppendFields(string body)
		{
			// Conversation content comes from GetContent over the messages, so no extra fields are
			// added here.
			return body;
		}

		public override void Init(System.Windows.Threading.Dispatcher dispatcher)
		{
			try
			{
				// Load conversation list
				LogWrapper.Debug("MailConversationViewModel.LoadConversation " + (dispatcher.CheckAccess() ? "sync" : "async"));
				List<MailItem> items = new List<MailItem>();

				// Only newer Outlook versions read the conversation, and not when
				// LoadStartItemOnly is set. Otherwise only the starting mail is used.
				if (!LoadStartItemOnly && Utils.IsNewOutlookVersion())
				{
					items.AddRange(GetConversationEmails(this._item));
				}
				else
				{
					items.Add(_item);
				}

				// Parse each mail
				LogWrapper.Debug("MailConversationViewModel Parsing conversation list");
				foreach (MailItem item in items)
				{
					// The conversation path also contains the starting mail. That mail was already
					// initialised in the constructor, so it is skipped here to avoid adding it
					// twice.
					if (item != _item)
						InitMail(dispatcher, item);
				}

				// Select mails
				if (_itemVM.TextSelected)
				{
					foreach (MailViewModel msgVM in MailsList)
					{
						if (msgVM.TextSelected)
							msgVM.IsSelected = null;
						else
							msgVM.IsSelected = false;
					}
				}

				this.Title = _item.Subject;

				// The all-messages checkbox and the attachment prefixes are shown only when more
				// than one message was loaded.
				if (items.Count > 1)
				{
					this.AllMessagesCheckBoxVisibility = Visibility.Visible;

					Utils.SafeInvoke(dispatcher, () =>
					{
						foreach (ItemAttachmentViewModel attVM in this.AttachmentsVM.Attachments)
						{
							attVM.PreffixVisibility = Visibility.Visible;
						}
					}, "setAttachmentsPreffix");
				}

				// Runs after every message and attachment has been added, so the checkbox states
				// reflect the full list.
				this.AttachmentsVM.UpdateSelectedAttachments();
				this.UpdateSelectedMail();
				Participants = string.Join("; ", _conversationParticipants.Select(item => item.FormattedName).ToArray());
				OnNoteLoaded("");
			}
			catch (Exception ex)
			{
				LogWrapper.Error("MailConversationViewModel init error");
				LogWrapper.Error(ex);
				// A failure still completes loading, but with a localised error message instead of
				// an empty one.
				OnNoteLoaded(LocalizationManager.GetLocalisationString("Str_UnableToLoadConversationError"));
			}
		}

		private void InitMail(Dispatcher dispatcher, MailItem mail)
		{
			MailViewModel mailVM = null;
			Action addMail = () =>
			{
				mailVM = new MailViewModel(mail) {CleanHTML = true, KeepConvertedFiles = true, ParseAttachments = false};
				mailVM.Init(dispatcher);

				MailsList.Add(mailVM);
			};

			Utils.SafeInvoke(dispatcher, addMail, "addMail");

			// Participants
			if (!string.IsNullOrEmpty(mailVM.MailModel.Sender.Name) && !_conversationParticipants.Contains(mailVM.MailModel.Sender))
				_conversationParticipants.Add(mailVM.MailModel.Sender);

			foreach (RecipientModel recipient in mailVM.MailModel.Recipients)
			{
				// An earlier entry with the same name and no address is replaced by this
				// recipient, so the entry that carries an address wins.
				var recipientProxy = _conversationParticipants.Find(m => m.Name == recipient.Name && string.IsNullOrEmpty(m.Address));
				if (recipientProxy != null)
				{
					_conversationParticipants.Remove(recipientProxy);
					_conversationParticipants.Add(recipient);
				}
				else if (!_conversationParticipants.Contains(recipient))
				{
					_conversationParticipants.Add(recipient);
				}
			}

			// Attachments
			IEnumerable<ResourceAttachment> attlist = GetCorrectAttachments(dispatcher, mail, mailVM);

			Action addAttachments = () =>
			{
				foreach (var attModel in attlist)
				{
					// Attachments are pre-selected only for messages without a text selection.
					ItemAttachmentViewModel newAttVM = new ItemAttachmentViewModel(attModel, true) {AttachmentSelected = !mailVM.TextSelected};
					AttachmentsVM.Attachments.Add(newAttVM);
				}
			};

			Utils.SafeInvoke(dispatcher, addAttachments, "addAttachments");
		}

		private IEnumerable<ResourceAttachment> GetCorrectAttachments(Dispatcher dispatcher, MailItem selectedMailItem, MailViewModel mailVM)
		{
			LogWrapper.Debug("MailConversationViewModel GetCorrectAttachments {");
			var result = new List<ResourceAttachment>();
			var attachments = selectedMailItem.Attachments;
			Action collectAttachments = () =>
			{
				foreach (Attachment attachment in attachments)
				{
					// The MAPI content-id property, null when the attachment has none; an
					// attachment whose id appears in the HTML body is an inline image and is
					// skipped here.
					var attCid = MAPIHelper.GetAttachmentCid(attachment);
					LogWrapper.Debug("Attachment " + attachment.DisplayName + " ID=" + (string.IsNullOrEmpty(attCid) ? "empty" : attCid));
					if (string.IsNullOrEmpty(attCid) || !selectedMailItem.HTMLBody.Contains(attCid))
					{
						LogWrapper.Debug("Adding as an attachment");

						// Attachments whose content id does not appear in the HTML body are kept.
						// Equal entries are added only once.
						var att = ResourceAttachment.CreateResourceAttachment(attachment, mailVM.MailModel.Sender.Name, mailVM.MailModel.DateReceived);
						if (att != null && !result.Contains(att))
							result.Add(att);
					}
				}
			};

			if (dispatcher != null)
				dispatcher.Invoke(collectAttachments);
			else
				collectAttachments();

			LogWrapper.Debug("} MailConversationViewModel GetCorrectAttachments");

			return result;
		}

		/// <summary>
		/// Works in two passes. First it flattens every mail in the Outlook conversation tree into
		/// a list, but only when the parent is a Folder whose store has conversations enabled. It
		/// then starts from the selected mail and, on each step, picks the listed mail whose
		/// ConversationIndex is the longest proper prefix of the current index. That mail is added
		/// and becomes the current one. For example, starting at ABC with A and AB listed, the
		/// result is ABC, AB, A: the selected mail first, then its ancestors from nearest to
		/// oldest.
		/// </summary>
		private IEnumerable<MailItem> GetConversationEmails(MailItem selectedMailItem)
		{
			LogWrapper.Debug("MailConversationViewModel Getting conversation list");
			var list = new List<MailItem>();

			string selectedMailIndex = selectedMailItem.ConversationIndex;

			// Process conversation
			Folder parentFolder = selectedMailItem.Parent as Folder;
			if (parentFolder != null)
			{
				Store store = parentFolder.Store;
				if (store.IsConversationEnabled)
				{
					Conversation conversation = selectedMailItem.GetConversation();
					if (conversation != null)
					{
						SimpleItems rootItems = conversation.GetRootItems();

						// Top items
						foreach (var rootItem in rootItems)
						{
							if (rootItem is MailItem)
							{
								list.Add(rootItem as MailItem);
							}
							EnumerateConversation(rootItem, conversation, list);
						}
					}
				}
			}

			// If the conversation could not be read, the list is empty and the result is just the
			// selected mail.
			var path = new List<MailItem> { selectedMailItem };

			string idx;
			while (true)
			{
				MailItem best = null;
				string bestIdx = null;
				foreach (var item in list)
				{

					idx = item.ConversationIndex;
					// As it is a string search we cannot gaurantee 
					// that we have found the LARGEST string index so far
					// as unicode vagaries might make a longer string 'smaller'
					// than a shorter one, but should be close enough.
					// (The problem could be side-stepped by using the index depth check,
					// but the string operations will probably be faster in 
					// virtually all foreseeable cases.)
					if (selectedMailIndex != idx && selectedMailIndex.StartsWith(idx))
						if (string.IsNullOrEmpty(bestIdx) || idx.Length > bestIdx.Length)
						{
							bestIdx = idx;
							best = item;
						}
				}
				if (null == best) return path;
				path.Add(best);
				selectedMailIndex = bestIdx;
			}
		}

		/// <summary>
		/// Walks the tree depth-first, adding each mail child and then its descendants. Children
		/// that are not mail items are skipped along with everything below them.
		/// </summary>
		private void EnumerateConversation(object item, Conversation conversation, List<MailItem> conversationEmails)
		{
			SimpleItems childItems = conversation.GetChildren(item);

			if (childItems.Count > 0)
			{
				foreach (var child in childItems)
				{
					if (child is MailItem)
					{
						conversationEmails.Add(child as MailItem);
						EnumerateConversation(child, conversation, conversationEmails);
					}
				}
			}
		}

		#endregion
	}
}
