/*
 * Sends a request to share an app with an entered phone number. A share click blocks the UI and
 * calls the ShareApp API off the main thread. Back on the main thread it unblocks the UI and shows
 * a success or error alert. The page closes only on success, and the iApp value given at
 * construction selects which app is shared.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace ZendeTo
{
    public class ShareAppPage : BaseSharePage
    {
        int iApp = 1;

        public ShareAppPage(string title = "", int iapp =1) : base(title, BottomNavigationStyle.Single)
        {
            iApp = iapp;
            menuType = MenuType.MainMenu;
            TerminationMethod = PageTerminationMethod.GotoMainPage;
        }

        public override void ShareClicked(object obj)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {

                await BaseApp.BlockInterface();
                Task.Run(async () => {
                    var json = await APICall.CallAndWaitAsync("ShareApp", "&toPhone=" + EnteredPhoneNum.SanitizePhone() + "&app=" + iApp.ToString(), true);

                    Device.BeginInvokeOnMainThread(async () => {
                        await BaseApp.UnblockInterface();
                        // Only msg_no 200 counts as success. A missing field reads as 0, so the
                        // error alert shows and the page stays open for another try.
                        if (json.getInt("msg_no", 0) == 200)
                        {
                            await DisplaySuccessAlert(Trx.General_RequestSent);
                            ClosePage();
                        }
                        else
                        {
                            await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);
                        }

                    });
                }).DoNotAwait();

            });

        }

    }
}
