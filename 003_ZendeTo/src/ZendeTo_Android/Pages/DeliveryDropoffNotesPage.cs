/*
 * Lets a driver edit the notes on the active driver order and then confirm its drop-off. The
 * editor starts with the order's DeliveryNotes, and both buttons copy the editor text back into
 * that same order before doing anything else. Back only closes the page. Confirm submits the
 * delivery while the interface is blocked, then shows a rating view that closes the page on accept
 * or cancel, or shows an error alert if the submission fails. Keyboard focus handlers are attached
 * when the page appears and detached when it disappears.
 */
using Xamarin.Forms;


namespace ZendeTo
{
	public class DeliveryDropoffNotesPage: BaseOrderRequestPage
    {
        Button BackButton;
        Button NextButton;
        /// <summary>
        /// Read once in the constructor, so if GenericOrder.ActiveDriverOrder is reassigned later,
        /// this page keeps writing to the order it started with.
        /// </summary>
        GenericOrder activeDeliveryOrder;
        private Editor DescEditor;

        public DeliveryDropoffNotesPage() : base(true)
        {
            menuType = MenuType.None;
            TerminationMethod = PageTerminationMethod.ModalPop;

            string pageTitle =  Translation.GetText(Trx.General_AddNotes) + ":";
            string pageImage = "icons8text30.png";

            activeDeliveryOrder = GenericOrder.ActiveDriverOrder;

            DescEditor = new Editor()
            {
                Text = activeDeliveryOrder.DeliveryNotes,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            
            if (DeviceDependent.IsAndroid())
            {
                DescEditor.BackgroundColor = DeviceDependent.TableBackgroundColor;
            }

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
                Text = "  " + Translation.GetText(Trx.General_Confirm) + " »  ",
                BackgroundColor = Color.Blue,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = DeviceDependent.FontSize(18),
                Margin = new Thickness(10, 0, 0, 0),
                Command = new Command(NextClicked),
            };

            // Two-cell row that keeps Back in column 0 and Confirm in column 1, centred
            // horizontally above the device-specific bottom margin.
            Grid NavButtonStack = new Grid()
            {
                HorizontalOptions = LayoutOptions.Center,                
                Margin = new Thickness(5, 0, 5, DeviceDependent.BottomMargin),
            };

            NavButtonStack.Children.Add(BackButton, 0, 0);
            NavButtonStack.Children.Add(NextButton, 1, 0);

            Content = new StackLayout
            {
                Children = {
                     GetNavStack(),
                     new StackLayout {
                         Orientation = StackOrientation.Horizontal,
                         Margin = new Thickness(10,5,10,5),
                         Children = {
                             new Image {Source=pageImage},
                             new Label {Text=pageTitle,TextColor=Color.White,FontSize = DeviceDependent.FontSize(24)}
                         },
                     },
                     DescEditor,
                     NavButtonStack,
                   },
            };
        }

        #region Sequence
        public void BackClicked(object obj) {            
            // Saving before closing keeps the typed notes on the order even when the driver backs
            // out without submitting.
            activeDeliveryOrder.DeliveryNotes = DescEditor.Text;

            // Passes false as the last argument, where both rating outcomes pass true.
            ClosePage("", null, false);
        }

        public void NextClicked(object obj) {
            activeDeliveryOrder.DeliveryNotes = DescEditor.Text;
            // Queues the work on the UI thread and returns at once, so the command handler does
            // not wait for the submission.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await BaseApp.BlockInterface();

                // The notes were already saved to the order, so the submission uses the current
                // editor text.
                bool respOk = await activeDeliveryOrder.SubmitOrderDelivery("");

                // The interface is unblocked before branching, so the rating view or the error
                // alert appears on an unblocked interface.
                await BaseApp.UnblockInterface();
                if (respOk)
                {
                    RateView rateView = new RateView(
                        title: Translation.GetText(Trx.General_HowWasService),
                        accepted: (rating) =>
                        {
                            Logger.Log(LogLevel.Info,"Rating=" + rating );

                            // Sends the order id and the chosen rating as query parameters, and
                            // nothing here checks the call's result.
                            APICall.Call("RateActivity", "&OrderId=" + activeDeliveryOrder.Id + "&rating=" + rating, true);

                            int terminationIndex= activeDeliveryOrder.PaymentLocationIsDeliveryLocation() ? 4 : 3;

                            // Accepting and cancelling close the page in the same way; only the
                            // log entry and the rating call differ.
                            ClosePage("", null, true);
                        },
                        cancelled: () =>
                        {
                            Logger.Log(LogLevel.Info, "Cancelled");
                            int terminationIndex = activeDeliveryOrder.PaymentLocationIsDeliveryLocation() ? 4 : 3;

                            ClosePage("", null, true);
                        }
                    );
                    rateView.Show();
                }
                else {
                    // The page stays open after a failed submission, with the notes still stored
                    // on the order, so Confirm can be pressed again.
                    await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);
                }
            });
            
        }

        #endregion

        protected override void OnAppearing() {
            base.OnAppearing();
            // Attached here and detached in OnDisappearing, so each appearance adds exactly one
            // handler of each kind.
            DescEditor.Focused += OnKeyboardPresent;
            DescEditor.Unfocused += OnKeyboardNotPresent;
            DescEditor.Focus(); // show the keyboard
        }

        protected override void OnDisappearing() {
            DescEditor.Focused -= OnKeyboardPresent;
            DescEditor.Unfocused -= OnKeyboardNotPresent;
            base.OnDisappearing();
        }

    }
}
