/*
 * Wraps an Outlook appointment for clipping. It reads the item into an AppointmentModel, shows the
 * subject as title and the start and end dates as subtitle, and supplies the base view model with
 * the item's plain body, inspector, attachments and save call. AppendFields puts a block of bold
 * appointment fields and a rule above the body.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using ObvoTor.BL.Models;
using ObvoTor.Common;
using Microsoft.Office.Interop.Outlook;

namespace ObvoTor.ViewModels.ItemWrappers
{
    class AppointmentViewModel : ItemViewModel
    {
        private readonly AppointmentItem _item;

        public AppointmentViewModel(AppointmentItem item)
            : base()
        {
            _item = item;
            // Takes the 16 by 16 tile at x 17 on the shared icon sheet; the mail view model uses
            // the tile at x 0.
            Icon = new CroppedBitmap(new BitmapImage(new Uri(IconSheetPath)), new Int32Rect(17, 0, 16, 16));

            AppointmentModel model = new AppointmentModel(_item);

            Title = model.Subject;
            Subtitle = OLStringFormatHelper.GetValidDateTime(model.StartDate) + " — " + OLStringFormatHelper.GetValidDateTime(model.EndDate);
            _model = model;
        }

        protected override string OriginalItemBody
        {
            get
            {
                // Plain-text body, whereas the mail view model reads the HTML body.
                return _item.Body;
            }
        }

        protected override Inspector GetInspector()
        {
            return _item.GetInspector;
        }

        /// <summary>
        /// Append all the appointment fields before the Content to display them.
        /// </summary>
        /// <param name="body">The old body</param>
        /// <returns>A new body that contains the fields.</returns>
        protected override string AppendFields(string body)
        {
            StringBuilder sb = new StringBuilder();
            // If _model is not an AppointmentModel, no fields are written and only the rule and
            // the body are returned.
            AppointmentModel model = _model as AppointmentModel;
            if (model != null)
            {
                sb.Append(OLStringFormatHelper.MakeBoldFieldString("Subject", model.Subject));
                sb.Append(OLStringFormatHelper.MakeBoldFieldString("Location", model.Location));
                // Start and end dates are written only when IsValidDate accepts them; the other
                // fields are always written, empty or not.
                if (OLStringFormatHelper.IsValidDate(model.StartDate))
                {
                    sb.Append(OLStringFormatHelper.MakeBoldFieldString("Start date", OLStringFormatHelper.GetValidDateTime(model.StartDate)));
                }
                if (OLStringFormatHelper.IsValidDate(model.EndDate))
                {
                    sb.Append(OLStringFormatHelper.MakeBoldFieldString("End date", OLStringFormatHelper.GetValidDateTime(model.EndDate)));
                }
                sb.Append(OLStringFormatHelper.MakeBoldFieldString("Busy status", OLStringFormatHelper.GetBusyStatus(model.BusyStatus)));
                sb.Append(OLStringFormatHelper.MakeBoldFieldString("Category", model.Categories));
                sb.Append(OLStringFormatHelper.MakeBoldFieldString("All Day Event", model.AllDayEvent ? "Yes" : "No"));
                sb.Append(OLStringFormatHelper.MakeBoldFieldString("Importance", OLStringFormatHelper.GetImportance(model.Importance)));
                sb.Append(OLStringFormatHelper.MakeBoldFieldString("Required", model.Required));
            }

            // The horizontal rule separates the field block from the original body.
            sb.Append("<hr /><br>");
            sb.Append(body);

            return sb.ToString();
        }

        protected override void SaveItem()
        {
            _item.Save();
        }

        protected override Attachments GetAttachments()
        {
            return _item.Attachments;
        }
    }
}
