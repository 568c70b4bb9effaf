/*
 * Formats dates for display in one fixed invariant-culture pattern, and shows "N/A" for missing
 * values.
 */
using System;
using System.Globalization;

namespace IxbeTia.Extensions
{
    public static class DateTimeExtensions
    {
        public static string ToUserFriendlyDate(this DateTime? date)
        {
            if (date == null)
                return "N/A";
                
            return date.Value.ToString("MMM. d yyyy", CultureInfo.InvariantCulture);
        }

        public static string ToUserFriendlyDate(this string dateString)
        {
            if (string.IsNullOrWhiteSpace(dateString))
                return "N/A";
                
            // The input is parsed with invariant-culture rules. In the output, a day of 5 prints
            // as 5, with no leading zero.
            if (DateTime.TryParse(dateString, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
            {
                return date.ToString("MMM. d yyyy", CultureInfo.InvariantCulture);
            }
            
            // Text that cannot be parsed is shown unchanged.
            return dateString;
        }
    }
}
