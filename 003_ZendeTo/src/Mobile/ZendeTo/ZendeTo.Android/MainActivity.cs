/*
 * Starts the Android app and carries push notifications into it. OnCreate builds a
 * MainActivityHookOld helper and calls it both before and after the Forms app is loaded. The Forms
 * app is one of three, chosen by the launch Intent's "app" extra. OnCreate also registers a nested
 * receiver for the notification broadcast action. A notification reaches the app in one of two
 * ways: as JSON text on an Intent (the launch Intent, or OnNewIntent after a tap on a
 * PendingIntent built here), or as a parcelable in a broadcast. Both end as a
 * "RemoteNotificationReceivedJson" message on MessagingCenter. Lifecycle, permission and
 * activity-result calls are passed on to the hook.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Xamarin.Forms;

namespace ZendeTo.Droid
{
    /// <summary>
    /// Handling size and orientation changes in place means a rotation does not recreate the
    /// activity, so OnCreate (app load, receiver registration) does not run again on rotation.
    /// SingleTop lets a tapped notification come back through OnNewIntent instead of starting a
    /// second instance.
    /// </summary>
    [Activity(Label = "ZendeTo", Icon = "@drawable/ezlifeblue512", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity, IMainActivityHook
    {
        MainActivityHookOld hook;
        NotificationReceiver receiver;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            hook = new MainActivityHookOld(this);
            hook.InitBeforeAppLoad(savedInstanceState);
            // This is set before LoadApplication, so it is already in place while the app is
            // built.
            MainActivityHook.MainActivity = this;

            receiver = new NotificationReceiver();
            IntentFilter filter = new IntentFilter(Notifications.NotificationIntentBroadcastAction);
            // The same receiver is registered with both the system and the local broadcast
            // manager, so a broadcast of this action reaches it however it is sent. OnDestroy must
            // unregister it from both.
            RegisterReceiver(receiver, filter);
            LocalBroadcastManager.GetInstance(this).RegisterReceiver(receiver, filter);

            // With no "app" extra, or no Intent, this passes null, which takes the default branch
            // of CreateApp.
            LoadApplication(CreateApp(Intent?.GetStringExtra("app")));
            hook.InitAfterAppLoad(savedInstanceState);

            SendNotificationFromIntent(Intent);
        }

        /// <summary>
        /// For example, "driver" gives DriverApp and "be" gives BEApp. Any other value, including
        /// null, gives soldeRo.App.
        /// </summary>
        static BaseApp CreateApp(string app)
        {
            switch (app)
            {
                case "driver": return new DriverApp();
                case "be": return new BEApp();
                default: return new soldeRo.App();
            }
        }

        public PendingIntent BuildPendingIntent(Notification note)
        {
            Intent intent = new Intent(this, typeof(MainActivity));
            // With these flags, an instance already running is brought to the front and receives
            // the intent in OnNewIntent.
            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            intent.PutExtra(Notifications.ParcelableNotificationIntentExtraString, note.GetJsonString(true));
            // The notification id is the request code, so notes with different ids keep separate
            // PendingIntents. A repeated id reuses the existing one, and UpdateCurrent puts this
            // note's JSON into it.
            return PendingIntent.GetActivity(this, (int)note.Id, intent, PendingIntentFlags.UpdateCurrent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Activity.Intent still holds the launch intent here, so the new intent must be read
            // from the argument.
            SendNotificationFromIntent(intent);
        }

        // A notification tapped while the app slept comes back with LaunchedFromNotification
        void SendNotificationFromIntent(Intent intent)
        {
            string json = intent?.GetStringExtra(Notifications.ParcelableNotificationIntentExtraString);
            if (json != null)
            {
                // Subscribers only receive this if they subscribe with an AccountInfo sender and
                // this exact message name.
                MessagingCenter.Send<AccountInfo, JsonObj>(BaseApp.accountInfo, "RemoteNotificationReceivedJson", new JsonObj(json));
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // The result goes first to the hook, then to the location tracker when one exists, and
            // last to the base class.
            hook.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            LocationTracker.SharedInstance?.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            hook.OnActivityResult(requestCode, resultCode, data);
        }

        protected override void OnResume()
        {
            base.OnResume();
            hook.OnResume();
        }

        protected override void OnDestroy()
        {
            LocalBroadcastManager.GetInstance(this).UnregisterReceiver(receiver);
            UnregisterReceiver(receiver);
            hook.OnDestroy();
            base.OnDestroy();
        }

        /// <summary>
        /// Receives the push VFFirebaseMessageService broadcasts; shows it as a local notification while the app is not in use
        /// </summary>
        class NotificationReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {
                // This path carries the notification as a parcelable, while the PendingIntent path
                // carries JSON text.
                AndroidNotificationParcelable parcelable = (AndroidNotificationParcelable)intent.Extras.GetParcelable(Notifications.ParcelableNotificationIntentExtraString);
                Notification note = parcelable.vfNotification;
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The message below is sent either way. In the background the user also sees a
                    // local notification, while in the foreground only the message is sent.
                    if (!BaseApp.AppIsForeground)
                    {
                        DependencyService.Get<INotification>().DisplayLocalNotification(note);
                    }
                    MessagingCenter.Send<AccountInfo, JsonObj>(BaseApp.accountInfo, "RemoteNotificationReceivedJson", new JsonObj(note.GetJsonString(false)));
                });
            }
        }
    }
}
