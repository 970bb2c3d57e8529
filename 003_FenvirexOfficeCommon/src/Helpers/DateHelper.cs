using System;

namespace Fenvirex.Office.Common.Helpers
{
    public static class DateHelper
    {
        public static string FormatDateTime(string date)
        {
            DateTime parsedDate;
            if (DateTime.TryParse(date, out parsedDate))
            {
                // Text that parses with no zone is treated as local time by ToLocalTime and stays
                // as it is.
                return parsedDate.ToLocalTime().ToShortDateString() + " " + parsedDate.ToLocalTime().ToShortTimeString();
            }
            // Text that cannot be parsed comes back unchanged, so null or bad input is still
            // shown.
            return date;
        }

        public static string FormatDate(string date)
        {
            DateTime parsedDate;
            if (DateTime.TryParse(date, out parsedDate))
            {
                return parsedDate.ToLocalTime().ToShortDateString();
            }
            return date;
        }
    }
}
