using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ZendeTo
{
	public class TaxiMap : Map
	{
		public ObservableCollection<TaxiPin> TaxiPins { get; set; } = new ObservableCollection<TaxiPin>();
        public string AnnotationImage { get; set; } = "taxi50.png";

        public bool DrawRoute
        {
            get { return (bool)GetValue(DrawRouteProperty); }
            set { SetValue(DrawRouteProperty, value); }
        }

        public static readonly BindableProperty DrawRouteProperty =
            BindableProperty.Create("DrawRoute",
                                     typeof(bool),
                                     typeof(TaxiMap),
                                     false,
                                     BindingMode.OneWay);

        public TaxiMap()
		{
            
		}

        public Position Source = new Position(0, 0);
        public Position Destination = new Position(0, 0);
        public event EventHandler OnPinSelected;

        // Map Annotation selection sends the value of the Taxi Id via the Custom Rederers.
        public void PinSelected(long tId)
        {
            System.Console.WriteLine("*** Taxi " + tId + " Selected");
            var args = new PinSelectEventArgs { TaxiId = tId, Selected = true };
            if (OnPinSelected != null)
                OnPinSelected(this, args);
        }

        // Map Annotation deselection sends the value of the Taxi Id via the Custom Rederers.
        public void PinDeselected(long tId)
        {
            System.Console.WriteLine("*** Taxi " + tId + " DeSelected");
            var args = new PinSelectEventArgs { TaxiId = tId, Selected = false };
            if (OnPinSelected != null)
                OnPinSelected(this, args);
        }

        // Adding a second point to make the map include both points. Uses symetry around current position and applies
        // a multiplier to add some margin to both boundaries.
        public void ZoomCurrentPosToInclude(Position pos)
        {
            Position center = LocationTracking.CurrentPosition;
            this.MoveToRegion(new MapSpan(center, Math.Abs(pos.Latitude - center.Latitude)*2.5, Math.Abs(pos.Longitude - center.Longitude)*2.5));
        }

        // Adding second point pair to make the map include both points. Uses symetry around current position and applies
        // a multiplier to add some margin to both boundaries.
        public void ZoomCurrentPosToInclude(Position pos, Position pos2)
        {
            Position center = LocationTracking.CurrentPosition;
            double lat = Math.Max(Math.Abs(pos.Latitude - center.Latitude), Math.Abs(pos2.Latitude - center.Latitude));
            double lng = Math.Max(Math.Abs(pos.Longitude - center.Longitude), Math.Abs(pos2.Longitude - center.Longitude));
            this.MoveToRegion(new MapSpan(center, lat * 2.5, lng * 2.5));
        }

        public void ZoomCurrentPosToIncludeRoute()
        {
            ZoomCurrentPosToInclude(Source, Destination);
        }


        public void AddCustomPin(TaxiPin pin)
        {
            TaxiPins.Add(pin);
            // Don't display the pin if we are on Android because it will duplicate the renderers.
            if (Device.RuntimePlatform != "Android")
			    Pins.Add(pin);
		}

		public void AddRegularPin(Xamarin.Forms.Maps.Pin pin)
		{
			Pins.Add(pin);
		}

		public async Task<List<Position>> GetPolyline(Position from, Position To)
        {
            var json = await APICall.CallAndWaitAsync("GetDirections", from.GetUrlParams("From") + To.GetUrlParams("To"));
            if (json.getInt("msg_no", 0) == 200)
            {
                return json.getArrayOfPositions("polyline");
            }
            else
                return new List<Position>();
        }
    }
}
