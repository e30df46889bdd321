/*
 * Returns localized interface text for the selected language and keeps per-language text
 * overrides. UpdateTranslations merges incoming entries into EnUpdates or FrUpdates, records the
 * version and saves them through AccountInfo under indexed keys. LoadUpdates reads those saved
 * entries back only when the stored version is newer than TranslationData.UnixTimeVersion. GetText
 * itself passes each lookup to TranslationData.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using System.Collections;

namespace ZendeTo
{
    public static class Translation
	{
		/// <summary>
		/// GetText reads this on every call, so a change affects only text fetched after it.
		/// </summary>
		public static Language SelectedLanguage = Language.English;

        public static Dictionary<Trx, string> EnUpdates = new Dictionary<Trx, string>();
        public static Dictionary<Trx, string> FrUpdates = new Dictionary<Trx, string>();

        public static string GetText(Trx trx)
        {
            // Apology and Blank always give an empty string, whatever the language.
            if (trx == Trx.Apology || trx == Trx.Blank) return "";
            switch (SelectedLanguage)
            {
                case Language.English:
                    return TranslationData.GetEnglishText(trx);

                case Language.Francais:
                    return TranslationData.GetFrenchText(trx);

                // Any language other than English and Francais falls back to English.
                default:
                    return TranslationData.GetEnglishText(trx);
            }
        }

        /// <summary>
        /// Each element must be a JsonObj, or the cast throws. Missing fields default to 0 or
        /// empty, so an entry with no "il" goes into EnUpdates, and one with no "ik" is stored
        /// under Trx value 0.
        /// </summary>
        internal static void UpdateTranslations(int v, ArrayList txs)
        {
            Logger.Log(LogLevel.Info, "Updating Translation");
            foreach (var txObj in txs)
            {
                JsonObj obj = (JsonObj)txObj;
                Trx trx = (Trx)obj.getInt("ik", 0);
                int lang = obj.getInt("il", 0);
                Logger.Log(LogLevel.Info, "Tx Update " + (int)trx + "," + lang);
                Dictionary<Trx, string> list = EnUpdates;
                if (lang == (int)Language.Francais)
                {
                    list = FrUpdates;
                }
                // A later entry for the same key in the same batch replaces an earlier one.
                if (list.ContainsKey(trx))
                {
                    list[trx] = obj.getString("txt", "");
                }
                else
                {
                    list.Add(trx, obj.getString("txt", ""));
                }
            }
            // The version is set before saving so that the stored TranslationVersion matches the
            // entries that were just merged.
            TranslationData.UnixTimeVersion = v;
            SaveUpdates();
        }

        public static void SaveUpdates()
        {
            Logger.Log(LogLevel.Info, "Saving Translation Updates");

            // Entries are stored as TslEnK0/TslEnT0, TslEnK1/TslEnT1 and so on, with the count in
            // TslEnN. For example, two entries give TslEnN = 2. Leftover higher indexes from an
            // earlier, longer save stay stored but are never loaded, because the count limits the
            // read.
            long i = 0;
            foreach (KeyValuePair<Trx, string> item in EnUpdates)
            {
                AccountInfo.saveLong("TslEnK" + i, (int)item.Key);
                AccountInfo.saveString("TslEnT" + i, item.Value);
                i++;
            }
            AccountInfo.saveLong("TslEnN", i);

            i = 0;
            foreach (KeyValuePair<Trx, string> item in FrUpdates)
            {
                AccountInfo.saveLong("TslFrK" + i, (int)item.Key);
                AccountInfo.saveString("TslFrT" + i, item.Value);
                i++;
            }
            AccountInfo.saveLong("TslFrN", i);
            AccountInfo.saveLong("TranslationVersion", TranslationData.UnixTimeVersion);
        }

        public static void LoadUpdates()
        {
            Logger.Log(LogLevel.Info, "Loading Translation Updates");
            long iVersion = AccountInfo.getSavedLong("TranslationVersion", 0);
            // Saved data replaces memory only when it is strictly newer. If no version was saved,
            // it defaults to 0, and nothing loads unless the current version is below 0.
            if (iVersion > TranslationData.UnixTimeVersion)
            {
                EnUpdates.Clear();
                long count = AccountInfo.getSavedLong("TslEnN", 0);
                for (long i = 0; i < count; i++)
                {
                    long trx = AccountInfo.getSavedLong("TslEnK" + i, 0);
                    string txt = AccountInfo.getSavedString("TslEnT" + i, "");
                    // Add throws on a duplicate key. Data written by SaveUpdates holds distinct
                    // keys, because they came from a dictionary.
                    EnUpdates.Add((Trx)trx, txt);
                }

                FrUpdates.Clear();
                count = AccountInfo.getSavedLong("TslFrN", 0);
                Logger.Log(LogLevel.Info, "French Saved Updates Being Loaded = " + count);
                for (long i = 0; i < count; i++)
                {
                    long trx = AccountInfo.getSavedLong("TslFrK" + i, 0);
                    string txt = AccountInfo.getSavedString("TslFrT" + i, "");
                    Logger.Log(LogLevel.Info, i + ")" + trx + " = " + txt);
                    FrUpdates.Add((Trx)trx, txt);
                }

                // Taking on the saved version makes a second LoadUpdates call see the versions as
                // equal and skip reloading.
                TranslationData.UnixTimeVersion = iVersion;
            }
        }
    }
}
