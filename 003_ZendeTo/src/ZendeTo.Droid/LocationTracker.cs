/*
 * Tracks the device's location on Android for the shared Xamarin.Forms code, which resolves it
 * through the Dependency attribute below. It wraps a fused location provider client and asks for
 * periodic high-accuracy updates. Each update is raised through LocationChanged as a
 * GeographicLocation. On API 23 and later, location permission is checked or requested before
 * updates start, and the request outcome comes back through OnRequestPermissionsResult. A flag
 * guards starting and pausing, so changing the interval while tracking restarts the update stream.
 * When the app sleeps with background tracking on, the posting URL and interval are handed to a
 * foreground LocationService, and waking sends that service a stop action.
 */
#region Using Directives

using System;
using System.Threading.Tasks;
using Xamarin.FormsBook.Platform;
using Xamarin.FormsBook.Platform.Android;
using Android.Gms.Location;
using Android.Locations;
using Android.Content.PM;
using Android.Runtime;
using Xamarin.Forms;
using Android;
using Android.Support.V4.Content;
using Android.OS;

#endregion


[assembly: Xamarin.Forms.Dependency(typeof(ZendeTo.Droid.LocationTracker))]

namespace ZendeTo.Droid
{
    /// <summary>
    /// Deriving from LocationCallback lets this same instance be passed to both
    /// RequestLocationUpdatesAsync and RemoveLocationUpdates, so removal matches the registration.
    /// </summary>
    public class LocationTracker : LocationCallback, ILocationTracker {

        /// <summary>
        /// Set true only after RequestLocationUpdatesAsync completes in GetLocationAsync, and
        /// cleared in PauseTracking.
        /// </summary>
        private bool IsTracking;
        private FusedLocationProviderClient fusedLocationProviderClient;

        /// <summary>
        /// Each construction overwrites this, so it refers to the most recently created tracker.
        /// </summary>
        public static LocationTracker SharedInstance;

        /// <summary>
        /// Holds the callback from RequestPermission until OnRequestPermissionsResult invokes it
        /// and clears it; only one callback can be pending at a time.
        /// </summary>
        private Action<bool> PermissionGrantAction;
        public event EventHandler<GeographicLocation> LocationChanged;
        /// <summary>
        /// Set only by SetPostingUrl and read only when the background service is started in
        /// AppGoingToSleep.
        /// </summary>
        private string PostingUrl = "";

        private bool _TrackLocationInBackground;
        /// <summary>
        /// Read only by AppGoingToSleep; changing it has no effect on foreground tracking.
        /// </summary>
        public bool TrackLocationInBackground {
            get
            {
                return _TrackLocationInBackground;
            }
            set
            {
                _TrackLocationInBackground = value;
            }
        }


        /// <summary>
        /// Interval in seconds; GetLocationAsync multiplies it by 1000, so the default 15 becomes
        /// 15000 ms for both the normal and fastest interval.
        /// </summary>
        private int _GetInterval = 15;
        public int GetInterval
        {
            get
            {
                return _GetInterval;
            }
            set
            {
                // Assigning the current value does nothing, which avoids a needless restart of the
                // update stream.
                if (value != _GetInterval)
                {
                    _GetInterval = value;
                    
                    // If currently tracking, restart to set new value
                    if (IsTracking)
                    {
                        RestartTracking();
                    }
                }
            }
        }


        #region Constructor
        public LocationTracker()
        {
            // The constructor needs Toolkit.Init to have run first; the client is bound to that
            // activity.
            var activity = Toolkit.Activity;
            if (activity == null)
            {
                throw new InvalidOperationException("Must call Toolkit.Init before using LocationProvider");
            }

            this.fusedLocationProviderClient = LocationServices.GetFusedLocationProviderClient(activity);
            SharedInstance = this;
        }
        #endregion




        #region ILocationTracker Interface

        /// <summary>
        /// Instantiates the location request with the configuration needed, then calls the routine to start requesting update using that locatoin request
        /// configuration.
        /// </summary>
        public void StartTracking()
        {
            if (!IsTracking)
            {
                // The task is not awaited, so StartTracking returns before updates are requested;
                // failures in the request are only logged inside GetLocationAsync.
                this.TryGetLocationAsync();
            }
        }


        /// <summary>
        /// Restarts GPS stream using routine that creates a new location request, where the inteveral value may have changed.
        /// This allows changing the interval at run time.
        /// </summary>
        public void RestartTracking()
        {
            // Pausing first clears IsTracking, otherwise the guard in StartTracking would skip the
            // new request built with the changed interval.
            PauseTracking();
            StartTracking();
        }


        /// <summary>
        /// Shut down the Android location system
        /// </summary>
        public void PauseTracking()
        {
            if (IsTracking)
            {
                fusedLocationProviderClient.RemoveLocationUpdates(this);
                IsTracking = false;
            }
        }


        public void OnProviderDisabled(string provider)
        {
        }


        public void OnProviderEnabled(string provider)
        {
        }


        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
        }
        #endregion



        #region Helper Methods

        private static readonly string[] PermissionsLocation =
        {
            Manifest.Permission.AccessCoarseLocation,
            Manifest.Permission.AccessFineLocation
        };

        private async Task GetLocationPermissionAsync()
        {
            var activity = Toolkit.Activity;
            // Only fine location is checked, although both coarse and fine are requested.
            if (activity.CheckSelfPermission(Manifest.Permission.AccessFineLocation) == Permission.Granted)
        {
                Logger.Log(LogLevel.Info, "LocationTracker(GetLocationPermissionAsync): Permission is already granted, requesting location.");
            await GetLocationAsync();
                return;
            }

            // If the user taps Cancel on the rationale alert, no request is made. On this path and
            // the one below, tracking is not started here; OnRequestPermissionsResult only reports
            // the outcome to PermissionGrantAction.
            if (activity.ShouldShowRequestPermissionRationale(Manifest.Permission.AccessFineLocation))
            {
                Logger.Log(LogLevel.Info, "LocationTracker(GetLocationPermissionAsync): Need to show permission request rationale.");
                if (await BaseApp.MasterDetailPage.DisplayAlert("Permission", "Location access is required for deliveries.", "OK", "Cancel"))
                {
                    activity.RequestPermissions(PermissionsLocation, (int)RequestIDs.RequestLocationPermission);
                }
                return;
            }

            Logger.Log(LogLevel.Info, "LocationTracker(GetLocationPermissionAsync): Requesting permissions.");
            activity.RequestPermissions(PermissionsLocation, (int)RequestIDs.RequestLocationPermission);
        }


        private async Task TryGetLocationAsync()
        {
            // Below API 23 (M), permissions are granted at install time, so no runtime check is
            // needed.
            if (global::Android.OS.Build.VERSION.SdkInt < global::Android.OS.BuildVersionCodes.M)
            {
                Logger.Log(LogLevel.Info, "LocationTracker(TryGetLocationAsync): Android API < 23, so directly requesting location.");
                await GetLocationAsync();
            }
            else
            {
                Logger.Log(LogLevel.Info, "LocationTracker(TryGetLocationAsync): Android API >= 23, so requesting location permission.");
                await GetLocationPermissionAsync();
            }
        }


        private async Task GetLocationAsync()
        {

            // The work is posted to the main thread, so awaiting this method returns before the
            // location request has completed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                Logger.Log(LogLevel.Info, "LocationTracker(GetLocationAsync): Requesting Location every 5-10s.");
                try {
                    Logger.Log(LogLevel.Info, "LocationTracker(GetLocationAsync): Requesting Location every 5-10s.");
                    // The normal and fastest intervals are the same, so updates arrive about every
                    // GetInterval seconds.
                    var locationRequest = new LocationRequest().SetInterval(GetInterval * 1000).SetFastestInterval(GetInterval * 1000).SetPriority(LocationRequest.PriorityHighAccuracy);
                    await fusedLocationProviderClient.RequestLocationUpdatesAsync(locationRequest, this, null);
                    // If the request throws, this line is skipped and IsTracking stays false, so a
                    // later StartTracking can try again.
                    IsTracking = true;
                    Logger.Log(LogLevel.Info, "LocationTracker(GetLocationAsync): Requested Location every 5-10s.");

                    // The cached last location is raised once right away, so subscribers get a
                    // position before the first periodic update. It is null when the provider has
                    // none.
                    var pos = await this.fusedLocationProviderClient.GetLastLocationAsync();

                    if (pos != null)
                        this.LocationChanged?.Invoke(this, new GeographicLocation(pos.Latitude, pos.Longitude));
                }
                catch (Exception ex)
                {
                    Logger.Log(LogLevel.Warning, "LocationTracker(GetLocationAsync): Warning: Unable to request location, " + ex.Message);
                }
            });
        }


        /// <summary>
        /// A result may batch several fixes; only the most recent one is reported.
        /// </summary>
        public override void OnLocationResult(global::Android.Gms.Location.LocationResult result)
        {
            base.OnLocationResult(result);

            var location = result.LastLocation;
            Logger.Log(LogLevel.Info, "Receive location update: " + location.Latitude + "," + location.Longitude);
            this.LocationChanged?.Invoke(this, new GeographicLocation(location.Latitude, location.Longitude));
        }


        /// <summary>
        /// Reports an already granted permission through BaseApp.GenericPermissionResponse.
        /// Otherwise it shows the rationale alert without awaiting it and requests the permission
        /// at the same time. No API level check is made here.
        /// </summary>
        public void RequestPermissions()
        {
            var activity = Toolkit.Activity;
            if (activity.CheckSelfPermission(Manifest.Permission.AccessFineLocation) == Permission.Granted)
            {
                BaseApp.GenericPermissionResponse(PermissionCategories.Location, true);
            }
            else
            {
                if (activity.ShouldShowRequestPermissionRationale(Manifest.Permission.AccessFineLocation))
                {
                    BaseApp.MasterDetailPage.DisplayAlert("Permission", "Location access is required for deliveries.", "OK");
                }
                activity.RequestPermissions(PermissionsLocation, (int)RequestIDs.RequestLocationPermission);
            }
        }


        public bool PermissionGranted()
        {
            // Below API 23, permission is treated as granted.
            if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.M)
            {
                var activity = Toolkit.Activity;
                return (activity.CheckSelfPermission(Manifest.Permission.AccessFineLocation) == Permission.Granted);
            }

            return true;
        }


        public void RequestPermission(Action<bool> resp)
        {
            if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.M)
            {
                Logger.Log(LogLevel.Info, "LocationTracker(RequestPermission): Android API >= 23, checking location permission");
                var activity = Toolkit.Activity;
                if (activity.CheckSelfPermission(Manifest.Permission.AccessFineLocation) == Permission.Granted)
                {
                    Logger.Log(LogLevel.Info, "LocationTracker(RequestPermission): location permission already granted");
                    resp(true);
                }
                else
                {
                    Logger.Log(LogLevel.Info, "LocationTracker(RequestPermission): Location permission was not already granted.");
                    // A second call before the result arrives replaces the earlier callback, so
                    // that earlier callback is never invoked.
                    this.PermissionGrantAction = resp;

                    if (activity.ShouldShowRequestPermissionRationale(Manifest.Permission.AccessFineLocation))
                    {
                        BaseApp.MasterDetailPage.DisplayAlert("Permission", "Location access is required for deliveries.", "OK");
                    }
                    Logger.Log(LogLevel.Info, "LocationTracker(RequestPermission): Requesting location permissions.");
                    activity.RequestPermissions(PermissionsLocation, (int)RequestIDs.RequestLocationPermission);
                }
            }
            else
            {
                Logger.Log(LogLevel.Info, "LocationTracker(RequestPermission): Android API < 23, assuming permissions was granted ???");
                resp(true);
            }
        }


        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            Logger.Log(LogLevel.Info, "LocationTracker(OnRequestPermissionsResult): Checking to see if permission result received is for location request.");
            if (requestCode == (int)RequestIDs.RequestLocationPermission)
            {
                Logger.Log(LogLevel.Info, "LocationTracker(OnRequestPermissionsResult): Received location permission request result.");
                var activity = Toolkit.Activity;
                var app = (MainApp)global::Android.App.Application.Context;
                int i = 0;
                // An empty grantResults array counts as not granted. Any denied entry also makes
                // the result false, and each denied entry gets a toast; for example, [Granted,
                // Denied] shows a toast naming the fine location permission.
                bool granted = grantResults.Length > 0;
                foreach (Permission grant in grantResults)
                {
                    if (grant != Permission.Granted)
                    {
                        global::Android.Widget.Toast.MakeText(app.ApplicationContext, "you must grant the permission " + permissions[i], global::Android.Widget.ToastLength.Short).Show();
                        granted = false;
                    }
                    i++;
                }
                Logger.Log(LogLevel.Info, "LocationTracker(OnRequestPermissionsResult): Location permission request result: " + (granted ? "Granted" : "NOT Granted"));
                // The callback runs once and is then cleared. If the request came from
                // RequestPermissions, no callback is stored and the result is only logged.
                if (this.PermissionGrantAction != null)
                {
                    this.PermissionGrantAction(granted);
                    this.PermissionGrantAction = null;
                } 
            }
        }


        public void AppGoingToSleep()
        {
            if (TrackLocationInBackground)
            {
                // The bundle carries the URL and the interval in seconds under the keys Url and
                // Interval; the action string tells LocationService to start.
                var app = (MainApp)global::Android.App.Application.Context;
                Bundle bundle = new Bundle();
                bundle.PutString("Url", this.PostingUrl);
                bundle.PutInt("Interval", this._GetInterval);
                app.StartForegroundServiceCompat<LocationService>(bundle, "zendeto.locationservice.start");
            }
        }


        public void AppWakingUp()
        {
            // The stop action is sent on every wake, whether or not background tracking was
            // started.
            var app = (MainApp)global::Android.App.Application.Context;
            app.StartForegroundServiceCompat<LocationService>(null, "zendeto.locationservice.stop");
        }


        public void SetPostingUrl(string url)
        {
            this.PostingUrl = url;
        }
        #endregion
    }
}
