/*
 * A WPF header row for a mail item, whose dependency properties hold the header text, a time
 * string and a nullable checked state. The control makes itself the data context of its own
 * content, so the XAML inside can bind to these properties. Clicks on the inner checkbox are
 * passed on to subscribers through CheckBoxClick.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObvoTor.UI
{
    /// <summary>
    /// Interaction logic for MailItemHeaderControl.xaml
    /// </summary>
    public partial class MailItemHeaderControl : UserControl
    {
        public static readonly DependencyProperty MailHeaderProperty =
            DependencyProperty.Register("MailHeader",
            typeof(string), typeof(MailItemHeaderControl),
            new PropertyMetadata(""));
        public static readonly DependencyProperty MailTimeStringProperty =
            DependencyProperty.Register("MailTimeString",
            typeof(string), typeof(MailItemHeaderControl),
            new PropertyMetadata(""));
        /// <summary>
        /// Typed as bool? so a null third state can be stored, but the default is false, not null.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked",
            typeof(bool?), typeof(MailItemHeaderControl),
            new PropertyMetadata(false));

        public MailItemHeaderControl()
        {
            // InitializeComponent must run first, because the Content root it builds is what then
            // gets this control as its DataContext. Only the inner root is pointed at this, so the
            // control's own DataContext is still inherited from its parent.
            InitializeComponent();
            (this.Content as FrameworkElement).DataContext = this;
        }

        public string MailHeader
        {
            get
            {
                return ((string)this.GetValue(MailHeaderProperty));
            }
            set
            {
                this.SetValue(MailHeaderProperty, value);
            }
        }

        public string MailTimeString
        {
            get
            {
                return ((string)this.GetValue(MailTimeStringProperty));
            }
            set
            {
                this.SetValue(MailTimeStringProperty, value);
            }
        }

        public bool? IsChecked
        {
            get
            {
                return ((bool?)this.GetValue(IsCheckedProperty));
            }
            set
            {
                this.SetValue(IsCheckedProperty, value);
            }
        }

        public event RoutedEventHandler CheckBoxClick;

        private void checkbox_Click(object sender, RoutedEventArgs e)
        {
            // With no subscribers the event field is null, so the check avoids a
            // NullReferenceException. The sender passed on is the checkbox that raised the click,
            // not this control.
            if (CheckBoxClick != null)
            {
                CheckBoxClick(sender, e);
            }
        }
    }
}
