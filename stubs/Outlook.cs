// Stand-in for the Outlook interop assembly (host program): only the members this add-in calls.
// On Windows the real Office PIA (Microsoft.Office.Interop.Outlook) replaces it. Items are plain
// classes with settable properties; collections are 1-based like Outlook's. Members marked
// "stand-in only" do not exist in the real PIA: they hold what the real host would supply.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();

    /// <summary>
    /// Unlike Outlook, which raises this event when the user selects other items, nothing in this
    /// stub ever raises it; only code that invokes it from inside the class could.
    /// </summary>
    public class Application
    {
        public NameSpace Session { get; set; } = new NameSpace();
        public Inspectors Inspectors { get; set; } = new Inspectors();
        public Explorer CurrentExplorer { get; set; }   // stand-in only: what ActiveExplorer() returns
        public object CurrentWindow { get; set; }       // stand-in only: what ActiveWindow() returns
        public Explorer ActiveExplorer() { return CurrentExplorer; }
        public object ActiveWindow() { return CurrentWindow; }
    }

    public class NameSpace
    {
        public Recipient CurrentUser { get; set; }
        public Recipient CreateRecipient(string RecipientName) { return new Recipient { Name = RecipientName }; }
    }

    public class Explorer
    {
        private readonly HashSet<OlPane> _visiblePanes = new HashSet<OlPane>();
        public Selection Selection { get; set; } = new Selection();
        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        /// <summary>
        /// All panes start hidden in this stub, and only ShowPane changes that; in Outlook the
        /// answer reflects the pane layout the user has chosen.
        /// </summary>
        public bool IsPaneVisible(OlPane Pane) { return _visiblePanes.Contains(Pane); }
        public void ShowPane(OlPane Pane, bool Visible) { if (Visible) _visiblePanes.Add(Pane); else _visiblePanes.Remove(Pane); }
    }

    public class Inspector
    {
        public object CurrentItem { get; set; }
        public object WordEditor { get; set; }
        /// <summary>
        /// This stub does nothing and the SaveMode is ignored, unlike Outlook, where Close shuts
        /// the inspector window and handles unsaved changes as SaveMode says.
        /// </summary>
        public void Close(OlInspectorClose SaveMode) { }
    }

    public class Inspectors
    {
        public List<Inspector> Items { get; } = new List<Inspector>();
        public int Count => Items.Count;
    }

    public class Selection : IEnumerable
    {
        public List<object> Items { get; } = new List<object>();
        public int Count => Items.Count;
        public object this[int Index] => Items[Index - 1];
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public class SimpleItems : IEnumerable
    {
        public List<object> Items { get; } = new List<object>();
        public int Count => Items.Count;
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public class Recipients : IEnumerable
    {
        public List<Recipient> Items { get; } = new List<Recipient>();
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public class Attachments : IEnumerable
    {
        public List<Attachment> Items { get; } = new List<Attachment>();
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public class Conversation
    {
        public SimpleItems RootItems { get; set; } = new SimpleItems();                          // stand-in only
        public Dictionary<object, SimpleItems> Children { get; } = new Dictionary<object, SimpleItems>(); // stand-in only
        public SimpleItems GetRootItems() { return RootItems; }
        public SimpleItems GetChildren(object Item)
        {
            SimpleItems children;
            return Children.TryGetValue(Item, out children) ? children : new SimpleItems();
        }
    }

    public class PropertyAccessor
    {
        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>(); // stand-in only
        /// <summary>
        /// A schema name that was never put into Properties throws KeyNotFoundException in this
        /// stub, unlike Outlook, which reports an unknown property as a COMException.
        /// </summary>
        public object GetProperty(string SchemaName) { return Properties[SchemaName]; }
    }

    public class Folder
    {
        public Store Store { get; set; }
    }

    public class Store
    {
        public bool IsConversationEnabled { get; set; }
    }

    public class Recipient
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public int Type { get; set; }
        public bool Resolved { get; set; }
        public PropertyAccessor PropertyAccessor { get; set; } = new PropertyAccessor();
        public AddressEntry AddressEntry { get; set; }
        /// <summary>
        /// Unlike Outlook, which looks the name up in the address book and sets Resolved on
        /// success, this stub only returns the Resolved value set beforehand and changes nothing.
        /// </summary>
        public bool Resolve() { return Resolved; }
    }

    public class AddressEntry
    {
        public ExchangeUser ExchangeUser { get; set; }  // stand-in only: what GetExchangeUser() returns
        public ExchangeUser GetExchangeUser() { return ExchangeUser; }
    }

    public class ExchangeUser
    {
        public string PrimarySmtpAddress { get; set; }
    }

    public class Attachment
    {
        public string DisplayName { get; set; }
        public string FileName { get; set; }
        public OlAttachmentType Type { get; set; }
        public PropertyAccessor PropertyAccessor { get; set; } = new PropertyAccessor();
        public byte[] Data { get; set; }    // stand-in only: what SaveAsFile writes
        /// <summary>
        /// With Data left null, File.WriteAllBytes throws ArgumentNullException, so an attachment
        /// without Data behaves as one that cannot be saved.
        /// </summary>
        public void SaveAsFile(string Path) { System.IO.File.WriteAllBytes(Path, Data); }
    }

    public class MailItem
    {
        public DateTime ReceivedTime { get; set; }
        public Recipients Recipients { get; set; } = new Recipients();
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public string Subject { get; set; }
        public OlBodyFormat BodyFormat { get; set; }
        /// <summary>
        /// This stays null unless a test sets it, unlike Outlook, whose GetInspector property
        /// creates and returns an inspector for the item. The same holds for the other item classes
        /// here.
        /// </summary>
        public Inspector GetInspector { get; set; }
        public Attachments Attachments { get; set; } = new Attachments();
        public string Body { get; set; }
        public string HTMLBody { get; set; }
        public string ConversationIndex { get; set; }
        public string MessageClass { get; set; }
        public object Parent { get; set; }
        public Conversation Conversation { get; set; }  // stand-in only: what GetConversation() returns
        public Conversation GetConversation() { return Conversation; }
    }

    public class TaskItem
    {
        public DateTime StartDate { get; set; }
        public DateTime DueDate { get; set; }
        public string Owner { get; set; }
        public string Categories { get; set; }
        public bool Complete { get; set; }
        public OlImportance Importance { get; set; }
        public int ActualWork { get; set; }
        public int TotalWork { get; set; }
        public int PercentComplete { get; set; }
        public string Subject { get; set; }
        public Inspector GetInspector { get; set; }
        public Attachments Attachments { get; set; } = new Attachments();
        public string Body { get; set; }
    }

    public class MeetingItem
    {
        public string Categories { get; set; }
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public OlImportance Importance { get; set; }
        public string Subject { get; set; }
        public Inspector GetInspector { get; set; }
        public Attachments Attachments { get; set; } = new Attachments();
        public string Body { get; set; }
        public AppointmentItem AssociatedAppointment { get; set; }  // stand-in only
        /// <summary>
        /// AddToCalendar is ignored here; in Outlook, true also adds the appointment to the
        /// calendar.
        /// </summary>
        public AppointmentItem GetAssociatedAppointment(bool AddToCalendar) { return AssociatedAppointment; }
    }

    public class AppointmentItem
    {
        public bool IsRecurring { get; set; }
        public OlRecurrenceState RecurrenceState { get; set; }
        public string GlobalAppointmentID { get; set; }
        public string Location { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public OlBusyStatus BusyStatus { get; set; }
        public string Categories { get; set; }
        public bool AllDayEvent { get; set; }
        public OlImportance Importance { get; set; }
        public string RequiredAttendees { get; set; }
        public string OptionalAttendees { get; set; }
        public string Subject { get; set; }
        public Inspector GetInspector { get; set; }
        public Attachments Attachments { get; set; } = new Attachments();
        public string Body { get; set; }
    }

    public class NoteItem
    {
        public DateTime CreationTime { get; set; }
        public string Categories { get; set; }
        public string Subject { get; set; }
        public Inspector GetInspector { get; set; }
        public string Body { get; set; }
    }

    public class JournalItem
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Type { get; set; }
        public int Duration { get; set; }
        public string Companies { get; set; }
        public string Subject { get; set; }
        public Inspector GetInspector { get; set; }
        public Attachments Attachments { get; set; } = new Attachments();
        public string Body { get; set; }
    }

    public class DistListItem
    {
        public string Subject { get; set; }
        public string DLName { get; set; }
        public List<Recipient> Members { get; } = new List<Recipient>();  // stand-in only
        public int MemberCount => Members.Count;
        public Recipient GetMember(int Index) { return Members[Index - 1]; }
        public Inspector GetInspector { get; set; }
        public Attachments Attachments { get; set; } = new Attachments();
        public string Body { get; set; }
    }

    public class ContactItem
    {
        public string Subject { get; set; }
        public bool HasPicture { get; set; }
        public DateTime Birthday { get; set; }
        public DateTime Anniversary { get; set; }
        public PropertyAccessor PropertyAccessor { get; set; } = new PropertyAccessor();
        public Inspector GetInspector { get; set; }
        public Attachments Attachments { get; set; } = new Attachments();
        public string Body { get; set; }
        public string FullName { get; set; }
        public string CompanyName { get; set; }
        public string JobTitle { get; set; }
        public string Email1Address { get; set; }
        public string Email1AddressType { get; set; }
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
    }

    public enum OlPane { olPreview = 3 }

    public enum OlInspectorClose { olDiscard = 1 }

    public enum OlMailRecipientType { olTo = 1, olCC = 2, olBCC = 3 }

    public enum OlBodyFormat { olFormatPlain = 1, olFormatHTML = 2, olFormatRichText = 3 }

    public enum OlAttachmentType { olOLE = 6 }

    public enum OlBusyStatus { olFree = 0, olTentative = 1, olBusy = 2, olOutOfOffice = 3, olWorkingElsewhere = 4 }

    public enum OlImportance { olImportanceLow = 0, olImportanceNormal = 1, olImportanceHigh = 2 }

    /// <summary>
    /// This enum has no named members in this stub, unlike Outlook's olApptNotRecurring,
    /// olApptMaster, olApptOccurrence and olApptException, so only cast numbers can be used.
    /// </summary>
    public enum OlRecurrenceState { }
}
