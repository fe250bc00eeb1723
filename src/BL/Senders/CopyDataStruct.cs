/*
 * Sequential layout keeps the field order so a data word, byte count and data pointer marshal
 * natively.
 */
using System;
using System.Runtime.InteropServices;

namespace ObvoTor.BL.Senders
{
    [StructLayout(LayoutKind.Sequential)]
    public struct CopyDataStruct
    {
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    }
}
