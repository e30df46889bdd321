/*
 * Two order-request pages for a delivery order. Each page binds to the modify-order entry when
 * GenericOrder.ModifyingOrder is set, and to the normal entry otherwise. Each records its own step
 * name on appearing. The payment page fills the base button list from the GetQuaroTroMethods
 * entries and stores a tapped entry through ModifyPaymentMethod. On Next it sends cash payments to
 * RequestDeliveryPaymentLocPage and every other payment type to RequestDeliveryConfirmPage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeTo
{
    public class RequestDeliverySizeOtherPage : BaseOrderRequestPage
    {
        DeliveryOrder activeDeliveryOrder;

        public RequestDeliverySizeOtherPage() : base(true)
        {
            activeDeliveryOrder = GenericOrder.ModifyingOrder ? DeliveryOrder.ActiveModifyOrderEntry : DeliveryOrder.ActiveOrderEntry;
            // The base class works through activeOrderEntry, so the typed field and the inherited
            // one must point at the same order.
            activeOrderEntry = activeDeliveryOrder;
        }

        protected override void OnAppearing()
        {
            // Set before base.OnAppearing runs, so the order already names this page as its
            // current step when the base logic sees it.
            activeDeliveryOrder.CurrentRequestStep = "RequestDeliverySizeOtherPage";
            base.OnAppearing();
        }
    }

    public class RequestDeliveryPaymentPage : BaseRequestButtonListPage
    {
        DeliveryOrder activeDeliveryOrder;

        public RequestDeliveryPaymentPage() : base(Trx.Payment_SelectPaymentMethod,"",2)
        {
            activeDeliveryOrder = GenericOrder.ModifyingOrder ? DeliveryOrder.ActiveModifyOrderEntry : DeliveryOrder.ActiveOrderEntry;
            activeOrderEntry = activeDeliveryOrder;
            // This call must come after activeDeliveryOrder is assigned. Building the buttons ends
            // in HighlightSelection, which calls GetCurrentValue, and that method dereferences the
            // order.
            DisplayComponents();
        }

        public override void BackClicked(object obj)
        {
            // Back and Next pass the same key to the debouncer, so they are gated as one action.
            if (EventDebouncer.ShouldExecute("RequestDeliveryPaymentBackNext"))
            {
                ClosePage("RequestDeliverySizePage");
            }
        }
        public override void NextClicked(object obj)
        {
            if (EventDebouncer.ShouldExecute("RequestDeliveryPaymentBackNext"))
            {
                if (activeDeliveryOrder.paymentMethod == null)
                {
                    // No method has been chosen yet, so the alert is shown without waiting and the
                    // page stays open.
                    DisplayErrorAlert(Trx.Payment_SelectPaymentMethod).DoNotAwait();
                    return;
                }
                else if (activeDeliveryOrder.paymentMethod.paymentType == PaymentType.Cash)
                {
                    ClosePage("RequestDeliveryPaymentLocPage");
                }
                else
                {
                    ClosePage("RequestDeliveryConfirmPage");
                }
            }
        }

        public override string GetButtonBottomText(int iBtn)
        {
            // iBtn is 1-based, so button 1 reads list entry 0. OrangeMoney buttons get no caption
            // and show only the image from GetImageName.
            if (((PaymentMethod)PaymentMethod.GetQuaroTroMethods()[iBtn - 1]).paymentType == PaymentType.OrangeMoney)
            {
                return "";
            }
            return ((PaymentMethod)PaymentMethod.GetQuaroTroMethods()[iBtn - 1]).Name;
        }

        public override string GetImageName(int iBtn)
        {
            return ((PaymentMethod)PaymentMethod.GetQuaroTroMethods()[iBtn - 1]).GetPaymentImage();
        }

        public override int GetCurrentValue()
        {
            if (activeDeliveryOrder.paymentMethod != null)
            {
                Logger.Log(LogLevel.Info, "Payment method is not null " + activeDeliveryOrder.paymentMethod.paymentType);
                // Counts list positions to turn the matching payment type into a 1-based button
                // number. For example, a match at the second entry is compared while iBtn is 1 and
                // returns 2. Returning 0 means no button is highlighted.
                int iBtn = 0;
                foreach (PaymentMethod method in PaymentMethod.GetQuaroTroMethods())
                {
                    if (method.paymentType == activeDeliveryOrder.paymentMethod.paymentType)
                    {
                        Logger.Log(LogLevel.Info, "Selected Payment Button = " + (iBtn + 1));
                        return ++iBtn;
                    }
                    ++iBtn;
                }

                return 0;
            }
            return 0;
        }

        public override void SetValue(int iBtn)
        {
            // The tapped position maps back to the same list entry that was used to draw that
            // button.
            activeDeliveryOrder.ModifyPaymentMethod((PaymentMethod)PaymentMethod.GetQuaroTroMethods()[iBtn - 1]);
        }

        protected override void OnAppearing()
        {
            activeDeliveryOrder.CurrentRequestStep = "RequestDeliveryPaymentPage";
            base.OnAppearing();
        }
    }
}
