// The phone itself, which no outside package gives here: its main thread, its settings and device folder,
// its GPS, and the system dialogs and notifications that the device stand-ins put on the text screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Platform
{
    /// <summary>The app's main (UI) thread: a queue that the screen runs, with its SynchronizationContext.</summary>
    public static class MainThread
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static int threadId = -1;
        static readonly MainContext context = new MainContext();

        public static SynchronizationContext Context => context;
        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == threadId;

        /// <summary>Makes the calling thread the main thread.</summary>
        public static void Install()
        {
            threadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(context);
        }

        public static void Post(Action action) => queue.Add(action);

        /// <summary>Runs queued work until nothing was queued for half a second, ten seconds at most.</summary>
        public static void RunUntilIdle() => Run(TimeSpan.FromSeconds(10), TimeSpan.FromMilliseconds(500));

        /// <summary>Runs queued work for the given time.</summary>
        public static void RunFor(TimeSpan time) => Run(time, TimeSpan.MaxValue);

        static void Run(TimeSpan max, TimeSpan quiet)
        {
            var end = DateTime.UtcNow + max;
            var lastWork = DateTime.UtcNow;
            while (true)
            {
                var now = DateTime.UtcNow;
                if (now >= end || (quiet != TimeSpan.MaxValue && now - lastWork >= quiet))
                    return;
                var wait = end - now;
                if (quiet != TimeSpan.MaxValue && quiet - (now - lastWork) < wait)
                    wait = quiet - (now - lastWork);
                if (queue.TryTake(out var action, wait))
                {
                    try { action(); }
                    catch (Exception e) { Phone.Print("exception on the main thread: " + e); }
                    lastWork = DateTime.UtcNow;
                }
            }
        }

        class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) d(state);
                else
                {
                    using var done = new ManualResetEventSlim();
                    queue.Add(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }
            /// <summary>
            /// SynchronizationContext's own CreateCopy gives a new plain context that posts to the
            /// thread pool. Returning this keeps copies posting to the main queue.
            /// </summary>
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>A system dialog on the screen (permission prompt, contact picker, gallery), answered with `answer`.</summary>
    public class SystemDialog
    {
        public string Title;
        public string Message;
        public List<string> Buttons = new List<string>();
        /// <summary>The answer `back` gives (an alert's cancel button); null when back answers null.</summary>
        public string Cancel;
        /// <summary>An action sheet (buttons only) rather than an alert or system dialog.</summary>
        public bool IsActionSheet;
        /// <summary>The value typed with `answer text | value` (a prompt).</summary>
        public string Value;
        public TaskCompletionSource<string> Answer = new TaskCompletionSource<string>();
    }

    /// <summary>A notification in the shade; `notification n` runs its tap.</summary>
    public class ShadeNotification
    {
        public int Id;
        public string Title;
        public string Text;
        public Action Tap;
    }

    /// <summary>What a native view (a renderer's Android view) drew, for the screen to print and reach.</summary>
    public interface INativeView
    {
        /// <summary>Lines the native view draws (markers, routes ...).</summary>
        IEnumerable<string> Describe();
        /// <summary>The native view's own tappable things (markers), each with its label.</summary>
        IEnumerable<KeyValuePair<string, Action>> Tappables();
        /// <summary>A tap on the native map at a position; false when the view is no map.</summary>
        bool MapTap(double latitude, double longitude);
    }

    /// <summary>The device: settings, folder, GPS, system dialogs, the notification shade and what it prints.</summary>
    public static class Phone
    {
        /// <summary>The app chosen at launch: customer, driver or be.</summary>
        public static string AppName = "customer";

        /// <summary>The backend's address (ZENDETO_BACKEND_URL), ending with a slash.</summary>
        public static string BackendUrl
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("ZENDETO_BACKEND_URL");
                if (string.IsNullOrEmpty(url)) url = "http://127.0.0.1:5080/";
                return url.EndsWith("/") ? url : url + "/";
            }
        }

        /// <summary>The device's folder (ZENDETO_DEVICE_DIR, else device-data/&lt;app&gt;), created on first use.</summary>
        public static string Folder
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("ZENDETO_DEVICE_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine("device-data", AppName);
                dir = Path.GetFullPath(dir);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        static double latitude = 14.6937, longitude = -17.4441;
        public static double Latitude => latitude;
        public static double Longitude => longitude;
        /// <summary>Raised (on the caller's thread) when `gps` moves the device.</summary>
        public static event Action<double, double> PositionChanged;

        public static void SetPosition(double lat, double lng)
        {
            latitude = lat;
            longitude = lng;
            PositionChanged?.Invoke(lat, lng);
        }

        /// <summary>What the device does that has no picture (sounds, vibration, intents to other apps); the screen prints it.</summary>
        public static TextWriter Output = Console.Out;
        public static void Print(string line)
        {
            lock (Output) Output.WriteLine("[device] " + line);
        }

        /// <summary>Open system dialogs, the newest last.</summary>
        public static readonly List<SystemDialog> Dialogs = new List<SystemDialog>();

        public static Task<string> ShowDialog(string title, string message, params string[] buttons)
        {
            var dialog = new SystemDialog { Title = title, Message = message };
            dialog.Buttons.AddRange(buttons);
            return ShowDialog(dialog);
        }

        /// <summary>Puts a dialog on top of the screen; its task completes with the answer.</summary>
        public static Task<string> ShowDialog(SystemDialog dialog)
        {
            lock (Dialogs) Dialogs.Add(dialog);
            dialog.Answer.Task.ContinueWith(_ => { lock (Dialogs) Dialogs.Remove(dialog); });
            return dialog.Answer.Task;
        }

        /// <summary>The notification shade.</summary>
        public static readonly List<ShadeNotification> Notifications = new List<ShadeNotification>();

        public static void Notify(int id, string title, string text, Action tap)
        {
            lock (Notifications)
            {
                Notifications.RemoveAll(n => n.Id == id);
                Notifications.Add(new ShadeNotification { Id = id, Title = title, Text = text, Tap = tap });
            }
        }

        public static void CancelNotification(int id)
        {
            lock (Notifications) Notifications.RemoveAll(n => n.Id == id);
        }

        /// <summary>Set by the Android platform stand-in: the native view an exported renderer made for an element, or null.</summary>
        public static Func<object, INativeView> NativeViewFor = _ => null;

        /// <summary>Raised by the screen for `sleep` and `resume`; the Android platform stand-in runs the activity's lifecycle.</summary>
        public static event Action<bool> Sleeping;
        /// <summary>The app is in the background: the screen shows the home screen and its shade.</summary>
        public static bool Asleep { get; private set; }
        public static void SetSleeping(bool sleeping)
        {
            Asleep = sleeping;
            Sleeping?.Invoke(sleeping);
        }
    }
}
