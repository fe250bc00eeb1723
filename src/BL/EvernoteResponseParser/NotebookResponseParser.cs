/*
 * Recognises and reads the clipper's XML reply that lists notebooks. CanParse checks the reply's
 * root for request get_notebooks so a caller can pick this parser, and Parse then turns every
 * notebook element into an EvernoteNotebook. Both methods read the reply string through a
 * forward-only XmlReader. On any parse failure they log the whole reply and do not throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ObvoTor.BL.Models;
using ObvoTor.Common;

namespace ObvoTor.BL.EvernoteResponseParser
{
    class NotebookResponseParser
    {
        public static bool CanParse(String xmlResponse)
        {
            try
            {
                using (XmlReader xmlReader = XmlReader.Create(new StringReader(xmlResponse)))
                {
                    // Only the first node is read, so the check holds only when the reply begins
                    // directly with its root element; the indexer returns null for a missing
                    // request attribute, and that fails the comparison.
                    xmlReader.Read();

                    return xmlReader.Name == "enclipper_response" && xmlReader["request"] == "get_notebooks";
                }
            }
            catch (Exception exc)
            {
                LogWrapper.Error("NotebookResponseParser CanParse error, response was:" + Environment.NewLine + xmlResponse);
                LogWrapper.Error(exc);
            }

            return false;
        }

        /// <summary>
        /// One notebook per notebook element, in document order. Boolean attributes count as true
        /// only when they are "true".
        /// </summary>
        public static List<EvernoteNotebook> Parse(String xmlResponse)
        {
            var notebooks = new List<EvernoteNotebook>();
            try
            {
                using (XmlReader xmlReader = XmlReader.Create(new StringReader(xmlResponse)))
                {
                    // Notebook elements are matched at any depth. If an exception is thrown
                    // partway through, the notebooks read so far stay in the list that is
                    // returned.
                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "notebook")
                        {
                            // Missing attributes come through as null, so name, uid, stack and
                            // owner may each be null.
                            notebooks.Add(new EvernoteNotebook(xmlReader["name"],
                                                               xmlReader["uid"],
                                                               xmlReader["linked"] == "true",
                                                               xmlReader["business"] == "true",
                                                               xmlReader["stack"],
                                                               xmlReader["owner"],
                                                               xmlReader["can_create_tags"] == "true"));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LogWrapper.Error("NotebookResponseParser Parse error, response was:" + Environment.NewLine + xmlResponse);
                LogWrapper.Error(exc);
            }

            return notebooks;
        }
    }
}
