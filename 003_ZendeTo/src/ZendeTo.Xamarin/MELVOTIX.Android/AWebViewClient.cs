using Android.Graphics;
using Android.Webkit;
using Xamarin.Forms.Platform.Android;
using Android.Net.Http;


namespace ZendeTo.Droid
{
    public class AWebViewClient : FormsWebViewClient
    {
        public AWebViewClient(WebViewRenderer renderer) : base(renderer)
		{
		}

		public override void OnReceivedSslError(Android.Webkit.WebView view, SslErrorHandler handler, SslError error)
        {
            handler.Cancel();
        }
    }
}
