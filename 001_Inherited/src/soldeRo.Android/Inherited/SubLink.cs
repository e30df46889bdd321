/*
 * A button that shows the given name and, when tapped, pushes a new settings page onto the detail
 * page's navigation stack.
 */
using Xamarin.Forms;
using ZendeTo;

namespace soldeRo
{
    public class SubLink : Button
    {
        public SubLink(string name)
        {
            Text = name;

            Command = new Command((o) =>
            {
                BaseApp.MasterDetailPage.Detail.Navigation.PushAsync(new SettingsPage());
            });
        }
    }
}
