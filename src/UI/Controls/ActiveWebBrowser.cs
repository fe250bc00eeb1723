using System;
using System.Windows.Forms;

namespace ObvoTor.UI.Controls
{
    /// <summary>
    /// A WebBrowser that shows only the HTML it is given: every navigation is cancelled except
    /// the one let through by AllowNavigationOnce. Wheel and key input inside the document are
    /// raised as this control's MouseWheel and DocumentKeyDown.
    /// </summary>
    public class ActiveWebBrowser : WebBrowser
    {
        private mshtml.HTMLDocumentEvents2_Event _documentEvents;

        /// <summary>
        /// Set just before DocumentText is assigned; the next navigation clears it.
        /// </summary>
        public bool AllowNavigationOnce { get; set; }

        /// <summary>
        /// Raised for each key pressed inside the document; sender is this browser.
        /// </summary>
        public event EventHandler<MsHtmlEventArgs> DocumentKeyDown;

        /// <summary>
        /// Raised for each wheel turn inside the document; sender is this browser. Declared here
        /// because WebBrowserBase hides Control.MouseWheel with an event that throws
        /// NotSupportedException on subscribe.
        /// </summary>
        public new event MouseEventHandler MouseWheel;

        protected override void OnNavigating(WebBrowserNavigatingEventArgs e)
        {
            if (AllowNavigationOnce)
            {
                AllowNavigationOnce = false;
            }
            else
            {
                e.Cancel = true;
            }
            base.OnNavigating(e);
        }

        /// <summary>
        /// Hooks the new document's key and wheel events before the subscribers run.
        /// </summary>
        protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
        {
            var documentEvents = Document != null ? Document.DomDocument as mshtml.HTMLDocumentEvents2_Event : null;
            if (documentEvents != _documentEvents)
            {
                if (_documentEvents != null)
                {
                    _documentEvents.onkeydown -= Document_onkeydown;
                    _documentEvents.onmousewheel -= Document_onmousewheel;
                }
                _documentEvents = documentEvents;
                if (_documentEvents != null)
                {
                    _documentEvents.onkeydown += Document_onkeydown;
                    _documentEvents.onmousewheel += Document_onmousewheel;
                }
            }
            base.OnDocumentCompleted(e);
        }

        private void Document_onkeydown(mshtml.IHTMLEventObj e)
        {
            var handler = DocumentKeyDown;
            if (handler != null)
            {
                handler(this, new MsHtmlEventArgs(e));
            }
        }

        /// <summary>
        /// Returns false so the page itself does not scroll; the MouseWheel subscribers scroll
        /// instead. wheelDelta is on IHTMLEventObj4, which the event object also implements.
        /// </summary>
        private bool Document_onmousewheel(mshtml.IHTMLEventObj e)
        {
            var handler = MouseWheel;
            if (handler != null)
            {
                handler(this, new MouseEventArgs(MouseButtons.None, 0, 0, 0, ((mshtml.IHTMLEventObj4)e).wheelDelta));
            }
            return false;
        }
    }
}
