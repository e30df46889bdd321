/*
 * Shows a map that follows the device's location during a taxi ride, with one button to re-centre
 * it and one to report the ride as complete. Location updates are received only while the page is
 * visible. The two MessagingCenter subscriptions made in the constructor are removed in
 * CleanupPage. A successful completion reply opens a rating view, and both its rate and cancel
 * paths close the page and go to the main page. A customer completion message shows an alert and
 * closes the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
namespace ZendeTo
{
	public class TaxiDrivingToDestPage : CustomContentDetailPage
	{
        private TaxiMap map;
        private long OrderId;
        /// <summary>
        /// Position the map was last centred on; comparing it with the visible region's centre
        /// tells whether the user has panned away.
        /// </summary>
        Xamarin.Forms.Maps.Position LastPosition;
        /// <summary>
        /// Stays false until the first CenterMap call, so the first location update always centres
        /// the map.
        /// </summary>
        bool CurrentPositionSet = false;
        private Button myLocationButton;

		public TaxiDrivingToDestPage(long orderId)
        {
			TerminationMethod = PageTerminationMethod.ModalPop;

            this.OrderId = orderId;

			map = new TaxiMap()
			{
                IsShowingUser = true,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

            // my location button
            myLocationButton = new Button()
            {
                Image = "mylocation48.png",
                IsVisible = true,
                Margin = new Thickness(10, DeviceDependent.TopMargin + 10, 10, 10),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Command = new Command(OnLocationButtonClicked)
            };

            Grid grid = new Grid();
            grid.Children.Add(map);
            grid.Children.Add(myLocationButton);


            StackLayout buttonsStack = new StackLayout()
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Spacing = 30.0,
                Children =
                {
                    new Button()
                    {
                        // The spaces on both sides widen the button around its translated label.
                        Text = "  " + Translation.GetText(Trx.Taxi_RideComplete) + "  ",
                        BackgroundColor = Color.Green,
                        TextColor = Color.White,
                        Margin = new Thickness(0, 10, 0, 30),
                        FontAttributes = FontAttributes.Bold,
                        Command = new Command(complete),
                    }
                }
            };

			grid.Children.Add(buttonsStack);

			Content = grid;

            // These handlers stay registered until CleanupPage unsubscribes them; until then the
            // page keeps reacting to both messages.
            MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseTaxiRideComplete", (arg1, json) => completeTaxiResponse(arg1, json));
            MessagingCenter.Subscribe<Xamarin.Forms.Application>(this, "CustomerTaxiComplete", (app) => customerTaxiComplete(app));
        }
        void OnLocationButtonClicked(object obj)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Re-centring also resets LastPosition to the map centre, so automatic following
                // resumes on later updates after the user had panned away.
                CenterMap();
            });
        }

        void LocationTracking_LocationChanged(object sender, Xamarin.Forms.Maps.Position e)
        {
            // The event's position argument is not used; CenterMap reads
            // LocationTracking.CurrentPosition instead.
            if (!CurrentPositionSet)
            {
                CenterMap();
                return;
            }
            Xamarin.Forms.Maps.MapSpan span = map.VisibleRegion;
            if (span != null)
            {
                Xamarin.Forms.Maps.Position OldPos = map.VisibleRegion.Center;
                // If the map centre still matches the last centred position, the user has not
                // moved the map, so it follows the new location. Otherwise the user's panning is
                // kept and both positions are only logged.
                if (OtherExtensions.Distance(OldPos, LastPosition) < 0.0000001)
                {
                    CenterMap();
                }
                else
                {
                    Logger.Log(LogLevel.Info, "Map Center = " + OldPos.Latitude + "," + OldPos.Longitude);
                    Logger.Log(LogLevel.Info, "LastPos = " + LastPosition.Latitude + "," + LastPosition.Longitude);
                }
            }
            else
            {
                CenterMap();
            }
        }

        Xamarin.Forms.Maps.MapSpan GetSpanFromPos(Xamarin.Forms.Maps.Position pos)
        {
            // A span of 0.01 degrees each way is used only when the map has no visible region yet;
            // otherwise the current zoom is kept.
            double Lat = 0.01;
            double Lon = 0.01;
            Xamarin.Forms.Maps.MapSpan span = map.VisibleRegion;
            if (span != null)
            {
                Lat = span.LatitudeDegrees;
                Lon = span.LongitudeDegrees;
            }
            LastPosition = LocationTracking.CurrentPosition;
            return new Xamarin.Forms.Maps.MapSpan(pos, Lat, Lon);
        }

        void CenterMap()
        {
            LastPosition = LocationTracking.CurrentPosition;
            map.MoveToRegion(GetSpanFromPos(LastPosition));
            CurrentPositionSet = true;
        }

        private void customerTaxiComplete(Xamarin.Forms.Application arg2)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                DisplayAlert(Translation.GetText(Trx.General_Complete), Translation.GetText(Trx.Taxi_CustomerRideComplete), Translation.GetText(Trx.General_OK));
            });

            // ClosePage runs right after the alert is queued, on the calling thread, without
            // waiting for the alert to be shown or dismissed.
            ClosePage("", null, false, 1);
        }

        private void completeTaxiResponse(APICall arg1, JsonObj json)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // A missing msg_no reads as 0 and so takes the error path; only 200 opens the
                // rating view.
                if (json.getInt("msg_no", 0) == 200)
                {
                    var rateView = new RateView("How was your Taxi Ride?", rating =>
                    {
                        Logger.Log(LogLevel.Info, "Rating=" + rating);
                        // The rating is sent together with this page's OrderId before the page
                        // closes.
                        APICall.Call("RateActivity", "&OrderId=" + this.OrderId + "&rating=" + rating, true);
                        ClosePage("", null, false, 1);
                        BaseApp.GotoMainPage();
                    }, () =>
                    {
                        Logger.Log(LogLevel.Info, "Cancelled");
                        ClosePage("", null, false, 1);
                        BaseApp.GotoMainPage();
                    });
                    rateView.Show(false);
                }
                else
                {
                    await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);
                }
            });
        }

        private void complete(object obj)
        {
            // Only sends the request; nothing in this method waits for or inspects a reply.
            APICall.Call("TaxiRideComplete", "&OrderId=" + OrderId, true);
        }

        public override void CleanupPage()
        {
            MessagingCenter.Unsubscribe<APICall, JsonObj>(this, "APIResponseTaxiRideComplete");
            MessagingCenter.Unsubscribe<Xamarin.Forms.Application>(this, "CustomerTaxiComplete");
            base.CleanupPage();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the removal in OnDisappearing, so the map tracks location only while the
            // page is shown.
            LocationTracking.AddLocationMonitor(LocationTracking_LocationChanged);
        }

        protected override void OnDisappearing()
        {
            LocationTracking.RemoveLocationMonitor(LocationTracking_LocationChanged);
            base.OnDisappearing();
        }
	}
}
