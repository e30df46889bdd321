/*
 * Keeps an app-wide registry of countries in the static All list, each with an id, name, dial code
 * and code2 value. UpdateCountries merges a list of JSON objects into that registry by id, adding
 * unknown countries and overwriting known ones in place. The lookup methods scan All in order and
 * return the first match, or null when none matches.
 */
using System.Collections.Generic;
using System.Linq;


namespace ZendeTo
{
    public class Country
    {
        public static Country DefaultCountry;
        public static List<Country> All = new List<Country>();
        public int Id;
        public string name;
        public string dialCode;
        public string code2;

        public Country(string n, string dial, int id, string c2)
        {
            Logger.Log(LogLevel.Info, "Creating Country " + n);
            name = n;
            dialCode = dial;
            Id = id;
            code2 = c2;
        }

        public override string ToString()
        {
             // Builds the label that GetCountryFromLabel matches against, e.g. name "France" with
             // dialCode "33" gives "France (+33)".
             return name + " (+" + dialCode + ")";
        }

        /// <summary>
        /// Does not check for an existing id, so adding the same id twice leaves two entries and
        /// GetCountry returns the earlier one.
        /// </summary>
        static public Country AddCountry(string name, string dialCode, int id, string c2)
        {
            Country ret = new Country(name, dialCode, id, c2);
            All.Add(ret);
            return ret;
        }

        static public Country GetCountryFromLabel(string label)
        {
            foreach (Country c in All)
            {
                // Compares whole labels, so both name and dial code must match exactly.
                if (c.ToString() == label)
                    return c;
            }
            return null;
        }

        static public Country GetCountryFromCode2(string c2)
        {
            foreach (Country c in All)
            {
                if (c.code2 == c2)
                    return c;
            }
            return null;
        }



        static public Country GetCountry(int id)
        {
            foreach (Country c in Country.All)
            {
                if (c.Id == id)
                    return c;
            }
            return null;
        }

        static public void UpdateCountries(System.Collections.ArrayList list)
        {
            foreach (JsonObj json in list)
            {
                string name = json.getString("name", "");
                // A missing id becomes 0, so every entry without one merges into the same country
                // with id 0.
                int id = json.getInt("id", 0);


                string dialCode = json.getString("prefix", "");
                string code2 = json.getString("code2", "");
                Country c = GetCountry(id);
                if (c == null)
                    Country.AddCountry(name, dialCode, id, code2);
                else
                {
                    // Updates the existing object in place, so references already held elsewhere
                    // see the new values.
                    c.name = name;
                    c.dialCode = dialCode;
                    c.code2 = code2;
                }

            }
        }


    }
}
