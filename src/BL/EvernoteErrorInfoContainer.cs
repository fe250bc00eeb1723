/*
 * Holds an error, reported by the clipper or built locally, and turns it into a message for the
 * user. Known codes map to localized strings whose key is the code prefixed with Str_. Unknown
 * codes fall back to English text built from Code and Details.
 */
using ObvoTor.Common;
using ObvoTor.UI;
using System;
using System.Collections.Generic;

namespace ObvoTor.BL
{
    public class EvernoteErrorInfoContainer
    {
        /// <summary>
        /// Starts with empty strings and an empty list, so ToString works on a new instance without
        /// null checks.
        /// </summary>
        public EvernoteErrorInfoContainer()
        {
            Code = "";
            Details = "";
            Problems = new List<string>();
        }

        public string Code { get; set; }

        public string Details { get; set; }

        public List<string> Problems { get; set; }

        /// <summary>
        /// Only the first problem is shown, and only when it is not blank; it follows a space and a
        /// newline. For example, Code "LoginFailure" with Problems ["Bad token"] gives the
        /// Str_LoginFailure text, then " ", a newline and "Bad token".
        /// </summary>
        public override string ToString()
        {
            var problem = Problems.Count > 0 && !Problems[0].IsNullOrWhiteSpace() ? " " + Environment.NewLine + Problems[0] : string.Empty;
            switch (Code)
            {
                case "XMLLoadFailure":
                    return LocalizationManager.GetLocalisationString("Str_XMLLoadFailure") + problem;
                case "MissingTag":
                    return LocalizationManager.GetLocalisationString("Str_MissingTag") + problem;
                case "MissingAttribute":
                    return LocalizationManager.GetLocalisationString("Str_MissingAttribute") + problem;
                case "COMError":
                    return LocalizationManager.GetLocalisationString("Str_COMError") + problem;
                case "GetNotebooksFailure":
                    return LocalizationManager.GetLocalisationString("Str_GetNotebooksFailure") + problem;
                case "GetTagsFailure":
                    return LocalizationManager.GetLocalisationString("Str_GetTagsFailure") + problem;
                case "RequestProcessingTimeout":
                    return LocalizationManager.GetLocalisationString("Str_RequestProcessingTimeout") + problem;
                case "InternalError":
                    return LocalizationManager.GetLocalisationString("Str_InternalError") + problem;
                case "InvalidImportTarget":
                    return LocalizationManager.GetLocalisationString("Str_InvalidImportTarget") + problem;
                case "LoginFailure":
                    return LocalizationManager.GetLocalisationString("Str_LoginFailure") + problem;
                case "NoteImportFailure":
                    return LocalizationManager.GetLocalisationString("Str_NoteImportFailure") + problem;
                // Unknown codes, including an empty Code, skip localization and the problem
                // suffix; this is the only place Details appears.
                default:
                    return "Unknown error. Code: " + Code + "; Details: " + Details;
            }
        }
                
    }
}
