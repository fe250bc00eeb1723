/*
 * Wraps an Outlook appointment item for the shared item-model base class. The constructor copies
 * the appointment's fields into properties once and builds a start–end subtitle. The overrides
 * then give the base class the inspector, the attachments, the plain body and an HTML summary of
 * the fields. The COM item stays in a private field until DisposeComItem releases it and sets the
 * field to null.
 */
using System;
using System.Text;

using Microsoft.Office.Interop.Outlook;

using ObvoTor.Common;

namespace ObvoTor.BL.Models
{
    public class AppointmentModel : OutlookItemModel
    {
        /// <summary>
        /// The live COM appointment, kept so the overrides can reach the inspector, attachments and
        /// body; it is null after DisposeComItem.
        /// </summary>
        private AppointmentItem _item;

        #region Properties

        public string Location { get; protected set; }

        public DateTime StartDate { get; protected set; }

        public DateTime EndDate { get; protected set; }

        public OlBusyStatus BusyStatus { get; protected set; }

        public string Categories { get; protected set; }

        public bool AllDayEvent { get; protected set; }

        public OlImportance Importance { get; protected set; }

        public string Required { get; protected set; }

        public string Optional { get; protected set; }

        public OlRecurrenceState RecurrenceState { get; set; }

        public string GlobalAppointmentID { get; set; }

        #endregion

        #region Constructor
        public AppointmentModel(AppointmentItem item)
        {
            LogWrapper.Debug("Creating AppointmentModel");

            _item = item;

            // These are one-time copies taken at construction, so later changes to the appointment
            // do not show up in these properties.
            RecurrenceState = item.RecurrenceState;
            GlobalAppointmentID = item.GlobalAppointmentID;
            Location = item.Location;
            StartDate = item.Start;
            EndDate = item.End;
            BusyStatus = item.BusyStatus;
            Categories = item.Categories;
            AllDayEvent = item.AllDayEvent;
            Importance = item.Importance;
            Required = item.RequiredAttendees;
            Optional = item.OptionalAttendees;
            // Only Subject is coalesced to empty; Location, Categories and the attendee strings
            // can stay null if COM returns null.
            Subject = _item.Subject ?? string.Empty;

            // Both ends go through GetValidDateTime, and the two results are joined with a spaced
            // em dash.
            Subtitle = OLStringFormatHelper.GetValidDateTime(StartDate) + " — " +
                        OLStringFormatHelper.GetValidDateTime(EndDate);
        }
        #endregion

        public override bool IsPlainTextItem { get { return false; } }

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
            // The COM object is released first, then the reference is dropped so this model no
            // longer holds it.
            CommonDispose(_item);
            _item = null;
        }

        public override string GetAuthor()
        {
            return ClipperConnect.GetCurrentUser() ?? string.Empty;
        }

        protected override string GetOriginalBody()
        {
            try
            {
                // Checks the base class's disposed flag before touching _item, since the COM
                // object may already be released.
                if (_isDisposed) return "";

                return _item.Body ?? "";
            }
            catch (System.Exception ex)
            {
                // A COM failure while reading Body is logged and treated as an empty body, so
                // callers always get a string rather than an exception.
                LogWrapper.Error("Unable to get body of appointment", ex);
                return "";
            }
        }

        public override string GetBodyFields()
        {
            var sb = new StringBuilder();
            sb.Append(OLStringFormatHelper.MakeBoldFieldString("Subject", Subject));
            sb.Append(OLStringFormatHelper.MakeBoldFieldString("Location", Location));
            // Start and end rows are added only when IsValidDate accepts the date; every other row
            // is appended even when its value is empty.
            if (OLStringFormatHelper.IsValidDate(StartDate))
            {
                sb.Append(OLStringFormatHelper.MakeBoldFieldString("Start date", OLStringFormatHelper.GetValidDateTime(StartDate)));
            }
            if (OLStringFormatHelper.IsValidDate(EndDate))
            {
                sb.Append(OLStringFormatHelper.MakeBoldFieldString("End date", OLStringFormatHelper.GetValidDateTime(EndDate)));
            }
            sb.Append(OLStringFormatHelper.MakeBoldFieldString("Busy status", OLStringFormatHelper.GetBusyStatus(BusyStatus)));
            sb.Append(OLStringFormatHelper.MakeBoldFieldString("Category", Categories));
            sb.Append(OLStringFormatHelper.MakeBoldFieldString("All Day Event", AllDayEvent ? "Yes" : "No"));
            sb.Append(OLStringFormatHelper.MakeBoldFieldString("Importance", OLStringFormatHelper.GetImportance(Importance)));
            sb.Append(OLStringFormatHelper.MakeBoldFieldString("Required", Required));
            sb.Append(OLStringFormatHelper.MakeBoldFieldString("Optional", Optional));
            // A horizontal rule and a line break close the block of bold field rows.
            sb.Append("<hr /><br>");
            return sb.ToString();
        }
    }
}
