/*
 * Resolves the current user's LocalLow folder path through the shell's known-folder API.
 */
using System;
using System.Runtime.InteropServices;

namespace ObvoTor.Common
{
    public static class KnownFolderConverter
    {
        private static readonly Guid FOLDERID_LocalAppDataLow = new Guid("A520A1A4-1780-4FF6-BD18-167343C5AF16");

        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags,
                                                       IntPtr hToken, out IntPtr ppszPath);

        /// <summary>
        /// The user's LocalLow folder, where low-integrity processes may write.
        /// </summary>
        public static string GetLocalLowFolderPath()
        {
            IntPtr path;
            // Flags of 0 and a zero token ask for the current user's default path. A nonzero
            // HRESULT is turned into an exception.
            int hr = SHGetKnownFolderPath(FOLDERID_LocalAppDataLow, 0, IntPtr.Zero, out path);
            if (hr != 0)
                Marshal.ThrowExceptionForHR(hr);
            try
            {
                return Marshal.PtrToStringUni(path);
            }
            finally
            {
                // The shell allocates the returned string with the COM task allocator, so it is
                // freed here once it has been copied into a managed string.
                Marshal.FreeCoTaskMem(path);
            }
        }
    }
}
