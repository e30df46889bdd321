// Stands in for Android.Content (Context, Intent, IntentFilter, BroadcastReceiver, ComponentName, ContentResolver,
// ContentProviderOperation/Result), Android.Content.PM (permissions, package info) and Android.Content.Res
// (resources, assets). The work is done by the device (Platform.Droid): intents start the app's own activities and
// services or print the outside app they would open; broadcasts reach the receivers registered for their action.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Platform;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string AudioService = "audio";
        public const string PowerService = "power";
        public const string VibratorService = "vibrator";
        public const string TelecomService = "telecom";

        public Context() { }
        public Context(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual Context ApplicationContext => (Context)Droid.App ?? this;
        public virtual string PackageName => Droid.PackageName;
        public virtual PM.PackageManager PackageManager { get; } = new PM.PackageManager();
        public virtual Res.Resources Resources { get; } = new Res.Resources();
        public virtual Res.AssetManager Assets { get; } = new Res.AssetManager();
        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

        public virtual Java.Lang.Object GetSystemService(string name) => Droid.SystemService(name);

        public virtual void StartActivity(Intent intent) => Droid.StartActivity(this, intent, -1);
        public virtual ComponentName StartService(Intent service) => Droid.StartService(service);
        /// <summary>
        /// Starts it like StartService; Android also requires the service to call StartForeground
        /// soon after, which nothing here enforces.
        /// </summary>
        public virtual ComponentName StartForegroundService(Intent service) => Droid.StartService(service);

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Droid.RegisterReceiver(receiver, filter, false);
            // Always null here; Android returns the last sticky intent matching the filter, if
            // any.
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Droid.UnregisterReceiver(receiver, false);

        public virtual void SendBroadcast(Intent intent) => Droid.SendBroadcast(this, intent, false, false, null);

        /// <summary>
        /// Permission, handler and initial code, data and extras are ignored here, unlike Android's
        /// ordered broadcast.
        /// </summary>
        public virtual void SendOrderedBroadcast(Intent intent, string receiverPermission, BroadcastReceiver resultReceiver,
            Handler scheduler, Android.App.Result initialCode, string initialData, Bundle initialExtras)
            => Droid.SendBroadcast(this, intent, true, false, resultReceiver);

        public virtual PM.Permission CheckSelfPermission(string permission) => DevicePermissions.Check(permission);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        public ComponentName(Context context, Type type) : this(context?.PackageName ?? Droid.PackageName, type.FullName) { Type = type; }
        public string PackageName { get; }
        public string ClassName { get; }
        internal Type Type { get; }
        public string FlattenToString() => PackageName + "/" + ClassName;
        public override string ToString() => "ComponentInfo{" + FlattenToString() + "}";
    }

    [Flags]
    public enum ActivityFlags { SingleTop = 0x20000000, NewTask = 0x10000000, ClearTop = 0x04000000 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        Bundle extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }
        /// <summary>
        /// Categories are not copied, unlike Android's copy constructor.
        /// </summary>
        public Intent(Intent other)
        {
            Action = other.Action; Data = other.Data; Type = other.Type; Component = other.Component;
            Flags = other.Flags; Package = other.Package;
            if (other.extras != null) extras = new Bundle(other.extras);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ComponentName Component { get; set; }
        public ActivityFlags Flags { get; set; }
        public string Package { get; set; }
        public Bundle Extras => extras == null ? null : new Bundle(extras);
        internal Type ComponentType => Component?.Type;
        internal List<string> Categories { get; } = new List<string>();

        Bundle Ext => extras ?? (extras = new Bundle());

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetPackage(string packageName) { Package = packageName; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }

        public Intent PutExtra(string name, string value) { Ext.PutString(name, value); return this; }
        public Intent PutExtra(string name, int value) { Ext.PutInt(name, value); return this; }
        public Intent PutExtra(string name, long value) { Ext.Put(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { Ext.PutParcelable(name, value); return this; }
        public Intent PutExtras(Bundle bundle) { if (bundle != null) Ext.PutAll(bundle); return this; }

        public string GetStringExtra(string name) => extras?.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);
        public long GetLongExtra(string name, long defaultValue) => extras != null && extras.Get(name) is long l ? l : defaultValue;
        public Java.Lang.Object GetParcelableExtra(string name) => extras?.GetParcelable(name);

        public override string ToString()
            => "Intent { " + string.Join(" ", new[] { Action == null ? null : "act=" + Action, Data == null ? null : "dat=" + Data,
                   Type == null ? null : "typ=" + Type, Component == null ? null : "cmp=" + Component.FlattenToString() }.Where(s => s != null)) + " }";
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();
        public IntentFilter() { }
        public IntentFilter(string action) { actions.Add(action); }
        public int Priority { get; set; }
        public void AddAction(string action) => actions.Add(action);
        public bool HasAction(string action) => actions.Contains(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
    }

    public class ActivityNotFoundException : Java.Lang.Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// The sort order is dropped here; an Android provider would order the rows by it.
        /// </summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
            => DeviceContacts.Query(uri, projection, selection, selectionArgs);

        public ContentProviderResult[] ApplyBatch(string authority, IList<ContentProviderOperation> operations)
            => DeviceContacts.ApplyBatch(authority, operations);
    }

    public class ContentProviderResult : Java.Lang.Object
    {
        public ContentProviderResult(Android.Net.Uri uri) { Uri = uri; }
        public ContentProviderResult(int count) { Count = count; }
        public Android.Net.Uri Uri { get; }
        internal int Count { get; }
    }

    public class ContentProviderOperation : Java.Lang.Object
    {
        internal enum Kind { Insert, Update, Delete }
        internal Kind Type;
        internal Android.Net.Uri Uri;
        internal Dictionary<string, object> Values = new Dictionary<string, object>();
        internal Dictionary<string, int> BackReferences = new Dictionary<string, int>();
        internal string Selection;
        internal string[] SelectionArgs;

        public static Builder NewInsert(Android.Net.Uri uri) => new Builder(Kind.Insert, uri);
        public static Builder NewUpdate(Android.Net.Uri uri) => new Builder(Kind.Update, uri);
        public static Builder NewDelete(Android.Net.Uri uri) => new Builder(Kind.Delete, uri);

        public class Builder : Java.Lang.Object
        {
            readonly ContentProviderOperation op = new ContentProviderOperation();
            internal Builder(Kind kind, Android.Net.Uri uri) { op.Type = kind; op.Uri = uri; }
            /// <summary>
            /// Keeps the value as its string text, where Android's ContentValues keeps the typed
            /// object.
            /// </summary>
            public Builder WithValue(string key, Java.Lang.Object value) { op.Values[key] = value?.ToString(); return this; }
            public Builder WithValueBackReference(string key, int previousResult) { op.BackReferences[key] = previousResult; return this; }
            public Builder WithSelection(string selection, string[] selectionArgs) { op.Selection = selection; op.SelectionArgs = selectionArgs; return this; }
            public ContentProviderOperation Build() => op;
        }
    }
}

namespace Java.Lang
{
    public sealed class Integer : Object
    {
        readonly int value;
        public Integer(int value) { this.value = value; }
        public override string ToString() => value.ToString();
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }

    [Flags]
    public enum PackageInfoFlags { None = 0 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400, Keyboard = 0x10, KeyboardHidden = 0x20 }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>The app's package: its version is the app assembly's.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Ignores the package name and flags, always giving the app's own version, where
            // Android reports the named package or throws. Version 2.3.4 gives "2.3.4", code
            // 20304.
            var version = Droid.AppAssembly?.GetName().Version ?? new Version(1, 0);
            return new PackageInfo
            {
                VersionName = version.Major + "." + version.Minor + (version.Build > 0 ? "." + version.Build : ""),
                VersionCode = Math.Max(1, version.Major * 10000 + version.Minor * 100 + Math.Max(0, version.Build))
            };
        }

        public PackageInfo GetPackageInfo(string packageName, int flags) => GetPackageInfo(packageName, (PackageInfoFlags)flags);
    }
}

namespace Android.Content.Res
{
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Fixed at 1080 by 1920 and density 2.625, where Android reports the actual display.
        /// </summary>
        public int WidthPixels { get; } = 1080;
        public int HeightPixels { get; } = 1920;
        public float Density { get; } = 2.625f;
    }

    public class Resources : Java.Lang.Object
    {
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
    }

    public class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(string name) { Name = name; FileDescriptor = new Java.IO.FileDescriptor(name); }
        internal string Name { get; }
        public Java.IO.FileDescriptor FileDescriptor { get; }
        /// <summary>
        /// Always 0 here, and Close does nothing; Android gives the asset's offset and length
        /// within the APK.
        /// </summary>
        public long StartOffset => 0;
        public long Length => 0;
        public void Close() { }
    }

    /// <summary>The APK's assets: the app's Assets files, packed into the app assembly as resources.</summary>
    public class AssetManager : Java.Lang.Object
    {
        public AssetFileDescriptor OpenFd(string fileName)
        {
            var names = Droid.AppAssembly?.GetManifestResourceNames();
            // With no app assembly any name passes; Android throws for every missing asset.
            if (names != null && Array.IndexOf(names, fileName) < 0) throw new Java.IO.FileNotFoundException(fileName);
            return new AssetFileDescriptor(fileName);
        }
    }
}

namespace Java.IO
{
    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(string name) { Name = name; }
        internal string Name { get; }
    }
}
