using System;
using ObvoTor.Common;

namespace ObvoTor.UI
{
    public static class OfficeWin32Window
    {
        /// <summary>
        /// The window handle of Outlook's active window, or IntPtr.Zero when it cannot be had.
        /// </summary>
        public static IntPtr GetOutlookWindowHandle()
        {
            try
            {
                var oleWindow = ClipperConnect.Application.ActiveWindow() as IOleWindow;
                if (oleWindow == null)
                    return IntPtr.Zero;
                IntPtr hwnd;
                oleWindow.GetWindow(out hwnd);
                return hwnd;
            }
            catch (Exception ex)
            {
                LogWrapper.Warn("OfficeWin32Window.GetOutlookWindowHandle error", ex);
                return IntPtr.Zero;
            }
        }
    }
}
