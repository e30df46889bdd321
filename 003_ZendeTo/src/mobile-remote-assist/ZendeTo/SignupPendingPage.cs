/*
 * Shows a signup-pending message and polls the signup status until it resolves. Each appearance
 * subscribes to the status reply and may send a check. Each reply either shows a decline message,
 * starts the app, or schedules another check 30 seconds later.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace ZendeTo
{
	public class SignupPendingPage : CustomContentDetailPage
	{
		Label MessageLabel;

		/// <summary>
		/// Set when the page leaves. OnAppearing then skips a new check while a delayed poll is
		/// pending, and a delayed poll that finds it set stops instead of checking.
		/// </summary>
		private bool disappearing = false;

		public SignupPendingPage ()
		{
			Content = MessageLabel = new Label {
				Text = Translation.GetText (Trx.Signup_SignupPending),
				VerticalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.White,
				Margin = new Thickness (DeviceDependent.proportionalWidth (20)),
				FontSize = DeviceDependent.FontSize (24),
			};
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			MessagingCenter.Subscribe<APICall,JsonObj> (this, "APIResponseCheckSignupStatus", CheckSignupStatusResponse);

			if (disappearing) {
				disappearing = false;
			} else {
				CheckStatus ();
			}
		}

		protected override void OnDisappearing ()
		{
			MessagingCenter.Unsubscribe<APICall,JsonObj> (this, "APIResponseCheckSignupStatus");

			disappearing = true;

			base.OnDisappearing ();
		}

		void CheckStatus ()
		{
			APICall.Call("CheckSignupStatus");
		}

		void CheckSignupStatusResponse(APICall arg1, JsonObj json)
		{
			// A reply without msg_no 200, or with a status other than 0, 1 or 3, falls through to
			// the 30-second retry.
			if (json.getInt ("msg_no", 0) == 200) {
				int ActivationStatus = json.getInt ("activationStatus", -1);

				if (ActivationStatus == 3) {
					Device.BeginInvokeOnMainThread (() => {
						MessageLabel.Text = Translation.GetText(Trx.Signup_SignupDeclined);
					});
					return;
				}

				if (ActivationStatus == 0 || ActivationStatus == 1) {
					Device.BeginInvokeOnMainThread (() => {
						BaseApp.SharedInstance.StartApp (true);
					});
					return;
				}
			}

			// If we get here, then we need to check the status again in some seconds
			Task.Run (async () => {
				await Task.Delay (30 * 1000);
				// When stopping, the poll clears the flag so a later OnAppearing sends a fresh
				// check.
				if (!disappearing)
					CheckStatus ();
				else
					disappearing = false;
			});
		}
	}
}
