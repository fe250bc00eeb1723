/*
 * Feeds sample clipper replies to the response parsers and checks what they yield. Notebook
 * replies give an icon path, sort key and flags; tag replies give each tag's parent notebook;
 * version replies give the version text; error replies give an object whose text is localized.
 * Each parser's CanParse is also shown rejecting replies of other kinds and plain text.
 */
using System.Linq;
using ObvoTor.BL;
using ObvoTor.BL.EvernoteResponseParser;
using ObvoTor.UI;
using Xunit;

namespace ObvoTor.Tests
{
    public class ClipperReplyTests
    {
        [Fact]
        public void NotebookReplyGivesNotebooksWithIconAndSortKey()
        {
            // There are three notebooks: a personal one, a business one with a stack, and a linked
            // one with a stack. The expected Uid order p1, b1, l1 shows that the parser keeps the
            // order of the reply.
            const string reply = "<enclipper_response request=\"get_notebooks\">" +
                "<notebook name=\"Inbox\" uid=\"p1\" linked=\"false\" business=\"false\" stack=\"\" owner=\"\" can_create_tags=\"true\"/>" +
                "<notebook name=\"Team\" uid=\"b1\" linked=\"true\" business=\"true\" stack=\"Work\" owner=\"corp\" can_create_tags=\"false\"/>" +
                "<notebook name=\"Shared\" uid=\"l1\" linked=\"true\" business=\"false\" stack=\"Friends\" owner=\"bob\" can_create_tags=\"false\"/>" +
                "</enclipper_response>";

            Assert.True(NotebookResponseParser.CanParse(reply));
            var notebooks = NotebookResponseParser.Parse(reply);

            Assert.Equal(new[] { "p1", "b1", "l1" }, notebooks.Select(n => n.Uid));
            Assert.Equal("/ObvoTor;component/Resources/notebook.png", notebooks[0].IconPath);
            // The exact keys are fixed here: the name plus a trailing space for the personal
            // notebook, the stack alone for the business one (Work) and the stack plus a space for
            // the linked one (Friends ).
            Assert.Equal("Inbox ", notebooks[0].SortOrder.Key);
            Assert.True(notebooks[0].CanCreateTags);
            Assert.Equal("/ObvoTor;component/Resources/business_dark_icon.png", notebooks[1].IconPath);
            Assert.Equal("Work", notebooks[1].SortOrder.Key);
            Assert.True(notebooks[1].IsBusiness);
            Assert.Equal("/ObvoTor;component/Resources/linked_dark_icon.png", notebooks[2].IconPath);
            Assert.Equal("Friends ", notebooks[2].SortOrder.Key);
            Assert.Equal("bob", notebooks[2].Owner);
        }

        [Fact]
        public void TagVersionAndAddNoteRepliesAreToldApart()
        {
            const string tags = "<enclipper_response request=\"get_tags\"><tag name=\"work\" uid=\"t1\"/><tag name=\"x\" uid=\"t2\" notebook_uid=\"l1\"/></enclipper_response>";
            const string linkedTags = "<enclipper_response request=\"get_linked_notebook_tags\"><tag name=\"y\" uid=\"t3\" notebook_uid=\"l1\"/></enclipper_response>";
            const string version = "<enclipper_response request=\"get_version\" version=\"1.2.3\"/>";
            const string added = "<enclipper_response request=\"add_note\"/>";

            Assert.True(TagResponseParser.CanParse(tags));
            Assert.True(TagResponseParser.CanParse(linkedTags));
            var parsed = TagResponseParser.Parse(tags);
            Assert.Equal(new[] { "work", "x" }, parsed.Select(t => t.Name));
            // A tag without a notebook_uid attribute is expected to get an empty string, not null.
            Assert.Equal("", parsed[0].ParentNotebookUID);
            Assert.Equal("l1", parsed[1].ParentNotebookUID);

            Assert.True(VersionResponseParser.CanParse(version));
            Assert.Equal("1.2.3", VersionResponseParser.Parse(version));
            Assert.True(AddNoteResponseParser.CanParse(added));

            // Each reply is claimed only by its own kind of parser. Text that is not XML gives
            // false rather than an exception.
            Assert.False(NotebookResponseParser.CanParse(tags));
            Assert.False(TagResponseParser.CanParse(version));
            Assert.False(VersionResponseParser.CanParse(added));
            Assert.False(AddNoteResponseParser.CanParse(version));
            Assert.False(NotebookResponseParser.CanParse("not xml"));
        }

        [Fact]
        public void ErrorReplyGivesCodeDetailsProblemsAndLocalizedText()
        {
            // The three problem elements are one padded with spaces, one empty and one plain.
            const string reply = "<error code=\"LoginFailure\" details=\"token\"><problem> bad token </problem><problem/><problem>second</problem></error>";

            Assert.True(ErrorResponseParser.CanParse(reply));
            Assert.False(ErrorResponseParser.CanParse("<enclipper_response request=\"add_note\"/>"));
            var error = ErrorResponseParser.Parse(reply);

            Assert.Equal("LoginFailure", error.Code);
            Assert.Equal("token", error.Details);
            // Problems are trimmed and empty ones are dropped, so three elements become two.
            Assert.Equal(new[] { "bad token", "second" }, error.Problems);
            string localized = LocalizationManager.GetLocalisationString("Str_LoginFailure");
            Assert.NotEqual("Str_LoginFailure", localized);
            // ToString must start with the localized text for the code and end with the first
            // problem.
            Assert.StartsWith(localized, error.ToString());
            Assert.EndsWith("bad token", error.ToString());

            var unknown = ErrorResponseParser.Parse("<error code=\"Odd\" details=\"why\"/>");
            // A code without localized text falls back to this English format, which holds both
            // the code and the details.
            Assert.Equal("Unknown error. Code: Odd; Details: why", unknown.ToString());
        }
    }
}
