/*
 * Builds a journal view model from one journal item, plus the default item view control for
 * single-item builds, which comes from the base class.
 */
using Microsoft.Office.Interop.Outlook;
using ObvoTor.ViewModels.ItemWrappers;

namespace ObvoTor.BL.BuilderFactories
{
    public class JournalBuilderFactory : AbstractBuilderFactory
    {
        private readonly JournalItem _item;

        public JournalBuilderFactory (JournalItem item)
        {
            this._item = item;
        }

        public override void BuildWithConfiguration (ABFConfiguration config)
        {
            // DisposeInspector is set only when the item did not come from an inspector, and
            // KeepConvertedFiles is set only for single-item builds.
            this.VM = new JournalViewModel(this._item)
                              {
                                  AppendFieldsOnInit = true,
                                  DisposeInspector = !config.ItemFromInspector,
                                  CleanHTML = true,
                                  KeepConvertedFiles = config.IsSingleItem,
                                  UseDispatcherForAttachments = config.UseDispatcherForAttachments
                              };
            this.BuildDefaultView(config);
        }
    }
}
