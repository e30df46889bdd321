/*
 * Final review step of the tow request flow. It lays out the photo, the pickup and destination
 * locations, the payment and, when valid, the description as frames. The order is then submitted
 * as new or as a modification. On success it clears the shared active order and returns to the
 * main page; on failure it keeps the order so the user can retry.
 */
using System;
using Xamarin.Forms;

namespace ZendeTo
{
    public class RequestTowConfirmPage : BaseRequestConfirmPage
    {
        TowOrder activeOrder;
        public RequestTowConfirmPage() : base()
        {
            // The modifying flag is read once, at construction, so the page keeps showing
            // whichever order was active when it was built.
            activeOrder = GenericOrder.ModifyingOrder ? TowOrder.ActiveModifyOrderEntry : TowOrder.ActiveOrderEntry;

            title = Translation.GetText(Trx.Tow_ConfirmTowRequest);

            // Each frame gets a page name of the same kind that MainLink.GotoPage takes elsewhere
            // in the flow.
            var imageFrame = GetImageFrame(activeOrder, "RequestTowPhotoChoosePage");
            
            var fromToGrid = GetFromToGrid(GetLocationFrame(activeOrder.FromLoc, "RequestTowPickupLocPage"), GetLocationFrame(activeOrder.Loc, "RequestTowDestLocPage"));


            var paymentFrame = GetPaymentFrame(activeOrder, "RequestTowPaymentPage", false);

            var buttonFrames = new StackLayout
            {
                Children =
                    {
                        imageFrame,
                        fromToGrid,
                        paymentFrame
                    }
            };

            // The description frame is added only when the order reports a valid description,
            // because the photo step lets the user skip the picture.
            if (activeOrder.ValidDescription()) {
                var descFrame = GetDescFrame(activeOrder.Description, "RequestTowItemDescPage");
                buttonFrames.Children.Add(descFrame);
            }

            ShowContent(buttonFrames);
        }
        public override void BackClicked(object obj)
        {
            // Back goes to the payment page, the step right before confirmation.
            MainLink.GotoPage("RequestTowPaymentPage");
        }

        public override void NextClicked(object obj)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await BaseApp.BlockInterface();
                // The interface is blocked for the whole submission and unblocked before the
                // result is checked, so the error alert is not hidden behind the block.
                bool respOk = GenericOrder.ModifyingOrder ? await activeOrder.SubmitOrderModification("") : await activeOrder.SubmitOrderAsync("");
                await BaseApp.UnblockInterface();

                // The check on All stops a modified order, which may already be in the list, from
                // being added a second time.
                if (respOk)
                {
                    // Build the order
                    activeOrder.OrderDate = DateTime.Now;

                    // Add the order to the all orders list
                    if (!GenericOrder.All.Contains(activeOrder))
                        GenericOrder.All.Add(activeOrder);

                    // Go back to the main page
                     	Console.WriteLine("Going to main page");

                    // The shared order and the modifying flag are cleared only after a successful
                    // submit, so after a failure the user's entries remain for another try.
                    TowOrder.ResetActiveOrder();
                    GenericOrder.ModifyingOrder = false;

					BaseApp.GotoMainPage();
                }
                else
                {
                    await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);
                }
            });
        }

    }
}
