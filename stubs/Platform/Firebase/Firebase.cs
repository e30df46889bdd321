// Stands in for Firebase (Firebase.Iid and Firebase.Messaging, Xamarin.Firebase.*) with the backend playing Firebase
// Cloud Messaging: the device's token is a random id kept in the device folder (fcm-token.txt); the first time it is
// made, the app's FirebaseInstanceIdService gets OnTokenRefresh; then the device polls GET {backend}fcm/{token} every
// second and hands each queued message to the app's FirebaseMessagingService (OnMessageReceived, on a background thread).
// Wire shape of the poll reply: a JSON array of {"data": {key: value ...}, "notification": {"title", "body"}?, "from"?}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Newtonsoft.Json.Linq;
using Platform;

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
        string token, folder;
        readonly object sync = new object();

        static string FilePath => Path.Combine(Phone.Folder, "fcm-token.txt");

        /// <summary>The device's token, made (and announced through OnTokenRefresh) the first time.</summary>
        public string Token
        {
            get
            {
                bool made = false;
                lock (sync)
                {
                    if (folder != Phone.Folder) { folder = Phone.Folder; token = null; }
                    if (token == null && File.Exists(FilePath)) token = File.ReadAllText(FilePath).Trim();
                    if (string.IsNullOrEmpty(token))
                    {
                        token = Guid.NewGuid().ToString("N");
                        File.WriteAllText(FilePath, token);
                        made = true;
                    }
                }
                if (made) DeviceFirebase.TokenRefreshed();
                return token;
            }
        }

        public void DeleteInstanceId()
        {
            lock (sync)
            {
                token = null;
                if (File.Exists(FilePath)) File.Delete(FilePath);
            }
        }
    }

    public class FirebaseInstanceIdService : Android.App.Service
    {
        public virtual void OnTokenRefresh() { }
        public override IBinder OnBind(Intent intent) => null;
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;

        internal RemoteMessage(IDictionary<string, string> data, Notification notification, string from)
        {
            Data = data;
            this.notification = notification;
            From = from;
        }

        public IDictionary<string, string> Data { get; }
        public string From { get; }
        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            internal Notification(string title, string body) { Title = title; Body = body; }
            public string Title { get; }
            public string Body { get; }
        }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public override IBinder OnBind(Intent intent) => null;
    }
}

namespace Platform
{
    internal static class DeviceFirebase
    {
        static int started;
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>The first token: the app's instance-id service is created and told, on a background thread.</summary>
        public static void TokenRefreshed()
        {
            Task.Run(() =>
            {
                var type = Droid.FindSubclass(typeof(Firebase.Iid.FirebaseInstanceIdService));
                if (type == null) return;
                try { Droid.GetService<Firebase.Iid.FirebaseInstanceIdService>(type).OnTokenRefresh(); }
                catch (Exception e) { Phone.Print("exception in OnTokenRefresh: " + e); }
            });
        }

        /// <summary>Starts Firebase for the app: makes the token if needed and polls the backend's queue for it.</summary>
        public static void Start()
        {
            if (Interlocked.Exchange(ref started, 1) == 1) return;
            var thread = new Thread(Poll) { IsBackground = true, Name = "fcm" };
            thread.Start();
        }

        static void Poll()
        {
            Firebase.Messaging.FirebaseMessagingService service = null;
            while (true)
            {
                try
                {
                    var token = Firebase.Iid.FirebaseInstanceId.Instance.Token;
                    var reply = http.GetStringAsync(Phone.BackendUrl + "fcm/" + Uri.EscapeDataString(token)).Result;
                    var messages = string.IsNullOrWhiteSpace(reply) ? new JArray() : JArray.Parse(reply);
                    foreach (var m in messages)
                    {
                        if (service == null)
                        {
                            var type = Droid.FindSubclass(typeof(Firebase.Messaging.FirebaseMessagingService));
                            if (type == null) { Phone.Print("push dropped: the app has no FirebaseMessagingService"); continue; }
                            service = Droid.GetService<Firebase.Messaging.FirebaseMessagingService>(type);
                        }
                        var data = new Dictionary<string, string>();
                        if (m["data"] is JObject d)
                            foreach (var p in d.Properties())
                                data[p.Name] = p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Newtonsoft.Json.Formatting.None);
                        Firebase.Messaging.RemoteMessage.Notification note = null;
                        if (m["notification"] is JObject n)
                            note = new Firebase.Messaging.RemoteMessage.Notification((string)n["title"], (string)n["body"]);
                        var message = new Firebase.Messaging.RemoteMessage(data, note, (string)m["from"]);
                        try { service.OnMessageReceived(message); }
                        catch (Exception e) { Phone.Print("exception in OnMessageReceived: " + e); }
                    }
                }
                catch (Exception) { }
                Thread.Sleep(1000);
            }
        }
    }
}
