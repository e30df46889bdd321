/*
 * Asks which service the driver offers, keeps the choice as the only entry in
 * AccountInfo.AccessRequests, and chooses the next signup page from it.
 */
using Xamarin.Forms;

namespace ZendeTo
{
    public class DriverSignupServicePage : BaseRequestButtonListPage
    {
        public DriverSignupServicePage()
            : base(Trx.Signup_WhatService, "", 4, false)
        {
            menuType = MenuType.None;
            TerminationMethod = PageTerminationMethod.GotoMainPage;

            DisplayComponents();
            // Back is disabled, and BackClicked below does nothing, so the user cannot go
            // backwards from this page.
            BackButton.IsEnabled = false;
        }

        /// <summary>
        /// Gives labels for buttons 1 to 4. Any other index gets an empty label. The button index
        /// is the value SetValue stores.
        /// </summary>
        public override string GetButtonText(int iBtn)
        {
            switch(iBtn)
            {
                case 1:
                    return "Delivery";
                case 2:
                    return "Taxi";
                case 3:
                    return "Septic Tank";
                case 4:
                    return "Tow Truck";
                default:
                    return "";
            }
        }

        public override void SetValue(int iBtn)
        {
            // Clearing before adding keeps exactly one request, which DriverSignupDriverInfoPage
            // sends as AccessRequests[0].
            AccountInfo.AccessRequests.Clear();
            AccountInfo.AccessRequests.Add(iBtn);
            base.SetValue(iBtn);
        }

        public override void NextClicked(object obj)
        {

            int current_value = GetCurrentValue();
            // 0 means nothing has been chosen yet.
            if (current_value == 0)
            {
                DisplayErrorAlert(Trx.Signup_WhatService).DoNotAwait();
                return;
            }
            else if (current_value == 1)
            {
                // Delivery (1) leads to the auto class page and Septic Tank (3) to the septic size
                // page. Taxi (2), Tow Truck (4) and any other value go straight to the driver
                // picture page.
                ClosePage("DriverSignupAutoClassPage", null, false, 1);
                return;
            }
            else if (current_value == 3)
            {
                ClosePage("DriverSignupSepticAutoSizePage", null, false, 1);
                return;
            }
            else
            {
                ClosePage("DriverSignupDriverPicturePage", null, false, 1);
                return;
            }

        }

        public override void BackClicked(object obj)
        {
        }

        public override int GetCurrentValue()
        {
            // An empty list maps to 0, the "nothing chosen" value checked in NextClicked.
            if (AccountInfo.AccessRequests.Count == 0)
            {
                return 0;
            }
            return AccountInfo.AccessRequests[0];
        }

    }
}
