/*
 * Navigation page whose bar always uses white text on black.
 */
using Xamarin.Forms;

namespace ZendeTo
{
    public class BaseNavigationPage : NavigationPage
    {
        public BaseNavigationPage(Page page) : base(page)
        {
            BarBackgroundColor = Color.Black;
            BarTextColor = Color.White;
        }
    }
}
