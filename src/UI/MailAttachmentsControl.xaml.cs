/*
 * A WPF user control that exposes one dependency property, AttachmentsListVisibility, which XAML
 * can bind or style against. The CLR property wraps GetValue and SetValue, so code and bindings
 * read and write the same stored value.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObvoTor.UI
{
    /// <summary>
    /// Interaction logic for MailAttachmentsControl.xaml
    /// </summary>
    public partial class MailAttachmentsControl : UserControl
    {
        /// <summary>
        /// The default metadata is Collapsed, so the attachments list stays hidden until a caller,
        /// style or binding sets another value.
        /// </summary>
        public static readonly 
            DependencyProperty AttachmentsListVisibilityProperty =
            DependencyProperty.Register("AttachmentsListVisibility",
            typeof(Visibility), typeof(MailAttachmentsControl),
            new PropertyMetadata(Visibility.Collapsed));

        public MailAttachmentsControl()
        {
            InitializeComponent();
        }

        public Visibility AttachmentsListVisibility
        {
            get
            {
                return ((Visibility)this.GetValue(AttachmentsListVisibilityProperty));
            }
            set
            {
                this.SetValue(AttachmentsListVisibilityProperty,value);
            }
        }

        private void Arrow_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
