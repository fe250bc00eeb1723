/*
 * Turns a raw Outlook COM item into a typed OutlookItemModel, then builds the matching view model
 * and WPF control for one or many models. CanWorkWith and GetModel test the same conditions, so
 * GetModel returns null for exactly the items CanWorkWith rejects, such as a signed mail.
 * VMFactory.BuildWithConfiguration stores its view model and control in fields that the two
 * getters then return, so it must run before them.
 */
using Microsoft.Office.Interop.Outlook;
using System.Windows.Controls;
using ObvoTor.BL.Models;
using ObvoTor.BL.Senders;
using ObvoTor.Common;
using ObvoTor.UI.Modules;
using ObvoTor.ViewModels.NoteViewModels;

namespace ObvoTor.BL
{
    public static class OutlookItemFactory
    {
        /// <summary>
        /// The multiclip flag only matters for appointments: a recurring appointment is accepted
        /// for a single clip but refused when several items are clipped together.
        /// </summary>
        public static bool CanWorkWith(object outlookItem, bool multiclip = false)
        {
            if ((outlookItem is MailItem && !Utils.IsMailSigned(outlookItem as MailItem)) ||
                outlookItem is TaskItem || outlookItem is MeetingItem || outlookItem is ContactItem ||
                outlookItem is DistListItem ||
                (outlookItem is AppointmentItem && !(multiclip && (outlookItem as AppointmentItem).IsRecurring)) ||
                outlookItem is NoteItem || outlookItem is JournalItem)
            {
                return true;
            }
            return false;
        }

        public static OutlookItemModel GetModel(object outlookItem, bool multiclip = false)
        {
            if (outlookItem is MailItem && !Utils.IsMailSigned(outlookItem as MailItem))
            {
                return new MailModel(outlookItem as MailItem);
            }
            if (outlookItem is TaskItem)
            {
                return new TaskModel(outlookItem as TaskItem);
            }
            if (outlookItem is MeetingItem)
            {
                return new MeetingModel(outlookItem as MeetingItem);
            }
            if (outlookItem is ContactItem)
            {
                return new ContactModel(outlookItem as ContactItem);
            }
            if (outlookItem is DistListItem)
            {
                return new DistributionListModel(outlookItem as DistListItem);
            }
            if (outlookItem is AppointmentItem && !(multiclip && (outlookItem as AppointmentItem).IsRecurring))
            {
                return new AppointmentModel(outlookItem as AppointmentItem);
            }
            if (outlookItem is NoteItem)
            {
                return new OutlookNoteModel(outlookItem as NoteItem);
            }
            if (outlookItem is JournalItem)
            {
                return new JournalModel(outlookItem as JournalItem);
            }
            // Reached for signed mail, for recurring appointments in multiclip mode and for any
            // other item type.
            return null;
        }
    }

    public class VMFactory
    {
        /// <summary>
        /// Picks the view by count: more than one model gives a multiclip list, otherwise only the
        /// first model is used, so an empty list reaches models[0] and throws.
        /// </summary>
        public void BuildWithConfiguration(System.Collections.Generic.List<OutlookItemModel> models, VmfConfiguration config)
        {
            if (models.Count > 1)
            {
                // Every model gets its multiclip config before the view model is built from the
                // list.
                foreach (OutlookItemModel model in models)
                    model.Config = OutlookItemModelConfig.ForMulticlip(model);

                MulticlipViewModel vm = new MulticlipViewModel(config.Sender, models);
                _vm = vm;
                _control = new ListViewModuleControl(vm);
            }
            else
            {
                OutlookItemModel model = models[0];

                // Mail gets a conversation view, and ItemFromInspector is passed both to the
                // config and to the view model.
                if (model is MailModel)
                {
                    model.Config = OutlookItemModelConfig.ForMail(config.ItemFromInspector);
                    ConversationViewModel vm = new ConversationViewModel(config.Sender, model as MailModel, config.ItemFromInspector);
                    _vm = vm;
                    _control = new MailViewModuleControl(vm);
                }
                else
                {
                    model.Config = OutlookItemModelConfig.ForOtherItems(config.ItemFromInspector);
                    SingleItemViewModel vm = new SingleItemViewModel(config.Sender, model);
                    _vm = vm;
                    _control = new ItemViewModuleControl(vm);
                }
            }
        }

        /// <summary>
        /// Both stay null until BuildWithConfiguration runs, and each later call overwrites them.
        /// </summary>
        private NoteViewModel _vm;
        private UserControl _control;

        public virtual NoteViewModel GetConfiguredViewModel()
        {
            return _vm;
        }

        public virtual UserControl GetConfiguredControl()
        {
            return _control;
        }
    }

    public struct VmfConfiguration
    {
        public bool IsSingleItem { get; set; }
        public bool UseDispatcherForAttachments { get; set; }
        public bool ItemFromInspector { get; set; }
        public INoteSender Sender { get; set; }
    }
}
