/*
 * Shows the given URL in a web view that fills the page, with a close button laid over it. The
 * page is set to leave by modal pop, and the button's command closes it.
 */
using Xamarin.Forms;

namespace ZendeTo
{
    public class PromoPage : CustomContentDetailPage
    {
        string Url = "";

        public PromoPage(string url)
        {
            Url = url;

            menuType = MenuType.Back;
            TerminationMethod = PageTerminationMethod.ModalPop;

            WebView browser = new VFWebView
            {
                Source = url,
            };

            // Both children sit in cell 0,0, so the button, added after the web view, is drawn on
            // top of it and anchored top-right.
            Grid rootGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    { browser, 0, 0 },
                    {
                        new Button
                        {
                            // The button's top margin adds DeviceDependent.TopMargin to 10, so a
                            // TopMargin of 20 places it 30 units down. Its half-transparent white
                            // background lets the page show through underneath.
                            Text = "  X  ",
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions = LayoutOptions.Start,
                            Margin = new Thickness(0, 10 + DeviceDependent.TopMargin, 10, 0),
                            BackgroundColor = Color.FromRgba(255, 255, 255, 0.5),
                            TextColor = Color.Black,
                            FontSize = DeviceDependent.FontSize(30),
                            FontAttributes = FontAttributes.Bold,
                            Command = new Command(() =>
                            {
                                ClosePage("");
                            }),
                        }, 0, 0
                    },
                },
            };

            Content = rootGrid;
        }
    }
}
