/*
 * Builds a page that shows the given address in a web view, placed below the navigation controls
 * from GetNavStack.
 */
using Android.Provider;
using Xamarin.Forms;

namespace ZendeTo
{
    public class AircraftPage : CustomContentDetailPage
    {

        public AircraftPage(string url)
        {
            menuType = MenuType.MainMenu;
            
            // Web View
            var wv = new VFWebView();
            wv.Source = url;


            // Grid
            Grid g = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            g.Children.Add(wv, 0, 0);


            StackLayout sl = new StackLayout();
            // The navigation controls are added before the grid so that they sit above the web
            // view in the vertical stack.
            sl.Children.Add(GetNavStack());
            sl.Children.Add(g);
            Content = sl;
        }


    }
}
