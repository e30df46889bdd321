/*
 * Shows a popup that asks for a star rating and reports the outcome through two callbacks: a
 * whole-star count on accept, or a cancel when the popup closes any other way. The constructor
 * builds one rating control and a template holding it, and ShowRating installs that template.
 * ShowError swaps in a message template whose OK button calls ShowRating again, so the same
 * control and its value come back. RateString separately turns a number into five star symbols.
 */
using System;
using Xamarin.Forms;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.SfRating.XForms;
using System.Net.Http;
using Newtonsoft.Json;

namespace ZendeTo
{
    public class RateView : SfPopupLayout
    {
        /// <summary>
        /// Created once and placed in every rendering of the template, so a value picked before an
        /// error screen is still there after OK.
        /// </summary>
        private SfRating rating;
        private DataTemplate templateView;
        private StackLayout popupContent;
        private Action<int> Accepted;
        private Action Cancelled;
        /// <summary>
        /// Set by AcceptClicked before closing, so the Closed handler can tell an accept from any
        /// other close.
        /// </summary>
        private bool ClosingDueToAccept = false;
        private string TitleString;

        public RateView(string title,Action<int> accepted, Action cancelled)
        {
            Accepted = accepted;
            Cancelled = cancelled;
            TitleString = title;


            Logger.Log(LogLevel.Info, "Creating Rating ...");
            rating = new SfRating
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 20, 10, 20),
            };

            Logger.Log(LogLevel.Info, "Creating Rating Popup Template ...");
            // The lambda runs whenever the popup renders this template, building a new layout
            // around the same rating control.
            templateView = new DataTemplate(() =>
            {
                popupContent = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White,
                    Children = {
                        rating,
                        new Button
                        {
                            BackgroundColor = Color.Blue,
                            TextColor = Color.White,
                            Text="Accept",
                            HorizontalOptions=LayoutOptions.Center,
                            FontAttributes = FontAttributes.Bold,
                            Padding = new Thickness(10),
                            FontSize = DeviceDependent.FontSize(20),
                            Command=new Command(AcceptClicked),
                            Margin =new Thickness(10)
                        }
                    }
                };

                return popupContent;
            });

            // The footer is hidden, so the Accept button and the header close button are the ways
            // to leave the popup.
            StaysOpen = true;
            PopupView.ShowFooter = false;
            ShowRating();
            // Any close not started by AcceptClicked, such as the header close button, reports a
            // cancel.
            Closed += (sender, e) => { if (!ClosingDueToAccept) Cancelled(); };
        }

        private void ShowRating()
        {
            Logger.Log(LogLevel.Info, "Showing Rating ...");
            PopupView.ContentTemplate = templateView;
            PopupView.HeaderTitle = TitleString;
            PopupView.ShowCloseButton = true;
        }

        void AcceptClicked(Object obj)
        {
            // Zero means no star was picked, so the error view replaces the content instead of
            // closing.
            if (rating.Value > 0)
            {
                // Math.Round rounds halves to even, so 3.5 gives 4 and 2.5 gives 2. The flag must
                // be set before IsOpen goes false, because closing raises Closed, which would
                // otherwise also call Cancelled.
                Accepted((int)Math.Round(rating.Value,0));
                ClosingDueToAccept = true;
                IsOpen = false;
            }
            else
            {
                ShowError("Rating must be at least one star.");
            }

        }

        void ShowError(String error)
        {
            DataTemplate templateError = new DataTemplate(() =>
            {
                StackLayout v = new StackLayout
                {
                    BackgroundColor = Color.White,
                    Children =
                    {
                        new Label
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                            Text=error,
                            FontSize = DeviceDependent.FontSize(20)
                        },
                        new Button
                        {
                            Text="OK",
                            BackgroundColor = Color.Blue,
                            TextColor = Color.White,
                            HorizontalOptions=LayoutOptions.Center,
                            FontAttributes = FontAttributes.Bold,
                            Padding = new Thickness(10),
                            Margin =new Thickness(10),
                            FontSize = DeviceDependent.FontSize(20),
                            Command=new Command(()=>ShowRating())
                        }
                    },
                };
                return v;
            });

            PopupView.ContentTemplate = templateError;
            PopupView.HeaderTitle = "Error";
            // With no close button, OK is the only way back to the rating view.
            PopupView.ShowCloseButton = false;
        }

        /// <summary>
        /// Filled stars come first, then empty ones up to five. For example, 3.6 rounds to 4 and
        /// gives four filled stars and one empty one, while negative input returns an empty string.
        /// </summary>
        public static string RateString(float stars)
        {
            if (stars < 0)
                return "";

            int iStars = (int)Math.Round(stars);
            int iHalf = 0;
            int iEmpty = 5 - iStars - iHalf;

            Logger.Log(LogLevel.Info, "Rating Stars " + stars + " [" + iStars + "," + iHalf + "," + iEmpty + "]");

            String retString = "";
            int iTotal = 0;

            for (int i = 0; i < iStars; i++)
            {
                retString += "★";
                iTotal++;
            }

            if (iHalf > 0)
            {
                retString += "⯫";
            }

            for (int i = 0; i < iEmpty; i++)
            {
                retString += "☆";
            }

            return retString;
        }
    }
}
