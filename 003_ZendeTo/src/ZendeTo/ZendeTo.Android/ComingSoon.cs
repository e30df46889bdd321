/*
 * Builds a placeholder page set to the main-menu type. The base page's navigation strip from
 * GetNavStack sits on top, and a large white translated coming-soon caption is centered vertically
 * in the space below it.
 */
using Xamarin.Forms;

namespace ZendeTo
{
    /// <summary>
    /// Shown for links whose page the app does not have yet.
    /// </summary>
    public class ComingSoon : CustomContentDetailPage
    {
        public ComingSoon()
        {
            menuType = MenuType.MainMenu;

            Content = new StackLayout
            {
                Children =
                {
                    GetNavStack(),
                    new Label
                    {
                        Text = Translation.GetText(Trx.General_ComingSoon),
                        TextColor = Color.White,
                        FontSize = DeviceDependent.FontSize(30),
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    }
                }
            };
        }
    }
}
