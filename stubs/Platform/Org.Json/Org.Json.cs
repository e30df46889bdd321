// Stands in for Org.Json (Android's JSONObject and JSONArray) over Newtonsoft's JSON tokens, with Android's opt* rules.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Org.Json
{
    public class JSONException : Java.Lang.Exception
    {
        public JSONException(string message) : base(message) { }
    }

    public class JSONObject : Java.Lang.Object
    {
        readonly JObject obj;

        public JSONObject() { obj = new JObject(); }
        public JSONObject(string json)
        {
            try { obj = JObject.Parse(json); }
            catch (Newtonsoft.Json.JsonException e) { throw new JSONException(e.Message); }
        }
        internal JSONObject(JObject obj) { this.obj = obj; }

        public Java.Util.IIterator Keys() => new Java.Util.StringIterator(obj.Properties().Select(p => p.Name).ToList());
        public bool Has(string name) => obj.ContainsKey(name);
        public int Length() => obj.Count;

        public JSONArray OptJSONArray(string name) => obj[name] is JArray a ? new JSONArray(a) : null;
        public JSONObject OptJSONObject(string name) => obj[name] is JObject o ? new JSONObject(o) : null;
        public double OptDouble(string name) => Json.ToDouble(obj[name]);
        /// <summary>
        /// Any value that is not a string gives a bare Java.Lang.Object here, unlike Android, which
        /// returns the value itself (an Integer, a JSONObject, JSONObject.NULL).
        /// </summary>
        public Java.Lang.Object Opt(string name) => obj[name] == null ? null : obj[name].Type == JTokenType.String ? new Java.Lang.String((string)obj[name]) : new Java.Lang.Object();
        public string OptString(string name) => OptString(name, "");
        /// <summary>
        /// A JSON null gives the fallback here, unlike Android, which returns the text "null".
        /// </summary>
        public string OptString(string name, string fallback) => obj[name] == null || obj[name].Type == JTokenType.Null ? fallback : Json.ToText(obj[name]);
        public string GetString(string name) => obj[name] == null ? throw new JSONException("No value for " + name) : Json.ToText(obj[name]);
        public JSONObject Put(string name, string value) { obj[name] = value; return this; }
        public override string ToString() => obj.ToString(Newtonsoft.Json.Formatting.None);
    }

    public class JSONArray : Java.Lang.Object
    {
        readonly JArray array;
        public JSONArray() { array = new JArray(); }
        /// <summary>
        /// Malformed JSON throws Newtonsoft's exception here, unlike Android, which throws
        /// JSONException.
        /// </summary>
        public JSONArray(string json) { array = JArray.Parse(json); }
        internal JSONArray(JArray array) { this.array = array; }

        public int Length() => array.Count;
        public double OptDouble(int index) => index < array.Count ? Json.ToDouble(array[index]) : double.NaN;
        public string OptString(int index) => index < array.Count && array[index].Type != JTokenType.Null ? Json.ToText(array[index]) : "";
        public JSONObject OptJSONObject(int index) => index < array.Count && array[index] is JObject o ? new JSONObject(o) : null;
        public override string ToString() => array.ToString(Newtonsoft.Json.Formatting.None);
    }

    static class Json
    {
        public static string ToText(JToken t) => t is JValue v && v.Type == JTokenType.String ? (string)v : t.ToString(Newtonsoft.Json.Formatting.None);

        public static double ToDouble(JToken t)
        {
            if (t == null) return double.NaN;
            if (t.Type == JTokenType.Integer || t.Type == JTokenType.Float) return (double)t;
            if (t.Type == JTokenType.String && double.TryParse((string)t, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d)) return d;
            return double.NaN;
        }
    }
}
