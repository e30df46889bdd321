/*
 * Package weight in kilograms is entered here on a numeric keypad. The constructor picks the order
 * being edited in the same way as the photo page and seeds the typed text from the order's stored
 * Weight. ButtonPressed edits that text one key at a time, parses it back into the order's Weight
 * after each key and mirrors it in WeightLabel. Back returns to the weight category page and Next
 * goes on to the photo page.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZendeTo
{
    public class RequestDeliveryWeightNumPage : BaseOrderRequestPage
    {
        Button BackButton;
        Button NextButton;
        DeliveryOrder activeDeliveryOrder;
        Label WeightLabel;
        /// <summary>
        /// The weight exactly as typed. It is kept apart from the numeric Weight so that text the
        /// number cannot show, such as a trailing "." after "2.", stays on screen.
        /// </summary>
        string sWeight;

        public RequestDeliveryWeightNumPage() : base(true)
        {
            activeDeliveryOrder = GenericOrder.ModifyingOrder ? DeliveryOrder.ActiveModifyOrderEntry : DeliveryOrder.ActiveOrderEntry;
            activeOrderEntry = activeDeliveryOrder;
            // The invariant culture makes the decimal separator ".", matching the keypad's "." key
            // and the parse in ButtonPressed. For example, a Weight of 2.5 becomes "2.5", and 0
            // becomes "0".
            sWeight = activeDeliveryOrder.Weight.ToString(CultureInfo.InvariantCulture);

            string caption = Translation.GetText(Trx.Delivery_WhatPackageWeight);
            string imageFile = "icons8weight30.png";
            BackButton = new Button
            {
                Text = "  « " + Translation.GetText(Trx.General_Back) + "  ",
                BackgroundColor = Color.Orange,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = DeviceDependent.FontSize(18),
                Margin = new Thickness(0, 0, 10, 0),
                Command = new Command(BackClicked)
            };
            NextButton = new Button
            {
                Text = "  " + Translation.GetText(Trx.General_Next) + " »  ",
                BackgroundColor = Color.Blue,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = DeviceDependent.FontSize(18),
                Margin = new Thickness(10, 0, 0, 0),
                Command = new Command(NextClicked)
            };
            WeightLabel = new Label() { Text = sWeight + " kg", TextColor = Color.White, FontSize = DeviceDependent.FontSize(25), HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, DeviceDependent.proportionalHeight(20)) };
            
            var p = DeviceDependent.proportionalWidth(20);
            // A 4×3 grid: digits 1 to 9 fill rows 0 to 2, and row 3 holds ".", "0" and "C".
            var NumPad = new Grid() { HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(p, 0, p, 0) };
            NumPad.Children.Add(NumPadButton("1"), 0, 0);
            NumPad.Children.Add(NumPadButton("2"), 1, 0);
            NumPad.Children.Add(NumPadButton("3"), 2, 0);
            NumPad.Children.Add(NumPadButton("4"), 0, 1);
            NumPad.Children.Add(NumPadButton("5"), 1, 1);
            NumPad.Children.Add(NumPadButton("6"), 2, 1);
            NumPad.Children.Add(NumPadButton("7"), 0, 2);
            NumPad.Children.Add(NumPadButton("8"), 1, 2);
            NumPad.Children.Add(NumPadButton("9"), 2, 2);
            NumPad.Children.Add(NumPadButton("."), 0, 3);
            NumPad.Children.Add(NumPadButton("0"), 1, 3);
            NumPad.Children.Add(NumPadButton("C"), 2, 3);

            var btnStack = new Grid() { HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(5, 0, 5, DeviceDependent.BottomMargin) };
            btnStack.Children.Add(BackButton, 0, 0);
            btnStack.Children.Add(NextButton, 1, 0);

            /// root ///
            Content = new StackLayout
            {
                Children = {
                    GetNavStack(),
                    new StackLayout{
                        Children={
                            new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Margin = new Thickness(10, 5, 10, 5),
			                    Children = {
                                    new Image{ Source = imageFile },
				                    new Label{Text = caption, TextColor = Color.White, FontSize = DeviceDependent.FontSize(24) }
			                    }
                            }
                        }
                    },
                    new StackLayout {
                        Children = {
                            new StackLayout {
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                Children = {
                                    WeightLabel,
                                    NumPad
                                }
                            }
                        },
                        VerticalOptions = LayoutOptions.FillAndExpand
                    },
                    btnStack
                }
            };
        }

        public void BackClicked(object obj)
        {
            if (!EventDebouncer.ShouldExecute("RequestDeliveryWeightNumBackNext")) return;
            ClosePage("RequestDeliveryWeightCatPage");
        }
        /// <summary>
        /// Moves on to the photo step whatever weight was entered, including 0.
        /// </summary>
        public void NextClicked(object obj)
        {
            if (!EventDebouncer.ShouldExecute("RequestDeliveryWeightNumBackNext")) return;
            ClosePage("RequestDeliveryPhotoChoosePage");
        }
        
        /// <summary>
        /// Builds one keypad key. "C" is drawn orange with white text, and every other key is white
        /// with blue text.
        /// </summary>
        Button NumPadButton(string text)
        {
            var color = (text == "C") ? Color.Orange : Color.White;
            var text_color = (text == "C") ? Color.White : Color.Blue;
            var btn = new Button
            {
                Text = text,
                BackgroundColor = color,
                TextColor = text_color,
                FontSize = DeviceDependent.FontSize(24),
                FontAttributes = FontAttributes.Bold,
                Padding = new Thickness(DeviceDependent.proportionalWidth(25)),
                Command = new Command(() => { ButtonPressed(text); })
            };
            return btn;
        }

        void ButtonPressed(string s)
        {
            if( s == "C")
            {
                // "C" resets both the typed text and the stored weight to zero.
                sWeight = "0";
                activeDeliveryOrder.Weight = 0;
            }
            else
            {
                // A second decimal point is ignored, so "1.5" followed by "." stays "1.5".
                if (s == "." && sWeight.Contains(".")) return;
                // A lone "0" is replaced by a digit but kept before ".". For example, "0" then "7"
                // gives "7", and "0" then "." gives "0.". A seeded value such as "12" followed by
                // "3" gives "123".
                if (sWeight == "0" && s != ".")
                    sWeight = s;
                else
                    sWeight = sWeight + s;
                
                // The out argument writes the parsed value straight into the order's Weight field
                // after every key press, so the order follows the typed text.
                double.TryParse(sWeight, NumberStyles.Float, CultureInfo.InvariantCulture, out activeDeliveryOrder.Weight);
            }
            WeightLabel.Text = sWeight + " kg";
        }

        protected override void OnAppearing()
        {
            activeDeliveryOrder.CurrentRequestStep = nameof(RequestDeliveryWeightCatPage);
            base.OnAppearing();
        }
    }
}
