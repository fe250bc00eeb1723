/*
 * Builds the view model and default view for an Outlook meeting request, with its options taken
 * from the configuration.
 */
using ObvoTor.ViewModels.ItemWrappers;
using Microsoft.Office.Interop.Outlook;

namespace ObvoTor.BL.BuilderFactories
{
   public class MeetingRequestBuilderFactory : AbstractBuilderFactory
    {
        private readonly MeetingItem _item;

        public MeetingRequestBuilderFactory(MeetingItem item)
        {
            _item = item;
        }

        public override void BuildWithConfiguration(ABFConfiguration config)
        {
            // Fields are appended on init and HTML is cleaned for every meeting request, while the
            // other three options follow the configuration.
            VM = new MeetingRequestViewModel(_item)
            {
                AppendFieldsOnInit = true,
                DisposeInspector = !config.ItemFromInspector,
                CleanHTML = true,
                KeepConvertedFiles = config.IsSingleItem,
                UseDispatcherForAttachments = config.UseDispatcherForAttachments
            };
            BuildDefaultView(config);
        }
   }
}
