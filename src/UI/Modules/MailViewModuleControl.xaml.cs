/*
 * Shows a conversation's mails, each rendered by a WinForms ActiveWebBrowser inside a
 * WindowsFormsHost, within one WPF scroll area. When a host gets a browser child, the browser is
 * recorded in _browsers and its wheel and key input is redirected to MainScroll. A later change to
 * the host's Tag loads that HTML into the browser. Document completion, visibility and size
 * changes restart a 0.3-second timer, so resizing is debounced into ResizeCallback. ResizeCallback
 * fits heights to content and widths to the control, but only once the view model's Loaded event
 * has succeeded and OpenViewer has run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using ObvoTor.Common;
using ObvoTor.UI.Controls;
using Application = System.Windows.Application;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;

namespace ObvoTor.UI.Modules
{
    public partial class MailViewModuleControl : IFocusEvernoteModuleControl
    {
        private readonly object locker = new object();

        /// <summary>
        /// With a null view model only the XAML is built: no timer, DataContext, teardown or event
        /// wiring is created.
        /// </summary>
        public MailViewModuleControl(ViewModels.NoteViewModels.ConversationViewModel vm)
        {
            if (vm != null)
            {
                ViewModel = vm;
                vm.Loaded += OnVMLoaded;
                // Teardown on Unloaded disposes the view model and every hosted browser, so the
                // control cannot be shown again after it is unloaded once; a later unload finds
                // nothing left to tear down.
                Unloaded += (s, e) =>
                {
                    if (vm == null)
                        return;
                    vm.Dispose();
                    vm.Loaded -= OnVMLoaded;
                    vm = null;
                    foreach (WebBrowerScrollInfo browser in _browsers)
                    {
                        browser.WebBrowser.Dispose();
                    }

                    _browsers.Clear();
                    HwndHost.Dispose();
                };
                InitializeComponent();

                MainVScrollBar.IsVisibleChanged += ScrollBar_IsVisibleChanged;
                MainHScrollBar.IsVisibleChanged += ScrollBar_IsVisibleChanged;
                // The vertical bar follows MainScroll; the horizontal bar is linked to each
                // browser's own ScrollViewer later, in WindowsFormsHost_ChildChanged.
                MainVScrollBar.AddScrollViewer(MainScroll);
                HwndHost.MouseWheel += (o, e) => ScrollMainFor(e.Delta);

                HwndHost.KeyDown += HwndHostKeyDown;

                // Focus is queued at Input priority, which is below Loaded and Render, so it runs
                // after the constructor returns and pending layout work has been processed.
                Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                {
                    SubjectTextBox.Focus();
                    Keyboard.Focus(SubjectTextBox);
                }));

                // Bindings in the XAML resolve against the control itself, reaching the view model
                // through the ViewModel property.
                DataContext = this;

                // This DispatcherTimer constructor starts the timer at once, so it is stopped
                // here; only the size, visibility and document-completed handlers start it.
                _resizeBrowserTimer = new DispatcherTimer(TimeSpan.FromSeconds(0.3), DispatcherPriority.Normal,
                                                          ResizeCallback, Dispatcher);
                if (_resizeBrowserTimer.IsEnabled)
                {
                    _resizeBrowserTimer.Stop();
                }
                // The loading placeholder stays up until OnVMLoaded either opens the viewer or
                // shows the failure message.
                LoadingDummy.IsLoading = true;
            }
            else
            {
                InitializeComponent();
            }
        }

        #region Constants

        /// <summary>
        /// Upper bound, in pixels, for a browser's height; taller content is clipped and the note's
        /// ellipsis flag is raised.
        /// </summary>
        private const int MaxBrowserHeight = 32000;

        #endregion

        #region Fields

        private readonly DispatcherTimer _resizeBrowserTimer;
        /// <summary>
        /// One entry per browser registered in WindowsFormsHost_ChildChanged; the list is cleared
        /// only on unload.
        /// </summary>
        private readonly List<WebBrowerScrollInfo> _browsers = new List<WebBrowerScrollInfo>();
        /// <summary>
        /// Set by OpenViewer; until it is true, timer ticks do no resizing.
        /// </summary>
        private bool _viewerOpened;
        /// <summary>
        /// Widest browser width reached in the current ResizeBrowsers pass, starting at the control
        /// width minus 80; narrower hosts get right margin up to it.
        /// </summary>
        private int _maxControlWidth = 400;

        #endregion

        #region Properties

        public ViewModels.NoteViewModels.ConversationViewModel ViewModel { get; set; }

        #endregion

        public void SetTitleFocus()
        {
            SubjectTextBox.Focus();
            Keyboard.Focus(SubjectTextBox);
        }

        /// <summary>
        /// When both bars are visible, each gets a 20-pixel margin on the side toward the other, so
        /// they stop short of each other's end; otherwise that margin is reset to 0.
        /// </summary>
        private void ScrollBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (MainVScrollBar.Visibility == Visibility.Visible &&
                MainHScrollBar.Visibility == Visibility.Visible)
            {
                MainHScrollBar.Margin = new Thickness(MainHScrollBar.Margin.Left, MainHScrollBar.Margin.Top, 20,
                                                      MainHScrollBar.Margin.Bottom);
                MainVScrollBar.Margin = new Thickness(MainVScrollBar.Margin.Left, MainVScrollBar.Margin.Top,
                                                      MainVScrollBar.Margin.Right, 20);
            }
            else
            {
                MainHScrollBar.Margin = new Thickness(MainHScrollBar.Margin.Left, MainHScrollBar.Margin.Top, 0,
                                                      MainHScrollBar.Margin.Bottom);
                MainVScrollBar.Margin = new Thickness(MainVScrollBar.Margin.Left, MainVScrollBar.Margin.Top,
                                                      MainVScrollBar.Margin.Right, 0);
            }
        }

        private void UpdateCheckEmailElement(object sender, RoutedEventArgs e)
        {
            ViewModel.UpdateSelectedMail();
        }

        /// <summary>
        /// Throws if the sender is not a WindowsFormsHost. Browsers whose DocumentText is null are
        /// not registered or hooked. The Tag watcher added here calls BrowserInitialization on each
        /// Tag change until WindowsFormsHost_OnUnloaded removes it.
        /// </summary>
        private void WindowsFormsHost_ChildChanged(object sender, ChildChangedEventArgs e)
        {
            var host = sender as WindowsFormsHost;
            if (host == null)
            {
                throw new NullReferenceException("WindowsFormsHost was null");
            }
            var browser = host.Child as ActiveWebBrowser;
            if (browser == null || browser.DocumentText == null)
            {
                return;
            }

            var scrollViewer = host.Parent as ScrollViewer;
            if (scrollViewer != null)
            {
                MainHScrollBar.AddScrollViewer(scrollViewer);
            }
            browser.MouseWheel += webBrowser_MouseWheel;
            browser.PreviewKeyDown += wb_PreviewKeyDown;
            DependencyPropertyDescriptor.FromProperty(TagProperty, typeof (FrameworkElement))
                                        .AddValueChanged(host, BrowserInitialization);
            _browsers.Add(new WebBrowerScrollInfo(browser, host));
        }

        private void wb_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // The WinForms virtual-key code is mapped to a WPF Key so browser key presses get the
            // same paging keys; the result is ignored and the browser still receives the key.
            HandleMainScrollKey(KeyInterop.KeyFromVirtualKey((int) e.KeyCode));
        }

        /// <summary>
        /// Unsubscribes itself, so it runs once for each document BrowserInitialization loads: it
        /// records a minimal width and restarts the resize timer.
        /// </summary>
        private void WebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            var wb = sender as ActiveWebBrowser;
            if (wb != null)
            {
                wb.DocumentCompleted -= WebBrowser_DocumentCompleted;
                // Ends the single navigation that BrowserInitialization allowed for loading the
                // document.
                wb.AllowNavigationOnce = false;
                if (wb != null)
                {
                    if (wb.Document != null && wb.Document.Body != null)
                    {
                        // If the rendered body is wider than the browser, the browser is widened
                        // and the width is recorded as a floor for ResizeBrowsers. For example, a
                        // 900-pixel body in a 620-pixel browser gives Width 900 and MinimalWidth
                        // 900.
                        int width = wb.Document.Body.ScrollRectangle.Width;

                        if (width > wb.Width)
                        {
                            wb.Width = width;
                            WebBrowerScrollInfo scrollInfo = _browsers.Find(w => w.WebBrowser == wb);
                            scrollInfo.HaveMinimalWidth = true;
                            scrollInfo.MinimalWidth = width;
                        }
                    }
                }
            }
            // Stop then Start restarts the 0.3-second interval, so resizing happens once, 0.3
            // seconds after the last event.
            _resizeBrowserTimer.Stop();
            _resizeBrowserTimer.Start();
        }

        /// <summary>
        /// Sizes each browser to its body's height plus 20 and to the control width minus 80, or to
        /// its recorded minimal width if larger. It right-pads narrower hosts so they line up with
        /// the widest one. Example: ActualWidth 700 gives maxWidth 620. A browser with minimal
        /// width 900 becomes 900 wide and raises _maxControlWidth to 900. A following browser at
        /// 620 then gets a right margin of 280.
        /// </summary>
        private void ResizeBrowsers()
        {
            try
            {
                var maxWidth = (int) ActualWidth - 80;
                _maxControlWidth = maxWidth;
                foreach (WebBrowerScrollInfo info in _browsers)
                {
                    ActiveWebBrowser wb = info.WebBrowser;
                    if (wb != null)
                    {
                        if (wb.Document != null)
                        {
                            if (wb.Document.Body != null)
                            {
                                var noteView = info.Host.DataContext as ViewModels.NoteViewModels.NoteViewModel;
                                if (noteView != null)
                                {
                                    noteView.BrowserScrollEllipsisVisible = false;
                                    // The 20 pixels are added to the body's scroll height. Only
                                    // visible hosts are clipped to MaxBrowserHeight and flagged
                                    // with the ellipsis.
                                    wb.Height = wb.Document.Body.ScrollRectangle.Height + 20;
                                    if (wb.Height > MaxBrowserHeight && info.Host.IsVisible)
                                    {
                                        wb.Height = MaxBrowserHeight;
                                        noteView.BrowserScrollEllipsisVisible = true;
                                    }
                                }

                                // The minimal width applies only when it is at least maxWidth;
                                // otherwise the browser takes the control-derived width.
                                if (!info.HaveMinimalWidth || (info.MinimalWidth < maxWidth))
                                {
                                    wb.Width = maxWidth;
                                }
                                else
                                {
                                    wb.Width = info.MinimalWidth;
                                }
                                if (wb.Width > _maxControlWidth)
                                {
                                    _maxControlWidth = wb.Width;
                                }
                                else
                                {
                                    _browsers.Find(w => w.WebBrowser == wb).Host.Margin = new Thickness(0, 0,
                                                                           _maxControlWidth - wb.Width, 0);
                                }
                                // Layout is forced synchronously so the host's arrangement is
                                // current before the next browser is measured.
                                info.Host.InvalidateArrange();
                                info.Host.UpdateLayout();

                                if (wb.Width < _maxControlWidth)
                                {
                                    info.Host.Margin = new Thickness(info.Host.Margin.Left,
                                                                     info.Host.Margin.Top,
                                                                     _maxControlWidth - info.WebBrowser.Width,
                                                                     info.Host.Margin.Bottom);
                                }
                            }
                        }
                    }
                }
                MainScroll.InvalidateArrange();
                MainScroll.UpdateLayout();
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failing pass does not escape the timer
                // tick.
                LogWrapper.Error("Mail module resize browsers error", ex);
            }
        }

        /// <summary>
        /// Swaps the loading placeholder for the HwndHost, scrolls to the top and shows both bars;
        /// the flag makes every later call skip this.
        /// </summary>
        private void OpenViewer()
        {
            if (!_viewerOpened)
            {
                LoadingDummy.Visibility = Visibility.Collapsed;
                HwndHost.Visibility = Visibility.Visible;
                MainVScrollBar.Resize();
                MainScroll.ScrollToTop();
                MainHScrollBar.Visibility = Visibility.Visible;
                MainHScrollBar.AutoEnable = true;
                MainVScrollBar.Visibility = Visibility.Visible;
                MainVScrollBar.AutoEnable = true;
            }
            _viewerOpened = true;
        }

        /// <summary>
        /// Pairs with the AddValueChanged in WindowsFormsHost_ChildChanged, so Tag changes on an
        /// unloaded host no longer reload its browser.
        /// </summary>
        private void WindowsFormsHost_OnUnloaded(object sender, RoutedEventArgs e)
        {
            DependencyPropertyDescriptor.FromProperty(TagProperty, typeof(FrameworkElement)).RemoveValueChanged(sender, BrowserInitialization);
        }

        /// <summary>
        /// Loads the host's Tag string as the browser's HTML, falling back to "&amp;nbsp;" when the
        /// Tag is null or not a string. The width is set first to the same control width minus 80
        /// that ResizeBrowsers uses. The completion handler is attached before DocumentText is
        /// assigned, so the load's DocumentCompleted event reaches it.
        /// </summary>
        private void BrowserInitialization(object sender, EventArgs e)
        {
            LogWrapper.Debug("BrowserInitialization {");
            var host = sender as WindowsFormsHost;
            if (host == null || host.Child == null)
            {
                return;
            }
            var wb = (host.Child as ActiveWebBrowser);
            if (wb == null)
            {
                return;
            }
            wb.AllowNavigationOnce = true;
            wb.Width = (int)ActualWidth - 80;
            var currentHtml = host.Tag as string ?? "&nbsp;";

            wb.DocumentCompleted += WebBrowser_DocumentCompleted;
            wb.DocumentText = currentHtml;

            wb.Update();
            LogWrapper.Debug("} BrowserInitialization");
        }

        private void MainScroll_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = HandleMainScrollKey(e.Key);
        }

        /// <summary>
        /// While the subject box has focus, the key is routed to it through the workaround helper;
        /// otherwise only the scroll keys are handled.
        /// </summary>
        private void HwndHostKeyDown(object sender, KeyEventArgs e)
        {
            if (SubjectTextBox.IsFocused)
            {
                ShamefulWorkarounds.HandleRouteEventsInsideHwndSourceHost(e, SubjectTextBox);
            }
            else
            {
                e.Handled = HandleMainScrollKey(e.Key);
            }
        }

        /// <summary>
        /// Returns true only for PageUp, PageDown, Home and End, so callers mark only those keys
        /// handled and others pass on.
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
            }
            return false;
        }


        private void webBrowser_MouseWheel(object sender, MouseEventArgs e)
        {
            ScrollMainFor(e.Delta);
        }

        private void ScrollMainFor(int delta)
        {
            // A synthetic WPF wheel event with timestamp 0 is raised on MainScroll, so wheel turns
            // over a WinForms browser or the HwndHost scroll the WPF area.
            var forwardedArgs = new MouseWheelEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, delta)
            {
                RoutedEvent = System.Windows.Input.Mouse.MouseWheelEvent,
                Source = MainScroll
            };
            MainScroll.RaiseEvent(forwardedArgs);
        }

        private void OnVMLoaded(object sender, OperationCompletedEventArgs e)
        {
            // The work is marshalled to the dispatcher with BeginInvoke, so the UI is updated on
            // the dispatcher thread. On failure the placeholder stops loading and shows the
            // message, with an optional alert owned by the window's handle. On success every
            // browser's one-off navigation is closed and the viewer opens.
            Dispatcher.BeginInvoke(new Action<object>(s =>
            {
                if (!e.Success)
                {
                    LoadingDummy.Message = "";
                    LoadingDummy.IsLoading = false;
                    LoadingDummy.SubMessage = e.Message;
                    if (StringExtensions.IsNullOrWhiteSpace(e.AlertBoxContent) == false)
                    {
                        MessageWindow.ShowWindow(e.AlertBoxContent, new WindowInteropHelper(Window.GetWindow(this)).Handle);
                    }
                }
                else
                {
                    foreach (WebBrowerScrollInfo browser in _browsers)
                    {
                        browser.WebBrowser.AllowNavigationOnce = false;
                    }
                    OpenViewer();
                }
            }), this);
        }

        private void UIElement_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _resizeBrowserTimer.Stop();
            _resizeBrowserTimer.Start();
        }

        private void FrameworkElement_OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops child elements from scrolling MainScroll when they
            // ask to be brought into view.
            e.Handled = true;
        }

        private void MailViewModuleControl_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_resizeBrowserTimer.IsEnabled)
            {
                _resizeBrowserTimer.Stop();
            }
            _resizeBrowserTimer.Start();
        }

       
        /// <summary>
        /// Stopping first makes each tick one-shot. Ticks before OpenViewer are dropped and nothing
        /// retries until another event restarts the timer. Inside one pass a body's height is read
        /// before the width changes, so the second pass takes heights after the first pass has set
        /// widths and run layout.
        /// </summary>
        private void ResizeCallback(object sender, EventArgs e)
        {
            _resizeBrowserTimer.Stop();
            if (_viewerOpened)
            {
                ResizeBrowsers();
                ResizeBrowsers();
                MainVScrollBar.Resize();
                MainHScrollBar.Resize();
            }
            
        }
    }
}
