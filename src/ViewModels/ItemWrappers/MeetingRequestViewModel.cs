/*
 * Wraps an Outlook meeting item as an item view model: the constructor builds a MeetingModel for
 * the title and a start-to-end subtitle, and the overrides hand body, saving, the inspector and
 * attachments straight to the underlying item. AppendFields puts bold meeting details and a
 * separator ahead of a given body.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;
using ObvoTor.BL.Models;
using ObvoTor.Common;
using Microsoft.Office.Interop.Outlook;
using Action = System.Action;

namespace ObvoTor.ViewModels.ItemWrappers
{
    class MeetingRequestViewModel : ItemViewModel
    {
        private readonly MeetingItem _item;

        public MeetingRequestViewModel(MeetingItem item)
        {
            _item = item;
            // Cuts a 16 by 16 pixel icon from the sheet, starting 17 pixels from its left edge.
            Icon = new CroppedBitmap(new BitmapImage(new Uri(IconSheetPath)),
                                    new System.Windows.Int32Rect(17, 0, 16, 16));

            var meetingModel = new MeetingModel(_item);
            Title = meetingModel.Subject;
            Subtitle = OLStringFormatHelper.GetValidDateTime(meetingModel.StartDate) + " — " +
                       OLStringFormatHelper.GetValidDateTime(meetingModel.EndDate);
            // Kept in the base field so AppendFields can cast it back; if it holds another model
            // type the cast gives null and only the separator and body are written.
            _model = meetingModel;
        }

        #region Overrides of ItemViewModel

        protected override string OriginalItemBody
        {
            get { return _item.Body; }
        }
        protected override void SaveItem()
        {
            _item.Save();
        }

        protected override Inspector GetInspector()
        {
            return _item.GetInspector;
        }

        protected override string AppendFields(string body)
        {
            var builder = new StringBuilder();
            var model = _model as MeetingModel;
            if (model != null)
            {
                builder.Append(OLStringFormatHelper.MakeBoldFieldString("Subject", model.Subject));
                builder.Append(OLStringFormatHelper.MakeBoldFieldString("From", model.Sender.FormattedName));
                builder.Append(OLStringFormatHelper.MakeBoldFieldString("Required", model.RequiredAttendees));
                // Date rows are written only when IsValidDate accepts the date; the other fields
                // are appended unconditionally.
                if (OLStringFormatHelper.IsValidDate(model.StartDate))
                {
                    builder.Append(OLStringFormatHelper.MakeBoldFieldString("Start date", OLStringFormatHelper.GetValidDateTime(model.StartDate)));
                }
                if (OLStringFormatHelper.IsValidDate(model.EndDate))
                {
                    builder.Append(OLStringFormatHelper.MakeBoldFieldString("End date", OLStringFormatHelper.GetValidDateTime(model.EndDate)));
                }
                builder.Append(OLStringFormatHelper.MakeBoldFieldString("Busy status", OLStringFormatHelper.GetBusyStatus(model.BusyStatus)));
                builder.Append(OLStringFormatHelper.MakeBoldFieldString("Importance", OLStringFormatHelper.GetImportance(model.Importance)));
            }
            
            // The separator is added even when no model fields were written, so the body always
            // follows it.
            builder.Append("<hr /><br>");
            builder.Append(body);
            return builder.ToString();
        }

        protected override Attachments GetAttachments()
        {
            return _item.Attachments;
        }

        #endregion
    }
}
