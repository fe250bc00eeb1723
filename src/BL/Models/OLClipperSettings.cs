/*
 * Holds the Outlook clipping settings: a notebook name or the choice to reuse the last notebook,
 * the user name, and optional explicit tags.
 */
using System.Collections.Generic;

namespace ObvoTor.BL.Models
{
    public class OLClipperSettings
    {
        /// <summary>
        /// The tags sequence is stored as given, not copied.
        /// </summary>
        public OLClipperSettings(string userName, string notebookName, bool useLast, bool addExplicitTags, IEnumerable<string> tags)
        {
            UseLastNotebook = useLast;
            UserName = userName;
            AddExplicitTags = addExplicitTags;
            NotebookName = notebookName;
            ExplicitTags = tags;
        }

        /// <summary>
        /// The defaults reuse the last notebook and add no tags; ExplicitTags is null here, not
        /// empty.
        /// </summary>
        public OLClipperSettings()
        {
            UseLastNotebook = true;
            UserName = "";
            NotebookName = "";
            AddExplicitTags = false;
            ExplicitTags = null;
        }

        public bool UseLastNotebook { get; set; }
        public string NotebookName { get; set; }
        public string UserName { get; set; }
        public bool AddExplicitTags { get; set; }
        public IEnumerable<string> ExplicitTags { get; set; }
    }
}
