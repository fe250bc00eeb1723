using System.Globalization;
using System.Resources;

namespace ObvoTor.UI
{
    /// <summary>
    /// User-facing strings from Properties/Resources.resx for the current UI culture.
    /// </summary>
    public static class LocalizationManager
    {
        private static readonly ResourceManager Resources =
            new ResourceManager("ObvoTor.Properties.Resources", typeof(LocalizationManager).Assembly);

        /// <summary>
        /// Returns the key itself when no string is found for it.
        /// </summary>
        public static string GetLocalisationString(string key)
        {
            return Resources.GetString(key, CultureInfo.CurrentUICulture) ?? key;
        }
    }
}
