/*
 * Wraps an Outlook JournalItem as an OutlookItemModel. The constructor copies the start, end,
 * type, duration, companies and subject into properties once, so they are a snapshot and do not
 * follow later changes to the item. The overrides give the base class the item's inspector,
 * attachments, raw body and an HTML block of labelled fields. DisposeComItem drops the COM
 * reference, after which only the copied properties stay usable.
 */
using System;
using ObvoTor.Common;

namespace ObvoTor.BL.Models
{
#region Using Directives
  using System.Linq;
  using System.Text;
  using Microsoft.Office.Interop.Outlook; 
#endregion
    public class JournalModel:OutlookItemModel
    {
    #region Fields (1)

    private JournalItem _item;
    #endregion Fields

        #region Constructors (1)

        public JournalModel(JournalItem item)
        {
            LogWrapper.Debug("Creating JournalModel");
            _item = item;
            StartDate = item.Start;
            EndDate = item.End;
            Type = item.Type;
            Duration = item.Duration;
            Companies = item.Companies;
            Subject = _item.Subject ?? string.Empty;
            // Subtitle is built after StartDate and EndDate are set, so it joins the copied dates
            // with a spaced dash.
            Subtitle = StartDate.GetValidDateTime() + " — " + EndDate.GetValidDateTime();
        }
        #endregion Constructors 

        #region Properties (6)

        public string Companies { get; set; }
        public object Duration { get; set; }
        public DateTime EndDate { get; set; }
        public override bool IsPlainTextItem
        {
            get { return true; }
        }
        public DateTime StartDate { get; set; }
        public string Type { get; set; }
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
    // Public Methods (2) 

    public override string GetAuthor()
    {
      return string.Empty;
    }

    protected override string GetOriginalBody()
    {
      try
      {
        // A disposed model answers with an empty body instead of touching the released item. A
        // null body or a COM exception also yields "", so callers never get null.
        if (_isDisposed)
          return "";
        return _item.Body ?? "";
      }
      catch (System.Exception ex)
      {
        LogWrapper.Error("Unable to get body of journal item", ex);
        return "";
      }
    }

    public override string GetBodyFields()
    {
      StringBuilder body = new StringBuilder();

      body.Append(OLStringFormatHelper.MakeBoldFieldString("Subject",Subject));
      if (StartDate.IsValidDate())
        body.Append(OLStringFormatHelper.MakeBoldFieldString("Start date", StartDate.GetValidDateTime()));
      if (EndDate.IsValidDate())
        body.Append(OLStringFormatHelper.MakeBoldFieldString("End date", EndDate.GetValidDateTime()));
      body.Append(OLStringFormatHelper.MakeBoldFieldString("Type", Type));
      // Duration is an object, so concatenation uses its ToString; a value of 30 gives "30
      // minutes".
      body.Append(OLStringFormatHelper.MakeBoldFieldString("Duration", Duration + " minutes"));
      body.Append(OLStringFormatHelper.MakeBoldFieldString("Companies", Companies));
      // The rule and break separate these header fields from the body text that follows them.
      body.Append("<hr /><br>");
      return body.ToString();
    }

    #endregion Methods 
  }
}
