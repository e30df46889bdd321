/*
 * Shows a web page for paying an order and polls the server until the order's paid amount reaches
 * its price. Polling starts in OnAppearing and repeats every five seconds on a background task. It
 * stops once payment is detected, which records the paid amount on the order and closes the page.
 * It also stops when the page begins closing, because the ClosePage override sets the flag the
 * loop checks.
 */
using Android.App;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;


namespace ZendeTo
{
    public class OrangeMoneyPage : CustomContentDetailPage
    {
        GenericOrder GOrder;
        bool pageClosing;
        public OrangeMoneyPage(GenericOrder order)
		{
            menuType = MenuType.Back;
            TerminationMethod = PageTerminationMethod.ModalPop;
            GOrder = order;

            ShowPage();
        }

        void ShowPage()
        {
            var wv = new VFWebView();
            // The order id goes in the query so that the loaded page handles this order.
            wv.Source = "https://www.payments.example/OrangeMoneyRedirect.php?orderId=" + GOrder.Id;


            // Grid
            Grid g = new Grid {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            g.Children.Add(wv, 0, 0);


            StackLayout sl = new StackLayout();
            sl.Children.Add(GetNavStack());
            sl.Children.Add(g);
            Content = sl;

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            CheckPaymentStatus();
        }

        void CheckPaymentStatus()
        {
            System.Threading.Tasks.Task.Run(async () =>
            {
                var json = await APICall.CallAndWaitAsync("GetOrderPaidAmount", "&id=" + GOrder.Id, true);
                if (json.getInt("msg_no", 0) == 200)
                {
                    var paidAmount = json.getDouble("PaidAmount", 0);
                    // The 0.001 tolerance absorbs floating-point rounding: with Price 10.00, a
                    // PaidAmount of 9.9995 exceeds 9.999 and counts as paid.
                    if (paidAmount > (GOrder.Price - 0.001))
                    {
                        PaymentCompleted(paidAmount);
                        return;
                    }
                }
                // A non-200 reply or a short payment falls through here, waits five seconds and
                // then starts another poll task.
                System.Threading.Thread.Sleep(5000);
                if (!pageClosing)
                    CheckPaymentStatus();
            });

        }

        void PaymentCompleted(double paidAmount)
        {
            GOrder.PaidAmount = paidAmount;
            ClosePage();
        }

        public override void ClosePage(string gotoPage = "", object gotoParam = null, bool PopAll = false, int nPages = 1)
        {
            pageClosing = true;
            base.ClosePage(gotoPage, gotoParam, PopAll, nPages);
        }
    }

    public class VFWebView : WebView
    {
        public VFWebView()
        {

        }
    }

}
