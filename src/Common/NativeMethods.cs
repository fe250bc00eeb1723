/*
 * Managed layouts for the Win32 token-user record. TOKEN_USER holds one SID-and-attributes pair,
 * whose Sid points to a SID in native memory and whose Attributes carries flag bits.
 */
using System;




namespace ObvoTor.Common
{
    //http://stackoverflow.com/questions/1644805/obtain-current-username-domain-in-c-sharp-console
    //http://stackoverflow.com/questions/8933476/windows-current-user-when-running-as-administrator
    //http://stackoverflow.com/questions/13553370/why-files-created-by-administrator-on-windows7-x64-can-not-be-edited-by-intendi
    internal struct TOKEN_USER
    {
        public _SID_AND_ATTRIBUTES User;
    }

    public struct _SID_AND_ATTRIBUTES
    {

        public IntPtr Sid;
        public int Attributes;

    }
}
