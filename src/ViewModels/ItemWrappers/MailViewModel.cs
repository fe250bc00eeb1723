/*
 * Wraps an Outlook mail item for clipping and reads it into a MailModel for the title, sender and
 * date. Init runs on the given dispatcher, takes the item's Word editor and converts the whole
 * message to HTML through disk. When text is selected it also converts just the selection, and the
 * image files of each conversion become inline attachments. A null IsSelected marks a selection;
 * then Content and GetImageResources return the selected part and its images instead of the full
 * body and all inline images.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows;
using ObvoTor.BL.Models;
using ObvoTor.Common;
using ObvoTor.UI;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using System.Collections.Generic;
using Action = System.Action;
using Application = Microsoft.Office.Interop.Word.Application;
using Exception = System.Exception;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace ObvoTor.ViewModels.ItemWrappers
{
    public class MailViewModel : ItemViewModel
    {
        private MailItem _item;
        private MailModel _mailModel;

        public MailModel MailModel
        {
            get
            {
                return _mailModel;
            }
        }

        public string Sender
        {
            get
            {
                return _mailModel.Sender.Name;
            }
        }

        public string DateReceived
        {
            get
            {
                return OLStringFormatHelper.GetValidDateTime(_mailModel.DateReceived);
            }
        }

        /// <summary>
        /// HTML of the selected text; Init sets it only when the editor holds a non-empty
        /// selection.
        /// </summary>
        private string _selectedPart;

        public bool TextSelected { get; private set; }

        public ObservableCollection<ResourceAttachment> InlinedSelectedAttachments { get; set; }
       
        /// <summary>
        /// True or false returns the full body and null returns the selected part; Init sets null
        /// when it finds a selection. Setting it also notifies Content, because Content depends on
        /// it.
        /// </summary>
        public bool? IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value; 
                OnPropertyChanged("IsSelected");
                OnPropertyChanged("Content");
            }
        }

        public override string Content
        {
            get
            {
                // Only null picks the selection, so false still shows the full mail body.
                if (!_isSelected.HasValue)
                {
                    return this._selectedPart;
                }

                return _mailModel.Body;
            }
            set
            {
                // A set always writes the model's body, never the selected part.
                _mailModel.Body = value; 
                OnPropertyChanged("Content");
            }
        }

        /// <summary>
        /// Starts as true, so Content is the full body until Init finds a selection.
        /// </summary>
        private bool? _isSelected = true;

        public MailViewModel(MailItem item)
            : base()
        {
            // Attachment parsing and HTML cleaning are turned on for every mail item.
            ParseAttachments = true;
            CleanHTML = true;

            // Takes the 16 by 16 tile at the left edge of the icon sheet.
            Icon = new CroppedBitmap(new BitmapImage(new Uri(IconSheetPath)), new Int32Rect(0, 0, 16, 16));

            _item = item;
            MailModel model = new MailModel(item);

            Title = model.Subject;
            InlinedSelectedAttachments = new ObservableCollection<ResourceAttachment>();
            // Subtitle is the sender's formatted name, unlike the appointment's date range.
            Subtitle = model.Sender.FormattedName;
            _model = model;
            _mailModel = model;

            OnPropertyChanged("Sender");
            OnPropertyChanged("DateReceived");
        }

        protected override string OriginalItemBody
        {
            get
            {
                // HTML body, whereas the appointment view model uses the plain Body.
                return _item.HTMLBody;
            }
        }

        protected override Inspector GetInspector()
        {
            return _item.GetInspector;
        }

        protected override void SaveItem()
        {
            _item.Save();
        }

        protected override Attachments GetAttachments()
        {
            return _item.Attachments;
        }

        public override List<IResource> GetImageResources()
        {
            // With a selection only the images from the selected part are returned; otherwise all
            // inlined attachments are returned.
            if (_isSelected == null)
            {
                return this.InlinedSelectedAttachments.Cast<IResource>().ToList();
            }

            return this.AttachmentsVM.GetInlinedAttachments();
        }

        public override void Init(Dispatcher dispatcher)
        {
            // Makes the inspector and editor COM objects be released at the end of process,
            // whatever value was set before.
            DisposeInspector = true;

            try
            {
                LogWrapper.Debug("MailSingleVM init");

                if (_item != null)
                {
                    string fullBody = "";
                    
                    _htmlConverter = new HtmlConverter();

                    // These start as empty lists, so the loops below still work when no conversion
                    // sets them.
                    IEnumerable<string> imageFiles = new List<string>();
                    IEnumerable<string> selectedImageFiles = new List<string>();

                    // process runs through SafeInvoke on the passed dispatcher, reads the Word
                    // editor of the item's inspector, and hands its results back through the
                    // captured locals.
                    Action process = delegate
                    {
                        var inspector = GetInspector();
                        Document message = (Document)inspector.WordEditor;

                        var selection = message.Application.Selection;
                        // The editor objects are released even when converting or saving throws.
                        try
                        {
                            fullBody = _htmlConverter.GetHtmlThroughDisk(message, out imageFiles);

                            // A selection counts only when its range start and end differ, so a
                            // bare caret leaves IsSelected true.
                            if (selection != null && selection.Range.Start != selection.Range.End)
                            {
                                this.TextSelected = true;
                                _isSelected = null;

                                if (_item.BodyFormat == OlBodyFormat.olFormatPlain)
                                {
                                     // Plain-text selections are HTML-encoded and their line breaks
                                     // turned into <br> so the note keeps its lines; Word ends a
                                     // paragraph of the selection with a lone carriage return.
                                     _selectedPart = HttpUtility.HtmlEncode(selection.Text);
                                    _selectedPart = _selectedPart.Replace(Environment.NewLine, "<br>").Replace("\r", "<br>");
                                } 
                                else
                                {
                                    // For non-plain mails the selection is converted through disk
                                    // with the extra flag set, which gives it its own image files.
                                    _selectedPart = _htmlConverter.GetHtmlThroughDisk(message, out selectedImageFiles, true);
                                }
                            }

                            // The item is saved once reading is done, in the same dispatcher call.
                            SaveItem();
                        }
                        finally
                        {
                            if (DisposeInspector)
                            {
                                if (selection != null)
                                    Marshal.ReleaseComObject(selection);
                                Marshal.ReleaseComObject(message);
                                Marshal.ReleaseComObject(inspector);
                                message = null;
                                inspector = null;
                            }
                        }
                    };

                    Utils.SafeInvoke(dispatcher, process, "getBody");
                    // An empty body throws into the outer catch, which raises NoteLoaded with the
                    // localized COM error string.
                    if (String.IsNullOrEmpty(fullBody))
                        throw new InvalidOperationException("HTML body is incorrect");

                    foreach (var imageFile in imageFiles)
                    {
                        // A file that cannot become an attachment is logged and skipped, and the
                        // remaining images are still added.
                        try
                        {
                            AttachmentsVM.InlinedAttachments.Add(ResourceAttachment.CreateResourceAttachment(imageFile));
                        }
                        catch (Exception e)
                        {
                            LogWrapper.Error("Unable to create image attachment from " + imageFile);
                            LogWrapper.Error(e);
                        }
                    }
                    foreach (var imageFile in selectedImageFiles)
                    {
                        try
                        {
                            InlinedSelectedAttachments.Add(ResourceAttachment.CreateResourceAttachment(imageFile));
                        }
                        catch (Exception e)
                        {
                            LogWrapper.Error("Unable to create selected image attachment from " + imageFile);
                            LogWrapper.Error(e);
                        }
                    }
                    
                    // Fields are added to the full body only; the selected part stays without
                    // them.
                    if (AppendFieldsOnInit)
                    {
                        fullBody = AppendFields(fullBody);
                    }
                    
                    // Assigning Content stores the body in the model and raises a change
                    // notification.
                    Content = fullBody;

                    AddCorrectAttachments(dispatcher);

                    // Called with an empty string on success and with a message on each failure
                    // path.
                    OnNoteLoaded("");
                }
                else
                {
                    LogWrapper.Warn("Document was null while clipping. Clipping skipped.");
                    OnNoteLoaded("Document was null while clipping " + this.Title);
                }
            }
            catch (Exception e)
            {
                LogWrapper.Error("Error on ViewModel init.", e);
                OnNoteLoaded(LocalizationManager.GetLocalisationString("Str_COMError"));
            }

            // Runs after success and failure alike; the converter is kept only when
            // KeepConvertedFiles is set.
            if (!KeepConvertedFiles)
                DisposeConverter();
        }

        /// <summary>
        /// Header with subject, sender, recipients and received date above the body, followed by
        /// two line breaks.
        /// </summary>
        protected override string AppendFields(string body)
        {
            var sb = new StringBuilder();

            sb.Append(OLStringFormatHelper.MakeBoldFieldString("Subject", this._mailModel.Subject));
            sb.Append(OLStringFormatHelper.MakeBoldFieldString("From", this._mailModel.Sender.FormattedName));
            sb.Append(OLStringFormatHelper.MakeBoldFieldString("To", this.FormatRecipientsString(this._mailModel.Recipients)));
            sb.Append(OLStringFormatHelper.MakeBoldFieldString("Date Received", OLStringFormatHelper.GetValidDateTime(this._mailModel.DateReceived)));
            sb.Append("<br><br>");
            sb.Append(body);

            return sb.ToString();
        }

        /// <summary>
        /// Joins the names with "; " and removes the trailing separator: recipients A and B give
        /// "A; B", and an empty list gives an empty string.
        /// </summary>
        private string FormatRecipientsString(List<RecipientModel> recipients)
        {
            var sb = new StringBuilder();

            foreach (var recipient in recipients)
            {
                sb.Append(recipient.FormattedName + "; ");
            }

            if (sb.Length > 0)
                sb.Remove(sb.Length - 2, 2);

            return sb.ToString();
        }
    }
}
