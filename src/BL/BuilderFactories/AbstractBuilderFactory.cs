/*
 * Base for builders: a subclass's BuildWithConfiguration sets VM and possibly Control, which
 * callers then read through the two getters.
 */
using System.Windows.Controls;
using ObvoTor.UI.Modules;
using ObvoTor.ViewModels.ItemWrappers;

namespace ObvoTor.BL.BuilderFactories
{
    public abstract class AbstractBuilderFactory
    {
        protected ItemViewModel VM;
        protected UserControl Control;

        /// <summary>
        /// VM must be set first, since the control wraps it; non-single builds leave Control as it
        /// was.
        /// </summary>
        public void BuildDefaultView (ABFConfiguration config)
        {
            if (config.IsSingleItem)
            {
                this.Control = new ItemViewModuleControl(this.VM);
            }
        }

        public abstract void BuildWithConfiguration (ABFConfiguration config);

        public virtual ItemViewModel GetConfiguredViewModel ()
        {
            return this.VM;
        }

        public virtual UserControl GetConfiguredControl ()
        {
            return this.Control;
        }
    }
}
