/*
 * Starts the app's services from the Android Application object. StartForegroundServiceCompat
 * builds an explicit Intent for a Service type, adds the optional extras and action, and picks the
 * start call by Android version.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace ZendeTo.Droid
{
    /// <summary>
    /// The app's Android Application: starts its services, as foreground services from Android 8 on.
    /// </summary>
    [Application]
    public class MainApp : Application
    {
        public MainApp(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public void StartForegroundServiceCompat<T>(Bundle args = null, string action = null) where T : Service
        {
            var intent = new Intent(this, typeof(T));
            if (args != null)
            {
                intent.PutExtras(args);
            }
            if (action != null)
            {
                intent.SetAction(action);
            }

            // From Android 8 (API 26) the app starts the service as a foreground service. The
            // started service is expected to call StartForeground soon after it starts.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                StartForegroundService(intent);
            }
            else
            {
                StartService(intent);
            }
        }
    }
}
