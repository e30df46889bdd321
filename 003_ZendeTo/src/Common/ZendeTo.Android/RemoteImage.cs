/*
 * Downloads and shows an image from the backend, sharing one HttpClient and one static byte cache
 * across all instances. The id constructor builds the imageFromDB.php url and chains to the url
 * constructor. That constructor shows cached bytes at once or, unless delayed, starts the
 * download. StartImageDownload fetches on a worker task and stores the bytes under the url key,
 * then shows them and raises OnImageLoaded on the main thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZendeTo
{
    /// <summary>
    /// An image downloaded from the backend (imageFromDB.php), by image id or by url.
    /// Unless delayed, the download starts at once; OnImageLoaded is raised when the image is shown.
    /// </summary>
    public class RemoteImage : Image
    {
        private static readonly HttpClient client = new HttpClient();
        private static readonly Dictionary<string, byte[]> Cache = new Dictionary<string, byte[]>();

        public event EventHandler OnImageLoaded;
        public bool ImageLoaded = false;
        public long Id;
        public string Item = "";
        private string Url;
        private bool Downloading = false;

        /// <summary>
        /// Example: id 42, maxWidth 200, maxHeight 0 and an empty imageType give BackendUrl +
        /// "imageFromDB.php?id=42&amp;maxWidth=200"; a zero or negative size or an empty type adds
        /// no parameter.
        /// </summary>
        public RemoteImage(long id, int maxWidth, int maxHeight, bool delay = false, string imageType = "")
            : this(BaseApp.BackendUrl + "imageFromDB.php?id=" + id
                  + (maxWidth > 0 ? "&maxWidth=" + maxWidth : "")
                  + (maxHeight > 0 ? "&maxHeight=" + maxHeight : "")
                  + (imageType.Length > 0 ? "&item=" + imageType : ""), delay, id, imageType)
        {
        }

        public RemoteImage(string url, bool delay, long id, string itm)
        {
            Url = url;
            Id = id;
            Item = itm;

            byte[] data;
            lock (Cache)
            {
                Cache.TryGetValue(Url, out data);
            }
            // A cache hit shows the image but raises no OnImageLoaded; with delay true and no
            // cache hit nothing loads until StartImageDownload is called.
            if (data != null)
            {
                ShowImage(data);
            }
            else if (!delay)
            {
                StartImageDownload();
            }
        }

        public void StartImageDownload()
        {
            // Skips a second download while one is running or after the image is shown.
            if (ImageLoaded || Downloading)
                return;
            Downloading = true;

            Task.Run(async () =>
            {
                try
                {
                    byte[] data = await client.GetByteArrayAsync(APICall.BackendRequestUrl(Url));
                    lock (Cache)
                    {
                        Cache[Url] = data;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ShowImage(data);
                        OnImageLoaded?.Invoke(this, EventArgs.Empty);
                    });
                }
                catch (Exception e)
                {
                    Logger.Log(LogLevel.Error, "RemoteImage: unable to load " + Item + " image " + Id + ": " + e.Message);
                    // OnImageLoaded is raised on failure too, while ImageLoaded stays false, so a
                    // later StartImageDownload can try again.
                    Device.BeginInvokeOnMainThread(() => OnImageLoaded?.Invoke(this, EventArgs.Empty));
                }
                Downloading = false;
            });
        }

        void ShowImage(byte[] data)
        {
            Source = ImageSource.FromStream(() => new MemoryStream(data));
            ImageLoaded = true;
        }
    }
}
