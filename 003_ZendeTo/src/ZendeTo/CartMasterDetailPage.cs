/*
 * A master-detail page with a cart button in its toolbar. Tapping the button puts a navigation
 * page holding a new shopping cart page into the app-wide master-detail page's detail, then closes
 * the master pane.
 */
using Xamarin.Forms;

namespace ZendeTo
{
    public class CartMasterDetailPage : MasterDetailPage
    {
        public ToolbarItem Cart;

        public CartMasterDetailPage ()
        {
            Cart = new ToolbarItem
            {
                Icon = "icons8sellstockfilled50.png",
                Command = new Command(ShowCart),
            };
            BackgroundColor = Color.Black;
            ToolbarItems.Add(Cart);
            IsGestureEnabled = false;
        }

        public void ShowCart()
        {
            BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new ShoppingCartPage());
            BaseApp.MasterDetailPage.IsPresented = false;
        }
    }
}
