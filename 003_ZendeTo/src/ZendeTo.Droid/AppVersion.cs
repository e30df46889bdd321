/*
 * Supplies Android device and app details to shared Xamarin.Forms code through the dependency
 * service. These are the app version name and code from the package manager, screen size in
 * density-independent units, manufacturer and model, SDK level and region country. It can also
 * open the store listing for this package and then end the process. Each property reads fresh
 * values from the application context on every get, and nothing is cached.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.Globalization;

using Android.Content;
using Android.Net;
using Android.OS;

using Xamarin.Forms;

#endregion


[assembly: Xamarin.Forms.Dependency(typeof(ZendeTo.Droid.AppVersion))]

namespace ZendeTo.Droid
{
    public class AppVersion : IAppVersion
    {
        public AppVersion()
        {
        }


        public string Version
        {
            get
            {
                var app = global::Android.App.Application.Context;
                // VersionName is the user-visible version string; the flags value 0 asks for no
                // extra package data.
                return app.PackageManager.GetPackageInfo(app.ApplicationContext.PackageName, 0).VersionName;
            }
        }


        public string Build
        {
            get
            {
                var app = global::Android.App.Application.Context;
                // VersionCode is the integer build number, returned here as text.
                return app.PackageManager.GetPackageInfo(app.ApplicationContext.PackageName, 0).VersionCode.ToString();
            }
        }


        /// <summary>
        /// Gets the device type
        /// </summary>
        /// <value>The type of the device.</value>
        public DeviceType GetDeviceType
        {
            get
            {
                return DeviceType.OtherAndroid;
            }
        }


        public double DeviceWidth
        {
            get
            {
                var act = global::Android.App.Application.Context;
                // Dividing pixels by density gives density-independent units, for example 1080
                // pixels at density 3 gives 360.
                var physicalSize = act.Resources.DisplayMetrics.WidthPixels / act.Resources.DisplayMetrics.Density;
                return physicalSize;
            }
        }


        public double DeviceHeight
        {
            get
            {
                var act = global::Android.App.Application.Context;
                var physicalSize = act.Resources.DisplayMetrics.HeightPixels / act.Resources.DisplayMetrics.Density;
                return physicalSize;
            }
        }

        public double PopupKeyboardSize
        {
            get
            {
                return 200;
            }
        }

        public string DeviceModel
        {
            get
            {
                string manufacturer = global::Android.OS.Build.Manufacturer;
                string model = global::Android.OS.Build.Model;
                // Avoids repeating the brand, so manufacturer "Acme" with model "Acme X1" gives
                // "Acme X1", while model "X1" gives "Acme X1" by joining the two.
                if (model.StartsWith(manufacturer))
                {
                    return model;
                }
                return manufacturer + " " + model;
            }
        }

        public string OSVersion
        {
            get
            {
                // Sdk is the API level as a string, not the release name.
                return global::Android.OS.Build.VERSION.Sdk;
            }
        }


        public string DeviceLocaleCountry
        {
            get
            {
                Logger.Log(LogLevel.Info, "XF Locale Country = " + RegionInfo.CurrentRegion.TwoLetterISORegionName);
                return RegionInfo.CurrentRegion.TwoLetterISORegionName;
            }
        }

        public void GotoAppStore(AppTypes appType, string url)
        {
            var context = global::Android.App.Application.Context;
            var appPackageName = context.ApplicationContext.PackageName;
            try
            {
                // Tries the market scheme first, which only resolves when a store app is installed
                // to handle it.
                Intent intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("market://details?id=" + appPackageName));
                // NewTask is required because the activity is started from the application context
                // rather than from an activity.
                intent.AddFlags(ActivityFlags.NewTask);
                context.StartActivity(intent);
            }
            catch (global::Android.Content.ActivityNotFoundException)
            {
                // If no activity handles the market scheme, falls back to the web listing for the
                // same package id.
                Intent intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + appPackageName));
                intent.AddFlags(ActivityFlags.NewTask);
                context.StartActivity(intent);
            }

            // Ends the app's own process after launching the store, whichever branch opened it.
            global::Android.OS.Process.KillProcess(global::Android.OS.Process.MyPid());
        }
    }
}
