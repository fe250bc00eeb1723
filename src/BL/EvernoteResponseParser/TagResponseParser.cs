/*
 * Recognises and reads the clipper's XML reply that lists tags. CanParse accepts the reply by its
 * root's request attribute, and Parse collects every tag element, at any depth, into EvernoteTag
 * objects with a name, uid and notebook uid. Malformed XML is logged with the full reply. It then
 * yields false from CanParse, or the tags read before the error from Parse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ObvoTor.BL.Models;
using ObvoTor.Common;

namespace ObvoTor.BL.EvernoteResponseParser
{
    class TagResponseParser
    {
        /// <summary>
        /// Accepts the replies to both get_tags and get_linked_notebook_tags.
        /// </summary>
        public static bool CanParse(String xmlResponse)
        {
            try
            {
                using (XmlReader xmlReader = XmlReader.Create(new StringReader(xmlResponse)))
                {
                    // Only the first node is examined; a root with any other name falls through to
                    // the final return false.
                    xmlReader.Read();

                    if (xmlReader.Name == "enclipper_response")
                    {
                        string request = xmlReader["request"];
                        return request == "get_tags" || request == "get_linked_notebook_tags";
                    }
                }
            }
            catch (Exception exc)
            {
                LogWrapper.Error("TagResponseParser CanParse error, response was:" + Environment.NewLine + xmlResponse);
                LogWrapper.Error(exc);
            }

            return false;
        }

        public static List<EvernoteTag> Parse(String xmlResponse)
        {
            var tags = new List<EvernoteTag>();
            try
            {
                using (XmlReader xmlReader = XmlReader.Create(new StringReader(xmlResponse)))
                {
                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "tag")
                        {
                            // A missing attribute is passed as null, so a tag without notebook_uid
                            // gets a null notebook uid.
                            tags.Add(new EvernoteTag(xmlReader["name"], xmlReader["uid"], xmlReader["notebook_uid"]));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LogWrapper.Error("TagResponseParser Parse error, response was:" + Environment.NewLine + xmlResponse);
                LogWrapper.Error(exc);
            }

            return tags;
        }
    }
}
