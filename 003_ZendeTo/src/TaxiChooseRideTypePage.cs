/*
 * Lets the user choose a ride type for the current taxi order, either a new order or one being
 * modified, and then moves on to the taxi page. The two large option buttons each write their
 * choice into the order's rideType and then try to advance at once. Next will not advance while
 * rideType is still None. The chosen button is marked by painting it white, and switching choices
 * first repaints the old button in its own color from ButtonColor, so the highlight always follows
 * activeOrder.rideType.
 */
using Xamarin.Forms;

namespace ZendeTo
{
	public class TaxiChooseRideTypePage : BaseOrderRequestPage
	{
		private Button BackButton;
        private Button NextButton;
		private Button Btn1;
        private Button Btn2;

		/// <summary>
		/// Holds the order whose rideType this page reads and writes. It is picked once in the
		/// constructor from GenericOrder.ModifyingOrder, so if that flag changes after the page is
		/// built, the page still uses the earlier order.
		/// </summary>
		private TaxiOrder activeOrder;

		public TaxiChooseRideTypePage() : base(true)
		{
			TerminationMethod = PageTerminationMethod.None;

			string sLabelTop = Translation.GetText(Trx.Taxi_SelectRideType) + ":";
			string picture = "icons8size30.png";

			activeOrder = (GenericOrder.ModifyingOrder) ? TaxiOrder.ActiveModifyOrderEntry : TaxiOrder.ActiveOrderEntry;

			Btn1 = new Button()
			{
				Text = Translation.GetText(Trx.Taxi_Private),
				Image = (FileImageSource) "singleridertaxi100.png",
				BackgroundColor = ButtonColor(RideType.Private),
				FontSize = DeviceDependent.FontSize(24),
				Command = new Command(() => { SelectButton(1); NextClicked(null); }),
				Padding = new Thickness(20),
			};

			Btn2 = new Button()
			{
				Text = Translation.GetText(Trx.Taxi_RideShare),
				Image = (FileImageSource) "carpooltaxi100.png",
				BackgroundColor = ButtonColor(RideType.Rideshare),
				FontSize = DeviceDependent.FontSize(24),
				Command = new Command(() => { SelectButton(2); NextClicked(null); }),
				Padding = new Thickness(20),
			};

			BackButton = new Button()
			{
				Text = "  « " + Translation.GetText(Trx.General_Back) + "  ",
				BackgroundColor = Color.Orange,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				FontSize = DeviceDependent.FontSize(18),
				Margin = new Thickness(0, 0, 10, 0),
				Command = new Command(BackClicked)
			};

			NextButton = new Button()
			{
				Text = "  " + Translation.GetText(Trx.General_Next) + " »  ",
				BackgroundColor = Color.Blue,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				FontSize = DeviceDependent.FontSize(18),
				Margin = new Thickness(10, 0, 0, 0),
				Command = new Command(NextClicked)
			};
            
			Grid NavButtons = new Grid()
			{
				HorizontalOptions = LayoutOptions.Center,
				Margin = new Thickness(5, 0, 5, DeviceDependent.BottomMargin),
				Children =
				{
					{ BackButton, 0, 0 },
					{ NextButton, 1, 0 }
				}
			};

			Content = new StackLayout()
			{
				Children =
				{
					GetNavStack(),
					new StackLayout()
					{
						Orientation = StackOrientation.Horizontal,
						Margin = new Thickness(10, 5, 10, 5),
						Children =
						{
							new Image() { Source = picture },
							new Label() { Text = sLabelTop, TextColor = Color.White, FontSize = DeviceDependent.FontSize(24) },
						}
					},
					new ScrollView()
					{
						Orientation = ScrollOrientation.Vertical,
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Content = new StackLayout()
						{
							VerticalOptions = LayoutOptions.FillAndExpand,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							Children =
							{
								Btn1, 
								Btn2,
							}
						}
					},
					NavButtons
				}
			};

			// This runs last because it needs Btn1 and Btn2 to exist. If the order already has
			// Private or Rideshare, that button shows white when the page opens.
			HighlightSelection();
		}

		public void BackClicked(object obj)
		{
			// Closes this page with the same remaining arguments as the forward path in
			// NextClicked, differing only in the page name.
			ClosePage("RequestDeliveryDestLocPage", null, false, 1);
		}

		public void NextClicked(object obj)
		{
			// Without a chosen type, the user gets an alert and stays on the page. The alert is
			// started without awaiting it.
			if (activeOrder.rideType == RideType.None)
			{
				this.DisplayErrorAlert(Trx.Taxi_SelectRideType).DoNotAwait();
				return;
			}

			ClosePage("TaxiPage", null, false, 1);
		}

		public void SelectButton(int btn)
		{
			// The old button has to be repainted before rideType is overwritten, because
			// UnHighlightSelection finds both the button and its color through the current
			// rideType. When rideType is None, that lookup would find no button, so the call is
			// skipped.
			if (activeOrder.rideType != RideType.None)
			{
				UnHighlightSelection();
			}

			// The cast assumes that the numbers the buttons pass, 1 for Btn1 and 2 for Btn2, are
			// the RideType values that GetRideTypeButton maps back to Private and Rideshare.
			activeOrder.rideType = (RideType) btn;

			HighlightSelection();
		}

		public void HighlightSelection()
		{
			Logger.Log(LogLevel.Info, "Selected Size is " + activeOrder.rideType);
			Button button = GetRideTypeButton();
			if (button != null)
			{
				button.BackgroundColor = Color.White;
			}
		}

		public void UnHighlightSelection()
		{
			Logger.Log(LogLevel.Info, "UnSelected Size is " + activeOrder.rideType);
			Button button = GetRideTypeButton();
			if (button != null)
			{
				button.BackgroundColor = ButtonColor(activeOrder.rideType);
			}
		}

		/// <summary>
		/// Returns the button for the current rideType. For None or any other value it returns
		/// null, and both highlight methods then paint nothing.
		/// </summary>
		public Button GetRideTypeButton()
		{
			switch (activeOrder.rideType)
			{
				case RideType.Private:
					return Btn1;
				case RideType.Rideshare:
					return Btn2;
				default:
					return null;
			}

		}

		/// <summary>
		/// Gives the resting, unselected color of each option. For example, Private is 00FFFF and
		/// Rideshare is 00DDFF, and any other type falls back to blue.
		/// </summary>
		public Color ButtonColor(RideType type)
		{
			switch (type)
			{
				case RideType.Private:
					return Color.FromHex("00FFFF");
				case RideType.Rideshare:
					return Color.FromHex("00DDFF");
				default:
					return Color.Blue;
			}

		}

	}
}
