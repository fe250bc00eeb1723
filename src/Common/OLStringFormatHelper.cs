using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using ObvoTor.BL.Models;
using Microsoft.Office.Interop.Outlook;

namespace ObvoTor.Common
{
    /// <summary>
    /// Text and HTML formatting of item fields for the note header.
    /// </summary>
    public static class OLStringFormatHelper
    {
        /// <summary>
        /// Outlook's "none" date is 1/1/4501.
        /// </summary>
        private const int OutlookNoneDateYear = 4501;

        /// <summary>
        /// Gives "&lt;b&gt;label:&lt;/b&gt; value&lt;br&gt;" with the value HTML-encoded, or ""
        /// for an empty value so the field leaves no row.
        /// </summary>
        public static string MakeBoldFieldString(string label, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            return "<b>" + label + ":</b> " + HttpUtility.HtmlEncode(value) + "<br>";
        }

        public static string FormatRecipientsString(List<RecipientModel> recipients)
        {
            return string.Join("; ", recipients.Select(recipient => recipient.FormattedName));
        }

        /// <summary>
        /// Date and short time in the current culture, or "" for a date IsValidDate rejects.
        /// </summary>
        public static string GetValidDateTime(this DateTime date)
        {
            return IsValidDate(date) ? date.ToString("g") : "";
        }

        /// <summary>
        /// Short date in the current culture, or "" for a date IsValidDate rejects.
        /// </summary>
        public static string GetValidDate(DateTime date)
        {
            return IsValidDate(date) ? date.ToString("d") : "";
        }

        /// <summary>
        /// Rejects DateTime.MinValue and Outlook's "none" date (year 4501).
        /// </summary>
        public static bool IsValidDate(this DateTime date)
        {
            return date != DateTime.MinValue && date.Year != OutlookNoneDateYear;
        }

        public static string GetBusyStatus(this OlBusyStatus status)
        {
            switch (status)
            {
                case OlBusyStatus.olFree:
                    return "Free";
                case OlBusyStatus.olTentative:
                    return "Tentative";
                case OlBusyStatus.olBusy:
                    return "Busy";
                case OlBusyStatus.olOutOfOffice:
                    return "Out of Office";
                case OlBusyStatus.olWorkingElsewhere:
                    return "Working Elsewhere";
                default:
                    return status.ToString();
            }
        }

        public static string GetImportance(this OlImportance importance)
        {
            switch (importance)
            {
                case OlImportance.olImportanceLow:
                    return "Low";
                case OlImportance.olImportanceNormal:
                    return "Normal";
                case OlImportance.olImportanceHigh:
                    return "High";
                default:
                    return importance.ToString();
            }
        }

        /// <summary>
        /// Gives "name &lt;address&gt;", or just the one that is set; a name equal to the address is
        /// shown once.
        /// </summary>
        public static string FormatNameWithAdress(string name, string address)
        {
            if (string.IsNullOrEmpty(address) || string.Equals(name, address, StringComparison.OrdinalIgnoreCase))
            {
                return name ?? "";
            }
            if (string.IsNullOrEmpty(name))
            {
                return address;
            }
            return name + " <" + address + ">";
        }
    }
}
