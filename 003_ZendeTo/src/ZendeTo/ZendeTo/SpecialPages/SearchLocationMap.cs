using System;
using Xamarin.Forms.Maps;

namespace ZendeTo
{
    public class MapTapEventArgs : EventArgs
    {
        public Position Position { get; set; }
    }

    public class MapPinSelectEventArgs : EventArgs
    {
        public Pin Pin { get; set; }
    }

    /// <summary>
    /// The map of ChooseLocationOnMap: its renderer reports taps on the map and on pins, and it keeps the selected pin.
    /// </summary>
    public class SearchLocationMap : Map
    {
        public event EventHandler<MapTapEventArgs> Tapped;
        public event EventHandler<MapPinSelectEventArgs> OnPinSelected;

        public Pin SelectedPin { get; set; }

        // The renderer reports a tap on the map.
        public void OnTap(Position position)
        {
            Tapped?.Invoke(this, new MapTapEventArgs { Position = position });
        }

        // The renderer reports a tap on a pin.
        public void PinSelected(Pin pin)
        {
            SelectedPin = pin;
            OnPinSelected?.Invoke(this, new MapPinSelectEventArgs { Pin = pin });
        }

        public void PinDeselected(Pin pin)
        {
            if (SelectedPin == pin)
                SelectedPin = null;
        }

        // Moves the map so that it shows the current position (when known) and every pin, with some margin.
        public void ZoomToIncludePositionAndPins()
        {
            if (!LocationTracking.ValidPosition && Pins.Count == 0)
                return;
            Position pos = LocationTracking.ValidPosition ? LocationTracking.CurrentPosition : Pins[0].Position;
            double minLat = pos.Latitude, maxLat = pos.Latitude, minLng = pos.Longitude, maxLng = pos.Longitude;
            foreach (Pin pin in Pins)
            {
                minLat = Math.Min(minLat, pin.Position.Latitude);
                maxLat = Math.Max(maxLat, pin.Position.Latitude);
                minLng = Math.Min(minLng, pin.Position.Longitude);
                maxLng = Math.Max(maxLng, pin.Position.Longitude);
            }
            Position center = new Position((minLat + maxLat) / 2, (minLng + maxLng) / 2);
            MoveToRegion(new MapSpan(center, Math.Max(maxLat - minLat, 0.01) * 1.25, Math.Max(maxLng - minLng, 0.01) * 1.25));
        }
    }
}
