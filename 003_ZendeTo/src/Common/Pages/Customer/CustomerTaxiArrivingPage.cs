/*
 * Shows a map that tracks the taxi assigned to a customer's order, with Cancel and Pickup buttons
 * over it. The buttons only send API calls. Their results, and the app-wide "CancelTaxi" and
 * "TaxiPickup" events, come back through MessagingCenter subscriptions that the constructor
 * registers and CleanupPage removes. The taxi's location is polled: each GetTaxiLocation response
 * schedules the next request five seconds later. The disappearing flag, set by OnDisappearing and
 * read by OnAppearing and requestTaxiUpdate, stops and restarts that loop. The first successful
 * location adds the taxi pin and route, and each later one moves the pin.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ZendeTo
{
    public class CustomerTaxiArrivingPage : CustomContentDetailPage
    {
        /// <summary>
        /// Last reported taxi location. It is written on the thread that delivers the response,
        /// then read inside the main-thread map update.
        /// </summary>
        Position taxiPosition;

        long TaxiId;

        public CustomerTaxiArrivingPage(long orderId, long taxiId)
        {
            // The page is shown with BaseApp.ShowModalPage, so it is closed by popping the modal
            // stack.
            TerminationMethod = PageTerminationMethod.ModalPop;
            Logger.Log(LogLevel.Info, "Creating CustomerTaxiArrivingPage");

            TaxiId = taxiId;
            OrderId = orderId;

            // The customer's position is the route destination. DrawRoute stays off until the
            // first taxi location gives the map a Source.
            map = new TaxiMap
            {
                IsShowingUser = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Destination = LocationTracking.CurrentPosition,
                DrawRoute = false,
            };
            // A span of 0.1 degrees of latitude and longitude around the customer, until the first
            // taxi fix zooms to include the taxi.
            map.MoveToRegion(new MapSpan(LocationTracking.CurrentPosition, 0.1, 0.1));
            // Both children sit in the same Grid cell, so the button row overlays the map, and its
            // End vertical option keeps it at the bottom.
            Grid root = new Grid();
            root.Children.Add(map);
            root.Children.Add
            (
                new StackLayout
                {
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 30,
                    Children =
                    {
                        new Button
                        {
                            Text = "  " + Translation.GetText(Trx.General_Cancel) +"  ",
                            BackgroundColor=Color.Red,
                            TextColor=Color.White,
                            Margin=new Thickness(0,10,0,30),
                            FontAttributes = FontAttributes.Bold,
                            Command = new Command(cancelRequest)
                        },
                        new Button
                        {
                            Text = "  " + Translation.GetText(Trx.General_Pickup) +"  ",
                            BackgroundColor=Color.Green,
                            TextColor=Color.White,
                            Margin=new Thickness(0,10,0,30),
                            FontAttributes = FontAttributes.Bold,
                            Command = new Command(pickup)
                        }
                    }
                }
            );
            Content = root;
            // Each name subscribed here must be unsubscribed with the same name and type arguments
            // in CleanupPage.
            MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseGetTaxiLocation", taxiLocationUpdate);
            MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseCustomerCancelTaxiRequest", cancelTaxiResponse);
            MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseCustomerTaxiPickup", pickupResponse);
            MessagingCenter.Subscribe<Xamarin.Forms.Application>(this, "CancelTaxi", taxiCancelled);
            MessagingCenter.Subscribe<Xamarin.Forms.Application>(this, "TaxiPickup", taxiPickup);
        }

        /// <summary>
        /// Handles the app-wide "TaxiPickup" event. The alert is only queued on the main thread,
        /// and ClosePage runs straight away without waiting for it.
        /// </summary>
        void taxiPickup(Xamarin.Forms.Application obj)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                DisplayAlert(
                    Translation.GetText(Trx.General_Complete),
                    Translation.GetText(Trx.Taxi_TaxiPickupComplete),
                    Translation.GetText(Trx.General_OK));
            });
            ClosePage("");
        }

        /// <summary>
        /// Handles the app-wide "CancelTaxi" event, reporting that the driver cancelled, with the
        /// same queue-then-close order as taxiPickup.
        /// </summary>
        void taxiCancelled(Xamarin.Forms.Application obj)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                DisplayAlert(
                    Translation.GetText(Trx.General_Cancelled),
                    Translation.GetText(Trx.Taxi_TaxiDriverCancelled),
                    Translation.GetText(Trx.General_OK));
            });
            ClosePage("");
        }

        /// <summary>
        /// msg_no 200 marks success and closes towards "MainPage". Any other value, or a missing
        /// one (defaulting to 0), shows an error alert that is not awaited.
        /// </summary>
        void pickupResponse(APICall arg1, JsonObj json)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (json.getInt("msg_no", 0) == 200)
                {
                    ClosePage("MainPage");
                }
                else
                {
                    DisplayErrorAlert(Trx.Error_UnableToCompleteRequest).DoNotAwait();
                }
            });
        }

        /// <summary>
        /// On success this page pops itself off the modal stack directly instead of going through
        /// ClosePage.
        /// </summary>
        void cancelTaxiResponse(APICall arg1, JsonObj json)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (json.getInt("msg_no", 0) == 200)
                {
                    await BaseApp.PopModalPage(this, true);
                }
                else
                {
                    await DisplayErrorAlert(Trx.Taxi_UnableToCancelTaxi);
                }
            });
        }

        void pickup(object obj)
        {
            // Fire-and-forget. The outcome arrives later in pickupResponse.
            APICall.Call("CustomerTaxiPickup", "&OrderId=" + OrderId);
        }

        void cancelRequest(object obj)
        {
            // Fire-and-forget. The outcome arrives later in cancelTaxiResponse.
            APICall.Call("CustomerCancelTaxiRequest", "&OrderId=" + OrderId);
        }

        /// <summary>
        /// One step of the polling loop. If the page has disappeared since the last step, it ends
        /// the loop and clears the flag, so the next OnAppearing knows it must restart polling.
        /// </summary>
        void requestTaxiUpdate()
        {
            if (disappearing)
            {
                disappearing = false;
                Logger.Log(LogLevel.Info, "Taxi Update Cancelled");
                return;
            }
            APICall.Call("GetTaxiLocation", "&taxiId=" + TaxiId);
        }

        void taxiLocationUpdate(APICall arg1, JsonObj json)
        {
            // A non-200 response skips the map update but still schedules the next poll below, so
            // failures do not end the loop.
            if (json.getInt("msg_no", 0) == 200)
            {
                // A missing Lat or Lng defaults to 0.
                taxiPosition = new Position(json.getDouble("Lat", 0), json.getDouble("Lng", 0));
                Device.BeginInvokeOnMainThread(() =>
                {
                    // On the first fix, the taxi becomes the route source, the pin is created, and
                    // the view zooms to show both the customer and the taxi. Later fixes only move
                    // the existing pin.
                    if (!pinAdded)
                    {
                        map.Source = taxiPosition;
                        map.DrawRoute = true;

                        taxiPin = new TaxiPin()
                        {
                            Label = "Taxi " + TaxiId,
                            Position = taxiPosition,
                            Type = PinType.SearchResult,
                            Id = "Taxi",
                            TaxiImageId = 0,
                            TaxiId = TaxiId
                        };
                        map.AddCustomPin(taxiPin);

                        map.ZoomCurrentPosToInclude(taxiPosition);
                        pinAdded = true;
                    }
                    else
                    {
                        taxiPin.Position = taxiPosition;
                    }
                    // Sent after every successful location, whether it created the pin or moved
                    // it.
                    MessagingCenter.Send<Page>(this, "TaxiPositionsUpdated");
                });
            }
            
            // Sleeps on a thread-pool thread, not the UI thread, giving 5000 ms (5 s) between a
            // response and the next request.
            Task.Run(() =>
            {
                Thread.Sleep(5000);
                requestTaxiUpdate();
            });
        }

        TaxiMap map;

        bool pinAdded;

        TaxiPin taxiPin;

        long OrderId;

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            disappearing = true;
        }

        /// <summary>
        /// If the page is hidden for under 5 s, OnAppearing finds the flag still set, clears it and
        /// returns, because the loop is still running. If it is hidden longer, the next poll clears
        /// the flag and stops, so OnAppearing finds it false and calls requestTaxiUpdate to
        /// restart. On first appearance the flag is false, which starts polling.
        /// </summary>
        bool disappearing;
        protected override void OnAppearing()
        {
            Logger.Log(LogLevel.Info, "Appearing CustomerTaxiArrivingPage");
            base.OnAppearing();
            if (disappearing)
            {
                disappearing = false;
                return;
            }
            requestTaxiUpdate();
        }

        public override void CleanupPage()
        {
            MessagingCenter.Unsubscribe<APICall, JsonObj>(this, "APIResponseGetTaxiLocation");
            MessagingCenter.Unsubscribe<APICall, JsonObj>(this, "APIResponseCustomerCancelTaxiRequest");
            MessagingCenter.Unsubscribe<APICall, JsonObj>(this, "APIResponseCustomerTaxiPickup");
            MessagingCenter.Unsubscribe<Xamarin.Forms.Application>(this, "CancelTaxi");
            MessagingCenter.Unsubscribe<Xamarin.Forms.Application>(this, "TaxiPickup");
            base.CleanupPage();
        }
    }
}
