/*
 * Asks the shell for the icon of a file type through SHGetFileInfo, then copies the returned
 * handle into a managed Icon and destroys the shell's handle, so the caller owns only the copy.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ObvoTor.Common
{
    /// <summary>
    /// The shell's icon for a file name, found from its extension only (the file need not exist).
    /// </summary>
    public static class IconReader
    {
        /// <summary>
        /// Mapped to the shell's small or large icon flag in GetFileIcon; these numeric values are
        /// never passed to the shell themselves.
        /// </summary>
        public enum IconSize
        {
            Large = 0,
            Small = 1
        }

        private const uint SHGFI_ICON = 0x000000100;
        private const uint SHGFI_LARGEICON = 0x000000000;
        private const uint SHGFI_SMALLICON = 0x000000001;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
        private const uint SHGFI_LINKOVERLAY = 0x000008000;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            /// <summary>
            /// Filled only because SHGFI_ICON is in the flags; the caller must destroy this handle.
            /// </summary>
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            /// <summary>
            /// The fixed sizes match the native structure's buffers, so Marshal.SizeOf gives the
            /// size the shell expects as cbFileInfo.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Returns a copy of the shell icon, with the shortcut arrow when linkOverlay is set; the
        /// shell's handle is destroyed.
        /// </summary>
        public static Icon GetFileIcon(string fileName, IconSize size, bool linkOverlay)
        {
            var shfi = new SHFILEINFO();
            uint flags = SHGFI_ICON | SHGFI_USEFILEATTRIBUTES;

            if (linkOverlay)
                flags |= SHGFI_LINKOVERLAY;

            flags |= size == IconSize.Small ? SHGFI_SMALLICON : SHGFI_LARGEICON;

            SHGetFileInfo(fileName, FILE_ATTRIBUTE_NORMAL, ref shfi, (uint)Marshal.SizeOf(shfi), flags);

            // Icon.FromHandle does not own the handle, so the clone is taken before DestroyIcon
            // frees the original.
            Icon icon = (Icon)Icon.FromHandle(shfi.hIcon).Clone();
            DestroyIcon(shfi.hIcon);
            return icon;
        }
    }
}
