/*
 * Wraps an Outlook task item for the shared item view model. The constructor builds a TaskModel
 * for the title, a start–due subtitle and the icon. The overrides give the base class the item's
 * body, inspector, attachments and save call. AppendFields puts a block of bold task fields and a
 * rule before the body.
 */
using System.Drawing;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using ObvoTor.BL.Models;
using ObvoTor.Common;
using Microsoft.Office.Interop.Outlook;
using Attachments = Microsoft.Office.Interop.Outlook.Attachments;
using Inspector = Microsoft.Office.Interop.Outlook.Inspector;
using TaskItem = Microsoft.Office.Interop.Outlook.TaskItem;
using Word = Microsoft.Office.Interop.Word;

namespace ObvoTor.ViewModels.ItemWrappers
{
    internal class TaskViewModel : ItemViewModel
    {
        private readonly TaskItem _item;

        public TaskViewModel(TaskItem item)
            : base()
        {
            _item = item;
            // Cuts a 16×16 icon out of the icon sheet, starting 50 pixels from its left edge.
            Icon = new CroppedBitmap(new BitmapImage(new System.Uri(IconSheetPath)), new Int32Rect(50, 0, 16, 16));
            var taskModel = new TaskModel(item);
            Title = taskModel.Subject;
            // Joins start and due dates with an em dash, each formatted by GetValidDateTime.
            Subtitle = OLStringFormatHelper.GetValidDateTime(taskModel.StartDate) + "—" + OLStringFormatHelper.GetValidDateTime(taskModel.DueDate);
            _model = taskModel;
        }


        protected override void SaveItem()
        {
            _item.Save();
        }


        protected override string OriginalItemBody
        {
            get { return _item.Body; }
        }

        protected override Inspector GetInspector()
        {
            return _item.GetInspector;
        }

        /// <summary>
        /// If _model is not a TaskModel, only the Subject row is written before the rule and the
        /// body.
        /// </summary>
        protected override string AppendFields(string body)
        {
            var sb = new StringBuilder();
            var model = _model as TaskModel;

            sb.Append(OLStringFormatHelper.MakeBoldFieldString("Subject", Title));
            if (model != null)
            {
                sb.Append(OLStringFormatHelper.MakeBoldFieldString("Owner", model.Owner));
                sb.Append(OLStringFormatHelper.MakeBoldFieldString("Categories", model.Categories));
                sb.Append(OLStringFormatHelper.MakeBoldFieldString("Complete", model.Complete ? "Yes" : "No"));
                // Start and due dates are listed only when IsValidDate accepts them, while every
                // other field always gets a row.
                if (OLStringFormatHelper.IsValidDate(model.StartDate))
                {
                    sb.Append(OLStringFormatHelper.MakeBoldFieldString("Start date", OLStringFormatHelper.GetValidDateTime(model.StartDate)));
                }
                if (OLStringFormatHelper.IsValidDate(model.DueDate))
                {
                    sb.Append(OLStringFormatHelper.MakeBoldFieldString("Due date", OLStringFormatHelper.GetValidDateTime(model.DueDate)));
                }
                sb.Append(OLStringFormatHelper.MakeBoldFieldString("Importance", OLStringFormatHelper.GetImportance(model.Importance)));
                // The work values are shown as minutes with a fixed unit; PercentComplete gets a
                // "%" suffix.
                sb.Append(OLStringFormatHelper.MakeBoldFieldString("Actual work", model.ActualWork + " minutes"));
                sb.Append(OLStringFormatHelper.MakeBoldFieldString("Total work", model.TotalWork + " minutes"));
                sb.Append(OLStringFormatHelper.MakeBoldFieldString("Completion", model.PercentComplete + "%"));
            }
            sb.Append("<hr /><br>");
            sb.Append(body);
            return sb.ToString();
        }

        protected override Attachments GetAttachments()
        {
            return _item.Attachments;
        }
    }
}
