/*
 * Single-form septic request built on the generic request page. It asks for the well size and the
 * tank location, then submits a SepticOrder and records it in the shared list on success.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ZendeTo
{
    public class SepticRequestPageOld : BaseRequestPage
    {
        public SepticRequestPageOld()
        {
            var entries = new ArrayList();

            // Entries[0] and Locations[0] used in HandleConfirmClickedAsync refer to this entry
            // and the location below, the only ones added.
            entries.Add(new RequestEntry { Pfx = "Well Size (m³)", Question = "How many cubic meters is your septic well?" });

            var locations = new ArrayList();
            locations.Add(new RequestLocation { Pfx = "Location", Question = "What is the location of your septic tank?" });

            var images = new ArrayList();

            Init(entries, locations, images);
        }

        public override async Task HandleConfirmClickedAsync()
        {
            var order = new SepticOrder();
            order.Loc = ((RequestLocation)Locations[0]).Loc;
            // The entry text is parsed with double.Parse, so a value such as "12.5" becomes
            // WellSize 12.5.
            order.WellSize = double.Parse(((RequestEntry)Entries[0]).UIEntry.Text);

            var success = await order.SubmitOrderAsync("");

            if (success)
            {
                GenericOrder.All.Add(order);

                BaseApp.GotoMainPage();
            }
            else
            {
                // This page shows a fixed English message on failure, where the other request
                // pages use a translated one.
                await DisplayAlert("Failed", "Request Failed. Please try again.", "OK");
            }
        }

    }
}
