// Stands in for Android.OS: Bundle, Build, Process, Environment, Parcel/IParcelable, Handler/Looper/Message,
// PowerManager wake locks and the Vibrator (they keep state and print; nothing vibrates).
using System;
using System.Collections.Generic;
using Android.Runtime;
using Platform;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle() { }
        public Bundle(Bundle other) { if (other != null) foreach (var kv in other.values) values[kv.Key] = kv.Value; }

        internal object Get(string key) => key != null && values.TryGetValue(key, out var v) ? v : null;
        internal void Put(string key, object value) => values[key] = value;

        public bool ContainsKey(string key) => values.ContainsKey(key);
        public void PutAll(Bundle other) { foreach (var kv in other.values) values[kv.Key] = kv.Value; }

        public void PutString(string key, string value) => values[key] = value;
        public void PutInt(string key, int value) => values[key] = value;
        public void PutDouble(string key, double value) => values[key] = value;
        public void PutDoubleArray(string key, double[] value) => values[key] = value;
        public void PutStringArray(string key, string[] value) => values[key] = value;
        public void PutParcelable(string key, IParcelable value) => values[key] = value;

        public string GetString(string key) => Get(key) as string;
        public int GetInt(string key) => GetInt(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key) is int i ? i : defaultValue;
        public Java.Lang.Object GetParcelable(string key) => Get(key) as Java.Lang.Object;
    }

    public enum ParcelableWriteFlags { None = 0, ReturnValue = 1 }

    public interface IParcelable : IJavaObject
    {
        int DescribeContents();
        void WriteToParcel(Parcel dest, ParcelableWriteFlags flags);
    }

    public interface IParcelableCreator : IJavaObject
    {
        Java.Lang.Object CreateFromParcel(Parcel source);
        Java.Lang.Object[] NewArray(int size);
    }

    /// <summary>A parcel: values written in order and read back in the same order.</summary>
    public class Parcel : Java.Lang.Object
    {
        readonly List<object> items = new List<object>();
        int position;
        public void WriteString(string value) => items.Add(value);
        public string ReadString() => position < items.Count ? items[position++] as string : null;
    }

    public enum BuildVersionCodes { Lollipop = 21, M = 23, N = 24, O = 26, P = 28 }

    public static class Build
    {
        /// <summary>
        /// Fixed values, the same on every host, unlike Android, which reports the device's own.
        /// </summary>
        public static string Manufacturer => "Samsung";
        public static string Model => "SM-A105F";

        public static class VERSION
        {
            /// <summary>
            /// Fixed at P (28), so version checks such as SdkInt &gt;= BuildVersionCodes.O always
            /// pass here; Android reports the device's level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
            public static string Sdk => ((int)SdkInt).ToString();
        }
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        /// <summary>Android would kill the app's process; the device prints it and lets the host carry on.</summary>
        public static void KillProcess(int pid) => Phone.Print("kill process " + pid);
    }

    public static class Environment
    {
        /// <summary>The shared storage: the device's folder.</summary>
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Phone.Folder);
    }

    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    public class Message : Java.Lang.Object { }

    /// <summary>A handler on the main looper: posted work runs on the phone's main thread.</summary>
    public class Handler : Java.Lang.Object
    {
        public interface ICallback : IJavaObject
        {
            bool HandleMessage(Message msg);
        }

        /// <summary>
        /// The looper is ignored and Post always queues on the phone's main thread, whereas Android
        /// runs posted work on the given looper's thread.
        /// </summary>
        public Handler(Looper looper) { }

        public bool Post(Action action) { MainThread.Post(action); return true; }
    }

    [Flags]
    public enum WakeLockFlags { Partial = 1, Full = 26, AcquireCausesWakeup = 0x10000000 }

    public interface IBinder : IJavaObject { }

    public class Binder : Java.Lang.Object, IBinder { }

    public class PowerManager : Java.Lang.Object
    {
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(levelAndFlags, tag);

        public class WakeLock : Java.Lang.Object
        {
            readonly WakeLockFlags flags;
            readonly string tag;
            int count;

            internal WakeLock(WakeLockFlags flags, string tag) { this.flags = flags; this.tag = tag; }

            /// <summary>Held until the timeout passes.</summary>
            public void Acquire(long timeout)
            {
                lock (this) count++;
                Phone.Print("wake lock acquired (" + flags + ") for " + timeout / 1000 + " s");
                System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(timeout)).ContinueWith(_ =>
                {
                    lock (this) count--;
                    Phone.Print("wake lock released");
                });
            }
        }
    }

    public class Vibrator : Java.Lang.Object
    {
        public void Vibrate(long milliseconds) => Phone.Print("vibrate " + milliseconds + " ms");
    }
}
