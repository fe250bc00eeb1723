using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Office.Interop.Outlook;
using ObvoTor.BL;
using ObvoTor.BL.Models;
using ObvoTor.Common;
using Xunit;

namespace ObvoTor.Tests
{
    public class ContentRulesTests
    {
        [Fact]
        public void ClipButtonFollowsTheItemKindAndMulticlipRules()
        {
            Assert.True(OutlookItemFactory.CanWorkWith(new MailItem { MessageClass = "IPM.Note" }));
            // A plain IPM.Note is accepted, but the longer signed message class is refused, so the
            // test is not a simple prefix match.
            Assert.False(OutlookItemFactory.CanWorkWith(new MailItem { MessageClass = "IPM.Note.SMIME.MultipartSigned" }));
            Assert.True(OutlookItemFactory.CanWorkWith(new DistListItem(), true));
            // The second argument changes the answer for a recurring appointment: it is accepted
            // with false and refused with true.
            Assert.True(OutlookItemFactory.CanWorkWith(new AppointmentItem { IsRecurring = true }, false));
            Assert.False(OutlookItemFactory.CanWorkWith(new AppointmentItem { IsRecurring = true }, true));
            // An object that is not an Outlook item gives false, not an exception.
            Assert.False(OutlookItemFactory.CanWorkWith("not an item"));
        }

        [Fact]
        public void ClipTabIsOfferedWhereverClippedItemsAreRead()
        {
            // The add-in is built without OnConnection, so GetCustomUI must work without a host.
            var addIn = new ClipperConnect();
            foreach (string ribbonId in new[] { "Microsoft.Outlook.Explorer", "Microsoft.Outlook.Task", "Microsoft.Outlook.Contact" })
                Assert.Contains("id=\"ClipButton\"", addIn.GetCustomUI(ribbonId));
            // A ribbon that is not listed, here the compose window, gets null and so no custom
            // tab.
            Assert.Null(addIn.GetCustomUI("Microsoft.Outlook.Mail.Compose"));
        }

        [Fact]
        public void AttachmentDataIsReadThroughATemporaryFile()
        {
            var data = new byte[] { 0x25, 0x50, 0x44, 0x46, 0x2D };
            Assert.Equal(data, MAPIHelper.GetAttachmentData(new Attachment { FileName = "a.pdf", Data = data }));
            Assert.Null(MAPIHelper.GetAttachmentData(new Attachment { FileName = "unreadable.pdf" }));
        }

        [Fact]
        public void FieldsWithoutValueOrValidDateAreLeftOut()
        {
            // An empty value gives an empty string, with no label and no line break.
            Assert.Equal("", OLStringFormatHelper.MakeBoldFieldString("Owner", ""));
            Assert.Equal("<b>From:</b> Ann &lt;ann@x.org&gt;<br>",
                         OLStringFormatHelper.MakeBoldFieldString("From", OLStringFormatHelper.FormatNameWithAdress("Ann", "ann@x.org")));

            // Outlook reports 4501-01-01 for an empty date. That date and DateTime.MinValue both
            // count as invalid and format to an empty string.
            Assert.False(new DateTime(4501, 1, 1).IsValidDate());
            Assert.False(DateTime.MinValue.IsValidDate());
            Assert.Equal("", new DateTime(4501, 1, 1).GetValidDateTime());
            Assert.Equal("", OLStringFormatHelper.GetValidDate(DateTime.MinValue));
            Assert.NotEqual("", new DateTime(2026, 3, 4, 10, 30, 0).GetValidDateTime());
        }

        [Fact]
        public void RecipientsEqualByAddressOrNameAreKeptOnceInAHashSet()
        {
            // The second recipient matches the first by address with case ignored, and the third
            // by name with case ignored, so the set keeps only one of the three.
            var participants = new HashSet<RecipientModel>
            {
                new RecipientModel("Ann", "ann@x.org"),
                new RecipientModel("Ann Lee", "ANN@x.org"),
                new RecipientModel("ann", "ann@y.org")
            };
            Assert.Single(participants);
            Assert.DoesNotContain(new RecipientModel("Bob", "bob@x.org"), participants);
        }

        [Fact]
        public void ImageSourcesAreRewrittenToAttachmentFileNames()
        {
            string html = "<p><img width=\"5\" src=\"cid:image001.png@01D\"><img src=\"cid:unknown\"><img src=\"http://x.org/a.png\"></p>";
            var cids = new Dictionary<string, string> { { "image001.png@01D", "image001.png" } };
            // Only a cid with a known mapping is replaced by its file name. The unknown cid, the
            // http source and the width attribute stay as they were.
            Assert.Equal("<p><img width=\"5\" src=\"image001.png\"><img src=\"cid:unknown\"><img src=\"http://x.org/a.png\"></p>",
                         Utils.RemoveImgSrcCiDs(html, cids));

            // A file URL is cut down to its last path segment, and an http source is left as it
            // is.
            Assert.Equal("<img src=\"image002.jpg\"><img src=\"http://x.org/b.png\">",
                         Utils.RemoveImgSrcFolderPaths("<img src=\"file:///C:/Temp/olrd.convert/1_files/image002.jpg\"><img src=\"http://x.org/b.png\">"));
            Assert.Equal("<img src=\"image003.gif\">", Utils.RemoveImgSrcAbouts("<img src=\"about:image003.gif\">"));
        }

        [Fact]
        public void HtmlCleanUpKeepsWellFormedBodyContent()
        {
            // The input mixes a field fragment before the html tag, a head with a title and a
            // style, a comment, a script, an Office o:p element, an &nbsp; entity and unclosed br
            // and img tags.
            string html = "<b>Owner:</b> Ann<br><html><head><title>t</title><style>p{}</style></head>" +
                          "<body><!-- c --><script>x()</script><p class=\"MsoNormal\">A&nbsp;B<o:p></o:p></p><br><img src=\"a.png\"></body></html>";

            string cleaned = HTMLSerializer.CleanUpHtmlCode(html);

            Assert.DoesNotContain("script", cleaned);
            Assert.DoesNotContain("style", cleaned);
            Assert.DoesNotContain("title", cleaned);
            Assert.DoesNotContain("<!--", cleaned);
            Assert.DoesNotContain("o:p", cleaned);
            Assert.Contains("Owner:", cleaned);
            // Parsing the output inside a root element proves that it is well-formed XML, with
            // void tags closed. The &nbsp; has to arrive as the U+00A0 character, since XML has no
            // nbsp entity.
            var root = XElement.Parse("<root>" + cleaned + "</root>");
            Assert.Contains("A\u00a0B", root.Value);
        }

        [Fact]
        public void MimeComesFromMagicBytesBeforeTheFileName()
        {
            // The content bytes decide the type even when the file name's extension says
            // otherwise.
            Assert.Equal("image/png", MimeSniffer.GetMime(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0 }, "a.txt"));
            Assert.Equal("image/jpeg", MimeSniffer.GetMime(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 }, "a.bin"));
            Assert.Equal("application/pdf", MimeSniffer.GetMime(new byte[] { 0x25, 0x50, 0x44, 0x46, 0x2D }, "a"));
            // Bytes with no known signature fall back to the file name's extension.
            Assert.Equal("text/plain", MimeSniffer.GetMime(new byte[] { 1, 2 }, "notes.txt"));
        }
    }
}
