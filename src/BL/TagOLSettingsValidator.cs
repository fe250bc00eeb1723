/*
 * Normalises the explicit tag list of clipper settings in place. It drops null, blank and
 * case-insensitive duplicate tags, keeps at most MaxTagCount of them and cuts each to 100
 * characters. A null list is left untouched.
 */
using ObvoTor.BL.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvoTor.BL
{
    public class TagOLSettingsValidator : IOlSettingsValidator
    {
        public TagOLSettingsValidator()
        {
            // Takes the connector's limit, so both sides use the same count; subclasses can change
            // it through the protected setter.
            MaxTagCount = EvernoteConnector.MaxTagCount;
        }

        public int MaxTagCount { get; protected set; }

        public void Fix(OLClipperSettings settings)
        {
            if (settings.ExplicitTags != null)
            {
                // Trimmed first, so whitespace-only tags are removed as empty and tags that differ
                // only by surrounding spaces count as duplicates before the count is capped.
                List<string> fixedTags = settings.ExplicitTags.Where(tag => tag != null).Select(tag => tag.Trim()).ToList();

                fixedTags.RemoveAll(String.IsNullOrEmpty);
                // Tags that differ only in case collapse to one; " Work", "work " and "WORK" leave
                // a single entry.
                fixedTags = fixedTags.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                
                if (fixedTags.Count > MaxTagCount)
                {
                    // Keeps the first MaxTagCount tags in list order and drops the rest, so 130
                    // tags leave 100.
                    fixedTags.RemoveRange(MaxTagCount, fixedTags.Count - MaxTagCount);
                }
                
                for (int i = 0; i < fixedTags.Count; i++)
                {
                    fixedTags[i] = fixedTags[i].Trim();
                    // Longer tags keep only their first 100 characters.
                    if (fixedTags[i].Length > 100)
                    {
                        fixedTags[i] = fixedTags[i].Substring(0, 100);
                    }
                }
                settings.ExplicitTags = fixedTags;
            }
        }
    }
}
