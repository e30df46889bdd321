// Stands in for Xamarin.Forms.Maps.Android.MapRenderer (Xamarin.Forms.Maps' Android renderer): a MapView whose
// GoogleMap draws the Map's pins as markers (through CreateMarker) and what the app's renderer adds; its native view
// lets the screen print the markers and routes and reach marker, info-window and map taps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Platform;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback
    {
        readonly Dictionary<Pin, Marker> pinMarkers = new Dictionary<Pin, Marker>();

        public MapRenderer(global::Android.Content.Context context) : base(context) { }

        protected GoogleMap NativeMap { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
                ((INotifyCollectionChanged)e.OldElement.Pins).CollectionChanged -= PinsChanged;
            if (e.NewElement != null)
            {
                if (Control == null) SetNativeControl(new MapView(Context));
                ((INotifyCollectionChanged)e.NewElement.Pins).CollectionChanged += PinsChanged;
                Control.GetMapAsync(this);
            }
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap map) => OnMapReady(map);

        /// <summary>
        /// Only zoom controls, taps and pins are set up here; Xamarin.Forms' renderer also applies
        /// the Map's map type, user location and scroll setting at this point and moves the camera
        /// to the map's last region.
        /// </summary>
        protected virtual void OnMapReady(GoogleMap map)
        {
            NativeMap = map;
            map.UiSettings.ZoomControlsEnabled = Element?.HasZoomEnabled ?? true;
            map.MarkerClick += (s, e) => e.Handled = false;
            map.InfoWindowClick += (s, e) => PinOf(e.Marker)?.SendTap();
            if (Element != null) AddPins(Element.Pins.ToList());
        }

        protected virtual MarkerOptions CreateMarker(Pin pin)
            => new MarkerOptions().SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude)).SetTitle(pin.Label).SetSnippet(pin.Address);

        Pin PinOf(Marker marker) => pinMarkers.FirstOrDefault(p => p.Value.Id == marker.Id).Key;

        void AddPins(IList pins)
        {
            if (NativeMap == null) return;
            foreach (Pin pin in pins)
            {
                if (pinMarkers.ContainsKey(pin)) continue;
                var marker = NativeMap.AddMarker(CreateMarker(pin));
                pin.Id = marker.Id;
                pinMarkers[pin] = marker;
                pin.PropertyChanged += PinPropertyChanged;
            }
        }

        void RemovePins(IList pins)
        {
            foreach (Pin pin in pins)
            {
                if (!pinMarkers.TryGetValue(pin, out var marker)) continue;
                pin.PropertyChanged -= PinPropertyChanged;
                marker.Remove();
                pinMarkers.Remove(pin);
            }
        }

        void PinsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add: AddPins(e.NewItems); break;
                case NotifyCollectionChangedAction.Remove: RemovePins(e.OldItems); break;
                case NotifyCollectionChangedAction.Replace: RemovePins(e.OldItems); AddPins(e.NewItems); break;
                case NotifyCollectionChangedAction.Reset:
                    RemovePins(pinMarkers.Keys.ToList());
                    if (Element != null) AddPins(Element.Pins.ToList());
                    break;
            }
        }

        void PinPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var pin = (Pin)sender;
            if (!pinMarkers.TryGetValue(pin, out var marker)) return;
            if (e.PropertyName == Pin.LabelProperty.PropertyName) marker.Title = pin.Label;
            else if (e.PropertyName == Pin.AddressProperty.PropertyName) marker.Snippet = pin.Address;
            else if (e.PropertyName == Pin.PositionProperty.PropertyName) marker.Position = new LatLng(pin.Position.Latitude, pin.Position.Longitude);
        }

        /// <summary>Hands the map to whoever asked for it while the renderer was being set up.</summary>
        internal void DeliverMap() => Control?.DeliverMap();

        internal override INativeView NativeView => new MapNativeView(this);

        class MapNativeView : INativeView
        {
            readonly MapRenderer renderer;
            public MapNativeView(MapRenderer renderer) { this.renderer = renderer; }
            GoogleMap Map => renderer.Control?.Map;
            public IEnumerable<string> Describe() => Map?.Describe() ?? Enumerable.Empty<string>();
            public IEnumerable<KeyValuePair<string, Action>> Tappables() => Map?.Tappables() ?? Enumerable.Empty<KeyValuePair<string, Action>>();

            public bool MapTap(double latitude, double longitude)
            {
                if (Map == null) return false;
                Map.ClickMap(latitude, longitude);
                return true;
            }
        }
    }
}
