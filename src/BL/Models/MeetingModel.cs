/*
 * Wraps an Outlook MeetingItem for the OutlookItemModel base. Location, dates, busy status and
 * attendees are read from the meeting's associated appointment, not from the meeting item.
 * Categories, sender, importance and subject come from the meeting item itself. All of these are
 * copied once in the constructor. The overrides supply the inspector, attachments, raw body and an
 * HTML header of labelled fields, and DisposeComItem passes the COM item to CommonDispose and
 * clears the reference.
 */
using System;
using System.Linq;
using System.Text;

using ObvoTor.Common;

#region Using Directives
using Microsoft.Office.Interop.Outlook;

#endregion
namespace ObvoTor.BL.Models
{
  public class MeetingModel:OutlookItemModel
    {
    #region Fields (1)

    private MeetingItem _item;
    #endregion Fields

        #region Constructors (1)

        public MeetingModel(MeetingItem item)
        {
            LogWrapper.Debug("Creating MeetingModel");
            _item = item;

            // Passing false asks Outlook for the appointment without adding the meeting to the
            // calendar. The result can be null.
            AppointmentItem ai = item.GetAssociatedAppointment(false);
            // With no appointment, Location, the attendees and BusyStatus keep their defaults and
            // both dates stay at DateTime.MinValue. Those default dates then flow into Subtitle
            // and into the IsValidDate checks in GetBodyFields.
            if (ai != null)
            {
                Location = ai.Location;
                StartDate = ai.Start;
                EndDate = ai.End;
                BusyStatus = ai.BusyStatus;
                RequiredAttendees = ai.RequiredAttendees;
                OptionalAttendees = ai.OptionalAttendees;
            }
            Categories = item.Categories;
            // Sender is always assigned here, so GetAuthor and GetBodyFields can read
            // Sender.FormattedName without checking Sender for null.
            Sender = new RecipientModel(item.SenderName, item.SenderEmailAddress);               
            Importance = item.Importance;
            Subject = _item.Subject ?? string.Empty;
            Subtitle = StartDate.GetValidDateTime() + " — " + EndDate.GetValidDateTime();
        }
        #endregion Constructors 

        #region Properties (10)

        public OlBusyStatus BusyStatus { get; protected set; }

        public string Categories { get; protected set; }

        public DateTime EndDate { get; protected set; }

        public OlImportance Importance { get; protected set; }

        public override bool IsPlainTextItem
        {
            get { return false; }
        }

        public string Location { get; protected set; }

        public string OptionalAttendees { get; set; }

        public string RequiredAttendees { get; set; }

        public RecipientModel Sender { get; protected set; }

        public DateTime StartDate { get; protected set; }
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
      // Only the formatted name needs guarding; a missing name becomes an empty author.
      return Sender.FormattedName ?? string.Empty;
    }

    protected override string GetOriginalBody()
    {
      try
      {
        // A disposed model and a failing COM read both give "", so the body is never null.
        if (_isDisposed)
          return "";
        return _item.Body ?? "";
      }
      catch (System.Exception ex)
      {
        LogWrapper.Error("Unable to get body of meetingRequest item", ex);
        return "";
      }
    }

       public override string GetBodyFields()
        {
            StringBuilder body = new StringBuilder();

            body.Append(OLStringFormatHelper.MakeBoldFieldString("Subject",Subject));
            body.Append(OLStringFormatHelper.MakeBoldFieldString("From", Sender.FormattedName));
            body.Append(OLStringFormatHelper.MakeBoldFieldString("Required", RequiredAttendees));
            body.Append(OLStringFormatHelper.MakeBoldFieldString("Optional", OptionalAttendees));

            // Dates appear only when they pass IsValidDate, while the other fields are appended
            // even when empty. Busy status and importance are turned into text through the
            // GetBusyStatus and GetImportance helpers.
            if (StartDate.IsValidDate())
                body.Append(OLStringFormatHelper.MakeBoldFieldString("Start date",StartDate.GetValidDateTime()));
            if (EndDate.IsValidDate())
                body.Append(OLStringFormatHelper.MakeBoldFieldString("End date",EndDate.GetValidDateTime()));
            body.Append(OLStringFormatHelper.MakeBoldFieldString("Busy status",BusyStatus.GetBusyStatus()));
            body.Append(OLStringFormatHelper.MakeBoldFieldString("Importance", Importance.GetImportance() ));

            body.Append("<hr /><br>");
            return body.ToString();
        }
       #endregion Methods 
    }
}
