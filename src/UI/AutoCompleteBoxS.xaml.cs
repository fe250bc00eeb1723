/*
 * A tag-entry text box with a drop-down of suggestions. Typing pushes the text into its binding
 * source at once, and changes to BoxText re-filter AutoSuggestionList by case-insensitive prefix
 * into SuggestionsListBox and open or close the drop-down through IsDropDownOpen. Picking a
 * suggestion with the mouse or Enter copies it into PTextBox and runs CompleteTagCommand. On load
 * the control hooks its EvernoteWindow's size, location, deactivation and mouse events, so moving
 * the window, leaving it or clicking elsewhere closes the drop-down and, in some cases, commits
 * the typed text. Unloaded removes those hooks, and _parentWindow is the state both handlers
 * share.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ObvoTor.UI
{
    public partial class AutoCompleteBoxS : UserControl
    {
        /// <summary>
        /// Set in Loaded only when the hosting window is an EvernoteWindow. While it is null, no
        /// window handlers are attached and Unloaded has nothing to remove.
        /// </summary>
        private EvernoteWindow _parentWindow;

        /// <summary>
        /// Command that commits the typed tag. It receives this control, or the element that raised
        /// the triggering event, as its parameter.
        /// </summary>
        public static readonly DependencyProperty CompleteTagCommandDependencyProperty = DependencyProperty.RegisterAttached("CompleteTagCommand",
                    typeof (ICommand), typeof (UserControl));

        public ICommand CompleteTagCommand
        {
            get
            {
                return (ICommand)GetValue(CompleteTagCommandDependencyProperty);
            }
            set
            {
                SetValue(CompleteTagCommandDependencyProperty, value);
            }
        }

        /// <summary>
        /// Open state of the suggestion drop-down, false by default. CheckSuggestions and the close
        /// paths in this file are what change it.
        /// </summary>
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.RegisterAttached("IsDropDownOpen",
                typeof(Boolean), typeof(UserControl), new FrameworkPropertyMetadata(false));


        public bool IsDropDownOpen
        {
            get
            {
                return (bool)GetValue(IsDropDownOpenProperty);
            }
            set
            {
                SetValue(IsDropDownOpenProperty, value);
            }
        }


        /// <summary>
        /// Defaults to 300. AffectsRender makes a change trigger a re-render, and this file never
        /// reads the value.
        /// </summary>
        public static readonly DependencyProperty MaxDropDownHeightProperty =
       DependencyProperty.RegisterAttached("MaxDropDownHeight", typeof(int),
       typeof(UserControl), new FrameworkPropertyMetadata(300, FrameworkPropertyMetadataOptions.AffectsRender));

        public int MaxDropDownHeight
        {
            get
            {
                return (int)GetValue(MaxDropDownHeightProperty);
            }
            set
            {
                SetValue(MaxDropDownHeightProperty, value);
            }
        }

        /// <summary>
        /// Default "", so the callback does not run until a real change. Every later change runs
        /// TextChangedCallBack.
        /// </summary>
        public static readonly DependencyProperty BoxTextProperty =
      DependencyProperty.RegisterAttached("BoxText", typeof(String), typeof(UserControl), new FrameworkPropertyMetadata("", TextChangedCallBack));
        public string BoxText
        {
            get
            {
                return (string)GetValue(BoxTextProperty);
            }
            set
            {
                SetValue(BoxTextProperty, value);
            }
        }

        public static readonly DependencyProperty WatermarkTextProperty =
            DependencyProperty.RegisterAttached("WatermarkText", typeof(String), typeof(UserControl), new FrameworkPropertyMetadata(""));

        public string WatermarkText
        {
            get
            {
                return (string)GetValue(WatermarkTextProperty);
            }
            set
            {
                SetValue(WatermarkTextProperty, value);
            }
        }

        /// <summary>
        /// Has no default and stays null until set, in which case CheckSuggestions finds nothing.
        /// Changing the list alone does not re-filter; only a text change or a click in the box
        /// does.
        /// </summary>
        public static readonly DependencyProperty AutoSuggestionListProperty =
        DependencyProperty.Register("AutoSuggestionList", typeof(ObservableCollection<string>), typeof(UserControl));

        public ObservableCollection<string> AutoSuggestionList
        {
            get { return (ObservableCollection<string>)GetValue(AutoSuggestionListProperty); }
            set { SetValue(AutoSuggestionListProperty, value); }
        }
        
        public AutoCompleteBoxS()
        {
            InitializeComponent();
  
        }

        /// <summary>
        /// Skipped in the designer, where no real window exists. The same preview mouse handler
        /// goes on both the window and its ModuleContentControl.
        /// </summary>
        private void AutoCompleteBoxS_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            _parentWindow = Window.GetWindow(this) as EvernoteWindow;
            if (_parentWindow != null)
            {
                _parentWindow.SizeChanged += parentWindow_SizeChanged;
                _parentWindow.Deactivated += parentWindow_Deactivated;
                _parentWindow.LocationChanged += parentWindow_LocationChanged;
                _parentWindow.PreviewMouseDown += _parentWindow_MouseDown;
                _parentWindow.ModuleContentControl.PreviewMouseDown += _parentWindow_MouseDown;
            }
        }

        /// <summary>
        /// Drops the window handlers that Loaded added, so a control that is loaded again does not
        /// get them twice and the window does not keep it alive.
        /// </summary>
        private void AutoCompleteBoxS_OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_parentWindow != null)
            {
                _parentWindow.SizeChanged -= parentWindow_SizeChanged;
                _parentWindow.Deactivated -= parentWindow_Deactivated;
                _parentWindow.LocationChanged -= parentWindow_LocationChanged;
                _parentWindow.PreviewMouseDown -= _parentWindow_MouseDown;
                _parentWindow.ModuleContentControl.PreviewMouseDown -= _parentWindow_MouseDown;
                _parentWindow = null;
            }
        }

        /// <summary>
        /// Any click outside the popup closes it. A click over the popup leaves it open, so the
        /// list's own mouse-up handler can take the selection.
        /// </summary>
        private void _parentWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsDropDownOpen && !Popup.IsMouseOver)
            {
                IsDropDownOpen = false;
            }
        }

        /// <summary>
        /// Finds the element that now holds focus in this control's root, then that element's
        /// visual root. Only when that root is a Window or a HwndSourceHostRoot is the text
        /// committed and the drop-down closed. Focus moving into the popup list, whose content has
        /// its own separate visual root, leaves both untouched.
        /// </summary>
        private void AutoCompleteBoxS_OnLostFocus(object sender, RoutedEventArgs e)
        {
            var root = GetRoot(this);
            var focusedElement = System.Windows.Input.FocusManager.GetFocusedElement(root);
            if (focusedElement != null)
            {
                var elementRoot = GetRoot(focusedElement as DependencyObject);
                if (elementRoot is Window || elementRoot is Microsoft.DwayneNeed.Interop.HwndSourceHostRoot)
                {
                    InvokeCompleteTagCommand();
                    CloseDropDown();
                }
            }
        }

        /// <summary>
        /// Walks VisualTreeHelper parents up to the topmost ancestor, for example TextBox to Grid
        /// to Window returns the Window. An object with no visual parent yields null, not itself.
        /// </summary>
        private DependencyObject GetRoot(DependencyObject obj)
        {
            var parent = VisualTreeHelper.GetParent(obj);
            while (parent != null)
            {
                var nextParent = VisualTreeHelper.GetParent(parent);
                if (nextParent == null)
                    break;
                parent = nextParent;
            }
            return parent;
        }

        /// <summary>
        /// Commits only when a command is set and the box is not empty, so window moves with an
        /// empty box do nothing.
        /// </summary>
        private void InvokeCompleteTagCommand()
        {
            if (CompleteTagCommand != null && PTextBox.Text != string.Empty)
            {
                CompleteTagCommand.Execute(this);
            }
        }

        /// <summary>
        /// A resize commits any typed text before closing the drop-down.
        /// </summary>
        private void parentWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            InvokeCompleteTagCommand();
            CloseDropDown();
        }

        /// <summary>
        /// Moving the window commits and closes the same way as a resize.
        /// </summary>
        private void parentWindow_LocationChanged(object sender, EventArgs e)
        {
            InvokeCompleteTagCommand();
            CloseDropDown();
        }

        /// <summary>
        /// Switching away from the window closes the drop-down without committing the text.
        /// </summary>
        private void parentWindow_Deactivated(object sender, EventArgs e)
        {
            CloseDropDown();
        }

        /// <summary>
        /// Writes only when it is open, so an already closed drop-down raises no property change.
        /// </summary>
        private void CloseDropDown()
        {
            if (IsDropDownOpen)
            {
                IsDropDownOpen = false;
            }
        }

        /// <summary>
        /// Re-filters with the new text, then pulls the bound value back into PTextBox.Text, so a
        /// BoxText set from outside shows in the box.
        /// </summary>
        private static void TextChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var autoComplete = (AutoCompleteBoxS)d;
            if (autoComplete != null)
            {
                autoComplete.CheckSuggestions(((String)args.NewValue));
                autoComplete.PTextBox.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch each time. For example, with "pr" and the list
        /// {"Project", "print", "Apple"}, "Project" and "print" are added and the drop-down opens.
        /// An empty value or a null list leaves no items, so it closes.
        /// </summary>
        private void CheckSuggestions(string value)
        {
            SuggestionsListBox.Items.Clear();
            if (value != "" && AutoSuggestionList != null)
            {
                foreach (string item in AutoSuggestionList)
                {
                    if (item.StartsWith(value, StringComparison.CurrentCultureIgnoreCase))
                    {
                        SuggestionsListBox.Items.Add(item);
                    }
                }
            }
            if (SuggestionsListBox.Items.Count > 0)
            {
                IsDropDownOpen = true;
            }
            else
            {//the collection is empty
                IsDropDownOpen = false;
            }
        }

        /// <summary>
        /// A mouse-up over the popup with an item selected copies the item into the text box and
        /// commits it. Otherwise it releases any mouse capture the list still holds.
        /// </summary>
        private void TagList_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Popup.IsMouseOver)
            {
                if (SuggestionsListBox.SelectedItem != null)
                {
                    PTextBox.Text = SuggestionsListBox.SelectedItem.ToString();
                    CompleteTagCommand.Execute(sender);
                }
            }
            else if (SuggestionsListBox.IsMouseCaptured)
            {
                SuggestionsListBox.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Down moves keyboard focus into the list. It selects the first suggestion, and the event
        /// is marked handled only when there are suggestions.
        /// </summary>
        private void PTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                if (SuggestionsListBox.Items.Count > 0)
                {
                    SuggestionsListBox.SelectedIndex = 0;
                    // Forces the item containers to be generated, so ContainerFromItem can return
                    // the ListBoxItem that gets focus.
                    SuggestionsListBox.UpdateLayout();
                    if (SuggestionsListBox.SelectedItem != null)
                    {
                        var item = (ListBoxItem)SuggestionsListBox.ItemContainerGenerator.ContainerFromItem(SuggestionsListBox.SelectedItem);
                    item.Focus();
                    }
                    e.Handled = true;
                }
            }
            // Enter commits only when this control has no validation errors. The key is marked
            // handled either way, so it goes no further.
            if (e.Key == Key.Return)
            {
                if (Validation.GetErrors(this).Count == 0)
                {
                    CompleteTagCommand.Execute(sender);
                }

                e.Handled = true;
            }
            if (e.Key == Key.Escape)
            {
                IsDropDownOpen = false;
                e.Handled = true;
            }



        }

        /// <summary>
        /// TextBox.Text normally updates its source on lost focus. This pushes every keystroke
        /// through at once so the suggestions follow the typing.
        /// </summary>
        private void PTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            PTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        /// <summary>
        /// Enter on a selected suggestion copies it into the text box and commits it, with the list
        /// as the command parameter.
        /// </summary>
        private void TagList_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && SuggestionsListBox.SelectedItem != null)
            {
                PTextBox.Text = SuggestionsListBox.SelectedItem.ToString();
                CompleteTagCommand.Execute(sender);
                e.Handled = true;
            }
        }

        private void SuggestionsListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Escape while focus is inside the popup closes it, as Escape does in the text box.
        /// </summary>
        private void Popup_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                IsDropDownOpen = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clicking the box re-filters its current text, which reopens the drop-down when there are
        /// matches.
        /// </summary>
        private void PTextBox_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            CheckSuggestions(PTextBox.Text);
        }
    }
}
