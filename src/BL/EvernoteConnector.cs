/*
 * Talks to a separate clipper process of the current user over a named pipe. It finds the
 * clipper's window with a registered ping message and, when no window answers, launches the
 * clipper from its App Paths registry entry. Public request methods build an XML request and pass
 * it to SafeSend, which revalidates the cached window handle, retries discovery or start-up, and
 * sends only when a handle was found. Replies come back through the pipe client's Response and
 * Error callbacks and are routed to one typed event, with anything unrecognised turned into an
 * error event. The window handle is static, so all instances share it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using ObvoTor.BL.EvernoteResponseParser;
using ObvoTor.Common;

namespace ObvoTor.BL
{
    /// <summary>
    /// Requests are fire-and-forget: results come back only through the events below, raised from
    /// the pipe client's callbacks rather than as return values.
    /// </summary>
    public class EvernoteConnector
    {
        public delegate void GetNotebooksHandle(List<Models.EvernoteNotebook> evernoteNotebooks);
        public delegate void GetTagsHandle(List<Models.EvernoteTag> evernoteTags);
        public delegate void GetVersionHandle(string version);
        public delegate void GetAddNoteResponseHandle();
        public delegate void GetErrorHandle(EvernoteErrorInfoContainer error);

        /// <summary>
        /// Each event is raised only if it has a subscriber when a reply arrives; a matching reply
        /// with no subscriber is dropped unparsed.
        /// </summary>
        public event GetNotebooksHandle EventGetNotebooks;
        public event GetTagsHandle EventGetTags;
        public event GetVersionHandle EventGetVersion;
        public event GetAddNoteResponseHandle GetAddNoteResponse;
        public event GetErrorHandle EventGetError;

        /// <summary>
        /// Shared by every instance. FindClipperHwnd resets it to zero and the enumeration callback
        /// stores the first window that passes CheckHwnd, so zero means no clipper window is known.
        /// </summary>
        static private IntPtr _evernoteHandle = IntPtr.Zero;
        /// <summary>
        /// Registered once when the type initialises; RegisterWindowMessage returns the same id to
        /// every process that registers the same string, which is how the clipper recognises the
        /// ping.
        /// </summary>
        static readonly uint WM_ENCLIPPER_PING = RegisterWindowMessage("YXCLIPPER_PING");

        public const int MaxTagCount = 100;

        protected delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        private const string PIPE_NAME = "yxclipper_pipe0";
        private readonly NamedPipeClient m_namedPipeClient;
        /// <summary>
        /// Used both as the ping wait in CheckHwnd and, cast to int, as the pipe client's timeout.
        /// </summary>
        private const uint SendWMessageTimeout = 3000;
        /// <summary>
        /// Poll interval while waiting for a launched clipper; ten polls give about five seconds.
        /// </summary>
        private const int RunProcessTimeout = 500; // ms
        /// <summary>
        /// The value a live clipper must return in the SendMessageTimeout result for CheckHwnd to
        /// accept its window.
        /// </summary>
        private const uint kR_ENCLIPPER_PONG = 0x0040;

        /// <returns>Gets the process-id for a creator-thread an window</returns>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int processId);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool AllowSetForegroundWindow(Int32 dwProcessId);

        [DllImport("user32.dll", SetLastError = true, CharSet=CharSet.Unicode)]
        public static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll")]
        protected static extern bool EnumWindows(EnumWindowsProc enumProc, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Returns nonzero when the message was handled within the timeout; the window's reply
        /// comes back in result.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int SendMessageTimeout(
            IntPtr windowHandle,
            uint msg,
            IntPtr wParam,
            IntPtr lParam,
            Senders.SendMessageTimeoutFlags flags,
            uint timeout,
            out IntPtr result);

        /// <summary>
        /// Builds a per-session, per-user pipe name: session 1 and user name "user" give
        /// "yxclipper_pipe0_1_user". It subscribes to replies and errors before any request can be
        /// sent.
        /// </summary>
        public EvernoteConnector()
        {
            String pipeName = String.Format("{0}_{1}_{2}",
                                  PIPE_NAME,
                                  Process.GetCurrentProcess().SessionId.ToString(CultureInfo.CurrentCulture),
                                  Environment.UserName);

            // Keeps only the first 255 characters, so a very long user name cannot push the name
            // past that length.
            String pipePath = (pipeName.Length > 255) ? pipeName.Substring(0, 255) : pipeName;

            m_namedPipeClient = new NamedPipeClient(pipePath, (int)SendWMessageTimeout);
            m_namedPipeClient.Response += new NamedPipeClient.ResponseHandle(EvernoteResponse);
            m_namedPipeClient.Error += new NamedPipeClient.ErrorHandle(EvernoteError);
        }

        public void GetVersion()
        {
            string requestStr = EvernoteRequest.GetVersion();

            LogWrapper.Debug("GetVersion request");

            SafeSend(requestStr);
        }

        public void GetNotebooks(EvernoteRequest.NotebookType type)
        {
            var requestStr = EvernoteRequest.GetNotebooksRequest(type);

            LogWrapper.Debug("GetNotebooks request");

            SafeSend(requestStr);
        }

        public void GeTags()
        {
            var requestStr = EvernoteRequest.GetTagsRequest();

            LogWrapper.Debug("GetTags request");

            SafeSend(requestStr);
        }

        /// <summary>
        /// Sends caller-built content unchanged, so its reply is routed by EvernoteResponse like
        /// any other.
        /// </summary>
        public void SendOverPipe(Stream stream)
        {
            LogWrapper.Debug("SendOverPipe request");
            SafeSend(stream);
        }

        public void SendOverPipe(String request)
        {
            LogWrapper.Debug("SendOverPipe request");
            SafeSend(request);
        }

        public void GetLinkedNotebookTags(string uid)
        {
            var requestStr = EvernoteRequest.GetLinkedNotebookTagsRequest(uid);
            LogWrapper.Debug("GetLinkedNotebookTags request");
            SafeSend(requestStr);
        }

        /// <summary>
        /// Tries the parsers in a fixed order and hands the reply to the first that accepts it, so
        /// a reply that two parsers could accept always goes to the earlier one.
        /// </summary>
        private void EvernoteResponse(string response)
        {
            if (NotebookResponseParser.CanParse(response))
            {
                if (EventGetNotebooks != null)
                {
                    var parsedResult = NotebookResponseParser.Parse(response);
                    EventGetNotebooks(parsedResult);
                }
            }
            else if (TagResponseParser.CanParse(response))
            {
                if (EventGetTags != null)
                {
                    var parsedResult = TagResponseParser.Parse(response);
                    EventGetTags(parsedResult);
                }
            }
            else if (VersionResponseParser.CanParse(response))
            {
                if (EventGetVersion != null)
                {
                    var parsedResult = VersionResponseParser.Parse(response);
                    EventGetVersion(parsedResult);
                }
            }
            else if (AddNoteResponseParser.CanParse(response))
            {
                if (GetAddNoteResponse != null)
                {
                    // The add-note result is parsed but discarded; subscribers only learn that the
                    // request completed.
                    AddNoteResponseParser.Parse(response);
                    GetAddNoteResponse();
                }
            }
            else
            {
                // Anything no success parser accepts is treated as error text, so the clipper's
                // error replies also arrive here.
                EvernoteError(response);
            }
        }

        /// <summary>
        /// Also the pipe client's Error callback. Text the error parser accepts becomes the parsed
        /// error; anything else is logged and replaced by a fixed InternalError container. Either
        /// way, subscribers always get a code that EvernoteErrorInfoContainer.ToString can map.
        /// </summary>
        private void EvernoteError(string error)
        {
            if (ErrorResponseParser.CanParse(error))
            {
                LogWrapper.Error("Got error: " + error);
                if (EventGetError != null)
                {
                    var parsedError = ErrorResponseParser.Parse(error);
                    EventGetError(parsedError);
                }
                return;
            }
            
            LogWrapper.Error("Bad evernote response: " + error);
            if (EventGetError != null)
            {
                EventGetError(new EvernoteErrorInfoContainer
                {
                    Code = "InternalError",
                    Details = "Can't parse evernote response."
                });
            }
        }

        /// <summary>
        /// Revalidates the cached handle before every send, because the clipper may have exited. If
        /// the handle is stale, TryStartClipper rediscovers or launches the clipper. When both
        /// fail, the handle stays zero and the request is dropped without raising any event.
        /// </summary>
        private void SafeSend(Stream stream)
        {
            if (!CheckHwnd(_evernoteHandle))
            {
                TryStartClipper();
            }
            if (_evernoteHandle != IntPtr.Zero)
            {
                m_namedPipeClient.Send(stream);
            }
        }

        /// <summary>
        /// Same checks as the stream overload, for a string request.
        /// </summary>
        private void SafeSend(String request)
        {
            if (!CheckHwnd(_evernoteHandle))
            {
                TryStartClipper();
            }
            if (_evernoteHandle != IntPtr.Zero)
            {
                m_namedPipeClient.Send(request);
            }
        }

        /// <summary>
        /// This method only tries to start Evernote; no hwnd invalidation and resending here.
        /// </summary>
        static public bool TryStartClipper()
        {
            LogWrapper.Debug("EvernoteConnector.TryStartClipper {");
            try
            {
                // A clipper that is already running is found and cached by FindClipperHwnd, so no
                // process is started.
                if (FindClipperHwnd() != IntPtr.Zero)
                {
                    LogWrapper.Debug("HWND=" + _evernoteHandle);
                    LogWrapper.Debug("} EvernoteConnector.TryStartClipper ");
                    return true;
                }

                LogWrapper.Info("Trying to start the evernote process.");
                string path = FindAppPath();

                if (String.IsNullOrEmpty(path))
                {
                    LogWrapper.Error("No path found in the registry.");
                    LogWrapper.Debug("} EvernoteConnector.TryStartClipper ");
                    return false;
                }

                // Process.Start returns before the window exists, so the loop below polls for the
                // window instead of waiting on the process, whose handle is released at once.
                using (Process.Start(path))
                {
                }

                // Up to ten polls spaced RunProcessTimeout apart, about five seconds in all,
                // before returning false.
                for (int i = 0; i < 10; i++)
                {
                    Thread.Sleep(RunProcessTimeout);

                    if (FindClipperHwnd() != IntPtr.Zero)
                    {
                        LogWrapper.Info("Evernote process successfully started.");
                        LogWrapper.Debug("} EvernoteConnector.TryStartClipper ");
                        return true;
                    }
                }

                LogWrapper.Debug("} EvernoteConnector.TryStartClipper ");
                LogWrapper.Error("Failed to start the clipper from " + path);
                return false;
            }
            catch (Exception ex)
            {
                // Any exception, for example from Process.Start on a path that cannot run, is
                // logged and reported as false instead of reaching the sender.
                LogWrapper.Error("EvernoteConnector.TryStartClipper error");
                LogWrapper.Error(ex);
            }
            LogWrapper.Debug("} EvernoteConnector.TryStartClipper ");
            return false;
        }

        /// <summary>
        /// Reads the App Paths default value, per-user first and machine-wide second. It returns
        /// the first value that names an existing file, or null when neither does.
        /// </summary>
        static public string FindAppPath()
        {
            LogWrapper.Debug("EvernoteConnector.FindAppPath {");
            const string AppPathKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\EvreTecClipper.exe";

            // for the current user
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(AppPathKey))
            {
                if (key != null)
                {
                    // A key without a default value gives null, which File.Exists rejects, so the
                    // machine-wide key is tried next.
                    var keyPath = key.GetValue(null) as string;
                    if (File.Exists(keyPath))
                        return keyPath;
                }
            }

            // for all users
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(AppPathKey))
            {
                if (key != null)
                {
                    var keyPath = key.GetValue(null) as string;
                    if (File.Exists(keyPath))
                        return keyPath;
                }
            }

            LogWrapper.Debug("} EvernoteConnector.FindAppPath");
            return null;
        }

        /// <summary>
        /// Clears the cached handle first, so a search that finds nothing leaves zero rather than a
        /// stale window. A found window's process is allowed to bring itself to the foreground; a
        /// refusal is only logged and does not change the result.
        /// </summary>
        static public IntPtr FindClipperHwnd()
        {
            LogWrapper.Debug("EvernoteConnector.FindClipperHwnd {");

            IntPtr initialHwnd = IntPtr.Zero;
            _evernoteHandle = IntPtr.Zero;

            EnumWindows(EnumWindowsCallBack, initialHwnd);

            if (_evernoteHandle != IntPtr.Zero)
            {
                int pid;
                GetWindowThreadProcessId(_evernoteHandle, out pid);
                if (!AllowSetForegroundWindow(pid))
                {
                    var code = Marshal.GetLastWin32Error();
                    LogWrapper.Error("EvernoteConnector.FindClipperHwnd AllowSetForegroundWindow error, code: " + code);
                }
            }

            LogWrapper.Debug("} EvernoteConnector.FindClipperHwnd");
            return _evernoteHandle;
        }

        /// <summary>
        /// Returning false stops EnumWindows, so the first top-level window that answers the ping
        /// wins and later windows are never checked.
        /// </summary>
        protected static bool EnumWindowsCallBack(IntPtr hWnd, IntPtr lParam)
        {
            if (CheckHwnd(hWnd))
            {
                _evernoteHandle = hWnd;
                return false;
            }
            return true;
        }

        /// <summary>
        /// A window passes only if it is non-zero, belongs to a process of the current user, and
        /// answers the ping with kR_ENCLIPPER_PONG within SendWMessageTimeout. SMTO_ABORTIFHUNG
        /// makes a hung window fail the check instead of being waited on.
        /// </summary>
        protected static bool CheckHwnd(IntPtr hWnd)
        {
            if (hWnd == IntPtr.Zero)
                return false;

            int targetPid;
            GetWindowThreadProcessId(hWnd, out targetPid);
            if (!ProcessUtils.IsCurrentUserProcess(targetPid))
                return false;

            IntPtr receive;
            var returnCode = SendMessageTimeout(hWnd, WM_ENCLIPPER_PING, IntPtr.Zero, IntPtr.Zero,
                                                Senders.SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, SendWMessageTimeout, out receive);

            // A zero return code means the send failed or timed out, so receive is not the
            // window's answer.
            if (returnCode != 0 && (int) receive == kR_ENCLIPPER_PONG)
            {
                // The path is only logged; a process of other bitness or rights can't be read, and
                // that must not fail the check.
                try
                {
                    using (var proc = Process.GetProcessById(targetPid))
                    {
                        LogWrapper.Debug("Using EnClipper " + targetPid + " path: " + proc.MainModule.FileName);
                    }
                }
                catch (Exception ex)
                {
                    LogWrapper.Debug("Using EnClipper " + targetPid + ", path not readable: " + ex.Message);
                }
                return true;
            }

            return false;
        }
    }
}
