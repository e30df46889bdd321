/*
 * Shows one order of any kind on a Xamarin.Forms page and offers the actions that fit the viewer's
 * role (customer, admin or driver) and the order's state. ShowOrder builds the whole view from
 * GOrder and replaces Content each time it runs. OnAppearing runs it once, then again from two
 * background server refreshes whenever they mark the order updated. OnAppearing also subscribes to
 * "OrderStatusUpdate" messages, and OnDisappearing unsubscribes. The action button opens a sheet
 * whose choice is routed to other pages or API calls; the confirm button, used only in
 * confirm-delivery mode, posts the confirmation and asks for a rating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using ZendeTo;
using Xamarin.Forms;

namespace ZendeTo
{
    /// <summary>
    /// Detail page that holds a single order plus the role and mode it is viewed in; the fields
    /// keep references to controls that later status messages update in place.
    /// </summary>
    public class OrderDetailPage : CustomContentDetailPage
    {
        /// <summary>
        /// The order being shown; it is read by every method here and refreshed by the background
        /// calls started in OnAppearing.
        /// </summary>
        private GenericOrder GOrder;

        /// <summary>
        /// Viewer role; it decides the status wording, the action sheet entries and which chat
        /// party this page speaks as.
        /// </summary>
        public OrderListType ListType = OrderListType.Customer;
        /// <summary>
        /// Container for the free-text notes and the admin price breakdown, recreated on each
        /// ShowOrder pass.
        /// </summary>
        private StackLayout OrderNotesStack;
        /// <summary>
        /// Action mode shows the action button; any other value shows the delivery confirmation
        /// heading and button.
        /// </summary>
        private OrderDetailPageType DetailPageType;
        /// <summary>
        /// Message shown inside the "being processed" overlay; it is created only when that overlay
        /// is built.
        /// </summary>
        private Label OrderStatusLabel;
        /// <summary>
        /// Grid that stacks the scrollable order view and the status overlay in one cell; it stays
        /// null unless the overlay layout was built.
        /// </summary>
        private Grid allview;
        /// <summary>
        /// Semi-transparent overlay covering the order while a status is awaited; removing it from
        /// allview hides it.
        /// </summary>
        private ContentView StatusFrame;
        /// <summary>
        /// Status text in the header row; HandleOrderStatusUpdate rewrites its text and colour
        /// without rebuilding the page.
        /// </summary>
        private Label InlineOrderStatusLabel;
        /// <summary>
        /// Set by the caller to request the "being processed" overlay in Action mode until the
        /// order is accepted or the user dismisses it.
        /// </summary>
        public bool WaitForStatus;
        /// <summary>
        /// Becomes true once the overlay is dismissed by OK or by acceptance, so later ShowOrder
        /// rebuilds do not bring it back.
        /// </summary>
        private bool StatusWaitSkipped;

        /// <summary>
        /// Describes where the page was opened from; admin contact entries depend on its SourceType
        /// and Param1.
        /// </summary>
        private SourcePage SourcePage;
        /// <summary>
        /// Optional action to carry out once the page is first shown; only OrderChat is handled,
        /// and it is cleared after one use.
        /// </summary>
        private PerformAction StartupAction;

        /// <summary>
        /// Only stores the arguments; no view is built until OnAppearing calls ShowOrder.
        /// </summary>
        public OrderDetailPage(GenericOrder gOrder, OrderListType listType = OrderListType.Customer, OrderDetailPageType pageType = OrderDetailPageType.Action, SourcePage source = null, PerformAction startupAction = null)
        {
            // The page is closed by popping it as a modal.
            TerminationMethod = PageTerminationMethod.ModalPop;
            this.GOrder = gOrder;
            this.ListType = listType;
            this.DetailPageType = pageType;
            this.menuType = MenuType.Back;
            // With no source given, the page behaves as if it came from the order list, which
            // keeps both admin contact entries available.
            SourcePage = source ?? new SourcePage { SourceType = SourcePageType.OrderList };
            StartupAction = startupAction;
        }

        /// <summary>
        /// Rebuilds the whole page from GOrder: header rows, location maps, size and payment tiles,
        /// images, item list, notes and the layout for the mode. It is safe to call again after an
        /// update because every control is recreated and Content is replaced.
        /// </summary>
        void ShowOrder()
        {
            Logger.Log(LogLevel.Debug, "Showing Order");
            // Right-hand header text; it stays empty for order kinds matched by none of the casts
            // below.
            string total = "";
            Order Gmo = GOrder as Order;
            DeliveryOrder Gdo = GOrder as DeliveryOrder;
            SepticOrder Gso = GOrder as SepticOrder;
            TowOrder Gto = GOrder as TowOrder;
            // Each check tests its own cast, so if more than one cast succeeds the last matching
            // assignment wins.
            if (Gmo != null)
            {
                total = $"{Gmo.Total} XOF";
            }
            if (Gso != null)
            {
                total = $"{Translation.GetText(Trx.General_Size)}: {Gso.GetSizeLabel()}";
            }
            if (Gdo != null)
            {
                total = Gdo.Price.FormatAmount();
            }
            // Orange for any status except Delivered, which is green; HandleOrderStatusUpdate
            // repeats this rule, so both places must change together.
            Color scolor = Color.Orange;
            if (GOrder.Status == OrderStatus.Delivered)
            {
                scolor = Color.Green;
            }
            // Kept in a field so status messages can change its text and colour later without a
            // rebuild.
            InlineOrderStatusLabel = new Label
            {
                Text = GOrder.GetStatusText(ListType),
                TextColor = scolor,
                FontAttributes = FontAttributes.Bold,
                FontSize = DeviceDependent.FontSize(18),
                HorizontalOptions = LayoutOptions.EndAndExpand
            };


            // Tapping the status text opens the order's status page.
            InlineOrderStatusLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    BaseApp.ShowModalPage(new OrderStatusPage(GOrder));
                })
            });

            // First of three header rows: order number, then type with status, then order date
            // with total.
            var tStack = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Bisque, Padding = new Thickness(5, 0, 5, 0) };

            tStack.Children.Add(new Label { Text = $"# {GOrder.Id}", HorizontalOptions = LayoutOptions.StartAndExpand, TextColor = Color.DarkBlue });
            var tStack2 = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Bisque, Padding = new Thickness(5, 0, 5, 0) };
            // Shared orders get a translated "Shared: " prefix before the type label.
            tStack2.Children.Add(new Label { Text = (GOrder.Shared?Translation.GetText(Trx.General_Shared) + ": ":"") + GOrder.TypeLabel(), HorizontalOptions = LayoutOptions.StartAndExpand, TextColor = Color.DarkBlue });
            tStack2.Children.Add(InlineOrderStatusLabel);
            var tStack4 = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Bisque, Padding = new Thickness(5, 0, 5, 0) };
            tStack4.Children.Add(new Label { Text = GOrder.OrderDate.ToLongDateString(), HorizontalOptions = LayoutOptions.StartAndExpand, FontSize = 13 });
            tStack4.Children.Add(new Label { Text = total, HorizontalOptions = LayoutOptions.End });
            // Location grid: row 0 holds the maps and row 1 holds the size and payment tiles for
            // delivery orders.
            Grid gr = new Grid { Margin = new Thickness(5, 10, 5, 10) };
            // Column of the delivery map; it stays 0 when there is no pickup location.
            int si = 0;

            // Only delivery and tow orders have a pickup location; other kinds leave this null and
            // show a single map.
            Location Fromloc = null;
            if (Gdo != null)
            {
                Fromloc = Gdo.FromLoc;
            }
            if (Gto != null)
            {
                Fromloc = Gto.FromLoc;
            }

            // With a pickup, three columns are defined (2*, Auto, 2*), the pickup map goes in
            // column 0 and si becomes 2, so the delivery map lands in column 2 with the empty auto
            // column between them.
            if (Fromloc != null)
            {
                gr.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
                gr.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
                gr.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });

                var f1 = new Frame { BackgroundColor = Color.Blue, HasShadow = false, Padding = new Thickness(8) };
                f1.Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        new Label
                        {
                            Text = $"{Translation.GetText(Trx.General_Pickup)}:",
                            TextColor = Color.Aqua,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontSize = DeviceDependent.FontSize(20)
                        },
                        new MapWithMarkerImage(Fromloc.position),
                        new Label
                        {
                            Text = Fromloc.name,
                            TextColor = Color.White,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Center
                        }
                    }
                };
                gr.Children.Add(f1, 0, 0);
                si = 2;
            }

            // Delivery location tile, always present, placed at column si of row 0.
            var f = new Frame { BackgroundColor = Color.Green, HasShadow = false, Padding = new Thickness(8) };
            f.Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                    {
                        new Label
                        {
                            Text = $"{Translation.GetText(Trx.Menu_Delivery)}:",
                            TextColor = Color.Aqua,
                            HorizontalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontSize = DeviceDependent.FontSize(20)
                        },
                        new MapWithMarkerImage(GOrder.Loc.position),
                        new Label
                        {
                            Text = GOrder.Loc.name,
                            TextColor = Color.White,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Center
                        }
                    }
            };

            gr.Children.Add(f, si, 0);

            // Vertical stack holding everything that scrolls; the grid is added before its row-1
            // tiles, which works because the same grid object is filled afterwards.
            var v = new StackLayout {HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 0, Margin = 0};
            v.Children.Add(tStack);
            v.Children.Add(tStack2);
            v.Children.Add(tStack4);
            v.Children.Add(gr);

            // Delivery orders add a size tile under the pickup map (0,1) and a payment tile under
            // the delivery map (2,1); a delivery order always has the three-column layout because
            // its pickup location is read above.
            if (Gdo != null)
            {
                gr.Children.Add(new Frame
                {
                    BackgroundColor = Color.Blue,
                    Padding = new Thickness(5),
                    HasShadow = false,
                    Content = new StackLayout
                    {
                        Children =
                        {
                            new Label
                            {
                                Text = $"{Translation.GetText(Trx.General_Size)}:",
                                TextColor = Color.Aqua,
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Start,
                                FontAttributes = FontAttributes.Bold,
                                FontSize = DeviceDependent.FontSize(20)
                            },
                            new Image
                            {
                                HorizontalOptions = LayoutOptions.Center,
                                Source = Gdo.GetSmallSizeImageName(),
                                VerticalOptions = LayoutOptions.FillAndExpand
                            }
                        }
                    }
                }, 0, 1);
                // Without a payment method the image source stays an empty string, so the tile
                // shows only its heading.
                var pMethodImage = "";
                if (Gdo.paymentMethod != null)
                {
                    pMethodImage = Gdo.paymentMethod.GetPaymentImage();
                }
                gr.Children.Add(new Frame
                {
                    BackgroundColor = Color.Blue,
                    Padding = new Thickness(5),
                    HasShadow = false,
                    Content = new StackLayout
                    {
                        Children =
                        {
                            new Label
                            {
                                Text = $"{Translation.GetText(Trx.Payment_Payment)}:",
                                TextColor = Color.Aqua,
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Start,
                                FontAttributes = FontAttributes.Bold,
                                FontSize = DeviceDependent.FontSize(20)
                            },
                            new Image
                            {
                                HorizontalOptions = LayoutOptions.Center,
                                Source = pMethodImage,
                                VerticalOptions = LayoutOptions.FillAndExpand
                            }
                        }
                    }
                }, 2, 1);

            }

            // Order images, added below the grid only for orders that carry images.
            var imagesv = new StackLayout {Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.Center};
            ImageOrder IGOrder = GOrder as ImageOrder;
            if (IGOrder != null)
            {
                // Id of the image already shown from the in-memory stream, kept so the loop below
                // does not load it a second time.
                long mainImage = 0;
                if (IGOrder.ImageStream != null)
                {
                    mainImage = IGOrder.ImageStreamId;
                    // The lambda passed to ImageSource.FromStream returns this same stream, built
                    // from the bytes already held by the order.
                    var file = new MemoryStream(IGOrder.ImageStream);
                    var img = new Image
                    {
                        Source = ImageSource.FromStream(() => file),
                        HorizontalOptions = LayoutOptions.Center
                    };
                    imagesv.Children.Add(img);
                }

                // For example, with ImageStreamId 42 and ImageIds [42, 43], the stream image is
                // shown and only 43 is fetched remotely; with no stream, mainImage stays 0 and
                // every nonzero id is fetched.
                foreach (long i in IGOrder.ImageIds)
                {
                    // Ids are narrowed to int because RemoteImage takes an int id.
                    var iz = (int) i;
                    if (iz != mainImage)
                        imagesv.Children.Add(new RemoteImage(iz, 800, 1600, false, "Order"));
                }

                v.Children.Add(imagesv);
            }

            var mo = GOrder as Order;

            // Item list for orders that are Order instances: an image, then name, price in XOF and
            // quantity.
            if (mo != null)
            {
                int cnt = 0;
                foreach (var ci in mo.Items)
                {
                    // Entries without an item are skipped, but cnt still advances, so separators
                    // follow list positions.
                    if (ci.item != null)
                    {
                        v.Children.Add(new StackLayout() { Orientation = StackOrientation.Horizontal, Children = { new RemoteImage(ci.item.image, 0,120),
                        new StackLayout() { Children = { new Label() { Text = ci.item.name, FontSize = 14, TextColor = Color.White}, new Label() { FontSize = 14, Text = ci.item.price + " XOF", TextColor = Color.White }, new Label() { FontSize = 14, Text = Translation.GetText(Trx.Order_Quantity) + " = " + ci.quantity , TextColor = Color.White} } } 
                        } });
                        // A white line goes after every item except the last position; with three
                        // items, lines follow the first and second only.
                        if (cnt < mo.Items.Count - 1)
                        { 
                            v.Children.Add(new BoxView() { Color = Color.White, HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand });
                        
                        }
                    }
                    cnt++;
                }
            }

            // Description of a delivery or tow order; when both casts succeed, the tow description
            // wins.
            string notes = "";

            if (Gdo != null)
            {
                notes = Gdo.Description;
            }
            if (Gto != null)
            {
                notes = Gto.Description;
            }
            if (notes.Length > 0)
            {
                v.Children.Add(new Frame
                {
                    BackgroundColor = Color.White,
                    HasShadow = false,
                    Padding = new Thickness(8),
                    Margin = new Thickness(5, 3, 5, 3),
                    Content = new Label
                    {
                        Text = notes,
                        LineBreakMode = LineBreakMode.WordWrap
                    }
                });
            }

            // Notes stack, rebuilt from OrderDataList so notes fetched by RequestOrderTxtData
            // appear on the next ShowOrder.
            OrderNotesStack = new StackLayout();
            foreach (OrderData v2 in GOrder.OrderDataList)
            {
                // Only string entries whose formatted note is not empty get a frame.
                if (v2.IsString())
                {
                    var r = v2.GetFormattedNote();
                    if (r.Length > 0)
                    {
                        OrderNotesStack.Children.Add(new Frame
                        {
                            BackgroundColor = Color.White,
                            HasShadow = false,
                            Padding = new Thickness(8),
                            Margin = new Thickness(10, 3, 10, 3),
                            Content = new Label
                            {
                                Text = r,
                                LineBreakMode = LineBreakMode.WordWrap
                            }
                        });
                    }
                }
            }

            // Admins also see the price calculation, one sub-price per line with a trailing
            // newline, shown only when there is at least one sub-price.
            if (ListType == OrderListType.Admin)
            {
                if (GOrder.PriceCalculation != null)
                {
                    if (GOrder.PriceCalculation.SubPrices.Count > 0)
                    {
                        string pcript = "";
                        foreach (var sp in GOrder.PriceCalculation.SubPrices)
                        {
                            pcript = $"{pcript}{sp.ToString()}\n";
                        }
                        OrderNotesStack.Children.Add(new Frame
                        {
                            BackgroundColor = Color.White,
                            HasShadow = false,
                            Padding = new Thickness(8),
                            Margin = new Thickness(10, 3, 10, 3),
                            Content = new Label
                            {
                                Text = pcript,
                                LineBreakMode = LineBreakMode.WordWrap
                            }
                        });
                    }
                }
            }


            // Added after the admin breakdown, so the breakdown appears below the notes.
            v.Children.Add(OrderNotesStack);


            // Three layouts: Action with a pending status wait (overlay over the scroll view and
            // action button), plain Action, and confirm-delivery mode.
            if (DetailPageType == OrderDetailPageType.Action && WaitForStatus && !StatusWaitSkipped)
            {
                // Text inside the overlay shown while the order is being processed.
                OrderStatusLabel = new Label { Text = Translation.GetText(Trx.OrderStatus_OrderBeingProcessed), TextColor = Color.White, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.WordWrap, Margin = 10, BackgroundColor = Color.Black };
                allview = new Grid { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };


                // Scrolling order view plus action button, placed in the grid cell the overlay
                // will cover.
                var sl = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
                sl.Children.Add(new ScrollView() { Orientation = ScrollOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand, Content = v });

                var b = new Button
                {
                    Margin = new Thickness(10, 5, 10, DeviceDependent.BottomMargin),
                    Text = "  " + Translation.GetText(Trx.General_Action) + "  ",
                    BackgroundColor = Color.Blue,
                    TextColor = Color.White
                };
                // The button only opens the action sheet; all real work happens in ActionClicked.
                b.Command = new Command(ActionClicked);


                sl.Children.Add(b);
                allview.Children.Add(sl, 0, 0);


                // Dark, 75% opaque cover with a framed message and an OK button.
                StatusFrame = new ContentView
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromRgba(0, 0, 0, 0.75),
                    Content = new Frame
                    {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        BorderColor = Color.White,
                        Padding = new Thickness(1),
                        Margin = new Thickness(10),
                        Content = new Frame
                        {
                            BorderColor = Color.Black,
                            BackgroundColor = Color.Black,
                            Padding = new Thickness(5),
                            Content = new StackLayout
                            {
                                Children = { OrderStatusLabel, new Button { Text = Translation.GetText(Trx.General_OK), BackgroundColor = Color.Blue, TextColor = Color.White, Command = new Command(() =>
                                {
                                    // OK removes the overlay and marks the wait as skipped, so
                                    // later rebuilds and status messages leave it hidden.
                                    allview.Children.Remove(StatusFrame);
                                    StatusWaitSkipped = true;
                                })},  }
                            }
                        }
                    }
                };
                // Added to the same cell after the content, so it is drawn on top and blocks taps
                // on the content below.
                allview.Children.Add(StatusFrame, 0, 0);

                var stacktemp = new StackLayout();
                stacktemp.Children.Add(GetNavStack());
                stacktemp.Children.Add(allview);
                Content = stacktemp;
            }

            else if (DetailPageType == OrderDetailPageType.Action)
            {
                // Plain Action layout: nav bar, scrolling order view, action button.
                var stack = new StackLayout();
                stack.Children.Add(GetNavStack());
                stack.Children.Add(new ScrollView() { Orientation = ScrollOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand, Content = v });
                var b = new Button
                {
                    Margin = new Thickness(10, 5, 10, DeviceDependent.BottomMargin),
                    Text = "  " + Translation.GetText(Trx.General_Action) + "  ",
                    BackgroundColor = Color.Blue,
                    TextColor = Color.White
                };
                b.Command = new Command(ActionClicked);
                stack.Children.Add(b);
                Content = stack;
            }
            else
            {
                // Confirm-delivery layout, reached through the confirmDelivery action: a heading
                // asks the customer to confirm receipt and a green button runs ConfirmClicked.
                var sl = new StackLayout();
                sl.Children.Add(GetNavStack());
                sl.Children.Add(new Label { Text = Translation.GetText(Trx.Order_PleaseConfirmOrderReceipt), FontSize = DeviceDependent.FontSize(24), TextColor = Color.White});
                sl.Children.Add(new ScrollView() { Orientation = ScrollOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand, Content = v });
                var b = new Button
                {
                    Margin = new Thickness(10, 5, 10, DeviceDependent.BottomMargin),
                    Text = "  " + Translation.GetText(Trx.General_Confirm) + "  ",
                    BackgroundColor = Color.Green,
                    TextColor = Color.White
                };
                b.Command = new Command(ConfirmClicked);
                sl.Children.Add(b);
                Content = sl;
            }


            // Startup action, such as opening the order's chat straight from a notification-style
            // entry.
            if (StartupAction != null)
            {
                Logger.Log(LogLevel.Info, "OrderDetail: There is a startup Action.");
                if (StartupAction.ActionType == ActionType.OrderChat)
                {
                    Logger.Log(LogLevel.Info, "OrderDetail: Action is chat.");
                    long chatId = StartupAction.ActionParam1;
                    // Cleared before the async work starts, so later ShowOrder calls (refreshes,
                    // reappearing) do not open the chat again.
                    StartupAction = null;

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The UI is blocked on the main thread, the chat is fetched on a
                        // background task, and the UI is unblocked back on the main thread before
                        // any result or error is shown.
                        await BaseApp.BlockInterface();
                        Task.Run(async () =>
                        {
                            Logger.Log(LogLevel.Info, "OrderDetail: Getting Chat.");
                            var json = await APICall.CallAndWaitAsync("GetChats", $"&id={chatId}");
                            Logger.Log(LogLevel.Info, "OrderDetail: Got Chat.");
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await BaseApp.UnblockInterface();
                                // A msg_no of 200 counts as success; a missing field reads as 0
                                // and is treated as failure.
                                if (json.getInt("msg_no", 0) == 200)
                                {
                                    // An idChat of 0 or less means no chat came back, which is
                                    // reported as an error.
                                    var idchat = json.getLong("idChat", 0);
                                    if (idchat > 0)
                                    {
                                        Conversation c = new Conversation(json.getJson("chat"));
                                        c.UpdateMessagesFromJson(json);
                                        // The other side of the chat as seen from this page's
                                        // role: if the conversation's own Party is the viewer's
                                        // role, its RemoteParty is used, otherwise its Party.
                                        ConversationParty archivedParty;
                                        if (ListType == OrderListType.Admin)
                                        {
                                            archivedParty = c.Party == ConversationParty.Admin ? c.RemoteParty : c.Party;
                                        }
                                        else if (ListType == OrderListType.Driver)
                                        {
                                            archivedParty = c.Party == ConversationParty.Driver ? c.RemoteParty : c.Party;
                                        }
                                        else
                                        {
                                            archivedParty = c.Party == ConversationParty.Customer ? c.RemoteParty : c.Party;
                                        }
                                        // The call reference is "o" plus the order id when the
                                        // other side is the customer and "d" plus the id
                                        // otherwise, the same prefixes used by callCustomer and
                                        // the call-driver action.
                                        var reference = $"{(archivedParty == ConversationParty.Customer ? "o" : "d")}{GOrder.Id}";
                                        var label = Translation.GetText(archivedParty == ConversationParty.Customer ? Trx.General_CallCustomer : Trx.General_CallDriver);
                                        await BaseApp.ShowModalPage(new ChatPage(c, ListType == OrderListType.Admin, SourcePageType.OrderDetail, new CallAction() { Label = label, Reference = reference }));
                                    }
                                    else
                                    {
                                        await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);
                                    }
                                }
                                else
                                {
                                    await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);
                                }
                            });
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Drops the status subscription so a hidden page stops handling status messages;
        /// OnAppearing subscribes again when it returns.
        /// </summary>
        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<AccountInfo, long>(this, "OrderStatusUpdate");
            base.OnDisappearing();
        }

        /// <summary>
        /// ShowOrder runs before the subscription, so InlineOrderStatusLabel exists by the time
        /// HandleOrderStatusUpdate can touch it.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ShowOrder();
            // Refreshes the order from the server in the background; the view is rebuilt on the
            // main thread only if the call succeeded and the order reports itself updated.
            Task.Run(async () =>
            {
                if (await GOrder.UpdateOrderFromServer())
                {
                    if (GOrder.Updated)
                    {
                        Logger.Log(LogLevel.Debug, "Order Updated, redisplaying order.");
                        Device.BeginInvokeOnMainThread(ShowOrder);
                    }
                }
            });
            // Fetches the order's text notes in parallel with the refresh above; each task
            // rebuilds on its own, so the page can be redrawn twice.
            Task.Run(async () =>
            {
                Logger.Log(LogLevel.Info, "Request Txt Notes");
                if (await GOrder.RequestOrderTxtData())
                {
                    if (GOrder.Updated)
                    {
                        Logger.Log(LogLevel.Debug, "Order Notes Updated, redisplaying order.");
                        Logger.Log(LogLevel.Info, "Displaying Txt Notes");
                        Device.BeginInvokeOnMainThread(ShowOrder);
                    }
                }
                else
                {
                    Logger.Log(LogLevel.Info, "Request Failed.");
                }
            });
            // The subscription filters by sender type AccountInfo and a long order id; messages
            // for other orders are ignored in the handler.
            MessagingCenter.Subscribe<AccountInfo, long>(this, "OrderStatusUpdate", HandleOrderStatusUpdate);
        }

        /// <summary>
        /// The delivery confirmation is posted before the rating view opens, so it is sent even if
        /// the user cancels the rating.
        /// </summary>
        void ConfirmClicked(object obj)
        {
            APICall.Call("OrderUpdate", $"&updateType=UserConfirmDelivery&item=Delivery&id={GOrder.Id}");
            // Rating sends RateActivity with the order id and the chosen value and then closes the
            // page; cancelling closes the page without rating.
            var rv = new RateView(Translation.GetText(Trx.General_HowWasService), (int rating) =>
                {
                    Logger.Log(LogLevel.Info, "Rating=" + rating);
                    APICall.Call("RateActivity", $"&OrderId={GOrder.Id}&rating={rating}");
                    ClosePage("");
                },
                () =>
                {
                    Logger.Log(LogLevel.Info, "Cancelled");
                    ClosePage("");
                });
            rv.Show(false);
        }

        /// <summary>
        /// Builds an action sheet whose entries depend on role and order state, then routes the
        /// picked entry by comparing its text with the translated labels built here. These labels
        /// are the only link between menu entries and handlers, so an entry and its branch must use
        /// the same string.
        /// </summary>
        void ActionClicked(object obj)
        {
            // Marshalled to the main thread because it shows dialogs and pages.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var actions = new List<string>();
                string action;
                // Customers may modify or cancel only their own (not shared) delivery, septic or
                // tow orders, and only when the order allows customer cancellation.
                bool showCancel = (!GOrder.Shared && (GOrder.type == OrderType.Delivery || GOrder.type == OrderType.Septic || GOrder.type == OrderType.Tow) && GOrder.CustomerCanCancel());
                string cancel = Translation.GetText(Trx.Order_Cancel);
                string modify = Translation.GetText(Trx.Order_Modify);
                string changeDriver = Translation.GetText(Trx.Order_ChangeDriver);
                string contactCS = Translation.GetText(Trx.General_ContactCS);
                var contactCustomer = Translation.GetText(Trx.General_ContactCustomer);
                string locMap = Translation.GetText(Trx.Order_LocationMap);
                string confirmDelivery = Translation.GetText(Trx.Order_ConfirmDelivery);
                string callCustomerTxt = Translation.GetText(Trx.General_CallCustomer);
                string callDriverTxt = Translation.GetText(Trx.General_CallDriver);
                string viewDriverLoc = Translation.GetText(Trx.Order_ViewDriver);
                string pickup = Translation.GetText(Trx.General_Pickup);
                string delivery = Translation.GetText(Trx.Menu_Delivery);
                string addNotes = Translation.GetText(Trx.General_AddNotes);
                string share = Translation.GetText(Trx.General_Share);
                string status = Translation.GetText(Trx.General_Status);
                string accept = Translation.GetText(Trx.General_Accept);
                string decline = Translation.GetText(Trx.General_Decline);
                string contactDriver = Translation.GetText(Trx.General_ContactDriver);
                string makePayment = Translation.GetText(Trx.Payment_MakePayment);
                // Customer menu: modify and cancel when allowed, customer service, driver tracking
                // and contact when possible, delivery confirmation on DriverDelivered for unshared
                // orders, sharing, payment while WaitingForPayment, and status.
                if (ListType == OrderListType.Customer)
                {
                    if (showCancel)
                    {
                        actions.Add(modify);
                    }
                    if (showCancel)
                    {
                        actions.Add(cancel);
                    }

                    actions.Add(contactCS);
                    if (GOrder.CanTrackDriver())
                    {
                        actions.Add(viewDriverLoc);
                    }
                    if (GOrder.CanCallDriver())
                    {
                        actions.Add(contactDriver);
                    }
                    if (!GOrder.Shared && GOrder.Status == OrderStatus.DriverDelivered)
                    {
                        actions.Add(confirmDelivery);
                    }

                    if (GOrder.CanShareOrder())
                    {
                        actions.Add(share);
                    }
                    if (GOrder.Status == OrderStatus.WaitingForPayment)
                    {
                        actions.Add(makePayment);
                    }

                    actions.Add(status);
                }
                else if (ListType == OrderListType.Admin)
                {
                    var AdminLevel = AccountInfo.GetAccessLevel(AccountLevelFlag.Admin);
                    // For admins, modify needs both a delivery, septic or tow order and
                    // AdminCanCancel, while cancel needs only AdminCanCancel.
                    showCancel = ((GOrder.type == OrderType.Delivery || GOrder.type == OrderType.Septic || GOrder.type == OrderType.Tow) && GOrder.AdminCanCancel());
                    if (showCancel)
                    {
                        actions.Add(modify);
                    }
                    if (GOrder.AdminCanCancel())
                    {
                        actions.Add(cancel);
                    }

                    if (GOrder.AdminCanChangeDriver())
                    {
                        actions.Add(changeDriver);
                    }
                    actions.Add(addNotes);
                    actions.Add(share);

                    actions.Add(viewDriverLoc);
                    // From a chat page no contact entries are offered; otherwise Param1 of 1 hides
                    // the customer entry and 2 hides the driver entry, and any other value shows
                    // both.
                    if (SourcePage.SourceType != SourcePageType.Chat)
                    {
                        if (this.SourcePage.Param1 != 1)
                        {
                            actions.Add(contactCustomer);
                        }
                        if (this.SourcePage.Param1 != 2)
                        {
                            actions.Add(contactDriver);
                        }
                    }
                    actions.Add(status);
                    if (GOrder.Status == OrderStatus.WaitingForPayment)
                    {
                        actions.Add(makePayment);
                    }
                }
                else if (ListType == OrderListType.Driver)
                {
                    // Driver menu: an unaccepted delivery or tow order offers only accept and
                    // decline.
                    Logger.Log(LogLevel.Info, "Order Status = " + GOrder.Status + " " + (int)GOrder.Status);
                    if ((GOrder.type == OrderType.Delivery || GOrder.type == OrderType.Tow) && !GOrder.IsAccepted())
                    {
                        actions.Add(accept);
                        actions.Add(decline);
                    }
                    else
                    {
                        // Accepted delivery and tow orders offer pickup and delivery legs as
                        // available; other kinds, such as septic, get the location map.
                        if (GOrder.type == OrderType.Delivery || GOrder.type == OrderType.Tow)
                        {
                            if (GOrder.AvailableForPickup())
                            {
                                actions.Add(pickup);
                            }
                            if (GOrder.AvailableForDelivery())
                            {
                                actions.Add(delivery);
                            }
                        }
                        else
                        {
                            actions.Add(locMap);
                        }
                        if (GOrder.CanCallCustomer())
                        {
                            actions.Add(contactCustomer);
                        }
                        actions.Add(contactCS);
                        actions.Add(status);
                    }
                }
                // The Back button text is the sheet's cancel choice and no destructive button is
                // set.
                action = await DisplayActionSheet(Translation.GetText(Trx.General_WhatWouldYouLikeToDo) + "?", Translation.GetText(Trx.General_Back), null, actions.ToArray());
                // Modify sets the static modifying flag and the type's static entry being edited,
                // then closes this page while naming the request page to go to next.
                if (action == modify)
                {
                    GenericOrder.ModifyingOrder = true;
                    switch (GOrder.type)
                    {
                        case OrderType.Delivery:
                            DeliveryOrder.ActiveModifyOrderEntry = GOrder as DeliveryOrder;
                            // A delivery order without a reference order gets one through
                            // ResetRefereneOrder before editing starts.
                            if (DeliveryOrder.ActiveModifyOrderEntry.ReferenceOrder == null)
                            {
                                DeliveryOrder.ActiveModifyOrderEntry.ResetRefereneOrder();
                            }
                            ClosePage("RequestDeliveryPickupLocPage");
                            break;
                        case OrderType.Tow:
                            TowOrder.ActiveModifyOrderEntry = GOrder as TowOrder;
                            ClosePage("RequestTowPickupLocPage");
                            break;
                        case OrderType.Septic:
                            SepticOrder.ActiveModifyOrderEntry = GOrder as SepticOrder;
                            ClosePage("RequestSepticLocationPage");
                            break;
                    }
                }
                // Cancellation asks for a yes or no first and closes the page only when the server
                // cancel succeeds.
                if (action == cancel)
                {
                    var confirmed = await DisplayAlert(Translation.GetText(Trx.General_Confirm), Translation.GetText(Trx.General_ConfirmCancel) + "?", Translation.GetText(Trx.General_Yes), Translation.GetText(Trx.General_No));
                    if (confirmed)
                    {
                        if (await GOrder.CancelOrderAsync())
                        {
                            await DisplaySuccessAlert(Trx.Order_OrderCancelled);
                            ClosePage();
                        }
                        else
                        {
                            await DisplayErrorAlert(Trx.Order_UnableToCancel);
                        }
                    }
                }
                // All three contact entries open a chat; the UI stays blocked until the lookup
                // returns.
                if (action == contactCS || action == contactCustomer || action == contactDriver)
                {
                    await BaseApp.BlockInterface();
                    await Task.Run(async () =>
                    {
                        // The remote party comes from the picked entry (customer, driver, or admin
                        // for customer service), and this page's own party comes from ListType.
                        var remoteParty = action == contactCustomer ? ConversationParty.Customer : (action == contactDriver ? ConversationParty.Driver : ConversationParty.Admin);
                        var party = ListType == OrderListType.Admin ? ConversationParty.Admin : (ListType == OrderListType.Driver ? ConversationParty.Driver : ConversationParty.Customer);
                        // The chat is looked up by order reference and both parties, so each pair
                        // of parties has its own chat per order.
                        var json = await APICall.CallAndWaitAsync("GetChats", $"&refType={(int)ReferenceType.Order}&idReference={GOrder.Id}&party={(int)party}&remoteparty={(int)remoteParty}");
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await BaseApp.UnblockInterface();
                            if (json.getInt("msg_no", 0) == 200)
                            {
                                // Contacting customer service also gets the "d" reference and the
                                // call-driver label, because only the customer choice selects "o".
                                var reference = $"{(action == contactCustomer ? "o" : "d")}{GOrder.Id}";
                                var label = Translation.GetText((action == contactCustomer ? Trx.General_CallCustomer : Trx.General_CallDriver));
                                var chatCallAction = new CallAction { Label = label, Reference = reference };
                                var idchat = json.getLong("idChat", 0);
                                // An existing chat opens with its messages; otherwise a new local
                                // conversation titled with the order number is opened with both
                                // parties set.
                                if (idchat > 0)
                                {
                                    Conversation c = new Conversation(json.getJson("chat"));
                                    c.UpdateMessagesFromJson(json);
                                    await BaseApp.ShowModalPage(new ChatPage(c, ListType == OrderListType.Admin, SourcePageType.OrderDetail, chatCallAction));
                                }
                                else
                                {
                                    Conversation c = new Conversation { Title = $"Order #{GOrder.Id}", StartTime = DateTime.Now,ReferenceObject = GOrder, Party = party, RemoteParty = remoteParty };
                                    await BaseApp.ShowModalPage(new ChatPage(c, ListType == OrderListType.Admin, SourcePageType.OrderDetail, chatCallAction));
                                }
                            }
                            else
                            {
                                await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);
                            }
                        });
                    });
                }
                if (action == changeDriver)
                {
                    BaseApp.ShowModalPage(new AdminManageOrderPage(GOrder));
                }
                // Opening the location map tells the server the driver is driving to the customer
                // and starts posting the driver's position before showing directions.
                if (action == locMap)
                {
                    Logger.Log(LogLevel.Info, "Showing Delivery Location Map");
                    APICall.Call("OrderUpdate", $"&updateType=DrivingToCustomer&id={GOrder.Id}");
                    LocationTracking.StartPostingPosition(PostLocationEvent.AssignedDeliveries);
                    BaseApp.ShowModalPage(new DeliveryDirectionsPage(GOrder.Id, GOrder.Loc.position, DeliveryDirectionType.Delivery));
                }
                if (action == pickup)
                {
                    // Pickup directions go to the order's pickup location for delivery and tow
                    // orders, and to the current location for other kinds.
                    Location from;
                    switch (GOrder.type)
                    {
                        case OrderType.Delivery:
                            from = (GOrder as DeliveryOrder).FromLoc;
                            break;
                        case OrderType.Tow:
                            from = (GOrder as TowOrder).FromLoc;
                            break;
                        default:
                            from = new Location(LocationType.CurrentLocation);
                            break;
                    }
                    APICall.Call("OrderUpdate", $"&updateType=DrivingToPickup&id={GOrder.Id}");
                    BaseApp.ShowModalPage(new DeliveryDirectionsPage(GOrder.Id, from.position, DeliveryDirectionType.Pickup));
                }
                // Tracking uses a default van icon and the delivery location; delivery orders use
                // their mini size icon and switch to the pickup location while the driver heads to
                // pickup.
                if (action == viewDriverLoc)
                {
                    string img = "van50.png";
                    var pos = GOrder.Loc.position;
                    var order = GOrder as DeliveryOrder;
                    if (order != null)
                    {
                        img = order.GetMiniSizeImageName();
                        if (GOrder.Status == OrderStatus.DrivingToPickup)
                        {
                            pos = order.FromLoc.position;
                        }
                    }
                    BaseApp.ShowModalPage(new TrackOrderDriverLocPage(GOrder, img, pos));
                }
                if (action == callCustomerTxt)
                {
                    callCustomer(GOrder);
                }
                if (action == callDriverTxt)
                {
                    BaseApp.ShowModalPage(new InCallPage("d" + GOrder.Id, "Driver", PageTerminationMethod.ModalPop, new List<NameValueItem>()));
                }
                // Customers confirm through a new detail page in confirm mode; any other role
                // posts the driver confirmation directly.
                if (action == confirmDelivery)
                {
                    if (ListType == OrderListType.Customer)
                    {
                        BaseApp.ShowModalPage(new OrderDetailPage(GOrder, ListType, OrderDetailPageType.ConfirmDelivery));
                    }
                    else
                    {
                        APICall.Call("OrderUpdate", $"&updateType=DriverConfirmDelivery&id={GOrder.Id}");
                    }
                }
                // Same server update, position posting and directions as the location-map entry.
                if (action == delivery)
                {
                    Logger.Log(LogLevel.Info, "Showing Delivery Location Map");
                    APICall.Call("OrderUpdate", $"&updateType=DrivingToCustomer&id={GOrder.Id}");
                    LocationTracking.StartPostingPosition(PostLocationEvent.AssignedDeliveries);
                    BaseApp.ShowModalPage(new DeliveryDirectionsPage(GOrder.Id, GOrder.Loc.position, DeliveryDirectionType.Delivery));
                }
                if (action == addNotes)
                {
                    BaseApp.ShowModalPage(new OrderAddNotePage(GOrder, ListType));
                }
                if (action == share)
                {
                    BaseApp.ShowModalPage(new ShareOrderPage(GOrder));
                }
                if (action == status)
                {
                    BaseApp.ShowModalPage(new OrderStatusPage(GOrder));
                }
                // Accept sends response 1; on success the order is marked Accepted locally and the
                // page stays open.
                if (action == accept)
                {
                    await BaseApp.BlockInterface();
                    Task.Run(async () =>
                    {
                        bool respOK = await GOrder.RespondToOfferAndWait(1);
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                            {
                                if (respOK) GOrder.Status = OrderStatus.Accepted;
                                await BaseApp.UnblockInterface();
                                if (respOK)
                                {
                                    return;
                                }
                                else
                                {
                                    await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);
                                }

                            });
                    });
                }
                // Decline sends response 2 and closes the page on success.
                if (action == decline)
                {
                    await BaseApp.BlockInterface();
                    Task.Run(async () =>
                    {
                        bool respOK = await GOrder.RespondToOfferAndWait(2);
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                        {
                            await
BaseApp.UnblockInterface();
                            if (respOK)
                            {
                                ClosePage();
                            }
                            else
                            {
                                await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);
                            }
                        });
                    });
                }
                if (action == makePayment)
                {
                    BaseApp.ShowModalPage(new OrangeMoneyPage(GOrder));
                }
            });
        }

        /// <summary>
        /// Opens a call page using "o" plus the order id as reference and a fresh, empty list of
        /// values.
        /// </summary>
        public void callCustomer(GenericOrder gorder)
        {
            BaseApp.ShowModalPage(new InCallPage("o" + gorder.Id, "Customer", PageTerminationMethod.ModalPop, new List<NameValueItem>()));
        }

        /// <summary>
        /// Runs for every "OrderStatusUpdate" message but only acts on this page's order. On
        /// accepted statuses it dismisses a pending status overlay with a success alert, and on any
        /// status it refreshes the header status text and colour on the main thread.
        /// </summary>
        void HandleOrderStatusUpdate(AccountInfo arg1, long orderId)
        {
            if (GOrder.Id == orderId)
            {
                Logger.Log(LogLevel.Info, "Order Status Updated: " + GOrder.Status);
                // Acceptance is judged from GOrder.Status, so the order object must already hold
                // the new status when the message arrives.
                if (GenericOrder.IsAccepted(GOrder.Status))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (WaitForStatus)
                        {
                            // The alert and removal happen once: StatusWaitSkipped stops a repeat,
                            // and the Contains check skips overlays that are gone or were never
                            // added.
                            if (allview != null && !StatusWaitSkipped)
                            {
                                if (allview.Children.Contains(StatusFrame))
                                {
                                    await DisplaySuccessAlert(Trx.General_Accepted);
                                    allview.Children.Remove(StatusFrame);
                                    StatusWaitSkipped = true;
                                }
                            }
                        }
                        Color scolor = Color.Orange;
                        if (GOrder.Status == OrderStatus.Delivered)
                        {
                            scolor = Color.Green;
                        }
                        InlineOrderStatusLabel.Text = GOrder.GetStatusText(ListType);
                        InlineOrderStatusLabel.TextColor = scolor;
                    });
                }
                else
                {
                    // Non-accepted statuses only update the header label, using the same orange
                    // and green rule as ShowOrder.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Color scolor = Color.Orange;
                        if (GOrder.Status == OrderStatus.Delivered)
                        {
                            scolor = Color.Green;
                        }
                        InlineOrderStatusLabel.Text = GOrder.GetStatusText(ListType);
                        InlineOrderStatusLabel.TextColor = scolor;
                    });
                }
            }
        }
    }
}
