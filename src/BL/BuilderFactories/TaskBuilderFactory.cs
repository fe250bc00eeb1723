/*
 * Builds the view model and default view for an Outlook task item from the given configuration.
 */
using ObvoTor.ViewModels.ItemWrappers;
using Microsoft.Office.Interop.Outlook;

namespace ObvoTor.BL.BuilderFactories
{
    public class TaskBuilderFactory : AbstractBuilderFactory
    {
        private readonly TaskItem _item;

        public TaskBuilderFactory(TaskItem item)
        {
            _item = item;
        }

        public override void BuildWithConfiguration(ABFConfiguration config)
        {
            // DisposeInspector is the inverse of ItemFromInspector, so a task opened in an
            // inspector keeps it, and converted files are kept only when IsSingleItem is set.
            VM = new TaskViewModel(_item)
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
