using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace ObvoTor.Common
{
    /// <summary>Exposes a method that provides access to an inactive object's window. An object is active when a visually-editable object is open for editing, which means that the full extent of the object is visible, not just the iconic aspect.</summary>	
    [ComImportAttribute()]
    [GuidAttribute("00000114-0000-0000-C000-000000000046")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleWindow
    {
        // Summary:
        //     Retrieves the handle to one of the windows participating in in-place activation
        //     (the frame, document, parent, or in-place object window).
        //
        // Parameters:
        //   phwnd:
        //     When this method returns, contains a pointer to the window handle.
        void GetWindow(out IntPtr phwnd);

        //
        // Summary:
        //     Determines whether context-sensitive help mode should be entered during an
        //     in-place activation session.
        //
        // Parameters:
        //   fEnterMode:
        //     true if help mode should be entered; false if it should be exited.
        void ContextSensitiveHelp([In, MarshalAs(UnmanagedType.Bool)] 
            bool fEnterMode);
    }
}
