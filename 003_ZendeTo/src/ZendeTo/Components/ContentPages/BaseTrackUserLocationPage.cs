/*
 * Shows a map that polls the server for another user's position and draws that user as a pin which
 * moves with each update. OnAppearing subscribes to the "APIResponseGetUserLocation" message and
 * calls requestUserUpdate, which sends the GetUserLocation call. Each response arrives in
 * userLocationUpdate, which adds or moves the pin and then schedules the next request on a
 * background task, so the polling runs as a self-repeating loop. OnDisappearing only raises the
 * disappearing flag. The loop checks that flag at its next request and ends there, so the flag is
 * the state OnAppearing, OnDisappearing and the loop all share.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using System.Threading;

namespace ZendeTo {
	public class BaseTrackUserLocationPage : CustomContentDetailPage
	{
		Position taxiPosition;
		TaxiMap map;
		/// <summary>
		/// False until the first successful response, which creates userPin; every later response
		/// only moves that pin.
		/// </summary>
		Boolean pinAdded = false;
		TaxiPin userPin;
		/// <summary>
		/// Set by OnDisappearing and cleared either by requestUserUpdate, which then ends the loop,
		/// or by OnAppearing, when the page comes back before the loop has seen the flag.
		/// </summary>
		Boolean disappearing = false;
		String GetLocationParameters;
		/// <summary>
		/// (0,0) means "no destination": no destination pin is added and the map's destination
		/// stays at the device's current position.
		/// </summary>
		public Position DestinationPosition = new Position (0, 0);
		string userLabel = "";
		public Grid BottomBtnGrid;
		Button myLocationButton;
		string CallingExtension = "";
		string CalledName = "";
        /// <summary>
        /// Seconds to wait between polls; a positive "next" value in a response replaces it,
        /// otherwise the previous value is kept.
        /// </summary>
        int locationRefreshRate = 15;

		public BaseTrackUserLocationPage (string getparams, string label, Position DestPosition, string annotImage = "taxi50.png", string callingExtension = "", string calledName = "") 
		{
			DestinationPosition = DestPosition;
            TerminationMethod = PageTerminationMethod.ModalPop;

            Logger.Log(LogLevel.Info, "Creating BaseTrackUserLocationPage");
			// Sent unchanged as the parameter string of every GetUserLocation call.
			GetLocationParameters = getparams;
			userLabel = label;
            
			CallingExtension = callingExtension;
			CalledName = calledName;

			map = new TaxiMap {
				IsShowingUser = true,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Destination = LocationTracking.CurrentPosition,
				DrawRoute = false,
				AnnotationImage = annotImage
			};

			if (!DestinationPosition.Equals (new Position (0, 0))) {
				map.Destination = DestinationPosition;
				map.AddRegularPin (new Pin () {
					Label = "Dest",
					Position = DestinationPosition,
					Type = PinType.Place,
					Id = "Dest",
				}); 
			}

			// Centres the map on the device once a position is known; the map is touched only on
			// the main thread because the callback may arrive elsewhere.
			LocationTracking.GetCurrentPosition (delegate(Position pos) {
				Device.BeginInvokeOnMainThread (delegate() {
                    map.MoveToRegion(new MapSpan(pos, 0.1, 0.1));
				});
			});

			BottomBtnGrid = new Grid { 
				VerticalOptions = LayoutOptions.End , 
            	HorizontalOptions = LayoutOptions.FillAndExpand ,
            	ColumnSpacing = DeviceDependent.proportionalWidth(20.0D),
            	Margin = new Thickness(DeviceDependent.proportionalWidth(10), 0, DeviceDependent.proportionalWidth(10), DeviceDependent.BottomMargin + 5.0D ), 
			};

			BottomBtnGrid.Children.Add(new Button () {
				Text = "  " + Translation.GetText(Trx.General_Back) + "  ",
                BackgroundColor = Color.Red,
                TextColor = Color.White, 
				FontAttributes = FontAttributes.Bold, 
				Command = new Command(() => ClosePage("",null,false,1))
				
			}, 0, 0);
			
			myLocationButton = new Button { 
				Image = "mylocation48.png", 
				IsVisible = true, 
				Margin = new Thickness(10, DeviceDependent.TopMargin, 10, 10),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Start,
				Command = new Command(obj => {
					LocationTracking.GetCurrentPosition(delegate(Position pos) {
						Device.BeginInvokeOnMainThread (delegate() {
							map.MoveToRegion(MapSpan.FromCenterAndRadius(pos, Distance.FromMiles(2)));
						});
					});
				})
			};

			// Children added without a row or column all share the first cell, so the buttons are
			// drawn on top of the map.
			var absoluteLayout = new Grid();
			absoluteLayout.Children.Add(map);
			absoluteLayout.Children.Add(BottomBtnGrid);
			// The own-location button is added only on platforms other than Android.
			if (!DeviceDependent.IsAndroid ())
				absoluteLayout.Children.Add (myLocationButton);

			Content = absoluteLayout;

		}

		/// <summary>
		/// Opens a modal call page using the extension and name given to the constructor.
		/// </summary>
		public void callUser(Object obj) {
			Logger.Log(LogLevel.Info, "Calling User");
			BaseApp.ShowModalPage (new InCallPage (CallingExtension, CalledName, PageTerminationMethod.ModalPop, new System.Collections.Generic.List<NameValueItem> ()));
		}

		/// <summary>
		/// Ends the polling loop if the page has disappeared since the last poll, unsubscribing so
		/// later responses are ignored; otherwise sends the request, whose answer reaches
		/// userLocationUpdate through MessagingCenter.
		/// </summary>
		void requestUserUpdate()
		{
			Logger.Log (LogLevel.Info, "******* Running RequestUserUpdate *********");
			if (disappearing)
			{
				disappearing = false;
				MessagingCenter.Unsubscribe<APICall, JsonObj>(this, "APIResponseGetUserLocation");
				Logger.Log(LogLevel.Info, "********** Location Update Cancelled *********");
				return;
			}
			APICall.Call("GetUserLocation", GetLocationParameters);
		}

		void userLocationUpdate(APICall arg1, JsonObj json)
		{
			int msgNo = json.getInt("msg_no", 0);
			if (msgNo == 200) {
				// For example, "next": 30 makes the following poll wait 30000 ms; a missing or
				// zero "next" keeps the current rate.
				if( json.getInt("next", 0 ) > 0 ) {
                    locationRefreshRate = json.getInt("next", 0);
				}
				Logger.Log (LogLevel.Info, "Notified map of new location 1");
				taxiPosition = new Position (json.getDouble ("Lat", 0), json.getDouble ("Lng", 0));
				Device.BeginInvokeOnMainThread(delegate() {
					Logger.Log (LogLevel.Info, "Notified map of new location 2");
					// The first fix sets the route source, creates the pin and zooms to include
					// it; route drawing is switched on only after the source exists.
					if (!pinAdded) {
						Logger.Log (LogLevel.Info, "******* Adding Pin ***********");
						map.Source = taxiPosition;
						userPin = new TaxiPin() {
							Label = userLabel, 
							Position = taxiPosition,
							Type = PinType.Place,
							Id = "Taxi",
							TaxiImageId = 0,
							TaxiId = 1
						};
						map.AddCustomPin(userPin);
						map.ZoomCurrentPosToInclude (taxiPosition);
						
	                    pinAdded = true;
						map.DrawRoute = true;
	                } else {
						userPin.Position = taxiPosition;
	                }

					Logger.Log (LogLevel.Info, "Notified map of new location 3");
					// Tells listeners that pin positions changed so they can redraw.
					MessagingCenter.Send<Page> (this, "TaxiPositionsUpdated");
				});
			} else if(msgNo == 408) {
				MessagingCenter.Unsubscribe<APICall, JsonObj>(this, "APIResponseGetUserLocation");
				Device.BeginInvokeOnMainThread(delegate() {
					ClosePage("", null, false, 1);
				});
				return;
			}
            
			// Runs for every status except 408, so a failed response is retried after the same
			// delay.
			Task.Run (delegate {
                Thread.Sleep(locationRefreshRate*1000);
				requestUserUpdate();				
			});

		}

		/// <summary>
		/// Moves each pin with a non-zero NewPosition toward it in one-second slices. Each call
		/// sleeps up to 1000 ms and sets steps to ceil(msec / 1000). It moves the pin by 1 / (steps
		/// − nAnimationStep) of the remaining gap, broadcasts the update, and calls itself with
		/// msec − 1000 while steps &gt; 1. For example, msec = 2500 gives a 1000 ms sleep and steps
		/// = 3.
		/// </summary>
		void AnnimatePins(int msec)
		{
			Task.Run(delegate {
				int splits = 1000;
				Thread.Sleep(Math.Min(splits,msec));
				int steps = (int) Math.Ceiling((double) msec  / (double) splits);
				foreach (TaxiPin pin in map.TaxiPins)
				{
					if (!pin.NewPosition.Equals(new Position(0,0))) {
						int rem_steps = steps - pin.nAnimationStep;
						Position movingPosition = new Position (pin.Position.Latitude + (pin.NewPosition.Latitude - pin.Position.Latitude) / rem_steps, 
													pin.Position.Longitude + (pin.NewPosition.Longitude - pin.Position.Longitude) / rem_steps);
						pin.Position = movingPosition;
						Logger.Log (LogLevel.Info, "New Position=" + OtherExtensions.GetUrlParams (movingPosition, ""));

						pin.nAnimationStep ++;
					}
					
				}
				MessagingCenter.Send<Page> (this, "TaxiPositionsUpdated");
				if( steps > 1 )				
					AnnimatePins(msec - splits);
			});
		} 

		protected override void OnDisappearing ()
		{	
			LocationTracking.RemoveLocationMonitor(OnLocationChanged);
			Logger.Log(LogLevel.Info, "************ Stopping User Loc Update Request *************");
            base.OnDisappearing ();
			
			// Raised after the base call; the poll already waiting keeps its subscription until it
			// runs requestUserUpdate and sees this flag.
			disappearing = true;
			
		}

		protected override void OnAppearing()
		{
            Logger.Log(LogLevel.Info, "************ Appearing BaseTrackUserLocationPage ***************");
			base.OnAppearing();
            
			// If the flag is still set, the old loop is still running, so clearing the flag lets
			// it continue and avoids a second subscription and a second loop.
			if (disappearing) {
				disappearing = false;
				Logger.Log (LogLevel.Info, "Cancelled User Loc Update Stop");
			} else {
				Logger.Log (LogLevel.Info, "Starting User Loc Update Request");
				MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseGetUserLocation", userLocationUpdate, null);
				requestUserUpdate ();
			}
			// Registered on every appearance and removed again in OnDisappearing.
			LocationTracking.AddLocationMonitor(OnLocationChanged);
		}
		void OnLocationChanged(Object sender, Position e) {
		}
	}
}
