/*
 * Shows a map page that marks every entry of PinLocation.PinLocations as a saved pin and centres
 * on the first one. It also offers buttons to switch the map type, ask for directions and, on
 * MyPlaces pages, share the location. The constructor builds the layout and then calls showPins,
 * which stores the first pin's coordinates in pinPosition. DirectionsClicked later reads that
 * field, either to open a DeliveryDirectionsPage or to build a driving-directions URL. While the
 * page is visible, a location monitor keeps the latest device position in position, and the
 * my-location button recentres the map on it.
 */
using System;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using System.Globalization;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace ZendeTo {
    public class PinLocationPage : CustomContentDetailPage
    {
        /// <summary>
        /// Coordinates of the first pin in PinLocation.PinLocations. They stay at default(Position)
        /// when the list is empty, and directions then target that default value.
        /// </summary>
        Position pinPosition;
        /// <summary>
        /// Last position reported by the location tracker. It holds default(Position) until the
        /// first update arrives, so an early tap on the my-location button centres on that value.
        /// </summary>
        Position position;
        long OrderId;
        public PinLocationPageType pinLocationPageType;
        TaxiMap map;
        Button myLocationButton;
        /// <summary>
        /// Only used as the location handed to ShareLocationPage.
        /// </summary>
        Location SelectedLocation;

        public PinLocationPage(long orderId = 0, PinLocationPageType pageType = PinLocationPageType.Standard, Location location = null)
        {
            // Closing this page pops it as a modal page.
            TerminationMethod = PageTerminationMethod.ModalPop;
            pinLocationPageType = pageType;
            OrderId = orderId;
            SelectedLocation = location;

            double textSize = DeviceDependent.FontSize(12);

            double buttonMargin = DeviceDependent.proportionalWidth(8);

            map = new TaxiMap
            {
                IsShowingUser = true
            };

            Button satelliteView = new Button()
            {
                Command = new Command(SatelliteClicked),
                BackgroundColor = Color.Brown,
                TextColor = Color.White,
                Margin = buttonMargin,
                Text = "  " + Translation.GetText(Trx.Map_Satellite) + "  ",
                FontSize = textSize
            };

            Button hybridView = new Button()
            {
                Command = new Command(HybridClicked),
                BackgroundColor = Color.Brown,
                TextColor = Color.White,
                Margin = buttonMargin,
                Text = "  " + Translation.GetText(Trx.Map_Hybrid )+ "  ",
                FontSize = textSize
            };

            Button streetView = new Button()
            {
                Command = new Command(StreetClicked),
                BackgroundColor = Color.Brown,
                TextColor = Color.White,
                Margin = buttonMargin,
                Text = "  " + Translation.GetText(Trx.Map_Street) + "  ",
                FontSize = textSize
            };

            Grid grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand, // if set to Fill, only take up the first third of the screen.  much worse
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The map goes in first and fills the single cell, so the back button, my-location
            // button and button stack added later are drawn on top of it.
            grid.Children.Add(map);

            grid.Children.Add(new Button()
            {
                Text = "  « " + Translation.GetText(Trx.General_Back) + "  ",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Color.White,
                BackgroundColor = Color.Blue,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10, DeviceDependent.TopMargin, 0, 0),
                Command = new Command(() => { ClosePage(); })
            });

            // Created on every platform because OnLocationTracker writes to it, but on Android it
            // is never added to the grid.
            myLocationButton = new Button()
            {
                Image = "mylocation48.png",
                IsVisible = true,
                Margin = new Thickness(0, DeviceDependent.TopMargin, 10, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Command = new Command(OnLocationButtonClicked)
            };

            // Lays the satellite, hybrid and street buttons side by side in columns 0, 1 and 2 of
            // one row.
            Grid grid1 = new Grid();
            grid1.Children.Add(satelliteView, 0, 0);
            grid1.Children.Add(hybridView, 1, 0);
            grid1.Children.Add(streetView, 2, 0);

            Grid grid2 = new Grid();
            grid2.Children.Add(new Button()
            {
                Text = "  " + Translation.GetText(Trx.Map_Directions) + "  ",
                BackgroundColor = Color.Blue,
                TextColor = Color.White,
                Margin = new Thickness(10),
                Command = new Command(DirectionsClicked)
            }, 0, 0);

            // The share button is added in column 1 only for MyPlaces pages, next to directions in
            // column 0.
            if (pageType == PinLocationPageType.MyPlaces)
            {
                grid2.Children.Add(new Button()
                {
                    Text = "  " + Translation.GetText(Trx.General_Share) + "  ",
                    BackgroundColor = Color.Green,
                    TextColor = Color.White,
                    Margin = new Thickness(10),
                    Command = new Command(ShareClicked)
                }, 1, 0);
            }

            StackLayout stack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(10, 0, 10, 25),
                Children =
                    {
                        grid1,
                        grid2
                    }
            };

            if (Device.RuntimePlatform != Device.Android)
            {
                grid.Children.Add(myLocationButton);
            }
            grid.Children.Add(stack);
            Content = grid;
            menuType = MenuType.Back;

            // Runs after the map exists, because showPins adds pins to it and moves its region.
            showPins();

        }

        void ShareClicked(Object obj)
        {
            BaseApp.ShowModalPage(new ShareLocationPage(SelectedLocation, Translation.GetText(Trx.Location_ShareLoc)), true).DoNotAwait();
        }

        public void showPins()
        {
            // Reset so that, with no pins, pinPosition is default(Position) rather than a value
            // left over from an earlier call.
            pinPosition = default(Position);

            // Only the first pin sets pinPosition and centres the map, with a 0.1 by 0.1 degree
            // span; the later pins are just added.
            bool first = false;
            foreach (PinLocation pin in PinLocation.PinLocations)
            {
                if (!first)
                {
                    pinPosition = pin.position;
                    first = true;
                    map.MoveToRegion(new MapSpan
                                            (pinPosition,
                                            0.1, 0.1));
                }
                Pin p = new Pin
                {
                    Label = pin.Name,
                    Position = pin.position,
                    Address = pin.Name,
                    Type = Xamarin.Forms.Maps.PinType.SavedPin

                };
                p.Clicked += OnPinClicked;
                map.Pins.Add(p);
            }
        }

        private void OnPinClicked(object sender, EventArgs args)
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the removal in OnDisappearing, so the tracker only updates this page
            // while it is shown.
            LocationTracking.AddLocationMonitor(OnLocationTracker);
        }

        void OnLocationTracker(Object sender, Position pos)
        {
            position = pos;
            // Keeps the button hidden on Android and visible on other platforms each time a
            // position arrives.
            myLocationButton.IsVisible = (Device.RuntimePlatform != Device.Android);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            LocationTracking.RemoveLocationMonitor(OnLocationTracker);
        }

        void OnLocationButtonClicked(Object sender)
        {
            // Centres on the last tracked position with a 2-mile radius.
            map.MoveToRegion(MapSpan.FromCenterAndRadius
                                    (position,  Distance.FromMiles(2)));
        }

        void HybridClicked(Object sender)
        {
            map.MapType = MapType.Hybrid;
        }
        void StreetClicked(Object sender)
        {
            map.MapType = MapType.Street;
        }
        void SatelliteClicked(Object sender)
        {
            map.MapType = MapType.Satellite;
        }

        void DirectionsClicked(Object sender)
        {
            // Delivery pages hand the order id and the first pin's position to
            // DeliveryDirectionsPage instead of opening an external URL.
            if (pinLocationPageType == PinLocationPageType.DeliveryDirections)
            {
                BaseApp.ShowModalPage(new DeliveryDirectionsPage(OrderId, pinPosition, DeliveryDirectionType.Delivery), true).DoNotAwait();
            }
            else
            {
                // "#.####" keeps at most four decimals and drops trailing zeros, so 52.37403 gives
                // "52.374". The en-US culture forces a period as the decimal separator, so it
                // cannot clash with the comma between latitude and longitude.
                string directions_url = "https://www.google.com/maps/dir/?api=1&travelmode=driving&dir_action=navigate&destination=" +
                                          pinPosition.Latitude.ToString("#.####", new CultureInfo("en-US")) + "," +
                                          pinPosition.Longitude.ToString("#.####", new CultureInfo("en-US"));
                // iOS and Android open the same URL; on any other platform the button does
                // nothing.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Device.OpenUri(new Uri(directions_url));
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    Device.OpenUri(new Uri(directions_url));

                }
            }

        }
    }
}
