// Stands in for the Android support library: Android.Support.V4.App (ActivityCompat, NotificationCompat,
// NotificationManagerCompat) and Android.Support.V4.Content (ContextCompat, LocalBroadcastManager).
using Android.App;
using Android.Content;
using Android.Content.PM;
using Platform;

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
    }

    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification.Builder builder;
            public Builder(Context context, string channelId) { builder = new Notification.Builder(context, channelId); }
            /// <summary>
            /// SetDefaults, SetSmallIcon, SetPriority and SetVisibility do nothing in this stub, so
            /// the built notification carries none of these settings, unlike Android's
            /// NotificationCompat.
            /// </summary>
            public Builder SetDefaults(int defaults) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentTitle(string title) { builder.SetContentTitle(title); return this; }
            public Builder SetContentText(string text) { builder.SetContentText(text); return this; }
            public Builder SetPriority(int priority) => this;
            public Builder SetContentIntent(PendingIntent intent) { builder.SetContentIntent(intent); return this; }
            public Builder SetVisibility(int visibility) => this;
            public Builder SetAutoCancel(bool autoCancel) { builder.SetAutoCancel(autoCancel); return this; }
            public Builder SetOngoing(bool ongoing) { builder.SetOngoing(ongoing); return this; }
            public Notification Build() => builder.Build();
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();
        public void Notify(int id, Notification notification) => DeviceNotifications.Show(id, notification);
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => DevicePermissions.Check(permission);
    }

    /// <summary>Broadcasts inside the app's process only.</summary>
    public class LocalBroadcastManager : Java.Lang.Object
    {
        static readonly LocalBroadcastManager instance = new LocalBroadcastManager();
        public static LocalBroadcastManager GetInstance(Context context) => instance;
        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => Droid.RegisterReceiver(receiver, filter, true);
        public void UnregisterReceiver(BroadcastReceiver receiver) => Droid.UnregisterReceiver(receiver, true);
        public bool SendBroadcast(Intent intent) { Droid.SendBroadcast(null, intent, false, true, null); return true; }
    }
}
