/*
 * Builds mail views: a single item becomes a conversation view model shown in a mail module
 * control, while other builds get a plain mail view model and no control from this method.
 */
using ObvoTor.ViewModels.ItemWrappers;
using Microsoft.Office.Interop.Outlook;
using ObvoTor.UI.Modules;

namespace ObvoTor.BL.BuilderFactories
{

    public class MailBuilderFactory : AbstractBuilderFactory
    {
        private readonly MailItem _item;

        public MailBuilderFactory (MailItem item)
        {
            this._item = item;
        }

        public override void BuildWithConfiguration (ABFConfiguration config)
        {
            if (config.IsSingleItem)
            {
                var vm = new ConversationViewModel(this._item)
                             {
                                 LoadStartItemOnly = config.ItemFromInspector,
                                 CleanHTML = true,
                                 UseDispatcherForAttachments = config.UseDispatcherForAttachments
                             };

                this.Control = new MailViewModuleControl(vm);
                this.VM = vm;
            }
            else
            {
                // Unlike the journal builder, this branch always sets DisposeInspector and never
                // calls BuildDefaultView, so Control stays unchanged.
                this.VM = new MailViewModel(this._item)
                             {
                                 DisposeInspector = true,
                                 CleanHTML = true,
                                 UseDispatcherForAttachments = config.UseDispatcherForAttachments
                             };
            }
        }
    }
}
