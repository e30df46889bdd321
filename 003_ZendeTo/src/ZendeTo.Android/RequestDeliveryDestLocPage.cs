/*
 * Three Xamarin.Forms pages of the delivery request flow: the destination location, the package
 * size and the weight category. Each page binds to DeliveryOrder.ActiveModifyOrderEntry when
 * GenericOrder.ModifyingOrder is set, and to ActiveOrderEntry otherwise, then writes the user's
 * choices into that shared order object. Moving between pages always goes through ClosePage with
 * the target page's name, and each page records its own name in CurrentRequestStep when it
 * appears. Back and Next on a page share one EventDebouncer key, so a fast second tap on either is
 * dropped.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ZendeTo
{
    /// <summary>
    /// Destination step: the user picks where the package goes, and the page checks that it differs
    /// from the pickup location and that the service covers it.
    /// </summary>
    public class RequestDeliveryDestLocPage : BaseChooseLocationPage
    {
        DeliveryOrder activeDeliveryOrder;
        /// <summary>
        /// The pickup location passed to the base is read from the same ModifyingOrder choice as
        /// the constructor body, so both refer to one order.
        /// </summary>
        public RequestDeliveryDestLocPage() : base(Translation.GetText(Trx.Location_SelectDeliveryLoc) + ":", Color.Green, "icons8locationgreen30.png", GenericOrder.ModifyingOrder ? DeliveryOrder.ActiveModifyOrderEntry.FromLoc : DeliveryOrder.ActiveOrderEntry.FromLoc)
        {
            activeDeliveryOrder = GenericOrder.ModifyingOrder ? DeliveryOrder.ActiveModifyOrderEntry : DeliveryOrder.ActiveOrderEntry;
            // Also stored in the base page's activeOrderEntry, so base-class code works on the
            // same order as this page.
            activeOrderEntry = activeDeliveryOrder;
            // The base shows the pickup location as a "From: name" entry that links back to the
            // pickup page, giving the user context for the second choice.
            PreviousLocationTitle = Translation.GetText(Trx.General_From) + ": " + activeDeliveryOrder.FromLoc.name;
            PreviousLocation = activeDeliveryOrder.FromLoc;
            PreviousLocationNavigationPage = "RequestDeliveryPickupLocPage";
            ShowPreviousLocation = true;
        }

        protected override void OnAppearing()
        {
            activeDeliveryOrder.CurrentRequestStep = "RequestDeliveryDestLocPage";
            base.OnAppearing();

            // Restores the destination stored on the order, so returning to this page keeps the
            // earlier pick.
            SelectLocation(activeDeliveryOrder.Loc);

            // The null-conditional check skips this when no pickup location is set. A map-chosen
            // pickup is re-marked as selected each time the page appears.
            if (activeDeliveryOrder.FromLoc?.locationType == LocationType.ChooseFromMap)
            {
                activeDeliveryOrder.FromLoc.SetIsSelected(true);
            }
        }

        public override void BackClicked(object obj)
        {
            if (!EventDebouncer.ShouldExecute("RequestDeliveryDestLocBackNext")) return;
            // Saves the current selection, even if it is null, before leaving, so the order
            // mirrors the list when the user comes back.
            activeDeliveryOrder.Loc = (Location)LocListView.SelectedItem;
            ClosePage("RequestDeliveryPickupLocPage");
        }

        protected override void OnDisappearing()
        {
            // Saving on disappear as well covers exits that do not go through Back or Next.
            activeDeliveryOrder.Loc = (Location)LocListView.SelectedItem;
            base.OnDisappearing();
        }

        public override void NextClicked(object obj)
        {
            if (!EventDebouncer.ShouldExecute("RequestDeliveryDestLocBackNext")) return;
            if (LocListView.SelectedItem == null)
            {
                DisplayAlert(Translation.GetText(Trx.General_Error), Translation.GetText(Trx.Location_SelectDeliveryLoc) + ".", Translation.GetText(Trx.General_OK));
                return;
            }
            // Positions closer than 0.000001 count as the same place, so a destination identical
            // to the pickup is rejected.
            if (activeDeliveryOrder.FromLoc.position.Distance(((Location)LocListView.SelectedItem).position) < 0.000001)
            {
                DisplayErrorAlert(Trx.Location_FromToLocMustBeDifferent).DoNotAwait();
                return;
            }
            // The location is written to the order before the coverage check, so the request below
            // uses it through activeDeliveryOrder.Loc.
            activeDeliveryOrder.ModifyLoc((Location)LocListView.SelectedItem);

            // The interface is blocked on the main thread first. The network call then runs on a
            // worker thread, and its result is marshalled back to the main thread for alerts and
            // navigation.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await BaseApp.BlockInterface();

                Task.Run(async () =>
                {
                    // The query is "&type=" plus the integer value of OrderType.Delivery, followed
                    // by the location's own URL parameters.
                    JsonObj json = await APICall.CallAndWaitAsync("IsLocationCovered", "&type=" + (int)OrderType.Delivery + activeDeliveryOrder.Loc.GetUrlParams(""));
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The user is stopped only when msg_no is 200 and covered is explicitly
                        // false. A missing covered field defaults to true, and any other msg_no
                        // falls through to the next page.
                        if (json.getInt("msg_no", 0) == 200 && !json.getBoolean("covered", true))
                        {
                            await BaseApp.UnblockInterface();
                            await DisplayErrorAlert(Trx.Location_LocationNotCovered);
                        }
                        else
                        {
                            Logger.Log(LogLevel.Info, "Next Clicked");
                            // The page is closed before the interface is unblocked, so nothing on
                            // this page can be tapped in between.
                            ClosePage("RequestDeliveryPhotoChoosePage");
                            await BaseApp.UnblockInterface();
                        }
                    });
                }).DoNotAwait();
            });
        }
    }

    /// <summary>
    /// Size step: a list of buttons, one per size category, showing weight limits and prices. Any
    /// button above 3 stands for "other".
    /// </summary>
    public class RequestDeliverySizePage : BaseRequestButtonListPage
    {
        DeliveryOrder activeDeliveryOrder;
        public RequestDeliverySizePage() : base(Trx.Delivery_WhatPackageSize, "icons8size30.png", 4)
        {
            activeDeliveryOrder = GenericOrder.ModifyingOrder ? DeliveryOrder.ActiveModifyOrderEntry : DeliveryOrder.ActiveOrderEntry;
            activeOrderEntry = activeDeliveryOrder;

            TopLabelTextColor = Color.Red;

            // The buttons are built at once, and the background price request below refreshes them
            // when prices arrive.
            DisplayComponents();

            // If pricing succeeds, the buttons are redrawn so GetButtonBottomText can show prices.
            // On failure the user is alerted and sent back to the pickup page when FromCovered is
            // false or missing, and to the destination page otherwise.
            _ = Task.Run(async () =>
            {
                JsonObj json = await activeDeliveryOrder.RequestPrice("");
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (json.getBoolean("pricesuccess", false))
                    {
                        Logger.Log(LogLevel.Info, "Refreshing Buttons");
                        RefreshButtons();
                        return;
                    }
                    else
                    {
                        await DisplayErrorAlert(Trx.Location_LocationNotCovered);
                    }

                    if (!json.getBoolean("FromCovered", false))
                    {
                        ClosePage("RequestDeliveryPickupLocPage");
                    }
                    else
                    {
                        ClosePage("RequestDeliveryDestLocPage");
                    }


                    
                });
            });
        }

        public override void BackClicked(object obj)
        {
            if (!EventDebouncer.ShouldExecute("RequestDeliverySizeBackNext")) return;
            // With no image stream and no stored image ids, Back skips the photo step and returns
            // to the item description page.
            if (activeDeliveryOrder.ImageStream == null && activeDeliveryOrder.ImageIds.Count == 0)
            {
                ClosePage("RequestDeliveryItemDescPage");
            }
            else
            {
                ClosePage("RequestDeliveryPhotoChoosePage");
            }


        }

        public override void NextClicked(object obj)
        {
            if (!EventDebouncer.ShouldExecute("RequestDeliverySizeBackNext")) return;
            // A SizeCategory of zero or less means nothing has been chosen yet.
            if (activeDeliveryOrder.SizeCategory <= 0)
            {
                DisplayErrorAlert(Trx.Delivery_WhatPackageSize).DoNotAwait();
                return;
            }
            // The payment page is inserted only when the order says payment is required; otherwise
            // the flow goes straight to confirmation.
            if (activeDeliveryOrder.PaymentRequired())
            {
                ClosePage("RequestDeliveryPaymentPage");
            }
            else
            {
                ClosePage("RequestDeliveryConfirmPage");
            }
        }


        public override void SetValue(int iBtn)
        {
            // The "other" notice appears only when switching into that category. For example, with
            // SizeCategory 2, pressing button 4 alerts and stores 99, but pressing it again while
            // 99 is stored shows no alert.
            if (iBtn > 3 && activeDeliveryOrder.SizeCategory != 99)
            {
                DisplayAlert("", Translation.GetText(Trx.Delivery_SizeOtherWillbeContacted), Translation.GetText(Trx.General_OK));
            }
            // Every button above 3 is stored as category 99, and buttons up to 3 store their own
            // index.
            activeDeliveryOrder.ModifySizeCategory(iBtn > 3 ? 99 : iBtn);



        }

        public override string GetButtonText(int iBtn)
        {
            // Only the "other" button gets a text label; the size buttons rely on images and side
            // texts.
            return iBtn > 3 ? Translation.GetText(Trx.General_Other) : "";
        }

        public override string GetButtonTopText(int iBtn)
        {
            double maxKG = DeliveryOrder.GetSizeMaxWeight(iBtn);
            // "F0" rounds to whole kilograms, so 5.4 shows "Max:5kg". A limit of zero or less
            // shows nothing.
            return maxKG > 0 ? "Max:" + maxKG.ToString("F0") + "kg" : "";
        }

        public override string GetButtonBottomText(int iBtn)
        {
            PricingElement pe = activeDeliveryOrder.GetPriceElement(iBtn);
            // Stays empty until pricing has filled in an element for this button.
            return pe == null ? "" : pe.ToString();
        }

        public override Color GetButtonBottomTextColor(int iBtn)
        {
            return Color.White;
        }

        public override string GetButtonRightText(int iBtn)
        {
            return base.GetButtonRightText(iBtn);
        }


        public override string GetImageName(int iBtn)
        {
            
            return iBtn > 3 ? "" : DeliveryOrder.GetImageName(iBtn);
        }

        public override int GetCurrentValue()
        {
            // The inverse of SetValue: a stored 99 maps back to button 4, so the "other" button is
            // the one shown as current.
            return activeDeliveryOrder.SizeCategory > 3 ? 4 : activeDeliveryOrder.SizeCategory;
        }

        protected override void OnAppearing()
        {
            activeDeliveryOrder.CurrentRequestStep = "RequestDeliverySizePage";
            base.OnAppearing();
        }


    }



    /// <summary>
    /// Weight step: the layout is built in code, with three category buttons and one "enter actual
    /// weight" button. Tapping any of them selects it and then runs Next.
    /// </summary>
    public class RequestDeliveryWeightCatPage : BaseOrderRequestPage
    {

        Button BackButton;
        Button NextButton;
        Button WeightBtn6;
        /// <summary>
        /// Buttons for weight categories 1 to 3 sit at indexes 0 to 2, and WeightBtn6 handles
        /// category 99.
        /// </summary>
        Button[] WeightButton = new Button[3];

        DeliveryOrder activeDeliveryOrder;


        public RequestDeliveryWeightCatPage() : base(true)
        {
            activeDeliveryOrder = GenericOrder.ModifyingOrder ? DeliveryOrder.ActiveModifyOrderEntry : DeliveryOrder.ActiveOrderEntry;
            activeOrderEntry = activeDeliveryOrder;



            string msg = Translation.GetText(Trx.Delivery_WhatPackageWeight) + "?";
            string imgSrc = "icons8weight30.png";


            StackLayout sl = new StackLayout() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };

            for (int i = 0; i < 3; i++)
            {
                // A fresh local copy per iteration gives each command lambda its own category.
                // Capturing i directly would share one loop variable across all three lambdas.
                int weightcat = i + 1;
                WeightButton[i] = new Button { Text = DeliveryOrder.GetWeightString(weightcat), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = ButtonColor(weightcat), TextColor = Color.White, FontAttributes = FontAttributes.Bold, FontSize = DeviceDependent.FontSize(30)  };
                WeightButton[i].Command = new Command(() => { SelectWeight(weightcat); NextClicked(null); });
                sl.Children.Add(WeightButton[i]);
            }
            WeightBtn6 = new Button { Text = Translation.GetText(Trx.Delivery_EnterActualWeight), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = ButtonColor(99), TextColor = Color.White, FontAttributes = FontAttributes.Bold, FontSize = DeviceDependent.FontSize(30) };
            WeightBtn6.Command = new Command(() => { SelectWeight(99); NextClicked(null); });
            sl.Children.Add(WeightBtn6);



            BackButton = new Button { Text = "  « " + Translation.GetText(Trx.General_Back) + "  ", BackgroundColor = Color.Orange, TextColor = Color.White, FontAttributes = FontAttributes.Bold, FontSize = DeviceDependent.FontSize(18), Margin = new Thickness(0, 0, 10, 0) };
            BackButton.Command = new Command(BackClicked);
            NextButton = new Button { Text = "  " + Translation.GetText(Trx.General_Next) + " »  ", BackgroundColor = Color.Blue, TextColor = Color.White, FontAttributes = FontAttributes.Bold, FontSize = DeviceDependent.FontSize(18), Margin = new Thickness(10, 0, 0, 0) };
            NextButton.Command = new Command(NextClicked);


            Grid NavButtons = new Grid() { HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(5, 0, 5, DeviceDependent.BottomMargin) };
            NavButtons.Children.Add(BackButton, 0, 0);
            NavButtons.Children.Add(NextButton, 1, 0);

            StackLayout ContentLayout = new StackLayout();


            ContentLayout.Children.Add(GetNavStack());

            ContentLayout.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(10, 5, 10, 5), Children = { new Image { Source = imgSrc }, new Label { Text = msg, TextColor = Color.White, FontSize = DeviceDependent.FontSize(24) } } });
            ContentLayout.Children.Add(sl);
            ContentLayout.Children.Add(NavButtons);
            Content = ContentLayout;

            // Highlights any weight already stored on the order, for example when the user returns
            // to this page.
            HighlightSelection();
        }

        /// <summary>
        /// The order of steps matters: the old button is un-highlighted while WeightCategory still
        /// names it, then the category changes, then the new button is highlighted.
        /// </summary>
        public void SelectWeight(int weight)
        {
            UnHighlightSelection();
            activeDeliveryOrder.WeightCategory = weight;
            HighlightSelection();
        }

        public void BackClicked(object obj)
        {
            if (!EventDebouncer.ShouldExecute("RequestDeliveryWeightCatBackNext")) return;
            ClosePage("RequestDeliverySizePage");
        }
        public void NextClicked(object obj)
        {
            if (!EventDebouncer.ShouldExecute("RequestDeliveryWeightCatBackNext")) return;
            // Zero means no weight category has been chosen.
            if (activeDeliveryOrder.WeightCategory == 0)
            {
                DisplayErrorAlert(Trx.Delivery_SelectWeight).DoNotAwait();
                return;
            }
            // Category 99 goes to the numeric weight entry page; categories 1 to 3 skip it and go
            // to the photo step.
            if (activeDeliveryOrder.WeightCategory == 99)
            {
                ClosePage("RequestDeliveryWeightNumPage");
            }
            else
            {
                ClosePage("RequestDeliveryPhotoChoosePage");
            }
        }

        public void HighlightSelection()
        {
            Logger.Log(LogLevel.Info, "Selected Size is " + activeDeliveryOrder.WeightCategory);
            Xamarin.Forms.Button selectedBtn = GetWeightButton(activeDeliveryOrder.WeightCategory);
            if (selectedBtn != null)
            {
                selectedBtn.BackgroundColor = Color.White;
                selectedBtn.TextColor = Color.Blue;
            }
        }

        public void UnHighlightSelection()
        {
            Logger.Log(LogLevel.Info, "UnSelected Size is " + activeDeliveryOrder.WeightCategory);
            Xamarin.Forms.Button selectedBtn = GetWeightButton(activeDeliveryOrder.WeightCategory);
            if (selectedBtn != null)
            {
                selectedBtn.BackgroundColor = ButtonColor(activeDeliveryOrder.WeightCategory);
                selectedBtn.TextColor = Color.White;
            }
        }

        /// <summary>
        /// Any category other than 1 to 3 or 99 returns null, which turns highlighting and
        /// un-highlighting into no-ops.
        /// </summary>
        public Button GetWeightButton(int size)
        {
            if (size > 0 && size <= 3)
            {
                return WeightButton[size - 1];
            }
            else if(size == 99)
            {
                return WeightBtn6;
            }
            return null;
        }

        /// <summary>
        /// Categories 1 to 5 each get a fixed hex colour. Any other value, including 99, gets
        /// green, so un-highlighting restores each button's original colour.
        /// </summary>
        public Xamarin.Forms.Color ButtonColor(int i)
        {
            switch (i)
            {
                case 1:
                    return Xamarin.Forms.Color.FromHex("00DDFF");
                case 2:
                    return Xamarin.Forms.Color.FromHex("00CCFF");
                case 3:
                    return Xamarin.Forms.Color.FromHex("00BBFF");
                case 4:
                    return Xamarin.Forms.Color.FromHex("00AAFF");
                case 5:
                    return Xamarin.Forms.Color.FromHex("0099FF");
                default:
                    return Xamarin.Forms.Color.Green;

            }



        }




        protected override void OnAppearing()
        {
            activeDeliveryOrder.CurrentRequestStep = "RequestDeliveryWeightCatPage";
            base.OnAppearing();
        }



    }



}
