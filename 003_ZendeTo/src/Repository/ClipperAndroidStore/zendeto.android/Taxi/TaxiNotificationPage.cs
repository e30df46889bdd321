/*
 * Shows an incoming taxi request on a map, tied to an active call. Green answers the call and
 * swaps the bottom row to a request-taxi image and a hang-up button. Tapping the image sends
 * RequestTaxi. On success the call is ended, this page closes and TaxiMapDirectionTaxi opens for
 * the same order and position. The response subscription made in the constructor is removed in
 * CleanupPage.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ZendeTo
{
		public class TaxiNotificationPage : BaseMapNotificationPage
		{
        /// <summary>
        /// The image starts disabled, with its disabled picture, and becomes usable only in
        /// handleAnswer.
        /// </summary>
        Image requestTaxiButton = new Image { Source = "stoptaxireddisabled50.png", IsEnabled = false };
        /// <summary>
        /// State moves from Initial to Answered only, in handleAnswer.
        /// </summary>
        NotifcationState state = NotifcationState.Initial;
        BaseActiveCall ActiveCall;

        public TaxiNotificationPage(Position targetPosition, long orderId, PageTerminationMethod terminationMethod,BaseActiveCall activeCall) :
        base(targetPosition, new Position(0,0), orderId, Translation.GetText(Trx.Taxi_TaxiRequest), terminationMethod)
		{
            TapGestureRecognizer recognizer = new TapGestureRecognizer();
            recognizer.Tapped += requestTaxi;
            requestTaxiButton.GestureRecognizers.Add(recognizer);
            GreenButton.Text = "  " + Translation.GetText(Trx.Call_Answer) + "  ";
            // Register for the TaxiRequestResponse message.
            Logger.Log(LogLevel.Info, this.ToString() + ": Subscribing to message."); 
            // This goes through VFMessagingCenter, and the handler takes a plain object that it
            // casts to JsonObj.
            VFMessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseRequestTaxi", requestTaxiResponse);
            ActiveCall = activeCall;
        }

        // Requesting the taxi to come.
        void requestTaxiResponse(object obj)
        {
            JsonObj json = (JsonObj)obj;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (json.getInt("msg_no", 0) == 200)
                {
                    Logger.Log(LogLevel.Info, "Handling request Taxi Response");
                    // The call is ended before the page changes, so the map page opens with no
                    // call running.
                    BaseCallManager.EndCall(ActiveCall);
                    ClosePage();
                    BaseApp.ShowModalPage(new TaxiMapDirectionTaxi(OrderId, TargetPosition), true).DoNotAwait();
                }
                else
                {
                    DisplayAlert(Translation.GetText(Trx.General_Error), Translation.GetText(Trx.Taxi_TaxiRequestFailed), Translation.GetText(Trx.General_OK));
                }
            });
        }

        // User tapped the request taxi button. Take action.
        void requestTaxi(object sender, EventArgs e)
        {
            APICall.Call("RequestTaxi", "&OrderId=" + OrderId);
        }

        public override void GreenClicked(object obj)
        {
            // Only an unanswered notification reacts; the answer callback ignores its result, and
            // the buttons switch straight away.
            if (state == NotifcationState.Initial)
            {
                ActiveCall.AnswerCall(((bool successful) =>
                {
                    }));
                handleAnswer();
            }
        }
        
        public override void RedClicked(object obj)
        {
            if (state == NotifcationState.Answered)
            {
                BaseCallManager.EndCall(ActiveCall);
            }
            else
            {
                BaseCallManager.EndCall(ActiveCall);
            }
            // The base class finishes the red-button handling after the call is ended.
            base.RedClicked(obj);
        }

        public override void handleCallStatus(BaseActiveCall call, String status)
        {
            base.handleCallStatus(call, status);
            // A call answered somewhere other than the green button also updates this page's
            // buttons, on the main thread.
            if (status == "Answered")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    handleAnswer();
                });                
            }
        }
        
        void handleAnswer()
        {
            GreenButton.Text= "  " + Translation.GetText(Trx.General_Accept) + "  ";
            RedButton.Text = "  " + Translation.GetText(Trx.Call_Hangup) + "  ";
            requestTaxiButton.Source = "stoptaxired50.png";
            requestTaxiButton.IsEnabled = true;

            state = NotifcationState.Answered;
            // Clearing the row removes the green button, so GreenClicked cannot be triggered again
            // from this page.
            BottomStack.Children.Clear();
            BottomStack.Children.Add(requestTaxiButton);
            BottomStack.Children.Add(RedButton);
        }

        public override void CleanupPage()
        {
            Logger.Log(LogLevel.Info, this.ToString() + ": UnSubscribing to message.");
            VFMessagingCenter.Unsubscribe<APICall, JsonObj>(this, "APIResponseRequestTaxi");
            base.CleanupPage();
        }
	}
}
