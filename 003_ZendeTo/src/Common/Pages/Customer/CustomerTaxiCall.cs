/*
 * An in-call page for a voice call with a taxi, which adds a tappable image for requesting that
 * taxi. The image is enabled only after an "Answered" call status, which also reports CallAnswered
 * for the order. Tapping sends CustomerRequestTaxi with the customer's coordinates. A successful
 * response ends the call, closes this page, opens CustomerTaxiArrivingPage for the same order and
 * taxi, and broadcasts "TaxiRequested".
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Xamarin.Forms;

using PortSip;

namespace ZendeTo
{
    public class CustomerTaxiCall : BaseInCallPage
    {
        Image getButton;
        /// <summary>
        /// The base page receives "t" prefixed to the taxi id, together with the display name,
        /// termination method and SIP headers.
        /// </summary>
        public CustomerTaxiCall(long taxiId, string nameDisplay, PageTerminationMethod terminate, List<NameValueItem> sipHeaders, long orderId)
            : base("t" + taxiId, nameDisplay, terminate, sipHeaders)
        {
            TerminationMethod = PageTerminationMethod.ModalPop;
            TaxiId = taxiId;
            OrderId = orderId;
            getButton = new Image
            {
                Source = "stoptaxireddisabled50.png",
                Margin = new Thickness(40),
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.Tapped += requestTaxi;
            getButton.GestureRecognizers.Add(tgr);
            MainStack.Children.Add(getButton);

            MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseCustomerRequestTaxi", requestTaxiResponse);
        }

        long TaxiId;

        long OrderId;

        /// <summary>
        /// Each "Answered" status sends an OrderUpdate and enables the image. Any other status
        /// disables it again, so a request can only be made while the call stands answered.
        /// </summary>
        public override void handleCallStatus(BaseActiveCall call, string msg)
        {
            base.handleCallStatus(call, msg);
            Device.BeginInvokeOnMainThread(() =>
            {
                if (msg == "Answered")
                {
                    APICall.Call("OrderUpdate", "&id="+OrderId+"&updateType=CallAnswered");
                    getButton.Source = "stoptaxired50.png";
                    getButton.IsEnabled = true;
                }
                else
                {
                    getButton.Source = "stoptaxireddisabled50.png";
                    getButton.IsEnabled = false;
                }
            });
        }

        void requestTaxiResponse(APICall arg1, JsonObj json)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (json.getInt("msg_no", 0) == 200)
                {
                    // The call is ended before this page closes and the tracking page is shown
                    // modally.
                    BaseCallManager.EndCall(ActiveCall, false);
                    ClosePage("");
                    BaseApp.ShowModalPage(new CustomerTaxiArrivingPage(OrderId, TaxiId), true).DoNotAwait();
                    BaseApp.SendToMessageCenter("TaxiRequested");
                }
                else
                {
                    DisplayErrorAlert(Trx.Taxi_TaxiRequestFailed).DoNotAwait();
                }
            });
        }

        /// <summary>
        /// Coordinates use five decimals in en-US format, so the separator is always a point: for
        /// example, 12.345678 becomes "12.34568" whatever the device culture.
        /// </summary>
        void requestTaxi(object sender, EventArgs e)
        {
            APICall.Call("CustomerRequestTaxi", "&OrderId=" + OrderId + "&taxiId=" + TaxiId +
                        "&Lng=" + LocationTracking.CurrentPosition.Longitude.ToString("F5", new CultureInfo("en-US")) +
                        "&Lat=" + LocationTracking.CurrentPosition.Latitude.ToString("F5", new CultureInfo("en-US")));
        }
        
        public override void CleanupPage()
        {
            MessagingCenter.Unsubscribe<APICall, JsonObj>(this, "APIResponseCustomerRequestTaxi");
            base.CleanupPage();
        }
    }
}
