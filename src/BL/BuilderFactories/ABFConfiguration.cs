/*
 * Carries the flags that builder factories read when choosing and configuring view models.
 */
namespace ObvoTor.BL.BuilderFactories
{
    public struct ABFConfiguration
    {
        public bool IsSingleItem { get; set; }
        public bool UseDispatcherForAttachments { get; set; }
        public bool ItemFromInspector { get; set; }
    }
}
