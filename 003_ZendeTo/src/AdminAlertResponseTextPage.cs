/*
 * A modal page where the user writes a free-text response to the alert with id AlertId and submits
 * it through the "AlertResponseText" API call. The outcome arrives later as a MessagingCenter
 * message, not as the result of SendRequest. On success the page shows a confirmation, clears the
 * text and closes. On failure it shows an error and keeps the text. The typed text is kept in a
 * static field, so it is restored the next time the page appears.
 */
using System;

using Xamarin.Forms;

namespace ZendeTo {
	public class AdminAlertResponseTextPage : CustomContentDetailPage {

		/// <summary>
		/// Static, so one draft is shared by every instance and outlives the page. OnDisappearing
		/// and SendRequest store into it, and OnAppearing restores it.
		/// </summary>
		static string helpText = "";
		Editor HelpDesc;
		long AlertId;

		public AdminAlertResponseTextPage(long alertId = 0) {
			TerminationMethod = PageTerminationMethod.ModalPop;
			AlertId = alertId;
			menuType = MenuType.Back;

			HelpDesc = new Editor { Text = helpText, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand};

			Content = new StackLayout {
				Children = {
					GetNavStack(),
					HelpDesc,

					new Button {
						Text = "Submit",
						HorizontalOptions = LayoutOptions.FillAndExpand,
						BackgroundColor = Color.Green,
						TextColor = Color.White,
						Margin = new Thickness(10, 10, 10, DeviceDependent.BottomMargin),
						Command = new Command(SendRequest)
					}
				}
			};
			
			// This subscription is how the result of SendRequest reaches the page; it is handled
			// in AlertResponseText.
			MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseAlertResponseText", AlertResponseText);
		}

		void AlertResponseText(APICall arg1, JsonObj json) {
			Device.BeginInvokeOnMainThread(async () => {
				await BaseApp.UnblockInterface();
				
				// Only msg_no 200 counts as success; a missing msg_no defaults to 0 and takes the
				// error branch.
				if (json.getInt("msg_no", 0) == 200) {
					await DisplayAlert("Success", "Request has been submitted", "OK");
					// Clearing before ClosePage means OnDisappearing saves empty text, so the next
					// page opens blank. On error the text is kept for a retry.
					HelpDesc.Text = "";
					ClosePage();
				}
				else {
					await DisplayAlert("Error", "Unable to send request. Try again later.", "OK");
				}
			});
		}
		
		override protected void OnAppearing() {
			base.OnAppearing();
			HelpDesc.Text = helpText;
			// Attached here and detached in OnDisappearing, so repeated appearances don't stack
			// handlers.
			HelpDesc.Focused += OnKeyboardPresent;
			HelpDesc.Unfocused += OnKeyboardNotPresent;
			HelpDesc.Focus();
		}

		override protected void OnDisappearing() {
			helpText = HelpDesc.Text;
			HelpDesc.Focused -= OnKeyboardPresent;
			HelpDesc.Unfocused -= OnKeyboardNotPresent;

			base.OnDisappearing();
		}

		
		
		void SendRequest(object obj) {
			var paramStr = "&alertId="+AlertId;
			// Saved before sending, so the draft survives a failed request.
			helpText = HelpDesc.Text;
			// Example: alertId 42 and text "a b" give "&desc=" plus the encoded text, followed by
			// "&alertId=42". The numeric id needs no encoding.
			BaseApp.ApiCall("AlertResponseText", "&desc=" + APICall.UrlEncode(helpText) + paramStr, true, true, this).DoNotAwait();
			
		}
	}
}
