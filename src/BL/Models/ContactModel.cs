/*
 * Wraps an Outlook ContactItem as an OutlookItemModel. The constructor copies the contact's fields
 * into plain properties, so the HTML summary can still be built from them after the COM item is
 * released. Init then loads the body through the base class's inspector and converter, pulls the
 * contact photo out as an inlined resource, optionally prepends the field summary, and collects
 * the remaining attachments. Each step is switched by Config. Init releases the COM item at its
 * end whether loading worked or not, so the overrides that dereference _item only work before that
 * point.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ObvoTor.BL.Converters;
using ObvoTor.Common;
using ObvoTor.UI;
using Microsoft.Office.Interop.Outlook;

namespace ObvoTor.BL.Models
{
    /// <summary>
    /// Snapshot of one contact's fields plus a live COM reference; _item is set by the constructor
    /// and cleared by DisposeComItem, while the copied properties stay valid for the model's whole
    /// life.
    /// </summary>
    public class ContactModel : OutlookItemModel
    {
        /// <summary>
        /// Attachment name used three ways: InitContactPhoto looks the picture up by it,
        /// IsCorrectAttachment filters it out of ordinary attachments, and it is the bare img src
        /// when the Word converter is off.
        /// </summary>
        private const string ContactPhotoFileName = "ContactPicture.jpg";
        /// <summary>
        /// Live COM contact; null after DisposeComItem, so GetInspector, GetComAttachments and
        /// InitContactPhoto must run before that.
        /// </summary>
        private ContactItem _item;
        /// <summary>
        /// Image source written into the header's img tag. It is null until InitContactPhoto runs,
        /// and empty when HasPicture is set but no matching attachment is found or the lookup
        /// throws before assignment.
        /// </summary>
        private string _contactFilePath;

        #region Properties
        /// <summary>
        /// Copied from the item; drives both the photo lookup in InitContactPhoto and the extra
        /// wrapper div and img column in CreateHeader.
        /// </summary>
        public bool HasPicture { get; set; }
        public string FullName { get; set; }
        public string CompanyName { get; set; }
        public string JobTitle { get; set; }
        public string Email1Address { get; set; }
        public string Email2Address { get; set; }
        public string Email3Address { get; set; }
        public string WebPage { get; set; }
        public string HomeAddress { get; set; }
        public string HomeAddressPostOfficeBox { get; set; }
        public string BusinessAddress { get; set; }
        public string BusinessAddressPostOfficeBox { get; set; }
        public string OtherAddress { get; set; }
        public string OtherAddressPostOfficeBox { get; set; }
        public string PrimaryTelephoneNumber { get; set; }
        public string CompanyMainTelephoneNumber { get; set; }
        public string Home2TelephoneNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string AssistantTelephoneNumber { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string Business2TelephoneNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
        public string RadioTelephoneNumber { get; set; }
        public string BusinessFaxNumber { get; set; }
        public string CallbackTelephoneNumber { get; set; }
        public string CarTelephoneNumber { get; set; }
        public string BusinessHomePage { get; set; }
        public string IMAddress { get; set; }
        public string ISDNNumber { get; set; }
        public string TTYTDDTelephoneNumber { get; set; }
        public string FTPSite { get; set; }
        /// <summary>
        /// Copied as-is; CreateFooter prints Birthday and Anniversary only when
        /// OLStringFormatHelper.IsValidDate accepts them.
        /// </summary>
        public DateTime Birthday { get; set; }
        public DateTime Anniversary { get; set; }
        public string Department { get; set; }
        public string HomeFaxNumber { get; set; }
        public string Categories { get; set; }
        public string MailingAddress { get; set; }
        public string OfficeLocation { get; set; }
        public string OtherFaxNumber { get; set; }
        public string PagerNumber { get; set; }
        public string PersonalHomePage { get; set; }
        public string TelexNumber { get; set; }
        public string Account { get; set; }
        public string BillingInformation { get; set; }
        public string ComputerNetworkName { get; set; }
        public string Children { get; set; }
        public string CustomerID { get; set; }
        public string GovernmentIDNumber { get; set; }
        public string Hobby { get; set; }
        public string InternetFreeBusyAddress { get; set; }
        public string Language { get; set; }
        public string Mileage { get; set; }
        public string OrganizationalIDNumber { get; set; }
        public string ReferredBy { get; set; }
        public string User1 { get; set; }
        public string User2 { get; set; }
        public string User3 { get; set; }
        public string User4 { get; set; }
        #endregion

        #region Constructor, properties, destructor
        /// <summary>
        /// Reads every field from the COM item once, up front. There is no try block here, so a
        /// failing property read or cast throws out of the constructor and no model is created.
        /// </summary>
        public ContactModel(ContactItem item)
        {
            LogWrapper.Debug("Creating ContactModel");
            _item = item;
            // Only Subject is normalised from null to empty; the other copied strings keep
            // whatever the item returns.
            Subject = _item.Subject ?? string.Empty;

            HasPicture = item.HasPicture;
            FullName = item.FullName;
            CompanyName = item.CompanyName;
            JobTitle = item.JobTitle;
            Email1Address = item.Email1Address;
            // Only the first e-mail slot gets this treatment. When its address type is "EX", the
            // value from Email1Address is replaced by a string read through PropertyAccessor from
            // the named MAPI property below. The direct cast means a non-string result throws from
            // the constructor. Email2Address and Email3Address are always copied as they are.
            if (item.Email1AddressType == "EX")
            {
                Email1Address = (string) item.PropertyAccessor.GetProperty(
                    "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/8084001F");
            }
            Email2Address = item.Email2Address;
            Email3Address = item.Email3Address;
            WebPage = item.WebPage;
            HomeAddress = item.HomeAddress;
            HomeAddressPostOfficeBox = item.HomeAddressPostOfficeBox;
            BusinessAddress = item.BusinessAddress;
            BusinessAddressPostOfficeBox = item.BusinessAddressPostOfficeBox;
            OtherAddress = item.OtherAddress;
            OtherAddressPostOfficeBox = item.OtherAddressPostOfficeBox;
            PrimaryTelephoneNumber = item.PrimaryTelephoneNumber;
            CompanyMainTelephoneNumber = item.CompanyMainTelephoneNumber;
            Home2TelephoneNumber = item.Home2TelephoneNumber;
            HomeTelephoneNumber = item.HomeTelephoneNumber;
            MobileTelephoneNumber = item.MobileTelephoneNumber;
            AssistantTelephoneNumber = item.AssistantTelephoneNumber;
            BusinessTelephoneNumber = item.BusinessTelephoneNumber;
            Business2TelephoneNumber = item.Business2TelephoneNumber;
            OtherTelephoneNumber = item.OtherTelephoneNumber;
            RadioTelephoneNumber = item.RadioTelephoneNumber;
            BusinessFaxNumber = item.BusinessFaxNumber;
            CallbackTelephoneNumber = item.CallbackTelephoneNumber;
            CarTelephoneNumber = item.CarTelephoneNumber;
            // BusinessHomePage is kept only when it differs from WebPage, so one URL is not
            // printed twice (WebPage in the header, BusinessHomePage in the footer); when they are
            // equal it stays null.
            if (item.BusinessHomePage != item.WebPage)
            {
                BusinessHomePage = item.BusinessHomePage;
            }
            IMAddress = item.IMAddress;
            ISDNNumber = item.ISDNNumber;
            TTYTDDTelephoneNumber = item.TTYTDDTelephoneNumber;
            FTPSite = item.FTPSite;
            Birthday = item.Birthday;
            Anniversary = item.Anniversary;
            Department = item.Department;
            HomeFaxNumber = item.HomeFaxNumber;
            Categories = item.Categories;
            MailingAddress = item.MailingAddress;
            OfficeLocation = item.OfficeLocation;
            OtherFaxNumber = item.OtherFaxNumber;
            PagerNumber = item.PagerNumber;
            PersonalHomePage = item.PersonalHomePage;
            TelexNumber = item.TelexNumber;
            Account = item.Account;
            BillingInformation = item.BillingInformation;
            ComputerNetworkName = item.ComputerNetworkName;
            Children = item.Children;
            CustomerID = item.CustomerID;
            GovernmentIDNumber = item.GovernmentIDNumber;
            Hobby = item.Hobby;
            InternetFreeBusyAddress = item.InternetFreeBusyAddress;
            Language = item.Language;
            Mileage = item.Mileage;
            OrganizationalIDNumber = item.OrganizationalIDNumber;
            ReferredBy = item.ReferredBy;
            User1 = item.User1;
            User2 = item.User2;
            User3 = item.User3;
            User4 = item.User4;

            Subtitle = FullName;
            string[] subtitleParts = {Email1Address, PrimaryTelephoneNumber, CompanyName};
            Subtitle =
                string.Join(", ",
                            subtitleParts.Where(s => !string.IsNullOrEmpty(s)).ToArray());
        }

        #endregion

        /// <summary>
        /// Contacts always report as non-plain-text, in line with the HTML field summary that Init
        /// prepends.
        /// </summary>
        public override bool IsPlainTextItem
        {
            get { return false; }
        }

        /// <summary>
        /// Dereferences _item, so it cannot be used once DisposeComItem has run;
        /// Config.DisposeInspector is handed to the wrapper unchanged.
        /// </summary>
        protected override OutlookInspectorWrapper GetInspector()
        {
            return new OutlookInspectorWrapper(_item.GetInspector, Config.DisposeInspector);
        }

        /// <summary>
        /// Returns the item's live COM collection, not a copy, so it is only usable while _item is
        /// still held.
        /// </summary>
        protected override Attachments GetComAttachments()
        {
            return _item.Attachments;
        }

        /// <summary>
        /// Reached at the end of every Init that gets past the IsLoaded check, on success and
        /// failure alike.
        /// </summary>
        protected override void DisposeComItem()
        {
            CommonDispose(_item);
            _item = null;
        }

        /// <summary>
        /// A contact's author is its first non-empty e-mail address, or an empty string when none
        /// of the three is set.
        /// </summary>
        public override string GetAuthor()
        {
            return GetEmail();
        }

        /// <summary>
        /// Returns at once without reporting again if the model is already loaded. Otherwise the
        /// order matters: the converter is created before InitBodyFromInspector and
        /// InitContactPhoto, and InitContactPhoto calls _converter.InsertResource. The field
        /// summary is prepended only after Body and SelectedPart have been produced. Every
        /// exception is caught, reported once through OnLoaded and followed by the same clean-up as
        /// success.
        /// </summary>
        public override void Init()
        {
            LogWrapper.Debug("ContactModel Init {");
            if (IsLoaded)
            {
                return;
            }
            bool loadFailed = false;
            try
            {
                // Read before the body is rebuilt; GetOriginalBody swallows its own errors and
                // returns "" instead.
                OriginalBody = GetOriginalBody();
                // A retried Init replaces the converter of the failed one.
                DisposeConverter();
                _converter = new HtmlConverterWrapper();

                InitBodyFromInspector();
                InitContactPhoto();

                // The same summary goes in front of both SelectedPart and Body, so a partial
                // selection also carries the contact details. Example: a Body of "Notes" becomes
                // the summary HTML followed by "Notes".
                if (Config.AppendFieldsOnInit)
                {
                    string bodyFields = GetBodyFields();
                    SelectedPart = bodyFields + SelectedPart;
                    Body = bodyFields + Body;
                }

                if (Config.ParseAttachments)
                {
                    AddCorrectAttachments();
                }
            }
            catch (InvalidCastException e)
            {
                // Cast failures get the localized COM error title plus a detail text from
                // Utils.GenerateInvalidCastMessage. Body is cleared so no half-built body is used.
                LogWrapper.Error("Error on OutlookContactModel InitBodyFromInspector.", e);
                loadFailed = true;
                Body = null;
                OnLoaded(LocalizationManager.GetLocalisationString("Str_COMError"),
                         Utils.GenerateInvalidCastMessage(e));
            }
            catch (System.Exception e)
            {
                LogWrapper.Error("Error on OutlookContactModel InitBodyFromInspector.", e);
                loadFailed = true;
                Body = null;
                string err;
                // Only the low 16 bits of the HRESULT are compared with Utils.HResultDiskFull, so
                // an IOException from a full disk maps to Str_NoSpaceError whatever its facility
                // bits are. Every other exception, including an IOException with another code,
                // maps to Str_COMError.
                if (e is IOException && (Marshal.GetHRForException(e) & 0xFFFF) == Utils.HResultDiskFull)
                    err = "Str_NoSpaceError";
                else
                    err = "Str_COMError";

                // The failure text is the localized message, a space, then the exception's own
                // message, with no separate detail.
                OnLoaded(LocalizationManager.GetLocalisationString(err) + " " +
                         e.Message, null);
            }
            // Runs on both paths, so the COM item is released even after a failed load. The
            // converter survives only when KeepConvertedFiles is set; otherwise it is released
            // after the body and photo paths have been produced from it.
            DisposeComItem();
            if (!Config.KeepConvertedFiles)
            {
                DisposeConverter();
            }

            // Success is reported here, after the clean-up; an error path has already reported
            // its failure.
            if (!loadFailed)
                OnLoaded("", null);
            LogWrapper.Debug("} ContactModel Init");
        }

        #region Helper methods
        /// <summary>
        /// Does nothing unless HasPicture is set. It takes the first non-OLE attachment named
        /// ContactPhotoFileName and stops there. Any exception is logged and swallowed, so a failed
        /// lookup leaves _contactFilePath empty while HasPicture stays true, and the header still
        /// emits an img tag.
        /// </summary>
        private void InitContactPhoto()
        {
            if (HasPicture)
            {
                _contactFilePath = "";
                try
                {
                    foreach (Attachment attachment in _item.Attachments)
                    {
                        if (attachment.Type != OlAttachmentType.olOLE &&
                            attachment.FileName == ContactPhotoFileName)
                        {
                            ResourceAttachment resourceAttachment =
                                ResourceAttachment.CreateResourceAttachment(attachment);
                            if (Config.UseWordConverter)
                            {
                                _contactFilePath = "file:///" +
                                                   _converter.InsertResource(resourceAttachment);
                            }
                            else
                            {
                                _contactFilePath = ContactPhotoFileName;
                            }
                            // The resource goes into the inlined list that matches whether only
                            // part of the body is selected.
                            if (IsBodyPartSelected)
                            {
                                InlinedSelectedResources.Add(resourceAttachment);
                            }
                            else
                            {
                                InlinedResources.Add(resourceAttachment);
                            }
                            break;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    LogWrapper.Error("Contact photo init error", e);
                }
            }
        }

        private string GetEmail()
        {
            if (!string.IsNullOrEmpty(Email1Address))
            {
                return Email1Address;
            }
            if (!string.IsNullOrEmpty(Email2Address))
            {
                return Email2Address;
            }
            if (!string.IsNullOrEmpty(Email3Address))
            {
                return Email3Address;
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds the HTML summary purely from the copied properties, so it still works after
        /// DisposeComItem. The header's floated columns come first. The clear:left div then starts
        /// the phone, address and other blocks below them. CreateBlock drops a section whose fields
        /// produced no text.
        /// </summary>
        public override string GetBodyFields()
        {
            StringBuilder strbuilder = new StringBuilder();
            strbuilder.Append(CreateHeader());
            strbuilder.Append("<div style=\"clear:left;width:100%;\">");
            strbuilder.Append("<br>");
            strbuilder.Append(CreatePhones());
            strbuilder.Append(CreateAddresses());
            strbuilder.Append(CreateFooter());
            strbuilder.Append("</div>");
            return strbuilder.ToString();
        }

        /// <summary>
        /// Returns "" once disposed, when the item's body is null, or when reading it throws.
        /// </summary>
        protected override string GetOriginalBody()
        {
            try
            {
                return (_isDisposed) ? "" : _item.Body ?? "";
            }
            catch (System.Exception ex)
            {
                LogWrapper.Error("Unable to get body of contact", ex);
                return "";
            }
        }
        /// <summary>
        /// Wraps a section under a bold title, or returns "" when the body is empty, so a title
        /// appears only if at least one field produced text. Example: ("Phones", "X") gives
        /// "&lt;p&gt;&lt;b&gt;Phones:&lt;/b&gt;&lt;br&gt;X&lt;br&gt;". Callers always pass
        /// StringBuilder output, so body is never null.
        /// </summary>
        private string CreateBlock(string name, string body)
        {
            StringBuilder strbuilder = new StringBuilder();
            if (body.Length > 0)
            {
                strbuilder.Append("<p><b>");
                strbuilder.Append(name);
                strbuilder.Append(":</b><br>");
                strbuilder.Append(body);
                strbuilder.Append("<br>");
            }
            return strbuilder.ToString();
        }
        /// <summary>
        /// Lays out an optional picture column and an identity column, both floated left, then a
        /// trailing line break. All three e-mail slots share the label "E-mail".
        /// </summary>
        private string CreateHeader()
        {
            StringBuilder strbuilder = new StringBuilder();
            // The outer wrapper div opens only when there is a picture, and is closed below only
            // then. Keep the open and close counts in mind when editing.
            if (HasPicture)
            {
                strbuilder.Append("<div style=\"position:relative;\">");
                if (HasPicture)
                {
                    strbuilder.Append("<div style=\"float:left;margin-right:10px;\"><img src=\"" +
                                      _contactFilePath + "\"></div>");
                }
            }
            strbuilder.Append("<div style=\"float:left;\">");
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Full name", FullName));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Company", CompanyName));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Job title", JobTitle));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("E-mail", Email1Address));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("E-mail", Email2Address));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("E-mail", Email3Address));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Web Page", WebPage));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("IM address", IMAddress));
            strbuilder.Append("</div>");
            if (HasPicture)
            {
                strbuilder.Append("</div>");
            }
            strbuilder.Append("<br>");
            return strbuilder.ToString();
        }

        /// <summary>
        /// Six address and PO box fields, home then business then other, wrapped in the "Addresses"
        /// block.
        /// </summary>
        private string CreateAddresses()
        {
            StringBuilder strbuilder = new StringBuilder();
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Home Address", HomeAddress));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Home Address PO Box", HomeAddressPostOfficeBox));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Business Address", BusinessAddress));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Business Address PO Box",
                                                                          BusinessAddressPostOfficeBox));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Other Address", OtherAddress));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Other Address PO Box", OtherAddressPostOfficeBox));
            return CreateBlock("Addresses", strbuilder.ToString());
        }
        /// <summary>
        /// Thirteen phone and fax fields wrapped in the "Phones" block; BusinessFaxNumber sits
        /// here, while the home and other fax numbers are in CreateFooter.
        /// </summary>
        private string CreatePhones()
        {
            StringBuilder strbuilder = new StringBuilder();
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Primary Phone", PrimaryTelephoneNumber));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Company main Phone",
                                                                          CompanyMainTelephoneNumber));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Home Phone", HomeTelephoneNumber));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Home Phone 2", Home2TelephoneNumber));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Mobile Phone", MobileTelephoneNumber));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Assistant Phone", AssistantTelephoneNumber));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Business Phone", BusinessTelephoneNumber));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Business Phone 2", Business2TelephoneNumber));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Other Phone", OtherTelephoneNumber));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Radio Phone", RadioTelephoneNumber));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Business Fax", BusinessFaxNumber));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Callback", CallbackTelephoneNumber));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Car Phone", CarTelephoneNumber));
            return CreateBlock("Phones", strbuilder.ToString());
        }

        /// <summary>
        /// Collects every remaining field into the "Other" block. BusinessHomePage is null when it
        /// matched WebPage. The two dates are added only when valid; every other field is passed to
        /// MakeBoldFieldString unconditionally.
        /// </summary>
        private string CreateFooter()
        {
            StringBuilder strbuilder = new StringBuilder();
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Business Home Page", BusinessHomePage));
            if (OLStringFormatHelper.IsValidDate(Birthday))
            {
                strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Birthday",
                                                                              OLStringFormatHelper.GetValidDate(
                                                                                  Birthday)));
            }
            if (OLStringFormatHelper.IsValidDate(Anniversary))
            {
                strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Anniversary",
                                                                              OLStringFormatHelper.GetValidDate(
                                                                                  Anniversary)));
            }
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Categories", Categories));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Department", Department));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("HomeFax", HomeFaxNumber));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("ISDN", ISDNNumber));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Mailing Address", MailingAddress));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Office Location", OfficeLocation));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Other Fax", OtherFaxNumber));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Pager", PagerNumber));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Personal Home Page", PersonalHomePage));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Telex", TelexNumber));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("TTY/TDD Phone", TTYTDDTelephoneNumber));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Account", Account));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Billing Information", BillingInformation));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Computer Network Name",
                                                                          ComputerNetworkName));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Children", Children));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Customer ID", CustomerID));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Government ID Number", GovernmentIDNumber));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("FTP Site", FTPSite));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Hobbies", Hobby));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Internet Free/Busy Address",
                                                                          InternetFreeBusyAddress));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Language", Language));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Mileage", Mileage));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Organizational ID Number",
                                                                          OrganizationalIDNumber));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("Referred By", ReferredBy));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("User Field 1", User1));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("User Field 2", User2));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("User Field 3", User3));
            strbuilder.Append(OLStringFormatHelper.MakeBoldFieldString("User Field 4", User4));
            return CreateBlock("Other", strbuilder.ToString());
        }

        /// <summary>
        /// Keeps the base rules and also rejects any attachment named ContactPhotoFileName, so the
        /// photo that InitContactPhoto inlines is not listed again. This check goes by name alone,
        /// while InitContactPhoto also requires the attachment to be non-OLE.
        /// </summary>
        protected override bool IsCorrectAttachment(Attachment item)
        {
            bool result = base.IsCorrectAttachment(item);
            result &= item.FileName != ContactPhotoFileName;
            return result;
        }

        #endregion
    }
}
