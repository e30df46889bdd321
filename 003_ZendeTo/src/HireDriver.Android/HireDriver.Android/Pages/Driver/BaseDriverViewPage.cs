/*
 * Shows a driver a map that follows their position, with one or two switches that set their online
 * status for an activity. The constructor draws the page, subscribes to the status reply and asks
 * the server for the current status; that reply sets the switches and starts or stops position
 * posting. Each switch sends SetOnlineStatus for its own function number. Position posting runs
 * while either switch is on and stops only when both are off. The second switch exists only when
 * Function2 is above zero; otherwise onlineSwitcher2 stays null.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using System;
using Newtonsoft.Json;
using System.Net.Http;

namespace ZendeTo
{
	public class BaseDriverViewPage : CustomContentDetailPage
	{
		Map TargetMap;

		Switch onlineSwitcher;
		Switch onlineSwitcher2;
		public int Function;
		public int Function2;

		Label onlineLabel;
		Label onlineLabel2;

		Trx OnlineTxt1;
		Trx OnlineTxt2;

		int Activity;

		public BaseDriverViewPage(int activity, int function = 0, int function2 = 0, Trx onlineTxt1 = Trx.Blank, Trx onlineTxt2 = Trx.Blank)
		{
			Activity = activity;
			Function = function;
			Function2 = function2;

			OnlineTxt1 = onlineTxt1;
			OnlineTxt2 = onlineTxt2;

			BackgroundColor = Color.Black;

			TargetMap = new Map
			{
				IsShowingUser = true
			};

			// Centres the map on the last known position with a span of 0.1 degrees in latitude
			// and longitude. OnLocationChanged repeats this on each position update.
			TargetMap.MoveToRegion(new MapSpan(LocationTracking.CurrentPosition, 0.1, 0.1));

			onlineSwitcher = new Switch
			{
				IsToggled = false
			};
			onlineSwitcher.Toggled += OnOnlineToggled;

			onlineLabel = new Label
			{
				Text = Translation.GetText(onlineTxt1),
				TextColor = Color.White,
			};

			StackLayout onlineLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(10, 0, 10, 0),
				Children = { onlineLabel, onlineSwitcher },
			};

			// A Function2 of zero or less means the page has a single switch, and onlineSwitcher2
			// and onlineLabel2 stay null.
			if (Function2 > 0)
			{
				onlineLabel2 = new Label
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HorizontalTextAlignment = TextAlignment.Center,
					Text = Translation.GetText(onlineTxt2),
					TextColor = Color.White,
				};

				onlineSwitcher2 = new Switch
				{
					HorizontalOptions = LayoutOptions.End,
					IsToggled = false
				};

				onlineSwitcher2.Toggled += OnOnline2Toggled;

				onlineLayout.Children.Add(onlineLabel2);
				onlineLayout.Children.Add(onlineSwitcher2);
			}

			// The last stack has no children, so it only adds its 20 top and 50 bottom margin
			// below the map.
			StackLayout rowStack = new StackLayout
			{
				Children = { GetNavStack(), onlineLayout, TargetMap,
						new StackLayout
						{
							Orientation = StackOrientation.Horizontal,
							HorizontalOptions = LayoutOptions.Center,
							Spacing = 30,
							Margin = new Thickness(0, 20, 0, 50),
						},
				},
			};


			Content = rowStack;

			// The subscription is made before the request so the reply cannot arrive unheard.
			MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseGetOnlineStatus", GetOnlineStatusResponse);

			APICall.Call("GetOnlineStatus", "&activity=" + activity, true, null);
		}

		void OnLocationChanged(object sender, Position e)
		{
			TargetMap.MoveToRegion(new MapSpan(LocationTracking.CurrentPosition, 0.1, 0.1));
		}

		void OnOnlineToggled(object sender, ToggledEventArgs e)
		{
			Console.WriteLine("Online Toggled");
			if (onlineSwitcher.IsToggled == true)
			{
				// Turn GPS on...
				LocationTracking.StartPostingPosition(PostLocationEvent.Online);

				// Send Status To Server
				APICall.Call("SetOnlineStatus", "&activity=" + Activity + "&function=" + Function + "&status=1", true, null);
			}
			else
			{
				// Turn GPS off
				if (onlineSwitcher2 == null || onlineSwitcher2.IsToggled == false)
				{
					LocationTracking.StopPostingPosition(PostLocationEvent.Online);
				}

				// Send Status To Server
				APICall.Call("SetOnlineStatus", "&activity=" + Activity + "&function=" + Function + "&status=0", true, null);
			}
		}

		void OnOnline2Toggled(object sender, ToggledEventArgs e)
		{
			Console.WriteLine("Online Toggled");
			if (onlineSwitcher2.IsToggled == true)
			{
				// Turn GPS on...
				LocationTracking.StartPostingPosition(PostLocationEvent.Online);

				// Send Status To Server
				APICall.Call("SetOnlineStatus", "&activity=" + Activity + "&function=" + Function2 + "&status=1", true, null);
			}
			else
			{
				// Turn GPS off
				if (onlineSwitcher.IsToggled == false)
				{
					LocationTracking.StopPostingPosition(PostLocationEvent.Online);
				}

				// Send Status To Server
				APICall.Call("SetOnlineStatus", "&activity=" + Activity + "&function=" + Function2 + "&status=0", true, null);
			}
		}

		void GetOnlineStatusResponse(APICall api, JsonObj json)
		{
			Device.BeginInvokeOnMainThread(() =>
		   	{

		      	int activity = json.getInt("activity");
		      	// Every subscribed page gets this message, so replies for a different activity are
		      	// ignored.
		      	if (activity != Activity) return;

		      	JsonObj onlineJson = json.getJson("online");

				// Status is keyed by the function number as a string. For example, Function 3
				// reads key "3", and a missing key defaults to 0, meaning off.
				bool on1 = onlineJson.getInt("" + Function, 0) > 0;

				// Assigning IsToggled raises Toggled when the value changes, so the toggle handler
				// also runs and posts SetOnlineStatus with the same state.
				onlineSwitcher.IsToggled = on1;

				bool on2 = false;

				if (Function2 > 0)
				{
					bool temp = onlineJson.getInt("" + Function2, 0) > 0;

					onlineSwitcher2.IsToggled = temp;

					on2 = temp;
				}

				if (on1 || on2)
				{
					LocationTracking.StartPostingPosition(PostLocationEvent.Online);
				}
				else
				{
					LocationTracking.StopPostingPosition(PostLocationEvent.Online);
				}
		   	});
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// The map follows the position only while the page is visible, and OnDisappearing
			// removes the monitor again.
			LocationTracking.AddLocationMonitor(OnLocationChanged);
		}

		protected override void OnDisappearing()
		{
			LocationTracking.RemoveLocationMonitor(OnLocationChanged);
			base.OnDisappearing();
		}
	}
}
