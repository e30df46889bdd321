/*
 * Builds a black, scrollable navigation menu with section headers, link rows and one-pixel white
 * separator lines. Each link and separator under a section is also registered with
 * MenuItem.AddItem under a group number: 0 for the "Shopper" rows, 2 for the "Delivery Service"
 * rows and 1 for the "Driver" rows. Tapping a header calls MenuItem.ShowGroup with that section's
 * number. The "Driver" section is added only when AccountInfo.IsDriver is true. The constructor
 * ends with ShowGroup(0), after every group has been registered.
 */
using Xamarin.Forms;
namespace ZendeTo
{
	public class MenuPage : ContentPage
	{
		public MenuPage()
		{
			var buyHeader = new Label { Text = "Shopper", TextColor = Color.White, Margin = new Thickness(0, 20, 0, 20) };
			// The tap handler passes only the group number, so it must match the number used when
			// that section's rows are registered with AddItem.
			buyHeader.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { MenuItem.ShowGroup(0); }) });
			var driverHeader = new Label { Text = "Delivery Service", TextColor = Color.White, Margin = new Thickness(0, 20, 0, 20) };
			driverHeader.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { MenuItem.ShowGroup(2); }) });
			var transporterHeader = new Label { Text = "Driver", TextColor = Color.White, Margin = new Thickness(0, 20, 0, 20) };
			transporterHeader.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { MenuItem.ShowGroup(1); }) });
			// This link is never registered with MenuItem, so no ShowGroup call is tied to it.
			var sendLocationHeader = new MainLink("Send My Location", "SendLocationPage");
			var shopBtn = new MainLink("     Shop", "ShopPage");
			// Each row and its separator are registered as separate items under the same group, so
			// a separator is handled with the row above it.
			MenuItem.AddItem(shopBtn, 0);
			var shopSep = new BoxView { HeightRequest = 1, WidthRequest = 1, BackgroundColor = Color.White, Color = Color.White };
			MenuItem.AddItem(shopSep, 0);
			var callDriver = new MainLink("     Call Driver", "LinkPage");
			MenuItem.AddItem(callDriver, 0);
			var callDriverSep = new BoxView { HeightRequest = 1, WidthRequest = 1, BackgroundColor = Color.White, Color = Color.White };
			MenuItem.AddItem(callDriverSep, 0);
			var callCustomerService = new MainLink("     Call Customer Service", "LinkPage");
			MenuItem.AddItem(callCustomerService, 0);
			var callCustomerServiceSep = new BoxView { HeightRequest = 1, WidthRequest = 1, BackgroundColor = Color.White, Color = Color.White };
			MenuItem.AddItem(callCustomerServiceSep, 0);
			var myOrdersBtn = new MainLink("     My Orders", "MyOrdersPage");
			MenuItem.AddItem(myOrdersBtn, 0);
			var myOrdersSep = new BoxView { HeightRequest = 1, WidthRequest = 1, BackgroundColor = Color.White, Color = Color.White };
			MenuItem.AddItem(myOrdersSep, 0);
			var myLocationsBtn = new MainLink("     My Locations", "LocationsPage");
			MenuItem.AddItem(myLocationsBtn, 0);
			var myLocationsSep = new BoxView { HeightRequest = 1, WidthRequest = 1, BackgroundColor = Color.White, Color = Color.White };
			MenuItem.AddItem(myLocationsSep, 0);

			// Despite the variable names, group 2 belongs to the header labelled "Delivery
			// Service" (driverHeader), not to the one labelled "Driver".
			var deliverBtn = new MainLink("     Request Delivery", "DeliverPage");
			MenuItem.AddItem(deliverBtn, 2);
			var deliverSep = new BoxView { HeightRequest = 1, WidthRequest = 1, BackgroundColor = Color.White, Color = Color.White };
			MenuItem.AddItem(deliverSep, 2);
			var activeDelivery = new MainLink("     My Deliveries", "MyDeliveries");
			MenuItem.AddItem(activeDelivery, 2);
			var activDeliverySep = new BoxView { HeightRequest = 1, WidthRequest = 1, BackgroundColor = Color.White, Color = Color.White };
			MenuItem.AddItem(activDeliverySep, 2);
			var mylocationBtn = new MainLink("     Send My Location", "SendLocationPage");
			MenuItem.AddItem(mylocationBtn, 2);
			var mylocationSep = new BoxView { HeightRequest = 1, WidthRequest = 1, BackgroundColor = Color.White, Color = Color.White };
			MenuItem.AddItem(mylocationSep, 2);

			// The child order here fixes the on-screen order: the main menu link, the shopper
			// section, then the delivery section. The iOS top padding of 50 is the only
			// platform-dependent spacing.
			StackLayout viewStack = new StackLayout
			{
				Padding = new Thickness(20, Device.RuntimePlatform == Device.iOS ? 50 : 0, 5, 0),
				Spacing = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,

				Children =
				{
							new MainLink("Main Menu","TilePage"){},
							new BoxView { HeightRequest = 1, WidthRequest = 1, BackgroundColor = Color.White, Color = Color.White },
							buyHeader,
							new BoxView { HeightRequest = 1, WidthRequest = 1, BackgroundColor = Color.White, Color = Color.White },
							shopBtn, shopSep, callDriver, callDriverSep, callCustomerService, callCustomerServiceSep, myOrdersBtn, myOrdersSep, myLocationsBtn, myLocationsSep,
							driverHeader, new BoxView { HeightRequest = 1, WidthRequest = 1, BackgroundColor = Color.White, Color = Color.White },
				deliverBtn, deliverSep, activeDelivery, activDeliverySep
				}
			};

			// Driver rows are both created and registered only inside this branch. For other
			// accounts, group 1 gets no items, and the "Driver" header is never added to the
			// layout.
			if (AccountInfo.IsDriver)
			{
				var ordersBtn = new MainLink("     Orders", "DriverOrdersPage");
				var sep = new BoxView { HeightRequest = 1, WidthRequest = 1, BackgroundColor = Color.White, Color = Color.White };
				var callCustomer = new MainLink("     Call Customer Service", "LinkPage");
				var callCustomerSep = new BoxView { HeightRequest = 1, WidthRequest = 1, BackgroundColor = Color.White, Color = Color.White };

				MenuItem.AddItem(ordersBtn, 1);
				MenuItem.AddItem(sep, 1);
				MenuItem.AddItem(callCustomer, 1);
				MenuItem.AddItem(callCustomerSep, 1);
				// These are appended after the delivery section, so the driver section always sits
				// below it.
				viewStack.Children.Add(transporterHeader);
				viewStack.Children.Add(new Separator());

				viewStack.Children.Add(ordersBtn);
				viewStack.Children.Add(sep);
				viewStack.Children.Add(callCustomer);
				viewStack.Children.Add(callCustomerSep);
			}

			// Added after the optional driver block, so this link is always the last entry
			// whichever branch ran.
			viewStack.Children.Add(sendLocationHeader);

			Content = new ScrollView
			{
				Content = viewStack
			};



			Title = "Master";
			BackgroundColor = Color.Black;
			// Only iOS gets a menu icon; other platforms get null.
			Icon = Device.RuntimePlatform == Device.iOS ? "icons8menufilled50.png" : null;

			// Called last, after every AddItem call, so group 0 is the group selected when the
			// page first opens.
			MenuItem.ShowGroup(0);
		}
	}
}
