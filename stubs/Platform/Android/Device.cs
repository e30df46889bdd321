// The Android system of the phone, which no outside package gives here: the app's process (its Application object,
// its running activities and services), intents, broadcasts, system services, runtime permissions and the
// notification shade, run the way Android runs them. The Android stand-ins (Android.App, Android.Content ...) call it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Newtonsoft.Json;

namespace Platform
{
    internal static class Droid
    {
        internal enum State { Created, Started, Resumed, Paused, Stopped, Destroyed }

        public static Application App;

        /// <summary>A system dialog; `back` answers it with the cancel button.</summary>
        public static System.Threading.Tasks.Task<string> Dialog(string title, string message, string cancel, params string[] buttons)
        {
            var dialog = new SystemDialog { Title = title, Message = message, Cancel = cancel };
            dialog.Buttons.AddRange(buttons);
            return Phone.ShowDialog(dialog);
        }
        public static Assembly AppAssembly;
        /// <summary>The app's label (its launch activity's, else the manifest's).</summary>
        public static string Label = "ZendeTo";
        /// <summary>The package named in the app's manifest.</summary>
        public const string PackageName = "com.zendeto.droid";

        static readonly List<Activity> activities = new List<Activity>();
        static readonly Dictionary<Activity, State> states = new Dictionary<Activity, State>();
        static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        static readonly List<(BroadcastReceiver receiver, IntentFilter filter, bool local)> receivers = new List<(BroadcastReceiver, IntentFilter, bool)>();
        static readonly Dictionary<string, Java.Lang.Object> systemServices = new Dictionary<string, Java.Lang.Object>();
        static int startId;
        static bool sleeping;
        static Intent wakeIntent;

        public static Activity Top { get { lock (activities) return activities.LastOrDefault(); } }
        public static bool IsSleeping => sleeping;

        // ---- the app's types, found in the loaded assemblies as Android finds them in the manifest

        static List<Type> appTypes;

        public static IEnumerable<Type> AppTypes()
        {
            if (appTypes != null) return appTypes;
            var list = new List<Type>();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var name = asm.GetName().Name;
                if (asm.IsDynamic || name.StartsWith("System") || name.StartsWith("Microsoft") || name == "netstandard" || name == "mscorlib"
                    || name.StartsWith("Newtonsoft") || name.StartsWith("xunit") || name == "Platform")
                    continue;
                try { list.AddRange(asm.GetTypes()); }
                catch (ReflectionTypeLoadException e) { list.AddRange(e.Types.Where(t => t != null)); }
            }
            if (AppAssembly != null) appTypes = list;
            return list;
        }

        /// <summary>The app's own concrete subclass of a framework class (one declared as a [Service] first, then the most derived).</summary>
        public static Type FindSubclass(Type baseType)
        {
            var candidates = AppTypes().Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && baseType.IsAssignableFrom(t) && t != baseType).ToList();
            var leaves = candidates.Where(t => !candidates.Any(o => o != t && t.IsAssignableFrom(o))).ToList();
            return leaves.FirstOrDefault(t => t.GetCustomAttribute<ServiceAttribute>() != null)
                ?? candidates.FirstOrDefault(t => t.GetCustomAttribute<ServiceAttribute>() != null)
                ?? leaves.FirstOrDefault();
        }

        /// <summary>Creates a framework object as Android does: default constructor, else the (handle, ownership) one.</summary>
        public static object Create(Type type)
        {
            var ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (ctor != null) return ctor.Invoke(null);
            ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }, null);
            if (ctor != null) return ctor.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer });
            throw new MissingMethodException("No constructor Android can use on " + type.FullName);
        }

        public static Java.Lang.Object SystemService(string name)
        {
            lock (systemServices)
            {
                if (systemServices.TryGetValue(name, out var s)) return s;
                switch (name)
                {
                    case Context.AudioService: s = new Android.Media.AudioManager(); break;
                    case Context.PowerService: s = new Android.OS.PowerManager(); break;
                    case Context.VibratorService: s = new Android.OS.Vibrator(); break;
                    case Context.TelecomService: s = new Android.Telecom.TelecomManager(); break;
                    // Only the audio, power, vibrator and telecom services are given; any other
                    // name, including services Android does provide, such as location or
                    // notification, gives null.
                    default: return null;
                }
                systemServices[name] = s;
                return s;
            }
        }

        // ---- activities

        static State StateOf(Activity a) { lock (states) return states.TryGetValue(a, out var s) ? s : State.Destroyed; }
        static void SetState(Activity a, State s) { lock (states) states[a] = s; }

        static void Pause(Activity a) { if (StateOf(a) == State.Resumed) { SetState(a, State.Paused); a.DoPause(); } }
        static void Stop(Activity a) { Pause(a); if (StateOf(a) == State.Paused) { SetState(a, State.Stopped); a.DoStop(); } }
        static void Restart(Activity a) { if (StateOf(a) == State.Stopped) { SetState(a, State.Started); a.DoRestart(); a.DoStart(); } }
        static void Resume(Activity a) { if (StateOf(a) == State.Started || StateOf(a) == State.Paused) { SetState(a, State.Resumed); a.DoResume(); } }

        /// <summary>Creates an activity for an intent and runs OnCreate, OnStart and OnResume (the launcher calls this on the main thread).</summary>
        public static Activity Launch(Type type, Intent intent, Activity caller, int requestCode)
        {
            var previous = Top;
            var activity = (Activity)Create(type);
            activity.Intent = intent;
            activity.caller = caller;
            activity.requestCodeFromCaller = requestCode;
            if (previous != null) Pause(previous);
            lock (activities) activities.Add(activity);
            SetState(activity, State.Created);
            activity.DoCreate(null);
            SetState(activity, State.Started);
            activity.DoStart();
            if (!sleeping) Resume(activity);
            if (previous != null) Stop(previous);
            return activity;
        }

        public static void StartActivity(Context from, Intent intent, int requestCode)
        {
            var type = intent.ComponentType;
            if (type != null && typeof(Activity).IsAssignableFrom(type))
            {
                MainThread.Post(() => StartOwnActivity(type, intent, from as Activity, requestCode));
                return;
            }
            if (intent.Action == Intent.ActionPick && from is Activity picker && requestCode >= 0)
            {
                DeviceContacts.Pick(picker, requestCode);
                return;
            }
            // An intent for another app opens nothing here: it is printed and, when a result was
            // asked for, answered with Canceled, whereas Android would start the matching app.
            Phone.Print("open " + (intent.Data?.ToString() ?? intent.Action));
            if (from is Activity a && requestCode >= 0)
                MainThread.Post(() => a.DoActivityResult(requestCode, Result.Canceled, null));
        }

        static void StartOwnActivity(Type type, Intent intent, Activity caller, int requestCode)
        {
            if (sleeping) Phone.SetSleeping(false);
            var attr = type.GetCustomAttribute<ActivityAttribute>();
            var top = Top;
            Activity existing;
            lock (activities) existing = activities.LastOrDefault(a => a.GetType() == type);
            bool singleTop = (intent.Flags & ActivityFlags.SingleTop) != 0 || attr?.LaunchMode == LaunchMode.SingleTop;
            bool clearTop = (intent.Flags & ActivityFlags.ClearTop) != 0 || attr?.LaunchMode == LaunchMode.SingleTask || attr?.LaunchMode == LaunchMode.SingleInstance;
            // An existing activity is reused and handed the intent through OnNewIntent even for
            // ClearTop without SingleTop, where Android would finish and recreate a standard-mode
            // activity.
            if (existing != null && ((existing == top && singleTop) || clearTop))
            {
                List<Activity> above;
                lock (activities) above = activities.SkipWhile(a => a != existing).Skip(1).ToList();
                foreach (var a in above.AsEnumerable().Reverse()) Destroy(a);
                Pause(existing);
                Restart(existing);
                existing.DoNewIntent(intent);
                Resume(existing);
                return;
            }
            Launch(type, intent, caller, requestCode);
        }

        /// <summary>A notification's activity intent: the running activity of that kind gets it through OnNewIntent, else it is launched.</summary>
        public static void DeliverToActivity(Intent intent)
        {
            if (intent.ComponentType == null)
            {
                StartActivity(App, intent, -1);
                return;
            }
            MainThread.Post(() =>
            {
                Activity existing;
                // The latest running activity of the intent's type gets the intent whatever its
                // launch mode or the intent's flags, while Android would start a new instance of a
                // standard-mode activity.
                lock (activities) existing = activities.LastOrDefault(a => a.GetType() == intent.ComponentType);
                if (existing == null)
                {
                    StartOwnActivity(intent.ComponentType, intent, null, -1);
                    return;
                }
                if (sleeping && existing == Top)
                {
                    wakeIntent = intent;
                    Phone.SetSleeping(false);
                    return;
                }
                Pause(existing);
                existing.DoNewIntent(intent);
                Resume(existing);
            });
        }

        static void Destroy(Activity a)
        {
            Stop(a);
            lock (activities) activities.Remove(a);
            if (StateOf(a) != State.Destroyed) { SetState(a, State.Destroyed); a.DoDestroy(); }
        }

        public static void Finish(Activity activity)
        {
            MainThread.Post(() =>
            {
                bool wasTop = activity == Top;
                Pause(activity);
                lock (activities) activities.Remove(activity);
                var next = Top;
                if (wasTop && next != null && !sleeping)
                {
                    Restart(next);
                    if (activity.caller == next && activity.requestCodeFromCaller >= 0)
                        next.DoActivityResult(activity.requestCodeFromCaller, activity.resultCode, activity.resultData);
                    Resume(next);
                }
                lock (activities) activities.Add(activity);
                Destroy(activity);
                if (next == null) Phone.Print("app closed");
            });
        }

        /// <summary>`sleep` and `resume`: the top activity is paused and stopped, or restarted and resumed.</summary>
        public static void OnSleeping(bool sleep)
        {
            if (sleep == sleeping) return;
            sleeping = sleep;
            var top = Top;
            if (top == null) return;
            if (sleep) Stop(top);
            else
            {
                Restart(top);
                var intent = wakeIntent;
                wakeIntent = null;
                if (intent != null && intent.ComponentType == top.GetType()) top.DoNewIntent(intent);
                Resume(top);
            }
        }

        /// <summary>A new launch in the same process: the previous app's activities, services and receivers go, as when its process died.</summary>
        public static void Reset()
        {
            List<Activity> running;
            lock (activities) running = activities.AsEnumerable().Reverse().ToList();
            // Activities and services are sent OnDestroy here, which Android does not call when it
            // kills a process.
            foreach (var a in running) Destroy(a);
            List<Service> started;
            lock (services) { started = services.Values.ToList(); services.Clear(); }
            foreach (var s in started) s.OnDestroy();
            lock (receivers) receivers.Clear();
            lock (systemServices) systemServices.Clear();
            App = null;
            sleeping = false;
            wakeIntent = null;
            DevicePermissions.Forget();
        }

        // ---- services

        public static ComponentName StartService(Intent intent)
        {
            // An intent with no component is matched against the services' intent filters by
            // action, whereas Android requires the intent that starts a service to be explicit.
            var type = intent.ComponentType ?? AppTypes().FirstOrDefault(t => typeof(Service).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
            if (type == null || !typeof(Service).IsAssignableFrom(type))
            {
                Phone.Print("no service for " + intent);
                return null;
            }
            // The start id counts across all services together, while Android numbers each
            // service's starts on their own.
            MainThread.Post(() => GetService<Service>(type).OnStartCommand(intent, StartCommandFlags.None, ++startId));
            return new ComponentName(PackageName, type.FullName);
        }

        /// <summary>The running service of a type, created (OnCreate) the first time.</summary>
        public static T GetService<T>(Type type) where T : Service
        {
            Service service;
            bool created = false;
            lock (services)
            {
                if (!services.TryGetValue(type, out service))
                {
                    service = (Service)Create(type);
                    services[type] = service;
                    created = true;
                }
            }
            if (created) service.OnCreate();
            return (T)service;
        }

        public static void StopService(Service service)
        {
            lock (services)
            {
                if (!services.TryGetValue(service.GetType(), out var s) || s != service) return;
                services.Remove(service.GetType());
            }
            MainThread.Post(service.OnDestroy);
        }

        // ---- broadcasts

        public static void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, bool local)
        {
            lock (receivers) receivers.Add((receiver, filter, local));
        }

        public static void UnregisterReceiver(BroadcastReceiver receiver, bool local)
        {
            lock (receivers) receivers.RemoveAll(r => r.receiver == receiver && r.local == local);
        }

        /// <summary>Hands a broadcast to the receivers registered for its action (and the app's manifest receivers), on the main thread.</summary>
        public static void SendBroadcast(Context from, Intent intent, bool ordered, bool local, BroadcastReceiver resultReceiver)
        {
            var targets = new List<(BroadcastReceiver receiver, int priority)>();
            if (intent.ComponentType != null && typeof(BroadcastReceiver).IsAssignableFrom(intent.ComponentType))
                targets.Add(((BroadcastReceiver)Create(intent.ComponentType), 0));
            else
            {
                lock (receivers)
                    targets.AddRange(receivers.Where(r => r.local == local && r.filter.HasAction(intent.Action)).Select(r => (r.receiver, r.filter.Priority)));
                if (!local)
                    foreach (var t in AppTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract
                                 && t.GetCustomAttribute<BroadcastReceiverAttribute>() != null))
                        foreach (var f in t.GetCustomAttributes<IntentFilterAttribute>().Where(f => f.Actions.Contains(intent.Action)))
                            targets.Add(((BroadcastReceiver)Create(t), f.Priority));
            }
            if (ordered) targets = targets.OrderByDescending(t => t.priority).ToList();
            MainThread.Post(() =>
            {
                var context = (Context)App ?? from;
                foreach (var (receiver, _) in targets) receiver.OnReceive(context, intent);
                resultReceiver?.OnReceive(context, intent);
            });
        }
    }

    /// <summary>Runtime permissions: the prompt on the screen, the answers kept in the device folder's permissions.json.</summary>
    internal static class DevicePermissions
    {
        static readonly HashSet<string> denied = new HashSet<string>();
        static string FilePath => Path.Combine(Phone.Folder, "permissions.json");

        static HashSet<string> Granted()
        {
            try { return File.Exists(FilePath) ? JsonConvert.DeserializeObject<HashSet<string>>(File.ReadAllText(FilePath)) ?? new HashSet<string>() : new HashSet<string>(); }
            catch (JsonException) { return new HashSet<string>(); }
        }

        public static void Forget() { lock (denied) denied.Clear(); }

        public static Permission Check(string permission)
        {
            lock (denied) return Granted().Contains(permission) ? Permission.Granted : Permission.Denied;
        }

        public static bool WasDenied(string permission)
        {
            lock (denied) return denied.Contains(permission) && !Granted().Contains(permission);
        }

        static string Group(string permission)
        {
            switch (permission.Substring(permission.LastIndexOf('.') + 1))
            {
                case "ACCESS_FINE_LOCATION": case "ACCESS_COARSE_LOCATION": return "location";
                case "READ_CONTACTS": case "WRITE_CONTACTS": return "contacts";
                case "READ_EXTERNAL_STORAGE": case "WRITE_EXTERNAL_STORAGE": return "storage";
                case "CAMERA": return "camera";
                case "RECORD_AUDIO": return "microphone";
                case "CALL_PHONE": case "READ_PHONE_STATE": return "phone";
                default: return permission.Substring(permission.LastIndexOf('.') + 1);
            }
        }

        /// <summary>Shows a prompt per permission group not yet granted, then calls the activity's OnRequestPermissionsResult on the main thread.</summary>
        public static async void Request(Activity activity, string[] permissions, int requestCode)
        {
            // A prompt is shown for any permission string, even one the app never declares, which
            // Android would deny without asking; a denial is kept only in memory until Reset, and
            // only grants are written to the file.
            var results = new Permission[permissions.Length];
            var answers = new Dictionary<string, bool>();
            for (int i = 0; i < permissions.Length; i++)
            {
                var p = permissions[i];
                if (Check(p) == Permission.Granted) { results[i] = Permission.Granted; continue; }
                var group = Group(p);
                if (!answers.TryGetValue(group, out var allow))
                {
                    var names = permissions.Where(x => Group(x) == group && Check(x) != Permission.Granted);
                    var answer = await Droid.Dialog("Allow " + Droid.Label + " to use " + group + "?", string.Join(", ", names), "Deny", "Allow", "Deny");
                    allow = answer == "Allow";
                    answers[group] = allow;
                }
                results[i] = allow ? Permission.Granted : Permission.Denied;
                lock (denied)
                {
                    var granted = Granted();
                    if (allow) { granted.Add(p); denied.Remove(p); }
                    else denied.Add(p);
                    File.WriteAllText(FilePath, JsonConvert.SerializeObject(granted.OrderBy(x => x)));
                }
            }
            MainThread.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }
    }

    /// <summary>Notifications put in the shade; a tap sends their content intent (and removes an auto-cancel one).</summary>
    internal static class DeviceNotifications
    {
        public static void Show(int id, Notification notification)
        {
            // Only the title, text, content intent and auto-cancel flag are used; the
            // notification's other fields have no effect here, unlike on Android.
            Phone.Notify(id, notification.ContentTitle, notification.ContentText, () => MainThread.Post(() =>
            {
                if ((notification.Flags & NotificationFlags.AutoCancel) != 0) Phone.CancelNotification(id);
                notification.ContentIntent?.Send();
            }));
        }
    }
}
