/*
 * Lists the customer's orders from the shared GenericOrder.All collection. The constructor
 * requests recent orders starting from id 0 and shows a loading message until data exists.
 * Responses marked as non-driver replace the stored orders and rebuild the screen. A
 * "StoreItemsUpdated" message also rebuilds it. ShowOrders replaces the whole page content on
 * every call, and the rebuild is always run on the main thread.
 */
using System;
using Xamarin.Forms;

namespace ZendeTo
{
	public class MyOrders : CustomContentDetailPage
	{
		public MyOrders()
		{
			updateOrders(0);
			ShowOrders(true);
			MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseGetRecentOrders", GetOrdersResponse);
			MessagingCenter.Subscribe<Application>(this, "StoreItemsUpdated", HandleAction);
		}

        /// <summary>
        /// Rebuilds the list from current data; loading is false, so an empty store shows the "no
        /// orders" text.
        /// </summary>
        void HandleAction(Xamarin.Forms.Application obj)
        {
            System.Console.WriteLine("Refreshing Order Screen");
            Xamarin.Forms.Device.BeginInvokeOnMainThread(delegate {
				ShowOrders(false);
            });
        }

		/// <summary>
		/// The response is delivered to GetOrdersResponse through the "APIResponseGetRecentOrders"
		/// subscription.
		/// </summary>
		public void updateOrders(int lastId) {
			APICall.Call("GetRecentOrders", "&lastId=" + lastId); 
		}

		private void GetOrdersResponse(APICall arg1, JsonObj json) {
			// "driver" defaults to true, so a response without that key is ignored.
			if (!json.getBoolean ("driver", true)) {
				Console.WriteLine ("Updating Orders");
				Device.BeginInvokeOnMainThread (delegate {
					GenericOrder.UpdateOrders (json.getArray ("orders"), OrderListType.Customer, false);
					Console.WriteLine ("Updating Orders2");
					ShowOrders (false);
				});
			}
		}

		/// <summary>
		/// With loading true and no orders, a loading label is shown instead of the "no orders"
		/// text. If the collection holds only entries that are not Order, the result is an empty
		/// scrolling list.
		/// </summary>
		public void ShowOrders(bool loading) {
			if (GenericOrder.All.Count > 0) {
				StackLayout orderslayout = new StackLayout {
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				foreach (GenericOrder genericOrder in GenericOrder.All) {
					Order order = genericOrder as Order;
					if (order == null) { continue;}
					// Delivered orders show their status in green; every other status shows in
					// orange.
					Color col = Color.Orange;
					if (order.Status == OrderStatus.Delivered)
						col = Color.Green;

					StackLayout orderlayout = new StackLayout {
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						BackgroundColor = Color.Bisque,
						Padding = new Thickness (5, 0, 5, 0),
						Children = {
							new Label {
								Text = order.OrderDate.ToLongDateString (),
								HorizontalOptions = LayoutOptions.StartAndExpand,

							},
							new Label {
								Text = order.Total + " XOF",
								HorizontalOptions = LayoutOptions.End,
							}
						}
					};

				StackLayout wholeorderlayout = new StackLayout {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Spacing = 0,
					Margin = 0,
					Children = {
                            orderlayout,
							new StackLayout {
								Orientation = StackOrientation.Horizontal,
								BackgroundColor = Color.Bisque,
								Padding = new Thickness (5, 0, 5, 0),
								Children = {
									new Label {
										Text = order.Loc.getLabel(),
										Margin = 0,
										FontSize = 12,
										HorizontalOptions =  LayoutOptions.StartAndExpand,
									},
									new Label {
										Text = order.GetStatusText(OrderListType.Customer),
										TextColor = col,
										FontAttributes = FontAttributes.Bold,
										FontSize = 13,
										HorizontalOptions =  LayoutOptions.EndAndExpand,
									}
								}
							}
						}
					};

					// i counts every item, including skipped null ones, so a separator follows
					// each item except the last. For example, 3 items get lines after items 0 and
					// 1 only.
					int i = 0;
					foreach (CartItem cartitem in order.Items) {
						if (cartitem.item == null)
						{i++; continue;}
						wholeorderlayout.Children.Add(
							new StackLayout {
								Orientation = StackOrientation.Horizontal,
								Children = {
									new RemoteImage(cartitem.item.image, 0, 120), 
									new StackLayout {
										Children = {
											new Label { Text = cartitem.item.name, FontSize = 14, TextColor = Color.White },
											new Label { Text = cartitem.item.price + " XOF", FontSize = 14, TextColor = Color.White },
											new Label { Text = "Qty = " + cartitem.quantity, FontSize = 14, TextColor = Color.White}
										}

									}

								},

							}
						);
						if (i < order.Items.Count-1) {
							wholeorderlayout.Children.Add(
								new BoxView() { Color = Color.White, HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand}
							);
						}
						i++;
					}
					orderslayout.Children.Add(wholeorderlayout);
				}
					
				StackLayout pageLayout = new StackLayout ();
				pageLayout.Children.Add (GetNavStack ());
				pageLayout.Children.Add (new ScrollView (){BackgroundColor = Color.Black, Content = orderslayout});
				Content = pageLayout;
			} else {
				String label = loading ? Translation.GetText (Trx.General_Loading)+" ..." : Translation.GetText (Trx.Order_YouHaveNoOrders);
				StackLayout pageLayout = new StackLayout ();
				pageLayout.Children.Add (GetNavStack ());
				pageLayout.Children.Add (new Label () { 
								Text = label, FontSize = 24,
								HorizontalOptions = LayoutOptions.CenterAndExpand,
								VerticalOptions = LayoutOptions.CenterAndExpand,
							            TextColor = Color.White,});

				Content = pageLayout;
			}
		}

	}
}
