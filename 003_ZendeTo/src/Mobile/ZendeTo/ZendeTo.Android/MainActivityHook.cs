/*
 * Holds the host Forms activity and does the work that activity hands over at startup, on resume,
 * on permission and activity results, and on destroy. InitBeforeAppLoad initializes Xamarin.Forms
 * and its plugins, registers a broadcast receiver for SIP registration and call status actions,
 * starts the SIP service and checks for Google Play Services. Permission and activity results are
 * passed on to the permissions plugin and to the SIP phone's shared instance when one exists.
 * OnDestroy unregisters the receiver created at startup, so InitBeforeAppLoad must run first.
 */
using System;
using Android;
using Android.OS;
using Android.App;
using Android.Content;

using System.Net.Http;
using Android.Gms.Common;
using Android.Content.PM;
using Plugin.Permissions;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Plugin.CurrentActivity;
using SIPPhone = ZendeTo.SipNet;

namespace ZendeTo.Droid
{
    public class MainActivityHookOld
    {
        /// <summary>
        /// Created in InitBeforeAppLoad and unregistered in OnDestroy.
        /// </summary>
        public PortMessageReceiver receiver;
        public Xamarin.Forms.Platform.Android.FormsAppCompatActivity mainActivity;


        public MainActivityHookOld(Xamarin.Forms.Platform.Android.FormsAppCompatActivity act)
        {
            mainActivity = act;
        }

        public void InitBeforeAppLoad(Bundle savedInstanceState)
        {
            // Forms and each plugin receive the activity and saved state before any Forms page is
            // created, which is why this runs before the app loads.
            Xamarin.Forms.Forms.Init(mainActivity, savedInstanceState);
            Xamarin.FormsMaps.Init(mainActivity, savedInstanceState);
            Xamarin.FormsBook.Platform.Android.Toolkit.Init(mainActivity, savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(mainActivity, savedInstanceState);
            CrossCurrentActivity.Current.Init(mainActivity, savedInstanceState);

            receiver = new PortMessageReceiver();
            // The receiver gets only broadcasts whose action exactly matches one of these two
            // strings.
            IntentFilter filter = new IntentFilter();
            filter.AddAction("PortSip.AndroidSample.Test.RegisterStatusChagnge");
            filter.AddAction("PortSip.AndroidSample.Test.CallStatusChagnge");
            mainActivity.RegisterReceiver(receiver, filter);

            // The explicit intent names the SIPService class directly.
            Intent i = new Intent(mainActivity, typeof(SIPService));
            mainActivity.StartService(i);
            IsPlayServicesAvailable();
        }

        public void InitAfterAppLoad(Bundle savedInstanceState)
        {

        }

        /// <summary>
        /// Every result goes first to the permissions plugin and then to the SIP phone; the
        /// location check only logs.
        /// </summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (SIPPhone.SharedInstance != null)
            {
                SIPPhone.SharedInstance.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }

            if (requestCode == (int)PermissionCategories.Location)
            {
                Logger.Log(LogLevel.Info, "Location Permission Response ");
            }
        }

        public void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Code 3 is the request code RequestSpecialPermission uses for the write-settings
            // screen, so this marks the user's return from it.
            if (requestCode == 3)
            {
                Logger.Log(LogLevel.Info, "Received write settings Result.");
            }

            if (SIPPhone.SharedInstance != null)
            {
                SIPPhone.SharedInstance.OnActivityResult(requestCode, resultCode, data);
            }

            // Results whose code IntentHelper recognizes are passed to it along with the returned
            // intent.
            if (IntentHelper.IsMobileIntent(requestCode))
            {
                IntentHelper.ActivityResult(requestCode, data);
            }
        }
 
        public void OnDestroy()
        {
            // Unregistering throws if the receiver was never registered, so this relies on
            // InitBeforeAppLoad having run.
            mainActivity.UnregisterReceiver(receiver);
        }

        /// <summary>
        /// On every resume the SIP phone, when it exists, is asked to request its permissions
        /// again.
        /// </summary>
        public void OnResume()
        {
            if (SIPPhone.SharedInstance != null)
            {
                SIPPhone.SharedInstance.RequestPermissions();
            }
        }

        /// <summary>
        /// Moves on to the write-settings check only when storage, camera and microphone are all
        /// granted. Otherwise it asks for all three at once, and the answer arrives in
        /// OnRequestPermissionsResult under the CameraAndPhotos code.
        /// </summary>
        void RequestPermissions()
        {
            if ((ContextCompat.CheckSelfPermission(mainActivity, Manifest.Permission.WriteExternalStorage) == Android.Content.PM.Permission.Granted)
                    && ContextCompat.CheckSelfPermission(mainActivity, Manifest.Permission.Camera) == Android.Content.PM.Permission.Granted
                    && ContextCompat.CheckSelfPermission(mainActivity, Manifest.Permission.RecordAudio) == Android.Content.PM.Permission.Granted)
            {
                RequestSpecialPermission();
            }
            else
            {
                ActivityCompat.RequestPermissions(mainActivity, new string[] { Manifest.Permission.WriteExternalStorage, Manifest.Permission.Camera, Manifest.Permission.RecordAudio }, (int)PermissionCategories.CameraAndPhotos);
            }
        }

        /// <summary>
        /// From Android 6.0, write-settings access is granted on a settings screen rather than in
        /// the runtime dialog. The package URI opens that screen for this app. Nothing happens when
        /// access is already held or on older versions.
        /// </summary>
        void RequestSpecialPermission()
        {
            // Special permissions for write settings
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                if (Android.Provider.Settings.System.CanWrite(mainActivity))
                {
                    return;
                }
                else
                {
                    Intent intent = new Intent(Android.Provider.Settings.ActionManageWriteSettings);
                    intent.SetData(Android.Net.Uri.Parse("package:" + mainActivity.PackageName));
                    mainActivity.StartActivityForResult(intent, 3);
                }
            }
        }

        /// <summary>
        /// Returns true only when Play Services is ready. A problem the user can fix is only
        /// logged, while an unsupported device also closes the activity.
        /// </summary>
        public bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(mainActivity);
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    Console.WriteLine(GoogleApiAvailability.Instance.GetErrorString(resultCode));
                else
                {
                    Console.WriteLine("This device is not supported");
                    mainActivity.Finish();
                }
                return false;
            }
            else
            {
                Console.WriteLine("Google Play Services is available");
                return true;
            }
        }

       
    }
}
