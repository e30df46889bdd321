/*
 * Replaces the default Android renderer for every Xamarin.Forms WebView so its web client cancels
 * any page load that hits an SSL certificate error.
 */
using Android.Graphics;
using Android.Webkit;
using Xamarin.Forms.Platform.Android;
using Android.Net.Http;


[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(ZendeTo.Droid.AWebViewRenderer))]

namespace ZendeTo.Droid
{
    public class AWebViewRenderer : WebViewRenderer
    {
        public AWebViewRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override FormsWebViewClient GetWebViewClient()
        {
            return new AWebViewClient(this);
        }
    }

    public class AWebViewClient : FormsWebViewClient
    {
        public AWebViewClient(WebViewRenderer renderer) : base(renderer)
		{
		}

		public override void OnReceivedSslError(Android.Webkit.WebView view, SslErrorHandler handler, SslError error)
        {
            // Cancelling here blocks the page load, and the error is not shown to the user.
            handler.Cancel();
        }
    }
}
