/*
 * Wraps an Outlook MailItem: the constructor reads the received time, sender, subject and
 * recipients, sorting recipients into To, CC and BCC lists, and the overrides hand the base model
 * the inspector, attachments, body and author. GetOriginalBody always returns HTML, encoding plain
 * text bodies, and GetBodyFields builds a bold header block from the stored fields.
 * GetConversation walks the Outlook conversation to find this mail's ancestors and wraps each one
 * in a new MailModel with the same Config. The COM item stays in _item until DisposeComItem
 * releases it and sets it to null.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using ObvoTor.Common;
using System.Text;
using System.Linq;
using System.Web;

namespace ObvoTor.BL.Models
{
    public class MailModel : OutlookItemModel
    {
        public DateTime DateReceived { get; private set; }

        public DateTime DateSent { get; set; }

        public RecipientModel Sender { get; private set; }

        public List<RecipientModel> Recipients { get; private set; }
        public List<RecipientModel> CC { get; private set; }
        public List<RecipientModel> BCC { get; private set; }

        /// <summary>
        /// The wrapped COM mail item; most members read it without a null check, so they must run
        /// before DisposeComItem.
        /// </summary>
        private MailItem _item;

        public MailModel(MailItem item)
        {
            LogWrapper.Debug("Creating MailModel");

            _item = item;
            DateReceived = _item.ReceivedTime;
            
            Recipients = new List<RecipientModel>();
            CC = new List<RecipientModel>();
            BCC = new List<RecipientModel>();
            // Recipients whose type is none of To, CC or BCC match no case and are not kept.
            foreach (Recipient recipient in _item.Recipients)
            {
                switch ((OlMailRecipientType)recipient.Type)
                {
                    case OlMailRecipientType.olTo:
                        Recipients.Add(new RecipientModel(recipient));
                        break;
                    case OlMailRecipientType.olCC:
                        CC.Add(new RecipientModel(recipient));
                        break;
                    case OlMailRecipientType.olBCC:
                        BCC.Add(new RecipientModel(recipient));
                        break;
                }
            }

            // When the item has no sender address, the current user from ClipperConnect stands in
            // as the sender's address.
            Sender = new RecipientModel(_item.SenderName, string.IsNullOrEmpty(_item.SenderEmailAddress) ? ClipperConnect.GetCurrentUser() : _item.SenderEmailAddress);
            Subject = _item.Subject ?? string.Empty;
            Subtitle = Sender.FormattedName;
        }

        public override bool IsPlainTextItem
        {
            // Only plain text counts; HTML and rich text bodies report false.
            get { return (_item.BodyFormat == OlBodyFormat.olFormatPlain); }
        }

        protected override OutlookInspectorWrapper GetInspector()
        {
            return new OutlookInspectorWrapper(_item.GetInspector, Config.DisposeInspector);
        }

        protected override Attachments GetComAttachments()
        {
            return _item.Attachments;
        }

        protected override void DisposeComItem()
        {
            CommonDispose(_item);
            _item = null;
        }

        public override string GetAuthor()
        {
            // Returns an empty string rather than null when the sender has no formatted name.
            if (!string.IsNullOrEmpty(Sender.FormattedName))
            {
                return Sender.FormattedName;
            }
            return string.Empty;
        }

        protected override string GetOriginalBody()
        {
            try
            {
                // Guards against reading a body from an item that has already been released.
                if (_isDisposed)
                    return "";

                switch (_item.BodyFormat)
                {
                    case OlBodyFormat.olFormatPlain:
                        // Plain text is HTML-encoded and its newlines turned into breaks so it can
                        // be used like the HTML formats; for example "a<b\nc" becomes
                        // "a&lt;b<br/>c".
                        return HttpUtility.HtmlEncode(_item.Body).Replace("\n", "<br/>");
                    case OlBodyFormat.olFormatHTML:
                        return _item.HTMLBody;
                    // Rich text bodies are read through HTMLBody as well, so every supported
                    // format yields HTML.
                    case OlBodyFormat.olFormatRichText:
                        return _item.HTMLBody;
                    default:
                        return "";
                }
            }
            catch (System.Exception exc)
            {
                // A failure to read the body is logged and the method falls through to return an
                // empty string.
                LogWrapper.Error("Unable to get body of mail item", exc);
            }
            return "";
        }

        public override string GetBodyFields()
        {
            StringBuilder strBody = new StringBuilder();

            strBody.Append(OLStringFormatHelper.MakeBoldFieldString("Subject", Subject));
            strBody.Append(OLStringFormatHelper.MakeBoldFieldString("From", Sender.FormattedName));
            strBody.Append(OLStringFormatHelper.MakeBoldFieldString("To", OLStringFormatHelper.FormatRecipientsString(Recipients)));
            strBody.Append(OLStringFormatHelper.MakeBoldFieldString("CC", OLStringFormatHelper.FormatRecipientsString(CC)));
            strBody.Append(OLStringFormatHelper.MakeBoldFieldString("BCC", OLStringFormatHelper.FormatRecipientsString(BCC)));

            strBody.Append(OLStringFormatHelper.MakeBoldFieldString("Date Received", OLStringFormatHelper.GetValidDateTime(DateReceived)));
            // Two breaks separate the header block from whatever text follows it.
            strBody.Append("<br><br>");

            return strBody.ToString();
        }

        public List<MailModel> GetConversation()
        {
            var conversationModels = new List<MailModel>();

            try
            {
                var config = Config;
                // Each ancestor mail is wrapped in a new MailModel that shares this model's
                // Config, read once before the query runs.
                conversationModels.AddRange(GetConversationEmails().Select(item => new MailModel(item) { Config = config }));
            }
            catch (InvalidCastException)
            {
                // InvalidCastException reaches the caller; any other error is logged and the list
                // is returned as it stands.
                throw;
            }
            catch (System.Exception ex)
            {
                LogWrapper.Error("Get conversation error", ex);
            }

            return conversationModels;
        }

        /// <summary>
        /// Gathers every mail in the conversation, then walks upward: each pass picks the collected
        /// mail whose ConversationIndex is the longest proper prefix of the current index, adds it
        /// and makes its index current. With indexes A, AB and ABC and this mail at ABC, the result
        /// is AB then A, nearest parent first.
        /// </summary>
        private IEnumerable<MailItem> GetConversationEmails()
        {
            LogWrapper.Debug("MailModel GetConversationEmails {");
            List<MailItem> resultEmails = new List<MailItem>();
            List<MailItem> mailItems = new List<MailItem>();
            try
            {
                string conversationIndex = _item.ConversationIndex;
                // A parent that is not a Folder, or a store without conversations, leaves
                // mailItems empty, so the loop below ends at once with no results.
                var folder = _item.Parent as Folder;

                if (folder != null && folder.Store.IsConversationEnabled)
                {
                    Conversation conversation = _item.GetConversation();
                    if (conversation != null)
                    {
                        // Root items that are not mail are still searched for mail children.
                        foreach (object item in conversation.GetRootItems())
                        {
                            if (item is MailItem)
                            {
                                mailItems.Add(item as MailItem);
                            }

                            EnumerateConversation(item, conversation, mailItems);
                        }
                    }
                }

                while (true)
                {
                    MailItem itemParent = null;
                    string longestConversationIndex = null;

                    foreach (MailItem item in mailItems)
                    {
                        string itemConversationIndex = item.ConversationIndex;
                        // The inequality check keeps this mail and any copy with the same index
                        // out of its own ancestor list.
                        if (conversationIndex != itemConversationIndex && conversationIndex.StartsWith(itemConversationIndex))
                        {
                            if (string.IsNullOrEmpty(longestConversationIndex) || itemConversationIndex.Length > longestConversationIndex.Length)
                            {
                                longestConversationIndex = itemConversationIndex;
                                itemParent = item;
                            }
                        }
                    }

                    // Each pass makes the current index strictly shorter, so the loop always ends.
                    if (itemParent == null) break;

                    resultEmails.Add(itemParent);
                    conversationIndex = longestConversationIndex;
                }

                LogWrapper.Debug(resultEmails.Count + " items");

            }
            catch (InvalidCastException icexc)
            {
                LogWrapper.Error("Unable to enumerate conversation", icexc);
                throw;
            }
            catch (System.Exception exc)
            {
                LogWrapper.Error("Unable to enumerate conversation", exc);
                // On any other error, all collected conversation mails are returned unfiltered
                // instead of just the ancestors.
                return mailItems;
            }
            LogWrapper.Debug("} MailModel GetConversationEmails");
            return resultEmails;
        }

        /// <summary>
        /// Adds mail children depth-first, each followed by its descendants; unlike roots, a child
        /// that is not mail is neither added nor searched, and a failing GetChildren is logged and
        /// treated as having no children.
        /// </summary>
        private void EnumerateConversation(object item, Conversation conversation, List<MailItem> conversationEmails)
        {
            SimpleItems simpleItems = null;
            try
            {
                simpleItems = conversation.GetChildren(item);
            }
            catch (System.Exception ex)
            {
                LogWrapper.Error("MailModel.EnumerateConversation", ex);
            }

            if (simpleItems != null && simpleItems.Count > 0)
            {
                foreach (object child in simpleItems)
                {
                    if (child is MailItem)
                    {
                        conversationEmails.Add(child as MailItem);
                        EnumerateConversation(child, conversation, conversationEmails);
                    }
                }
            }
        }
    }
}
