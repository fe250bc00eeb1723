/*
 * Represents one notebook entry: the constructor stores its linked, business, stack, owner and
 * tag-creation flags, and from them picks an icon resource path and fills a SortOrderEntity with a
 * key, header, name and business flag.
 */
using System.Collections.Generic;

namespace ObvoTor.BL.Models
{
    public class EvernoteNotebook : EvernoteEntry
    {
        public EvernoteNotebook(string name, string uid, bool linked, bool business, string stack, string owner, bool canCreateTags)
            : base(name, uid)
        {
            Linked = linked;
            IsBusiness = business;

            // Only linked notebooks choose between the business and linked icons; an unlinked
            // notebook gets the plain icon even when business is true.
            if (linked)
            {
                IconPath = business ? "/ObvoTor;component/Resources/business_dark_icon.png" : "/ObvoTor;component/Resources/linked_dark_icon.png";
            }
            else
            {
                IconPath = "/ObvoTor;component/Resources/notebook.png";
            }

            Stack = stack;
            Owner = owner;
            CanCreateTags = canCreateTags;

            string separator = " ";
            if (business)
                separator = "";

            // The parameter is replaced only after Stack was stored, so Stack and Header keep the
            // null or empty value while Key uses the name; for name Inbox, no stack and not
            // business, Key is "Inbox " with a trailing space.
            if (string.IsNullOrEmpty(stack))
                stack = name;

            SortOrder = new SortOrderEntity()
                            {
                                Key = stack + separator,
                                Header = Stack,
                                Name = name,
                                Business = business
                            };
        }

        public bool Linked { get; set; }

        public bool IsBusiness { get; set; }

        public string Stack { get; set; }

        public SortOrderEntity SortOrder { get; set; }

        public string Owner { get; set; }

        public bool CanCreateTags { get; set; }

        public string IconPath { get; set; }

        public override string ToString()
        {
            return Name;
        }

    }
}
