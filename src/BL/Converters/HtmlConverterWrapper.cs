/*
 * Builds BodyData for a clip from one of two sources. From a Word document, it converts the HTML
 * through an owned HtmlDiskConverter and turns the image files that conversion returns into
 * resources. From native Outlook HTML plus attachments, it pulls images found in the URL cache
 * into in-memory resources with local names. Failures are logged and reported by clearing
 * IsCorrect. Only a full-disk IOException reaches the caller. Disposing the wrapper disposes the
 * converter and with it the temp files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;
using ObvoTor.BL.Models;
using ObvoTor.Common;
using Microsoft.Office.Interop.Outlook;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;
using Exception = System.Exception;

namespace ObvoTor.BL.Converters
{
    public class HtmlConverterWrapper : IDisposable
    {
        /// <summary>
        /// Owns one temp directory for the wrapper's lifetime, so image paths and paths returned by
        /// InsertResource stay valid only until Dispose.
        /// </summary>
        private HtmlDiskConverter _converter;
        /// <summary>
        /// Filled by the GetImagesFromCache callback and read back by GetBodyDataFromNative, so the
        /// two share this list across one call.
        /// </summary>
        private readonly List<ResourceAttachment> _cacheFiles = new List<ResourceAttachment>();

        public HtmlConverterWrapper()
        {
            _converter = new HtmlDiskConverter();
        }

        /// <summary>
        /// When the selection is non-empty, SelectedBody is filled first. The whole document is
        /// then converted with checkSelection false. The converter numbers each conversion, so the
        /// second one does not overwrite the first one's files. An empty body returns IsCorrect
        /// false without attachments.
        /// </summary>
        public BodyData GetBodyDataFromWord(Microsoft.Office.Interop.Word.Document document, bool isPlainText)
        {
            var result = new BodyData();

            // Start empty so CreateAttachmentsFromFiles has something to enumerate when no
            // selection conversion runs.
            IEnumerable<string> bodyImageFiles = new List<string>();
            IEnumerable<string> selectedBodyImageFiles = new List<string>();


            try
            {
                var wordApplication = document.Application;
                var selection = wordApplication.Selection;
                // Start equal to End means a caret with nothing selected.
                if (selection != null && selection.Range.Start != selection.Range.End)
                {
                    result.IsBodyPartSelected = true;
                    if (isPlainText)
                    {
                        // Plain text is HTML-encoded and its newlines, a lone carriage return
                        // between Word paragraphs, turned into br tags, so no disk conversion or
                        // images are needed for it.
                        result.SelectedBody = System.Web.HttpUtility.HtmlEncode(selection.Text);
                        // The order matters. Replacing CRLF first turns "a\r\nb\rc" into
                        // "a<br>b<br>c". Reversed, the same text would give "a<br>\nb<br>c".
                        result.SelectedBody = result.SelectedBody.Replace(Environment.NewLine, "<br>").Replace("\r", "<br>");
                    }
                    else
                    {
                        result.SelectedBody = _converter.GetHtmlThroughDisk(document, out selectedBodyImageFiles);
                    }
                }

                result.Body = _converter.GetHtmlThroughDisk(document, out bodyImageFiles, false);

                if (selection != null)
                {
                    // Releasing drops every runtime reference to the COM object. It comes after
                    // both conversions, and the object must not be touched afterwards.
                    Marshal.FinalReleaseComObject(selection);
                    // This is safe.
                    // ReSharper disable once RedundantAssignment
                    selection = null;
                }

                if (wordApplication != null)
                {
                    Marshal.FinalReleaseComObject(wordApplication);
                    // This is safe.
                    // ReSharper disable once RedundantAssignment
                    wordApplication = null;
                }

                // GetHtmlThroughDisk returns an empty string on failure, and the check also covers
                // null.
                if (string.IsNullOrEmpty(result.Body))
                {
                    LogWrapper.Error("HTML body is empty!");
                    result.IsCorrect = false;
                    return result;
                }
                else
                {
                    CreateAttachmentsFromFiles(bodyImageFiles, result.InlinedResources);
                    CreateAttachmentsFromFiles(selectedBodyImageFiles, result.InlinedSelectedResources);
                }
            }
            catch (Exception ex)
            {
                // A disk-full IOException from the converter is rethrown rather than flagged, so
                // the caller can react to the full temp disk.
                if ((ex is IOException) && ((Marshal.GetHRForException(ex) & 0xffff) == Utils.HResultDiskFull))
                {
                    throw;
                }
                LogWrapper.Error("HtmlConverterWrapper error", ex);
                result.IsCorrect = false;
                return result;
            }

            return result;
        }

        /// <summary>
        /// The img sources are rewritten first, and the inline test for attachments runs against
        /// that rewritten body. The cache images are appended after the matching attachments.
        /// </summary>
        public BodyData GetBodyDataFromNative(string htmlBody, Attachments attachments)
        {
            var result = new BodyData();
            
            try
            {
                // The list persists on the instance, so without clearing, a previous message's
                // cache images would be appended again.
                _cacheFiles.Clear();
                result.Body = GetImagesFromCache(htmlBody);

                foreach (Attachment attachment in attachments)
                {
                    if (MAPIHelper.IsInlinedAttachment(attachment, result.Body))
                    {
                        result.InlinedResources.Add(ResourceAttachment.CreateResourceAttachment(attachment));
                    }
                }

                foreach (var file in _cacheFiles)
                {
                    result.InlinedResources.Add(file);
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Error("HtmlConverterWrapper error", ex);
                result.IsCorrect = false;
                return result;
            }

            return result;
        }

        /// <summary>
        /// Each img match with an already-seen link reuses its name. Otherwise the URL cache entry
        /// is read, and if the text after the last dot is an accepted image format, the bytes
        /// become a resource named _olcacheN.ext. For example, cached links a.png, b.jpg, a.png
        /// become _olcache0.png, _olcache1.jpg, _olcache0.png. N grows only when a file is added.
        /// Anything else keeps the original match text.
        /// </summary>
        private string GetImagesFromCache(string htmlBody)
        {
            int lastNumber = 0;
            Dictionary<string, string> pathDictionary = new Dictionary<string, string>();

            htmlBody = Utils.ImgSrcRegex.Replace(htmlBody, m =>
            {
                string link = m.Groups["Link"].Value;
                try
                {
                    // Keyed by link, so a URL repeated in the body yields one resource.
                    if (pathDictionary.ContainsKey(link))
                    {
                        return m.Groups["Prefix"].Value + "\"" + pathDictionary[link] + "\"";
                    }
                    else
                    {
                        OutlookCacheReader.INTERNET_CACHE_ENTRY_INFO cacheItemInfo;
                        var stream = OutlookCacheReader.GetUrlCacheEntry(link, out cacheItemInfo);

                        
                        if (stream != null)
                        {
                            string imageExtension = null;
                            string[] splitted = link.Split('.');
                            // A link without a dot has a single segment and gets no extension, so
                            // its match stays unchanged.
                            if (splitted.Length > 1)
                            {
                                imageExtension = Utils.IsCorrectImageFormat(splitted.Last())
                                    ? splitted.Last()
                                    : null;
                            }

                            if (imageExtension != null)
                            {
                                byte[] fileData = Utils.ByteArrayFromStream(stream);

                                var fileName = "_olcache" + lastNumber + "." + imageExtension;
                                pathDictionary.Add(link, fileName);

                                _cacheFiles.Add(ResourceAttachment.CreateResourceAttachment(fileData, fileName));
                                lastNumber++;
                                // The Prefix group is kept and the new name is put in double
                                // quotes in place of the original link.
                                return m.Groups["Prefix"].Value + "\"" + fileName + "\"";
                            }
                            
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogWrapper.Error("Error reading cache entry " + link);
                    LogWrapper.Error(ex);
                    // On any read error, the original text is kept so the body still points at the
                    // remote link.
                    return m.Value;
                }
                

                return m.Value;
            });
            return htmlBody;
        }


        /// <summary>
        /// A file that cannot be turned into an attachment is logged as a warning and skipped, and
        /// the rest are still added.
        /// </summary>
        private void CreateAttachmentsFromFiles(IEnumerable<string> source, List<ResourceAttachment> target)
        {
            foreach (string file in source)
            {
                try
                {
                    target.Add(ResourceAttachment.CreateResourceAttachment(file));
                }
                catch (Exception e)
                {
                    LogWrapper.Warn("Unable to create attachment from " + file, e);
                }
            }
        }

        /// <summary>
        /// Writes into the image folder of the converter's most recent conversion and returns that
        /// path.
        /// </summary>
        public string InsertResource(ResourceAttachment res)
        {
            return _converter.SaveFileToTempFolder(res);
        }

        public void Dispose()
        {
            _converter.Dispose();
        }
    }
}
