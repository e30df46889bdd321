using System;

using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Util;
using Android.Support.V4.App;


using Firebase.Messaging;
using Android.Support.V4.Content;
using Android.Graphics;
using Newtonsoft.Json;

namespace ZendeTo.Droid
{
    /// <summary>
    /// Receives FCM messages and passes them on as a parcelable notification inside a broadcast
    /// intent.
    /// </summary>
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class VFFirebaseMessageService : FirebaseMessagingService
    {
        private const string TAG = "VFFirebaseMsgService";
        private CallbackNotReceived callback;

        public override void OnMessageReceived(RemoteMessage message)
        {
            Logger.Log(LogLevel.Info, "VFFirebaseMessageService(OnMessageReceived): ClassName=" + Class.Name);

            RemoteMessage.Notification fcmNotification = message.GetNotification();

            // Title and body start from the notification payload. The data keys notificationTitle
            // and notificationBody override them and are not copied into data. Every other data
            // entry is copied as a string.
            string messageBody = "";
            string tite = "";

            Logger.Log(LogLevel.Info, "Message From: " + message.From);
            if (fcmNotification != null)
            {
                messageBody = fcmNotification.Body;
                Logger.Log(LogLevel.Info, "Message Body: " + messageBody);
                tite = fcmNotification.Title;
                Logger.Log(LogLevel.Info, "Message Title: " + tite);
            }

            JsonObj data = new JsonObj("{}");

            var dataSet = message.Data;

            foreach (var element in dataSet)
            {
                Logger.Log(LogLevel.Info, "Message Data: " + element.Key + "," + element.Value);
                if (element.Key == "notificationTitle")
                {
                    tite = element.Value;
                }
                else if (element.Key == "notificationBody")
                {
                    messageBody = element.Value;
                }
                else
                {
                    data.AddString(element.Key, element.Value);
                }
            }

            SendNotification(new AndroidNotificationParcelable()
            {
                vfNotification = new Notification(tite, messageBody, message.From, data, 0)
            });
        }

        private void SendNotification(AndroidNotificationParcelable notification)
        {
            //Sending a broadcast intent to the main activity
            Intent notificationIntent = new Intent(Notifications.NotificationIntentBroadcastAction);

            Bundle dataBundle = new Bundle();
            //Puting the parcelable object to send as an intent extra
            dataBundle.PutParcelable(Notifications.ParcelableNotificationIntentExtraString, notification);

            notificationIntent.PutExtras(dataBundle);

            Logger.Log(LogLevel.Info, "Sending Broadcast ");

            //Ordered Broadcast sends to all applications they can receive it starting with the application with the Highest Priority
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.O)
            {
                //Send the broadcast to the main activity for further processing.  The main activity will send a local notification if
                //the user is not actively using the app
                //OnReceive(Intent) runs on a main thread synchronously, so you shouldn't execute any long-running operations from that callback.  
                // If your BroadcastReceiver requires longer execution time, 
                // then you probably should consider doing the work in a separate thread, but not in the BroadcastReceiver's thread.

                notificationIntent.SetPackage(PackageName);
                SendOrderedBroadcast(notificationIntent, null, null, null, Result.Ok, null, dataBundle);
            }
            else        //For Oreo
            {
                // On Oreo and later, a message with msgType "voip" wakes the screen and opens
                // MainActivity directly. Everything else goes out as a local broadcast, which only
                // receivers in this process registered with LocalBroadcastManager receive.
                if (notification?.vfNotification?.Data?.getString("msgType", "") == "voip")
                {
                    Logger.Log(LogLevel.Info, "Received VoIP FCM message");

                    PowerManager pm = (PowerManager)(GetSystemService(PowerService));
                    // The timeout is 30 * 1000 ms, so the wake lock releases itself after 30
                    // seconds.
                    PowerManager.WakeLock wakeLock = pm.NewWakeLock(WakeLockFlags.Full | WakeLockFlags.AcquireCausesWakeup, "");
                    wakeLock.Acquire(30 * 1000);    // to wake up screen

                    Vibrator vib = (Vibrator)(GetSystemService(VibratorService));
                    vib.Vibrate(1000);

                    LaunchMainActivity(notification.vfNotification);

                }
                else
                {
                    LocalBroadcastManager.GetInstance(this).SendBroadcast(notificationIntent);
                }

            }

            Logger.Log(LogLevel.Info, "Broadcast Sent ");
        }

        /// <summary>
        /// Launch main activity happens only on oreo when a SIP message is received.  No other workflows, look at the main activity.
        /// </summary>
        /// <param name="notification"></param>
        public virtual void LaunchMainActivity(global::ZendeTo.Notification notification)
        {
            Intent intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.SingleTop);
            // The notification is passed as a JSON string under the same extra key, not as the
            // parcelable used for broadcasts.
            intent.PutExtra(Notifications.ParcelableNotificationIntentExtraString, notification.GetJsonString(false));
            StartActivity(intent);
        }
    }



    /// <summary>
    /// Returning true marks the message as handled.
    /// </summary>
    class CallbackNotReceived : Java.Lang.Object, Handler.ICallback
    {
        public bool HandleMessage(Message msg)
        {
            Logger.Log(LogLevel.Info, "Push Received not handles");
            return (true);
        }
    }
}
