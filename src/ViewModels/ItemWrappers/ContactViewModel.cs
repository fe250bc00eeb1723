/*
 * Wraps an Outlook contact item as an item view model whose note body is an HTML summary of the
 * contact's fields placed before the item's own body. The constructor builds a ContactModel from
 * the item, uses it for the title and subtitle, and stores it in the inherited _model field.
 * AppendFields then calls AppendHeader, AppendPhones, AppendAddresses and AppendFooter in that
 * order, and each one casts _model back to ContactModel. The attachment named ContactPicture.jpg
 * is handled on its own: the header saves it to the temp folder and lists it with the inlined
 * attachments, while IsCorrectAttachment keeps it out of the regular attachment list.
 */
using System;
using System.Linq;
using System.Text;
using ObvoTor.Common;
using Microsoft.Office.Interop.Outlook;
using ObvoTor.BL.Models;
using ObvoTor.UI;
using System.Windows.Media.Imaging;

namespace ObvoTor.ViewModels.ItemWrappers
{
	class ContactViewModel : ItemViewModel
	{
		/// <summary>
		/// When true, the header image points at EvernoteFakeContactPath instead of the temp file
		/// saved from the picture attachment.
		/// </summary>
		public bool SetFakeContactPic { get; set; }
		const string EvernoteFakeContactPath = "file:///C:/Outlook/Attachments/ContactPicture.jpg";

		readonly ContactItem _item;
		public ContactViewModel(ContactItem item)
			: base()
		{
			_item = item;
			// Crops a single 16x16 icon out of the shared icon sheet, starting at x = 67.
			this.Icon = new CroppedBitmap(new BitmapImage(new Uri(IconSheetPath)), new System.Windows.Int32Rect(67, 0, 16, 16));

			var model = new ContactModel(item);

			KeepConvertedFiles = true;
			Title = model.FullName;
			// Joins only the non-empty values among e-mail, primary phone and company. For
			// example, e-mail "a@b" and company "C" with no phone give "a@b, C", so no stray
			// separators appear.
			Subtitle = string.Join(", ", new[] { model.Email1Address, model.PrimaryTelephoneNumber, model.CompanyName }.Where(s => !string.IsNullOrEmpty(s)).ToArray());

			// The Append* helpers read this field and cast it back to ContactModel. Only
			// AppendHeader checks the cast for null.
			_model = model;
		}

		protected override string OriginalItemBody { get { return _item.Body; } }

		protected override Inspector GetInspector()
		{
			return _item.GetInspector;
		}

		protected override void SaveItem()
		{
			_item.Save();
		}

		/// <summary>
		/// The contact block comes first and the original body is appended after it. The clearing
		/// div makes the phone, address and footer sections start below the floated header columns
		/// instead of wrapping beside them.
		/// </summary>
		protected override string AppendFields(string body)
		{
			StringBuilder res = new StringBuilder();

			AppendHeader(res);
			res.Append(@"<div style=""clear:left;width:100%;"">");
			res.Append(@"<br>");

			AppendPhones(res);
			AppendAddresses(res);
			AppendFooter(res);

			res.Append("</div>");
			res.Append(body);
			return res.ToString();
		}

		private void AppendHeader(StringBuilder result)
		{
			string contactPicPath = "";

			ContactModel model = _model as ContactModel;
			if (model == null)
				return;
			foreach (Attachment attachment in _item.Attachments)
			{
				// Uses the same test as IsCorrectAttachment, inverted: a non-OLE attachment named
				// ContactPicture.jpg. The loop stops at the first match, so at most one picture is
				// saved and inlined.
				if (attachment.Type != OlAttachmentType.olOLE && attachment.FileName == "ContactPicture.jpg")
				{
					ResourceAttachment pictureAttachment = ResourceAttachment.CreateResourceAttachment(attachment);
					contactPicPath = _htmlConverter.SaveFileToTempFolder(pictureAttachment);
					AttachmentsVM.InlinedAttachments.Add(pictureAttachment);
					break;
				}
			}

			
			result.Append(@"<div style=""position:relative;"">");
			// Whether the image is written depends on model.HasPicture, not on whether an
			// attachment was found above.
			if(model.HasPicture)
			{
				result.Append(@"<div style=""float:left;margin-right:10px;""><img src=""" + (this.SetFakeContactPic ? EvernoteFakeContactPath : "file:///" + contactPicPath) + @"""></div>");
			}
			result.Append(@"<div style=""float:left;"">");
			result.Append(OLStringFormatHelper.MakeBoldFieldString("Full name", model.FullName));
			result.Append(OLStringFormatHelper.MakeBoldFieldString("Company", model.CompanyName));
			result.Append(OLStringFormatHelper.MakeBoldFieldString("Job title", model.JobTitle));
			result.Append(OLStringFormatHelper.MakeBoldFieldString("E-mail", model.Email1Address));
			result.Append(OLStringFormatHelper.MakeBoldFieldString("E-mail", model.Email2Address));
			result.Append(OLStringFormatHelper.MakeBoldFieldString("E-mail", model.Email3Address));
			result.Append(OLStringFormatHelper.MakeBoldFieldString("Web Page", model.WebPage));
			result.Append(OLStringFormatHelper.MakeBoldFieldString("IM Address", model.IMAddress));
			result.Append("</div>");
			result.Append("</div>");
			result.Append("<br>");
		}
		private void AppendAddresses(StringBuilder result)
		{
			StringBuilder sb = new StringBuilder();

			ContactModel model = _model as ContactModel;

			sb.Append(OLStringFormatHelper.MakeBoldFieldString("Home Address", model.HomeAddress));
			sb.Append(OLStringFormatHelper.MakeBoldFieldString("Home Address PO Box", model.HomeAddressPostOfficeBox));
			sb.Append(OLStringFormatHelper.MakeBoldFieldString("Business Address", model.BusinessAddress));
			sb.Append(OLStringFormatHelper.MakeBoldFieldString("Business Address PO Box", model.BusinessAddressPostOfficeBox));
			sb.Append(OLStringFormatHelper.MakeBoldFieldString("Other Address", model.OtherAddress));
			sb.Append(OLStringFormatHelper.MakeBoldFieldString("Other Address PO Box", model.OtherAddressPostOfficeBox));

			// The Addresses heading is written only if the six field strings add up to some text.
			if (sb.Length > 0)
			{
				result.Append(@"<p><b>Addresses:</b><br>");
				result.Append(sb);
				result.Append("<br>");
			}
		}

		private void AppendPhones(StringBuilder result)
		{
			StringBuilder sb = new StringBuilder();

			ContactModel model = _model as ContactModel;

			sb.Append(OLStringFormatHelper.MakeBoldFieldString("Primary Phone", model.PrimaryTelephoneNumber));

			sb.Append(OLStringFormatHelper.MakeBoldFieldString("Company main Phone", model.CompanyMainTelephoneNumber));
			sb.Append(OLStringFormatHelper.MakeBoldFieldString("Home Phone", model.HomeTelephoneNumber));
			sb.Append(OLStringFormatHelper.MakeBoldFieldString("Home Phone 2", model.Home2TelephoneNumber));
			sb.Append(OLStringFormatHelper.MakeBoldFieldString("Mobile Phone", model.MobileTelephoneNumber));
			sb.Append(OLStringFormatHelper.MakeBoldFieldString("Assistant Phone", model.AssistantTelephoneNumber));
			sb.Append(OLStringFormatHelper.MakeBoldFieldString("Business Phone", model.BusinessTelephoneNumber));
			sb.Append(OLStringFormatHelper.MakeBoldFieldString("Business Phone 2", model.Business2TelephoneNumber));
			sb.Append(OLStringFormatHelper.MakeBoldFieldString("Other Phone", model.OtherTelephoneNumber));
			sb.Append(OLStringFormatHelper.MakeBoldFieldString("Radio Phone", model.RadioTelephoneNumber));
			sb.Append(OLStringFormatHelper.MakeBoldFieldString("Business Fax", model.BusinessFaxNumber));
			sb.Append(OLStringFormatHelper.MakeBoldFieldString("Callback", model.CallbackTelephoneNumber));
			sb.Append(OLStringFormatHelper.MakeBoldFieldString("Car Phone", model.CarTelephoneNumber));

			// As with addresses, the Phones heading is written only when at least one phone field
			// produced text.
			if (sb.Length > 0)
			{
				result.Append("<p><b>Phones:</b><br>");
				result.Append(sb);
				result.Append("<br>");
			}
		}

		private void AppendFooter(StringBuilder result)
		{
			ContactModel model = _model as ContactModel;

			StringBuilder fields = new StringBuilder();
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("Business Home Page", model.BusinessHomePage));

			// Birthday and Anniversary are added only when IsValidDate accepts them, and they are
			// written through GetValidDate rather than raw.
			if (OLStringFormatHelper.IsValidDate(model.Birthday))
				fields.Append(OLStringFormatHelper.MakeBoldFieldString("Birthday", OLStringFormatHelper.GetValidDate(model.Birthday)));

			if (OLStringFormatHelper.IsValidDate(model.Anniversary))
				fields.Append(OLStringFormatHelper.MakeBoldFieldString("Anniversary", OLStringFormatHelper.GetValidDate(model.Anniversary)));

			fields.Append(OLStringFormatHelper.MakeBoldFieldString("Categories", model.Categories));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("Department", model.Department));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("HomeFax", model.HomeFaxNumber));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("ISDN", model.ISDNNumber));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("Mailing Address", model.MailingAddress));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("Office Location", model.OfficeLocation));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("Other Fax", model.OtherFaxNumber));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("Pager", model.PagerNumber));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("Personal Home Page", model.PersonalHomePage));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("Telex", model.TelexNumber));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("TTY/TDD Phone", model.TTYTDDTelephoneNumber));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("Account", model.Account));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("Billing Information", model.BillingInformation));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("Computer Network Name", model.ComputerNetworkName));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("Children", model.Children));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("Customer ID", model.CustomerID));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("Government ID Number", model.GovernmentIDNumber));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("FTP Site", model.FTPSite));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("Hobbies", model.Hobby));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("Internet Free/Busy Address", model.InternetFreeBusyAddress));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("Language", model.Language));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("Mileage", model.Mileage));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("Organizational ID Number", model.OrganizationalIDNumber));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("Referred By", model.ReferredBy));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("User Field 1", model.User1));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("User Field 2", model.User2));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("User Field 3", model.User3));
			fields.Append(OLStringFormatHelper.MakeBoldFieldString("User Field 4", model.User4));

			// The Other section, with its heading and table, is written only when the collected
			// field text is longer than 16 characters. Shorter output is dropped entirely.
			if (fields.Length > 16)
			{
				result.Append(@"<p><b>Other:</b><br>");
				result.Append(@"<table align=""left"" style=""margin:0;"">");
				result.Append(fields);
				result.Append("</table></p>");
				result.Append("<br>");
			}
		}


		protected override Attachments GetAttachments()
		{
			return _item.Attachments;
		}

		protected override bool IsCorrectAttachment(Attachment item)
		{
			// Excludes OLE attachments and the contact picture, which AppendHeader already
			// inlines, and then applies the base class's own check.
			return item.Type != OlAttachmentType.olOLE && item.FileName != "ContactPicture.jpg" && base.IsCorrectAttachment(item);
		}
	}
}
