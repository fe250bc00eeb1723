using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;

namespace ObvoTor.Common
{
    /// <summary>
    /// Turns item HTML into a well-formed (XHTML) fragment for the note content.
    /// </summary>
    public static class HTMLSerializer
    {
        /// <summary>
        /// Elements dropped with everything inside them.
        /// </summary>
        private static readonly HashSet<string> DroppedTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "head", "script", "style", "meta", "link", "title"
        };

        /// <summary>
        /// Elements replaced by their content.
        /// </summary>
        private static readonly HashSet<string> UnwrappedTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "html", "body"
        };

        /// <summary>
        /// Drops comments, head, script, style, meta, link and title; prefixed tags such as o:p
        /// give way to their content. The body's content is returned together with whatever
        /// stands outside the html element, since the models put the fields table before it.
        /// </summary>
        public static string CleanUpHtmlCode(string html)
        {
            var document = new HtmlDocument
            {
                OptionOutputAsXml = true,
                OptionFixNestedTags = true
            };
            document.LoadHtml(html);

            List<HtmlNode> dropped = document.DocumentNode.Descendants()
                .Where(node => node.NodeType == HtmlNodeType.Comment || (node.NodeType == HtmlNodeType.Element && DroppedTags.Contains(node.Name)))
                .ToList();
            foreach (HtmlNode node in dropped)
            {
                node.Remove();
            }

            // Entities are decoded to characters, which the XML output encodes again where
            // needed; names like &nbsp; are not defined in XML.
            foreach (HtmlTextNode text in document.DocumentNode.Descendants().OfType<HtmlTextNode>())
            {
                text.Text = HtmlEntity.DeEntitize(text.Text);
            }
            foreach (HtmlNode element in document.DocumentNode.Descendants().Where(node => node.NodeType == HtmlNodeType.Element))
            {
                // Prefixed attributes such as v:shapes lose their namespace with the html element.
                foreach (HtmlAttribute attribute in element.Attributes.Where(attribute => attribute.Name.Contains(":")).ToList())
                {
                    attribute.Remove();
                }
                foreach (HtmlAttribute attribute in element.Attributes)
                {
                    attribute.Value = HtmlEntity.DeEntitize(attribute.Value);
                }
            }

            List<HtmlNode> unwrapped = document.DocumentNode.Descendants()
                .Where(node => node.NodeType == HtmlNodeType.Element && (node.Name.Contains(":") || UnwrappedTags.Contains(node.Name)))
                .ToList();
            foreach (HtmlNode node in unwrapped)
            {
                node.ParentNode.RemoveChild(node, true);
            }

            return document.DocumentNode.WriteContentTo();
        }
    }
}
