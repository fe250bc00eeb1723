/*
 * Picks a MIME type for binary data by comparing its leading bytes with a few fixed signatures.
 * When none matches, it falls back to the framework's mapping of the file name's extension.
 */
using System.Web;

namespace ObvoTor.Common
{
    /// <summary>
    /// MIME type from the data's magic bytes, else from the file name's extension.
    /// </summary>
    public static class MimeSniffer
    {
        private static readonly byte[] PngMagic = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
        private static readonly byte[] JpegMagic = { 0xFF, 0xD8, 0xFF };
        private static readonly byte[] Gif87Magic = { 0x47, 0x49, 0x46, 0x38, 0x37, 0x61 };
        private static readonly byte[] Gif89Magic = { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61 };
        private static readonly byte[] BmpMagic = { 0x42, 0x4D };
        private static readonly byte[] PdfMagic = { 0x25, 0x50, 0x44, 0x46 };

        public static string GetMime(byte[] data, string fileName)
        {
            if (StartsWith(data, PngMagic))
                return "image/png";
            if (StartsWith(data, JpegMagic))
                return "image/jpeg";
            if (StartsWith(data, Gif87Magic) || StartsWith(data, Gif89Magic))
                return "image/gif";
            // The two-byte BMP signature is checked after the longer ones. Data that matches
            // nothing, including empty data, falls through to the extension lookup.
            if (StartsWith(data, BmpMagic))
                return "image/bmp";
            if (StartsWith(data, PdfMagic))
                return "application/pdf";
            return MimeMapping.GetMimeMapping(fileName);
        }

        private static bool StartsWith(byte[] data, byte[] magic)
        {
            // Data shorter than the signature cannot match, and this check also keeps the loop
            // inside the array.
            if (data.Length < magic.Length)
                return false;
            for (int i = 0; i < magic.Length; i++)
            {
                if (data[i] != magic[i])
                    return false;
            }
            return true;
        }
    }
}
