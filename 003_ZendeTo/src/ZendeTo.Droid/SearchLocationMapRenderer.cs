/*
 * Replaces the Android renderer for the shared SearchLocationMap and turns native Google Maps taps
 * into calls on that element. Map taps become OnTap positions. Marker taps and info-window taps
 * are matched back to Forms pins by GetPin, and then reported as PinSelected and PinDeselected.
 * The renderer also acts as the info-window adapter, which builds a plain title-and-snippet view.
 */
using Android.Content;
using Android.Gms.Maps;
using Android.Graphics;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ZendeTo.SearchLocationMap), typeof(ZendeTo.Droid.SearchLocationMapRenderer))]

namespace ZendeTo.Droid
{
    public class SearchLocationMapRenderer : MapRenderer, GoogleMap.IOnMarkerClickListener, GoogleMap.IInfoWindowAdapter
    {

        /// <summary>
        /// Set on each new element in OnElementChanged. GetPin and the selection handlers read pins
        /// and raise events through it.
        /// </summary>
        SearchLocationMap formsMap;
        /// <summary>
        /// Pin most recently selected by a marker tap. OnMarkerClick compares against it to send
        /// one PinDeselected before the next PinSelected.
        /// </summary>
        Pin SelectedPin;
        
        
        
        public SearchLocationMapRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// The map-click handler is removed before base runs, so it is never attached twice when
        /// the element changes. GetMapAsync(this) leads to OnMapReady, where all handlers are
        /// hooked up.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            if (NativeMap != null) {
                NativeMap.MapClick -= googleMap_MapClick;
            }
            
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                formsMap = (SearchLocationMap)e.NewElement;
                Control.GetMapAsync(this);
            }
        }

        protected override void OnMapReady(Android.Gms.Maps.GoogleMap map)
        {
            base.OnMapReady(map);
            
            map.UiSettings.ZoomControlsEnabled = false;
            map.InfoWindowClick += MapOnMarkerClick;
            map.SetOnMarkerClickListener(this);
            map.MapClick += googleMap_MapClick;
            Logger.Log(LogLevel.Debug,"Setting Info Window Adaptor");
            map.SetInfoWindowAdapter(this);
        }
        
        /// <summary>
        /// If Element is not a SearchLocationMap, the cast yields null and the tap is dropped.
        /// </summary>
        void googleMap_MapClick(object sender, GoogleMap.MapClickEventArgs e)
        {
            var map = Element as SearchLocationMap;
            map?.OnTap(new Position(e.Point.Latitude, e.Point.Longitude));
        }
        
        
        void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
           var pin = GetPin(e.Marker);
           if (pin == null)
           {
               Logger.Log(LogLevel.Debug,"Info Window Clicked");
           }
        }
        /// <summary>
        /// Looks for a pin with the marker's position and title, and returns the first such pin at
        /// once. Failing that, it returns the last pin at the same position. Example: two pins at
        /// the same point labelled "A" and "B" and a marker titled "C" give "B". No pin at that
        /// position gives null.
        /// </summary>
        Pin GetPin(Android.Gms.Maps.Model.Marker annotation)
        {
            if (annotation == null)
            {
                Logger.Log(LogLevel.Debug,"Annotation is null");
                return null;
            }
            Position position = new Position(annotation.Position.Latitude, annotation.Position.Longitude);
            Pin thepin = null;
            foreach (var pin in formsMap.Pins)
            {
                if (position == pin.Position && annotation.Title == pin.Label)
                {
                    return pin;
                }
                if (position == pin.Position)
                {
                    thepin = pin;
                }
            }
            return thepin;

        }

        /// <summary>
        /// Tapping an info window selects its pin but leaves SelectedPin unchanged.
        /// </summary>
        void MapOnMarkerClick(object sender, GoogleMap.InfoWindowClickEventArgs eventArgs)
		{
            Logger.Log(LogLevel.Info,"Marker Clicked");
			var myMarker = eventArgs.Marker;
			var pin = GetPin(myMarker);
			if (pin != null)
			{
				formsMap.PinSelected(pin);
			}
		}

        /// <summary>
        /// Reselecting the same pin raises no events. Returning false leaves Google Maps to run its
        /// default marker behaviour.
        /// </summary>
        public bool OnMarkerClick(Android.Gms.Maps.Model.Marker marker)
        {
            var pin = GetPin(marker);
            Logger.Log(LogLevel.Info,"Marker Clicked 2");
            if (pin != null)
            {
                Logger.Log(LogLevel.Info,"Sending Click to Pin");

                if (pin != SelectedPin)
                {
                    if (SelectedPin != null)
                    {
                        formsMap.PinDeselected(SelectedPin);
                    }
                    SelectedPin = pin;
                    formsMap.PinSelected(pin);
                }
                
            }
         
            return false;
        }

        /// <summary>
        /// Vertical layout with the marker title above its snippet. It is placed inside the default
        /// window frame.
        /// </summary>
        public Android.Views.View GetInfoContents(Android.Gms.Maps.Model.Marker marker)
        {
			Logger.Log(LogLevel.Debug,"Getting Info Window Content");
			var pin = GetPin(marker);
            LinearLayout layout = new LinearLayout(Context);
            layout.Orientation = Orientation.Vertical;
            TextView title = new TextView(Context);
            title.Text = marker.Title;
            layout.AddView(title);
            TextView description = new TextView(Context);
            description.Text = marker.Snippet;
            layout.AddView(description);

            return layout;
        }

        /// <summary>
        /// Returning null makes Google Maps use its default frame and call GetInfoContents for the
        /// body.
        /// </summary>
        public Android.Views.View GetInfoWindow(Android.Gms.Maps.Model.Marker marker)
        {
			Logger.Log(LogLevel.Debug,"Getting Info Window");
			return null;
        }
    }
}
