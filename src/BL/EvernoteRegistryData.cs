using Microsoft.Win32;

namespace ObvoTor.BL
{
    /// <summary>
    /// Reads what the clipper writes about its login into the current user's registry.
    /// </summary>
    public static class EvernoteRegistryData
    {
        private const string ClipperKey = @"Software\Alrorex Biji\Alrorex Biji";

        /// <summary>
        /// The user name last logged in to the clipper, or null when none is recorded.
        /// </summary>
        public static string GetLastLoginUser()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(ClipperKey))
            {
                return key == null ? null : key.GetValue("LastLoginUser") as string;
            }
        }
    }
}
