/*
 * Declares Unicode kernel32 string comparisons and the constants used with them. lstrcmpiW
 * compares two strings case-insensitively and returns negative, zero or positive. CompareStringW
 * takes a locale and flag bits, such as NORM_IGNORECASE and SORT_DIGITSASNUMBERS combined with OR,
 * and reports equal strings as CSTR_EQUAL. SetLastError lets callers read the Win32 error after a
 * failed call.
 */
using System.Security;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace ObvoTor.BL.Models
{
    /// <summary>
    /// SafeNativeMethods exposes p-invoke'd methods that are security safe.
    /// The methods here will be called without a full stack walk.
    /// </summary>
    [SuppressUnmanagedCodeSecurityAttribute()]
    internal static class SafeNativeMethods {

       public const int CSTR_EQUAL = ( 2 );

       public const uint LOCALE_USER_DEFAULT = 0x0400 ;

       public const uint NORM_IGNORECASE   = 0x00000001  ;
       public const uint SORT_DIGITSASNUMBERS = 0x00000008 ;


         [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError=true)]
        public static extern int lstrcmpiW(string lpString1, string lpString2 ); 

         [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling=true, SetLastError=true)]
        public static extern int CompareStringW(uint locale, uint dwCmpFlags, string lpString1, int cchCount1, string lpString2, int cchCount2 ); 
    }

}
