/*
 * Shows a page of size buttons for a septic order and stores the chosen button index as that
 * order's TruckSize. The order is picked once, when the page is built. Prices are fetched in the
 * background, and the button texts and colours are rebuilt from those prices when RefreshButtons
 * runs. Next is refused until a size above zero has been chosen.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZendeTo
{
    public class RequestSepticPictureSizePage : BaseRequestButtonListPage
    {
        private SepticOrder activeOrder;

        public RequestSepticPictureSizePage() : base(Trx.Septic_SelectSize, "icons8size30.png", 2, true)
        {
            // The choice between the modify entry and the new entry is made only here, so changing
            // ModifyingOrder later does not switch which order this page edits.
            activeOrder = (GenericOrder.ModifyingOrder) ? SepticOrder.ActiveModifyOrderEntry : SepticOrder.ActiveOrderEntry;

            this.TopLabelTextColor = Color.Red;
            this.MainLabelFontSize = 24;

            DisplayComponents();

            // Prices load without blocking the constructor: buttons are drawn first without prices
            // and redrawn on the main thread once RequestPrice completes.
            _ = Task.Run(async () =>
            {
                await activeOrder.RequestPrice("");
                Device.BeginInvokeOnMainThread(RefreshButtons);
            });
        }

        public override void BackClicked(object obj)
        {
            if (!EventDebouncer.ShouldExecute("RequestSepticSizeBackNext")) return;
            ClosePage("RequestSepticLocationPage", null, false, 1);
        }

        public override void NextClicked(object obj)
        {
            if (!EventDebouncer.ShouldExecute("RequestSepticSizeBackNext")) return;
            // A TruckSize at or below zero counts as no selection, so the user stays on this page
            // and sees an error alert.
            if (activeOrder.TruckSize <= 0)
            {
                this.DisplayErrorAlert(Trx.Septic_SelectSize).DoNotAwait();
                return;
            }
            ClosePage("RequestSepticPaymentPage", null, false, 1);
        }

        public override void SetValue(int iBtn)
        {
            activeOrder.TruckSize = iBtn;
        }

        public override string GetButtonText(int iBtn)
        {
            return SepticOrder.GetSizeLabel(iBtn);
        }

        public override string GetButtonTopText(int iBtn)
        {
            return "";
        }

        public override string GetButtonBottomText(int iBtn)
        {
            double price = activeOrder.GetPrice(iBtn);
            Logger.Log(LogLevel.Info, "Button " + iBtn + ", price=" + price);
            if (price > 0)
                return CurrencyExtension.FormatAmount(price, CurrencySymbolPosition.Default);
            else
                return "";
        }

        public override Color GetButtonBottomTextColor(int iBtn)
        {
            double price = activeOrder.GetPrice(iBtn);
            Logger.Log(LogLevel.Info, "Button " + iBtn + ", price=" + price);
            // Without a price the bottom text takes the button's own colour; the text returned for
            // that case is empty anyway.
            if (price > 0)
                return Color.White;
            else
                return ButtonColor(iBtn);
        }

        public override string GetButtonRightText(int iBtn)
        {
            return base.GetButtonRightText(iBtn);
        }

        public override string GetImageName(int iBtn)
        {
            // Only buttons numbered up to 2 get a picture; any higher index gets an empty image
            // name.
            if (iBtn > 2) return "";
            return SepticOrder.GetSizePicture(iBtn);
        }

        public override int GetCurrentValue()
        {
            return activeOrder.TruckSize;
        }
    }
}
