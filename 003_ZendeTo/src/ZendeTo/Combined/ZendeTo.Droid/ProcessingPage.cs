/*
 * Shows a full-screen black page with white text while work is running. The parameterless
 * constructor stacks a pulsing busy indicator above a translated processing label, and the string
 * constructor shows only the given text. A static flag is set when the page appears and cleared
 * when it disappears, so other code can check whether a processing page is on screen.
 */
using Xamarin.Forms;

namespace ZendeTo
{
    public class ProcessingPage : ContentPage
    {
        /// <summary>
        /// Shared by every instance, so it holds the state of whichever page last appeared or
        /// disappeared.
        /// </summary>
        public static bool IsShown;

        Label Message;

        public ProcessingPage()
        {
            var indicator = new Syncfusion.SfBusyIndicator.XForms.SfBusyIndicator()
            {
                AnimationType = Syncfusion.SfBusyIndicator.XForms.AnimationTypes.HorizontalPulsingBox,
            };
            // The text is white so it shows on the black background set below.
            Message = new Label() { Text = Translation.GetText(Trx.General_Processing) + " ...", TextColor = Color.White };
            Message.HorizontalOptions = LayoutOptions.CenterAndExpand;
            Message.VerticalOptions = LayoutOptions.CenterAndExpand;

            var layout = new StackLayout();
            layout.VerticalOptions = LayoutOptions.CenterAndExpand;
            layout.HorizontalOptions = LayoutOptions.CenterAndExpand;
            layout.Children.Add (indicator);
            layout.Children.Add(Message);
            Content = layout;
            BackgroundColor = Color.Black;
        }

        /// <summary>
        /// This variant has no busy indicator: the label alone becomes the page content.
        /// </summary>
        public ProcessingPage(string msg)
        {
            Message = new Label() { Text = msg, TextColor = Color.White };
            Message.HorizontalOptions = LayoutOptions.CenterAndExpand;
            Message.VerticalOptions = LayoutOptions.CenterAndExpand;
            Content = Message;
            BackgroundColor = Color.Black;
        }



        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsShown = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            IsShown = false;   
        }
    }
}
