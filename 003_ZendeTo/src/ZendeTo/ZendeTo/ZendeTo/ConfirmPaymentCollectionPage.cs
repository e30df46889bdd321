/*
 * Asks the driver whether payment was collected for the active driver order, showing its price in
 * large green text under the question and offering Yes and No buttons. SetValue records the chosen
 * button in PaymentCollected. Next opens the pickup-notes page modally only when Yes was chosen,
 * and otherwise repeats the question as an error alert. Back closes the page without recording
 * anything.
 */
using Xamarin.Forms;

namespace ZendeTo
{
    public class ConfirmPaymentCollectionPage : BaseRequestButtonListPage
    {
        private GenericOrder activeDeliveryOrder;
        /// <summary>
        /// True only after button 1 (Yes) is picked; it starts false, so pressing Next before
        /// answering shows the error alert.
        /// </summary>
        public bool PaymentCollected;

        public ConfirmPaymentCollectionPage() : base(Trx.Payment_DidYouCollectPayment, "", 2, true)
        {
            menuType = MenuType.None;
            TerminationMethod = PageTerminationMethod.ModalPop;
            // Read once at construction, so the price label shows the order that was active when
            // the page was built.
            activeDeliveryOrder = GenericOrder.ActiveDriverOrder;
            ViewUnderTitle = new Label
            {
                TextColor = Color.LimeGreen,
                Text = (activeDeliveryOrder.Price).FormatAmount(),
                FontSize = DeviceDependent.FontSize(30),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0,20,0,20)
            };
            DisplayComponents();
        }

        public override void BackClicked(object obj) { ClosePage(); }

        public override void NextClicked(object obj)
        {
            if (PaymentCollected)
            {
                BaseApp.ShowModalPage(new DeliveryPickupNotesPage(), true).DoNotAwait();
            } else
            {
                DisplayErrorAlert(Trx.Payment_DidYouCollectPayment).DoNotAwait();
            }
        }

        public override void SetValue(int iBtn)
        {
            PaymentCollected = (iBtn == 1);
        }

        public override string GetButtonText(int iBtn)
        {
            return Translation.GetText(iBtn == 1 ? Trx.General_Yes : Trx.General_No);
        }

        public override int GetCurrentValue()
        {
            // 0 matches neither button 1 nor 2, so no answer is current when the page opens.
            return 0;
        }

        public override Color ButtonColor(int i) {
            switch (i)
            {
                case 1: return Color.Green;
                case 2: return Color.Orange;
                default: return base.ButtonColor(i);
            }
        }
    }
}
