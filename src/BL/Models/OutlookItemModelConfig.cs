/*
 * Switches that steer how OutlookItemModel subclasses load an item, plus three factory presets.
 * CleanHTML and UseWordConverter default to true; every other switch defaults to false. ForMail
 * differs from ForOtherItems only in leaving the field summary out.
 */
namespace ObvoTor.BL.Models
{
    public class OutlookItemModelConfig
    {
        /// <summary>
        /// Backing fields give these two switches a default of true, unlike the auto-properties
        /// below, which start false.
        /// </summary>
        private bool _cleanHTML = true;
        private bool _useWordConverter = true;

        public bool CleanHTML
        {
            get { return _cleanHTML; }
            set { _cleanHTML = value; }
        }

        public bool DisposeInspector { get; set; }

        public bool KeepConvertedFiles { get; set; }

        public bool AppendFieldsOnInit { get; set; }

        public bool ParseAttachments { get; set; }

        public bool UseWordConverter
        {
            get { return _useWordConverter; }
            set { _useWordConverter = value; }
        }

        /// <summary>
        /// KeepConvertedFiles stays false here, so ContactModel.Init releases its converter once
        /// loading ends; only a MailModel turns the Word converter off.
        /// </summary>
        public static OutlookItemModelConfig ForMulticlip(OutlookItemModel model)
        {
            return new OutlookItemModelConfig
                       {
                           AppendFieldsOnInit = true,
                           CleanHTML = true,
                           DisposeInspector = true,
                           ParseAttachments = true,
                           UseWordConverter = !(model is MailModel)
                       };
        }

        /// <summary>
        /// The inspector is disposed only when the item was not opened from one. Example:
        /// fromInspector true gives DisposeInspector false.
        /// </summary>
        public static OutlookItemModelConfig ForOtherItems(bool fromInspector)
        {
            return new OutlookItemModelConfig
                       {
                           AppendFieldsOnInit = true,
                           CleanHTML = true,
                           DisposeInspector = !fromInspector
                           ,
                           ParseAttachments = true,
                           KeepConvertedFiles = true
                       };
        }

        public static OutlookItemModelConfig ForMail(bool fromInspector)
        {
            return new OutlookItemModelConfig
                       {
                           AppendFieldsOnInit = false,
                                       //The body contains the information already. No need to add fields.
                           CleanHTML = true,
                           DisposeInspector = !fromInspector,
                           ParseAttachments = true,
                           KeepConvertedFiles = true
                       };
        }
    }
}
