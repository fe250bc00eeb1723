/*
 * Orders non-business entries before business ones, then by Name when both share a non-empty
 * Header, otherwise by Key. Each instance picks its string comparer from the OS version, while
 * equality and hashing use only Key.
 */
using System;
using ObvoTor.Common;

namespace ObvoTor.BL.Models
{
    public class SortOrderEntity : IComparable
    {
        private delegate int CompareFunction(string str1, string str2);

        #region props

        public string Header { get; set; }
        public string Key { get; set; }
        public string Name { get; set; }
        public bool Business { get; set; }
        #endregion

        private readonly CompareFunction _compareFunction;
        public SortOrderEntity()
        {
            OperatingSystem osInfo = Environment.OSVersion;
            
            // Windows 6.1 and later use CompareStringW with digits read as numbers, so "item2"
            // sorts before "item10"; older versions use case-insensitive lstrcmpiW.
            _compareFunction = osInfo.Version.Major > 6 || (osInfo.Version.Major == 6 && osInfo.Version.Minor >= 1) ? Compare_CompareStringW : Compare_lstrcmpiW;
        }

        public int CompareTo(object obj)
        {
            var item = obj as SortOrderEntity;
            if (item != null)
            {
                if (Business != item.Business)
                {
                    // A business entry compared with a non-business one returns 1 and sorts after
                    // it.
                    return (Business ? 1 : -1);
                }

                // Headers are matched case-sensitively; differing or empty headers fall back to
                // Key.
                if (!string.IsNullOrEmpty(Header) && string.Equals(Header, item.Header)) 
                {
                    return _compareFunction(Name, item.Name);
                }
                return _compareFunction(Key, item.Key);
            }

            return -1;
        }

        #region Equals, GetHashCode, ToString

        public override bool Equals(object obj)
        {
            var item = obj as SortOrderEntity;
            return item != null && string.Equals(Key, item.Key);

        }

        public override int GetHashCode()
        {
            return Key == null? 0: Key.GetHashCode();
        }

        public override string ToString()
        {
            return Key;
        }
        #endregion Equals, GetHashCode, ToString

        private int Compare_lstrcmpiW(string str1, string str2)
        {
            return SafeNativeMethods.lstrcmpiW(str1, str2);
        }

        private int Compare_CompareStringW(string str1, string str2)
        {
            // Subtracting CSTR_EQUAL maps the less, equal or greater result to negative, zero or
            // positive.
            return SafeNativeMethods.CompareStringW(SafeNativeMethods.LOCALE_USER_DEFAULT, SafeNativeMethods.NORM_IGNORECASE | SafeNativeMethods.SORT_DIGITSASNUMBERS, str1, str1.Length, str2, str2.Length) - SafeNativeMethods.CSTR_EQUAL;
        }
    }
}
