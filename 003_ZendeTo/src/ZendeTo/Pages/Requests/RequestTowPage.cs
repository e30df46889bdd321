/*
 * Single-form tow request built on the generic request page. It sets up two location questions and
 * one image question, then creates and submits a TowOrder from the answers.
 */
using System;
using System.Collections;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Maps;

using Plugin.Media;
using Plugin.Media.Abstractions;

namespace ZendeTo
{
    public class RequestTowPage : BaseRequestPage
    {
        public RequestTowPage()
        {
            // No text entries are needed for a tow, so the first list stays empty.
            var entries = new ArrayList();

            var locations = new ArrayList();
            locations.Add(new RequestLocation { Pfx = "Car Location", Question = "What is the location of the car?" });
            locations.Add(new RequestLocation { Pfx = "Tow Destination", Question = "Destination of Car Towing?" });

            var images = new ArrayList();
            images.Add(new RequestImage { Question = "Please provide a picture of your car." });

            Init(entries, locations, images);
        }

        public override async Task HandleConfirmClickedAsync()
        {
            var order = new TowOrder();
            // Locations[0] and Locations[1] follow the order the locations were added in the
            // constructor: the car location first, then the destination.
            order.FromLoc = ((RequestLocation)Locations[0]).Loc;
            order.Loc = ((RequestLocation)Locations[1]).Loc;
            order.ImageStream = ((RequestImage)Images[0]).ImageStream;

            var success = await order.SubmitOrderAsync("");

            if (success)
            {
                // The order is added to the shared list only after the submit reports success.
                GenericOrder.All.Add(order);

                BaseApp.GotoMainPage();
            }
            else
            {
                await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);
            }
        }
    }
}
