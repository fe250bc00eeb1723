// Stand-in for the Word interop assembly (host program): only the members this add-in calls.
// On Windows the real Office PIA (Microsoft.Office.Interop.Word) replaces it. Host work (saving,
// exporting, quitting) is not done here: those methods only keep the state the caller reads back.
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public class Application
    {
        public Selection Selection { get; set; }
        public Documents Documents { get; set; }
        public Application() { Documents = new Documents(this); }
        public void Quit() { }
    }

    // The real PIA's coclass for Application; "new ApplicationClass()" starts Word there.
    public class ApplicationClass : Application { }

    public class Documents
    {
        private readonly Application _application;
        public Documents(Application application) { _application = application; }

        // A new document has one empty paragraph, as in Word.
        public Document Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible)
        {
            var document = new Document { Application = _application };
            document.Paragraphs.Items.Add(new Paragraph());
            return document;
        }
    }

    public class Document
    {
        public Application Application { get; set; }
        public WebOptions WebOptions { get; set; } = new WebOptions();
        public MsoEncoding SaveEncoding { get; set; }
        public bool Saved { get; set; }
        public Paragraphs Paragraphs { get; set; } = new Paragraphs();

        // Word marks the document saved after SaveAs; the file itself is not written here.
        public void SaveAs(object FileName = null, object FileFormat = null) { Saved = true; }
        public void Close(object SaveChanges = null) { }
    }

    public class WebOptions
    {
        public string FolderSuffix { get; set; } = "_files";
        public MsoEncoding Encoding { get; set; }
        public bool AllowPNG { get; set; }
    }

    public class Paragraphs
    {
        public List<Paragraph> Items { get; } = new List<Paragraph>();  // stand-in only
        public Paragraph this[int Index] => Items[Index - 1];
    }

    public class Paragraph
    {
        public Range Range { get; set; } = new Range();
    }

    public class Selection
    {
        public Range Range { get; set; } = new Range();
        public string Text { get; set; }
    }

    public class Range
    {
        public int Start { get; set; }
        public int End { get; set; }
        public string WordOpenXML { get; set; }
        public void InsertXML(string XML) { WordOpenXML = XML; }
        public void ExportFragment(string FileName, WdSaveFormat Format) { }
    }

    public enum WdSaveFormat { wdFormatFilteredHTML = 10 }
}
