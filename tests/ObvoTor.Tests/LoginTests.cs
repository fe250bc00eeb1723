/*
 * Checks that the last login user is read from a per-user registry value: the test sets it, reads
 * it back through EvernoteRegistryData, deletes it, then restores any value that was there before.
 */
using Microsoft.Win32;
using ObvoTor.BL;
using Xunit;

namespace ObvoTor.Tests
{
    public class LoginTests
    {
        private const string ClipperKey = @"Software\Alrorex Biji\Alrorex Biji";

        [Fact]
        public void LastLoginUserIsReadFromTheClipperKey()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(ClipperKey))
            {
                object previous = key.GetValue("LastLoginUser");
                try
                {
                    key.SetValue("LastLoginUser", "alice");
                    Assert.Equal("alice", EvernoteRegistryData.GetLastLoginUser());

                    // With the value gone the reader must return null, not an empty string.
                    key.DeleteValue("LastLoginUser");
                    Assert.Null(EvernoteRegistryData.GetLastLoginUser());
                }
                finally
                {
                    if (previous != null)
                        key.SetValue("LastLoginUser", previous);
                }
            }
        }
    }
}
