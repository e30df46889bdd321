// Stands in for Android.Gms.Maps and Android.Gms.Maps.Model: the Google map a map renderer draws on. It keeps its
// markers and polylines (which the screen prints through the renderer's native view) and raises marker clicks,
// info-window clicks and map clicks when the screen's `tap` and `maptap` reach it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Gms.Maps.Model;
using Platform;

namespace Android.Gms.Maps
{
    /// <summary>
    /// Keeps markers, polylines and click handlers in memory so that the screen can list and tap
    /// them, and nothing is drawn.
    /// </summary>
    public interface IOnMapReadyCallback : Android.Runtime.IJavaObject
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class UiSettings : Java.Lang.Object
    {
        public bool ZoomControlsEnabled { get; set; } = true;
    }

    public class GoogleMap : Java.Lang.Object
    {
        public interface IOnMarkerClickListener : Android.Runtime.IJavaObject
        {
            bool OnMarkerClick(Marker marker);
        }

        public interface IInfoWindowAdapter : Android.Runtime.IJavaObject
        {
            Android.Views.View GetInfoContents(Marker marker);
            Android.Views.View GetInfoWindow(Marker marker);
        }

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(Marker marker) { Marker = marker; }
            public Marker Marker { get; }
            public bool Handled { get; set; }
        }

        public class InfoWindowClickEventArgs : EventArgs
        {
            public InfoWindowClickEventArgs(Marker marker) { Marker = marker; }
            public Marker Marker { get; }
        }

        public class MapClickEventArgs : EventArgs
        {
            public MapClickEventArgs(LatLng point) { Point = point; }
            public LatLng Point { get; }
        }

        internal readonly List<Marker> markers = new List<Marker>();
        internal readonly List<Polyline> polylines = new List<Polyline>();
        IOnMarkerClickListener markerListener;
        EventHandler<MarkerClickEventArgs> markerClick;
        IInfoWindowAdapter infoWindowAdapter;
        Marker infoWindowMarker;
        int nextId;

        public UiSettings UiSettings { get; } = new UiSettings();

        /// <summary>Marker clicks: an event handler or a listener (setting one replaces the other, as in Xamarin.Android).</summary>
        public event EventHandler<MarkerClickEventArgs> MarkerClick
        {
            add { markerListener = null; markerClick += value; }
            remove { markerClick -= value; }
        }

        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;
        public event EventHandler<MapClickEventArgs> MapClick;

        public void SetOnMarkerClickListener(IOnMarkerClickListener listener) { markerClick = null; markerListener = listener; }
        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => infoWindowAdapter = adapter;

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, "m" + nextId++, options);
            lock (markers) markers.Add(marker);
            return marker;
        }

        public Polyline AddPolyline(PolylineOptions options)
        {
            var line = new Polyline(options);
            lock (polylines) polylines.Add(line);
            return line;
        }

        internal void Remove(Marker marker)
        {
            lock (markers) markers.Remove(marker);
            if (infoWindowMarker == marker) infoWindowMarker = null;
        }

        internal void ShowInfoWindow(Marker marker)
        {
            infoWindowMarker = marker;
            // Both adapter methods are called and their views are dropped, while the real map
            // calls GetInfoContents only when GetInfoWindow returns null.
            infoWindowAdapter?.GetInfoWindow(marker);
            infoWindowAdapter?.GetInfoContents(marker);
        }

        static string Pos(LatLng p) => p == null ? "?" : p.Latitude.ToString("0.#####", CultureInfo.InvariantCulture) + "," + p.Longitude.ToString("0.#####", CultureInfo.InvariantCulture);

        // ---- what the screen sees and reaches (through the renderer's native view)

        internal IEnumerable<string> Describe() => DescribeLines().ToList();

        IEnumerable<string> DescribeLines()
        {
            List<Marker> ms;
            List<Polyline> ls;
            lock (markers) ms = markers.OrderBy(m => m.ZIndex).ToList();
            lock (polylines) ls = polylines.ToList();
            foreach (var m in ms)
                yield return "marker " + (m.Title ?? "(no title)") + " at " + Pos(m.Position) + (string.IsNullOrEmpty(m.Snippet) ? "" : " - " + m.Snippet);
            if (infoWindowMarker != null)
                yield return "info window: " + infoWindowMarker.Title + (string.IsNullOrEmpty(infoWindowMarker.Snippet) ? "" : " / " + infoWindowMarker.Snippet);
            foreach (var l in ls)
                yield return "route " + l.Points.Count + " points" + (l.Points.Count > 0 ? " " + Pos(l.Points[0]) + " -> " + Pos(l.Points[l.Points.Count - 1]) : "");
        }

        internal IEnumerable<KeyValuePair<string, Action>> Tappables() => TappableItems().ToList();

        IEnumerable<KeyValuePair<string, Action>> TappableItems()
        {
            List<Marker> ms;
            lock (markers) ms = markers.Where(m => m.Title != null).OrderBy(m => m.ZIndex).ToList();
            foreach (var m in ms)
            {
                var marker = m;
                yield return new KeyValuePair<string, Action>("marker " + marker.Title, () => ClickMarker(marker));
            }
            if (infoWindowMarker != null)
            {
                var marker = infoWindowMarker;
                yield return new KeyValuePair<string, Action>("info window " + marker.Title, () => InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(marker)));
            }
        }

        /// <summary>A tap on a marker: the listener or handlers decide; unhandled, the marker's info window opens.</summary>
        internal void ClickMarker(Marker marker)
        {
            bool handled = false;
            if (markerListener != null) handled = markerListener.OnMarkerClick(marker);
            else if (markerClick != null)
            {
                var e = new MarkerClickEventArgs(marker);
                markerClick(this, e);
                handled = e.Handled;
            }
            // An unhandled click only opens the info window, while the real map also moves the
            // camera to the marker.
            if (!handled && marker.Title != null) ShowInfoWindow(marker);
        }

        internal void ClickMap(double latitude, double longitude)
        {
            infoWindowMarker = null;
            MapClick?.Invoke(this, new MapClickEventArgs(new LatLng(latitude, longitude)));
        }
    }

    /// <summary>The map view; the map is handed to each callback once, on the main thread, after the caller returns.</summary>
    public class MapView : Android.Views.View
    {
        readonly GoogleMap map = new GoogleMap();
        readonly List<IOnMapReadyCallback> pending = new List<IOnMapReadyCallback>();
        readonly HashSet<IOnMapReadyCallback> served = new HashSet<IOnMapReadyCallback>();

        public MapView(Context context) : base(context) { }

        internal GoogleMap Map => map;

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            lock (pending)
            {
                if (served.Contains(callback) || pending.Contains(callback)) return;
                pending.Add(callback);
            }
            MainThread.Post(DeliverMap);
        }

        /// <summary>Hands the map to the callbacks waiting for it.</summary>
        internal void DeliverMap()
        {
            List<IOnMapReadyCallback> ready;
            lock (pending)
            {
                ready = pending.ToList();
                pending.Clear();
                foreach (var c in ready) served.Add(c);
            }
            foreach (var c in ready) c.OnMapReady(map);
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(string name) { Name = name; }
        internal string Name { get; }
    }

    public static class BitmapDescriptorFactory
    {
        /// <summary>
        /// Only a name is recorded and no bitmap is loaded.
        /// </summary>
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor("resource " + resourceId);
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public string Snippet { get; private set; }
        public BitmapDescriptor Icon { get; private set; }
        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
    }

    public class Marker : Java.Lang.Object
    {
        readonly GoogleMap map;

        internal Marker(GoogleMap map, string id, MarkerOptions options)
        {
            this.map = map;
            Id = id;
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
            Icon = options.Icon;
        }

        public string Id { get; }
        public LatLng Position { get; set; }
        public string Title { get; set; }
        public string Snippet { get; set; }
        public float ZIndex { get; set; }
        internal BitmapDescriptor Icon { get; }

        /// <summary>
        /// The anchor is ignored, while the real marker moves its icon's anchor point.
        /// </summary>
        public void SetAnchor(float u, float v) { }
        public void Remove() => map.Remove(this);
    }

    public class PolylineOptions : Java.Lang.Object
    {
        internal readonly List<LatLng> Points = new List<LatLng>();
        internal int Color = unchecked((int)0xFF000000);
        public PolylineOptions Add(LatLng point) { Points.Add(point); return this; }
        public PolylineOptions InvokeColor(int color) { Color = color; return this; }
    }

    public class Polyline : Java.Lang.Object
    {
        internal Polyline(PolylineOptions options) { Points = options.Points.ToList(); Color = options.Color; }
        internal IList<LatLng> Points { get; }
        internal int Color { get; }
    }
}
