/*
 * Flashes a WPF window through the Win32 FlashWindowEx call: Flash fills a FLASHWINFO with the
 * window's handle and flags and passes it by reference.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ObvoTor.UI
{
    public static class WindowExtensions
    {
        private const uint FLASHW_ALL = 0x00000003;
        /// <summary>
        /// ORed with FLASHW_ALL this gives 0xF, which flashes the caption and taskbar button until
        /// the window comes to the foreground.
        /// </summary>
        private const uint FLASHW_TIMERNOFG = 0x0000000C;

        /// <summary>
        /// Sequential layout keeps the fields in the order user32 reads them, and cbSize must hold
        /// the struct's size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        /// <summary>
        /// Flashes the window's caption and taskbar button until it comes to the foreground.
        /// </summary>
        public static void Flash(this Window window)
        {
            // A dwTimeout of zero makes the flash follow the cursor blink rate.
            var info = new FLASHWINFO
            {
                cbSize = (uint)Marshal.SizeOf(typeof(FLASHWINFO)),
                hwnd = new WindowInteropHelper(window).Handle,
                dwFlags = FLASHW_ALL | FLASHW_TIMERNOFG,
                uCount = uint.MaxValue,
                dwTimeout = 0
            };
            FlashWindowEx(ref info);
        }
    }
}
