/*
 * Android renderer for TaxiMap that mirrors the map's observable TaxiPins collection onto Google
 * Map markers and keeps them in step through collection and per-pin PropertyChanged events. Each
 * marker is linked to its pin by writing the native marker Id into pin.Id, and every later lookup
 * compares against that Id. Work that arrives before OnMapReady is replayed there: pending pins
 * are added and a requested route is raised again. Marker taps go through OnMarkerClick, which
 * tracks one selected pin, lifts it in z-order, keeps a background marker under it and reports
 * selection changes to the forms map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ZendeTo.TaxiMap), typeof(ZendeTo.Droid.TaxiMapRenderer))]

namespace ZendeTo.Droid
{
    public class TaxiMapRenderer : MapRenderer, GoogleMap.IOnMarkerClickListener
    {
        /// <summary>
        /// Points at the same collection as formsMap.TaxiPins; OnElementChanged sets it, and both
        /// the click handlers and OnMapReady read it.
        /// </summary>
        ObservableCollection<TaxiPin> customPins;
        TaxiMap formsMap;
        /// <summary>
        /// Native markers created by this renderer. It stays null until the first AddPins call with
        /// a ready map, and a Reset sets it back to null.
        /// </summary>
        List<Marker> Markers;

        /// <summary>
        /// The pin currently highlighted by OnMarkerClick; null until the first tap on a known pin.
        /// </summary>
        TaxiPin SelectedPin;
        /// <summary>
        /// A second marker created lazily on first selection, kept at z-index 998 just under the
        /// selected marker's 999 and moved to follow it.
        /// </summary>
        Marker SelectBackgroundMarker;

        public TaxiMapRenderer(Context context) : base(context)
        {

        }

        private void FormsMap_PinsUpdated()
        {
            Logger.Log(LogLevel.Info, "Updating Native Pin Locations iOS");
            customPins = formsMap.TaxiPins;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            
            // Detaches from the previous element's collection and pins so events from an old map
            // no longer reach this renderer.
            if (e.OldElement != null)
            {
                customPins.CollectionChanged -= OnCollectionChanged;

                foreach (TaxiPin pin in customPins)
                {
                    pin.PropertyChanged -= PinOnPropertyChanged;
                }
            }
            
            if (e.NewElement != null) {
                formsMap = (TaxiMap) e.NewElement;
                customPins = formsMap.TaxiPins;

                // The map loads asynchronously and OnMapReady runs later, so NativeMap may still
                // be null when collection events arrive.
                Control.GetMapAsync(this);
                
                customPins.CollectionChanged += OnCollectionChanged;

                foreach (TaxiPin pin in customPins)
                {
                    pin.PropertyChanged -= PinOnPropertyChanged;
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == TaxiMap.DrawRouteProperty.PropertyName)
            {

                Logger.Log(LogLevel.Info, "Draw Route Property Changed");
                // A route is drawn only once the native map exists; otherwise OnMapReady raises
                // this same property change again.
                if (formsMap.DrawRoute && NativeMap != null)
                {
                    // The polyline is fetched off the UI thread, and the drawing is sent back to
                    // the main thread because the native map must be touched there.
                    Task.Run(async () =>
                    {
                        var points = await formsMap.GetPolyline(formsMap.Source, formsMap.Destination);
                        Device.BeginInvokeOnMainThread(() => { DrawRoute(points); });
                    });
                    
                }
            }
        }

        /// <summary>
        /// Adds one polyline joining the positions in order, using a fixed colour; earlier routes
        /// stay on the map.
        /// </summary>
        public void DrawRoute(List<Position> positions)
        {
            PolylineOptions polylineOptions = new PolylineOptions();

            polylineOptions.InvokeColor(0x66FF0000);
        
            foreach (var position in positions)
            {
                polylineOptions.Add(new LatLng(position.Latitude, position.Longitude));
            }

            NativeMap.AddPolyline(polylineOptions);
        }
        
        /// <summary>
        /// Replace is handled as a remove of the old items followed by an add of the new ones, so
        /// markers and handlers stay balanced.
        /// </summary>
        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs) {
            switch (notifyCollectionChangedEventArgs.Action) {
                case NotifyCollectionChangedAction.Add:
                    AddPins(notifyCollectionChangedEventArgs.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemovePins(notifyCollectionChangedEventArgs.OldItems);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    RemovePins(notifyCollectionChangedEventArgs.OldItems);
                    AddPins(notifyCollectionChangedEventArgs.NewItems);
                    break;
                // Reset carries no item lists, so every marker is removed and the list is rebuilt
                // from the element's current pins.
                case NotifyCollectionChangedAction.Reset: 
                    Markers?.ForEach(m => { m.Remove(); });
                    Markers = null;

                    AddPins((IList) Element.Pins);
                    break;
            }
        } // OnCollectionChanged

        /// <summary>
        /// Skipped while the map is not ready; OnMapReady later adds the whole collection. Pins
        /// that already have a marker are dropped by the null filter, so repeated calls do not
        /// duplicate markers.
        /// </summary>
        void AddPins(IList pins) {
            var map = NativeMap;
            if (map == null) return;

            // Created here so that GetMarker, which runs inside the Select below, always has a
            // list to search.
            if (Markers == null) Markers = new List<Marker>();

            Markers.AddRange(
                pins.Cast<TaxiPin>()
                    .Select(p => {
                        Logger.Log(LogLevel.Info, "**** Adding Marker ***");
                        var pin = (Pin) p;

                        // Check if a marker already exists in the collection for this pin
                        if (GetMarker(p) != null) {
                            Logger.Log(LogLevel.Info, "** Marker already exists **");
                            return null;
                        }

                        var markerOptions = CreateMarker(pin);
                        var marker = map.AddMarker(markerOptions);
                        // A centre anchor places the icon's middle on the coordinate, which also
                        // lines it up with the selection background marker.
                        marker.SetAnchor(0.5f, 0.5f);

                        pin.PropertyChanged += PinOnPropertyChanged;

                        // This Id is the link used by GetMarker, RemovePins, PinOnPropertyChanged
                        // and both click handlers.
                        pin.Id = marker.Id;
                        return marker;
                    })
                    .Where(m => m != null)
            );
        }
        
        private void RemovePins(IList pins) {
            var map = NativeMap;
            if (map == null) return;
            // With no markers list, no marker was ever created, so there is nothing to remove.
            if (Markers == null) return;

            foreach (Pin p in pins) {
                p.PropertyChanged -= PinOnPropertyChanged;

                // Pins whose Id does not match any marker are skipped and only lose their property
                // handler.
                var marker = Markers.FirstOrDefault(m => m.Id == (string) p.Id);
                if (marker != null) {
                    marker.Remove();
                    Markers.Remove(marker);
                }
            }
        }
        
        /// <summary>
        /// Copies label, address or position changes onto the pin's marker; pins without a marker
        /// are ignored.
        /// </summary>
        void PinOnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            var pin = (TaxiPin) sender;

            var marker = Markers.FirstOrDefault(m => m.Id == (string) pin.Id);
            if (marker == null) {
                return;
            }

            if (e.PropertyName == Pin.LabelProperty.PropertyName) {
                marker.Title = pin.Label;
            } else if (e.PropertyName == Pin.AddressProperty.PropertyName) {
                marker.Snippet = pin.Address;
            } else if (e.PropertyName == Pin.PositionProperty.PropertyName) {
                marker.Position = new LatLng(pin.Position.Latitude, pin.Position.Longitude);

                // Moves the background marker with the selected pin so the highlight follows a
                // taxi as it drives.
                if (pin == SelectedPin)
                {
                    SelectBackgroundMarker.Position = new LatLng(pin.Position.Latitude, pin.Position.Longitude);
                }
                     
                Logger.Log(LogLevel.Info, $"Marker Position Changed ({pin.Position.Latitude},{pin.Position.Longitude})");

            }
        }

        /// <summary>
        /// Runs once the native map exists. It wires up the click handlers and then replays any
        /// pins and route request that arrived earlier.
        /// </summary>
        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);
            map.UiSettings.ZoomControlsEnabled = false;
            
            // Setup event handler for when the info window is click (needed for Android only)
            NativeMap.InfoWindowClick += MapOnMarkerClick;

            NativeMap.SetOnMarkerClickListener(this);

            // Pins added and a route asked for before the map was ready
            AddPins(customPins);
            // Raises the route property change again, because the earlier change was ignored while
            // NativeMap was null.
            if (formsMap.DrawRoute)
                OnElementPropertyChanged(Element, new PropertyChangedEventArgs(TaxiMap.DrawRouteProperty.PropertyName));
        }
       
        /// <summary>
        /// Position, title and snippet come from the pin, while the icon is chosen from the
        /// map-wide AnnotationImage, so all taxi pins share one image.
        /// </summary>
        protected override MarkerOptions CreateMarker(Pin pin) {
            
            Logger.Log(LogLevel.Info, $"**** Map Pins = {formsMap.TaxiPins.Count},{formsMap.Pins.Count} *******");
            Logger.Log(LogLevel.Debug, $"********* Creating map marker: {formsMap.AnnotationImage} ({pin.Position.Latitude},{pin.Position.Longitude}) ********");
            var markerOptions = new MarkerOptions();
            markerOptions.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
            markerOptions.SetTitle(pin.Label);
            markerOptions.SetSnippet(pin.Address);

            // Android resource ids are positive, so -1 means no image matched and the default
            // marker icon is kept.
            int i = -1;

            var taxipin = pin as TaxiPin;
            // Plain pins that are not TaxiPins get the default icon.
            if (taxipin == null) return markerOptions;

            switch (formsMap.AnnotationImage)
            {
                case "taxi50.png":
                    i = Resource.Drawable.taxi50;
                    break;
                
                // More Resources
                case "deliverytuctuc50h.png":
                case "deliveryscooter50h.png":
                case "deliveryvan50h.png":
                case "deliverytuctuc30h.png":
                case "deliveryscooter30h.png":
                case "deliveryvan30h.png":
                    // The outer cases only group the delivery images, and this inner switch picks
                    // the matching drawable; for example "deliveryvan30h.png" selects
                    // deliveryvan30h.
                    switch (formsMap.AnnotationImage)
                    {
                        case "deliverytuctuc50h.png":
                            i = Resource.Drawable.deliverytuctuc50h;
                            break;
                        case "deliveryscooter50h.png":
                            i = Resource.Drawable.deliveryscooter50h;
                            break;
                        case "deliveryvan50h.png":
                            i = Resource.Drawable.deliveryvan50h;
                            break;
                        case "deliverytuctuc30h.png":
                            i = Resource.Drawable.deliverytuctuc30h;
                            break;
                        case "deliveryscooter30h.png":
                            i = Resource.Drawable.deliveryscooter30h;
                            break;
                        case "deliveryvan30h.png":
                            i = Resource.Drawable.deliveryvan30h;
                            break;
                    }

                    break;
                default:
                    Logger.Log(LogLevel.Debug, "********* No Resource for map marker: " + formsMap.AnnotationImage + ", Need to modify TaxiMapRenderer.cs and add ne resources ********");
                    break;
                    
            }
            
            if (i > 0)
            {
                markerOptions.SetIcon(BitmapDescriptorFactory.FromResource(i));
            }

            return markerOptions;
        }

        void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e) {
            TaxiPin customPin = GetCustomPin(e.Marker);
            if (customPin == null) {
                throw new Exception("Custom pin not found");
            }
        }

        /// <summary>
        /// Matches by marker title rather than by Id; for example TaxiId 7 matches a marker titled
        /// "Taxi 7". Returns null if no title matches.
        /// </summary>
        TaxiPin GetCustomPin(Marker annotation) {
            if (annotation == null)
            {
                Logger.Log(LogLevel.Debug, "Annotation is null");
                return null;
            }
            foreach (var pin in customPins) {
                if (annotation.Title == "Taxi " + pin.TaxiId)
                {
                    return pin;
                }
            }
            
            return null;
        }
        
        /// <summary>
        /// Looks a pin up by the marker Id stored in pin.Id; returns null if the pin has no marker
        /// yet.
        /// </summary>
        Marker GetMarker(TaxiPin pin) {
            return Markers.FirstOrDefault(m => m.Id == (string) pin.Id);
        }

        public Android.Views.View GetInfoWindow(Marker marker)
        {
            return null;
        }
        
        /// <summary>
        /// Handles taps on a marker's info window. It finds the pin by marker Id, reports it as
        /// selected and forwards the tap to the forms pin.
        /// </summary>
        void MapOnMarkerClick(object sender, GoogleMap.InfoWindowClickEventArgs eventArgs)
        {
            Logger.Log(LogLevel.Info, "Marker Clicked");
            var marker = eventArgs.Marker;
            
            Xamarin.Forms.Maps.Pin pin = null;
            for (int i = 0; i < customPins.Count; i++)
            {
                var p = customPins[i];
                if ((string) p.Id == marker.Id)
                {
                    pin = p;
                    break;
                }
            }

            if (pin != null)
            {
                formsMap.PinSelected(((TaxiPin) pin).TaxiId);
            }

            if (pin != null)
            {
                Logger.Log(LogLevel.Info, "Sending Click to Pin");
            }
            pin?.SendTap();
        }

       
        /// <summary>
        /// Returning true consumes the tap, so Google Maps skips its default camera move and info
        /// window. False lets taps on unknown markers, such as the background marker, keep the
        /// default behaviour.
        /// </summary>
        public bool OnMarkerClick(Marker marker)
        {
            Logger.Log(LogLevel.Info, "Marker Clicked 2");

            TaxiPin pin = null;
            for (int i = 0; i < customPins.Count; i++)
            {
                var p = customPins[i];
                if ((string) p.Id == marker.Id)
                {
                    pin = p;
                    break;
                }
            }

            if (pin != null)
            {
                Logger.Log(LogLevel.Info, "Sending Click to Pin");

                // Tapping the pin that is already selected changes nothing and only consumes the
                // event.
                if (pin != SelectedPin)
                {
                    if (SelectedPin != null)
                    {
                        formsMap.PinDeselected(SelectedPin.TaxiId);
                        
                        var prevMarker = GetMarker(SelectedPin);
                        if (prevMarker != null)
                        {
                            // Returns the previous pin to a low z-index so the new selection draws
                            // above it.
                            prevMarker.ZIndex = 1;
                            
                        }
                    }

                    SelectedPin = pin;
                    // 999 keeps the selected marker above the background marker at 998 and above
                    // other markers.
                    marker.ZIndex = 999;

                    formsMap.PinSelected(pin.TaxiId);

                    // The background marker is created once and then only moved between
                    // selections.
                    if (SelectBackgroundMarker == null)
                    {
                        var map = NativeMap;
                        var markerOptions = new MarkerOptions();
                        markerOptions.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
                        SelectBackgroundMarker = map.AddMarker(markerOptions);
                        SelectBackgroundMarker.SetAnchor(0.5f, 0.5f);
                        SelectBackgroundMarker.ZIndex = 998;
                    }
                    else
                    {
                        SelectBackgroundMarker.Position =
                            new LatLng(pin.Position.Latitude, pin.Position.Longitude);
                    }
                    
                }
                
                return true;
            }

            return false;
        }
    }
}
