/*
 * Shows a full-screen map for an incoming request, with a title banner at the top, the customer's
 * pin, and Decline/Accept buttons at the bottom. If the source position is (0,0), the map just
 * centres on the target with a plain pin. Otherwise it draws a route from source to target and
 * zooms to fit it. Decline, Accept, and a "Failed" or "Ended" call status all end in ClosePage,
 * and these handlers are virtual so derived pages can replace them. While visible, the page
 * listens for location updates and re-zooms on the first one. CleanupPage drops the call-status
 * subscription.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ZendeTo
{
    public class BaseMapNotificationPage : CustomContentDetailPage
    {
        /// <summary>
        /// Customer location; used as the pin position and as the route destination.
        /// </summary>
        public Position TargetPosition;
        TaxiMap TargetMap;
        /// <summary>
        /// Holds the buttons side by side: RedButton in column 0, GreenButton in column 1.
        /// </summary>
        public Grid BottomStack;
        public long OrderId;
        public Button RedButton, GreenButton;
        /// <summary>
        /// Turns true on the first location update, so the zoom to include the route happens once
        /// rather than on every fix.
        /// </summary>
        bool gotCurrentPosition;

        /// <summary>
        /// Overwritten by the constructor's title before the banner label reads it.
        /// </summary>
        string RequestTitle = "Request";

        public BaseMapNotificationPage(Position targetPosition, Position sourcePosition, long orderId, string title, PageTerminationMethod terminate)
        {
            OrderId = orderId;

            Logger.Log(LogLevel.Debug, "Base Map Notification: Order=" + OrderId + ", Caller Position=" + targetPosition.Latitude + "," + targetPosition.Longitude);
            // Stays subscribed until CleanupPage unsubscribes; each message is routed to
            // handleCallStatus.
            MessagingCenter.Subscribe<BaseActiveCall, string>(this, "CallStatus", handleCallStatus);

            TerminationMethod = terminate;

            RequestTitle = title;

            TargetPosition = targetPosition;

            var deviceWidth = DependencyService.Get<IAppVersion>().DeviceWidth;

            Console.WriteLine("Device Width=" + deviceWidth);

            BackgroundColor = Color.Black;

            TargetMap = new TaxiMap
            {
                IsShowingUser = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                AnnotationImage = "icons8locationfilled50.png"
            };

            var targetPin = new TaxiPin
            {
                Label = Translation.GetText(Trx.General_Customer),
                Position = targetPosition,
                Type = PinType.SavedPin,
                Id = "Taxi",
                TaxiImageId = 0,
                TaxiId = 1
            };

            // A source of exactly (0,0) is treated as "no source", e.g. a request with no driver
            // position shows only the customer pin.
            if (sourcePosition.Equals(new Position(0, 0)))
            {
                TargetMap.DrawRoute = false;
                // Span of 0.1 degrees in latitude and longitude, centred on the customer.
                TargetMap.MoveToRegion(new MapSpan(targetPosition, 0.1, 0.1));
                TargetMap.AddRegularPin(targetPin);
            }
            else
            {
                // With a real source, the route runs from sourcePosition to targetPosition and the
                // view zooms to cover the current position and the route.
                TargetMap.Source = sourcePosition;
                TargetMap.Destination = targetPosition;
                TargetMap.DrawRoute = true;
                TargetMap.ZoomCurrentPosToIncludeRoute();

                TargetMap.AddCustomPin(targetPin);
            }

            GreenButton = new Button
            {
                Text = "  " + Translation.GetText(Trx.General_Accept) + "  ",
                BackgroundColor = Color.Green,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                Command = new Command(GreenClicked),
                Margin = new Thickness(15, 0, 15, 0)
            };

            RedButton = new Button
            {
                Text = "  " + Translation.GetText(Trx.General_Decline) + "  ",
                BackgroundColor = Color.Red,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                Command = new Command(RedClicked),
                Margin = new Thickness(15, 0, 15, 0)
            };


            BottomStack = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(10, 0, 10, DeviceDependent.BottomMargin + 20)
            };

            BottomStack.Children.Add(RedButton, 0, 0);
            BottomStack.Children.Add(GreenButton, 1, 0);

            // Grid children without row or column share one cell: the map fills it, while the
            // banner and buttons overlay it at top and bottom through their VerticalOptions.
            Content = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    TargetMap,
                    new StackLayout()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Start,
                        Margin = new Thickness(10, DeviceDependent.TopMargin+20, 10, 0),
                        Padding = new Thickness(10),
                        BackgroundColor = Color.Black,
                        Children =
                        {
                            new Label
                            {
                                Text = RequestTitle,
                                TextColor = Color.White,
                                FontSize = DeviceDependent.FontSize(32)
                            }
                        }
                    },
                    BottomStack
                }
            };
        }

        /// <summary>
        /// Status strings are compared exactly, so only "Failed" and "Ended" close the page; other
        /// values are just logged.
        /// </summary>
        public virtual void handleCallStatus(BaseActiveCall call, string status)
        {
            Logger.Log(LogLevel.Debug, "Call Status: " + status);
            if (status == "Failed" || status == "Ended")
            {
                ClosePage();
            }
        }

        public virtual void GreenClicked(object obj)
        {
            ClosePage();
        }

        public virtual void RedClicked(object obj)
        {
            ClosePage();
        }

        /// <summary>
        /// Location callbacks may arrive off the UI thread, so the map update is posted to the main
        /// thread; the null check covers calls after the map is gone.
        /// </summary>
        void OnLocationTracker(object sender, Position e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (TargetMap != null)
                {
                    if (!gotCurrentPosition)
                    {
                        TargetMap.ZoomCurrentPosToIncludeRoute();
                    }
                    gotCurrentPosition = true;
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The monitor is added here and removed in OnDisappearing, so each appearance
            // registers exactly one callback.
            LocationTracking.AddLocationMonitor(OnLocationTracker);
        }

        protected override void OnDisappearing()
        {
            LocationTracking.RemoveLocationMonitor(OnLocationTracker);

            base.OnDisappearing();
        }

        public override void CleanupPage()
        {
            // Unsubscribing before the base cleanup stops later call-status messages from reaching
            // a closed page.
            MessagingCenter.Unsubscribe<BaseActiveCall, string>(this, "CallStatus");

            base.CleanupPage();
        }
    }
}
