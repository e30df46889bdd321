/*
 * An image button that, when tapped, shows the given text on the supplied page in a translated
 * Help alert with an OK button.
 */
using System;
using Xamarin.Forms;

namespace ZendeTo
{
    public class HelpButton : VFImageButton
    {
        public HelpButton(Page page, String text)
        {
            Source = "icons8help30.png";
            Command = new Command(() =>
           {
               page.DisplayAlert(Translation.GetText(Trx.General_Help), text, Translation.GetText(Trx.General_OK));
           });
            VerticalOptions = LayoutOptions.Center;
        }

    }
}
