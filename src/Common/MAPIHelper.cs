using System;
using System.IO;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace ObvoTor.Common
{
    /// <summary>
    /// MAPI property reads on attachments and Exchange address conversion.
    /// </summary>
    public static class MAPIHelper
    {
        private const string PR_ATTACH_CONTENT_ID = "http://schemas.microsoft.com/mapi/proptag/0x3712001F";

        /// <summary>
        /// An attachment is inlined when it has a content id that the body refers to.
        /// </summary>
        public static bool IsInlinedAttachment(Attachment attachment, string body)
        {
            string cid = GetAttachmentCid(attachment);
            return !string.IsNullOrEmpty(cid) && body.Contains(cid);
        }

        /// <summary>
        /// Null when the data cannot be read. Saved through a temporary file, as MAPI hands large
        /// binary properties out only as a stream.
        /// </summary>
        public static byte[] GetAttachmentData(Attachment attachment)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                attachment.SaveAsFile(path);
                return File.ReadAllBytes(path);
            }
            catch (Exception ex)
            {
                LogWrapper.Error("Unable to read data of attachment " + attachment.FileName, ex);
                return null;
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Null when the attachment has no content id (Outlook throws for a missing property).
        /// </summary>
        public static string GetAttachmentCid(Attachment attachment)
        {
            try
            {
                return attachment.PropertyAccessor.GetProperty(PR_ATTACH_CONTENT_ID) as string;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Exchange (X.500) addresses start with "/O=".
        /// </summary>
        public static bool IsExchangeAddress(string address)
        {
            return address != null && address.StartsWith("/O=", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The primary SMTP address of the Exchange user, or the given address when it cannot be
        /// resolved.
        /// </summary>
        public static string ExchangeToSMTP(string address)
        {
            try
            {
                Recipient recipient = ClipperConnect.Application.Session.CreateRecipient(address);
                if (recipient.Resolve())
                {
                    ExchangeUser user = recipient.AddressEntry.GetExchangeUser();
                    if (user != null && !string.IsNullOrEmpty(user.PrimarySmtpAddress))
                    {
                        return user.PrimarySmtpAddress;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Error("Unable to convert Exchange address " + address, ex);
            }
            return address;
        }
    }
}
