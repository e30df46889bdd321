/*
 * Lets the driver edit the pickup notes of the active driver order and then confirm the pickup.
 * Both buttons first copy the editor text back to the order. Back only closes the page. Next
 * submits the pickup while the interface is blocked, then closes several pages on success or shows
 * an error. Keyboard handlers are attached in OnAppearing and removed in OnDisappearing.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace ZendeTo
{
    public class DeliveryPickupNotesPage : BaseOrderRequestPage
    {
        private Button BackButton;
        private Button NextButton;
        private GenericOrder activeDeliveryOrder;
        private Editor DescEditor;

        public DeliveryPickupNotesPage() : base(true)
        {
            menuType = MenuType.None;
            TerminationMethod = PageTerminationMethod.ModalPop;

            String title = Translation.GetText(Trx.General_AddNotes) + ":";
            String imageName = "icons8text30.png";

            activeDeliveryOrder = GenericOrder.ActiveDriverOrder;

            // Starts from the order's existing notes, so reopening the page keeps earlier edits
            // saved by either button.
            DescEditor = new Editor { Text = activeDeliveryOrder.PickupNotes, VerticalOptions = LayoutOptions.FillAndExpand };

            // Only Android gets the table background colour; other platforms keep the editor's
            // default.
            if (DeviceDependent.IsAndroid())
            {
                DescEditor.BackgroundColor = DeviceDependent.TableBackgroundColor;
            }

            BackButton = new Button { Text = "  « " + Translation.GetText(Trx.General_Back) + "  ", BackgroundColor = Color.Orange, TextColor = Color.White, FontAttributes = FontAttributes.Bold, FontSize = DeviceDependent.FontSize(18), Margin = new Thickness(0, 0, 10, 0), Command = new Command(BackClicked) };
            NextButton = new Button { Text = "  " + Translation.GetText(Trx.Delivery_ConfirmPickup) + " »  ", BackgroundColor = Color.Blue, TextColor = Color.White, FontAttributes = FontAttributes.Bold, FontSize = DeviceDependent.FontSize(18), Margin = new Thickness(10, 0, 0, 0), Command = new Command(NextClicked) };

            // Column 0 holds Back and column 1 holds Next; the bottom margin comes from
            // DeviceDependent.
            Grid BottomGrid = new Grid() { HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(5, 0, 5, DeviceDependent.BottomMargin) };
            BottomGrid.Children.Add(BackButton, 0, 0);
            BottomGrid.Children.Add(NextButton, 1, 0);

            Content = new StackLayout
            {
                Children =
                {
                    GetNavStack(),
                    new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(10,5,10,5), Children =
                        {
                            new Image { Source = imageName},
                            new Label { Text = title, TextColor = Color.White, FontSize = DeviceDependent.FontSize(24) }
                        }
                    },
                    DescEditor, 
                    BottomGrid
                }
            };
        }

        public void BackClicked(object obj)
        {
            // Notes are saved even when going back, so they are not lost if the driver returns
            // later.
            activeDeliveryOrder.PickupNotes = DescEditor.Text;
            ClosePage();
        }

        public void NextClicked(object obj)
        {
            // Copied before submitting, so the request carries the current editor text.
            activeDeliveryOrder.PickupNotes = DescEditor.Text;
            // The submission runs on the main thread, which updates the UI for blocking, closing
            // pages and alerts.
            Device.BeginInvokeOnMainThread(async () => 
            {
                // Blocks input so the driver cannot submit twice while the request is pending.
                await BaseApp.BlockInterface();
                Boolean respOk = await activeDeliveryOrder.SubmitOrderPickup("");
                await BaseApp.UnblockInterface();
                if (respOk)
                {
                    // One more page is closed when the payment location is the pickup location: 4
                    // instead of 3.
                    int pageToClose = activeDeliveryOrder.PaymentLocationIsPickupLocation() ? 4 : 3;
                    ClosePage("", null, false, pageToClose);
                } else
                {
                    // On failure the page stays open with the notes kept, so the driver can retry.
                    await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);
                }
                return;
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribed on each appearance and removed in OnDisappearing, so repeated appearances
            // do not stack duplicate handlers.
            DescEditor.Focused += OnKeyboardPresent;
            DescEditor.Unfocused += OnKeyboardNotPresent;
            // Focuses the editor right away, which raises Focused and so OnKeyboardPresent.
            DescEditor.Focus();
        }

        protected override void OnDisappearing()
        {
            DescEditor.Focused -= OnKeyboardPresent;
            DescEditor.Unfocused -= OnKeyboardNotPresent;
            base.OnDisappearing();
        }
    }
}
