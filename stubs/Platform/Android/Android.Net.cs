// Stands in for Android.Net (Uri) and Android.Net.Http (SslError).
namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);
        internal string LastPathSegment { get { var t = text.TrimEnd('/'); var i = t.LastIndexOf('/'); return i >= 0 ? t.Substring(i + 1) : t; } }

        public override string ToString() => text;
    }
}

namespace Android.Net.Http
{
    /// <summary>
    /// Empty here; Android's SslError carries the primary error, URL and certificate.
    /// </summary>
    public class SslError : Java.Lang.Object
    {

    }
}
