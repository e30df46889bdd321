// Stands in for Xamarin.FormsBook.Toolkit (Toolkit.Init, Maps.Toolkit.Init) and Xamarin.FormsBook.Platform
// (GeographicLocation; Platform.Android.Toolkit with Init and the Activity the app hands it).
namespace Xamarin.FormsBook.Toolkit
{
    public static class Toolkit
    {
        public static bool IsInitialized { get; private set; }
        public static void Init() => IsInitialized = true;
    }
}

namespace Xamarin.FormsBook.Toolkit.Maps
{
    public static class Toolkit
    {
        public static bool IsInitialized { get; private set; }
        public static void Init() => IsInitialized = true;
    }
}

namespace Xamarin.FormsBook.Platform
{
    public class GeographicLocation
    {
        public GeographicLocation(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
    }
}

namespace Xamarin.FormsBook.Platform.Android
{
    public static class Toolkit
    {
        public static global::Android.App.Activity Activity { get; private set; }
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) => Activity = activity;
    }
}
