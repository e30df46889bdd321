/*
 * Turns single values into JSON member text (an escaped, quoted name, a colon, then the value),
 * and callers join these pieces by hand into objects. Names and strings go through Json.NET's
 * escaping. Numbers are written with the invariant culture, so a decimal comma never appears.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace ZendeTo
{
    /// <summary>
    /// Builds the "name":value pieces of the JSON the app writes by hand.
    /// </summary>
    public static class JsonUtil
    {
        public static string JsonStringField(string name, string value)
        {
            // A null value is written as the JSON literal null, so JsonStringField("city", null)
            // gives "city":null.
            return JsonConvert.ToString(name) + ":" + (value == null ? "null" : JsonConvert.ToString(value));
        }

        public static string JsonIntField(string name, int value)
        {
            return JsonConvert.ToString(name) + ":" + value.ToString(CultureInfo.InvariantCulture);
        }

        public static string JsonDoubleField(string name, double value)
        {
            return JsonConvert.ToString(name) + ":" + value.ToString("R", CultureInfo.InvariantCulture);
        }

        public static string JsonBoolField(string name, bool value)
        {
            return JsonConvert.ToString(name) + ":" + (value ? "true" : "false");
        }

        public static string DoubleListToJson(List<double> list, string name)
        {
            List<string> values = new List<string>();
            foreach (double d in list)
                values.Add(d.ToString("R", CultureInfo.InvariantCulture));
            return JsonConvert.ToString(name) + ":[" + string.Join(",", values) + "]";
        }
    }
}
