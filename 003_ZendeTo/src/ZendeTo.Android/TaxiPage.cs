/*
 * Shows a map centred on the active order's pickup point, keeps nearby taxis on it as pins, and
 * lets the user pick a taxi to see its details and call it. Polling is a loop: getTaxisAsync waits
 * until the location tracker has reported once, then sends GetNearTaxis. The reply comes through
 * MessagingCenter to UpdateTaxisAsync, which adds or moves pins and sends the next request five
 * seconds later. refreshTaxis and timesShown let that loop stop when the page is hidden and
 * restart once when it is shown again. Calling works the same way: callTaxi sends SubmitOrder, and
 * SubmitOrderResponse opens the call page when the reply reports success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Independentsoft.Sip;

using Xamarin.Forms;
using Xamarin.Forms.Maps;

using ZendeTo;

namespace ZendeTo
{
    public class TaxiPage : CustomContentDetailPage
    {

        /// <summary>
        /// Stays false until OnLocationTracker first runs; until then getTaxisAsync keeps retrying
        /// every second instead of querying the server.
        /// </summary>
        bool validPosition = false;
        TaxiMap map;
        Button myLocationButton;
	    Label taxiNumLabel;
        Label taxiRating;
        StackLayout bottomStack;
        ContentView taxiImage;
        /// <summary>
        /// Set when a taxi pin is selected; callTaxi and SubmitOrderResponse both read its TaxiId.
        /// </summary>
        TaxiPin SelectedTaxi;
        TaxiOrder activeOrder;
        /// <summary>
        /// Cleared by OnDisappearing to stop the polling loop and set again by OnAppearing.
        /// </summary>
        bool refreshTaxis = true;
        /// <summary>
        /// Counts re-showings of the page so that a polling loop started before the page was hidden
        /// can tell it is stale and end.
        /// </summary>
        int timesShown = 0;

        public TaxiPage()
        {
            // While an order is being modified, the modify entry is used instead of the normal
            // active order.
            activeOrder = GenericOrder.ModifyingOrder ? TaxiOrder.ActiveModifyOrderEntry : TaxiOrder.ActiveOrderEntry;
            TerminationMethod = PageTerminationMethod.None;

            map = new TaxiMap
            {
                IsShowingUser = true,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            map.OnPinSelected += Map_PinSelected;

            // The map starts on the pickup point with a 2-mile radius, not on the device's
            // position.
            map.MoveToRegion(MapSpan.FromCenterAndRadius(activeOrder.PickupLocation.position, Distance.FromMiles(2)));

            map.AddRegularPin(new Pin()
            {
                Label = Translation.GetText(Trx.General_Pickup),
                Position = activeOrder.PickupLocation.position
            });

            myLocationButton = new Button
            {
                Image = "mylocation48.png",
                IsVisible = true,
                Margin = new Thickness(10),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Command = new Command(OnLocationButtonClicked),
            };

            Image imgCallTaxi = new Image() { Source = "phonegreen50.png" };
            TapGestureRecognizer phoneTap = new TapGestureRecognizer();
            phoneTap.Tapped += callTaxi;
            imgCallTaxi.GestureRecognizers.Add(phoneTap);

            Image imgRequestTaxi = new Image() { Source = "stoptaxired50.png" };
            TapGestureRecognizer requestTap = new TapGestureRecognizer();
            requestTap.Tapped += (s, e) => {
                DisplayAlert("Coming Soon", "Request Taxi Coming Soon.", "OK");
            };
            imgRequestTaxi.GestureRecognizers.Add(requestTap);


            // The placeholder number is replaced by the selected taxi's id in Map_PinSelected.
            taxiNumLabel = new Label { Text = "123", MinimumWidthRequest = 80, TextColor = Color.White, HorizontalOptions = LayoutOptions.Center };
            taxiRating = new Label { Text = "", TextColor = Color.White, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, FontSize = DeviceDependent.FontSize(14) };
            taxiImage = new ContentView(){ Margin = new Thickness(0), Padding = new Thickness(0), VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.StartAndExpand};
            // Hidden until a taxi pin is selected; it holds the rating, photo, taxi number and the
            // request and call icons.
            bottomStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 0, 0, 20),
                IsVisible = false,
                Children =
                {
                    taxiRating,
                    taxiImage,
                    new StackLayout(){ Children = { new Label() { Text = "Taxi #", TextColor = Color.White }, taxiNumLabel } },
                    imgRequestTaxi,
                    imgCallTaxi,
                }
            };

            Console.WriteLine("Setting Content");
            Content = new StackLayout
            {
                Children =
                {
                 	GetNavStack(),
                    new Grid
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            map,
                            myLocationButton
                        }
                    },
                    new ContentView()
                    {
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Content = bottomStack,
                        MinimumHeightRequest = 80,
                    },
                }
            };
            Console.WriteLine("Done Setting Content");



            // Starts the polling loop; the first real request waits for a valid position.
            getTaxisAsync();
        }


        private void TaxiRequested(BaseApp obj)
        {
            ClosePage("MainPage");
        }

        private void callTaxi(object sender, EventArgs e)
        {
            // Coordinates are formatted with five decimals under en-US so the separator is always
            // a dot, e.g. 40.7 becomes "40.70000". The reply arrives as "APIResponseSubmitOrder"
            // and is handled by SubmitOrderResponse.
            APICall.Call("SubmitOrder", "&type=4&idDriver=" + SelectedTaxi.TaxiId + "&Lat=" + activeOrder.PickupLocation.position.Latitude.ToString("F5", new CultureInfo("en-US")) + "&Lng=" + activeOrder.PickupLocation.position.Longitude.ToString("F5", new CultureInfo("en-US")) + "&rideType=" + (int)activeOrder.rideType);
        }

        private void SubmitOrderResponse(APICall obj, JsonObj json)
        {
            // A missing msg_no reads as 0, so it is treated like any non-200 reply and shows the
            // error alert.
            if (json.getInt("msg_no", 0) == 200)
            {
                int OrderId = json.getInt("OrderId", 0);

                List<NameValueItem> items = new List<NameValueItem>();
                // The pickup position and the new order id are passed to the call page as
                // X-Location and X-OrderId name/value items.
                items.Add(new NameValueItem("X-Location", activeOrder.PickupLocation.position.Latitude.ToString("F5", new CultureInfo("en-US")) + "," + activeOrder.PickupLocation.position.Longitude.ToString("F5", new CultureInfo("en-US"))));
                items.Add(new NameValueItem("X-OrderId", "" + OrderId));

                BaseApp.ShowModalPage(new CustomerTaxiCall(SelectedTaxi.TaxiId, "Taxi", PageTerminationMethod.ModalPop, items, OrderId), true).DoNotAwait();
            }
            else
            {
                DisplayErrorAlert(Trx.Call_UnableToStartCall).DoNotAwait();
            }
        }

        public void Map_PinSelected(object sender, EventArgs e)
        {
            // The cast expects PinSelectEventArgs; any other argument type gives null here.
            PinSelectEventArgs args = e as PinSelectEventArgs;

            if (args.Selected)
            {
                bottomStack.IsVisible = true;

                // Looks the pin up by id; the details below read from the pin that is found.
                SelectedTaxi = GetTaxiPin(args.TaxiId);

                taxiNumLabel.Text = "" + args.TaxiId;
                // A new 75x100 photo view replaces the previous taxi's photo each time a pin is
                // selected.
                RemoteImage remoteImage = new RemoteImage(SelectedTaxi.TaxiImageId, 75, 100, imageType: "General") { Margin = new Thickness(0), VerticalOptions = LayoutOptions.FillAndExpand, };
                taxiImage.Content = remoteImage;
                taxiRating.Text = RateView.RateString(SelectedTaxi.Rating);
            }
            else
            {
                bottomStack.IsVisible = false;
            }
        }

        /// <summary>
        /// Linear search over the map's taxi pins; returns the first pin with a matching id, or
        /// null if none matches.
        /// </summary>
        public TaxiPin GetTaxiPin(long taxiId)
        {
            foreach (TaxiPin pin in map.TaxiPins)
            {
                if (pin.TaxiId == taxiId)
                {
                    return pin;
                }
            }

            return null;
        }

        /// <summary>
        /// Runs when a GetNearTaxis reply arrives. Pin changes are posted to the main thread
        /// because they touch the map. Known ids have their pin moved, and new ids get a pin that
        /// is added once. Missing lat, lng or imageId fields read as 0, and a missing rating reads
        /// as -1.
        /// </summary>
        private async void UpdateTaxisAsync(APICall obj, JsonObj json)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ArrayList taxis = json.getArray("taxis");

                foreach (JsonObj jo in taxis)
                {
                    int taxiId = jo.getInt("id", 0);
                    double lat = jo.getDouble("lat", 0);
                    double lng = jo.getDouble("lng", 0);
                    int taxiImageId = jo.getInt("imageId", 0);

                    TaxiPin taxiPin = GetTaxi(taxiId);
                    
                    if (taxiPin == null)
                    {
                        Console.WriteLine("Adding Taxi");
                        taxiPin = new TaxiPin()
                        {
                            Label = "Taxi " + taxiId,
                            Position = new Position(lat, lng),
                            Type = PinType.SearchResult,
                            Id = "Taxi",
                            TaxiImageId = taxiImageId,
                            TaxiId = taxiId,
                            Rating = (float)jo.getDouble("rating", -1)
                        };
                        taxiPin.Clicked += OnTaxiClicked;
                        map.AddCustomPin(taxiPin);

                    }
                    else
                    {
                        taxiPin.Position = new Position(lat, lng);
                    }
                }

                // Tells other listeners that the taxi positions have changed.
                MessagingCenter.Send<Page>(this, "TaxiPositionsUpdated");
            });
            // The counter is captured before the delay. Example: the page is hidden and shown
            // again within the 5 seconds, so timesShown goes from 0 to 1. This loop still holds 0
            // and ends, leaving only the loop that OnAppearing started.
            int shown = timesShown;
            if (refreshTaxis)
            {
                await Task.Delay(5000);
            }
            if (refreshTaxis && shown == timesShown)
            {
                getTaxisAsync();
            }
        }



        /// <summary>
        /// Same search as GetTaxiPin but takes an int id and skips null entries in the pin list.
        /// </summary>
        private TaxiPin GetTaxi(int id)
        {
            foreach (TaxiPin pin in map.TaxiPins)
            {
                if (pin == null)
                {
                    continue;
                }

                if (pin.TaxiId == id)
                {
                    return pin;
                }
            }

            return null;
        }

        /// <summary>
        /// With a valid position, requests nearby taxis around the pickup point using four-decimal
        /// en-US coordinates. Otherwise it waits one second and calls itself again, repeating until
        /// a location fix arrives.
        /// </summary>
        private async void getTaxisAsync()
        {
            if (validPosition)
            {
                APICall.Call("GetNearTaxis", "&lng=" + activeOrder.PickupLocation.position.Longitude.ToString("F4", new CultureInfo("en-US")) + "&lat=" + activeOrder.PickupLocation.position.Latitude.ToString("F4", new CultureInfo("en-US"))
                    + "&rideType=" + (int)activeOrder.rideType);
            }
            else
            {
                await Task.Delay(1000);
                getTaxisAsync();
            }
        }

        /// <summary>
        /// Called on each location update. Only the first call changes validPosition; every call
        /// hides the location button on Android and shows it on other platforms.
        /// </summary>
        private void OnLocationTracker(object sender, Position position)
        {
            if (!validPosition)
            {
                validPosition = true;
            }

            myLocationButton.IsVisible = Device.RuntimePlatform != Device.Android;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            LocationTracking.AddLocationMonitor(OnLocationTracker);
            // These subscriptions route API replies to this page only while it is visible.
            MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseGetNearTaxis", UpdateTaxisAsync);
            MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseSubmitOrder", SubmitOrderResponse);
            MessagingCenter.Subscribe<BaseApp>(this, "TaxiRequested", TaxiRequested);
            // refreshTaxis is false only after OnDisappearing, so the first appearance does not
            // start a second loop alongside the one started by the constructor.
            if (!refreshTaxis)
            {
                // Shown again: the polling stopped when it disappeared
                refreshTaxis = true;
                timesShown++;
                getTaxisAsync();
            }
        }

        protected override void OnDisappearing()
        {
            // Removes the subscriptions and location monitor, and clears refreshTaxis so a pending
            // delay in UpdateTaxisAsync does not send another request.
            MessagingCenter.Unsubscribe<APICall, JsonObj>(this, "APIResponseGetNearTaxis");
            MessagingCenter.Unsubscribe<APICall, JsonObj>(this, "APIResponseSubmitOrder");
            MessagingCenter.Unsubscribe<BaseApp>(this, "TaxiRequested");

            LocationTracking.RemoveLocationMonitor(OnLocationTracker);
            base.OnDisappearing();
            refreshTaxis = false;
        }


        public void OnLocationButtonClicked()
        {
            // Centres the map on the device's current position with the same 2-mile radius used at
            // start-up.
            map.MoveToRegion(MapSpan.FromCenterAndRadius(LocationTracking.CurrentPosition, Distance.FromMiles(2)));
        }

        /// <summary>
        /// Adds every saved pin location as a regular pin wired to the same click handler as the
        /// taxi pins.
        /// </summary>
        public void showTaxis()
        {
            foreach (PinLocation pinLocation in PinLocation.PinLocations)
            {
                Pin pin = new Pin
                {
                    Label = pinLocation.Name,
                    Position = pinLocation.position,
                    Address = pinLocation.Name,
                    Type = PinType.SavedPin,
                };
                pin.Clicked += OnTaxiClicked;
                map.AddRegularPin(pin);
            }
        }

        void OnTaxiClicked(object sender, EventArgs args)
        {
            Console.WriteLine("Taxi Clicked");
            
            Pin pin = sender as Pin;
            // Each click flips the bottom bar between shown and hidden.
            bottomStack.IsVisible = !bottomStack.IsVisible;
        }

        public override void CleanupPage()
        {
            // Drops the same three subscriptions as OnDisappearing; unlike OnDisappearing, it does
            // not remove the location monitor.
            MessagingCenter.Unsubscribe<APICall, JsonObj>(this, "APIResponseGetNearTaxis");
            MessagingCenter.Unsubscribe<APICall, JsonObj>(this, "APIResponseSubmitOrder");
            MessagingCenter.Unsubscribe<BaseApp>(this, "TaxiRequested");
            base.CleanupPage();
        }
    }
}
