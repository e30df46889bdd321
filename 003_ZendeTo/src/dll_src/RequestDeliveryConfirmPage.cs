/*
 * Builds the last screen of a delivery request: a summary of the active delivery order's price,
 * payment, size, photo, pickup and destination maps and description. Most summary blocks can be
 * tapped, which calls ClosePage with the name of an earlier request step. The page reads the order
 * once in the constructor from the static GenericOrder.ModifyingOrder flag and the DeliveryOrder
 * active entries. NextClicked submits the order, records it in GenericOrder.All and then opens
 * either the Orange Money payment page or the order detail page. OnAppearing also opens the order
 * detail page once an Orange Money payment for a submitted order is reported as received. A small
 * Grid subclass at the end shows a pinned map with a transparent frame drawn over it.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ZendeTo
{
    public class RequestDeliveryConfirmPage : BaseOrderRequestPage
    {
        /// <summary>
        /// Both buttons are kept as fields so the constructor can place them in the bottom button
        /// row.
        /// </summary>
        Button BackButton;
        Button NextButton;
        /// <summary>
        /// The order this page summarises and submits. It is chosen once in the constructor and is
        /// not re-read later, so a later change to ModifyingOrder does not switch which order this
        /// page uses.
        /// </summary>
        DeliveryOrder activeDeliveryOrder;
        /// <summary>
        /// An optional page shown modally on the first OnAppearing. It is cleared after that so it
        /// opens only once.
        /// </summary>
        Page InitialModalPage = null;

        public RequestDeliveryConfirmPage(Xamarin.Forms.Page modalPage = null) : base(true)
        {
            InitialModalPage = modalPage;
            // When an existing order is being modified, the modify entry is summarised instead of
            // the new-order entry. The same object is also stored in the base class's
            // activeOrderEntry field.
            activeDeliveryOrder = GenericOrder.ModifyingOrder ? DeliveryOrder.ActiveModifyOrderEntry : DeliveryOrder.ActiveOrderEntry;
            activeOrderEntry = activeDeliveryOrder;

            String title = Translation.GetText(Trx.Delivery_ConfirmDeliveryRequest);
            string icon = "icons8confirm30.png";

            // The Back and Send buttons share one debouncer key in their handlers, so a second tap
            // on either one right after the first can be suppressed.
            BackButton = new Button()
            {
                Text = "  « " + Translation.GetText(Trx.General_Back) + "  ",
                BackgroundColor = Color.Orange,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = DeviceDependent.FontSize(18),
                Margin = new Thickness(0, 0, 10, 0),
                Command = new Command(BackClicked)
            };

            NextButton = new Button()
            {
                Text = "  " + Translation.GetText(Trx.General_SendRequest) + "  ",
                BackgroundColor = Color.Green,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = DeviceDependent.FontSize(18),
                Margin = new Thickness(10, 0, 0, 0),
                Command = new Command(NextClicked)
            };

            // Column 0 holds Back and column 1 holds Send, centred. The bottom margin and minimum
            // height come from device-specific values.
            Grid buttonLine = new Grid()
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 0, 5, DeviceDependent.BottomMargin),
                MinimumHeightRequest = DeviceDependent.BottomBtnHeight()
            };
            buttonLine.Children.Add(BackButton, 0, 0);
            buttonLine.Children.Add(NextButton, 1, 0);

            // If the order has neither photo bytes nor image ids, this empty Image with no source
            // is what goes into the content stack.
            Image image = new Image();
            // Locally held photo bytes take priority over server image ids.
            if (activeDeliveryOrder.ImageStream != null)
            {
                byte[] imageBytes = activeDeliveryOrder.ImageStream;
                // The factory wraps the same byte array in a new MemoryStream on every call, so
                // the image source can be read again without sharing a stream that has already
                // been consumed.
                Func<Stream> myfunc = () => new MemoryStream(imageBytes);
                image = new Image() { Source = ImageSource.FromStream(myfunc), HorizontalOptions = LayoutOptions.Center };
                TapGestureRecognizer tapGesture = new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        ClosePage("RequestDeliveryPhotoChoosePage");
                    })
                };
                image.GestureRecognizers.Add(tapGesture);
            }
            else
            if (activeDeliveryOrder.ImageIds.Count > 0)
            {
                // The image variable is reassigned on each pass, so the element that ends up in
                // the layout is the RemoteImage for the last id in ImageIds. These remote images
                // get no tap handler, unlike the local photo.
                foreach (long id in activeDeliveryOrder.ImageIds)
                {
                    image = new RemoteImage(id, 800, 1200, false, "Order");
                }
            }

            // The size block shows a label, the small size icon and the maximum weight with no
            // decimals, for example 25.0 becomes "25kg".
            Frame sizeFrame = new Frame() { BackgroundColor = Color.Blue, Padding = new Thickness(5), Content = 
                new StackLayout()
            {
                Children =
                {
                    new Label()
                    {
                        Text = Translation.GetText(Trx.General_Size) + ":",
                        TextColor = Color.Aqua,
                        FontAttributes = FontAttributes.Bold,
                        FontSize = DeviceDependent.FontSize(20),
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Start
                    },
                    new Image()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        Source = activeDeliveryOrder.GetSmallSizeImageName(),
                        VerticalOptions = LayoutOptions.Center,
                    },
                    new Label()
                    {
                        Text = activeDeliveryOrder.GetSizeMaxWeight().ToString("F0") + "kg",
                        TextColor = Color.Red,
                        HorizontalOptions = LayoutOptions.Center
                    },
                }
            }};
            TapGestureRecognizer sizeTap = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    ClosePage("RequestDeliverySizePage");
                })
            };
            sizeFrame.GestureRecognizers.Add(sizeTap);

            Grid paymentBox = new Grid() { HorizontalOptions = LayoutOptions.Center };
            // With a payment, the grid gets the payment frame in column 0 and the size frame in
            // column 1. Without one, only the size frame is added, in column 0.
            bool payreq = activeDeliveryOrder.PaymentRequired();
            if(payreq)
            {
                StackLayout paymentStack = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        new Label()
                        {
                            Text = Translation.GetText(Trx.Payment_Payment )+ ":",
                            TextColor = Color.Aqua,
                            FontAttributes = FontAttributes.Bold,
                            FontSize = DeviceDependent.FontSize(20),
                            VerticalOptions = LayoutOptions.Start,
                            HorizontalOptions = LayoutOptions.Center,
                        },
                        new Image()
                        {
                            Source = activeDeliveryOrder.paymentMethod.GetPaymentImage(),
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center
                        }
                    }
                };

                Frame paymentFrame = new Frame() { 
                    BackgroundColor = Color.Blue,
                    Padding = new Thickness(5),
                    Content =
                        paymentStack
                };
                // For cash, a line says where the cash is handled. It reads "delivery location"
                // only when PaymentLocation equals the destination Loc, and "pickup location"
                // otherwise.
                if(activeDeliveryOrder.paymentMethod.paymentType == PaymentType.Cash)
                {
                    String locStr = Translation.GetText(Trx.Location_PickupLocation);
                    if (activeDeliveryOrder.PaymentLocation == activeDeliveryOrder.Loc)
                        locStr = Translation.GetText(Trx.Location_DeliveryLocation);
                    paymentStack.Children.Add(new Label()
                    {
                        Text = locStr,
                        TextColor = Color.White,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    });
                }

                paymentFrame.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        ClosePage("RequestDeliveryPaymentPage");
                    })
                });
                paymentBox.Children.Add(paymentFrame, 0, 0);
                paymentBox.Children.Add(sizeFrame, 1, 0);
            }
            else
            {
                paymentBox.Children.Add(sizeFrame, 0, 0);
            }


            // One map is built for each end of the trip. Both positions are also logged at Info
            // level.
            MapWithMarkerImage mapFrom = new MapWithMarkerImage(activeDeliveryOrder.FromLoc.position);
            MapWithMarkerImage mapTo = new MapWithMarkerImage(activeDeliveryOrder.Loc.position);
            Logger.Log(LogLevel.Info, "From Position=" + activeDeliveryOrder.FromLoc.GetFormattedPosition());
            Logger.Log(LogLevel.Info, "To Position=" + activeDeliveryOrder.Loc.GetFormattedPosition());

            // The two address columns split the leftover width evenly at 2* each, and the middle
            // arrow column takes only its natural width. For example, with 500 units of width and
            // a 40-unit arrow, each address frame gets 230.
            Grid addrGrid = new Grid();
            addrGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            addrGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            addrGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            Frame fromFrame = new Frame()
            {
                    BackgroundColor = Color.Blue,
                    Content = new StackLayout()
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            new Label()
                            {
                                Text = activeDeliveryOrder.FromLoc.name,
                                TextColor = Color.White,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center
                            },
                            mapFrom
                        }
                    }
            };

            fromFrame.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    ClosePage("RequestDeliveryPickupLocPage");
                })
            });

            // The pickup frame goes in column 0, the destination frame in column 2 and the arrow
            // label in column 1 between them.
            addrGrid.Children.Add(fromFrame,0,0);

            Frame destFrame = new Frame()
            {
                BackgroundColor = Color.Green,
                Content = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        new Label()
                        {
                            Text = activeDeliveryOrder.Loc.name,
                            TextColor = Color.White,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Center
                        },
                        mapTo
                    }
                }
            };

            destFrame.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    ClosePage("RequestDeliveryDestLocPage");
                })
            });
            addrGrid.Children.Add(destFrame, 2, 0);
            addrGrid.Children.Add(new Label() { Text = "➜", TextColor = Color.White, VerticalOptions = LayoutOptions.Center,FontSize=DeviceDependent.FontSize(40) }, 1, 0);

            // If the order has no pricing element yet, the total shows the translated "to be
            // determined" text instead of a price.
            PricingElement pe = activeDeliveryOrder.GetPriceElement();
            string totalPrice = (pe == null) ? Translation.GetText(Trx.General_TBD) : pe.ToString(); 
                
            // The total is an HtmlLabel, and its text joins the translated "Total" caption with
            // the price string.
            Label total = new HtmlLabel()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Translation.GetText(Trx.Payment_Total) + ": " + totalPrice,
                TextColor = Color.LightGreen,
                FontSize = DeviceDependent.FontSize(30),
                FontAttributes = FontAttributes.Bold
            };

            Label description = new Label()
            {
                Text = activeDeliveryOrder.Description,
                LineBreakMode = LineBreakMode.WordWrap
            };

            // The scrollable content runs from top to bottom as total, payment/size row, photo and
            // addresses. The description frame is appended after them only when ValidDescription
            // holds.
            StackLayout contentStack = new StackLayout()
            {
                Children =
                {
                    total,
                    paymentBox,
                    image,
                    addrGrid,
                }
            };


            if(activeDeliveryOrder.ValidDescription())
            {
                Frame descFrame = new Frame()
                {
                    BackgroundColor = Color.White,
                    Content = description
                };
                descFrame.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        ClosePage("RequestDeliveryItemDescPage");
                    })
                });
                contentStack.Children.Add(descFrame);
            }

            // The page stacks from top to bottom as navigation bar, icon and title row, scrollable
            // summary that takes the spare height, and the fixed button row at the bottom.
            StackLayout finalCont = new StackLayout() {
                Children = {
                    GetNavStack(),
                    new StackLayout()
                    {
                        Children =
                        {
                            new StackLayout()
                            {
                                Orientation = StackOrientation.Horizontal,
                                Margin = new Thickness(10,5,10,5),
                                Children =
                                {
                                    new Image() { Source = icon },
                                    new Label() { Text = title, TextColor = Color.White, FontSize = DeviceDependent.FontSize(24) }
                                }
                            }
                        }
                    },
                    new ScrollView() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Content = contentStack },
                    buttonLine
                }};

            Content = finalCont;
        }

        /// <summary>
        /// Back target depends on the order's payment: cash goes to the payment location step, any
        /// other payment type goes to the payment step, and no payment goes to the size step.
        /// </summary>
        public void BackClicked(object obj)
        {
            if (EventDebouncer.ShouldExecute("RequestDeliveryConfirmBackNext"))
            {
                if (activeDeliveryOrder.PaymentRequired())
                { 
                    if (activeDeliveryOrder.paymentMethod.paymentType == PaymentType.Cash)
                    {
                        ClosePage("RequestDeliveryPaymentLocPage");
                    }
                    else
                    {
                        ClosePage("RequestDeliveryPaymentPage");
                    }
                }
                else
                {
                    ClosePage("RequestDeliverySizePage");
                }
            }
        }

        /// <summary>
        /// Submits the order on the main thread while the interface is blocked. On success it
        /// records the order and moves on, and on failure it shows an error alert.
        /// </summary>
        public void NextClicked(object obj)
        {
            if (EventDebouncer.ShouldExecute("RequestDeliveryConfirmBackNext"))
            {
                // The lambda is async, so the tap handler returns at once and the submission runs
                // in the main-thread callback.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await BaseApp.BlockInterface();
                    bool respOk;

                    // if Modifying/Reattempting Order, call appropriate function
                    if (GenericOrder.ModifyingOrder || activeDeliveryOrder.Id > 0)
                        respOk = await activeDeliveryOrder.SubmitOrderModification("");
                    else
                        respOk = await activeDeliveryOrder.SubmitOrderAsync("");

                    // The interface is unblocked before branching on the result, so the error
                    // alert or the next page appears on an unblocked interface.
                    await BaseApp.UnblockInterface();
                    if (respOk)
                    {
                        // After success the order gets the current time as its order date and the
                        // global modify flag is cleared. This is done before the payment branch.
                        activeDeliveryOrder.OrderDate = DateTime.Now;
                        GenericOrder.ModifyingOrder = false;

                        activeDeliveryOrder.ResetRefereneOrder();
                        // The Contains check keeps an order that is resubmitted, such as a
                        // modified order already in the list, from being added to GenericOrder.All
                        // twice.
                        if (!GenericOrder.All.Contains(activeDeliveryOrder))
                            GenericOrder.All.Add(activeDeliveryOrder);

                        if (activeDeliveryOrder.PaymentRequired())
                        {
                            // The Orange Money page opens only when a balance is still due. If the
                            // balance is zero, the flow goes straight to the order detail, as with
                            // other payment types.
                            if (activeDeliveryOrder.paymentMethod.paymentType == PaymentType.OrangeMoney && activeDeliveryOrder.BalanceDue > 0)
                            {
                                Logger.Log(LogLevel.Info, "Payment is Orange Money, show payment page");
                                // The modal is started without awaiting it. This page stays
                                // underneath, and its OnAppearing check can later move on to the
                                // order detail.
                                BaseApp.ShowModalPage(new OrangeMoneyPage(activeDeliveryOrder), true).DoNotAwait();
                            }
                            else
                            {
                                Logger.Log(LogLevel.Info, "Payment is not Orange Money, continue to order detail/status");
                                GotoOrderDetail();
                            }
                        }
                        else
                        {
                            Logger.Log(LogLevel.Info, "No Payment Required, continue to order detail/status");
                            GotoOrderDetail();
                        }
                    }
                    else
                    {
                        await DisplayAlert(Translation.GetText(Trx.General_Error), Translation.GetText(Trx.Error_UnableToCompleteRequest), Translation.GetText(Trx.General_OK));
                    }
                });
            }
        }

        protected override void OnAppearing()
        {
            // Records this page as the order's current request step before the base class runs its
            // own appearing logic.
            activeDeliveryOrder.CurrentRequestStep = "RequestDeliveryConfirmPage";
            base.OnAppearing();
            // All five conditions must hold: a payment is required, it is Orange Money, the order
            // has a server Id, no modification is in progress and the payment is reported
            // received. Then the page skips straight to the order detail and does not open
            // InitialModalPage.
            if (activeDeliveryOrder.PaymentRequired() &&
                activeDeliveryOrder.paymentMethod.paymentType == PaymentType.OrangeMoney &&
                activeDeliveryOrder.Id > 0 &&
                !GenericOrder.ModifyingOrder &&
                activeDeliveryOrder.PaymentReceived() )
                {
                    GotoOrderDetail();
                    return;
                }

            // The initial modal is shown without awaiting, and the field is then cleared so the
            // next time this page appears it is not shown again.
            if (InitialModalPage != null)
            {
                BaseApp.ShowModalPage(InitialModalPage, true).DoNotAwait();
                InitialModalPage = null;
            }
        }

        /// <summary>
        /// Opens the order's detail page in the customer, action view. When closed, that page goes
        /// to the main page, and it is set to wait for the order status.
        /// </summary>
        void GotoOrderDetail()
        {
            OrderDetailPage page = new OrderDetailPage(activeDeliveryOrder, OrderListType.Customer, OrderDetailPageType.Action);
            page.TerminationMethod = PageTerminationMethod.GotoMainPage;
            page.menuType = MenuType.MainMenu;
            page.WaitForStatus = true;
            BaseApp.GotoPage(page);
        }
    }

    /// <summary>
    /// A map centred on one position, with a pin labelled "A" and a view about 1 km around it. A
    /// transparent Frame fills the same grid cell as the map.
    /// </summary>
    public class MapWithMarkerImage : Grid
    {
        public MapWithMarkerImage(Position pos)
        {
            Map mapStd = new Map();
            // The height is passed through proportionalHeight twice, starting from 80.
            mapStd.HeightRequest = DeviceDependent.proportionalHeight(DeviceDependent.proportionalHeight(80));

            Pin pin = new Pin();
            pin.Position = pos;
            pin.Label = "A";
            mapStd.Pins.Add(pin);
            mapStd.MoveToRegion(MapSpan.FromCenterAndRadius(pos, Distance.FromKilometers(1)));
            Children.Add(mapStd);
            // This frame is added after the map in the same cell, so it is drawn above the map and
            // covers its whole area.
            Children.Add(
                new Frame()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                }
            );
        }
    }
}
