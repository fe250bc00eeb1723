/*
 * Shows a greeting window that fades in on first render, then fades out and closes itself after it
 * loses focus. Reactivating it before the timer fires cancels the fade. _closing marks a pending
 * fade-out and is shared by the activation handlers and the timer. _finalClosing is set by the
 * Closing event and keeps the timer and button from calling Close again.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ObvoTor.UI
{
    public partial class GreetingsWindow
    {
        private readonly DispatcherTimer _closeTimer;
        private bool _shown, _closing, _finalClosing;
        private readonly DoubleAnimation _show;
        private readonly DoubleAnimationUsingKeyFrames _hide;

        public int PointerOffset = 310;

        public GreetingsWindow(IntPtr parentHWND)
        {
            InitializeComponent();

            if (parentHWND != IntPtr.Zero)
            {
                // Sets a native window handle as the owner of this WPF window; a zero handle
                // leaves it unowned.
                new WindowInteropHelper(this) { Owner = parentHWND };
            }

            Deactivated += GreetingsWindow_Deactivated;
            Activated += GreetingsWindow_Activated;

            // Opacity holds at 1 for the first second, then falls linearly to 0 at three seconds.
            _hide = new DoubleAnimationUsingKeyFrames { Duration = TimeSpan.FromSeconds(3) };
            _hide.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1))));
            _hide.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(3))));
            _show = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.5)));

            // The four-second interval lets the three-second fade finish before Close runs.
            _closeTimer = new DispatcherTimer(new TimeSpan(0, 0, 4), DispatcherPriority.Background, Timer_Tick, Dispatcher);
            // This constructor overload starts the timer, so it is stopped until a deactivation
            // starts it.
            _closeTimer.Stop();
            Closing += (o, args) => { _finalClosing = true; };
        }

        private void GreetingsWindow_Activated(object sender, EventArgs e)
        {
            if (_closing)
            {
                _closeTimer.Stop();
                _closing = false;
                // Passing null removes the running fade, so the local Opacity of 1 shows again.
                BeginAnimation(OpacityProperty, null);
                Opacity = 1;
            }
        }

        private void GreetingsWindow_Deactivated(object sender, EventArgs e)
        {
            if (!_closing)
            {
                BeginAnimation(OpacityProperty, _hide);
                _closeTimer.Start();
                _closing = true;
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each deactivation produce at most one tick.
            _closeTimer.Stop();
            if (_closing && !_finalClosing)
            {
                Close();
            }
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            if (_shown)
            {
                return;
            }

            _shown = true;
            BeginAnimation(OpacityProperty, _show);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!_finalClosing)
            {
                Close();
            }
        }
    }
}
