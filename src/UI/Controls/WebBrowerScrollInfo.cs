using System.Windows.Forms.Integration;

namespace ObvoTor.UI.Controls
{
    /// <summary>
    /// A module's record of one hosted browser: the browser, its WPF host, and the content width
    /// below which the browser is not shrunk.
    /// </summary>
    public class WebBrowerScrollInfo
    {
        public WebBrowerScrollInfo(ActiveWebBrowser webBrowser, WindowsFormsHost host)
        {
            WebBrowser = webBrowser;
            Host = host;
        }

        public ActiveWebBrowser WebBrowser { get; private set; }

        public WindowsFormsHost Host { get; private set; }

        /// <summary>
        /// True once the document turned out wider than the browser; MinimalWidth then holds
        /// that width.
        /// </summary>
        public bool HaveMinimalWidth { get; set; }

        public int MinimalWidth { get; set; }
    }
}
