/*
 * Wraps one Outlook item as clip content. Init reads the item's original body and converts it to
 * HTML with inline resources, through a Word inspector or, failing that, from the native body. It
 * then may prepend the item's fields, gathers file attachments and reports the outcome through
 * Loaded. Subclasses supply the inspector, COM attachments, field header, original body, author
 * and release of the COM item. Config must be set before Init and is read again when ProcessBody
 * rewrites image sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ObvoTor.BL.Converters;
using ObvoTor.Common;
using ObvoTor.UI;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace ObvoTor.BL.Models
{
    public abstract class OutlookItemModel : IDisposable
    {
        protected bool _isDisposed;
        /// <summary>
        /// Guards CommonDispose apart from _isDisposed, so the COM item is released at most once.
        /// </summary>
        protected bool _isOutlookItemDisposed;
        /// <summary>
        /// Created afresh by each Init and released by Dispose.
        /// </summary>
        protected HtmlConverterWrapper _converter;

        #region props

        /// <summary>
        /// Passed to MAPIHelper to tell inline attachments from file attachments.
        /// </summary>
        protected string OriginalBody { get; set; }

        public bool IsLoaded { get; protected set; }

        public string Subject { get; protected set; }

        public string Subtitle { get; protected set; }

        public string Body { get; protected set; }

        public List<ResourceAttachment> InlinedResources { get; set; }

        public List<ResourceAttachment> Resources { get; set; }

        public bool IsBodyPartSelected { get; protected set; }

        public string SelectedPart { get; protected set; }

        public List<ResourceAttachment> InlinedSelectedResources { get; set; }

        public OutlookItemModelConfig Config { get; set; }

        #endregion 


        public abstract bool IsPlainTextItem { get; }

        /// <summary>
        /// Body, SelectedPart and Config stay null until set.
        /// </summary>
        protected OutlookItemModel()
        {
            Subject = "";
            OriginalBody = "";
            InlinedResources = new List<ResourceAttachment>();
            Resources = new List<ResourceAttachment>();
        }

        public virtual void Init()
        {
            LogWrapper.Debug("OutlookItemModel Init {");

            // Only a successful load sets IsLoaded, so after a failure Init can run again.
            if(IsLoaded)
                return;

            try
            {
                OriginalBody = GetOriginalBody();

                // A retried Init replaces the converter of the failed one.
                DisposeConverter();
                _converter = new HtmlConverterWrapper();

                InitBodyFromInspector();

                // Fields are prepended either here or by ProcessBody on each call, never both.
                if(Config.AppendFieldsOnInit)
                {
                    string bodyFields = GetBodyFields();
                    // With nothing selected, SelectedPart is still null and becomes just the
                    // fields, while IsBodyPartSelected stays false.
                    SelectedPart = bodyFields + SelectedPart;
                    Body = bodyFields + Body;
                }

                if (Config.ParseAttachments)
                {
                    AddCorrectAttachments();
                }

                OnLoaded();
            }
            catch (InvalidCastException cEx)
            {
                LogWrapper.Error("Error on OutlookContactModel InitBodyFromInspector.", cEx);
                
                Body = null;
                // An invalid cast reports the generic COM error plus a separate alert text.
                OnLoaded(LocalizationManager.GetLocalisationString("Str_COMError"), Utils.GenerateInvalidCastMessage(cEx));
            }
            catch (Exception ex)
            {
                LogWrapper.Error("Error on OutlookItemModel InitBodyFromInspector.", ex);
                
                Body = null;

                string messageKey;
                // Only the low 16 bits of the HRESULT are compared, so severity and facility bits
                // are ignored.
                if (ex is System.IO.IOException && (Marshal.GetHRForException(ex) & 0xFFFF) == Utils.HResultDiskFull)
                {
                    messageKey = "Str_NoSpaceError";
                }
                else
                {
                    messageKey = "Str_COMError";
                }

                OnLoaded(LocalizationManager.GetLocalisationString(messageKey) + " " + ex.Message);
            }

            LogWrapper.Debug("} OutlookItemModel Init");
        }

        protected void InitBodyFromInspector()
        {
            LogWrapper.Debug("OutlookItemModel InitBodyFromInspector {");
            
            BodyData data = null;

            if (Config.UseWordConverter)
            {
                // Counted before the inspector is opened and used only for logging.
                int inspectorsCount = ClipperConnect.Application.Inspectors.Count;

                using (OutlookInspectorWrapper wrapper = GetInspector())
                {
                    var document = wrapper.GetWordDocument();
                    data = _converter.GetBodyDataFromWord(document, IsPlainTextItem);
                }

                LogWrapper.Debug(string.Format("Inspectors count: {0}", inspectorsCount));
            }

            if(data == null || !data.IsCorrect)
            {
                if (Config.UseWordConverter)
                {
                    LogWrapper.Warn("WordConverter failed, using HTMLbody, item:" + Subject);
                }
                // Clearing the flag on Config also makes AddCorrectAttachments add inline
                // attachments itself and ProcessBody rewrite cid references instead of folder
                // paths.
                Config.UseWordConverter = false;
                data = _converter.GetBodyDataFromNative(OriginalBody, GetComAttachments());
            }

            if (data.IsCorrect)
            {
                Body = data.Body;
                // Replaces the constructor's empty list; AddCorrectAttachments may add to it
                // afterwards.
                InlinedResources = data.InlinedResources;
                
                if(data.IsBodyPartSelected)
                {
                    IsBodyPartSelected = true;
                    SelectedPart = data.SelectedBody;
                    InlinedSelectedResources = data.InlinedSelectedResources;
                }
            }
            else
            {
                // Caught by Init, which reports it through Loaded.
                throw new Exception("Document body getting error in " + Subject);
            }

            LogWrapper.Debug("} OutlookItemModel InitBodyFromInspector");
        }

        protected void AddCorrectAttachments()
        {
            LogWrapper.Debug("ItemViewModel AddCorrectAttachments {");
            try
            {
                Attachments attachments = GetComAttachments();

                if(attachments == null)
                {
                    return;
                }

                foreach (Attachment item in attachments)
                {
                    // One attachment that can't be read is skipped; the others are still added.
                    try
                    {
                        LogWrapper.Debug(string.Format("Attachment {0} Type={1}", item.DisplayName, item.Type));

                        if (MAPIHelper.IsInlinedAttachment(item, OriginalBody))
                        {
                            // In Word mode inline images come only from the converter's list.
                            if (!Config.UseWordConverter)
                            {
                                LogWrapper.Debug("adding as inlined resource");
                                ResourceAttachment resource = ResourceAttachment.CreateResourceAttachment(item);
                                // Duplicates are found through ResourceAttachment's own equality;
                                // a null resource is dropped.
                                if (resource != null && !InlinedResources.Contains(resource))
                                {
                                    InlinedResources.Add(resource);
                                }
                            }
                        }
                        else
                        {
                            LogWrapper.Debug("adding as resource");
                            if (IsCorrectAttachment(item))
                            {
                                ResourceAttachment resource = ResourceAttachment.CreateResourceAttachment(item);
                                if (resource != null && !Resources.Contains(resource))
                                {
                                    Resources.Add(resource);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWrapper.Warn("Attachment skipped", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Attachments gathered before the failure are kept and Init still reports success.
                LogWrapper.Error("Unable to add correct attachments", ex);
            }
            LogWrapper.Debug("} ItemViewModel AddCorrectAttachments");
        }

        protected virtual bool IsCorrectAttachment(Attachment item)
        {
            try
            {
                // OLE attachments are rejected, and so is one whose Type can't be read.
                return item.Type != OlAttachmentType.olOLE;
            }
            catch (Exception ex)
            {
                LogWrapper.Warn("IsCorrectAttachment error", ex);
                return false;
            }
        }

        #region Dispose

        public void Dispose()
        {
            if (!_isDisposed)
            {
                // Set first so a repeated call does nothing.
                _isDisposed = true;

                DisposeConverter();
                DisposeComItem();

                // Forces a collection and waits for finalizers so the released COM wrappers are
                // finalized now.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        protected void CommonDispose(object item)
        {
            LogWrapper.Debug("OutlookItemModel.CommonDispose {");

            if(!_isOutlookItemDisposed)
            {
                try
                {
                    // Set before the release, so a release that throws is not retried; the error
                    // is only logged.
                    _isOutlookItemDisposed = true;
                    // Drops every wrapper reference to the item, so it can't be used afterwards.
                    Marshal.FinalReleaseComObject(item);
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                catch (Exception ex)
                {
                    LogWrapper.Error("OutlookItem disposing error", ex);
                }
            }
            LogWrapper.Debug("} OutlookItemModel.CommonDispose");
        }

        protected void DisposeConverter()
        {
            if ( _converter != null ) {
                _converter.Dispose();
            }
        }

        protected abstract OutlookInspectorWrapper GetInspector();

        protected abstract Attachments GetComAttachments();

        public abstract string GetBodyFields();

        protected abstract string GetOriginalBody();

        protected abstract void DisposeComItem();

        #endregion Dispose

        public event EventHandler<OperationCompletedEventArgs> Loaded;

        public abstract string GetAuthor();

        protected void OnLoaded(string errmessage = "", string alertMessage = null)
        {
            // OnLoaded() gives IsLoaded true and a success event; any non-empty error text gives
            // false.
            IsLoaded = string.IsNullOrEmpty(errmessage);

            if (Loaded != null)
            {
                Loaded.Invoke(this, new OperationCompletedEventArgs(string.IsNullOrEmpty(errmessage), errmessage, alertMessage));
            }
        }

        public string GetProcessedBody()
        {
            return ProcessBody(Body);
        }

        public string GetProcessedSelectedPart()
        {
            return ProcessBody(SelectedPart);
        }

        /// <summary>
        /// Adjusts image sources for the converter used, then prepends fields and cleans markup
        /// where Config asks. For example, inline resources a.png with cid "img1" and b.png without
        /// a cid give the map img1 to a.png and b.png to b.png.
        /// </summary>
        private string ProcessBody(string body)
        {
            // The dictionary maps each inline resource's content id, or its file name when it has
            // none, to its file name; of two resources with the same key the first is kept.
            body = Config.UseWordConverter ? Utils.RemoveImgSrcFolderPaths(body) : Utils.RemoveImgSrcCiDs(body, InlinedResources.GroupBy(item => item.AttachmentCid ?? item.FileName).ToDictionary(group => group.Key, group => group.First().FileName));
            
            if (!Config.AppendFieldsOnInit)
            {
                // Fields are fetched anew on each call.
                body = GetBodyFields() + body;
            }

            if (Config.CleanHTML)
            {
                body = HTMLSerializer.CleanUpHtmlCode(body);
            }

            if (Environment.OSVersion.Version.Major == 5)
            {
                body = Utils.RemoveImgSrcAbouts(body);
            }
            return body;
        }
    }
}
