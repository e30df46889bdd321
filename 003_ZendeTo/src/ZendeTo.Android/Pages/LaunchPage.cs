/*
 * Builds a white page that centres an image above a black text message, and tracks in a static
 * flag whether such a page is currently on screen.
 */
using Xamarin.Forms;

namespace ZendeTo
{
    public class LaunchPage : ContentPage
    {
        /// <summary>
        /// One flag shared by all instances: each page that appears or disappears overwrites it, so
        /// it reflects only the latest event.
        /// </summary>
        public static bool IsShown = false;

        public LaunchPage(string imageName, string msg)
        {
            
            StackLayout workingStack = new StackLayout() { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Children =
                { 
                    new Image() { Source = imageName, Margin = 30 },
                    new Label() { Text = msg, TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Margin = 10 }
                }
            };

            
            Content = workingStack;
            
            BackgroundColor = Color.White;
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
