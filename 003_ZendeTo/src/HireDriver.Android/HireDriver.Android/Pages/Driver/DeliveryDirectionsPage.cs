/*
 * Shows a full-screen route map from the driver's position to a delivery or pickup point for one
 * order, with buttons laid over it. From here the driver can call the customer, confirm delivery
 * or collection through a photo page, open turn-by-turn navigation, change the map type, or go
 * back. DeliveryDirection decides the confirm button's label, which photo page opens and the call
 * id prefix. The page listens for order-update replies and closes back to MainPage once a
 * DriverConfirmDelivery update reports success.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net.Http;

namespace ZendeTo
{
	public class DeliveryDirectionsPage : CustomContentDetailPage
	{
		TaxiMap map;

		Position TargetPosition;

		long OrderId;

		Button myLocationButton;

		DeliveryDirectionType DeliveryDirection = DeliveryDirectionType.Delivery;

		public DeliveryDirectionsPage(long orderId, Position targetPosition, DeliveryDirectionType deliveryDirection = DeliveryDirectionType.Delivery)
		{
			TerminationMethod = PageTerminationMethod.ModalPop;
			
			TargetPosition = targetPosition;
			OrderId = orderId;

			DeliveryDirection = deliveryDirection;

			string image = "icons8locationfilled50.png";

			// The map draws a route from the driver's current position to the target, and the pin
			// below marks the target itself.
			map = new TaxiMap()
			{
				IsShowingUser = true,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Source = LocationTracking.CurrentPosition,
				Destination = targetPosition,
				DrawRoute = true,
				AnnotationImage = image
			};

			TaxiPin TopLocPin = new TaxiPin
			{
				Label = "",
				Position = targetPosition,
				Type = PinType.SearchResult,
				Id = "Taxi",
				TaxiImageId = 0,
				TaxiId = 0
			};

			map.AddCustomPin(TopLocPin);
			
			// Zooms so that both the current position and the target are in view.
			map.ZoomCurrentPosToInclude(targetPosition);

			// Grid.Children.Add takes column then row. Row 0 holds Satellite, Hybrid and Street,
			// and row 1 holds Call, Delivered/Collected and Directions, each in columns 0 to 2.
			Grid directionsGrid = new Grid()
			{
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 10, 0, 30)
			};

			directionsGrid.Children.Add(new Button()
			{
				Text = $"  {Translation.GetText(Trx.General_Call)}  ",
				BackgroundColor = Color.Red,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				Command = new Command(callCustomer)
			}, 0,1);

			directionsGrid.Children.Add(new Button()
			{
				Text = $"  {Translation.GetText(DeliveryDirection == DeliveryDirectionType.Delivery ? Trx.Delivery_Delivered : Trx.General_Collected)}  ",
				BackgroundColor = Color.Green,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				Command = new Command(deliveredOrPickup)
			}, 1,1);

            directionsGrid.Children.Add(new Button()
            {
                Text = $"  {Translation.GetText(Trx.Map_Directions)}  ",
                BackgroundColor = Color.Blue,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                Command = new Command(DetailedDirections)
            }, 2, 1);

            directionsGrid.Children.Add(new Button()
            {
                Text = $"  {Translation.GetText(Trx.Map_Satellite)}  ",
                BackgroundColor = Color.Brown,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                Command = new Command(SatelliteClicked)
            }, 0, 0);

            directionsGrid.Children.Add(new Button()
            {
                Text = $"  {Translation.GetText(Trx.Map_Hybrid)}  ",
                BackgroundColor = Color.Brown,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                Command = new Command(HybridClicked)
            }, 1, 0);

            directionsGrid.Children.Add(new Button()
            {
                Text = $"  {Translation.GetText(Trx.Map_Street)}  ",
                BackgroundColor = Color.Brown,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                Command = new Command(StreetClicked)
            }, 2, 0);


            myLocationButton = new Button
			{
				Image = "mylocation48.png",

				IsVisible = true,
				Margin = new Thickness(10, DeviceDependent.TopMargin, 10, 0),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Start,
				Command = new Command(OnLocationButtonClicked)
			};

			// Children of a grid with no rows or columns share one cell and overlap. The map fills
			// it, the back button sits top-left, the button grid sits at the bottom, and the
			// location button sits top-right.
			Grid rowGrid = new Grid();

			rowGrid.Children.Add(map);

			rowGrid.Children.Add(new Button()
			{
				Text = $"  « {Translation.GetText(Trx.General_Back)}  ",
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start,
				TextColor = Color.White,
				BackgroundColor = Color.Blue,
				FontAttributes = FontAttributes.Bold,
				Margin = new Thickness(10, DeviceDependent.TopMargin, 0, 0),
				Command = new Command(() => { ClosePage(); })
			});

            rowGrid.Children.Add(directionsGrid);

            // The my-location button is added only when DeviceDependent.IsAndroid() returns false.
            if (!DeviceDependent.IsAndroid()) rowGrid.Children.Add(myLocationButton);

            Content = rowGrid;

			// This message name is shared, so OrderUpdateResponse filters on updateType before
			// acting.
			MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseOrderUpdate", OrderUpdateResponse);
		}

		void OrderUpdateResponse(APICall arg1, JsonObj json)
		{
			// Every reply first calls UnblockInterface on the main thread. A msg_no of 200 then
			// closes back to MainPage, and any other value shows a generic error alert.
			if (json.getString("updateType") == "DriverConfirmDelivery")
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					await BaseApp.UnblockInterface();

					if (json.getInt("msg_no") == 200)
					{
						ClosePage("MainPage");
					}
					else 
					{
						await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);
					}
				});
			}
		}

		/// <summary>
		/// Both branches load the same order into GenericOrder.ActiveDriverOrder before opening a
		/// modal; only the photo page type depends on the direction.
		/// </summary>
		void deliveredOrPickup(Object obj)
		{
			if (DeliveryDirection == DeliveryDirectionType.Delivery)
			{
				GenericOrder.ActiveDriverOrder = GenericOrder.GetOrder(OrderId, OrderListType.Driver);

				OtherExtensions.DoNotAwait(BaseApp.ShowModalPage(new DeliveryDropoffPhotoPage(), true));
			}
			else
			{
				GenericOrder.ActiveDriverOrder = GenericOrder.GetOrder(OrderId, OrderListType.Driver);

				OtherExtensions.DoNotAwait(BaseApp.ShowModalPage(new DeliveryPickupPhotoPage(), true));
			}
		}

		void callCustomer(Object obj)
		{
			// The "o" start value is always overwritten. Order 42 gives "od42" for a delivery and
			// "op42" for a pickup, and that id is passed to InCallPage.
			string callId = "o";

			if (DeliveryDirection == DeliveryDirectionType.Delivery) callId = "od";
			else callId = "op";

			OtherExtensions.DoNotAwait(BaseApp.ShowModalPage(new InCallPage(callId + OrderId, "Customer", PageTerminationMethod.ModalPop, new List<NameValueItem>()), true));
		}

		void DetailedDirections(Object obj)
		{
            // Coordinates are written with the en-US culture so the decimal separator stays a dot
            // whatever the phone's locale. The "#.####" format rounds to at most four decimals, so
            // 12.34567 becomes "12.3457".
            string navURL = "https://www.google.com/maps/dir/?api=1&travelmode=driving&dir_action=navigate&destination=" +
                TargetPosition.Latitude.ToString("#.####", new System.Globalization.CultureInfo("en-US")) + "," +
                TargetPosition.Longitude.ToString("#.####", new System.Globalization.CultureInfo("en-US"));

			// A current position of (0, 0) counts as no fix, and then the URL carries only the
			// destination.
			if (LocationTracking.CurrentPosition != new Position(0, 0))
            {
                navURL += "&origin=" + LocationTracking.CurrentPosition.Latitude.ToString("#.####", new System.Globalization.CultureInfo("en-US")) + "," +
                    LocationTracking.CurrentPosition.Longitude.ToString("#.####", new System.Globalization.CultureInfo("en-US"));
            }


			if (Device.RuntimePlatform == Device.iOS)
            {
                Logger.Log(LogLevel.Info, "Google Maps URL = " + navURL);

                Device.OpenUri(new Uri(navURL));
			}
            else if (Device.RuntimePlatform == Device.Android)
            {
                Device.OpenUri(new Uri(navURL));
			}
			else if (Device.RuntimePlatform == Device.UWP)
			{
				Device.OpenUri(new Uri("bingmaps:?rtp=adr.394 Pacific Ave San Francisco CA~adr.One Microsoft Way Redmond WA 98052"));
			}
		}

		void OnLocationButtonClicked(object sender)
		{
			// Recentres on the driver with a radius of one mile, leaving the route and map type as
			// they are.
			map.MoveToRegion(MapSpan.FromCenterAndRadius(LocationTracking.CurrentPosition, Distance.FromMiles(1)));
		}

        /// <summary>
        /// The three map-type handlers only switch map.MapType; the route and pins stay as they
        /// are.
        /// </summary>
        void HybridClicked(object sender)
        {
            map.MapType = MapType.Hybrid;
        }

        void StreetClicked(object sender)
        {
            map.MapType = MapType.Street;
        }

        void SatelliteClicked(object sender)
        {
            map.MapType = MapType.Satellite;
        }

        void OnLocationTracker(object sender, Position e)
		{
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			LocationTracking.AddLocationMonitor(OnLocationTracker);
		}

		protected override void OnDisappearing()
		{
			LocationTracking.RemoveLocationMonitor(OnLocationTracker);
			base.OnDisappearing();
		}
	}
}
