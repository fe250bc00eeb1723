using System;
using System.IO;
using System.Runtime.InteropServices;
using Extensibility;
using Microsoft.Office.Core;
using ObvoTor.BL;
using ObvoTor.Common;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ObvoTor
{
    /// <summary>
    /// The add-in class Outlook creates. It keeps the Outlook application, builds the controller on
    /// Outlook's thread and routes the ribbon's Clip and Options buttons to it.
    /// </summary>
    [ComVisible(true)]
    [Guid("5B0E9C1A-7D43-4F6B-9E2A-3C8D1F7A6B42")]
    [ProgId("ObvoTor.ClipperConnect")]
    public class ClipperConnect : IDTExtensibility2, IRibbonExtensibility
    {
        /// <summary>
        /// Exchange refuses to open more items than this at once for one client.
        /// </summary>
        private const int ExchangeOpenItemLimit = 250;

        private EvernoteController _controller;
        private IRibbonUI _ribbon;
        private Outlook.Explorer _explorer;

        public static Outlook.Application Application { get; private set; }

        public static string GetCurrentUser()
        {
            return Application.Session.CurrentUser.Address;
        }

        public static bool IsOverExchangeLimit(int count)
        {
            return count > ExchangeOpenItemLimit;
        }

        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            Application = (Outlook.Application)application;
            _controller = new EvernoteController();
        }

        public void OnStartupComplete(ref Array custom)
        {
            // The Clip button's state follows the explorer's selection.
            _explorer = Application.ActiveExplorer();
            if (_explorer != null)
                _explorer.SelectionChange += Explorer_SelectionChange;
        }

        public void OnDisconnection(ext_DisconnectMode removeMode, ref Array custom)
        {
            if (_explorer != null)
                _explorer.SelectionChange -= Explorer_SelectionChange;
            _explorer = null;
            Application = null;
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnBeginShutdown(ref Array custom)
        {
        }

        /// <summary>
        /// The same Clip and Options group serves the explorer and the mail reading inspector.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            if (ribbonID != "Microsoft.Outlook.Explorer" && ribbonID != "Microsoft.Outlook.Mail.Read")
                return null;

            using (Stream stream = typeof(ClipperConnect).Assembly.GetManifestResourceStream("ObvoTor.Ribbon.xml"))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        public void Ribbon_Load(IRibbonUI ribbon)
        {
            _ribbon = ribbon;
        }

        public void Clip_Click(IRibbonControl control)
        {
            _controller.ClipExecute(control.Context);
        }

        public bool Clip_GetEnabled(IRibbonControl control)
        {
            return _controller.CanClipSelection(control.Context);
        }

        public void Options_Click(IRibbonControl control)
        {
            _controller.ShowOptions();
        }

        private void Explorer_SelectionChange()
        {
            if (_ribbon != null)
                _ribbon.InvalidateControl("ClipButton");
        }
    }
}
