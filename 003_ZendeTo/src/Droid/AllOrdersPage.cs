/*
 * Shows the customer's orders as a scrolling list of cards, rebuilt from the shared
 * GenericOrder.All collection. Each time the page appears it requests recent orders through
 * APICall. The reply comes back through MessagingCenter as "APIResponseGetRecentOrders", goes to
 * GenericOrder.UpdateOrders, and then the page content is rebuilt on the main thread. A
 * "StoreItemsUpdated" message also rebuilds the list, but without a new request. Each card is
 * built from type checks on the order, and tapping a card opens a modal detail page.
 */
using System;
using Xamarin.Forms;

namespace ZendeTo
{
    public class AllOrdersPage : CustomContentDetailPage
    {

        public AllOrdersPage()
        {
            // Builds the content at once with loading set to true. If GenericOrder.All is still
            // empty, "Loading ..." shows until a reply arrives. If it already holds orders, they
            // are drawn straight away.
            this.ShowOrders(true);
            // Both subscriptions use this page as the subscriber, so each page instance gets its
            // own callbacks for the two messages.
            MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseGetRecentOrders", GetOrdersResponse);
            MessagingCenter.Subscribe<Xamarin.Forms.Application>(this, "StoreItemsUpdated", HandleItemsUpdated);
        }

        void HandleItemsUpdated(Xamarin.Forms.Application obj)
        {
            Console.WriteLine("Refreshing Order Screen");
            // ShowOrders replaces this.Content, and Xamarin.Forms views must be changed on the UI
            // thread, so the rebuild is marshalled there.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Passes false, so an empty collection now reads "You Have No Orders" instead of
                // "Loading ...".
                this.ShowOrders(false);
            });
        }

        public void updateOrders(int lastId)
        {
            // Builds the query by concatenation. For example, lastId 0 in a driver app gives
            // "&lastId=0&driver=1", and in any other app type just "&lastId=0".
            APICall.Call("GetRecentOrders", "&lastId=" + lastId + (AccountInfo.AppType == AppTypes.Driver ? "&driver=1" : ""), true);
        }

        void GetOrdersResponse(APICall arg1, JsonObj json)
        {
            // getBoolean defaults to true, so a reply without a "driver" key is ignored here. Only
            // replies that carry driver=false update this page.
            if (json.getBoolean("driver", true) == false)
            {
                Console.WriteLine("All Orders Page Updating Orders");
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The update and the redraw run together on the main thread, so ShowOrders
                    // reads the collection only after it has been updated.
                    GenericOrder.UpdateOrders(json.getArray("orders"), OrderListType.Customer);
                    this.ShowOrders(false);
                });
            }
        }

        public void ShowOrders(bool loading)
        {
            // With no orders, the else branch shows a single status label instead of the list.
            if (GenericOrder.All.Count > 0)
            {
                StackLayout con = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                foreach (GenericOrder gOrder in GenericOrder.All)
                {
                    string addressText = "";
                    string priceText = "";

                    // Each as-cast yields null when the order is not of that type, and the null
                    // checks below pick the card's details from those results.
                    Order o = gOrder as Order;
                    DeliveryOrder d = gOrder as DeliveryOrder;
                    SepticOrder s = gOrder as SepticOrder;
                    TowOrder t = gOrder as TowOrder;

                    // Later checks overwrite earlier ones. If an order matched more than one type,
                    // the delivery weight string would win over the septic size, and the septic
                    // size over the total.
                    if (o != null)
                    {
                        priceText = o.Total + " XOF";
                    }
                    if (s != null)
                    {
                        priceText = "Size: " + s.WellSize.ToString() + " m³";
                    }

                    if (d != null)
                    {
                        priceText = d.GetWeightString();
                    }

                    // Every status other than Delivered is drawn in orange.
                    Xamarin.Forms.Color col = Color.Orange;
                    if (gOrder.Status == OrderStatus.Delivered)
                        col = Xamarin.Forms.Color.Green;

                    //  Create order type and timestamp row
                    StackLayout header = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Bisque, Padding = new Thickness(5, 0, 5, 0), Children =
                        {
                            new Label { Text = gOrder.TypeLabel(), HorizontalOptions = LayoutOptions.StartAndExpand, TextColor = Color.DarkBlue },
                            new Label { Text = gOrder.GetStatusText(OrderListType.Customer), TextColor = col, FontAttributes = FontAttributes.Bold, FontSize = 13, HorizontalOptions = LayoutOptions.EndAndExpand }
                        }
                    };

                    // The footer takes priceText at this point, so it shows the total, size or
                    // weight. The variable is reused below for the address row, which does not
                    // change this label.
                    StackLayout footer = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.Bisque,
                        Padding = new Thickness(5, 0, 5, 0),
                        Children =
                        {
                            new Label { Text = gOrder.OrderDate.ToLongDateString(), HorizontalOptions = LayoutOptions.StartAndExpand, FontSize = 13 },
                            new Label { Text = priceText, HorizontalOptions = LayoutOptions.End  }
                        }
                    };

                    //  Create addresses
                    if (d == null && t == null)
                    {
                        // Orders that are neither delivery nor tow have one location. The right
                        // side of the address row is left empty.
                        addressText = gOrder.Loc.getLabel() ;
                        priceText = "";
                    }
                    else if (d == null)
                    {
                        // Here d is null and t is not, so a tow order shows its from and to
                        // locations.
                        addressText = "From: " + t.FromLoc.getLabel() ;
                        priceText = "To: " + t.Loc.getLabel();
                    } else
                    {
                        // Delivery orders show their from and to locations in the same way as tow
                        // orders.
                        addressText = "From: " + d.FromLoc.getLabel();
                        priceText = "To: " + d.Loc.getLabel();
                    }
                    // The card stacks the header, then the footer with date and price, then the
                    // address row, with no spacing between them.
                    StackLayout order = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Spacing = 0,
                        Margin = 0,
                        Children =
                        {
                            header,
                            footer,
                            new StackLayout { Orientation = StackOrientation.Horizontal, BackgroundColor = Color.Bisque, Padding = new Thickness(5, 0, 5, 0), Children =
                                {
                                    new Label { Text = addressText, Margin = 0, FontSize = 12, HorizontalOptions = LayoutOptions.StartAndExpand },
                                    new Label { Text = priceText,  Margin = 0, FontSize = 12, HorizontalOptions = LayoutOptions.EndAndExpand }
                                }
                            }
                        }
                    };

                    // picBox is added to the card only inside the ImageOrder branch. The delivery
                    // size frame built below therefore appears only when the order is also an
                    // ImageOrder.
                    StackLayout picBox = new Xamarin.Forms.StackLayout{ Orientation = StackOrientation.Horizontal };

                    if (d != null)
                    {
                        picBox.Children.Add(new Xamarin.Forms.Frame
                        {
                            BackgroundColor = Xamarin.Forms.Color.Blue,
                            Padding = new Thickness(5),
                            HasShadow = false,
                            Content = new Xamarin.Forms.StackLayout
                            {
                                Children = {
                                    new Label{ Text = "Size:", TextColor = Color.Aqua, FontAttributes = FontAttributes.Bold, FontSize = DeviceDependent.FontSize(15), HorizontalOptions = Xamarin.Forms.LayoutOptions.Center, VerticalOptions = LayoutOptions.Start },
                                    new Image
                                    {
                                        HorizontalOptions = Xamarin.Forms.LayoutOptions.Center,
                                        Source = d.GetSmallSizeImageName(),
                                        VerticalOptions = LayoutOptions.Center
                                    }
                                }
                            }
                        });
                    }

                    //  Create picture and desc row
                    ImageOrder io = gOrder as ImageOrder;
                    if (io != null)
                    {
                        // Each stored image id is narrowed to int for RemoteImage, and one image
                        // is added per id.
                        foreach (long i in io.ImageIds)
                            picBox.Children.Add(new RemoteImage((int)i, 200, 400, false, "Order"));
                        order.Children.Add(picBox);
                    }

                    if (o != null)
                    {
                        // itemIndex counts every cart item, including those with a null item. The
                        // separator test therefore compares against the full item count.
                        int itemIndex = 0;
                        foreach (CartItem item in o.Items)
                        {
                            if (item.item != null)
                            {
                                order.Children.Add(new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    Children = {
                                    new RemoteImage((long) item.item.image, 0, 120, false, ""),
                                    new StackLayout
                                        {
                                            Children = {
                                                new Xamarin.Forms.Label { Text = item.item.name, FontSize = 14, TextColor = Color.White },
                                                new Xamarin.Forms.Label { Text = item.item.price + " XOF", FontSize = 14, TextColor = Color.White },
                                                new Xamarin.Forms.Label { Text = "Qty = " + item.quantity, FontSize = 14, TextColor = Color.White }
                                            }
                                        }
                                    }
                                });
                                // This draws a thin white line between items but not after the
                                // last one. For example, three items get separators after the
                                // first and the second.
                                if (itemIndex < o.Items.Count - 1)
                                {
                                    order.Children.Add(new BoxView { Color = Color.White, HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand });
                                }
                            }
                            itemIndex++;
                        }
                    }

                    //  Delivery and tow comments
                    string comment = "";
                    // If an order were both delivery and tow, the tow description would replace
                    // the delivery one. Other order types keep the empty string.
                    if (d != null)
                        comment = d.Description;
                    if (t != null)
                        comment = t.Description;
                    // An empty description adds no comment frame to the card.
                    if (comment.Length > 0)
                    {
                        order.Children.Add(new Frame
                        {
                            BackgroundColor = Color.White,
                            HasShadow = false,
                            Padding = new Thickness(8),
                            Margin = new Thickness(10, 3, 10, 3),
                            Content = new Label
                            {
                                Text = comment,
                                LineBreakMode = LineBreakMode.WordWrap
                            }
                        });
                    }

                    // Each card gets its own recognizer. The lambda captures this loop's gOrder,
                    // so tapping a card opens that card's order.
                    TapGestureRecognizer ts = new TapGestureRecognizer
                    {
                        Command = new Command(() =>
                        {
                            OrderTapped(gOrder);
                        })
                    };

                    order.GestureRecognizers.Add(ts);
                    // A cancelled card sits in a Grid under a dark, semi-transparent "Cancelled"
                    // label that covers the whole card.
                    if (gOrder.Cancelled())
                    {
                        con.Children.Add(new Grid
                        {
                            Children =
                            {
                                order,
                                new Label { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Text = "Cancelled",
                                            HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center,
                                             FontAttributes = FontAttributes.Bold, FontSize = DeviceDependent.FontSize(30),
                                             BackgroundColor = Color.FromRgba(0, 0, 0, 0.7), TextColor = Color.White }
                            }
                        });
                    }
                    else
                        con.Children.Add(order);
                }
                // The whole page content is replaced on every call, with the navigation stack
                // above a black scroll view that holds all the cards.
                this.Content = new StackLayout
                {
                    Children =
                    {
                        GetNavStack(),
                        new ScrollView { BackgroundColor = Color.Black, Content = con }
                    }
                };
            }
            else
            {
                // The loading flag only chooses the message. It matters only when there are no
                // orders to list.
                String text = loading ? "Loading ..." : "You Have No Orders";
                this.Content = new StackLayout
                {
                    Children =
                    {
                        GetNavStack(),
                        new Label {
                            Text = text, FontSize = 24, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, TextColor = Color.White
                        }
                    }
                };
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Every appearance asks again with lastId 0. The list is rebuilt once the matching
            // reply arrives.
            updateOrders(0);
        }

        private void OrderTapped(GenericOrder order)
        {
            // Opens the detail page modally as a customer action view. DoNotAwait lets the tap
            // handler return without waiting for the page.
            BaseApp.ShowModalPage(
                    new OrderDetailPage(order, OrderListType.Customer, OrderDetailPageType.Action), true
                    ).DoNotAwait();
        }
    }
}
