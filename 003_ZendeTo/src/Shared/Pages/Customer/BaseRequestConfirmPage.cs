/*
 * Builds the confirmation screen for an order request and supplies the pieces that subclasses use
 * to summarise the order. The constructor builds a bottom row with a back button and a send
 * button, whose commands call the overridable BackClicked and NextClicked handlers. A subclass
 * builds its summary from the Get... helpers, puts the result in a StackLayout and passes it to
 * ShowContent. ShowContent reads the title fields and the button row made in the constructor, so
 * it must run after construction. Tapping a photo, payment, location or description frame calls
 * ClosePage with the page name the caller passed in.
 */
using System;
using System.IO;
using Xamarin.Forms;

namespace ZendeTo
{
    public class BaseRequestConfirmPage : BaseOrderRequestPage
    {
        Button BackButton;
        Button NextButton;
        Grid BtmBtnGrid;

        /// <summary>
        /// ShowContent reads this field, not the constructor, so a subclass can assign another
        /// title or icon before calling ShowContent.
        /// </summary>
        public string title = Translation.GetText(Trx.Delivery_ConfirmDeliveryRequest);
        public string titleImage = "icons8confirm30.png";

        public BaseRequestConfirmPage() : base(true)
        {
            // The commands are bound to the virtual handlers, so a subclass's overrides run when
            // the buttons are tapped. The inner margins (10 right here, 10 left on the send
            // button) leave 20 units between the two buttons.
            BackButton = new Button
            {
                Text = "  « " + Translation.GetText(Trx.General_Back) + "  ",
                BackgroundColor = Color.Orange,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = DeviceDependent.FontSize(18),
                Margin = new Thickness(0, 0, 10, 0),
                Command = new Command(BackClicked),
            };

            NextButton = new Button
            {
                Text = "  " + Translation.GetText(Trx.General_SendRequest) + "  ",
                BackgroundColor = Color.Green,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = DeviceDependent.FontSize(18),
                Margin = new Thickness(10, 0, 0, 0),
                Command = new Command(NextClicked),
            };

            // The grid is built once per page and inserted by ShowContent below the scroll area.
            // The bottom margin comes from DeviceDependent so the buttons sit clear of the
            // screen's lower edge.
            BtmBtnGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 0, 5, DeviceDependent.BottomMargin),
                MinimumHeightRequest = DeviceDependent.BottomBtnHeight(),
            };

            // The grid creates its columns from these positions: back in column 0, send in column
            // 1.
            BtmBtnGrid.Children.Add(BackButton, 0, 0);
            BtmBtnGrid.Children.Add(NextButton, 1, 0);
        }

        /// <summary>
        /// Replaces the whole page Content on each call. The caller's layout goes inside a
        /// FillAndExpand ScrollView, which takes the height left after the nav and title rows. A
        /// long summary then scrolls while the button row stays fixed at the bottom.
        /// </summary>
        public void ShowContent(StackLayout data)
        {
            StackLayout rootStackLayout = new StackLayout
            {
                Children =
                {
                    GetNavStack(),
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Margin = new Thickness(10, 5, 10, 5),
                        Children =
                        {
                            new Image
                            {
                                Source = titleImage,
                            },
                            new Label
                            {
                                Text = title,
                                TextColor = Color.White,
                                FontSize = DeviceDependent.FontSize(24),
                            },
                        },
                    },
                    new ScrollView
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Content = data,
                    },
                    BtmBtnGrid,
                },
            };

            Content = rootStackLayout;
        }

        /// <summary>
        /// Empty here. Subclasses override these two to handle back and send, because the
        /// constructor's button commands call them.
        /// </summary>
        public virtual void BackClicked(object obj)
        {
        }

        public virtual void NextClicked(object obj)
        {
        }

        private void GotoOrderDetail(GenericOrder activeOrder)
        {
            OrderDetailPage page = new OrderDetailPage(activeOrder, OrderListType.Customer, OrderDetailPageType.Action);
            page.TerminationMethod = PageTerminationMethod.GotoMainPage;
            page.menuType = MenuType.MainMenu;
            page.WaitForStatus = true;
            BaseApp.GotoPage(page);
        }

        /// <summary>
        /// Chooses the picture source in order: local bytes first, then server image ids, otherwise
        /// a blank Image. Only the local-bytes case gets a tap recognizer.
        /// </summary>
        public Image GetImageFrame(ImageOrder activeOrder, string photoPage)
        {
            Image uploadImage = new Image();
            if (activeOrder.ImageStream != null)
            {
                byte[] imageBytes = activeOrder.ImageStream;
                // FromStream takes a factory, so each load opens a fresh MemoryStream over the
                // same bytes instead of reusing a stream that has already been read.
                uploadImage = new Image { Source = ImageSource.FromStream(() => new MemoryStream(imageBytes)), HorizontalOptions = LayoutOptions.Center };

                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        ClosePage(photoPage);
                    }),
                };
                uploadImage.GestureRecognizers.Add(tapGestureRecognizer);
            }
            else if (activeOrder.ImageIds.Count > 0)
            {
                // Each pass overwrites uploadImage, so the returned view is the RemoteImage for
                // the last id. For example, ids [5, 9] yield RemoteImage(9, 800, 1200, false,
                // "Order").
                foreach (long id in activeOrder.ImageIds)
                {
                    uploadImage = new RemoteImage(id, 800, 1200, false, "Order");
                }
            }

            return uploadImage;
        }

        /// <summary>
        /// Builds a blue tappable frame with a heading and the payment method's image. When
        /// ShowPaymentLoc is set and the order is paid in cash, a third label says where the cash
        /// is collected.
        /// </summary>
        public Frame GetPaymentFrame(GenericOrder activeOrder, string paymentPage, bool ShowPaymentLoc = false)
        {
            StackLayout paymentStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new Label
                    {
                        Text = Translation.GetText(Trx.Payment_Payment) + ":",
                        TextColor = Color.Aqua,
                        FontAttributes = FontAttributes.Bold,
                        FontSize = DeviceDependent.FontSize(20),
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.Center,
                    },
                    new Image
                    {
                        Source = activeOrder.paymentMethod.GetPaymentImage(),
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                    },
                },
            };

            Frame paymentFrame = new Frame
            {
                BackgroundColor = Color.Blue,
                Padding = new Thickness(5),
                Content = paymentStack,
            };

            if (ShowPaymentLoc && activeOrder.paymentMethod.paymentType == PaymentType.Cash)
            {
                string msg = Translation.GetText(Trx.Location_PickupLocation);
                // The label defaults to the pickup-location text. It switches to the
                // delivery-location text only when the order's payment location equals its Loc.
                if (activeOrder.PaymentLocation == activeOrder.Loc)
                {
                    msg = Translation.GetText(Trx.Location_DeliveryLocation);
                }

                paymentStack.Children.Add(new Label
                {
                    Text = msg,
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                });
            }

            paymentFrame.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    ClosePage(paymentPage);
                })
            });

            return paymentFrame;
        }

        public Frame GetLocationFrame(Location location, string locationPage)
        {
            // The map is centred on the location's position. The formatted position is logged for
            // each frame built.
            MapWithMarkerImage map = new MapWithMarkerImage(location.position);
            Logger.Log(LogLevel.Info, "-Position=" + location.GetFormattedPosition());

            Frame locationFrame = new Frame
            {
                BackgroundColor = Color.Blue,
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        new Label
                        {
                            Text = location.name,
                            TextColor = Color.White,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                        },
                        map,
                    },
                },
            };

            locationFrame.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    ClosePage(locationPage);
                })
            });

            return locationFrame;
        }

        /// <summary>
        /// The middle Auto column is only as wide as the arrow glyph. The two 2-star columns split
        /// the remaining width equally. For example, 300 units of width with a 40-unit arrow leave
        /// 130 for each frame.
        /// </summary>
        public Grid GetFromToGrid(Frame fromFrame, Frame toFrame)
        {
            Grid locGrid = new Grid();
            locGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            locGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            locGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            locGrid.Children.Add(fromFrame, 0, 0);
            locGrid.Children.Add(toFrame, 2, 0);
            locGrid.Children.Add(new Label
            {
                Text = "➜",
                TextColor = Color.White,
                FontSize = DeviceDependent.FontSize(40),
                VerticalOptions = LayoutOptions.Center,
            }, 1, 0);

            return locGrid;
        }

        public Label GetPriceLabel(GenericOrder activeOrder)
        {
            // Only a positive price is formatted as an amount. A zero or negative price, such as
            // 0.0, shows the translated "to be decided" text instead, while 12.5 shows the
            // formatted amount.
            double price = activeOrder.GetPrice();
            Label priceLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Translation.GetText(Trx.Payment_Total) + ": " + (price > 0.0 ? price.FormatAmount(CurrencySymbolPosition.Default) : Translation.GetText(Trx.General_TBD)),
                TextColor = Color.LightGreen,
                FontSize = DeviceDependent.FontSize(30),
                FontAttributes = FontAttributes.Bold,
            };

            return priceLabel;
        }

        /// <summary>
        /// Shows the description as wrapping black-on-white text. Tapping it calls ClosePage with
        /// DescriptionPage.
        /// </summary>
        public Frame GetDescFrame(string sDesc, string DescriptionPage)
        {
            Frame descFrame = new Frame
            {
                BackgroundColor = Color.White,
                Content = new Label
                {
                    Text = sDesc,
                    LineBreakMode = LineBreakMode.WordWrap,
                },
            };

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    ClosePage(DescriptionPage);
                })
            };

            descFrame.GestureRecognizers.Add(tapGestureRecognizer);

            return descFrame;
        }
    }
}
