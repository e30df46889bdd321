/*
 * Wraps a RemoteImage in a view that shows a running white activity indicator until the image
 * reports it has loaded, then swaps the image in as content. Callers start loading through
 * StartImageDownload.
 */
#region Using Directives

using System;

using Xamarin.Forms;

#endregion


namespace ZendeTo
{
    public class RemoteImageWithLoading : ContentView
    {
        private readonly RemoteImage RImage;


        public RemoteImageWithLoading(string url, bool delay, long id, string itm)
        {
            RImage = new RemoteImage(url, delay, id, itm);
            // Subscribing before the ImageLoaded check lets a load that finishes later still
            // replace the spinner.
            RImage.OnImageLoaded += ImageLoaded;
            if (RImage.ImageLoaded)
            {
                Content = RImage;
            }
            else
            {
                Content = new ActivityIndicator { IsRunning = true, Color = Color.White };
            }
        }


        private void ImageLoaded(object sender, EventArgs e)
        {
            Content = RImage;
        }


        public void StartImageDownload()
        {
            RImage.StartImageDownload();
        }
    }
}
