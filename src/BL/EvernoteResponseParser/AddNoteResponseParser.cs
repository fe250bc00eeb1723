/*
 * Recognises an add-note reply: CanParse is true only when the first node read is an
 * enclipper_response element whose request attribute is add_note. Parse accepts the same string
 * and returns nothing.
 */
using System;
using System.IO;
using System.Xml;
using ObvoTor.Common;

namespace ObvoTor.BL.EvernoteResponseParser
{
    class AddNoteResponseParser
    {
        public static bool CanParse(String xmlResponse)
        {
            try
            {
                // Only one node is read, so a declaration or whitespace before the root gives
                // false; malformed input is logged with the whole response and also gives false.
                using (XmlReader xmlReader = XmlReader.Create(new StringReader(xmlResponse)))
                {
                    xmlReader.Read();

                    if (xmlReader.Name == "enclipper_response")
                    {
                        string request = xmlReader["request"];

                        if (request != null && request == "add_note")
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LogWrapper.Error("AddNoteResponseParser CanParse error, response was:" + Environment.NewLine + xmlResponse);
                LogWrapper.Error(exc);
            }

            return false;
        }

        public static void Parse(String xmlResponse)
        {
        }
    }
}
