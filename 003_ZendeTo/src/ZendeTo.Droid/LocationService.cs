/*
 * An Android started service that runs in the foreground with an ongoing notification while it
 * posts positions. A start intent cancels any earlier posting loop and begins a new one with the
 * given url and interval. A stop intent cancels the loop, drops the foreground state and stops the
 * service. The loop reads the fused provider's last known location, sends it with a GET and then
 * waits the interval, ending when its token is cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Location;
using Android.OS;
using Android.Support.V4.App;
using System.Net.Http;
using Xamarin.Forms.Maps;

namespace ZendeTo.Droid
{
    /// <summary>
    /// Posts the device's position while the app is in the background: every Interval seconds it GETs the posting Url
    /// it was started with, followed by &Lat=..&Lng=.. of the fused location. Started and stopped by LocationTracker.
    /// </summary>
    [Service]
    public class LocationService : Service
    {
        public const string ActionStart = "zendeto.locationservice.start";
        public const string ActionStop = "zendeto.locationservice.stop";
        const int ServiceRunningNotificationId = 10000;

        static readonly HttpClient client = new HttpClient();
        CancellationTokenSource Posting;

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        /// <summary>
        /// Returning Sticky lets Android restart the service; a restart with a null intent matches
        /// neither action and changes nothing.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent?.Action == ActionStart)
            {
                string url = intent.GetStringExtra("Url");
                // A missing Interval extra gives 15 seconds, and Math.Max below turns 0 or a
                // negative value into 1 second.
                int interval = intent.GetIntExtra("Interval", 15);
                Logger.Log(LogLevel.Info, "LocationService: start posting every " + interval + "s");

                var notification = new NotificationCompat.Builder(this, Notifications.NotificationChannelId)
                    .SetSmallIcon(17301561)
                    .SetContentTitle(Translation.GetText(Trx.Location_CurrentLocation))
                    .SetContentText(Translation.GetText(Trx.General_Online))
                    .SetOngoing(true)
                    .Build();
                // The service enters the foreground before any posting, even when the url is empty
                // and no loop starts.
                StartForeground(ServiceRunningNotificationId, notification);

                // Cancelling the old token first keeps a repeated start from running two loops at
                // once.
                Posting?.Cancel();
                Posting = new CancellationTokenSource();
                if (!string.IsNullOrEmpty(url))
                {
                    PostPositionLoop(url, Math.Max(interval, 1), Posting.Token).DoNotAwait();
                }
            }
            else if (intent?.Action == ActionStop)
            {
                Logger.Log(LogLevel.Info, "LocationService: stop");
                Posting?.Cancel();
                Posting = null;
                StopForeground(true);
                StopSelf();
            }
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            Posting?.Cancel();
            base.OnDestroy();
        }

        async Task PostPositionLoop(string url, int interval, CancellationToken token)
        {
            FusedLocationProviderClient locationClient = LocationServices.GetFusedLocationProviderClient(this);
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // A null last location skips this round without posting.
                    var location = await locationClient.GetLastLocationAsync();
                    if (location != null)
                    {
                        var pos = new Position(location.Latitude, location.Longitude);
                        await client.GetStringAsync(APICall.BackendRequestUrl(url) + pos.GetUrlParams(""));
                        Logger.Log(LogLevel.Debug, "LocationService: posted " + pos.Latitude + "," + pos.Longitude);
                    }
                }
                catch (Exception e)
                {
                    // Any failure is logged, and the loop keeps going at the next interval.
                    Logger.Log(LogLevel.Warning, "LocationService: unable to post position, " + e.Message);
                }
                try
                {
                    // Cancellation during the wait ends the loop at once instead of after a full
                    // interval.
                    await Task.Delay(interval * 1000, token);
                }
                catch (TaskCanceledException)
                {
                    return;
                }
            }
        }
    }
}
