// Stands in for Android.App: Activity, Application, Service, Notification (and its builder and channels),
// NotificationManager, PendingIntent, Result and the manifest attributes (Activity, Service, Application,
// IntentFilter, MetaData). The lifecycle is run by the device (Platform.Droid) as Android runs it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Platform;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    public class Activity : ContextWrapper
    {
        internal Result resultCode = Result.Canceled;
        internal Intent resultData;
        internal Activity caller;
        internal int requestCodeFromCaller = -1;

        public Activity() { }
        public Activity(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Intent Intent { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }

        internal void DoCreate(Bundle b) => OnCreate(b);
        internal void DoStart() => OnStart();
        internal void DoRestart() => OnRestart();
        internal void DoResume() => OnResume();
        internal void DoPause() => OnPause();
        internal void DoStop() => OnStop();
        internal void DoDestroy() => OnDestroy();
        internal void DoNewIntent(Intent i) => OnNewIntent(i);
        internal void DoActivityResult(int code, Result result, Intent data) => OnActivityResult(code, result, data);

        public void StartActivityForResult(Intent intent, int requestCode) => Droid.StartActivity(this, intent, requestCode);
        public virtual void Finish() => Droid.Finish(this);

        public void RunOnUiThread(Action action)
        {
            if (MainThread.IsMainThread) action();
            else MainThread.Post(action);
        }

        public void RequestPermissions(string[] permissions, int requestCode) => DevicePermissions.Request(this, permissions, requestCode);
        public bool ShouldShowRequestPermissionRationale(string permission) => DevicePermissions.WasDenied(permission);
    }

    public class Application : ContextWrapper
    {
        public Application() { }
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>The application's context: the app's Application object (a plain one when no app was launched).</summary>
        public static Context Context => Droid.App ??= new Application();

        public virtual void OnCreate() { }
    }

    public enum StartCommandResult { NotSticky = 2, Sticky = 1, RedeliverIntent = 3, StickyCompatibility = 0 }

    [Flags]
    public enum StartCommandFlags { None = 0, Redelivery = 1, Retry = 2 }

    public abstract class Service : ContextWrapper
    {
        public Service() { }
        public Service(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        internal int foregroundId;

        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, [Android.Runtime.GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }
        public abstract IBinder OnBind(Intent intent);

        /// <summary>A foreground service shows its notification in the shade.</summary>
        public void StartForeground(int id, Notification notification)
        {
            foregroundId = id;
            DeviceNotifications.Show(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification && foregroundId != 0) Phone.CancelNotification(foregroundId);
            foregroundId = 0;
        }

        public void StopSelf() => Droid.StopService(this);
    }

    public enum NotificationDefaults { All = -1, Sound = 1, Vibrate = 2, Lights = 4 }
    public enum NotificationPriority { Min = -2, Low = -1, Default = 0, High = 1, Max = 2 }

    [Flags]
    public enum NotificationFlags { AutoCancel = 16, OngoingEvent = 2 }

    public class Notification : Java.Lang.Object
    {
        public string ContentTitle { get; internal set; }
        public string ContentText { get; internal set; }
        public PendingIntent ContentIntent { get; set; }
        public NotificationFlags Flags { get; set; }

        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();
            /// <summary>
            /// Context and channelId are ignored in this stub and the notification keeps no
            /// channel, whereas Android's builder ties the notification to the given channel.
            /// </summary>
            public Builder(Context context, string channelId) { }
            public Builder SetContentTitle(string title) { n.ContentTitle = title; return this; }
            public Builder SetContentText(string text) { n.ContentText = text; return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetAutoCancel(bool autoCancel) { if (autoCancel) n.Flags |= NotificationFlags.AutoCancel; else n.Flags &= ~NotificationFlags.AutoCancel; return this; }
            /// <summary>
            /// SetOngoing(false) leaves OngoingEvent set in this stub, unlike Android, where
            /// passing false clears that flag.
            /// </summary>
            public Builder SetOngoing(bool ongoing) { if (ongoing) n.Flags |= NotificationFlags.OngoingEvent; return this; }
            public Notification Build() => n;
        }
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x08000000 }

    /// <summary>An activity intent held for later: sending it hands the running activity the intent, or starts it.</summary>
    public class PendingIntent : Java.Lang.Object
    {
        readonly Intent intent;

        PendingIntent(Intent intent) { this.intent = intent; }

        /// <summary>
        /// The request code and flags are ignored, so each call just wraps its intent in a new
        /// object; Android instead matches an existing pending intent by its intent and request
        /// code and applies flags such as UpdateCurrent or CancelCurrent to it.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);

        public void Send() => Droid.DeliverToActivity(new Intent(intent));
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public int Priority { get; set; }
    }
}
