// Stands in for Microsoft.AppCenter (Start), Microsoft.AppCenter.Analytics (TrackEvent) and Microsoft.AppCenter.Crashes:
// nothing is sent anywhere; once started with Analytics, tracked events are printed.
using System;
using System.Collections.Generic;
using System.Linq;
using Platform;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// Start ignores the app secret, which the real SDK uses to identify the app, and only records
    /// the started services.
    /// </summary>
    public static class AppCenter
    {
        internal static readonly HashSet<Type> Services = new HashSet<Type>();

        public static void Start(string appSecret, params Type[] services)
        {
            lock (Services) foreach (var s in services) Services.Add(s);
            Phone.Print("AppCenter started with " + string.Join(", ", services.Select(s => s.Name)));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (AppCenter.Services) if (!AppCenter.Services.Contains(typeof(Analytics))) return;
            Phone.Print("analytics: " + name + (properties == null ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value))));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes { }
}
