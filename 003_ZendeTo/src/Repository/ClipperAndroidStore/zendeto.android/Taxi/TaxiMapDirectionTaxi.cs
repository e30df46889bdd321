/*
 * Shows the driver a map from the current position to the customer's position, with Cancel and
 * Pickup buttons. Each button only sends an API call keyed by the order id. The response, and
 * customer-side cancel or pickup events, come back as MessagingCenter messages, and their handlers
 * run on the main thread. A successful pickup, from either side, closes this page and opens
 * TaxiDrivingToDestPage. The constructor registers four subscriptions and CleanupPage removes
 * them, so CleanupPage must run or the page keeps receiving messages.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ZendeTo
{
    public class TaxiMapDirectionTaxi : CustomContentDetailPage
    {
        /// <summary>
        /// These fields hold the map, the customer's position and the order id, all set once in the
        /// constructor.
        /// </summary>
        TaxiMap map;
        Position TargetPosition;
        long OrderId;

        public TaxiMapDirectionTaxi(long orderId, Position targetPosition)
        {
            // The page is shown modally, so ClosePage pops it that way.
            TerminationMethod = PageTerminationMethod.ModalPop;
            TargetPosition = targetPosition;
            OrderId = orderId;
            map = new TaxiMap
            {
                IsShowingUser = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Source = LocationTracking.CurrentPosition,
                Destination = targetPosition,
                DrawRoute = true
            };
            // The pin marks the customer; TaxiId and TaxiImageId are 0 because it stands for no
            // real taxi.
            var pin = new TaxiPin
            {
                Label = "",
                Position = targetPosition,
                Type = PinType.SearchResult,
                Id = "Taxi",
                TaxiImageId = 0,
                TaxiId = 0
            };
            // On Android this only adds to TaxiPins and not to Pins.
            map.AddCustomPin(pin);
            // The map centres on the current position and spans 2.5 times the offset; a target
            // 0.01 degrees of latitude away gives a 0.025-degree span.
            map.ZoomCurrentPosToInclude(targetPosition);
            Grid grid = new Grid
            {
                Children = {
                    map,
                    new StackLayout{
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.Center,
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 30,
                        Children = {
                            new Button
                            {
                                // The spaces pad the button text so the button is wider than its
                                // label.
                                Text = "  " + Translation.GetText(Trx.General_Cancel) + "  ",
                                BackgroundColor = Color.Red,
                                TextColor = Color.White,
                                Margin = new Thickness(0,10,0,30),
                                FontAttributes = FontAttributes.Bold,
                                Command = new Command(cancelRequest)
                            },
                            new Button
                            {
                                Text = "  " + Translation.GetText(Trx.General_Pickup) + "  ",
                                BackgroundColor = Color.Green,
                                TextColor = Color.White,                                
                                Margin = new Thickness(0,10,0,30),
                                FontAttributes = FontAttributes.Bold,
                                Command = new Command(pickup)
                            }
                        }
                    }
                }
            };
            Content = grid;
            // The message keys here must match those in CleanupPage exactly, or the subscriptions
            // stay alive.
            MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseCancelTaxi", cancelTaxiResponse);
            MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseTaxiPickup", pickupResponse);            
            MessagingCenter.Subscribe<Application>(this, "CustomerCancelTaxi", customerCancelledTaxi);
            MessagingCenter.Subscribe<Application>(this, "CustomerTaxiPickup", customerTaxiPickup);
        }

        // Handed by the background processing and indicates that the customer pickup is complete.
        private void customerTaxiPickup(Application obj)
        {
            // The page is closed first, then the alert is awaited, and only after it is dismissed
            // does the next page open.
            Device.BeginInvokeOnMainThread(async () =>
            {
                ClosePage();
                await DisplayAlert(Translation.GetText(Trx.General_Complete), Translation.GetText(Trx.Taxi_CustomerPickupComplete), Translation.GetText(Trx.General_OK));
                BaseApp.ShowModalPage(new TaxiDrivingToDestPage(OrderId), true).DoNotAwait();
            });

        }

        // Handed by the background processing and indicates that the customer cancelled the taxi.
        private void customerCancelledTaxi(Application obj)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The alert is not awaited, so the page closes straight after showing it.
                DisplayAlert(Translation.GetText(Trx.General_Cancelled), Translation.GetText(Trx.Taxi_CustomerCancelledTaxi), Translation.GetText(Trx.General_OK));
                ClosePage();
            });
        }

        // Handling the response of the driver informing the customer that the taxi has arrived.
        private void pickupResponse(APICall arg1, JsonObj json)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // A missing msg_no defaults to 0 and is treated as a failure, as is any value
                // other than 200.
                if (json.getInt("msg_no", 0) == 200)
                {
                    ClosePage();
                    BaseApp.ShowModalPage(new TaxiDrivingToDestPage(OrderId), true).DoNotAwait();
                }
                else
                    DisplayErrorAlert(Trx.Error_UnableToCompleteRequest).DoNotAwait();
            });
        }

        // Handling the response for the driver's request to cancel the taxi.
        private void cancelTaxiResponse(APICall arg1, JsonObj json)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (json.getInt("msg_no", 0) == 200)
                {
                    ClosePage();
                }
                else
                    DisplayErrorAlert(Trx.Taxi_UnableToCancelTaxi).DoNotAwait();
            });
        }

        // Informs the customer that the taxi has arrived.
        private void pickup(object obj)
        {
            // The order id is appended as a query fragment; the result arrives through
            // APIResponseTaxiPickup.
            APICall.Call("TaxiPickup", "&OrderId=" + OrderId);
        }


        // User pressed cancel.
        private void cancelRequest(object obj)
        {
            // The result arrives through APIResponseCancelTaxi.
            APICall.Call("CancelTaxi", "&OrderId=" + OrderId);
        }

        public override void CleanupPage()
        {
            MessagingCenter.Unsubscribe<APICall, JsonObj>(this, "APIResponseCancelTaxi");
            MessagingCenter.Unsubscribe<APICall, JsonObj>(this, "APIResponseTaxiPickup");
            MessagingCenter.Unsubscribe<Application>(this, "CustomerCancelTaxi");
            MessagingCenter.Unsubscribe<Application>(this, "CustomerTaxiPickup");
            base.CleanupPage();
        }
    }

}
