/*
 * Wraps an Outlook NoteItem, which carries only a body, categories and a creation time. Unlike the
 * other item models, it overrides Init. Init keeps the raw body as OriginalBody and makes Body an
 * HTML-encoded copy with line breaks turned into <br>, optionally prefixed by the field header.
 * OnLoaded then signals either completion or an error text. Notes expose no attachments, and
 * asking for them throws.
 */
using System;
using System.Web;
using ObvoTor.Common;

#region Using Directives
using Microsoft.Office.Interop.Outlook;
using System.Text;
#endregion
namespace ObvoTor.BL.Models
{
    public class OutlookNoteModel:OutlookItemModel
    {
        #region Fields (1)

        private NoteItem _item;
        #endregion Fields

        #region Constructors (1)

        public OutlookNoteModel(NoteItem item)
        {
            LogWrapper.Debug("Creating OutlookNoteModel");
            _item = item;
            CreationTime = item.CreationTime;
            Categories = item.Categories;
            Subject = _item.Subject ?? string.Empty;
            // A note has no start or end, so its subtitle is only the creation time.
            Subtitle = CreationTime.GetValidDateTime();
        }
        #endregion Constructors 

        #region Properties (3)

        public string Categories { get; set; }
        public DateTime CreationTime { get; set; }        
        public override bool IsPlainTextItem
        {
            get { return true; }
        }

        #endregion Properties 

        #region Methods (7)

        // Protected Methods (4) 

        protected override OutlookInspectorWrapper GetInspector()
        {
            return new OutlookInspectorWrapper(_item.GetInspector, Config.DisposeInspector);
        }
        protected override Attachments GetComAttachments()
        {
          // A note has no attachments collection, so a request for one is treated as an invalid
          // operation instead of returning null.
          throw new InvalidOperationException("This item has no attachments");
        }
        protected override void DisposeComItem()
        {
            CommonDispose(_item);
            _item = null;
        }
        // Public Methods (3) 

        public override string GetAuthor()
        {
            return string.Empty;
        }

        public override void Init()
        {
            try
            {
                // Encoding comes first so markup in the note shows as text. For example, "a<b", a
                // line break and "c" end up as "a&lt;b<br>c" after the Replace below.
                string encoded = HttpUtility.HtmlEncode(_item.Body);
                OriginalBody = GetOriginalBody();
                Body = encoded.Replace(Environment.NewLine, "<br>");
                // Fields are prepended only when the Config.AppendFieldsOnInit setting is on.
                if (Config.AppendFieldsOnInit)
                    Body = GetBodyFields() + Body;
                OnLoaded();
            }
            catch(System.Exception ex)
            {
                // Any failure while encoding, reading or building the body is logged with the
                // subject. It is then reported through OnLoaded with an error text instead of a
                // body.
                LogWrapper.Warn("Document body getting error in "+Subject,ex);
                OnLoaded("Document body error");
            }
        }
        protected override string GetOriginalBody()
        {
            try
            {
                if (_isDisposed)
                    return "";
                return _item.Body ?? "";
            }
            catch (System.Exception ex)
            {
                LogWrapper.Error("Unable to get body of note item",ex);
                return "";
            }
        }

        public override string GetBodyFields()
        {
            StringBuilder body = new StringBuilder();        

            // The note header has no subject line; it lists the categories and, when valid, the
            // creation time.
            body.Append(OLStringFormatHelper.MakeBoldFieldString("Categories", Categories));

            if (CreationTime.IsValidDate())
                body.Append(OLStringFormatHelper.MakeBoldFieldString("Creation Time", CreationTime.GetValidDateTime()));

            body.Append("<hr /><br>");
            return body.ToString();
        }

        #endregion Methods 
    }
}
