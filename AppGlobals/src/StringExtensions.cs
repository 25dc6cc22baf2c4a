/*
 * String helpers for ellipsis truncation and substring tests with a chosen comparison.
 */
namespace AppGlobals
{
    using System;

    public static class StringExtensions
    {
        private const char ellipsis = '…';

        public static string Truncate(this string value, int maxChars)
        {
            // Example: "abcdef" with maxChars 3 gives "abc…", four characters in all.
            if (value.Length > maxChars)
                return value.Substring(0, maxChars) + ellipsis;
            return value;
        }

        public static bool Contains(this string value, string parameter, StringComparison comparison)
        {
            // A null value yields false rather than throwing.
            return value?.IndexOf(parameter, comparison) >= 0;
        }
    }
}
