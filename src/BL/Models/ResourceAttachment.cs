/*
 * Holds one attachment's bytes together with its file name, hash, MIME type, optional content id
 * and small icon. Instances come only from the static factories: the Outlook attachment and file
 * path versions both load bytes and pass them to the byte-array version, which computes the hash,
 * MIME type and icon. Equality uses only the file name and hash.
 */
using System;
using System.IO;
using System.Windows.Media;
using Microsoft.Office.Interop.Outlook;
using ObvoTor.Common;

namespace ObvoTor.BL.Models
{
    public class ResourceAttachment : IResource, IEquatable<ResourceAttachment>
    {
        // Constructor
        protected ResourceAttachment()
        {
        }

        // Properties
        public byte[] Data { get; set; }
        public string FileName { get; set; }
        public string HashCode { get; set; }
        public string MimeType { get; set; }
        public string AttachmentCid { get; set; }
        public System.Windows.Media.ImageSource Icon { get; set; }

        // Methods
        public bool Equals(ResourceAttachment other)
        {
            // Two attachments with the same name and data hash are equal even if their MIME types
            // or content ids differ.
            return FileName == other.FileName && HashCode == other.HashCode;
        }

        public string GetDataType()
        {
            return MimeType;
        }

        public byte[] GetData()
        {
            return Data;
        }

        public string GetFileName()
        {
            return FileName;
        }

        // Static factory
        public static ResourceAttachment CreateResourceAttachment(Attachment attachment)
        {
            // OLE attachments and attachments whose data MAPIHelper cannot return give null, so
            // callers must check the result.
            if (attachment.Type == OlAttachmentType.olOLE)
                return null;

            // retrieve and check attachment data
            byte[] attachmentData = MAPIHelper.GetAttachmentData(attachment);
            if (attachmentData == null)
                return null;

            var res = CreateResourceAttachment(attachmentData, attachment.FileName);
            // Only this path sets a content id; the path and byte-array factories leave
            // AttachmentCid null.
            res.AttachmentCid = MAPIHelper.GetAttachmentCid(attachment);
            return res;
        }

        public static ResourceAttachment CreateResourceAttachment(string path)
        {
            // Errors from reading the file are not caught here and reach the caller.
            byte[] attachmentData = File.ReadAllBytes(path);
            return CreateResourceAttachment(attachmentData, Path.GetFileName(path));
        }

        public static ResourceAttachment CreateResourceAttachment(byte[] attachmentData, string fileName)
        {
            ResourceAttachment ra = new ResourceAttachment
            {
                Data = attachmentData,
                FileName = fileName,
                HashCode = Utils.ByteArrayToHashCode(attachmentData),
                MimeType = MimeSniffer.GetMime(attachmentData, fileName),
            };

            // A failed icon lookup is only logged; the attachment is still returned with a null
            // Icon.
            try
            {
                ra.Icon = Utils.IconToImageSource(IconReader.GetFileIcon(fileName, IconReader.IconSize.Small, false));
            }
            catch (System.Exception ex)
            {
                LogWrapper.Error("Unable to create icon for " + fileName, ex);
            }

            return ra;
        }
    }
}
