/*
 * String and date helpers for display. Phone numbers are sanitized into digits-only international
 * form, formatted for display or for typing, and checked by length. Durations and history
 * timestamps are formatted, and %s%-delimited text is marked with strikethrough. Most phone rules
 * branch on PhoneNumber.DefaultCountryCode, treating code "1" with US-style grouping and other
 * codes with space-separated groups.
 */
using System;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using Plugin.Permissions.Abstractions;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Plugin.CurrentActivity;

namespace ZendeTo
{
    public static class StringExtensions
    {
        /// <summary>
        /// Takes a sanitized number with its country code. With default code 1, "15551234567" gives
        /// "(555) 123-4567". With a default code of 33, "33612345678" drops the code and groups as
        /// "61 234 56 78". With other codes, numbers longer than 9 characters only get a leading
        /// "+".
        /// </summary>
        public static string FormatPhone(this string phone, bool whileTyping = false)
        {
            if (phone == null) return "";

            if (PhoneNumber.DefaultCountryCode == "1" && phone.StartsWith("1", StringComparison.Ordinal))
            {
                if (phone.Length == 11 | whileTyping)
                {
                    // Padding with spaces lets the fixed Substring calls work on partial input
                    // while typing. For example, "1555" gives "(555)    -    ".
                    phone += "           ";
                    string Area = phone.Substring(1, 3);
                    string Exchange = phone.Substring(4, 3);
                    string Number = phone.Substring(7, 4);
                    return "(" + Area + ") " + Exchange + "-" + Number;
                }
                return phone;
            }
            if (phone.StartsWith(PhoneNumber.DefaultCountryCode, StringComparison.Ordinal))
            {
                if (phone.Length < PhoneNumber.DefaultCountryCode.Length) return "";
                string p = phone.Substring(PhoneNumber.DefaultCountryCode.Length);
                return addSpacesToPhoneNum(p, 2, 3, 2);
            }
            if (phone.Length > 9) return "+" + phone;
            return phone;
        }

        /// <summary>
        /// Splits s into a group of n1 characters, then one of n2, then groups of n3, joined by
        /// single spaces. The last group may be shorter. For example, "612345678" with 2,3,2 gives
        /// "61 234 56 78".
        /// </summary>
        public static string addSpacesToPhoneNum(string s, int n1, int n2, int n3)
        {
            if (s.Length <= n1) return s;
            
            string p = s.Substring(0, n1);
            s = s.Substring(n1);

            if (s.Length <= n2) return p + " " + s;

            p = p + " " + s.Substring(0, n2);
            s = s.Substring(n2);

            while (s.Length > 0)
            {
                if (s.Length <= n3) return p + " " + s;
                p = p + " " + s.Substring(0, n3);
                s = s.Substring(n3);
            }
            return p;
        }

        /// <summary>
        /// Formats seconds as minutes:seconds. Adding 100 to the seconds gives a two-digit pad: 125
        /// becomes min 2, sec 5, "105", and the result "2:05".
        /// </summary>
        public static string formatDuration(int duration)
        {
            int min = (int)Math.Floor(duration / 60.0);
            int sec = duration - (min * 60);
            string ss = "" + (100 + sec);
            return min + ":" + ss.Substring(1, 2);
        }

        /// <summary>
        /// Produces digits only, with the country code in front. With default code 1, "(555)
        /// 123-4567" becomes "15551234567". An input starting with "+" keeps its digits as they
        /// are, and leading "00" is dropped. The branch depends on DefaultCountryCode, not on the
        /// countryCode argument.
        /// </summary>
        public static string SanitizePhone(this string phone, string countryCode = "")
        {
            if (phone == null) return "";
            if (countryCode == "") countryCode = PhoneNumber.DefaultCountryCode;

            string p = Regex.Replace(phone, @"[^0123456789+]", "");
            // A leading "+" means the number already has its country code, so only the "+" and any
            // separators go.
            if (p.StartsWith("+", StringComparison.InvariantCulture))
            {
                return Regex.Replace(p, @"[^0-9]", "");
            }

            if (PhoneNumber.DefaultCountryCode == "1")
            {
                p = Regex.Replace(p, @"[^0123456789]", "");
                if (p.StartsWith(countryCode, StringComparison.InvariantCulture)) return p;
                if (p.StartsWith("00", StringComparison.InvariantCulture)) return p.Substring(2);
                if (countryCode == "1" && p.StartsWith("011", StringComparison.InvariantCulture)) return p.Substring(3);
                if (p.StartsWith("0", StringComparison.InvariantCulture)) return countryCode + p.Substring(1);

                return countryCode + p;
            }
            else
            {
                p = Regex.Replace(p, @"[^0123456789]", "");
                if (p.StartsWith("00", StringComparison.InvariantCulture)) return p.Substring(2);
                if (p.StartsWith("0", StringComparison.InvariantCulture)) return countryCode + p.Substring(1);

                return countryCode + p;
            }
        }

        /// <summary>
        /// Formats raw digits for display while typing. Substring lengths follow the input length,
        /// so partial numbers show only what has been typed. For example, "1555" gives "1 (555)"
        /// and "155512" gives "1 (555) 12".
        /// </summary>
        public static string FormatPhoneEntry(this string phone)
        {
            if (phone == null) return "";
            int l = phone.Length;
            if (l == 0) return "";

            if (PhoneNumber.DefaultCountryCode == "1")
            {
                if (phone.Substring(0, 1) == "1")
                {
                    if (l == 1) return "1";
                    if (l < 5) return "1 " + phone.Substring(1).FormatUSPhone().Substring(0, 5);
                    if (l < 8) return "1 " + phone.Substring(1).FormatUSPhone().Substring(0, l + 2);
                    return "1 " + phone.Substring(1).FormatUSPhone().Trim();
                }
                else if (phone.Substring(0, 1) == "0")
                {
                    if (l < 3) return phone;
                    if (phone.Substring(0, 2) == "00") return "00 " + phone.Substring(2);
                    if (l < 4) return phone;
                    if (phone.Substring(0, 3) == "011") return "011 " + phone.Substring(3);
                    return phone;
                }
                else if (phone.Substring(0, 1) == "+") return phone;
                else
                {
                    if (l < 4) return phone.FormatUSPhone().Substring(0, 5);
                    if (l < 7) return phone.FormatUSPhone().Substring(0, l + 3);
                    return phone.FormatUSPhone().Trim();
                }
            }
            else
            {
                if (phone.Substring(0, 1) == "0")
                {
                    if (l < 2) return phone;
                    if (phone.Substring(0, 2) == "00") return "00 " + phone.Substring(2);
                    return addSpacesToPhoneNum(phone.Substring(1), 2, 3, 2);
                }
                if (phone.Substring(0, 1) == "+") return phone;
                if (l == 1) return phone;
                // Any other leading digit is treated as a national number: a "0" is prefixed and
                // the call repeats, landing in the "0" branch. For example, "612" becomes "0612"
                // and then "61 2".
                return ("0" + phone).FormatPhoneEntry();
            }
        }

        /// <summary>
        /// Pads with ten spaces so any length up to ten fits the (xxx) xxx-xxxx pattern. Shorter
        /// input leaves trailing spaces for callers to trim or cut.
        /// </summary>
        public static string FormatUSPhone(this string phone)
        {
            if (phone == null) return "";

            phone += "          ";
            return "(" + phone.Substring(0, 3) + ") " + phone.Substring(3, 3) + "-" + phone.Substring(6, 4);
        }

        /// <summary>
        /// Length rules by prefix: exactly 11 characters after "1", exactly 12 after "221", and
        /// more than 8 otherwise.
        /// </summary>
        public static bool ValidPhoneNumber(this string phone)
        {
            if (phone == null) return false;
            if (phone.StartsWith("1")) return (phone.Length == 11);
            if (phone.StartsWith("221")) return (phone.Length == 12);
            return phone.Length > 8;
        }

        public static bool IsUSNumber(this string phone)
        {
            if (phone == null) return false;
            return phone.StartsWith("1");
        }

        /// <summary>
        /// Today shows only the time. Anything later than the start of yesterday shows "Yesterday",
        /// and older times show M/d/yyyy.
        /// </summary>
        public static string HistoryTime(this DateTime time)
        {
            if (time.Date == DateTime.Today) return time.ToShortTimeString();
            if (time > DateTime.Now.AddDays(-1).Date) return "Yesterday";
            return time.ToString("M/d/yyyy");
        }

        public static string HistoryTimeExpanded(this DateTime time)
        {
            if (time.Date == DateTime.Today) return time.ToShortTimeString();
            if (time > DateTime.Now.AddDays(-1).Date) return "Yesterday " + time.ToShortTimeString();
            return time.ToString("M/d/yyyy ") + time.ToShortTimeString();
        }

        /// <summary>
        /// Replaces each %s%…%s% span with struck-through text and keeps the text between spans.
        /// For example, "a%s%bc%s%d" gives "a", then struck "bc", then "d". A delimiter with no
        /// closing pair is left as literal text.
        /// </summary>
        public static string ParseStringFormatting(this string label)
        {
            string result = "";

            string delim = "%s%";
            int start;
            int end;
            string sMatch;

            while (GetStringDelimitedWith(label, delim, out start, out end, out sMatch))
            {
                if (start > 0)
                {
                    result += label.Substring(0, start);
                }

                result += ConvertToStrikethrough(sMatch);

                label = label.Substring(end + delim.Length);
            }

            result += label;

            return result;
        }

        /// <summary>
        /// On success, start is the index of the opening delimiter, end is the index of the closing
        /// one, and sMatch is the text between them. If either delimiter is missing, it returns
        /// false with start and end set to -1.
        /// </summary>
        public static bool GetStringDelimitedWith(string s, string delim, out int start, out int end, out string sMatch)
        {
            start = s.IndexOf(delim, StringComparison.Ordinal);
            if (start < 0)
            {
                end = -1;
                sMatch = "";
                return false;
            }
            end = s.IndexOf(delim, start + delim.Length, StringComparison.Ordinal);
            if (end < 0)
            {
                start = -1;
                end = -1;
                sMatch = "";
                return false;
            }

            sMatch = s.Substring(start + delim.Length, end - start - delim.Length);

            return true;
        }

        /// <summary>
        /// Adds the combining character U+0335 after every character, so each one shows an overlaid
        /// stroke. An empty string returns empty.
        /// </summary>
        public static string ConvertToStrikethrough(this string stringToChange)
        {
            string result = "";
            foreach (var c in stringToChange)
            {
                result += string.Format("{0}{1}", c, "\u0335");
            }
            return result;
        }
    }
}
