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

        private static readonly string[] RibbonIds =
        {
            "Microsoft.Outlook.Explorer", "Microsoft.Outlook.Mail.Read", "Microsoft.Outlook.Task",
            "Microsoft.Outlook.Appointment", "Microsoft.Outlook.MeetingRequest.Read",
            "Microsoft.Outlook.Contact", "Microsoft.Outlook.DistributionList", "Microsoft.Outlook.Journal"
        };

        private EvernoteController _controller;
        private IRibbonUI _ribbon;
        private Outlook.Explorer _explorer;

        public static Outlook.Application Application { get; private set; }

        /// <summary>
        /// The current user's address; an Exchange address is converted to its SMTP address.
        /// </summary>
        public static string GetCurrentUser()
        {
            string address = Application.Session.CurrentUser.Address;
            return MAPIHelper.IsExchangeAddress(address) ? MAPIHelper.ExchangeToSMTP(address) : address;
        }

        public static bool IsOverExchangeLimit(int count)
        {
            return count > ExchangeOpenItemLimit;
        }

        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            Application = (Outlook.Application)application;
            _controller = new EvernoteController();
            // Connected after start-up, Outlook does not call OnStartupComplete.
            if (connectMode == ext_ConnectMode.ext_cm_AfterStartup)
                OnStartupComplete(ref custom);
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
        /// The same Clip and Options tab serves the explorer and the reading inspectors of the items
        /// the add-in clips.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            if (Array.IndexOf(RibbonIds, ribbonID) < 0)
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
