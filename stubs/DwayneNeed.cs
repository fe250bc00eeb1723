// Small working replacement for Microsoft.DwayneNeed.Interop (not a host program; no package
// serves it here): HwndSourceHost shows its Child in an HwndSource of its own, created as a child
// window of the host's parent window, so WPF content can sit above other hosted HWNDs.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Markup;

namespace Microsoft.DwayneNeed.Interop
{
    [ContentProperty("Child")]
    public class HwndSourceHost : HwndHost
    {
        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;

        private readonly HwndSourceHostRoot _root = new HwndSourceHostRoot();
        private HwndSource _source;

        public HwndSourceHost()
        {
            // The root is the top of a separate visual tree, which inherits nothing from the
            // host: the DataContext is passed on by hand. Input stays inside that tree.
            _root.SetBinding(DataContextProperty, new Binding("DataContext") { Source = this });
        }

        // Kept on the root, so changing it after the window exists updates what is shown.
        public UIElement Child
        {
            get { return _root.Child; }
            set { _root.Child = value; }
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            var parameters = new HwndSourceParameters(GetType().Name)
            {
                WindowStyle = WS_CHILD | WS_VISIBLE,
                ParentWindow = hwndParent.Handle,
                Width = (int)Math.Max(1, ActualWidth),
                Height = (int)Math.Max(1, ActualHeight)
            };
            _source = new HwndSource(parameters) { RootVisual = _root };
            return new HandleRef(this, _source.Handle);
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            if (_source == null) return;
            _source.RootVisual = null;
            _source.Dispose();
            _source = null;
        }
    }

    // Root visual of the HwndSource; code tells hosted content apart by testing for this type.
    public class HwndSourceHostRoot : Decorator { }
}
