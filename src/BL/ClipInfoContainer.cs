/*
 * Holds the notebook, tags and comment chosen for a clip. Each value is stored by reference as
 * given, with no null checks, and cannot be changed after construction.
 */
using ObvoTor.BL.Models;
using System;
using System.Collections.Generic;

namespace ObvoTor.BL
{
    public class ClipInfoContainer
    {
        public ClipInfoContainer(EvernoteNotebook notebook, IEnumerable<string> tags, String comment)
        {
            Notebook = notebook;
            Tags = tags;
            Comment = comment;
        }

        public EvernoteNotebook Notebook { get; private set; }
        public IEnumerable<string> Tags { get; private set; }
        public String Comment { get; private set; }
    }
}
