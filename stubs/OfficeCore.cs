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

    public enum MsoEncoding
    {
        msoEncodingWestern = 1252,
        msoEncodingUnicodeLittleEndian = 1200,
        msoEncodingAutoDetect = 50001,
        msoEncodingUTF8 = 65001
    }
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

    public enum ext_ConnectMode
    {
        ext_cm_AfterStartup = 0, ext_cm_Startup = 1, ext_cm_External = 2,
        ext_cm_CommandLine = 3, ext_cm_Solution = 4, ext_cm_UISetup = 5
    }

    public enum ext_DisconnectMode
    {
        ext_dm_HostShutdown = 0, ext_dm_UserClosed = 1, ext_dm_UISetupComplete = 2, ext_dm_SolutionClosed = 3
    }
}
