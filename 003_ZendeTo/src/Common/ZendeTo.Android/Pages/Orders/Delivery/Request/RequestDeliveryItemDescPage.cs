/*
 * Xamarin.Forms page in the delivery-request flow where the user types a package description. The
 * constructor picks which delivery order to edit and builds the Back and Next buttons. OnAppearing
 * rebuilds the editor and layout each time, filling the editor from the order's saved description.
 * Both buttons write the editor text back into the order before moving on, and Next moves ahead
 * only when the description passes the order's own check. CleanupPage detaches the editor's
 * keyboard handlers and drops the page content.
 */
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeTo
{
    public class RequestDeliveryItemDescPage : BaseOrderRequestPage
    {
        Button BackButton;
        Button NextButton;
        DeliveryOrder activeDeliveryOrder;
        Editor DescEditor;

        public RequestDeliveryItemDescPage() : base(true)
        {
            Logger.Log(LogLevel.Info, "Creating RequestDeliveryItemDescPage");

            // When GenericOrder.ModifyingOrder is set, edits go to the order being modified;
            // otherwise they go to the new-order entry.
            activeDeliveryOrder = GenericOrder.ModifyingOrder ? DeliveryOrder.ActiveModifyOrderEntry : DeliveryOrder.ActiveOrderEntry;

            // Shares the chosen order with the inherited base-page field, so base-class logic
            // works on the same order object.
            activeOrderEntry = activeDeliveryOrder;
                     
            BackButton = new Button
            {
                Text = "  « " + Translation.GetText(Trx.General_Back) + "  ",
                BackgroundColor = Color.Orange,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = DeviceDependent.FontSize(18),
                Margin = new Thickness(0, 0, 10, 0)
            };

            BackButton.Command = new Command(BackClicked);

            NextButton = new Button
            {
                Text = "  " + Translation.GetText(Trx.General_Next) + " »  ",
                BackgroundColor = Color.Blue,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = DeviceDependent.FontSize(18),
                Margin = new Thickness(10, 0, 0, 0)
            };

            NextButton.Command = new Command(NextClicked);

        }

        public void BackClicked(object obj)
        {
            // Back and Next use one debouncer key, so a tap on either button counts against the
            // other.
            if (!EventDebouncer.ShouldExecute("RequestDeliveryIemDescBackNext"))
            {
                return;
            }
            // The text is saved even when going back, so the description is kept if the user
            // returns. If the editor is null, null is passed.
            activeDeliveryOrder.ModifyDescription(DescEditor?.Text);
            ClosePage("RequestDeliveryPhotoChoosePage", null, false, 1);
        }

        public void NextClicked(object obj)
        {
            if (!EventDebouncer.ShouldExecute("RequestDeliveryIemDescBackNext"))
            {
                return;
            }

            activeDeliveryOrder.ModifyDescription(DescEditor?.Text);

            // The description is stored before validation, so invalid text is still kept on the
            // order when the alert is shown.
            if (activeDeliveryOrder.ValidDescription())
            {
                ClosePage("RequestDeliverySizePage", null, false, 1);
            }
            else
            {
                // The page stays open so the user can correct the description.
                DisplayAlert(Translation.GetText(Trx.General_Error), Translation.GetText(Trx.Delivery_DescribePackage) + ".", Translation.GetText(Trx.General_OK));
            }
        }

        protected override void OnAppearing()
        {
            // Records this page as the order's current step in the request flow.
            activeDeliveryOrder.CurrentRequestStep = "RequestDeliveryItemDescPage";
            Logger.Log(LogLevel.Info, "Appearing RequestDeliveryItemDescPage");

            string titleText = Translation.GetText(Trx.Delivery_DescribePackage) + ":";
            string titleImage = "icons8text30.png";
            
            base.OnAppearing();

            // A new editor is built on every appearance and filled from the stored description.
            DescEditor = new Editor
            {
                Text = activeDeliveryOrder.Description,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            if (DeviceDependent.IsAndroid())
            {
                DescEditor.BackgroundColor = Color.White;
            }

            // These handlers are attached on each appearance and removed again in CleanupPage.
            DescEditor.Focused += OnKeyboardPresent;
            DescEditor.Unfocused += OnKeyboardNotPresent;

            // Back sits in column 0 and Next in column 1 of a single row.
            Grid buttonGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 0, 5, DeviceDependent.BottomMargin),
                Children =
                {
                    { BackButton, 0, 0 },
                    { NextButton, 1, 0}
                }
            };

            StackLayout stackLayout = new StackLayout
            {
                Children =
                {
                    GetNavStack(),
                    new StackLayout{ Orientation = StackOrientation.Horizontal, Margin = new Thickness(10, 5, 10, 5), Children =
                        {
                            new Image { Source = titleImage },
                            new Label { Text = titleText, TextColor = Color.White, FontSize = DeviceDependent.FontSize(24)}
                        }
                    },

                    DescEditor,
                    buttonGrid

                }
            };

            Content = stackLayout;
            // Focus is requested after the editor has been placed in the page content. This raises
            // Focused, which runs OnKeyboardPresent.
            DescEditor.Focus();
        }

        protected override void OnDisappearing()
        {
            Logger.Log(LogLevel.Info, "Disappearing RequestDeliveryItemDescPage");
            base.OnDisappearing();
            Logger.Log(LogLevel.Info, "Finished Disappearing RequestDeliveryItemDescPage");
        }

        public override void CleanupPage()
        {
            Logger.Log(LogLevel.Info, "Starting Page Cleanup");

            base.CleanupPage();
            
            Content = null;

            if (DescEditor != null)
            {
                DescEditor.Focused -= OnKeyboardPresent;
                DescEditor.Unfocused -= OnKeyboardNotPresent;
            }
            // Once this is null, both button handlers pass null text to ModifyDescription.
            DescEditor = null;

            Logger.Log(LogLevel.Info, "Finished Page Cleanup");
        }

    }
}
