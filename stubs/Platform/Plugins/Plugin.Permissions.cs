// Stands in for Plugin.Permissions (PermissionsImplementation) and Plugin.Permissions.Abstractions
// (Permission, PermissionStatus): requests go through the current activity's RequestPermissions (the device's prompt)
// and complete when the app forwards OnRequestPermissionsResult to PermissionsImplementation.Current.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Platform;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Camera, Storage }
    /// <summary>
    /// This stub has only Denied and Granted. The plugin's PermissionStatus also has Disabled,
    /// Restricted and Unknown, and its Permission enum has many more members than Camera and
    /// Storage.
    /// </summary>
    public enum PermissionStatus { Denied, Granted }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        readonly object sync = new object();
        TaskCompletionSource<Dictionary<Permission, PermissionStatus>> pending;
        Permission[] asked;
        const int RequestCode = 25;

        internal static string[] AndroidNames(Permission p)
        {
            return p == Permission.Camera ? new[] { Android.Manifest.Permission.Camera }
                : new[] { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage };
        }

        static PermissionStatus Status(Permission p)
            => AndroidNames(p).All(n => DevicePermissions.Check(n) == Android.Content.PM.Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied;

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var missing = permissions.Where(p => Status(p) != PermissionStatus.Granted).ToArray();
            var activity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity ?? Droid.Top;
            if (missing.Length == 0 || activity == null)
                return Task.FromResult(permissions.ToDictionary(p => p, Status));
            lock (sync)
            {
                if (pending != null) return pending.Task;
                pending = new TaskCompletionSource<Dictionary<Permission, PermissionStatus>>();
                asked = permissions;
            }
            var names = missing.SelectMany(AndroidNames).Distinct().ToArray();
            activity.RunOnUiThread(() => activity.RequestPermissions(names, RequestCode));
            return pending.Task;
        }

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            TaskCompletionSource<Dictionary<Permission, PermissionStatus>> done;
            lock (sync)
            {
                if (requestCode != RequestCode || pending == null) return;
                done = pending;
                pending = null;
            }
            done.SetResult(asked.ToDictionary(p => p, Status));
        }
    }
}
