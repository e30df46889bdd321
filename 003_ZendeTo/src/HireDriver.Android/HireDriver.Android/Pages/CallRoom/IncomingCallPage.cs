using Xamarin.Forms;
using Xamarin.Forms.Maps;
using System;
using System.Net.Http;

namespace ZendeTo
{
	public class IncomingCallPage : CustomContentDetailPage
	{
		public Grid BottomStack;
		public Button RedButton;
		public Button GreenButton;

		NotifcationState state;

		Button speakerButton;
		Button muteButton;

		bool speaker;
		bool mute;

		String RequestTitle = "Request";

		BaseActiveCall ActiveCall;

		public IncomingCallPage(String title, PageTerminationMethod terminate, BaseActiveCall activeCall)
		{
			ActiveCall = activeCall;

			Logger.Log(LogLevel.Debug, "Incoming Call: Title=" + title);

			MessagingCenter.Subscribe<BaseActiveCall, string>(this, "CallStatus", handleCallStatus);
	
			TerminationMethod = terminate;

			RequestTitle = title;

			double deviceWidth = DependencyService.Get<IAppVersion>().DeviceWidth;

			Console.WriteLine("Device Width=" + deviceWidth);

			BackgroundColor = Color.Black;

			GreenButton = new Button
			{
				Text = "  " + Translation.GetText(Trx.Call_Answer) + "  ",
				BackgroundColor = Color.Green,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				FontSize = DeviceDependent.FontSize(18),
				Command = new Command(GreenClicked)
			};

			RedButton = new Button
			{
				Text = "  " + Translation.GetText(Trx.General_Decline) + "  ",
				BackgroundColor = Color.Red,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				FontSize = DeviceDependent.FontSize(18),
				Command = new Command(RedClicked)
			};

			BottomStack = new Grid
            {
				HorizontalOptions = LayoutOptions.Center,
				Margin = new Thickness(10, 20, 10, DeviceDependent.BottomMargin+30),
                ColumnSpacing = 20
            };

            BottomStack.Children.Add(GreenButton, 0, 0);
			BottomStack.Children.Add(RedButton, 1, 0);

            StackLayout rowStack = new StackLayout
			{
				Children = {	
                        new Label
						{
							Text=RequestTitle,
							TextColor=Color.White,
							FontSize=32,
							HorizontalOptions = LayoutOptions.Center,
							VerticalOptions = LayoutOptions.FillAndExpand,
                            VerticalTextAlignment = TextAlignment.Center,
							Margin=new Thickness(0,30,0,40)
						},BottomStack
				},
			};

			Content = rowStack;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			LocationTracking.AddLocationMonitor(OnLocationChanged);
			if (state != NotifcationState.Initial)
				return;

			speakerButton = new Button
			{
				Text = "  " + Translation.GetText(Trx.Call_Speaker) + "  ",
				TextColor = Color.White,
				BackgroundColor = Color.Black,
				BorderColor = Color.CadetBlue,
				BorderWidth = 3,
				FontSize = DeviceDependent.FontSize(18),
				Command = new Command(speakerPressed)
			};

			muteButton = new Button
			{
				Text = "    " + Translation.GetText(Trx.Call_Mute) + "    ",
				TextColor = Color.White,
				BorderColor = Color.Red,
				BorderWidth = 3,
				FontSize = DeviceDependent.FontSize(18),
				Command = new Command(mutePressed)
			};

			DependencyService.Get<IAudioService>().PlayRing();
		}

		void OnLocationChanged(object sender, Position e)
		{

		}

		protected override void OnDisappearing()
		{
			LocationTracking.RemoveLocationMonitor(OnLocationChanged);
			base.OnDisappearing();
		}

		public void GreenClicked(Object obj)
		{
			if (state == NotifcationState.Initial)
			{
				Logger.Log(LogLevel.Info, "Green Clicked, Answering Call");

				Device.BeginInvokeOnMainThread(() =>
				{
					handleAnswer();

					ActiveCall.AnswerCall((bool successful) =>
					{
					});
				});
			}
		}

		public void RedClicked(Object obj)
		{
			if (state == NotifcationState.Answered)
			{
                BaseCallManager.EndCall(ActiveCall, false);
			}
			else
			{
                BaseCallManager.EndCall(ActiveCall, false);
                DependencyService.Get<IAudioService>().StopRing();
			}

			ClosePage();
		}

		public void handleCallStatus(BaseActiveCall call, string status)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				Logger.Log(LogLevel.Debug, "Call Status: " + status);

				if (status == "Answered")
				{
					handleAnswer();
				}

				if (status == "Failed" || status == "Ended")
				{
					ClosePage();

					DependencyService.Get<IAudioService>().StopRing();
				}
			});
		}

		void handleAnswer()
		{
			Logger.Log(LogLevel.Info, "Handling Answer");

			DependencyService.Get<IAudioService>().StopRing();

			GreenButton.Text = "  " + Translation.GetText(Trx.General_Accept) + "  ";

			RedButton.Text = "  " + Translation.GetText(Trx.Call_Hangup) + "  ";

			state = NotifcationState.Answered;

			BottomStack.Children.Clear();

			BottomStack.Children.Add(speakerButton, 0, 0);

			BottomStack.Children.Add(RedButton, 1, 0);

			BottomStack.Children.Add(muteButton, 2, 0);

			Logger.Log(LogLevel.Info, "Stopping Audio");
		}

		void speakerPressed(Object obj)
		{
			speaker = !speaker;

			ActiveCall.SetSpeakerPhone(speaker);

			speakerButton.BackgroundColor = speaker ? Color.CadetBlue : Color.Black;
		}

		void mutePressed(Object obj)
		{
			mute = !mute;

			ActiveCall.MuteCall(mute);

			muteButton.BackgroundColor = mute ? Color.Red : Color.Black;
		}

		public override void CleanupPage()
		{
			MessagingCenter.Unsubscribe<BaseActiveCall, string>(this, "CallStatus");
			base.CleanupPage();
		}
	}
}
