/*
 * Contract for adjusting an OLClipperSettings instance through a single Fix call.
 */
using ObvoTor.BL.Models;

namespace ObvoTor.BL
{
    public interface IOlSettingsValidator
    {
        void Fix(OLClipperSettings settings);
    }
}
