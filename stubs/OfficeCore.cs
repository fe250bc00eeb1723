// Stand-in for the Office core interop assembly (office.dll) and Extensibility.dll (host program):
// only the members this add-in calls or implements. On Windows the real Office PIAs replace it.
namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonControl
    {
        object Context { get; }
    }

    public interface IRibbonUI
    {
        void InvalidateControl(string ControlID);
    }

    public enum MsoEncoding { msoEncodingUTF8 = 65001 }
}

namespace Extensibility
{
    using System;

    public interface IDTExtensibility2
    {
        void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom);
        void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom);
        void OnAddInsUpdate(ref Array custom);
        void OnStartupComplete(ref Array custom);
        void OnBeginShutdown(ref Array custom);
    }

    public enum ext_ConnectMode { ext_cm_AfterStartup = 0 }

    public enum ext_DisconnectMode { }
}
