using System;
using System.IO;
using System.Runtime.InteropServices;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace ObvoTor.Common
{
    /// <summary>
    /// Reads images Outlook has in the WinINet cache (remote images of HTML mails).
    /// </summary>
    public static class OutlookCacheReader
    {
        /// <summary>
        /// The Win32 INTERNET_CACHE_ENTRY_INFOW layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct INTERNET_CACHE_ENTRY_INFO
        {
            public uint dwStructSize;
            public string lpszSourceUrlName;
            public string lpszLocalFileName;
            public uint CacheEntryType;
            public uint dwUseCount;
            public uint dwHitRate;
            public uint dwSizeLow;
            public uint dwSizeHigh;
            public FILETIME LastModifiedTime;
            public FILETIME ExpireTime;
            public FILETIME LastAccessTime;
            public FILETIME LastSyncTime;
            public IntPtr lpHeaderInfo;
            public uint dwHeaderInfoSize;
            public string lpszFileExtension;
            public uint dwReserved;
        }

        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetUrlCacheEntryInfoW")]
        private static extern bool GetUrlCacheEntryInfo(string lpszUrlName, IntPtr lpCacheEntryInfo, ref uint lpcbCacheEntryInfo);

        /// <summary>
        /// A read stream on the cached file of the URL, or null when the URL is not cached. The
        /// first call only asks for the buffer size.
        /// </summary>
        public static Stream GetUrlCacheEntry(string url, out INTERNET_CACHE_ENTRY_INFO cacheEntryInfo)
        {
            cacheEntryInfo = new INTERNET_CACHE_ENTRY_INFO();

            uint size = 0;
            GetUrlCacheEntryInfo(url, IntPtr.Zero, ref size);
            if (size == 0)
            {
                return null;
            }

            IntPtr buffer = Marshal.AllocHGlobal((int)size);
            try
            {
                if (!GetUrlCacheEntryInfo(url, buffer, ref size))
                {
                    return null;
                }
                cacheEntryInfo = (INTERNET_CACHE_ENTRY_INFO)Marshal.PtrToStructure(buffer, typeof(INTERNET_CACHE_ENTRY_INFO));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            return new FileStream(cacheEntryInfo.lpszLocalFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }
    }
}
