using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using ObvoTor.BL.Models;
using Microsoft.Office.Core;
using word = Microsoft.Office.Interop.Word;
using Outlook = Microsoft.Office.Interop.Outlook;
namespace ObvoTor.Common
{
 public class HTMLConverter : IDisposable
{
public const string TempDirectoryName = "olrd.convert";
private string TempFileNum
{
get
{
return this._tempFileNum.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
}
private string TempDirectoryNum
{
get
{
return this._tempDirectoryNum.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
}
private string TempDirectoryCurrentPath
{
get { return Path.Combine(this._tempPathRoot, this.TempDirectoryNum); }
}
private int _tempFileNum;
private readonly int _tempDirectoryNum;
private readonly string _tempPathRoot = Path.Combine(Path.GetTempPath(), TempDirectoryName);
private string _filesFolderName;
private int _lastImageFilenum;
private List<string> _imageFiles = new List<string>();
/// <summary>
/// Claims the lowest free number; for example, if directories 0 and 1 already exist, this instance
/// creates and uses 2.
/// </summary>
public HTMLConverter()
{
var directoryNum = 0;
while (System.IO.Directory.Exists(System.IO.Path.Combine(this._tempPathRoot, directoryNum.ToString(System.Globalization.CultureInfo.InvariantCulture))))
{
directoryNum++;
}
this._tempDirectoryNum = directoryNum;
System.IO.Directory.CreateDirectory(System.IO.Path.Combine(this._tempPathRoot, this.TempDirectoryNum));
}
/// <summary>
/// Failures while deleting, such as a file still held open, are logged and not rethrown.
/// </summary>
public void Dispose()
{
try
{
if (System.IO.Directory.Exists(Path.Combine(this._tempPathRoot, this.TempDirectoryNum)))
{
System.IO.Directory.Delete(System.IO.Path.Combine(this._tempPathRoot, this.TempDirectoryNum), true);
}
}
catch (Exception exception)
{
LogWrapper.Warn("HtmlConverter.Dispose error in cleaning dir");
LogWrapper.Error(exception);
}
}
/// <summary>
/// Exports a non-empty selection as a fragment, or else the whole document. On any exception it
/// returns an empty string and an empty image list, and the file counter is not advanced.
/// </summary>
public string GetHTMLThroughDisk(word.Document document, out IEnumerable<string> imageFiles, bool checkSelection = true)
{
LogWrapper.Debug("GetHTMLThroughDisk with document");
this._imageFiles = new List<string>();
try
{
string outputPath = this._tempPathRoot + "\\" + this.TempDirectoryNum;
var tempFile = outputPath + "\\" + this._tempFileNum + ".htm";
string result;
var selection = document.Application.Selection;
// For example, export 3 writes 3.htm and keeps its images in a folder named 3 followed by Word's
// folder suffix.
this._filesFolderName = this._tempFileNum + document.WebOptions.FolderSuffix;
// The web encoding is copied now; the options object itself is live and changes with the save below.
var webEncoding = document.WebOptions.Encoding;
// Captured so that the whole-document branch can put the document's own encodings back after
// forcing UTF-8.
var saveEncoding = document.SaveEncoding;
// Equal Start and End means only a caret, so the whole document is saved.
if (checkSelection && selection != null && selection.Range.Start != selection.Range.End)
{
LogWrapper.Debug("GetHTMLThroughDisk Saving selection");
try
{
selection.Range.ExportFragment(tempFile, word.WdSaveFormat.wdFormatFilteredHTML);
// The fragment's encoding is not forced here, so it is read with the system default code page.
result = System.IO.File.ReadAllText(tempFile, Encoding.Default);
}
catch (COMException exception)
{
LogWrapper.Error("GetHTMLThroughDisk exportfragment COMException, using workaround", exception);
// The fallback copies the selection as Open XML into a blank document in a separate Word instance,
// then saves that document as filtered HTML in UTF-8.
string xml = selection.Range.WordOpenXML;
var wordApplication = new word.ApplicationClass();
// The separate instance is quit even when inserting, saving or closing fails.
try
{
object missing = Type.Missing;
object missing1 = Type.Missing;
object missing2 = Type.Missing;
object missing3 = Type.Missing;
var wordDocument = wordApplication.Documents.Add(ref missing, ref missing1, ref missing2, ref missing3);
object missing4 = Type.Missing;
wordDocument.Paragraphs[1].Range.InsertXML(xml, ref missing4);

wordDocument.WebOptions.Encoding = MsoEncoding.msoEncodingUTF8;
wordDocument.WebOptions.AllowPNG = true;
wordDocument.SaveEncoding = MsoEncoding.msoEncodingUTF8;
object fileName = tempFile;
object wordFormat = word.WdSaveFormat.wdFormatFilteredHTML;
object missing5 = Type.Missing;
object missing6 = Type.Missing;
object missing7 = Type.Missing;
object missing8 = Type.Missing;
object missing9 = Type.Missing;
object missing10 = Type.Missing;
object missing11 = Type.Missing;
object missing12 = Type.Missing;
object missing13 = Type.Missing;
object missing14 = Type.Missing;
object missing15 = Type.Missing;
object missing16 = Type.Missing;
object missing17 = Type.Missing;
object missing18 = Type.Missing;

wordDocument.SaveAs(ref fileName, ref wordFormat, ref missing5, ref missing6, ref missing7, ref missing8, ref missing9, ref missing10, ref missing11, ref missing12, ref missing13, ref missing14, ref missing15, ref missing16, ref missing17, ref missing18);
object saveChanges = false;
object originalLocation = Type.Missing;
object routeDocument = Type.Missing;
wordDocument.Close(ref saveChanges, ref originalLocation, ref routeDocument);
}
finally
{
object saveChangesOnQuit = Type.Missing;
object missing19 = Type.Missing;
object missing20 = Type.Missing;
wordApplication.Quit(ref saveChangesOnQuit, ref missing19, ref missing20);
}
// Read only after the separate Word instance has quit, which happens in the finally block above.
result = System.IO.File.ReadAllText(tempFile, Encoding.UTF8);
}
}
else
{
// Forced to UTF-8 so the file matches the UTF-8 read below; the captured encodings are put back
// after saving, also when it fails.
document.WebOptions.AllowPNG = true;
LogWrapper.Debug("GetHTMLThroughDisk Saving whole document");
document.WebOptions.Encoding = MsoEncoding.msoEncodingUTF8;
document.SaveEncoding = MsoEncoding.msoEncodingUTF8;
object fileName = tempFile;
object fileFormat = word.WdSaveFormat.wdFormatFilteredHTML;
object missing = System.Reflection.Missing.Value;
object missing2 = System.Reflection.Missing.Value;
object missing3 = System.Reflection.Missing.Value;
object missing4 = System.Reflection.Missing.Value;
object missing5 = System.Reflection.Missing.Value;
object missing6 = System.Reflection.Missing.Value;
object missing7 = System.Reflection.Missing.Value;
object missing8 = System.Reflection.Missing.Value;
object missing9 = System.Reflection.Missing.Value;
object missing10 = System.Reflection.Missing.Value;
object missing11 = System.Reflection.Missing.Value;
object missing12 = System.Reflection.Missing.Value;
object missing13 = System.Reflection.Missing.Value;
object missing14 = System.Reflection.Missing.Value;
try
{
document.SaveAs(ref fileName, ref fileFormat, ref missing, ref missing2, ref missing3, ref missing4, ref missing5, ref missing6, ref missing7, ref missing8, ref missing9, ref missing10, ref missing11, ref missing12, ref missing13, ref missing14);
}
finally
{
document.WebOptions.Encoding = webEncoding;
document.SaveEncoding = saveEncoding;
}
LogWrapper.Debug("GetHTMLThroughDisk Document web encoding: " + webEncoding + ", save encoding: " + saveEncoding);
result = File.ReadAllText(tempFile, Encoding.UTF8);
}
LogWrapper.Debug("GetHTMLThroughDisk html readed length: " + result.Length);
// Restarts the numbering for images taken from the cache, so they are named _olcache0, _olcache1
// and so on within this export.
this._lastImageFilenum = 0;
// The lazy .*? stops at the first src= inside the tag, and Singleline lets a tag span lines. Only
// double-quoted src values are captured as Link.
Regex regexImg = new Regex("(?<Prefix><img.*?src=)\"(?<Link>[^\"]*)\"", RegexOptions.Singleline);

// Cache images are written into this folder even when the save produced no image files, so it must
// exist first.
if (!System.IO.Directory.Exists(Path.Combine(outputPath, this._filesFolderName)))
System.IO.Directory.CreateDirectory(outputPath + "\\" + this._filesFolderName);

result = regexImg.Replace(result, this.MatchImg); //Just replace all the images here, don't use fake links
imageFiles = this._imageFiles;
this._tempFileNum++;
return result;
}
catch (Exception ex)
{
LogWrapper.Error("GetHTMLThroughDisk save error.");
LogWrapper.Error(ex);
imageFiles = new List<string>();
return "";
}
}
/// <summary>
/// Mail items are saved with olHTML and read back in the item's internet code page. An unknown code
/// page makes GetEncoding throw, which ends in the catch and returns an empty string.
/// </summary>
public string GetHTMLThroughDisk(Outlook.MailItem item, out IEnumerable<string> imageFiles)
{
LogWrapper.Debug("GetHTMLThroughDisk with mailItem");
// Each export lists only its own images.
this._imageFiles = new List<string>();
try
{
var outputPath = this._tempPathRoot + "\\" + this.TempDirectoryNum;
var tempFile = outputPath + "\\" + this._tempFileNum + ".htm";
var currentEncoding = Encoding.GetEncoding(item.InternetCodepage);
LogWrapper.Debug("file: " + tempFile + " encoding: " );
item.SaveAs(tempFile, Outlook.OlSaveAsType.olHTML);
this._filesFolderName = this._tempFileNum + ".files";
var result = File.ReadAllText(tempFile, currentEncoding);

Regex regexImg = new Regex("(?<Prefix><img.*?src=)\"(?<Link>[^\"]*)\"", RegexOptions.Singleline);
// Removes everything from the opening section div up to the first empty MsoNormal paragraph and
// keeps only the div tag. The class name of that div is chosen by Utils.IsNewOutlookVersion.
Regex regexIECReplacer = Utils.IsNewOutlookVersion() ? new Regex("<div class=WordSection1>.*?<p class=MsoNormal><o:p>&nbsp;</o:p></p>", RegexOptions.Singleline) : new Regex("<div class=Section1>.*?<p class=MsoNormal><o:p>&nbsp;</o:p></p>", RegexOptions.Singleline);
// Drops the VML-only conditional blocks completely.
Regex regexVMLReplacer = new Regex("<!--\\[if gte vml 1\\]>.*?<!\\[endif\\]-->", RegexOptions.Singleline);
// Keeps the content of each non-VML conditional block and strips its markers.
Regex regexIfReplacer = new Regex("<!\\[if !vml\\]>(?<Tag>.*?)<!\\[endif\\]>", RegexOptions.Singleline);

result = regexImg.Replace(result, this.MatchImg); //Just replace all the images here, don't use fake links

var tagToChange = Utils.IsNewOutlookVersion() ? "<div class=WordSection1>" : "<div class=Section1>" ;
result = regexIECReplacer.Replace(result, tagToChange);

result = regexVMLReplacer.Replace(result, "");
result = regexIfReplacer.Replace(result, "${Tag}");

imageFiles = this._imageFiles;
this._tempFileNum++;
return result;
}
catch (Exception ex)
{
LogWrapper.Error("HTML adapter save error.");
LogWrapper.Error(ex);
imageFiles = new List<string>();
return "";
}
}
/// <summary>
/// A link under the export's image folder is moved to a name prefixed with the file number. For
/// example, with folder 3.files, the link 3.files/image001.png becomes 3_image001.png in that
/// folder. Any other link is looked up in the cache instead.
/// </summary>
private string MatchImg(Match m)
{
Dictionary<string, string> images = new Dictionary<string, string>();
var urlRegex = new Regex(this._filesFolderName + @"\/(?<File>.*)");
string matchValue = m.Groups["Link"].Value;
var match = urlRegex.Match(matchValue);
if (match.Success)
{
var sourcePath = System.IO.Path.Combine(this._tempPathRoot, this.TempDirectoryNum, this._filesFolderName, match.Groups["File"].Value);
var directory = System.IO.Path.GetDirectoryName(sourcePath);
var filename = System.IO.Path.GetFileName(sourcePath);
// The resolved path must stay inside the image folder; a link whose relative part escapes it falls
// through to the cache search.
if (directory != null && IsWithinFolder(System.IO.Path.Combine(this._tempPathRoot, this.TempDirectoryNum, this._filesFolderName), sourcePath))
{
var newPath = System.IO.Path.Combine(directory, this.TempFileNum + "_" + filename);
// A second img pointing at the same file finds the source already moved. It still gets the new
// path, but the file is not listed again.
if (System.IO.File.Exists(sourcePath))
{
if (System.IO.File.Exists(newPath))
System.IO.File.Delete(newPath);
System.IO.File.Move(sourcePath, newPath);
this._imageFiles.Add(newPath);
}
return m.Groups["Prefix"].Value + "\"file:///" + newPath + '"';
}
}
// Searching the image in the cache
LogWrapper.Debug("Searching in cache for " + matchValue);

Stream cacheStream = null;
try
{
OutlookCacheReader.INTERNET_CACHE_ENTRY_INFO cache;
cacheStream = OutlookCacheReader.GetUrlCacheEntry(matchValue, out cache);
if (cacheStream != null)
{
string extension = null;
var split = matchValue.Split(new []{'.'});
if (split.Length > 1)
{
extension = this.IsCorrectImageFormat(Enumerable.Last(split)) ? Enumerable.Last(split) : null;
}
if (extension != null) //Save XXXXX_olcacheNumberOrder.extension
{
var newname = System.IO.Path.Combine(this.TempDirectoryCurrentPath, this._filesFolderName) + "\\" + this.TempFileNum + "_olcache" + this._lastImageFilenum + "." + extension;
byte[] bytes;
using (var responseInMemStream = new MemoryStream())
{
// An empty cache entry throws here and is caught below, so the original tag is kept.
if (cacheStream.Length > 0)
StreamExtensions.CopyTo(cacheStream, responseInMemStream); //Copy all the bytes
else
throw new Exception("Empty stream");
bytes = responseInMemStream.ToArray();
}
var imageHashCode = Utils.ByteArrayToHashCode(bytes);
if (!images.ContainsKey(imageHashCode))
{
images.Add(imageHashCode, newname);
System.IO.File.WriteAllBytes(newname, bytes);
}
else
newname = images[imageHashCode];
this._lastImageFilenum++;
this._imageFiles.Add(newname);
return m.Groups["Prefix"].Value + @"""" + "file:///" + newname + '"'; // Replace for the new filepath
}
LogWrapper.Warn("No file extension found in " + m.Value);
}
return m.Value; // If not, return the original match
}
catch (Exception ex)
{
LogWrapper.Error("Error reading cache entry " + matchValue);
LogWrapper.Error(ex);
return m.Value; // If not, return the original match
}
finally
{
// The cache entry is an open file stream.
if (cacheStream != null)
cacheStream.Dispose();
}
}
/// <summary>
/// The comparison is exact and case-sensitive, so only lowercase extensions pass.
/// </summary>
private bool IsCorrectImageFormat(string extension)
{
return extension == "png" || extension == "jpg" || extension == "jpeg"
    || extension == "gif" || extension == "bmp" || extension == "pbm"
    || extension == "pgm" || extension == "ppm" || extension == "pnm"
    || extension == "webp";
}
public string MakeFakeLinks(string html)
{
try
{
var regexUrlDeleter = new Regex(@"file:/*?.:.([^""]+(/|\\))*", RegexOptions.None);
return regexUrlDeleter.Replace(html, "");
}
catch (Exception ex)
{
LogWrapper.Error("HTML adapter fake links error.");
LogWrapper.Error(ex);
return "";
}
}
/// <summary>
/// Writes under the attachment's own name, replacing any file of that name. A name that resolves
/// outside the folder, such as one containing ..\, raises ArgumentException before anything is
/// written.
/// </summary>
public string SaveFileToTempFolder(ResourceAttachment pic)
{
var folder = System.IO.Path.Combine(this.TempDirectoryCurrentPath, this._filesFolderName);
var tempFile = System.IO.Path.Combine(folder, pic.AttachmentFileName);
if (!IsWithinFolder(folder, tempFile))
throw new ArgumentException("Invalid attachment file name: " + pic.AttachmentFileName);
System.IO.File.WriteAllBytes(tempFile, pic.AttachmentData);
return tempFile;
}
/// <summary>
/// Both paths are made absolute and the root gets exactly one trailing separator, so C:\t\3.files
/// accepts C:\t\3.files\a.png but not C:\t\3.filesX\a.png. The comparison ignores case.
/// </summary>
private static bool IsWithinFolder(string folder, string path)
{
var root = System.IO.Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
return System.IO.Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
}
}
}
