using Microsoft.DwayneNeed.Interop;

namespace ObvoTor.UI.Controls
{
    /// <summary>
    /// Shows a module's content in its own HwndSource, so WPF elements and the hosted browsers
    /// can be layered.
    /// </summary>
    public class HwndHostExtended : HwndSourceHost
    {
    }
}
