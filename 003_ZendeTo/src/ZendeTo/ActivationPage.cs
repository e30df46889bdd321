/*
 * Runs phone-number activation in two steps: the user picks a country and number to request a
 * code, then types the received code to validate it. Both requests go through APICall, and their
 * results come back as MessagingCenter messages that the constructor subscribes to. Static fields
 * keep the number, code, country and whether a code was sent, so the controls that OnAppearing
 * builds again each time start from the last state, and OnDisappearing saves it back. Buttons are
 * disabled while a request is pending and enabled again by the response handlers. A successful
 * validation stores the returned key and starts the app.
 */
using System;
using Xamarin.Forms;
using ZendeTo;
using System.Globalization;

namespace ZendeTo
{
	public class ActivationPage : ContentPage
	{
		Entry Phone, Code;
		Picker countryPicker;
		/// <summary>
		/// Per-instance guard so that BlockInterface and UnblockInterface only act on a real change
		/// of state.
		/// </summary>
		bool interfaceBlocked = false;
		/// <summary>
		/// Static so the typed number survives a page being recreated; written by Handle_SendCode
		/// and OnDisappearing, read back in OnAppearing.
		/// </summary>
		static string PhoneNum = "";
		static string CodeVal = "";
		/// <summary>
		/// Once true, OnAppearing opens straight on the code-entry screen instead of the phone
		/// screen.
		/// </summary>
		static bool CodeSent = false;
		static Country SelectedCountry = Country.DefaultCountry;
		Button SendButton, VerifyButton;
		public ActivationPage()
		{
			BackgroundColor = Color.Black;

			// MessagingCenter calls this on the sender's thread, which is why both response
			// handlers marshal their UI work to the main thread.
			MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseSendActivationCode", (APICall sender, JsonObj arg) => {
				Console.WriteLine("Message Received");
				this.SendActivationCodeResponse(arg);


			});
			MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseValidateActivationCode", (APICall sender, JsonObj arg) => {
				Console.WriteLine("Message Received");
				this.ValidateActivationCodeResponse(arg);
			});
			Logger.Log(LogLevel.Info, "Create: " + (SelectedCountry == null ? "Selected country is null" : "Selected country is " + SelectedCountry.ToString()) + ", Phone:" + PhoneNum);
			// French is chosen when the UI culture is French or the device locale country is SN;
			// otherwise English. The choice is also sent as idLanguage in Handle_SendCode.
			Translation.SelectedLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpper() == "FR" ||
				DependencyService.Get<IAppVersion>().DeviceLocaleCountry.ToUpper() == "SN"
			? Language.Francais : Language.English;
		}
		private void SendActivationCodeResponse(JsonObj result)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				UnblockInterface();
				int msg_no;
				// A response with no msg_no reads as 0 and falls through to the generic error
				// branch.
				msg_no = result.getInt("msg_no", 0);
				if (msg_no == 200)
				{
                    // Set before the screen switch so that a later OnAppearing restores the code
                    // screen, not the phone screen.
                    CodeSent = true;
                    ShowCodeScreen();
					Console.WriteLine("Received Message 1");
						Console.WriteLine("Received Message 2");
				}
				else if (msg_no == 407)
				{
					Logger.Log(LogLevel.Info, "Not Authorized");
					DisplayAlert(Translation.GetText(Trx.General_Error), Translation.GetText(Trx.AppActivation_PhoneNotAuthorizedForApp), Translation.GetText(Trx.General_OK)).DoNotAwait();
				}
				else if (msg_no == 486)
				{
					Logger.Log(LogLevel.Info, "unable to send code");
					DisplayAlert(Translation.GetText(Trx.General_Error), Translation.GetText(Trx.AppActivation_UnableToSendCode), Translation.GetText(Trx.General_OK)).DoNotAwait();
				}
				else if (msg_no == 487)
				{
					Logger.Log(LogLevel.Info, "Area not covered");
					DisplayAlert(Translation.GetText(Trx.General_Error), Translation.GetText(Trx.AppActivation_AreaNotCovered), Translation.GetText(Trx.General_OK)).DoNotAwait();
				}
				else if (msg_no == 488)
				{
					Logger.Log(LogLevel.Info, "Invalid Phone");
					DisplayAlert(Translation.GetText(Trx.General_Error), Translation.GetText(Trx.AppActivation_CheckPhoneNumber), Translation.GetText(Trx.General_OK)).DoNotAwait();
				}
				else
				{
					DisplayAlert(Translation.GetText(Trx.General_Error), Translation.GetText(Trx.Error_UnableToCompleteRequest), Translation.GetText(Trx.General_OK)).DoNotAwait();
					Logger.Log(LogLevel.Info, "Error in response.");
				}
			});
		}

        /// <summary>
        /// Reuses the Code entry made in OnAppearing, so it only works after OnAppearing has run;
        /// the send-code controls are dropped from Content but SendButton keeps its reference.
        /// </summary>
        private void ShowCodeScreen()
        {
            VerifyButton = new Button
            {
                Text = "  " + Translation.GetText(Trx.AppActivation_BtnVerifyCode) + "  ",
                Margin = new Thickness(0, 20, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.GreenYellow,
                Command = new Command(() => { this.Handle_VerifyCode(); })
            };
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Children =
                    {

                            new Label {Text = Translation.GetText(Trx.AppActivation_EnterCode), TextColor = Color.White, HorizontalOptions = LayoutOptions.Center },
                        Code, VerifyButton

                    }
            };
            Code.Focus();
        }
		/// <summary>
		/// Only msg_no 200 counts as success: the authkey is saved as the password, then settings
		/// are saved and tokens registered before StartApp(true). Any other value, including a
		/// missing one (0), shows the invalid-code alert.
		/// </summary>
		private void ValidateActivationCodeResponse(JsonObj result)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				UnblockInterface();
				int msg_no;
				msg_no = result.getInt("msg_no", 0);

				if (msg_no == 200)
				{
					Console.WriteLine("Validation Passed");
					AccountInfo.password = result.getString("authkey", "");
					AccountInfo.saveSettings();
					AccountInfo.RegisterTokens();
					AccountInfo.printInfo();
					BaseApp.SharedInstance.StartApp(true);
				}
				else
				{
					DisplayAlert(Translation.GetText(Trx.General_Error), Translation.GetText(Trx.AppActivation_InvalidCode), Translation.GetText(Trx.General_OK)).DoNotAwait();
					Console.WriteLine("Validation Failed");

				}

			});
		}
		/// <summary>
		/// Requires a selected country; without one it alerts and returns before blocking the
		/// interface or calling the API.
		/// </summary>
		public void Handle_SendCode()
		{
			PhoneNum = Phone.Text;
			Country selectedItem = countryPicker.SelectedItem as Country;
			if (selectedItem == null)
			{
				DisplayAlert(Translation.GetText(Trx.General_Error), Translation.GetText(Trx.AppActivation_SelectCountry), Translation.GetText(Trx.General_OK)).DoNotAwait(); ;
				return;
			}

			// Always "0", passed as the development flag in the query string.
			string development = "0";
			string countrycode = selectedItem.dialCode;
			Console.WriteLine("Country Code " + countrycode);
			// The sanitized number goes into AccountInfo.phone, while the query string itself
			// carries only the country id, language number and development flag.
			AccountInfo.phone = PhoneNum.SanitizePhone(countrycode);
			Logger.Log(LogLevel.Info, "Phone set to " + PhoneNum + ", " + PhoneNum.SanitizePhone(countrycode));
			// Blocked before the call so repeated taps do nothing until a response handler
			// unblocks.
			BlockInterface();
			APICall.Call("SendActivationCode",
			"&idCountry=" + selectedItem.Id + "&idLanguage=" + (int)Translation.SelectedLanguage + "&development=" + development, true, null);
		}
		/// <summary>
		/// Rebuilds AccountInfo.phone from the saved PhoneNum and the picker's current dial code,
		/// then sends the typed code.
		/// </summary>
		private void Handle_VerifyCode()
		{

			Country selectedItem = countryPicker.SelectedItem as Country;
			string countrycode = selectedItem.dialCode;
			AccountInfo.phone = PhoneNum.SanitizePhone(countrycode);
			BlockInterface();
			APICall.Call("ValidateActivationCode", "&code=" + Code.Text, true, null);
		}
		/// <summary>
		/// Every control is created again on each appearance, because OnDisappearing sets Content
		/// to null; the picker and entries are filled from the static fields.
		/// </summary>
		protected override void OnAppearing()
		{

			Logger.Log(LogLevel.Info, "Appearing: " + (SelectedCountry == null ? "Selected country is null" : "Selected country is " + SelectedCountry.ToString()) + ", Phone: " + PhoneNum);
			countryPicker = new Picker
			{
				HorizontalOptions = LayoutOptions.Center,
				BackgroundColor = Color.White,
				ItemsSource = Country.All,
				SelectedItem = SelectedCountry,

			};
			base.OnAppearing();
			Phone = new Entry
			{
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = 200,
				Keyboard = Keyboard.Telephone,
				Text = PhoneNum,
				BackgroundColor = Color.White
			};
			Code = new Entry
			{
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = 200,
				Keyboard = Keyboard.Numeric,
				Text = CodeVal,
				BackgroundColor = Color.White
			};
			if (CodeSent)
			{
				ShowCodeScreen();
			}
			else
			{
				SendButton = new Button
				{
					Text = "  " + Translation.GetText(Trx.AppActivation_BtnSendCode) + "  ",
					Margin = new Thickness(0, 20, 0, 0),
					HorizontalOptions = LayoutOptions.Center,
					BackgroundColor = Color.GreenYellow,
					Command = new Command(() => { this.Handle_SendCode(); })
				};
				Content = new StackLayout
				{
					VerticalOptions = LayoutOptions.Center,
					Children =
					{

						new Label {Text = Translation.GetText(Trx.AppActivation_EnterPhone) + "?", TextColor = Color.White, HorizontalOptions = LayoutOptions.Center },
						countryPicker, Phone,SendButton

					}
				};

				Phone.Focus();
			}



		}
		/// <summary>
		/// Saves the picker choice and current text into the static fields before Content is
		/// cleared, so numbers that were typed but never sent are kept too.
		/// </summary>
		protected override void OnDisappearing()
		{
			SelectedCountry = (Country)countryPicker.SelectedItem;
			Logger.Log(LogLevel.Info, "Disappearing: Phone: " + PhoneNum);
			PhoneNum = Phone.Text;
			Logger.Log(LogLevel.Info, "Disappearing: Phone: " + PhoneNum);
			CodeVal = Code.Text;
			Content = null;
			base.OnDisappearing();
		}
		/// <summary>
		/// Buttons that do not exist yet stay null and are skipped.
		/// </summary>
		public void BlockInterface()
		{
			if (interfaceBlocked == false)
			{
				Logger.Log(LogLevel.Info, "Blocking Interface");
				if (SendButton != null)
					SendButton.IsEnabled = false;
				if (VerifyButton != null)
					VerifyButton.IsEnabled = false;
				interfaceBlocked = true;
				Logger.Log(LogLevel.Info, "Interface Blocked");
			}
		}
		public void UnblockInterface()
		{
			Logger.Log(LogLevel.Info, "Checking if need to UnBlock Interface");
			if (interfaceBlocked == true)
			{
				Logger.Log(LogLevel.Info, "UnBlocking Interface");
				if (SendButton != null)
					SendButton.IsEnabled = true;
				if (VerifyButton != null)
					VerifyButton.IsEnabled = true;
				interfaceBlocked = false;
			}
		}


	}
}
