using System;

namespace ObvoTor.UI.Controls
{
    /// <summary>
    /// Carries the mshtml event object of an event raised inside a browser's document.
    /// </summary>
    public class MsHtmlEventArgs : EventArgs
    {
        public MsHtmlEventArgs(mshtml.IHTMLEventObj eventObj)
        {
            EventObj = eventObj;
        }

        public mshtml.IHTMLEventObj EventObj { get; private set; }
    }
}
