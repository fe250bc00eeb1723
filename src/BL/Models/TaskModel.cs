/*
 * Wraps an Outlook TaskItem for the OutlookItemModel base. The constructor copies the task's
 * dates, owner, categories, completion state, importance, work figures and subject into
 * properties. The owner also serves as the author. The overrides supply the inspector, attachments
 * and raw body, and GetBodyFields turns the copied properties into an HTML header of labelled
 * fields. DisposeComItem hands the item to CommonDispose and clears the reference, so afterwards
 * only the copied values remain readable.
 */
using System;
using System.Linq;
using System.Text;
using ObvoTor.Common;
using OutlookInspectorWrapper = ObvoTor.Common.OutlookInspectorWrapper;
using OutlookInspector = Microsoft.Office.Interop.Outlook.Inspector;
using OutlookApplication = Microsoft.Office.Interop.Outlook.Application;
using OutlookFolder = Microsoft.Office.Interop.Outlook.Folder;

namespace ObvoTor.BL.Models
{
#region Using Directives
  using Microsoft.Office.Interop.Outlook;  
#endregion
  public class TaskModel:OutlookItemModel
    {
    #region Fields (1) 

    private TaskItem _item;

    #endregion Fields 

        #region Constructors (1) 

        public TaskModel(TaskItem item)
        {
            LogWrapper.Debug("Creating TaskModel");
            _item = item;
            StartDate = item.StartDate;
            DueDate = item.DueDate;
            Owner = item.Owner;
            Categories = item.Categories;
            Complete = item.Complete;
            Importance = item.Importance;
            ActualWork = item.ActualWork;
            TotalWork = item.TotalWork;
            PercentComplete = item.PercentComplete;
            Subject = _item.Subject ?? string.Empty;
            // Unlike the other item models, the two dates here are joined by a dash without
            // surrounding spaces.
            Subtitle = StartDate.GetValidDateTime() + "—" + DueDate.GetValidDateTime();
        }

        #endregion Constructors 

        #region Properties (10) 

        /// <summary>
        /// ActualWork and TotalWork hold Outlook's work figures, which the header labels as
        /// minutes.
        /// </summary>
        public int ActualWork { get; set; }

        public string Categories { get; set; }

        public bool Complete { get; set; }

        public DateTime DueDate { get; set; }

        public OlImportance Importance { get; set; }

        public override bool IsPlainTextItem
        {
            get { return false; }
        }

        public string Owner { get; set; }

        public int PercentComplete { get; set; }

        public DateTime StartDate { get; set; }

        public int TotalWork { get; set; }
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
            // Clearing the field leaves this model with no reference to the COM item once
            // CommonDispose has run.
            _item = null;
        }

        // Public Methods (2) 

    public override string GetAuthor()
    {
      // A task with no owner reports an empty author rather than null.
      return Owner ?? string.Empty;
    }

    protected override string GetOriginalBody()
    {
      try
      {
        // A disposed model or a failing COM read yields "", so callers never receive null.
        if (_isDisposed)
          return "";
        return _item.Body ?? "";
      }
      catch (System.Exception ex)
      {
        LogWrapper.Error("Unable to get body of task item", ex);
        return "";
      }
    }

        public override string GetBodyFields()
        {
            StringBuilder body = new StringBuilder();

            body.Append(OLStringFormatHelper.MakeBoldFieldString("Subject",Subject));
            body.Append(OLStringFormatHelper.MakeBoldFieldString("Owner", Owner));
            body.Append(OLStringFormatHelper.MakeBoldFieldString("Categories", Categories));
            // The flag is rendered as Yes or No rather than True or False.
            body.Append(OLStringFormatHelper.MakeBoldFieldString("Complete", Complete ? "Yes" : "No") );
            
            if (StartDate.IsValidDate())
                body.Append(OLStringFormatHelper.MakeBoldFieldString("Start date",StartDate.GetValidDateTime()));
            if (DueDate.IsValidDate())
                body.Append(OLStringFormatHelper.MakeBoldFieldString("Due date",DueDate.GetValidDateTime()));
            body.Append(OLStringFormatHelper.MakeBoldFieldString("Importance", Importance.GetImportance() ));
            // Work values are plain integers with a unit appended; an ActualWork of 90 gives "90
            // minutes".
            body.Append(OLStringFormatHelper.MakeBoldFieldString("Actual work", ActualWork + " minutes"));
            body.Append(OLStringFormatHelper.MakeBoldFieldString("Total work", TotalWork + " minutes"));
            // A PercentComplete of 40 is shown as "40%".
            body.Append(OLStringFormatHelper.MakeBoldFieldString("Completion", PercentComplete +"%"));
            // The horizontal rule and break end the header before the body text begins.
            body.Append("<hr /><br>");
            return body.ToString();
        }

        #endregion Methods 
    }
}
