/*
 * Recognises the clipper's reply to get_version and reads the version string from it. Both methods
 * read only the reply's first node. When the XML cannot be read, they log the reply and return
 * false or null.
 */
using System;
using System.IO;
using System.Xml;
using ObvoTor.Common;

namespace ObvoTor.BL.EvernoteResponseParser
{
    class VersionResponseParser
    {
        public static bool CanParse(String xmlResponse)
        {
            try
            {
                using (XmlReader xmlReader = XmlReader.Create(new StringReader(xmlResponse)))
                {
                    xmlReader.Read();

                    return xmlReader.Name == "enclipper_response" && xmlReader["request"] == "get_version";
                }
            }
            catch (Exception exc)
            {
                LogWrapper.Error("VersionResponseParser CanParse error, response was:" + Environment.NewLine + xmlResponse);
                LogWrapper.Error(exc);
            }

            return false;
        }

        /// <summary>
        /// The version attribute of the reply, or null when it is missing or the XML is malformed.
        /// </summary>
        public static string Parse(String xmlResponse)
        {
            try
            {
                using (XmlReader xmlReader = XmlReader.Create(new StringReader(xmlResponse)))
                {
                    // Parse checks neither the root name nor the request, so it relies on CanParse
                    // having accepted the reply first; the version is taken only from the first
                    // node's attributes.
                    xmlReader.Read();
                    return xmlReader["version"];
                }
            }
            catch (Exception exc)
            {
                LogWrapper.Error("VersionResponseParser Parse error, response was:" + Environment.NewLine + xmlResponse);
                LogWrapper.Error(exc);
            }

            return null;
        }
    }
}
