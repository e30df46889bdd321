/*
 * Checks and requests Android runtime permissions by category: phone, contacts, or the recording,
 * camera and storage set labelled SIP. Both static methods act through the activity held by the
 * Xamarin.FormsBook Toolkit, so that activity must be set before either method runs.
 * RequestPermissions first asks PermissionGranted and prompts only when a check fails. The user's
 * answer arrives asynchronously on the activity, not as a return value.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Graphics;
using Android.Locations;
using Java.IO;
using Org.Json;
using System.Net.Http;

using ZendeTo;

using ZendeTo.Droid;

namespace ZendeTo.Droid
{
    public class Permissions
    {
        public Permissions()
        {
        }

        public static void RequestPermissions(PermissionCategories permission)
        {
            if (!PermissionGranted(permission))
            {
                Activity activity = Xamarin.FormsBook.Platform.Android.Toolkit.Activity;
                switch (permission)
                {
                    case PermissionCategories.Phone:
                        // Each request passes a PermissionCategories value as its request code, so
                        // the activity's result callback can tell requests apart.
                        activity.RequestPermissions(new string[] { Android.Manifest.Permission.CallPhone }, (int)PermissionCategories.Phone);
                        break;
                    case PermissionCategories.Contacts:
                        // Both contact permissions are requested together even if only one was
                        // missing; Android grants the one already held without asking again.
                        activity.RequestPermissions(new string[] { Android.Manifest.Permission.ReadContacts, Android.Manifest.Permission.WriteContacts }, (int)PermissionCategories.Contacts);
                        break;
                    case PermissionCategories.SIP:
                        activity.RequestPermissions(new string[] { Android.Manifest.Permission.RecordAudio, Android.Manifest.Permission.Camera, Android.Manifest.Permission.WriteExternalStorage }, (int)PermissionCategories.CameraAndPhotos);
                        break;
                }
            }
        }

        public static bool PermissionGranted(PermissionCategories permission)
        {
            Activity activity = Xamarin.FormsBook.Platform.Android.Toolkit.Activity;
            switch (permission)
            {
                case PermissionCategories.Phone:
                    return ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.CallPhone) == Android.Content.PM.Permission.Granted;
                case PermissionCategories.Contacts:
                    // Contacts counts as granted only when read and write are both granted, so
                    // denying either one makes RequestPermissions prompt again.
                    return ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.ReadContacts) == Android.Content.PM.Permission.Granted
                        && ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.WriteContacts) == Android.Content.PM.Permission.Granted;
                case PermissionCategories.SIP:
                    return ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.RecordAudio) == Android.Content.PM.Permission.Granted
                        && ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.Camera) == Android.Content.PM.Permission.Granted
                        && ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.WriteExternalStorage) == Android.Content.PM.Permission.Granted;
                // Any other category reports false, which lets RequestPermissions reach its
                // switch, where it matches no case and requests nothing.
                default:
                    return false;
            }
        }
    }
}
