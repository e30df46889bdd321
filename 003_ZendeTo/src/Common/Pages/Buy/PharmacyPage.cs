/*
 * Collects one delivery location and one prescription picture through the base request page, then
 * on confirm builds a pharmacy order from them and submits it. Success records the order and
 * returns to the main page; failure shows an alert.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZendeTo
{
    public class PharmacyPage : BaseRequestPage
    {
        public PharmacyPage()
        {
			ArrayList Views = new ArrayList();

            ArrayList Locations = new ArrayList();
            Locations.Add(new RequestLocation() { Pfx = "Deliver To", Question = "Where will the medication be delivered to?" });
            
            ArrayList Images = new ArrayList();
            Images.Add(new RequestImage { Question = "Please provide a picture of the prescription." });

            Init(Views, Locations, Images);
        }

        async public override Task HandleConfirmClickedAsync()
        {
            var order = new PharmacyOrder();
            order.Loc = ((RequestLocation)Locations[0]).Loc;
            order.ImageStream = ((RequestImage)Images[0]).ImageStream;
            bool ret = await order.SubmitOrderAsync("");
            if (ret)
            {
                // On failure nothing is recorded and the page stays open, so the user can confirm
                // again.
                GenericOrder.All.Add(order);
                BaseApp.GotoMainPage();
            }
            else
                await DisplayAlert("Failed", "Request Failed. Please try again.", "OK");
        }
    }
}
