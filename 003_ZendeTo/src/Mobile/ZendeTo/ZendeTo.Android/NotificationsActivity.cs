/*
 * Android activity that sets no content view; it only logs when it is constructed and when
 * OnCreate runs.
 */
namespace ZendeTo.Droid
{
    using Android.App;
    using Android.Content;
    using Android.Graphics.Drawables;
    using Android.OS;
    using Android.Support.V4.App;
    using Android.Widget;

    public class NotificationsActivity : Android.App.Activity
    {
        public NotificationsActivity()
        {
            Logger.Log(LogLevel.Info, "Creating Notifications Activity");
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The base call must come first, because Android throws if an OnCreate override skips
            // it.
            base.OnCreate(savedInstanceState);

            Logger.Log(LogLevel.Info, "OnCreating Notifications Activity");
        }
    }
}
