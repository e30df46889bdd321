using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.FormsBook.Platform;

namespace ZendeTo
{
    /// <summary>
    /// The device's position, from the platform's ILocationTracker: the last fix, the pages that follow it,
    /// and the posting of the position to the backend (PostLocation) while a driver is online or delivering.
    /// </summary>
    public class LocationTracking
    {
        public static LocationTracking LocationTracker;

        public static Position CurrentPosition = new Position(0, 0);
        public static bool ValidPosition = false;

        static event EventHandler<Position> PositionChanged;
        static readonly List<PostLocationEvent> PostingEvents = new List<PostLocationEvent>();
        static readonly TaskCompletionSource<Position> FirstFix = new TaskCompletionSource<Position>(TaskCreationOptions.RunContinuationsAsynchronously);

        readonly ILocationTracker tracker;

        public LocationTracking()
        {
            if (LocationTracker != null)
                LocationTracker.tracker.LocationChanged -= LocationTracker.OnLocationChanged;
            tracker = DependencyService.Get<ILocationTracker>();
            tracker.LocationChanged += OnLocationChanged;
            if (tracker.PermissionGranted())
                tracker.StartTracking();
        }

        static ILocationTracker Tracker
        {
            get
            {
                return LocationTracker.tracker;
            }
        }

        void OnLocationChanged(object sender, GeographicLocation location)
        {
            Position pos = new Position(location.Latitude, location.Longitude);
            CurrentPosition = pos;
            ValidPosition = true;
            FirstFix.TrySetResult(pos);
            Logger.Log(LogLevel.Debug, "LocationTracking: " + pos.Latitude + "," + pos.Longitude);

            if (PostingEvents.Count > 0)
                Post(pos);

            EventHandler<Position> handlers = PositionChanged;
            if (handlers != null)
                Device.BeginInvokeOnMainThread(() => { handlers(this, pos); });
        }

        /// <summary>Starts tracking, asking for the permission first when it is not granted yet; true once it is granted.</summary>
        static Task<bool> EnsureTracking()
        {
            TaskCompletionSource<bool> answered = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Tracker.PermissionGranted())
                {
                    Tracker.StartTracking();
                    answered.TrySetResult(true);
                }
                else
                {
                    bool asking = true;     // the tracker answers false at once, then the user's answer
                    Tracker.RequestPermission((granted) => { if (granted) Tracker.StartTracking(); if (granted || !asking) answered.TrySetResult(granted); });
                    asking = false;
                }
            });
            return answered.Task;
        }

        /// <summary>The current position; waits for the first fix (ten seconds at most) when there is none yet.</summary>
        public static async Task<Position> GetCurrentPosition()
        {
            if (ValidPosition)
                return CurrentPosition;
            if (await EnsureTracking())
                await Task.WhenAny(FirstFix.Task, Task.Delay(10000));
            return CurrentPosition;
        }

        public static async void GetCurrentPosition(Action<Position> callback)
        {
            callback(await GetCurrentPosition());
        }

        /// <summary>Calls the handler with every new position (and at once with the current one), on the main thread.</summary>
        public static void AddLocationMonitor(EventHandler<Position> handler)
        {
            PositionChanged += handler;
            EnsureTracking();
            if (ValidPosition)
            {
                Position pos = CurrentPosition;
                Device.BeginInvokeOnMainThread(() => { handler(LocationTracker, pos); });
            }
        }

        public static void RemoveLocationMonitor(EventHandler<Position> handler)
        {
            PositionChanged -= handler;
        }

        static void Post(Position pos)
        {
            APICall.CallAndWaitAsync("PostLocation", pos.GetUrlParams("")).DoNotAwait();
        }

        /// <summary>Posts the position to the backend for this reason until StopPostingPosition; in the background the platform's service posts it.</summary>
        public static void StartPostingPosition(PostLocationEvent reason)
        {
            Logger.Log(LogLevel.Info, "Start posting position: " + reason);
            if (!PostingEvents.Contains(reason))
                PostingEvents.Add(reason);
            Tracker.SetPostingUrl(APICall.RequestUrl("PostLocation"));
            Tracker.TrackLocationInBackground = true;
            EnsureTracking();
            if (ValidPosition)
                Post(CurrentPosition);
        }

        public static void StopPostingPosition(PostLocationEvent reason)
        {
            Logger.Log(LogLevel.Info, "Stop posting position: " + reason);
            PostingEvents.Remove(reason);
            if (PostingEvents.Count == 0)
            {
                Tracker.TrackLocationInBackground = false;
                Tracker.SetPostingUrl("");
            }
        }

        public static void OnForegrounding()
        {
            Tracker.AppWakingUp();
            if (Tracker.PermissionGranted())
                Tracker.StartTracking();
        }

        public static void OnBackgrounding()
        {
            Tracker.AppGoingToSleep();
            Tracker.PauseTracking();
        }
    }
}
