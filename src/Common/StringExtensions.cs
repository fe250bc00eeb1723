namespace ObvoTor.Common
{
    public static class StringExtensions
    {
        /// <summary>
        /// Extension form of String.IsNullOrWhiteSpace, so it can be called on a null string.
        /// </summary>
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
