/*
 * Provides a fixed static list of the twelve months, numbered 1 to 12, each with a translated long
 * and abbreviated name. It also formats a month number as two digits. The names are fetched
 * through Translation.GetText once, when the static Months field is initialized. They therefore
 * reflect the language active at that moment and are not refreshed afterwards.
 */
using System.Collections.Generic;

namespace ZendeTo
{
    public class Month
    {
        /// <summary>
        /// List position is iMonth minus one, e.g. Months[0] is month 1.
        /// </summary>
        static public List<Month> Months = new List<Month>(new Month[]{
            new Month(1, Translation.GetText(Trx.Month_January), Translation.GetText(Trx.MonthAbbr_Jan)),
            new Month(2, Translation.GetText(Trx.Month_February), Translation.GetText(Trx.MonthAbbr_Feb)),
            new Month(3, Translation.GetText(Trx.Month_March), Translation.GetText(Trx.MonthAbbr_Mar)),
            new Month(4, Translation.GetText(Trx.Month_April), Translation.GetText(Trx.MonthAbbr_Apr)),
            new Month(5, Translation.GetText(Trx.Month_May), Translation.GetText(Trx.MonthAbbr_May)),
            new Month(6, Translation.GetText(Trx.Month_June), Translation.GetText(Trx.MonthAbbr_Jun)),
            new Month(7, Translation.GetText(Trx.Month_July), Translation.GetText(Trx.MonthAbbr_Jul)),
            new Month(8, Translation.GetText(Trx.Month_August), Translation.GetText(Trx.MonthAbbr_Aug)),
            new Month(9, Translation.GetText(Trx.Month_September), Translation.GetText(Trx.MonthAbbr_Sep)),
            new Month(10, Translation.GetText(Trx.Month_October), Translation.GetText(Trx.MonthAbbr_Oct)),
            new Month(11, Translation.GetText(Trx.Month_November), Translation.GetText(Trx.MonthAbbr_Nov)),
            new Month(12, Translation.GetText(Trx.Month_December), Translation.GetText(Trx.MonthAbbr_Dec))});

        public int iMonth;
        public string LongName;
        public string ShortName;
        public Month(int n, string longn, string shortn)
        {
            iMonth = n;
            LongName = longn;
            ShortName = shortn;
        }

        public string getTwoDigitMonth()
        {
            // Adds 100 and drops the first character to zero-pad: 7 gives "107" and then "07",
            // while 12 gives "112" and then "12". This holds only for values 0 to 99.
            return (100 + iMonth + "").Substring(1);
        }


        public override string ToString()
        {
            // Any place that turns a Month into text shows its full translated name, not the
            // abbreviation.
            return LongName;
        }
    }
}
