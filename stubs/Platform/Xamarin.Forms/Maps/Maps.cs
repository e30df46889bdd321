// Stands in for Xamarin.Forms.Maps: Map (Pins, MoveToRegion, VisibleRegion, MapType, IsShowingUser),
// Pin (Label, Address, Position, Type, Clicked), Position, MapSpan, Distance, MapType and PinType.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override bool Equals(object obj) => obj is Position p && p.Latitude == Latitude && p.Longitude == Longitude;
        public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);
        public static bool operator ==(Position a, Position b) => a.Equals(b);
        public static bool operator !=(Position a, Position b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", Latitude, Longitude);
    }

    public struct Distance
    {
        const double MetersPerMile = 1609.344;
        public Distance(double meters) { Meters = meters; }
        public double Meters { get; }
        public double Kilometers => Meters / 1000;
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
    }

    public sealed class MapSpan
    {
        const double EarthRadiusKm = 6371;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 8.99e-6), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 8.99e-6), 180.0);
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        public Distance Radius
        {
            get
            {
                double latKm = LatitudeDegrees * Math.PI / 180 * EarthRadiusKm;
                double lngKm = LongitudeDegrees * Math.PI / 180 * EarthRadiusKm * Math.Cos(Center.Latitude * Math.PI / 180);
                return Distance.FromKilometers(Math.Min(latKm, lngKm) / 2);
            }
        }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double degrees = 2 * radius.Kilometers / EarthRadiusKm * 180 / Math.PI;
            double lngDegrees = degrees / Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 1e-6);
            return new MapSpan(center, degrees, lngDegrees);
        }
    }

    public enum MapType { Street, Satellite, Hybrid }
    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public class Pin : Element
    {
        public static readonly BindableProperty TypeProperty = BindableProperty.Of<Pin, PinType>("Type");
        public static readonly BindableProperty PositionProperty = BindableProperty.Of<Pin, Position>("Position");
        public static readonly BindableProperty AddressProperty = BindableProperty.Of<Pin, string>("Address");
        public static readonly BindableProperty LabelProperty = BindableProperty.Of<Pin, string>("Label");

        public PinType Type { get => (PinType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }
        public Position Position { get => (Position)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public string Address { get => (string)GetValue(AddressProperty); set => SetValue(AddressProperty, value); }
        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }

        /// <summary>What a renderer keeps for the pin (the marker's id).</summary>
        public object Id { get; set; }

        public event EventHandler Clicked;

        /// <summary>A tap on the pin; true when someone handled it.</summary>
        public bool SendTap()
        {
            var handler = Clicked;
            handler?.Invoke(this, EventArgs.Empty);
            return handler != null;
        }
    }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty = BindableProperty.Of<Map, MapType>("MapType");
        public static readonly BindableProperty IsShowingUserProperty = BindableProperty.Of<Map, bool>("IsShowingUser");
        public static readonly BindableProperty HasZoomEnabledProperty = BindableProperty.Of<Map, bool>("HasZoomEnabled", true);

        public MapType MapType { get => (MapType)GetValue(MapTypeProperty); set => SetValue(MapTypeProperty, value); }
        public bool IsShowingUser { get => (bool)GetValue(IsShowingUserProperty); set => SetValue(IsShowingUserProperty, value); }
        public bool HasZoomEnabled { get => (bool)GetValue(HasZoomEnabledProperty); set => SetValue(HasZoomEnabledProperty, value); }

        readonly ElementCollection<Pin> pins;

        public Map() { pins = new ElementCollection<Pin>(this); }
        public Map(MapSpan region) : this() { MoveToRegion(region); }

        public IList<Pin> Pins => pins;

        /// <summary>The region the map shows (the last one moved to: the screen has no gestures).</summary>
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            if (mapSpan == null) throw new ArgumentNullException(nameof(mapSpan));
            // VisibleRegion takes the new span at once, so it always equals the last span moved
            // to. In Xamarin.Forms, MoveToRegion only asks the renderer to move the camera, and
            // VisibleRegion is updated later from what the map then shows.
            VisibleRegion = mapSpan;
            OnPropertyChanged("VisibleRegion");
        }

        internal override IEnumerable<Element> ChildElements => pins;
    }
}
