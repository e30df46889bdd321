using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.Maps;

namespace ZendeTo
{
    /// <summary>
    /// A JSON object as the backend and the pushes deliver it, read leniently (numbers may come as strings).
    /// </summary>
    public class JsonObj
    {
        readonly JObject obj;

        public JsonObj(string json)
        {
            // Dates stay as strings so that GetDateTime can parse them itself. Empty input or the
            // JSON literal null deserializes to null, which is replaced by an empty object.
            obj = JsonConvert.DeserializeObject<JObject>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            if (obj == null)
                obj = new JObject();
        }

        public JsonObj(JObject json)
        {
            // The given object is wrapped without copying, so writes through either reference
            // change the same data, including a child reached through getJson.
            obj = json;
        }

        JToken Get(string name)
        {
            JToken t = obj[name];
            // A field set to JSON null reads as missing, so the getters return their default for
            // it.
            if (t == null || t.Type == JTokenType.Null || t.Type == JTokenType.Undefined)
                return null;
            return t;
        }

        static double ToDouble(JToken t, double def)
        {
            // Integer and float tokens convert directly, and true and false give 1 and 0.
            if (t.Type == JTokenType.Integer || t.Type == JTokenType.Float)
                return t.Value<double>();
            if (t.Type == JTokenType.Boolean)
                return t.Value<bool>() ? 1 : 0;
            double d;
            // Numeric strings are parsed with the invariant culture, so "2.5" reads as 2.5 on any
            // device, while other text returns def.
            if (t.Type == JTokenType.String && double.TryParse((string)t, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return d;
            return def;
        }

        static long ToLong(JToken t, long def)
        {
            if (t.Type == JTokenType.Integer)
                return t.Value<long>();
            long l;
            if (t.Type == JTokenType.String && long.TryParse((string)t, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
                return l;
            return (long)ToDouble(t, def);
        }

        public int getInt(string name, int def = 0)
        {
            JToken t = Get(name);
            return t == null ? def : (int)ToLong(t, def);
        }

        public long getLong(string name, long def = 0)
        {
            JToken t = Get(name);
            return t == null ? def : ToLong(t, def);
        }

        public double getDouble(string name, double def = 0)
        {
            JToken t = Get(name);
            return t == null ? def : ToDouble(t, def);
        }

        public string getString(string name, string def = "")
        {
            JToken t = Get(name);
            if (t == null)
                return def;
            if (t.Type == JTokenType.String)
                return (string)t;
            if (t.Type == JTokenType.Integer || t.Type == JTokenType.Float || t.Type == JTokenType.Boolean)
                return Convert.ToString(((JValue)t).Value, CultureInfo.InvariantCulture);
            return t.ToString(Formatting.None);
        }

        public bool getBoolean(string name, bool def = false)
        {
            JToken t = Get(name);
            if (t == null)
                return def;
            if (t.Type == JTokenType.Boolean)
                return (bool)t;
            if (t.Type == JTokenType.String)
            {
                // Only "true", "false" and blank strings are decided here, case-insensitively.
                // Other strings go on to numeric parsing, so "1" is true, "0" is false and "abc"
                // gives def.
                string s = ((string)t).Trim().ToLowerInvariant();
                if (s == "true")
                    return true;
                if (s == "false" || s == "")
                    return false;
            }
            return ToDouble(t, def ? 1 : 0) != 0;
        }

        public bool IsString(string name)
        {
            JToken t = Get(name);
            return t != null && t.Type == JTokenType.String;
        }

        /// <summary>The named object, or null when there is none.</summary>
        public JsonObj getJson(string name)
        {
            JToken t = Get(name);
            if (t is JObject)
                return new JsonObj((JObject)t);
            // An object sent as a JSON string whose text starts with { is also accepted, and it is
            // parsed into a new, separate object.
            if (t != null && t.Type == JTokenType.String && ((string)t).TrimStart().StartsWith("{"))
                return new JsonObj((string)t);
            return null;
        }

        JArray GetArrayToken(string name)
        {
            JToken t = Get(name);
            if (t is JArray)
                return (JArray)t;
            // A missing or non-array field gives a fresh empty array, so callers can loop without
            // null checks.
            return new JArray();
        }

        /// <summary>The named array: its objects as JsonObj, other values as they are; empty when there is none.</summary>
        public ArrayList getArray(string name)
        {
            ArrayList list = new ArrayList();
            foreach (JToken t in GetArrayToken(name))
            {
                // Objects are wrapped, while plain values are unwrapped to their .NET values, e.g.
                // 3 becomes a long and "x" a string.
                if (t is JObject)
                    list.Add(new JsonObj((JObject)t));
                else if (t is JValue)
                    list.Add(((JValue)t).Value);
                else
                    list.Add(t);
            }
            return list;
        }

        public List<long> getLongArray(string name)
        {
            List<long> list = new List<long>();
            foreach (JToken t in GetArrayToken(name))
                list.Add(ToLong(t, 0));
            return list;
        }

        public List<int> getIntArray(string name)
        {
            List<int> list = new List<int>();
            foreach (JToken t in GetArrayToken(name))
                list.Add((int)ToLong(t, 0));
            return list;
        }

        public List<string> getStringArray(string name)
        {
            List<string> list = new List<string>();
            foreach (JToken t in GetArrayToken(name))
                list.Add(t.Type == JTokenType.String ? (string)t : t.ToString(Formatting.None));
            return list;
        }

        /// <summary>The named array of points, each {"lat":..,"lng":..}.</summary>
        public List<Position> getArrayOfPositions(string name)
        {
            List<Position> list = new List<Position>();
            // Every element must be an object, and a missing lat or lng reads as 0.
            foreach (JsonObj p in getArray(name))
                list.Add(new Position(p.getDouble("lat", 0), p.getDouble("lng", 0)));
            return list;
        }

        /// <summary>The named backend time ("yyyy-MM-dd HH:mm:ss", UTC) as local time; DateTime.MinValue when there is none.</summary>
        public DateTime GetDateTime(string name)
        {
            string s = getString(name, "");
            DateTime time;
            // A time without a zone is taken as UTC and converted to the device's local time.
            // Missing or unparsable text gives DateTime.MinValue.
            if (s.Length > 0 && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time))
                return DateTime.SpecifyKind(time, DateTimeKind.Utc).ToLocalTime();
            return DateTime.MinValue;
        }

        public string GetJsonString()
        {
            return obj.ToString(Formatting.None);
        }

        public void AddBool(string name, bool value)
        {
            // This overwrites any existing field of the same name in the wrapped object.
            obj[name] = value;
        }

        public void AddLong(string name, long value)
        {
            obj[name] = value;
        }

        public void AddString(string name, string value)
        {
            obj[name] = value;
        }

        public override string ToString()
        {
            return GetJsonString();
        }
    }
}
