/*
 * Turns date strings into local short date and time text for display, and turns free-typed
 * durations into whole minutes. The two format methods hand back the input unchanged when it does
 * not parse, so callers always have something to show. ValidateTime returns a whole-minute number
 * in invariant format, an empty string for rejected input, or the input itself when it is null or
 * empty.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Fenvirex.Office.Common.Helpers
{
    public static class DateHelper
    {
        public static string FormatDateTime(string date)
        {
            DateTime parsedDate;
            // TryParse uses the current culture. A string with no offset parses with an
            // unspecified kind, and ToLocalTime then treats it as UTC and shifts it.
            if (DateTime.TryParse(date, out parsedDate))
            {
                return parsedDate.ToLocalTime().ToShortDateString() + " " + parsedDate.ToLocalTime().ToShortTimeString();
            }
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

        public static string ValidateTime(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            string output = input.ToLower();
            // Only digits, 'h', '.' and ',' survive. For example, "1,5 H" lowercases and becomes
            // "1,5h".
            output = Regex.Replace(output, "[^0-9h.,]", "");
            // Every 'h' except a final one is dropped, so "h2h" becomes "2h".
            output = Regex.Replace(output, "[hh](?!$)", "");
            output = output.Replace(',', '.');

            // Input with two separators, such as "1.2.3", cannot be one number and is rejected.
            if (output.Count(c => c == '.') > 1)
            {
                return "";
            }

            bool hours = false;
            if (string.IsNullOrEmpty(output))
            {
                return output;
            }
            else if (output.Last() == 'h')
            {
                // A trailing 'h' marks hours. "1.5h" becomes 1.5, which the branch below turns
                // into 90 minutes.
                output = output.Substring(0, output.Length - 1);
                hours = true;
            }

            double minutes;
            // The invariant culture makes '.' the decimal point, which matches the comma
            // replacement above. A lone "h" reduces to "" and fails here.
            if (!double.TryParse(output, NumberStyles.Float, CultureInfo.InvariantCulture, out minutes))
            {
                return "";
            }
            if (hours)
            {
                minutes = minutes * 60;
            }

            // Math.Round defaults to banker's rounding, so 2.5 gives "2" and 3.5 gives "4".
            return Math.Round(minutes, 0).ToString(CultureInfo.InvariantCulture);
        }
    }
}
