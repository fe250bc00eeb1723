using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using ObvoTor.BL.Models;
using ObvoTor.Common;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Document = Microsoft.Office.Interop.Word.Document;
using System.Linq;

namespace ObvoTor.BL.Converters
{

    /// <summary>
    /// Layer for conversion htm content from Microsoft Office Word.
    /// </summary>
    public class HtmlDiskConverter
    {
        #region Properties

        /// <summary>
        /// Shared root under the system temp path, and each instance works in its own numbered
        /// subfolder.
        /// </summary>
        public const string TempDirectoryName = "olrd.convert";
        /// <summary>
        /// Names the htm file as N.htm and the image folder after N. It advances only after a
        /// successful conversion, so a failed one reuses its number.
        /// </summary>
        private int _tempFileNum = 0;
        private readonly int _tempDirectoryNum;

        /// <summary>
        /// Set by each conversion and read by MatchAndRenameImagesSrc and SaveFileToTempFolder. It
        /// is null until the first conversion, so SaveFileToTempFolder needs one to have run.
        /// </summary>
        private string _filesFolderName = null;
        /// <summary>
        /// Counter for cache-extracted image names, reset at the start of each conversion.
        /// </summary>
        private int _lastImageFilenum = 0;

        /// <summary>
        /// TempFileName for next conversion from Word.Document to html.
        /// </summary>
        /// <value>String representation of _tempFileNum.</value>
        private string TempFileNum
        {
            get
            {
                // Invariant culture keeps the digits identical to the names built elsewhere.
                return _tempFileNum.ToString(CultureInfo.InvariantCulture);
            }
        }


        /// <summary>
        /// TempDirectoryName for next conversion from Word.Document to html.
        /// </summary>
        /// <value>String representation of _tempDirectoryNum.</value>
        private string TempDirectoryNum
        {
            get
            {
                return _tempDirectoryNum.ToString(CultureInfo.InvariantCulture);
            }
        }

        private string TempDirectoryCurrentPath
        {
            get
            {
                return Path.Combine(_tempPathRoot, TempDirectoryNum);
            }
        }

        #endregion

        #region Fields

        private readonly string _tempPathRoot;

        /// <summary>
        /// Replaced by a new list on every conversion and handed out through the out parameter, so
        /// a list returned earlier is not changed by later calls.
        /// </summary>
        private List<string> _imageFiles = new List<string>();

        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ObvoTor.BL.Converters.HtmlDiskConverter"/> class.
        /// </summary>
        public HtmlDiskConverter()
        {
            // The first missing subfolder is claimed: if 0 and 1 already exist, this instance uses
            // and creates 2.
            _tempPathRoot = Path.Combine(Path.GetTempPath(), TempDirectoryName);

            int i = 0;
            while (Directory.Exists(Path.Combine(_tempPathRoot, i.ToString(CultureInfo.InvariantCulture))))
            {
                i++;
            }
            _tempDirectoryNum = i;
            Directory.CreateDirectory(Path.Combine(_tempPathRoot, TempDirectoryNum));
        }

        /// <summary>
        /// Makes a second Dispose only log a warning instead of deleting again.
        /// </summary>
        private bool _disposed = false;
        #endregion


        /// <summary>
        /// Releases all resource used by the <see cref="ObvoTor.BL.Converters.HtmlDiskConverter"/>
        /// </summary>
        /// <remarks>
        /// Does deleting temporary folder and files.<br />
        /// Do not invoke Dispose method of the <see cref="ObvoTor.BL.Converters.HtmlDiskConverter"/> more than once!
        /// </remarks>
        public void Dispose()
        {
            if (!_disposed)
            {
                // The flag is set before the deletion, so a failed delete is logged once and not
                // retried.
                _disposed = true;

                try
                {
                    if (Directory.Exists(Path.Combine(_tempPathRoot, TempDirectoryNum)))
                    {
                        Directory.Delete(Path.Combine(_tempPathRoot, TempDirectoryNum), true); // remove including files and sub-dirs
                    }
                }
                catch (Exception ex)
                {
                    LogWrapper.Warn("HtmlConverter.Dispose error in cleaning dir");
                    LogWrapper.Error(ex);
                }
            }
            else
            {
                LogWrapper.Warn("Attempted to dispose HtmlDiskConverter which was already disposed.");
            }
        }

        // http://support.microsoft.com/kb/838329
        public string GetHtmlThroughDisk(Document document, out IEnumerable<string> imageFiles, bool checkSelection = true)
        {
            LogWrapper.Debug("GetHTMLThroughDisk with document");
            _imageFiles = new List<string>();
            try
            {
                var pathRoot = Path.Combine(_tempPathRoot, TempDirectoryNum);
                // With directory 0 and file number 3, this gives <temp>\olrd.convert\0\3.htm.
                string filePath = Path.Combine(pathRoot, _tempFileNum + ".htm");

                // export selection?
                var selection = document.Application.Selection;

                // The image folder name is the file number plus Word's FolderSuffix. Images are
                // looked up under it, and later resources are written there.
                _filesFolderName = _tempFileNum + document.WebOptions.FolderSuffix;

                // store current word settings
                WebOptions documentOptions = document.WebOptions;
                // The current settings are captured so the whole-document path can put them back
                // after its temporary UTF-8 and PNG changes.
                MsoEncoding savedWebEncoding = documentOptions.Encoding;
                bool savedAllowPng = documentOptions.AllowPNG;
                MsoEncoding savedEncoding = document.SaveEncoding;
                bool isSaved = document.Saved;

                string content;
                if (checkSelection && selection != null && selection.Range.Start != selection.Range.End)
                {
                    LogWrapper.Debug("GetHTMLThroughDisk Saving selection");

                    try
                    {
                        // http://msdn.microsoft.com/en-us/library/office/bb207455%28v=office.12%29.aspx
                        selection.Range.ExportFragment(filePath, WdSaveFormat.wdFormatFilteredHTML);
                        // The system default encoding is used here, unlike the two other paths,
                        // which set UTF-8 before saving.
                        content = File.ReadAllText(filePath, Encoding.Default);
                    }
                    catch (COMException ex)
                    {
                        LogWrapper.Error("GetHTMLThroughDisk export fragment COMException, using workaround", ex);

                        // The selection's WordOpenXML is pasted into a new document in a separate
                        // Word instance and saved as UTF-8 filtered HTML. Quit in finally closes
                        // that instance even when the copy fails.
                        string wordOpenXmlRange = selection.Range.WordOpenXML;
                        var wordApp = new Microsoft.Office.Interop.Word.ApplicationClass();
                        try
                        {
                            object missing = Type.Missing;

                            // create a new docx doc in OLD XML (InsertXML needs that)
                            Documents documents = wordApp.Documents;
                            Document docx = documents.Add(ref missing, ref missing, ref missing, ref missing);
                            docx.Paragraphs[1].Range.InsertXML(wordOpenXmlRange);

                            // UGLY WORKAROUND FIN BY TRIAL AND ERROR

                            // set options
                            docx.WebOptions.Encoding = MsoEncoding.msoEncodingUTF8;
                            docx.WebOptions.AllowPNG = true;
                            docx.SaveEncoding = MsoEncoding.msoEncodingUTF8;

                            // save as html and read
                            docx.SaveAs(filePath, WdSaveFormat.wdFormatFilteredHTML);
                            docx.Close(false);
                            // our output must be encoded UTF8, and it is not with doc
                            content = File.ReadAllText(filePath, Encoding.UTF8);
                        }
                        catch (Exception ex2)
                        {
                            LogWrapper.Error("GetHTMLThroughDisk export fragment workaround failed, unable to continue clip", ex2);
                            // Out parameters must be assigned before returning, so an empty list
                            // goes out with the null result.
                            imageFiles = new List<string>();
                            return null;
                        }
                        finally
                        {
                            wordApp.Quit();
                        } 
                        // END UGLY WORKAOUND
                    }

                }
                else
                {
                    // These settings are changed on the user's document only for the SaveAs. The
                    // finally block restores them and the Saved flag, even if saving throws.
                    document.WebOptions.AllowPNG = true;
                    LogWrapper.Debug("GetHTMLThroughDisk Saving whole document");

                    document.WebOptions.Encoding = MsoEncoding.msoEncodingUTF8;
                    document.SaveEncoding = MsoEncoding.msoEncodingUTF8;
                    try
                    {
                        document.SaveAs(filePath, WdSaveFormat.wdFormatFilteredHTML);
                    }
                    finally
                    {
                        // restore word options, also when the save fails
                        document.SaveEncoding = savedEncoding;
                        document.WebOptions.Encoding = savedWebEncoding;
                        document.WebOptions.AllowPNG = savedAllowPng;
                        document.Saved = isSaved;
                    }
                    // documentOptions was read before the changes, so after the restore this logs
                    // the original encoding.
                    LogWrapper.Debug("GetHTMLThroughDisk Document web encoding: " + documentOptions.Encoding + ", save encoding: " + savedEncoding);
                    documentOptions = null;
                    content = File.ReadAllText(filePath, Encoding.UTF8);
                    
                }


                LogWrapper.Debug("GetHTMLThroughDisk html readed length: " + content.Length);

                // Reset here so cache images of this conversion are numbered from olcache0.
                _lastImageFilenum = 0;

                // The folder is created even when Word wrote no images, because cache images and
                // SaveFileToTempFolder write into it.
                if (!Directory.Exists(Path.Combine(pathRoot, _filesFolderName)))
                {
                    Directory.CreateDirectory(Path.Combine(pathRoot, _filesFolderName));
                }

                // Each img source goes through MatchAndRenameImagesSrc, which also fills
                // _imageFiles.
                content = Utils.ImgSrcRegex.Replace(content, MatchAndRenameImagesSrc);

                imageFiles = _imageFiles;

                // Advanced only here, so the next conversion gets fresh file and folder names.
                _tempFileNum++;
                return content;


            }
            catch (Exception ex)
            {
                LogWrapper.Error("GetHTMLThroughDisk save error.");
                LogWrapper.Error(ex);
                // Free space is checked only after a failure. If the disk is full, the IOException
                // carries Utils.HResultDiskFull, which HtmlConverterWrapper rethrows.
                if (Utils.NoFreeSpaceOnPath(Path.GetTempPath()))
                {
                    throw new IOException("FATAL: No free space on tmp disk!", Utils.HResultDiskFull);
                }
                imageFiles = new List<string>();
                return "";
            }

        }

        private string MatchAndRenameImagesSrc(Match m)
        {
            var imagesPathRegex = new Regex(_filesFolderName + @"\/(?<File>.*)");
            string link = m.Groups["Link"].Value;
            var fileMatch = imagesPathRegex.Match(link);
            if (fileMatch.Success)
            {

                string imagePath = Path.Combine(Path.Combine(Path.Combine(_tempPathRoot, TempDirectoryNum), _filesFolderName), fileMatch.Groups["File"].Value);
                string dir = Path.GetDirectoryName(imagePath);
                string fileOld = Path.GetFileName(imagePath);
                if (dir != null)
                {
                    string fileNew = Path.Combine(dir, TempDirectoryNum + "_" + TempFileNum + "_" + fileOld);

                    if (File.Exists(imagePath))
                    {
                        // An existing target is removed first, since File.Move fails when the
                        // destination exists.
                        if (File.Exists(fileNew))
                        {
                            File.Delete(fileNew);
                        }
                        File.Move(imagePath, fileNew);
                        _imageFiles.Add(fileNew);

                    }
                    // The rewritten path is returned even when the image file was not there, but
                    // only moved files are listed.
                    return m.Groups["Prefix"].Value + "\"file:///" + fileNew + "\"";
                }
            }


            LogWrapper.Debug("Searching in cache for " + link);

            // try to extract image from cache        
            Stream stream = null;
            try
            {
                Dictionary<string, string> pathDictionary = new Dictionary<string, string>();


                OutlookCacheReader.INTERNET_CACHE_ENTRY_INFO cacheItemInfo;
                stream = OutlookCacheReader.GetUrlCacheEntry(link, out cacheItemInfo);

                if (stream != null)
                {
                    string imageExtension = null;
                    string[] splitted = link.Split('.');
                    if (splitted.Length > 1)
                    {
                        imageExtension = Utils.IsCorrectImageFormat(splitted.Last())
                            ? splitted.Last()
                            : null;
                    }
                    
                    if (imageExtension != null)
                    {

                        // With file 3 and counter 0 this is <dir>\<image folder>\3_olcache0.png,
                        // and the counter advances for each cached image.
                        string fullPath = Path.Combine(TempDirectoryCurrentPath, "" + _filesFolderName + "\\" + TempFileNum + "_olcache" +
                                                            _lastImageFilenum +
                                                            "." + imageExtension);

                        byte[] fileData = Utils.ByteArrayFromStream(stream);
                        string hashCode = Utils.ByteArrayToHashCode(fileData);
                        if (!pathDictionary.ContainsKey(hashCode))
                        {
                            pathDictionary.Add(hashCode, fullPath);
                            File.WriteAllBytes(fullPath, fileData);
                        }
                        else
                        {
                            fullPath = pathDictionary[hashCode];
                        }

                        _lastImageFilenum++;
                        _imageFiles.Add(fullPath);
                        return m.Groups["Prefix"].Value + "\"file:///" + fullPath + "\"";

                    }
                    else
                    {
                        // Without an accepted extension, nothing is written and the match stays as
                        // it was.
                        LogWrapper.Warn("No file extension found in " + m.Value);
                    }

                }
                return m.Value;
            }
            catch (Exception ex)
            {
                LogWrapper.Error("Error reading cache entry " + link);
                LogWrapper.Error(ex);
                return m.Value;
            }
            finally
            {
                // The cache entry is an open file stream.
                if (stream != null)
                {
                    stream.Dispose();
                }
            }
        }

        /// <summary>
        /// Writes into the image folder named by the latest conversion and overwrites any file with
        /// the same name. The file lives until Dispose deletes the directory.
        /// </summary>
        public string SaveFileToTempFolder(ResourceAttachment pic)
        {
            string path = Path.Combine(Path.Combine(TempDirectoryCurrentPath, _filesFolderName) , (pic.FileName));
            File.WriteAllBytes(path, pic.Data);

            return path;
        }

    }
}
