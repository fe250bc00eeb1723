/*
 * Checks whether a process runs as the current Windows user. It opens the process with limited
 * query access, opens its token, reads the token's user SID and compares it with the current
 * identity's SID. Every handle and buffer acquired is released in the finally block, and any Win32
 * failure returns false.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace ObvoTor.Common
{
    public static class ProcessUtils
    {
        private const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;
        private const uint TOKEN_QUERY = 0x0008;
        /// <summary>
        /// Win32 TOKEN_INFORMATION_CLASS value that asks GetTokenInformation for the token's user
        /// SID.
        /// </summary>
        private const int TokenUser = 1;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint desiredAccess, bool inheritHandle, int processId);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr tokenHandle, int tokenInformationClass,
                                                       IntPtr tokenInformation, int tokenInformationLength, out int returnLength);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// True when the process token's user SID is the current user's. Any failure to open the
        /// process or read its token gives false.
        /// </summary>
        public static bool IsCurrentUserProcess(int pid)
        {
            IntPtr process = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, pid);
            if (process == IntPtr.Zero)
                return false;

            IntPtr token = IntPtr.Zero;
            IntPtr buffer = IntPtr.Zero;
            try
            {
                if (!OpenProcessToken(process, TOKEN_QUERY, out token))
                    return false;

                int length;
                // This first call passes no buffer; it only reports the needed size in length, so
                // its expected false result is ignored.
                GetTokenInformation(token, TokenUser, IntPtr.Zero, 0, out length);
                buffer = Marshal.AllocHGlobal(length);
                if (!GetTokenInformation(token, TokenUser, buffer, length, out length))
                    return false;

                var tokenUser = (TOKEN_USER)Marshal.PtrToStructure(buffer, typeof(TOKEN_USER));
                // TOKEN_USER's SID pointer points into buffer, so the SecurityIdentifier must be
                // built here, before finally frees the buffer.
                var processUser = new SecurityIdentifier(tokenUser.User.Sid);
                using (var current = WindowsIdentity.GetCurrent())
                {
                    return processUser.Equals(current.User);
                }
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(buffer);
                if (token != IntPtr.Zero)
                    CloseHandle(token);
                // process is never zero here, because the zero case returned before the try.
                CloseHandle(process);
            }
        }
    }
}
