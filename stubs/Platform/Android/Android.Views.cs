// Stands in for Android.Views, Android.Widget (views the app's renderers build; Toast prints), Android.Webkit
// (WebView, WebViewClient, SslErrorHandler), Android.Locations (Location, Availability), and the namespaces the app
// imports without using them (Android.Graphics, .Graphics.Drawables, Android.Util, Android.Telephony).
using System.Collections.Generic;
using Android.Content;
using Platform;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        public Context Context { get; }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public void AddView(View child) => children.Add(child);
    }
}

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum ToastLength { Short = 0, Long = 1 }

    public class LinearLayout : Android.Views.ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public Orientation Orientation { get; set; }
    }

    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; }
    }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        /// <summary>
        /// The context and duration are ignored here, and Show only prints the text, while Android
        /// puts the toast on the screen for a short or long time.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Phone.Print("toast: " + text);
    }
}

namespace Android.Webkit
{
    public class WebView : Android.Views.View
    {
        public WebView(Context context) : base(context) { }
        internal WebViewClient WebViewClient { get; private set; }
        internal string Url { get; private set; }
        public void SetWebViewClient(WebViewClient client) => WebViewClient = client;
        /// <summary>
        /// Only the address is kept: unlike Android's WebView, nothing is fetched or shown and no
        /// client callback runs.
        /// </summary>
        public void LoadUrl(string url) => Url = url;
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error) => handler.Cancel();
    }

    public class SslErrorHandler : Java.Lang.Object
    {
        internal bool Cancelled { get; private set; }
        public void Cancel() => Cancelled = true;
    }
}

namespace Android.Graphics
{
    internal static class GraphicsNamespace { }
}

namespace Android.Graphics.Drawables
{
    internal static class DrawablesNamespace { }
}

namespace Android.Locations
{
    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

    public class Location : Java.Lang.Object
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}

namespace Android.Util
{
    internal static class UtilNamespace { }
}

namespace Android.Telephony
{
    internal static class TelephonyNamespace { }
}
