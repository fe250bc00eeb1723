/*
 * Tests SettingsHelper, which keeps per-user settings in the file at the path it is given. Each
 * test instance works in its own temporary folder, which Dispose removes. The first test checks
 * three things: saves survive into a fresh helper, a later save for the same user replaces the
 * earlier one, and unknown users get defaults. The second checks that saved tags are cleaned and
 * capped.
 */
using System;
using System.IO;
using System.Linq;
using ObvoTor.BL;
using ObvoTor.BL.Models;
using Xunit;

namespace ObvoTor.Tests
{
    public class SettingsTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "obvotor_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        [Fact]
        public void EachUserGetsBackWhatWasSavedAndOthersGetDefaults()
        {
            // The sub folder does not exist yet, so saving must create it.
            string path = Path.Combine(_folder, "sub", "OLClipper.xml");
            var helper = new SettingsHelper(path);
            helper.SaveSettingsItem(new OLClipperSettings("alice", "Work", false, true, new[] { "a", "b" }));
            helper.SaveSettingsItem(new OLClipperSettings("bob", "Home", true, false, new string[0]));
            helper.SaveSettingsItem(new OLClipperSettings("alice", "Travel", false, true, new[] { "c" }));

            // A second helper on the same path makes the reads come from the file, not from the
            // first helper's memory.
            var reread = new SettingsHelper(path);
            var alice = reread.GetSettingsItem("alice");
            Assert.Equal("Travel", alice.NotebookName);
            Assert.False(alice.UseLastNotebook);
            Assert.True(alice.AddExplicitTags);
            Assert.Equal(new[] { "c" }, alice.ExplicitTags);
            var bob = reread.GetSettingsItem("bob");
            Assert.Equal("Home", bob.NotebookName);
            Assert.True(bob.UseLastNotebook);
            Assert.Empty(bob.ExplicitTags);

            // Carol was never saved, so she must get defaults carrying her own name.
            var carol = reread.GetSettingsItem("carol");
            Assert.Equal("carol", carol.UserName);
            Assert.True(carol.UseLastNotebook);
            Assert.False(carol.AddExplicitTags);
            Assert.Equal("", carol.NotebookName);
        }

        [Fact]
        public void SavedTagsPassTheValidator()
        {
            string path = Path.Combine(_folder, "OLClipper.xml");
            // Adds an empty tag, a case-only duplicate of Work, surrounding spaces and a
            // 120-character tag, then 150 more.
            var tags = new[] { "", "Work", "work", " spaced ", new string('x', 120) }
                .Concat(Enumerable.Range(0, 150).Select(i => "t" + i));
            new SettingsHelper(path).SaveSettingsItem(new OLClipperSettings("alice", "", true, true, tags));

            var saved = new SettingsHelper(path).GetSettingsItem("alice").ExplicitTags.ToList();

            Assert.Equal(EvernoteConnector.MaxTagCount, saved.Count);
            Assert.Equal("Work", saved[0]);
            Assert.Equal("spaced", saved[1]);
            Assert.Equal(new string('x', 100), saved[2]);
            // The empty tag and the duplicate work are dropped, so three tags come first. Then t0
            // through t96 add 97 more, which reaches the cap of 100 that the count assert expects.
            Assert.Equal("t96", saved.Last());
        }
    }
}
