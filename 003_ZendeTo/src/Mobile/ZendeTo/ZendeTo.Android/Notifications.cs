/*
 * Shows local notifications and turns a notification's JSON data into an Android Bundle.
 * DisplayLocalNotification builds a high-priority, auto-cancelling notification on a fixed
 * channel, whose tap opens the pending intent from the main activity, and gives each notification
 * a new id from a static counter. CreateNotificationBundle converts the data with fromJson and
 * fills in title and body only where the data lacks them. ResetNotificationFramework deletes the
 * Firebase instance id on a background task.
 */
using System.Threading.Tasks;

using Android.OS;
using Android.Content;
using Android.App;
using Android.Support.V4.App;
using Android.Support.V4.Content;

using Firebase.Iid;

using Newtonsoft.Json;

using Java.IO;
using Java.Lang;
using Java.Util;
using Org.Json;


[assembly: Xamarin.Forms.Dependency(typeof(ZendeTo.Droid.Notifications))]

namespace ZendeTo.Droid
{
    public class Notifications : INotification
    {
        //Creates an id for a new notification
        static int NotificationId = 1000;

        /// <summary>
        /// On Android 8.0 and later, a notification shows only if a channel with this id has been
        /// created.
        /// </summary>
        public static string NotificationChannelId = "quaroTroNotifications";

        /// <summary>
        /// Key under which a notification is carried as an intent extra.
        /// </summary>
        public const string ParcelableNotificationIntentExtraString = "IntentExtraNotification";

        /// <summary>
        /// Action of the broadcast that carries a received notification.
        /// </summary>
        public const string NotificationIntentBroadcastAction = "android.intent.extra.ALTERNATE_INTENTS";

        public Notifications()
        {
            Logger.Log(LogLevel.Info, "Creating Notifications instance");
        }

        /// <summary>
        /// Creates a local notification from a notification object
        /// </summary>
        /// <param name="note">notification object</param>
        public void DisplayLocalNotification(Notification note)
        {
            // Uses the application context, so no activity is needed; the tap action comes from
            // the main activity's BuildPendingIntent.
            Logger.Log(LogLevel.Info, "Display local notification");
            Context context = global::Android.App.Application.Context;

            //Create bundle from incoming data
            Bundle bundle = new Bundle();

            //Create a pending intent for the notification
            PendingIntent pendingIntent = MainActivityHook.MainActivity.BuildPendingIntent(note);

            // Instantiate a Builder object.
            NotificationCompat.Builder builder = new NotificationCompat.Builder(context, NotificationChannelId)
                .SetDefaults((int)NotificationDefaults.Sound)
                .SetSmallIcon(17301561)
                .SetContentTitle(note.Title)
                .SetContentText(note.Body)
                .SetPriority((int)NotificationPriority.High)
                .SetContentIntent(pendingIntent)
                .SetVisibility(1) //1 = public
                .SetAutoCancel(true);

            // Get an instance of the Notification manager
            NotificationManagerCompat notificationManager = NotificationManagerCompat.From(context);

            // Issue the notification.
            notificationManager.Notify(NotificationId, builder.Build());

            // Each notification takes the next id (1000, then 1001 and so on), so a new one
            // appears beside earlier ones rather than replacing them.
            NotificationId++;
        }

        /// <summary>
        /// Values already in the data win: if the data has a notificationTitle key, its value
        /// stays, and the object's Title is used only when that key is absent.
        /// </summary>
        public static Bundle CreateNotificationBundle(Notification notification)
        {
            //Create bundle from incoming data
            JSONObject jsonObj = new JSONObject(notification.Data.GetJsonString());

            Bundle bundle = fromJson(jsonObj);

            if (!bundle.ContainsKey("notificationTitle"))
            {
                bundle.PutString("notificationTitle", notification.Title);
            }
            if (!bundle.ContainsKey("notificationBody"))
            {
                bundle.PutString("notificationBody", notification.Body);
            }

            return bundle;
        }

        /// <summary>
        /// Converts each top-level key by trying, in order: an empty array becomes an empty string
        /// array; an array whose first item reads as a number becomes a double array; any other
        /// array becomes a string array; a non-string number becomes a double; anything else
        /// becomes a string. {"a":[],"b":[1,2],"c":["x"],"d":5,"e":"5"} gives an empty string[],
        /// double[]{1,2}, string[]{"x"}, 5.0 and "5".
        /// </summary>
        public static Bundle fromJson(JSONObject s)
        {
            Bundle bundle = new Bundle();
            IIterator it = s.Keys();

            while (it.HasNext)
            {
                string key = (string)it.Next();
                JSONArray array = s.OptJSONArray(key);
                double value = s.OptDouble(key);
                string str = s.OptString(key);
                if (array != null && array.Length() <= 0)
                {
                    bundle.PutStringArray(key, new string[0]);
                }
                else if (array != null && !double.IsNaN(array.OptDouble(0)))
                {
                    // Only the first item decides the type; later items that cannot be read as
                    // numbers come out as NaN.
                    double[] numberArray = new double[array.Length()];
                    for (int i = 0; i < array.Length(); i++)
                    {
                        numberArray[i] = array.OptDouble(i);
                    }
                    bundle.PutDoubleArray(key, numberArray);
                }
                else if (array != null && array.OptString(0) != null)
                {
                    string[] stringArray = new string[array.Length()];
                    for (int i = 0; i < array.Length(); i++)
                    {
                        stringArray[i] = array.OptString(i);
                    }
                    bundle.PutStringArray(key, stringArray);
                }
                else if (!double.IsNaN(value) && !(s.Opt(key) is Java.Lang.String))
                {
                    // The Opt check above keeps a quoted number such as "5" a string, since
                    // OptDouble alone would convert it.
                    bundle.PutDouble(key, value);
                }
                else if (str != null)
                {
                    bundle.PutString(key, str);
                }
                else
                {
                    // A key that fits no branch is logged and left out of the bundle.
                    Logger.Log(LogLevel.Info, "Error: Unable to transform json to bundle " + key);
                }
            }

            return bundle;
        }

        public void ResetNotificationFramework()
        {
            // DeleteInstanceId blocks on network work and must not run on the main thread, so it
            // runs in a background task.
            System.Threading.Tasks.Task.Run(() =>
            {
                FirebaseInstanceId firebaseInstance = FirebaseInstanceId.Instance;
                firebaseInstance.DeleteInstanceId();
                Logger.Log(LogLevel.Info, "Reset Firebase Notification Token: " + firebaseInstance?.Token);
            });
        }
    }
}
