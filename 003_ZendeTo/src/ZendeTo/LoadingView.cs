/*
 * Builds a centered, running spinner with a white translated loading caption below it, which a
 * page can use as its content while data is being fetched.
 */
using Xamarin.Forms;

namespace ZendeTo
{
    /// <summary>
    /// What a page shows while its content is being fetched.
    /// </summary>
    public class LoadingView : StackLayout
    {
        public LoadingView()
        {
            VerticalOptions = LayoutOptions.CenterAndExpand;
            HorizontalOptions = LayoutOptions.Center;

            Children.Add(new ActivityIndicator { IsRunning = true, Color = Color.White });
            Children.Add(new Label
            {
                Text = Translation.GetText(Trx.General_Loading),
                TextColor = Color.White,
                FontSize = DeviceDependent.FontSize(18),
                HorizontalOptions = LayoutOptions.Center
            });
        }
    }
}
