using System.Globalization;
namespace AppGlobals
{
    using System;

    /// <summary>
    /// Formats use the current culture at call time, so results change if the thread culture
    /// changes.
    /// </summary>
    public static class CultureInfoHelper
    {
        /// <summary>Gets the culture name that corresponds to the file name of the local flag files.</summary>
        /// <returns>Culture name</returns>
        public static string GetCurrentCultureName()
        {
            // Lower-cased so it matches flag file names, e.g. "de-DE" becomes "de-de".
            return CultureInfo.CurrentCulture.Name.ToLower();
        }

        /// <summary>Returns a date time in the local cultures timestamp format.</summary>
        /// <param name="dateTime">The date time.</param>
        public static string GetCorrectCultureTime(DateTime dateTime)
        {
            // Short time pattern only, e.g. 14:05 in de-DE or 2:05 PM in en-US; the date part is
            // dropped.
            return dateTime.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern,
                CultureInfo.CurrentCulture);
        }

        /// <summary>Returns a date time in the local cultures date format.</summary>
        /// <param name="dateTime">The date time.</param>
        public static string GetCorrectCultureDate(DateTime dateTime)
        {
            // Short date pattern only; the time part is dropped.
            return dateTime.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern,
                CultureInfo.CurrentCulture);
        }
    }
}
