/*
 * A three-choice page that selects how the recipient of a shared order uses it: Pickup, Delivery
 * or Other. The choice is stored in the static ShareOrderPage state, which also supplies the order
 * and phone number used when sharing.
 */
namespace ZendeTo
{
	public class ShareOrderUserTypePage : BaseRequestButtonListPage
    {
        public ShareOrderUserTypePage() : base(Trx.Order_ShareOrderUserType, "", 3, false)
        {
            TerminationMethod = PageTerminationMethod.ModalPop;
            menuType = MenuType.Back;
            nextButtonType = NextButtonType.Share;
            AutoNextOnChoice = false;
            DisplayComponents();
        }

        public override void BackClicked(object obj)
        {
            // Back closes the page with result 1, and a successful share closes it with result 2.
            ClosePage("", null, false, 1);
        }

        /// <summary>
        /// Button numbers start at 1; any number outside 1 to 3 gets an empty label.
        /// </summary>
        public override string GetButtonText(int iBtn)
        {
            switch(iBtn)
            {
                case 1:
                    return Translation.GetText(Trx.General_Pickup);
                case 2:
                    return Translation.GetText(Trx.Menu_Delivery);
                case 3:
                    return Translation.GetText(Trx.General_Other);
                default:
                    return "";
            }
        }
        /// <summary>
        /// Returns the stored ShareUserType as its int value, which is the same number SetValue
        /// stored.
        /// </summary>
        public override int GetCurrentValue()
        {
            return (int)ShareOrderPage.UserType;
        }

        public override void NextClicked(object obj)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                // Sharing is refused while no type is chosen; an error alert is shown instead.
                if(ShareOrderPage.UserType == ShareUserType.None)
                {
                    await DisplayErrorAlert(Trx.Order_ShareOrderUserType);
                    return;
                }

                // The interface stays blocked while the share request runs on a worker thread, and
                // it is unblocked on the main thread whether the request succeeds or fails.
                await BaseApp.BlockInterface();
                await System.Threading.Tasks.Task.Run(async () =>
                {
                    // The chosen type is appended to the share request as "&UserType=" followed by
                    // its int value.
                    var resOK = await ShareOrderPage.GOrder.ShareWithPhoneAndWait(ShareOrderPage.PhoneNumber, "&UserType=" + (int)ShareOrderPage.UserType);
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                    {
                        if(resOK)
                        {
                            await DisplaySuccessAlert(Trx.General_RequestSent);
                            ClosePage("", null, false, 2);
                        }

                        else
                            OtherExtensions.DoNotAwait(DisplayErrorAlert(Trx.Error_UnableToCompleteRequest));
                        await BaseApp.UnblockInterface();
                    });
                });
            });
        }
        public override void SetValue(int iBtn)
        {
            ShareOrderPage.UserType = (ShareUserType)iBtn;
        }
    }
}
