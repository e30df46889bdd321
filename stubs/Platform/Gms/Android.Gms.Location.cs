// Stands in for Android.Gms.Location (fused location): reports the device's GPS (Phone.Latitude/Longitude) to the last
// location request and to location callbacks, on every `gps` move and every interval.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Platform;

namespace Android.Gms.Location
{
    /// <summary>
    /// Reports the device's set position; the fastest interval and priority are stored but never
    /// read, and the looper is ignored, with callbacks posted to the main thread.
    /// </summary>
    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;
        internal long Interval { get; private set; } = 60000;
        internal long FastestInterval { get; private set; } = 10000;
        internal int Priority { get; private set; }
        public LocationRequest SetInterval(long millis) { Interval = millis; return this; }
        public LocationRequest SetFastestInterval(long millis) { FastestInterval = millis; return this; }
        public LocationRequest SetPriority(int priority) { Priority = priority; return this; }
    }

    public class LocationResult : Java.Lang.Object
    {
        public LocationResult(IList<Android.Locations.Location> locations) { Locations = locations; }
        public IList<Android.Locations.Location> Locations { get; }
        public Android.Locations.Location LastLocation => Locations.Count > 0 ? Locations[Locations.Count - 1] : null;
    }

    public class LocationCallback : Java.Lang.Object
    {
        public virtual void OnLocationResult(LocationResult result) { }
    }

    public static class LocationServices
    {
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Context context) => new FusedLocationProviderClient();
    }

    public class FusedLocationProviderClient : Java.Lang.Object
    {
        readonly Dictionary<LocationCallback, (Action<double, double> moved, Timer timer)> updates = new Dictionary<LocationCallback, (Action<double, double>, Timer)>();

        internal static Android.Locations.Location Current()
            => new Android.Locations.Location { Latitude = Phone.Latitude, Longitude = Phone.Longitude };

        static void Report(LocationCallback callback)
            => MainThread.Post(() => callback.OnLocationResult(new LocationResult(new List<Android.Locations.Location> { Current() })));

        /// <summary>
        /// Never null here, while the real client can give null when no location is known.
        /// </summary>
        public Task<Android.Locations.Location> GetLastLocationAsync() => Task.FromResult(Current());

        public Task RequestLocationUpdatesAsync(LocationRequest request, LocationCallback callback, Looper looper)
        {
            RemoveLocationUpdates(callback);
            Action<double, double> moved = (lat, lng) => Report(callback);
            var period = TimeSpan.FromMilliseconds(Math.Max(1000, request.Interval));
            var timer = new Timer(_ => Report(callback), null, period, period);
            lock (updates) updates[callback] = (moved, timer);
            Phone.PositionChanged += moved;
            return Task.CompletedTask;
        }

        public Task RemoveLocationUpdates(LocationCallback callback)
        {
            lock (updates)
            {
                if (updates.TryGetValue(callback, out var u))
                {
                    Phone.PositionChanged -= u.moved;
                    u.timer.Dispose();
                    updates.Remove(callback);
                }
            }
            return Task.CompletedTask;
        }
    }
}
