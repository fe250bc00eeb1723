/*
 * User control that exposes its AttachmentsViewModel as a dependency property, so XAML can set it
 * by binding, and loads its markup in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using ObvoTor.ViewModels;

namespace ObvoTor.UI.Controls
{
	/// <summary>
	/// Interaction logic for MailAttachmentsControl.xaml
	/// </summary>
	public partial class MailAttachmentsControl : UserControl
	{
		/// <summary>
		/// No default metadata is given, so the property starts as null.
		/// </summary>
		public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
			"ViewModel",
			typeof(AttachmentsViewModel),
			typeof(MailAttachmentsControl));

		public AttachmentsViewModel ViewModel
		{
			get
			{
				return (AttachmentsViewModel)GetValue(ViewModelProperty);
			}
			set
			{
				SetValue(ViewModelProperty, value);
			}
		}

		public MailAttachmentsControl()
		{
			InitializeComponent();
		}
	}
}
