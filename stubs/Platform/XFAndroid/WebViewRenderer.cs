// Stands in for Xamarin.Forms.Platform.Android's WebViewRenderer and FormsWebViewClient: an Android WebView that loads
// the Forms WebView's URL through its web view client (the screen prints the URL from the Forms WebView itself).
using System.ComponentModel;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsWebViewClient : global::Android.Webkit.WebViewClient
    {
        public FormsWebViewClient(WebViewRenderer renderer) { }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(global::Android.Content.Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                var webView = new global::Android.Webkit.WebView(Context);
                webView.SetWebViewClient(GetWebViewClient());
                SetNativeControl(webView);
            }
            if (e.NewElement != null) Load();
        }

        protected virtual FormsWebViewClient GetWebViewClient() => new FormsWebViewClient(this);

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName) Load();
        }

        void Load()
        {
            var url = (Element?.Source as UrlWebViewSource)?.Url;
            if (string.IsNullOrEmpty(url) || Control == null) return;
            Control.LoadUrl(url);
        }
    }
}
