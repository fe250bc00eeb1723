/*
 * Adapts an Outlook distribution list to the item model used for clipping. The constructor reads
 * the list name, every member and the subject up front, and GetBodyFields renders them as bold
 * field rows ending in a rule. The body, attachments and inspector are read from the wrapped COM
 * item until DisposeComItem releases it and clears the reference.
 */
using System.Collections.Generic;
using System.Text;
using ObvoTor.Common;
using Microsoft.Office.Interop.Outlook;

namespace ObvoTor.BL.Models
{
    /// <summary>
    /// Wraps a distribution list; its name and members are read once in the constructor and
    /// listed in the fields table before the notes body.
    /// </summary>
    public class DistributionListModel : OutlookItemModel
    {
        #region Fields (1)

        /// <summary>
        /// The wrapped COM item; it is null once DisposeComItem has run.
        /// </summary>
        private DistListItem _item;

        #endregion Fields

        #region Constructors (1)

        public DistributionListModel(DistListItem item)
        {
            LogWrapper.Debug("Creating DistributionListModel");
            _item = item;
            ListName = item.DLName;
            Members = new List<string>();
            // Members are 1-based, as everywhere in Outlook.
            for (int i = 1; i <= item.MemberCount; i++)
            {
                // For a list of three members the loop runs with i = 1, 2, 3, and Members ends up
                // holding three formatted strings in list order.
                Recipient member = item.GetMember(i);
                Members.Add(new RecipientModel(member).FormattedName);
            }
            // A null subject becomes empty so the Subject row can still be built.
            Subject = _item.Subject ?? string.Empty;
            Subtitle = ListName;
        }

        #endregion Constructors

        #region Properties (3)

        public override bool IsPlainTextItem
        {
            get { return false; }
        }

        public string ListName { get; set; }

        /// <summary>
        /// Each member as "name &lt;address&gt;".
        /// </summary>
        public List<string> Members { get; set; }

        #endregion Properties

        #region Methods (6)

        // Protected Methods (4)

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

        protected override string GetOriginalBody()
        {
            try
            {
                // After disposal the COM item is gone, so empty text is returned instead of
                // touching it; a COM failure while reading Body also yields empty text after
                // logging.
                if (_isDisposed)
                    return "";
                return _item.Body ?? "";
            }
            catch (System.Exception ex)
            {
                LogWrapper.Error("Unable to get body of distribution list item", ex);
                return "";
            }
        }

        // Public Methods (2)

        public override string GetAuthor()
        {
            return string.Empty;
        }

        public override string GetBodyFields()
        {
            StringBuilder body = new StringBuilder();

            body.Append(OLStringFormatHelper.MakeBoldFieldString("Subject", Subject));
            body.Append(OLStringFormatHelper.MakeBoldFieldString("List name", ListName));
            // One row per member.
            foreach (string member in Members)
            {
                body.Append(OLStringFormatHelper.MakeBoldFieldString("Member", member));
            }
            // The rule and line break close the fields; with no members, only the Subject and List
            // name rows come before them.
            body.Append("<hr /><br>");
            return body.ToString();
        }

        #endregion Methods
    }
}
