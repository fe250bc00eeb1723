/*
 * Shows one loaded item in a hosted WinForms browser below a subject box, with custom scroll bars
 * driving the outer scroll viewers. The browser's content arrives through the host's Tag. A Tag
 * change runs BrowserInitialization, which writes the text into the browser. DocumentCompleted
 * then sizes every tracked browser and, on the first completion, swaps the loading placeholder for
 * the viewer. Wheel and paging keys raised inside the browser or host are redirected to
 * MainScroll, size changes are debounced through a 300 ms timer, and unload disposes the view
 * model and browsers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using ObvoTor.Common;
using ObvoTor.UI.Controls;
using ObvoTor.ViewModels.NoteViewModels;
using MessageBox = System.Windows.MessageBox;

namespace ObvoTor.UI.Modules
{
    public partial class ItemViewModuleControl : IFocusEvernoteModuleControl
    {
        public SingleItemViewModel ViewModel { get; set; }

        /// <summary>
        /// With a null view model only the XAML is built, and none of the handlers, scroll bar
        /// links, browser tracking or resize timer below are set up.
        /// </summary>
        public ItemViewModuleControl(SingleItemViewModel vm)
        {
            if (vm != null)
            {
                ViewModel = vm;
                vm.Loaded += OnNoteLoaded;
                // On unload, every browser in _browsers is disposed and the list is cleared. The
                // control is not usable after that, and a later unload does nothing.
                Unloaded += (s, e) =>
                    {
                        if (vm == null)
                            return;
                        vm.Dispose();
                        vm.Loaded -= OnNoteLoaded;
                        vm = null;

                        foreach (var browser in _browsers)
                        {
                            browser.WebBrowser.Dispose();
                        }
                        _browsers.Clear();
                    };

                // Must run before the lines below, because it creates the named elements
                // (MainVScrollBar, Browser, WindowsFormsHost and others) that they use.
                InitializeComponent();

                // Both bars share one handler, which reserves a 20-unit corner only while both are
                // visible.
                MainVScrollBar.IsVisibleChanged += ScrollBar_IsVisibleChanged;
                MainHScrollBar.IsVisibleChanged += ScrollBar_IsVisibleChanged;
                // The vertical bar drives the outer MainScroll, while the horizontal bar drives
                // only the viewer around the browser.
                MainVScrollBar.AddScrollViewer(MainScroll);
                MainHScrollBar.AddScrollViewer(WebScrollViewer);

                Browser.MouseWheel += webBrowser_MouseWheel;
                Browser.DocumentKeyDown += wb_DocumentKeyDown;
                // The host's Tag carries the document text, so every Tag change runs
                // BrowserInitialization; WindowsFormsHost_OnUnloaded removes this handler again.
                System.ComponentModel.DependencyPropertyDescriptor.FromProperty
                    (FrameworkElement.TagProperty, typeof(FrameworkElement)).AddValueChanged(WindowsFormsHost, BrowserInitialization);
                // The browser from the XAML is tracked here so that ResizeBrowsers and
                // WebBrowser_DocumentCompleted can find its host and minimum width.
                _browsers.Add(new WebBrowerScrollInfo(Browser, WindowsFormsHost));

                HwndHost.MouseWheel +=
                    (o, e) =>
                        {
                            ScrollMainFor(e.Delta);
                        };
                HwndHost.KeyDown += HwndHostKeyDown;
                // Input priority runs after queued layout and render work, so the focus request
                // reaches a subject box that is already laid out.
                Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                    {
                        SubjectTextBox.Focus();
                        Keyboard.Focus(SubjectTextBox);
                    }));
                // XAML bindings resolve against the control itself and reach the item through the
                // ViewModel property.
                DataContext = this;
                // The placeholder keeps loading until OpenViewer hides it or OnNoteLoaded reports
                // a failure.
                LoadingDummy.IsLoading = true;

                // This constructor overload starts the timer immediately, so it is stopped here
                // and first runs when Control_OnSizeChanged starts it.
                _resizeTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(300), DispatcherPriority.Normal, ResizeCallback, Dispatcher);
                if (_resizeTimer.IsEnabled)
                {
                    _resizeTimer.Stop();
                }
            }
            else
            {
                InitializeComponent();
            }

        }

        public void SetTitleFocus()
        {
            SubjectTextBox.Focus();
            Keyboard.Focus(SubjectTextBox);
        }

        private void ScrollBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // For example, with both bars shown the horizontal bar ends 20 units short on the
            // right and the vertical bar 20 units short at the bottom, so they do not overlap in
            // the corner.
            if (MainVScrollBar.Visibility == Visibility.Visible && MainHScrollBar.Visibility == Visibility.Visible)
            {
                MainHScrollBar.Margin = new Thickness(MainHScrollBar.Margin.Left, MainHScrollBar.Margin.Top, 20, MainHScrollBar.Margin.Bottom);
                MainVScrollBar.Margin = new Thickness(MainVScrollBar.Margin.Left, MainVScrollBar.Margin.Top, MainVScrollBar.Margin.Right, 20);
            }
            else
            {
                MainHScrollBar.Margin = new Thickness(MainHScrollBar.Margin.Left, MainHScrollBar.Margin.Top, 0, MainHScrollBar.Margin.Bottom);
                MainVScrollBar.Margin = new Thickness(MainVScrollBar.Margin.Left, MainVScrollBar.Margin.Top, MainVScrollBar.Margin.Right, 0);
            }

        }

        private void WindowsFormsHost_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs once per load, because the handler detaches itself after BrowserInitialization
        /// attached it, and clearing AllowNavigationOnce closes the navigation opened for
        /// DocumentText. If the rendered body is wider than the browser, that width becomes a
        /// stored minimum. For example, a 900-wide browser showing a 1200-wide body becomes 1200
        /// wide with MinimalWidth 1200.
        /// </summary>
        private void WebBrowser_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            var wb = sender as ActiveWebBrowser;
            if (wb != null)
            {
                wb.AllowNavigationOnce = false;
                wb.DocumentCompleted -= WebBrowser_DocumentCompleted;
                if (wb.Document != null && wb.Document.Body != null)
                {
                    var width = wb.Document.Body.ScrollRectangle.Width;
                    if (width > wb.Width)
                    {
                        wb.Width = width;
                        var scrollInfo =_browsers.Find(w => w.WebBrowser == wb);
                        scrollInfo.HaveMinimalWidth = true;
                        scrollInfo.MinimalWidth = width;
                    }
                }
            }
            // Resizing and opening run even when the sender is not an ActiveWebBrowser.
            ResizeBrowsers();
            OpenViewer();
        }

        /// <summary>
        /// Each browser's height is its content height plus 20, capped at 32000 only while its host
        /// is visible. Its width is the control width minus 80, unless a larger stored minimum
        /// applies. For example, with ActualWidth 1000 the target is 920. A browser with
        /// MinimalWidth 1200 stays 1200 and raises _maxControlWidth to 1200. A narrower browser
        /// handled after it gets a right margin of 1200 minus its width, so the hosts line up with
        /// the widest one.
        /// </summary>
        private void ResizeBrowsers()
        {

            var maxWidth = (int)ActualWidth - 80;
            _maxControlWidth = maxWidth;
            foreach (var scrollInfo in _browsers)
            {
                var wb = scrollInfo.WebBrowser;
                if (wb != null && wb.Document != null && wb.Document.Body != null)
                {
                    wb.Height = wb.Document.Body.ScrollRectangle.Height + 20;
                    // The ellipsis flag is reset for each browser, so with several browsers the
                    // last one processed decides it.
                    ViewModel.BrowserScrollEllipsisVisible = false;
                    if (wb.Height > MaxBrowserHeight && scrollInfo.Host.IsVisible)
                    {
                        wb.Height = MaxBrowserHeight;
                        ViewModel.BrowserScrollEllipsisVisible = true;
                    }
                    
                    if (!scrollInfo.HaveMinimalWidth || scrollInfo.MinimalWidth < maxWidth)
                    {
                        wb.Width = maxWidth;
                    }
                    else
                    {
                        wb.Width = scrollInfo.MinimalWidth;
                    }
                    if (wb.Width > _maxControlWidth)
                    {
                        _maxControlWidth = wb.Width;
                    }
                    else
                    {
                        _browsers.Find(w => w.WebBrowser == wb).Host.Margin = new Thickness(0, 0, _maxControlWidth - wb.Width, 0);
                    }
                    // Forces the host to re-measure now, so the new browser size is applied before
                    // the margin is adjusted below.
                    scrollInfo.Host.InvalidateArrange();
                    scrollInfo.Host.UpdateLayout();
                    if (wb.Width < _maxControlWidth)
                    {
                        scrollInfo.Host.Margin = new Thickness(scrollInfo.Host.Margin.Left, scrollInfo.Host.Margin.Top, _maxControlWidth - scrollInfo.WebBrowser.Width, scrollInfo.Host.Margin.Bottom);
                    }
                }
            }
        }

        /// <summary>
        /// The first call reveals the viewer and enables both bars. Later calls only resize the
        /// horizontal bar, whose extent depends on the browser widths just set.
        /// </summary>
        private void OpenViewer()
        {
            if (!_viewerOpened)
            {
                LoadingDummy.Visibility = Visibility.Hidden;
                HwndHost.Visibility = Visibility.Visible;
                MainVScrollBar.Resize();
                MainScroll.ScrollToTop();
                MainHScrollBar.Visibility = Visibility.Visible;
                MainHScrollBar.AutoEnable = true;
                MainVScrollBar.Visibility = Visibility.Visible;
                MainVScrollBar.AutoEnable = true;
            }
            MainHScrollBar.Resize();
            _viewerOpened = true;
        }

        private void WindowsFormsHost_OnUnloaded(object sender, RoutedEventArgs e)
        {
            System.ComponentModel.DependencyPropertyDescriptor.FromProperty
                (FrameworkElement.TagProperty, typeof(FrameworkElement)).RemoveValueChanged(sender, BrowserInitialization);
        }

        /// <summary>
        /// Hosts without an ActiveWebBrowser child are ignored, and a Tag that is not a string only
        /// sets the width. The completion handler is attached before DocumentText is assigned, so
        /// the load cannot finish unobserved. AllowNavigationOnce lets this one load through and is
        /// cleared in WebBrowser_DocumentCompleted.
        /// </summary>
        private void BrowserInitialization(object sender, EventArgs e)
        {
            var host = sender as System.Windows.Forms.Integration.WindowsFormsHost;
            if (host == null || host.Child == null)
            {
                return;
            }

            var wb = host.Child as ActiveWebBrowser;
            if (wb == null)
            {
                return;
            }
            wb.Width = (int)ActualWidth - 80;
            var body = host.Tag as string;
            if (body != null)
            {
                wb.AllowNavigationOnce = true;
                wb.DocumentCompleted += WebBrowser_DocumentCompleted;
                wb.DocumentText = body;
                wb.Update();
            }
        }

        /// <summary>
        /// The key arrives from the HTML document as a virtual-key code and is mapped to a WPF Key.
        /// Focus then moves to MainScroll, so later keys go through its preview handler instead of
        /// the browser.
        /// </summary>
        private void wb_DocumentKeyDown(object sender, MsHtmlEventArgs e)
        {
            var wb = sender as ActiveWebBrowser;
            if (wb != null && wb.Document != null)
            {
                HandleMainScrollKey(KeyInterop.KeyFromVirtualKey(e.EventObj.keyCode));
                MainScroll.Focus();
            }
        }

        private void MainScroll_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = HandleMainScrollKey(e.Key);
        }

        void HwndHostKeyDown(object sender, KeyEventArgs e)
        {
            // While the subject box has focus, keys are passed to it instead of scrolling, so Home
            // and End still move the caret there.
            if (!SubjectTextBox.IsFocused)
            {
                e.Handled = HandleMainScrollKey(e.Key);
            }
            else
            {
                ObvoTor.Common.ShamefulWorkarounds.HandleRouteEventsInsideHwndSourceHost(e, SubjectTextBox);
            }
        }

        /// <summary>
        /// Returns true only for PageUp, PageDown, Home and End. Callers store the result in
        /// Handled, so every other key keeps its normal routing.
        /// </summary>
        private bool HandleMainScrollKey(Key key)
        {
            switch (key)
            {
                case Key.PageUp:
                    MainScroll.PageUp();
                    return true;
                case Key.PageDown:
                    MainScroll.PageDown();
                    return true;
                case Key.Home:
                    MainScroll.ScrollToHome();
                    return true;
                case Key.End:
                    MainScroll.ScrollToEnd();
                    return true;
                default:
                    return false;
            }
        }

        private void webBrowser_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            ScrollMainFor(e.Delta);
        }

        /// <summary>
        /// Builds a synthetic wheel event with timestamp 0 and raises it on MainScroll, which
        /// scrolls as if the wheel had turned over it. The delta keeps its sign, so a positive
        /// value scrolls up.
        /// </summary>
        private void ScrollMainFor(int delta)
        {
            var forwardedArgs = new MouseWheelEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, delta);
            forwardedArgs.RoutedEvent = System.Windows.Input.Mouse.MouseWheelEvent;
            forwardedArgs.Source = MainScroll;
            MainScroll.RaiseEvent(forwardedArgs);
        }

        public void OnNoteLoaded(object sender, OperationCompletedEventArgs e)
        {
            // The event may arrive off the UI thread, so the work is queued on the dispatcher.
            // Only failure is handled here, because on success the placeholder is hidden by
            // OpenViewer after the document completes.
            Dispatcher.BeginInvoke(new Action<object>(s =>
            {
                if (!e.Success)
                {
                    LoadingDummy.Message = "";
                    LoadingDummy.IsLoading = false;
                    LoadingDummy.SubMessage = e.Message;
                    if (!StringExtensions.IsNullOrWhiteSpace(e.AlertBoxContent))
                    {
                        // The alert is owned by the native handle of the window that contains this
                        // control.
                        MessageWindow.ShowWindow(e.AlertBoxContent, new WindowInteropHelper(Window.GetWindow(this)).Handle);
                    }
                }
            }), this);
        }

        /// <summary>
        /// Runs after every layout pass, so the custom bars follow any content or viewport change.
        /// </summary>
        private void UIElement_OnLayoutUpdated(object sender, System.EventArgs e)
        {
            MainVScrollBar.Resize();
            MainHScrollBar.Resize();
        }

        /// <summary>
        /// Each size change restarts the 300 ms interval. For example, dragging a window edge for a
        /// second ends in a single ResizeBrowsers call 300 ms after the last change.
        /// </summary>
        private void Control_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_resizeTimer.IsEnabled)
            {
                _resizeTimer.Stop();
            }
            _resizeTimer.Start();
        }

        /// <summary>
        /// Set on the first OpenViewer call and never cleared.
        /// </summary>
        private bool _viewerOpened;
        private const int MaxBrowserHeight = 32000;
        /// <summary>
        /// Widest browser width seen in the latest ResizeBrowsers pass, used to right-align
        /// narrower hosts.
        /// </summary>
        private int _maxControlWidth;
        private readonly DispatcherTimer _resizeTimer;
        private void ResizeCallback(object sender, EventArgs e)
        {
            // Stopping makes each started interval fire only once.
            _resizeTimer.Stop();
            ResizeBrowsers();
        }
        #region Browsers
        /// <summary>
        /// One entry per hosted browser, holding its host and any minimum width found when its
        /// document completed. The list is emptied when the control unloads.
        /// </summary>
        private readonly System.Collections.Generic.List<WebBrowerScrollInfo> _browsers =
            new System.Collections.Generic.List<WebBrowerScrollInfo>();
        #endregion
    }
}
