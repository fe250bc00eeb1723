/*
 * Detects and decodes an error reply whose root element is error. CanParse is a quick check on the
 * first node read. Parse copies the code and details attributes and the text of each problem
 * element into an EvernoteErrorInfoContainer. Both methods log the whole response with any
 * exception, and then CanParse falls back to false and Parse to null.
 */
using System;
using System.IO;
using System.Xml;
using ObvoTor.Common;

namespace ObvoTor.BL.EvernoteResponseParser
{
    class ErrorResponseParser
    {
        public static bool CanParse(String xmlResponse)
        {
            // Null or empty input returns false at once, without logging.
            if (!String.IsNullOrEmpty(xmlResponse))
            {
                try
                {
                    using (XmlReader xmlReader = XmlReader.Create(new StringReader(xmlResponse)))
                    {
                        if (xmlReader.Read())
                        {
                            return xmlReader.Name == "error";
                        }
                    }
                }
                catch (Exception exc)
                {
                    LogWrapper.Error("ErrorResponseParser CanParse error, response was:" + Environment.NewLine + xmlResponse);
                    LogWrapper.Error(exc);
                }
            }

            return false;
        }

        public static EvernoteErrorInfoContainer Parse(String xmlResponse)
        {
            try
            {
                using (XmlReader xmlReader = XmlReader.Create(new StringReader(xmlResponse)))
                {
                    EvernoteErrorInfoContainer evernoteErrorInfoContainer = new EvernoteErrorInfoContainer();
                    xmlReader.Read();

                    // IsStartElement first moves past a declaration or whitespace, so this check
                    // accepts more than CanParse does; any other root element returns null.
                    if (xmlReader.IsStartElement("error"))
                    {
                        // Missing attributes are stored as null. For <error code="5"
                        // details="d"><problem> Bad </problem><problem/></error> the result is
                        // Code 5, Details d and Problems holding just Bad.
                        evernoteErrorInfoContainer.Code = xmlReader["code"];
                        evernoteErrorInfoContainer.Details = xmlReader["details"];

                        while (xmlReader.Read())
                        {
                            // Each problem's text is taken from the node right after its start
                            // tag; an empty or whitespace-only problem is skipped, and a problem
                            // holding child markup is not read as text. End tags and empty
                            // elements are passed by, so the read does not swallow the next tag.
                            if (xmlReader.NodeType == XmlNodeType.Element && !xmlReader.IsEmptyElement && xmlReader.Name == "problem")
                            {
                                xmlReader.Read();

                                if (!xmlReader.Value.IsNullOrWhiteSpace())
                                {
                                    evernoteErrorInfoContainer.Problems.Add(xmlReader.Value.Trim());
                                }
                            }
                        }

                        // The loop reads to the end of the document, so problem elements nested at
                        // any depth below the root are collected too.
                        return evernoteErrorInfoContainer;
                    }
                }
            }
            catch (Exception exc)
            {
                LogWrapper.Error("ErrorResponseParser Parse error, response was:" + Environment.NewLine + xmlResponse);
                LogWrapper.Error(exc);
            }

            return null;
        }
    }
}
