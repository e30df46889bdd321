/*
 * Lets the user choose where a delivery order is paid: button 1 is the pickup location (FromLoc)
 * and button 2 is the delivery location (Loc). The page works on the order being modified or on
 * the new order entry. Back and Next share one debounce key and close to named pages. The current
 * choice is found by comparing PaymentLocation with both locations.
 */
using Xamarin.Forms;

namespace ZendeTo
{
    public class RequestDeliveryPaymentLocPage : BaseRequestButtonListPage
    {
        private DeliveryOrder activeDeliveryOrder;

        public RequestDeliveryPaymentLocPage() : base(Trx.Payment_SelectPaymentLocation, "", 2, true)
        {
            // Chosen once at construction from the ModifyingOrder flag.
            activeDeliveryOrder = GenericOrder.ModifyingOrder ? DeliveryOrder.ActiveModifyOrderEntry : DeliveryOrder.ActiveOrderEntry;
            activeOrderEntry = activeDeliveryOrder;
            DisplayComponents();
        }

        public override void BackClicked(object obj)
        {
            // Back and Next share this key, so a quick second press of either button is ignored.
            if (!EventDebouncer.ShouldExecute("RequestDeliveryPaymentLocBackNext")) { return; }

            ClosePage("RequestDeliveryPaymentPage");
        }

        public override void NextClicked(object obj)
        {
            if (!EventDebouncer.ShouldExecute("RequestDeliveryPaymentLocBackNext")) { return; }

            ClosePage("RequestDeliveryConfirmPage");
        }

        public override string GetButtonText(int iBtn)
        {
            switch (iBtn)
            {
                case 1: return Translation.GetText(Trx.Location_PickupLocation);
                case 2: return Translation.GetText(Trx.Location_DeliveryLocation);
            }
            return "";
        }

        public override string GetImageName(int iBtn)
        {
            return "";
        }

        public override int GetCurrentValue()
        {
            // FromLoc is checked first, so if both locations are equal button 1 is shown; 0 means
            // neither matches.
            if (activeDeliveryOrder.PaymentLocation == activeDeliveryOrder.FromLoc) { return 1; }
            if (activeDeliveryOrder.PaymentLocation == activeDeliveryOrder.Loc) { return 2; }
            return 0;
        }

        public override void SetValue(int iBtn)
        {
            // Any value other than 1 selects the delivery location.
            activeDeliveryOrder.PaymentLocation = iBtn == 1 ? activeDeliveryOrder.FromLoc : activeDeliveryOrder.Loc;
        }

        protected override void OnAppearing()
        {
            // Set before base.OnAppearing so the order records this step.
            activeDeliveryOrder.CurrentRequestStep = "RequestDeliveryPaymentLocPage";
            base.OnAppearing();
        }
    }
}
