/*
 * Holds a note's title, content, author and two resource sequences, all set only by the
 * constructor.
 */
using System.Collections.Generic;

namespace ObvoTor.BL.Models
{
    public class ENoteContainer
    {
        public string Title { get; private set; }

        public string Content { get; private set; }

        public IEnumerable<IResource> Resources { get; private set; }

        public IEnumerable<IResource> ImageResources { get; private set; }

        public string Author { get; private set; }

        /// <summary>
        /// Every null argument, including an explicitly passed null author, becomes an empty string
        /// or an empty list, so readers never need a null check.
        /// </summary>
        public ENoteContainer(string title, string content, IEnumerable<IResource> resources, IEnumerable<IResource> imageResources, string author = "")
        {
            Title = title ?? string.Empty;
            Content = content ?? string.Empty;
            Resources = resources ?? new List<IResource>();
            ImageResources = imageResources ?? new List<IResource>();
            Author = author ?? string.Empty;
        }
    }
}
