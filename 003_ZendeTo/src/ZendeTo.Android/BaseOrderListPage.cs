/*
 * Fetches orders from the server with a query built from a static filter shared by every instance
 * and from this page's list type, stores them through GenericOrder.UpdateOrders, and rebuilds one
 * card per cached order. OnAppearing subscribes to messages, draws whatever is cached at once, and
 * then starts a fetch. The reply is handled on the main thread: the orders are stored,
 * OrdersUpdating is cleared, OrdersUpdated is set, and the list is redrawn. The OrdersUpdating and
 * OrdersShowing flags keep fetches and redraws from overlapping. Tapping a card, or an order id
 * passed to the constructor, opens an OrderDetailPage modally.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Diagnostics;
using System.Net.Http.Headers;

namespace ZendeTo
{
    public class BaseOrderListPage : CustomContentDetailPage
    {

        public static DateTime MinOrderDate = new DateTime(2018, 01, 01);
        /// <summary>
        /// Computed once when the static fields are initialised, as 31 December of the year current
        /// at that moment.
        /// </summary>
        public static DateTime MaxOrderDate = new DateTime(DateTime.Now.Year, 12, 31);
        /// <summary>
        /// Static, so every list page instance shares one filter. Changed is checked when the
        /// filter page closes and reset at the end of updateOrders. Phone starts as an empty string
        /// because updateOrders reads Phone.Length.
        /// </summary>
        public static OrderListFilter ListFilter = new OrderListFilter {Changed = false, Phone=""};
        /// <summary>
        /// Decides the role flag added to the query, which flag the reply must carry, and whether
        /// the admin-only refresh button, driver loading and phone column appear.
        /// </summary>
        public OrderListType ListType = OrderListType.Customer;
        /// <summary>
        /// Used in ShowOrders to keep only delivered orders, only undelivered ones, or all of them.
        /// </summary>
        public ListRecordsType History;
        /// <summary>
        /// When above zero, ShowOrders opens this order's detail page as soon as it is in the
        /// cache, then resets the id to 0 so it opens only once.
        /// </summary>
        private long HighlightedOrderId = 0;
        /// <summary>
        /// Stays true until the first reply is processed; an empty list shows a LoadingView while
        /// it is true and a no-orders message afterwards.
        /// </summary>
        private bool loading = true;
        /// <summary>
        /// Passed only to the detail page opened for HighlightedOrderId, then cleared so later taps
        /// open details without it.
        /// </summary>
        private PerformAction OrderStartupAction = null;
        /// <summary>
        /// When not Blank, it replaces the filter's order type in every request this page makes.
        /// </summary>
        private OrderType ListOrderType = OrderType.Blank;
        /// <summary>
        /// Set once a reply has been stored since the page last appeared; the message handlers
        /// redraw only while it is true.
        /// </summary>
        private bool OrdersUpdated = false;
        /// <summary>
        /// Set while a request is in flight; it blocks further requests and makes ShowOrders return
        /// early.
        /// </summary>
        private bool OrdersUpdating = false;
        /// <summary>
        /// Set while ShowOrders builds the view; a reply that arrives during that time is
        /// discarded.
        /// </summary>
        private bool OrdersShowing = false;


        // Constructor
        public BaseOrderListPage(ListRecordsType history, OrderListType listType
            , long orderID = 0
            , PerformAction orderStartupAction = null
            , OrderType orderType= OrderType.Blank
            ) : base ()
        {
            Logger.Log(LogLevel.Debug, "Creating Order List Page");

            // With the defaults, orderID 0 and a null startup action, no detail page is opened
            // automatically.
            History = history;
            ListType = listType;
            HighlightedOrderId = orderID;
            OrderStartupAction = orderStartupAction;
            ListOrderType = orderType;
            // Add Menu
            TopMenuButtons.Add(new Button {
                Text = "  " + Translation.GetText(Trx.General_Filter) + "  ",
                BackgroundColor = Color.Blue,
                TextColor = Color.White,
                Command = new Command(() =>
                {
                    // The filter page gets the constructor's list type, not the ListType field.
                    OrderListFilterPage filterPage = new OrderListFilterPage(listType);
                    // Refetches from lastId 0 only if the filter reports a change, so closing the
                    // filter without edits sends no request.
                    filterPage.Disappearing += (s, e) => { if (ListFilter.Changed) updateOrders(0); };
                    // DoNotAwait lets the command return at once while the modal page stays open.
                    BaseApp.ShowModalPage(filterPage, true).DoNotAwait();
                })
            });
            // Admins have a refresh Button
            if (ListType == OrderListType.Admin)
            {
                TopMenuButtons.Add(new Button
                {
                    Text = "  " + Translation.GetText(Trx.General_Refresh) + "  ",
                    BackgroundColor = Color.Orange,
                    TextColor = Color.White,
                    Command = new Command(() =>
                    {
                        // Unlike the filter button, the refresh always refetches, from lastId 0,
                        // whether or not the filter changed.
                        updateOrders(0);
                    })
                });
            }
            // Update Driver List if the report is being viewed by Admin
            if (ListType == OrderListType.Admin && AccountInfo.Drivers.Count == 0)
            {
                // Drivers are requested only when none are cached, so showing admin lists again
                // does not reload them.
                AccountInfo.UpdateDrivers();
            }
        }

        /// <summary>
        /// Handles "UserListUpdated" messages, which are subscribed only for admin lists. Only the
        /// "Driver" list type triggers a redraw, and only after orders have been stored. The work
        /// is queued to the main thread because it rebuilds the page's views.
        /// </summary>
        void UserListUpdated(AccountInfo arg1, string listType)
        {
            Logger.Log(LogLevel.Info, "UserList Update in Order List");
            if (listType == "Driver")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (OrdersUpdated)
                    {
                        ShowOrders(loading);
                    }
                });
            }
        }

        /// <summary>
        /// Handles "StoreItemsUpdated" messages. It redraws on the main thread from the cached
        /// orders, but only once a reply has been stored, so it never replaces the initial loading
        /// view with stale data.
        /// </summary>
        void HandleItemsUpdated(Application obj)
        {
            Console.WriteLine("Refreshing Order Screen");
            Device.BeginInvokeOnMainThread(() =>
            {
                if (OrdersUpdated)
                {
                    ShowOrders(loading);
                }
            });
        }

        /// <summary>
        /// Builds the request name and query string, then fetches on a background task unless a
        /// fetch is already running. A positive OrderNumber asks for that single order and ignores
        /// every other filter: order 42 on an admin page gives GetOrder with
        /// "&amp;idOrder=42&amp;admin=1". Otherwise each set filter adds one parameter. A phone
        /// filter on a customer page, for example, gives GetRecentOrders with
        /// "&amp;orderPhone=…&amp;lastId=0&amp;customer=1".
        /// </summary>
        public void updateOrders(int lastId)
        {
            // Cleared first so that message-driven redraws wait until the new reply is stored.
            OrdersUpdated = false;
            string sf = "";
            string Request = "";
            OrderType orderType = ListOrderType != OrderType.Blank ? ListOrderType : ListFilter.orderType;
            if (ListFilter.OrderNumber > 0)
            {
                sf = "&idOrder=" + ListFilter.OrderNumber;
                Request = "GetOrder";
            }
            else
            {
                // Phone must not be null here; the shared filter starts it as an empty string.
                if (ListFilter.Phone.Length > 0)
                {
                    sf += "&orderPhone=" + ListFilter.Phone;
                }
                if (ListFilter.driver != null)
                {
                    sf += "&idDriver=" + ListFilter.driver.Id;
                }
                // DateTime.MaxValue and MinValue stand for "no bound", and no date parameter is
                // sent for them.
                if (ListFilter.MaxDate != DateTime.MaxValue)
                {
                    sf += "&maxDate=" + ListFilter.MaxDate.URLDBTime();
                }
                if (ListFilter.MinDate != DateTime.MinValue)
                {
                    sf += "&minDate=" + ListFilter.MinDate.URLDBTime();
                }
                if (ListFilter.Status != OrderStatus.Blank)
                {
                    // Status and type are sent as their numeric enum values.
                    sf += "&status=" + (int)ListFilter.Status;
                }
                if (orderType != OrderType.Blank)
                {
                    sf += "&type=" + (int)orderType;
                }
                // lastId is always sent for recent-order requests; every caller on this page
                // passes 0.
                sf += "&lastId=" + lastId;
                Request = "GetRecentOrders";
            }
            // A list type not listed in this switch adds no role flag.
            switch (ListType)
            {
                case OrderListType.Admin:
                    sf += "&admin=1";
                    break;
                case OrderListType.Customer:
                    sf += "&customer=1";
                    break;
                case OrderListType.Driver:
                    sf += "&driver=1";
                    break;
            }
            Logger.Log(LogLevel.Debug, "Update Orders 1");
            // Returning here also skips resetting ListFilter.Changed at the end, so a change made
            // during an in-flight fetch is still flagged.
            if (OrdersUpdating)
            {
                return;
            }
            OrdersUpdating = true;
            // The network call runs on the thread pool so the UI thread is not blocked while
            // waiting.
            Task.Run(async () =>
            {
                Logger.Log(LogLevel.Debug, "Update Orders 2");
                JsonObj json = await APICall.CallAndWaitAsync(Request, sf, true);
                // Back on the main thread, because the reply handler changes views and the flags
                // that ShowOrders reads.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Logger.Log(LogLevel.Debug, "Update Orders 3");
                    // A reply that arrives while a redraw is in progress is dropped without being
                    // stored.
                    if (OrdersShowing)
                    {
                        return;
                    }
                    Logger.Log(LogLevel.Debug, "Update Orders 4");
                    GetOrdersResponse(null, json);
                    Logger.Log(LogLevel.Debug, "Update Orders 5");

                });
            });
            // Reset as soon as the fetch starts, not when its reply arrives.
            ListFilter.Changed = false;
        }

        /// <summary>
        /// Called with a null APICall. It stores the orders only if the reply is for the same role
        /// as this page, then redraws.
        /// </summary>
        void GetOrdersResponse(APICall arg1, JsonObj json)
        {
            Logger.Log(LogLevel.Debug, "GetOrdersResponse");
            Console.WriteLine("Updating Orders");
            // Cleared before the role check, so an empty list from now on shows the no-orders text
            // instead of the spinner.
            loading = false;

            // Customer lists accept any reply. Admin and driver lists need the matching flag in
            // the reply: on an admin page a reply with admin false stores nothing and only
            // releases the updating flag.
            bool sameListType = true;
            switch (ListType)
            {
                case OrderListType.Admin:
                    sameListType = json.getBoolean("admin");
                    break;
                case OrderListType.Driver:
                    sameListType = json.getBoolean("driver");
                    break;
            }

            if (sameListType)
            {
                // This queues another main-thread pass, so the store and redraw run after the
                // current callback has finished.
                Device.BeginInvokeOnMainThread(() =>
                {
                        Logger.Log(LogLevel.Debug, "SSSSSSSSSSSSSSSSSSSSS GetOrdersResponse 2");

                        GenericOrder.UpdateOrders(json.getArray("orders"), ListType, true);
                        Logger.Log(LogLevel.Debug, "EEEEEEEEEEEEEEEEEEEEE GetOrdersResponse 3");

                        // Must be cleared before ShowOrders, which returns at once while
                        // OrdersUpdating is set.
                        OrdersUpdating = false;
                    OrdersUpdated=true;
                        Logger.Log(LogLevel.Debug, "GetOrdersResponse 4");
                        ShowOrders(loading);
                });
            }
            else
            {
                // Released here too, so a rejected reply does not block later fetches.
                OrdersUpdating = false;
            }
        }

        public void callCustomer(GenericOrder gorder)
        {
            // The call target is "o" followed by the order id: order 57 gives "o57".
            BaseApp.ShowModalPage(new InCallPage("o" + gorder.Id, Translation.GetText(Trx.General_Customer), PageTerminationMethod.ModalPop, new List<NameValueItem>()), true).DoNotAwait();
        }
        // Build and Show Order List
        public void ShowOrders(bool loading)
        {
                // Rebuilds the whole Content from GenericOrder's cached list each time it runs. It
                // does nothing while another redraw or a fetch is running. The loading parameter
                // hides the field of the same name.
                Logger.Log(LogLevel.Debug, "Show Orders 1");
            if (OrdersShowing || OrdersUpdating)
            {
                return;
            }
                Logger.Log(LogLevel.Debug, "SSSSSSSSSSSSSSSSSSSSS Show Orders 2");

            OrdersShowing = true;
            StackLayout MainStack = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
            int i = 0;
            // Enumerates the cache for this list type; the History checks below skip orders that
            // do not belong in this view.
            foreach (GenericOrder gOrder in GenericOrder.GetOrderList(ListType))  
            {
                    // Delivered keeps only delivered orders, NotDelivered hides them, and any
                    // other History value keeps every order.
                    if(History==ListRecordsType.Delivered  && gOrder.Status != OrderStatus.Delivered)
                    {
                        continue;
                    }
                    
                if(History==ListRecordsType.NotDelivered && gOrder.Status ==OrderStatus.Delivered)
                    {
                        continue;
                    }
                // i counts the cards actually built, and decides later between the list and the
                // empty state.
                i++;
                // Each cast is null unless gOrder is that type, and the branches below test them
                // one by one.
                var order = gOrder as Order;
                var delOrder = gOrder as DeliveryOrder;
                var imgOrder = gOrder as ImageOrder;
                var seticOrder = gOrder as SepticOrder;
                var towOrder = gOrder as TowOrder;
                var statusColor = Color.Orange;
                // Delivered orders show their status in green; every other status is orange.
                if (gOrder.Status == OrderStatus.Delivered)
                {
                    statusColor = Color.Green;
                }

                string status = gOrder.GetStatusText(ListType);
                var sl1 = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Bisque,
                    Padding = new Thickness(5, 0, 5, 0),
                    Children = {
                        new Label
                        {
                            // Shared orders get a translated "Shared: " prefix before the type
                            // label.
                            Text = (gOrder.Shared ? Translation.GetText(Trx.General_Shared)+": " : "")+gOrder.TypeLabel(),
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            TextColor = Color.DarkBlue
                        },
                        new Label
                        {
                            Text = status,
                            TextColor = statusColor,
                            FontAttributes = FontAttributes.Bold,
                            FontSize = DeviceDependent.FontSize(16),
                            HorizontalOptions = LayoutOptions.EndAndExpand
                        }

                    }
                };
                // Later checks overwrite earlier ones, so the amount text comes from the last
                // matching order type.
                string rt = "";
                if(order != null)
                {
                    rt = order.Total.ToString() + " XOF";
                }
                if (seticOrder != null)
                {
                    rt = Translation.GetText(Trx.General_Size) + ": " + seticOrder.GetSizeLabel();
                }
                if (delOrder != null)
                {
                    var price = delOrder.Price;
                    // A price above zero is formatted as money. Zero or less shows the translated
                    // "Total: TBD".
                    rt = (price > 0) ? delOrder.Price.FormatAmount(CurrencySymbolPosition.Default) : Translation.GetText(Trx.Payment_Total)+": "+Translation.GetText(Trx.General_TBD);
                }
                var sl2 = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Bisque,
                    Padding = new Thickness(5, 0, 5, 0),
                    Margin = new Thickness(0, 0, 0, 0),
                    Children = {
                        new Label
                        {
                            Text = gOrder.OrderDate.ToShortDateString()+" "+gOrder.OrderDate.ToShortTimeString(),
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                        },
                        new Label
                        {
                            Text = rt,
                            HorizontalOptions = LayoutOptions.End
                        }
                    }
                };

                string fromLoc = "";
                string toLoc = "";
                // The checks run in order (Order, tow, delivery, then the rest), so the first
                // match decides. Drivers see "From: Warehouse" and the order's location; other
                // roles see only the location.
                if (order != null)
                {
                    if (ListType == OrderListType.Driver)
                    {
                        fromLoc = Translation.GetText(Trx.General_From)+": "+Translation.GetText(Trx.General_Warehouse);
                        toLoc = gOrder.Loc.getLabel();
                    }
                    else
                    {
                        fromLoc = gOrder.Loc.getLabel();
                        toLoc = "";
                    }
                }
                else if (towOrder != null)
                {
                    fromLoc = Translation.GetText(Trx.General_From)+": " + towOrder.FromLoc.getLabel();
                    toLoc = Translation.GetText(Trx.General_To)+": " + towOrder.Loc.getLabel();
                }
                else if (delOrder != null)
                {
                    fromLoc = Translation.GetText(Trx.General_From)+": " + delOrder.FromLoc.getLabel();
                    toLoc = Translation.GetText(Trx.General_To)+": " + delOrder.Loc.getLabel();
                }
                else
                {
                    fromLoc = gOrder.Loc.getLabel();
                    toLoc = "";
                }

                var sl3 = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    Margin = new Thickness(0, 0, 0, 0),
                    Children = {
                        new Label
                        {
                            Text = fromLoc,
                            Margin = new Thickness(0, 0, 0, 0),
                            FontSize = 12,
                            HorizontalOptions = LayoutOptions.StartAndExpand
                        },
                        new Label
                        {
                            Text = toLoc,
                            Margin = new Thickness(0, 0, 0, 0),
                            FontSize = 12,
                            HorizontalOptions = LayoutOptions.EndAndExpand
                        }
                    }
                };
                var sl4 = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Bisque,
                    Padding = new Thickness(5, 0, 5, 0),
                    Children = {
                        new Label
                    {
                            // Admin lists append the customer's phone in brackets after the order
                            // id.
                            Text ="# "+gOrder.Id.ToString() + ((ListType==OrderListType.Admin) ?  " ("+ gOrder.CustomerPhone +")" : ""),
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            TextColor = Color.DarkBlue
                        }
                    }
                };
                // One recognizer is shared by the card and, on Android, by the image strip, and
                // both open the same order.
                var goToDetailTG = new TapGestureRecognizer()
                {
                    Command = new Command(() => { OrderTapped(gOrder); })
                };
                // The card stacks the id row, the type and status row, the date and amount row,
                // then the locations.
                var sl0 = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    Margin = new Thickness(0, 0, 0, 0),
                    Children = { sl4, sl1, sl2,
                        new StackLayout()
                        {
                            Padding = new Thickness(5,0,5,0),
                            Orientation = StackOrientation.Horizontal,
                            BackgroundColor = Color.Bisque,
                            Children = {sl3 }
                        }
                    }
                };
                if (order != null)
                {
                    int itemIndex = 0;
                    foreach (CartItem ci in order.Items)
                    {
                        // Entries with no item are skipped but still counted, so itemIndex keeps
                        // matching the entry's position in order.Items.
                        if (ci.item == null)
                        {
                            itemIndex++;
                            continue;
                        }

                        var stackItem = new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children = { new RemoteImage(ci.item.image, 0, 120),
                        new StackLayout() {
                            Children = {
                                    new Label { Text = ci.item.name, FontSize = 14, TextColor = Color.White },
                                    new Label { Text = ci.item.price + " XOF", FontSize = 14, TextColor = Color.White },
                                    new Label { Text = "Qty = "+ci.quantity, FontSize = 14, TextColor = Color.White }
                                }
                            }
                        }
                        };
                        sl0.Children.Add(stackItem);
                        // A white separator follows every item except the one at the last index:
                        // with three items, separators follow indexes 0 and 1.
                        if (itemIndex < order.Items.Count - 1)
                        {
                            sl0.Children.Add(
                            new BoxView { Color = Color.White, HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand }
                            );
                        }
                        itemIndex++;
                    }
                }
                // Built for every order, but added to the card only for image orders.
                var imageSl = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(5),
                };
                if (delOrder != null)
                {
                    imageSl.Children.Add(
                        new Frame()
                        {
                            BackgroundColor = Color.Blue,
                            Padding = new Thickness(5),
                            HasShadow = false,
                            Content = new StackLayout()
                            {
                                Children = {
                                    new Label
                                    {
                                        Text = Translation.GetText(Trx.General_Size)+":",
                                        HorizontalOptions = LayoutOptions.Center,
                                        VerticalOptions = LayoutOptions.Start,
                                        TextColor = Color.Aqua,
                                        FontAttributes = FontAttributes.Bold,
                                        FontSize = DeviceDependent.FontSize(15)
                                    },
                                    new Image {
                                        HorizontalOptions = LayoutOptions.Center,
                                        Source = delOrder.GetSmallSizeImageName(),
                                        VerticalOptions = LayoutOptions.Center,
                                    }
                                }
                            }
                        }
                      );
                    // With no payment method the image source stays empty.
                    string paymentImage = "";
                    if (delOrder.paymentMethod != null)
                    {
                        paymentImage = delOrder.paymentMethod.GetPaymentImage();
                    }
                    imageSl.Children.Add(
                        new Frame()
                        {
                            BackgroundColor = Color.Blue,
                            Padding = new Thickness(5),
                            HasShadow = false,
                            Content = new StackLayout()
                            {
                                Children = {
                                    new Label
                                    {
                                        Text = Translation.GetText(Trx.Payment_Payment)+":",
                                        HorizontalOptions = LayoutOptions.Center,
                                        VerticalOptions = LayoutOptions.Start,
                                        TextColor = Color.Aqua,
                                        FontAttributes = FontAttributes.Bold,
                                        FontSize = DeviceDependent.FontSize(15)
                                    },
                                    new Image {
                                        HorizontalOptions = LayoutOptions.Center,
                                        Source = paymentImage,
                                        VerticalOptions = LayoutOptions.Center,
                                    }
                                }
                            }
                        }
                      );
                }
                if(imgOrder != null)
                {
                    // Each stored image id becomes one remote image in a strip that scrolls
                    // horizontally.
                    foreach (long imageId in imgOrder.ImageIds)
                    {
                        imageSl.Children.Add(new RemoteImage(imageId, 200,400,false,"Order"));
                    }

                    sl0.Children.Add(new ScrollView()
                    {
                        Orientation= ScrollOrientation.Horizontal,
                        Content = imageSl
                    });

                }
                // A tow order's description overrides a delivery order's. An empty description
                // adds no frame.
                string Description = "";
                if(delOrder != null)
                {
                    Description = delOrder.Description;
                }
                if (towOrder != null)
                {
                    Description = towOrder.Description;
                }

                if(Description.Length > 0)
                {
                    sl0.Children.Add(new Frame() {
                        BackgroundColor=Color.White,
                        HasShadow = false,
                        Padding = new Thickness(8),
                        Margin = new Thickness(5,3,5,3),
                        Content = new Label {
                            Text = Description,
                            LineBreakMode = LineBreakMode.WordWrap
                           }
                        });
                }
                // On Android the image strip gets the same tap handler as the card.
                if (DeviceDependent.IsAndroid())
                {
                    imageSl.GestureRecognizers.Add(goToDetailTG);
                }
                sl0.GestureRecognizers.Add(goToDetailTG);
                // Cancelled orders put the card and a translucent "Cancelled" label in one Grid
                // cell, so the label lies over the card.
                if (gOrder.Cancelled())
                {
                    MainStack.Children.Add(
                        new Grid
                        {
                            Children =
                            {
                                sl0,
                                new Label
                                    {
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.FillAndExpand,
                                        Text = Translation.GetText(Trx.General_Cancelled),
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        VerticalTextAlignment = TextAlignment.Center,
                                        FontAttributes = FontAttributes.Bold,
                                        FontSize = DeviceDependent.FontSize(30),
                                        BackgroundColor = Color.FromRgba(0, 0, 50, 0.7),
                                        TextColor = Color.White
                                    }
                            }
                        }
                    );
                }
                else
                {
                    MainStack.Children.Add(sl0);
                }
            }



            // At least one order passed the History filter, so the scrollable list is shown under
            // the navigation bar.
            if (i>0)
            {
                Content = new StackLayout() { Children = { GetNavStack(), new ScrollView { Content = MainStack } } };
            }
            else
            {
                // The spinner shows until the first reply is processed; after that, an empty list
                // shows the no-orders message.
                if (loading == true)
                {
                    Content = new StackLayout() { Children = { GetNavStack(), new LoadingView() } };
                }
                else
                {
                    Content = new StackLayout() { Children = { GetNavStack(), new Label {
                        Text = loading ? Translation.GetText(Trx.General_Loading) + " ..." : Translation.GetText(Trx.Order_YouHaveNoOrders),
                        TextColor = Color.White,
                        FontSize = 24,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    }}};
                }
            }
            // Tried on every redraw until the order appears in the cache. Clearing the id and the
            // startup action afterwards makes it open only once.
            if (HighlightedOrderId > 0)
            {
                GenericOrder order = GenericOrder.GetOrder(HighlightedOrderId, ListType);
                if (order != null)
                {
                    HighlightedOrderId = 0;

                    var orderDetailPage = new OrderDetailPage(order, ListType, OrderDetailPageType.Action, null, OrderStartupAction);
                    OrderStartupAction = null;
                    BaseApp.ShowModalPage(orderDetailPage, true).DoNotAwait();
                }
            }
            // Released last, so a reply that arrives during the build is discarded instead of
            // interleaving with it.
            OrdersShowing = false;
            Logger.Log(LogLevel.Debug, "EEEEEEEEEEEEEEEEEEEEE Show Orders 3");

        }

        private void OrderTapped(GenericOrder order)
        {
            // Tapped orders open with no startup action, unlike the highlighted order.
            var orderDetailPage = new OrderDetailPage(order, ListType, OrderDetailPageType.Action, null, null);
            BaseApp.ShowModalPage(orderDetailPage, true).DoNotAwait();
        }


        /// <summary>
        /// Clears OrdersUpdated so message redraws wait for fresh data. It then subscribes, draws
        /// the cache (or the spinner) right away, and fetches from lastId 0.
        /// </summary>
        protected override void OnAppearing()
        {
            OrdersUpdated = false;
            MessagingCenter.Subscribe<Application>(this, "StoreItemsUpdated", HandleItemsUpdated);
            if (ListType == OrderListType.Admin)
            {
                MessagingCenter.Subscribe<AccountInfo, string>(this, "UserListUpdated", UserListUpdated);
            }
            base.OnAppearing();
            ShowOrders(loading);
            updateOrders(0);
        }


        /// <summary>
        /// Unsubscribes the same messages, so a hidden page no longer redraws, and clears
        /// OrdersUpdated until the next stored reply.
        /// </summary>
        protected override void OnDisappearing()
        {
            Logger.Log(LogLevel.Info, "Order List Disappearing");

            OrdersUpdated = false;
            MessagingCenter.Unsubscribe<Application>(this, "StoreItemsUpdated");
            if (ListType == OrderListType.Admin)
            {
                MessagingCenter.Unsubscribe<AccountInfo, string>(this, "UserListUpdated");
            }
        }



    }
}
