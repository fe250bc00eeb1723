using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using ObvoTor.BL.Models;
using Microsoft.Office.Interop.Word;
using Selection = Microsoft.Office.Interop.Word.Selection;
using WdSaveFormat = Microsoft.Office.Interop.Word.WdSaveFormat;
using MsoEncoding = Microsoft.Office.Core.MsoEncoding;

using Path = System.IO.Path;
using File = System.IO.File;

namespace ObvoTor.Common
{
    public class HtmlConverter : IDisposable
    {
        public const string TempDirectoryName = "olrd.convert";
        /// <summary>
        /// Number of the next .htm file in this instance's directory; it rises only when a
        /// conversion succeeds.
        /// </summary>
        private int _tempFileNum;

        private string TempFileNum
        {
            get { return _tempFileNum.ToString(CultureInfo.InvariantCulture); }
        }

        private readonly int _tempDirectoryNum;
        
        private string TempDirectoryNum
        {
            get { return _tempDirectoryNum.ToString(CultureInfo.InvariantCulture); }
        }

        private string TempDirectoryCurrentPath
        {
            get { return Path.Combine(_tempPathRoot, TempDirectoryNum); }
        }

        private readonly string _tempPathRoot = Path.Combine(Path.GetTempPath(),TempDirectoryName);
        /// <summary>
        /// Name of Word's image folder for the current file: the file number followed by the
        /// document's web folder suffix.
        /// </summary>
        private string _filesFolderName;

        /// <summary>
        /// Images collected by the current conversion; GetHtmlThroughDisk replaces the list at its
        /// start and returns it through imageFiles.
        /// </summary>
        private List<string> _imageFiles = new List<string>();
        /// <summary>
        /// Counter for cache images within one conversion; it is reset at the start of each one.
        /// </summary>
        private int _lastImageFilenum;

        /// <summary>
        /// Takes the first numbered subdirectory that does not exist yet; with "0" and "1" present,
        /// this instance uses "2".
        /// </summary>
        public HtmlConverter()
        {
            int directoryNum = 0;
            while (Directory.Exists(Path.Combine(_tempPathRoot, directoryNum.ToString(CultureInfo.InvariantCulture))))
            {
                directoryNum++;
            }
            _tempDirectoryNum = directoryNum;
            Directory.CreateDirectory(Path.Combine(_tempPathRoot, TempDirectoryNum));
        }

        /// <summary>
        /// Deletes the whole directory tree, including every image handed out through imageFiles;
        /// failures are only logged.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (Directory.Exists(Path.Combine(_tempPathRoot, TempDirectoryNum)))
                {
                    Directory.Delete(Path.Combine(_tempPathRoot, TempDirectoryNum),true);
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Warn(string.Format("HtmlConverter.Dispose error in cleaning dir"));
                LogWrapper.Error(ex);
            }
        }

        /// <summary>
        /// With checkSelection set and a non-empty selection, only the selection is exported;
        /// otherwise the whole document is saved. On any failure it returns "" and an empty image
        /// list, and the file counter stays the same.
        /// </summary>
        public string GetHtmlThroughDisk(Document document, out IEnumerable<string> imageFiles, bool checkSelection = true)
        {
            LogWrapper.Debug("GetHTMLThroughDisk with document");
            _imageFiles = new List<string>();
            try
            {
                string dir = Path.Combine(_tempPathRoot, TempDirectoryNum);
                string fileName = Path.Combine(dir, _tempFileNum + ".htm");
                Selection selection = document.Application.Selection;
                _filesFolderName = _tempFileNum + document.WebOptions.FolderSuffix;

                MsoEncoding prevWebEncoding = document.WebOptions.Encoding;
                MsoEncoding prevSaveEncoding = document.SaveEncoding;

                string html;
                if (checkSelection && selection != null && selection.Range.Start != selection.Range.End)
                {
                    LogWrapper.Debug("GetHTMLThroughDisk Saving selection");
                    try
                    {
                        selection.Range.ExportFragment(fileName, WdSaveFormat.wdFormatFilteredHTML);
                        // The exported fragment is read with the system's default ANSI code page,
                        // not UTF-8.
                        html = File.ReadAllText(fileName,Encoding.Default);
                    }
                    catch (COMException ex)
                    {
                        LogWrapper.Error("GetHTMLThroughDisk export fragment COMException, using workaround", ex);

                        // Fallback: the selection's XML is copied into a new document in a
                        // separate Word instance and saved there as UTF-8.
                        string wOpenXml = selection.Range.WordOpenXML;
                        var word = new ApplicationClass();
                        try
                        {
                            Document doc = word.Documents.Add();
                            doc.Paragraphs[1].Range.InsertXML(wOpenXml);
                            doc.WebOptions.Encoding = MsoEncoding.msoEncodingUTF8;
                            doc.WebOptions.AllowPNG = true;
                            doc.SaveEncoding = MsoEncoding.msoEncodingUTF8;
                            doc.SaveAs(fileName, WdSaveFormat.wdFormatFilteredHTML);
                            doc.Close(false);
                        }
                        finally
                        {
                            // Quits the separate instance whether or not the export worked.
                            word.Quit();
                        }

                        html = File.ReadAllText(fileName, Encoding.UTF8);
                    }
                }
                else
                {
                    // The document's encodings are switched to UTF-8 only for the save; the
                    // finally block restores them even if the save throws.
                    document.WebOptions.AllowPNG = true;
                    LogWrapper.Debug("GetHTMLThroughDisk Saving whole document");
                    document.WebOptions.Encoding = MsoEncoding.msoEncodingUTF8;
                    document.SaveEncoding = MsoEncoding.msoEncodingUTF8;
                    try
                    {
                        document.SaveAs(fileName, WdSaveFormat.wdFormatFilteredHTML);
                    }
                    finally
                    {
                        document.WebOptions.Encoding = prevWebEncoding;
                        document.SaveEncoding = prevSaveEncoding;
                    }
                    LogWrapper.Debug(string.Format("GetHTMLThroughDisk Document web encoding: {0}, save encoding: {1}", prevWebEncoding, prevSaveEncoding));

                    html = File.ReadAllText(fileName,Encoding.UTF8);
                }

                LogWrapper.Debug("GetHTMLThroughDisk html readed length: " + html.Length);

                _lastImageFilenum = 0;
                // Captures everything up to "src=" as Prefix and the double-quoted URL as Link;
                // Singleline lets the match span line breaks inside a tag.
                Regex regex = new Regex("(?<Prefix><img.*?src=)\"(?<Link>[^\"]*)\"", RegexOptions.Singleline);
                
                // Created ahead of time, so cache images can be written even when Word made no
                // image folder.
                if (!Directory.Exists(Path.Combine(dir, _filesFolderName)))
                {
                    Directory.CreateDirectory(Path.Combine(dir, _filesFolderName));
                }
                // Runs per img tag; it fills _imageFiles, which is what imageFiles returns.
                html = regex.Replace(html, MatchAndRenameImagesSrc);

                imageFiles = _imageFiles;
                // Increasing the number makes the next call write new .htm and image file names.
                _tempFileNum++;

                return html;
            }
            catch (Exception ex)
            {
                LogWrapper.Error(string.Format("GetHTMLThroughDisk save error."));
                LogWrapper.Error(ex);
                imageFiles = new List<string>();
                return "";
            }
        }

        /// <summary>
        /// Links into Word's image folder are renamed in place; all other links go through the
        /// cache lookup, and the original tag is returned when both fail.
        /// </summary>
        private string MatchAndRenameImagesSrc(Match m)
        {
            Dictionary<string, string> hashFilenames = new Dictionary<string, string>();

            Regex filesFolderRegex = new Regex(_filesFolderName + @"\/(?<File>.*)");
            string link = m.Groups["Link"].Value;
            Match fileMatch = filesFolderRegex.Match(link);
            string filesFolder = Path.GetFullPath(Path.Combine(Path.Combine(_tempPathRoot, TempDirectoryNum), _filesFolderName));
            // The path check rejects links such as "folder/../x" that would leave the image
            // folder.
            if (fileMatch.Success && IsInsideFolder(filesFolder, Path.Combine(filesFolder, fileMatch.Groups["File"].Value)))
            {
                string filename = Path.Combine(Path.Combine(Path.Combine(_tempPathRoot, TempDirectoryNum), _filesFolderName), fileMatch.Groups["File"].Value);
                string dir = Path.GetDirectoryName(filename);
                string file = Path.GetFileName(filename);
                
                if (dir != null)
                {
                    // Prefixes the directory and file numbers; in directory 0 with file 2,
                    // "image001.png" becomes "0_2_image001.png".
                    string replacedFilename = Path.Combine(dir, TempDirectoryNum + "_" + TempFileNum + "_" + file);
                    if (File.Exists(filename))
                    {
                        if (File.Exists(replacedFilename))
                        {
                            File.Delete(replacedFilename);
                        }
                        File.Move(filename, replacedFilename);
                        _imageFiles.Add(replacedFilename);
                    }
                    // The src is rewritten even if the file was not found, but only files that
                    // were moved are added to the list.
                    return m.Groups["Prefix"].Value + "\"file:///" + replacedFilename + '"';
                }
            }

            LogWrapper.Debug("Searching in cache for " + link);
            Stream stream = null;
            try
            {
                OutlookCacheReader.INTERNET_CACHE_ENTRY_INFO cacheEntryInfo;
                stream = OutlookCacheReader.GetUrlCacheEntry(link, out cacheEntryInfo);
                if (stream != null)
                {
                    string extension = null;
                    // The extension is the text after the last dot; a link with no dot, or with an
                    // extension not in the list, keeps its original tag.
                    String[] splited = link.Split(new[] { '.' });
                    if (splited.Length > 1)
                    {
                        extension = IsCorrectImageFormat(splited.Last()) ? splited.Last() : null;
                    }
                    if (extension != null)
                    {
                        // Named with the file number and the per-call counter, such as
                        // "2_olcache0.png", inside the current image folder.
                        string name = Path.Combine(Path.Combine(TempDirectoryCurrentPath, _filesFolderName), TempFileNum + "_olcache" + _lastImageFilenum + "." + extension);
                        byte[] data;
                        using (var ms = new MemoryStream())
                        {
                            if (stream.Length > 0)
                            {
                                stream.CopyTo(ms);
                            }
                            else
                            {
                                // A zero-length entry throws and is caught below, which leaves the
                                // tag unchanged.
                                throw new Exception("Empty stream");
                            }
                            data = ms.ToArray();
                        }
                        string md5 = Utils.ByteArrayToHashCode(data);
                        // The hash map is created anew on each match, so it only matches names
                        // within this one image.
                        if (!hashFilenames.ContainsKey(md5))
                        {
                            hashFilenames.Add(md5, name);
                            File.WriteAllBytes(name, data);
                        }
                        else
                        {
                            name = hashFilenames[md5];
                        }
                        _lastImageFilenum++;
                        _imageFiles.Add(name);
                        return m.Groups["Prefix"].Value + "\"file:///" + name + '"';
                    }
                    LogWrapper.Warn("No file extension found in " + m.Value);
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

        private static bool IsInsideFolder(string folder, string path)
        {
            // A separator is added to the root, so "C:\a\b" does not pass as a parent of
            // "C:\a\bc\x".
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The comparison is case-sensitive, so "PNG" or "JPG" is not accepted.
        /// </summary>
        private bool IsCorrectImageFormat(string extension)
        {
            return extension == "png" ||
                   extension == "jpg" ||
                   extension == "jpeg" ||
                   extension == "gif" ||
                   extension == "bmp" ||
                   extension == "pbm" ||
                   extension == "pgm" ||
                   extension == "ppm" ||
                   extension == "pnm" ||
                   extension == "webp";
        }

        public string MakeFakeLinks(string html)
        {
            try
            {
                // only for local files
                Regex regex = new Regex(@"file:/*?.:.([^""]+(/|\\))*", RegexOptions.None);
                return regex.Replace(html, "");
            }
            catch (Exception e)
            {
                LogWrapper.Error("HTML adapter fake links error.");
                LogWrapper.Error(e);
                return "";
            }
        }

        /// <summary>
        /// Uses the image folder of the last GetHtmlThroughDisk call, which must have run first.
        /// </summary>
        public string SaveFileToTempFolder(ResourceAttachment pic)
        {
            string folder = Path.Combine(TempDirectoryCurrentPath, _filesFolderName);
            // Path.GetFileName drops any directory part; a name such as ".." is still rejected by
            // the check below.
            string filename = Path.Combine(folder, Path.GetFileName(pic.AttachmentFileName));
            if (!IsInsideFolder(folder, filename))
            {
                throw new ArgumentException("Invalid attachment file name: " + pic.AttachmentFileName);
            }
            File.WriteAllBytes(filename, pic.AttachmentData);
            return filename;
        }
    }
}
