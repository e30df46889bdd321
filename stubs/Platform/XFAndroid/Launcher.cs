// The phone's launcher, which no outside package gives here: starts the app's process and its launch activity the
// way Android does (Application created first, then the activity with its launch Intent, OnCreate/OnStart/OnResume),
// runs the activity lifecycle on `sleep`/`resume`, and starts Firebase for the app.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;

namespace Platform
{
    public static class Launcher
    {
        static bool subscribed;

        /// <summary>Launches the app's activity (call on the main thread). The Intent carries the string extra "app"
        /// (customer, driver or be).</summary>
        public static Activity Launch(Type activityType, string app)
        {
            if (Droid.App != null) Droid.Reset();
            Phone.AppName = app;
            Droid.AppAssembly = activityType.Assembly;
            Droid.Label = activityType.GetCustomAttribute<ActivityAttribute>()?.Label ?? "ZendeTo";
            if (!subscribed)
            {
                subscribed = true;
                Phone.Sleeping += Droid.OnSleeping;
            }

            var appType = Droid.AppTypes().FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null && typeof(Application).IsAssignableFrom(t))
                ?? Droid.FindSubclass(typeof(Application));
            Droid.App = appType != null ? (Application)Droid.Create(appType) : new Application();
            Droid.App.OnCreate();
            Xamarin.Forms.Platform.Android.Renderers.Install();

            var intent = new Intent(Droid.App, activityType).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher)
                .AddFlags(ActivityFlags.NewTask).PutExtra("app", app);
            var activity = Droid.Launch(activityType, intent, null, -1);
            DeviceFirebase.Start();
            return activity;
        }
    }
}
