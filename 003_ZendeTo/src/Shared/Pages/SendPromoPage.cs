/*
 * Builds a form with title, message, url and optional phone cells and a Send button. On Send, the
 * url must be an absolute well-formed uri and the title must not be blank; otherwise an error
 * alert shows and nothing is sent. The fields become url-encoded query parameters of the SendPromo
 * backend call, which runs with the interface blocked. A reply msg_no of 200 shows success and
 * closes the page, and anything else shows an error.
 */
using System;
using Xamarin.Forms;

namespace ZendeTo
{
    /// <summary>
    /// Admin: sends an ad, a web page that the customers' app opens from a WebPromo push (PromoPage),
    /// to one phone or, with no phone, to every customer.
    /// </summary>
    public class SendPromoPage : CustomContentDetailPage
    {
        /// <summary>
        /// The four cells are read only in SendClicked, and their texts may be null, hence the ??
        /// "" guards there.
        /// </summary>
        EntryCell TitleCell;
        EntryCell BodyCell;
        EntryCell UrlCell;
        EntryCell PhoneCell;

        public SendPromoPage()
        {
            menuType = MenuType.MainMenu;

            TitleCell = new EntryCell { Label = "Title", Text = "" };
            BodyCell = new EntryCell { Label = "Message", Text = "" };
            UrlCell = new EntryCell { Label = "URL", Text = "https://" };
            PhoneCell = new EntryCell { Label = Translation.GetText(Trx.General_Phone), Text = "" };

            var tv = new TableView
            {
                Intent = TableIntent.Settings,
                BackgroundColor = DeviceDependent.TableBackgroundColor,
                Root = new TableRoot
                {
                    new TableSection(Translation.GetText(Trx.General_SendAd)) { TitleCell, BodyCell, UrlCell, PhoneCell }
                }
            };

            Content = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, DeviceDependent.BottomMargin),
                Children =
                {
                    GetNavStack(),
                    tv,
                    new Button
                    {
                        Text = "  " + Translation.GetText(Trx.General_Send) + "  ",
                        BackgroundColor = Color.Green,
                        TextColor = Color.White,
                        HorizontalOptions = LayoutOptions.Center,
                        Command = new Command(SendClicked)
                    }
                }
            };
        }

        void SendClicked(object obj)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                string url = (UrlCell.Text ?? "").Trim();
                if (!Uri.IsWellFormedUriString(url, UriKind.Absolute) || (TitleCell.Text ?? "").Trim().Length == 0)
                {
                    await DisplayErrorAlert(Trx.Error_CantBeBlank);
                    return;
                }

                // TitleCell.Text is known to be non-null here, because the check above requires a
                // non-blank title; the body may be empty.
                string prms = "&title=" + APICall.UrlEncode(TitleCell.Text.Trim()) + "&body=" + APICall.UrlEncode(BodyCell.Text ?? "") + "&url=" + APICall.UrlEncode(url);
                string phone = (PhoneCell.Text ?? "").Trim();
                // Without a phone no toPhone parameter is sent, which is the every-customer case
                // the page offers.
                if (phone.Length > 0)
                    prms += "&toPhone=" + phone.SanitizePhone();

                await BaseApp.BlockInterface();
                JsonObj json = await APICall.CallAndWaitAsync("SendPromo", prms, true);
                await BaseApp.UnblockInterface();
                // A missing msg_no reads as 0 and counts as failure.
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
        }
    }
}
