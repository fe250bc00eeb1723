// Stand-in for the mshtml interop assembly (the IE engine, a host program): only the members this
// add-in calls. On Windows the real Microsoft.mshtml PIA replaces it.
namespace mshtml
{
    public delegate void HTMLDocumentEvents2_onkeydownEventHandler(IHTMLEventObj pEvtObj);
    public delegate bool HTMLDocumentEvents2_onmousewheelEventHandler(IHTMLEventObj pEvtObj);

    public interface IHTMLEventObj
    {
        int keyCode { get; }
    }

    // As in the real PIA, wheelDelta is on IHTMLEventObj4, not IHTMLEventObj; the event object has both.
    public interface IHTMLEventObj4
    {
        int wheelDelta { get; }
    }

    public interface HTMLDocumentEvents2_Event
    {
        event HTMLDocumentEvents2_onkeydownEventHandler onkeydown;
        event HTMLDocumentEvents2_onmousewheelEventHandler onmousewheel;
    }
}
