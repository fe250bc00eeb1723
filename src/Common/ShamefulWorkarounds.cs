/*
 * Static helpers for keyboard and focus handling where WPF content is hosted inside Outlook. One
 * re-raises certain key presses directly on a TextBox. The other hides and re-shows Outlook's
 * preview pane, keeping its earlier visibility, then gives focus to the given window.
 */
using ObvoTor.UI;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using System.Windows;
using System.Windows.Input;
using Window = System.Windows.Window;

namespace ObvoTor.Common
{
    public static class ShamefulWorkarounds
    {
        public static void HandleRouteEventsInsideHwndSourceHost(KeyEventArgs e, System.Windows.Controls.TextBox box)
        {
            //Single-key presses which get passed down into an HwndSource need to be rerouted so that the host's
            //key events don't get the e.Handled==true eventargs that effectively eat the keystrokes.
            switch (e.Key)
            {
                case Key.Left:
                case Key.Right:
                case Key.End:
                case Key.Home:
                case Key.Space:
                    // With either Alt key held, the event is left untouched and unhandled.
                    if (!(Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)))
                    {
                        // The copy is raised as a KeyDown on the box itself, and the original is
                        // then marked handled so the key is not processed twice.
                        box.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(box), 0, e.Key) { RoutedEvent = Keyboard.KeyDownEvent });
                        e.Handled = true;
                    }
                    break;
            }
        }

        public static void HandleOutlookFocusIssue(EvernoteWindow evernoteWindow)
        {
            Microsoft.Office.Interop.Outlook.Explorer outlookExplorer = ClipperConnect.Application.ActiveExplorer();
            // With no active explorer nothing is done, not even focusing the window.
            if (outlookExplorer != null)
            {
                var isPreviewPaneVisible = outlookExplorer.IsPaneVisible(OlPane.olPreview);
                outlookExplorer.ShowPane(OlPane.olPreview, false);
                outlookExplorer.ShowPane(OlPane.olPreview, isPreviewPaneVisible);
                evernoteWindow.Focus();
            }
        }
    }
}
