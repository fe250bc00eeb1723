using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ObvoTor.UI;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ObvoTor.Common
{
    /// <summary>
    /// Small helpers shared by the models, converters and view models.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Win32 ERROR_DISK_FULL; callers compare it with the low 16 bits of an HRESULT.
        /// </summary>
        public const int HResultDiskFull = 0x70;

        /// <summary>
        /// Below this many free bytes a drive counts as full.
        /// </summary>
        private const long MinFreeSpace = 1024 * 1024;

        /// <summary>
        /// Prefix keeps everything up to src=, Link the double-quoted URL. Single-quoted or
        /// unquoted src values are not matched.
        /// </summary>
        public static readonly Regex ImgSrcRegex = new Regex("(?<Prefix><img.*?src=)\"(?<Link>[^\"]*)\"", RegexOptions.Singleline);

        /// <summary>
        /// Runs the action directly when the dispatcher is null or belongs to this thread, else
        /// through Invoke. Exceptions are logged with the operation name and swallowed.
        /// </summary>
        public static void SafeInvoke(Dispatcher dispatcher, Action action, string operationName)
        {
            try
            {
                if (dispatcher == null || dispatcher.CheckAccess())
                {
                    action();
                }
                else
                {
                    dispatcher.Invoke(action);
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Error("SafeInvoke error in " + operationName, ex);
            }
        }

        /// <summary>
        /// Signed and encrypted mails both have a message class starting with IPM.Note.SMIME.
        /// </summary>
        public static bool IsMailSigned(Outlook.MailItem mail)
        {
            return mail.MessageClass != null && mail.MessageClass.StartsWith("IPM.Note.SMIME", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Case-sensitive, so "PNG" is not accepted.
        /// </summary>
        public static bool IsCorrectImageFormat(string extension)
        {
            return extension == "png" ||
                   extension == "jpg" ||
                   extension == "jpeg" ||
                   extension == "gif" ||
                   extension == "bmp" ||
                   extension == "pbm" ||
                   extension == "pgm" ||
                   extension == "ppm" ||
                   extension == "pnm" ||
                   extension == "webp";
        }

        /// <summary>
        /// Reads the stream from its current position to the end; the stream is left open.
        /// </summary>
        public static byte[] ByteArrayFromStream(Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// MD5 of the data as lowercase hex.
        /// </summary>
        public static string ByteArrayToHashCode(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(data);
                var builder = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// True when the drive holding the path has less than 1 MB free.
        /// </summary>
        public static bool NoFreeSpaceOnPath(string path)
        {
            var drive = new DriveInfo(Path.GetPathRoot(path));
            return drive.AvailableFreeSpace < MinFreeSpace;
        }

        /// <summary>
        /// An InvalidCastException on Outlook objects usually means Outlook's COM registration is
        /// broken; the hint is followed by the exception text.
        /// </summary>
        public static string GenerateInvalidCastMessage(InvalidCastException ex)
        {
            return LocalizationManager.GetLocalisationString("Str_InvalidCastMessage") + Environment.NewLine + ex.Message;
        }

        /// <summary>
        /// Turns img src "file:///C:\dir\name.png" into "name.png"; other sources are kept.
        /// </summary>
        public static string RemoveImgSrcFolderPaths(string html)
        {
            return ImgSrcRegex.Replace(html, m =>
            {
                string link = m.Groups["Link"].Value;
                if (!link.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                {
                    return m.Value;
                }
                string fileName = link.Substring(link.LastIndexOfAny(new[] { '/', '\\' }) + 1);
                return m.Groups["Prefix"].Value + "\"" + fileName + "\"";
            });
        }

        /// <summary>
        /// Turns img src "cid:X" into the file name mapped to X; unmapped ids are kept.
        /// </summary>
        public static string RemoveImgSrcCiDs(string html, Dictionary<string, string> cidFileNames)
        {
            return ImgSrcRegex.Replace(html, m =>
            {
                string link = m.Groups["Link"].Value;
                string fileName;
                if (link.StartsWith("cid:", StringComparison.OrdinalIgnoreCase) && cidFileNames.TryGetValue(link.Substring(4), out fileName))
                {
                    return m.Groups["Prefix"].Value + "\"" + fileName + "\"";
                }
                return m.Value;
            });
        }

        /// <summary>
        /// Drops a leading "about:" from img src values, e.g. "about:image001.png" gives
        /// "image001.png".
        /// </summary>
        public static string RemoveImgSrcAbouts(string html)
        {
            return ImgSrcRegex.Replace(html, m =>
            {
                string link = m.Groups["Link"].Value;
                if (!link.StartsWith("about:", StringComparison.OrdinalIgnoreCase))
                {
                    return m.Value;
                }
                return m.Groups["Prefix"].Value + "\"" + link.Substring(6) + "\"";
            });
        }

        /// <summary>
        /// The bitmap is frozen so it can be shown from any thread.
        /// </summary>
        public static ImageSource IconToImageSource(System.Drawing.Icon icon)
        {
            BitmapSource source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            source.Freeze();
            return source;
        }
    }
}
