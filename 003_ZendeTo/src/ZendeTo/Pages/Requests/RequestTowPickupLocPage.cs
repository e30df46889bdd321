/*
 * First step of the tow flow. It keeps the pickup location in FromLoc on the shared active tow
 * order; Back returns to the main page and Next goes on to the destination page.
 */
using System;
using Xamarin.Forms;
namespace ZendeTo
{
    public class RequestTowPickupLocPage : BaseChooseLocationPage
    {
        TowOrder activeTowOrder;
        public RequestTowPickupLocPage() : base($"{Translation.GetText(Trx.Tow_SelectPickupLoc)}:", Color.Blue, "icons8locationblue30.png")
        {
            activeTowOrder = GenericOrder.ModifyingOrder ? TowOrder.ActiveModifyOrderEntry : TowOrder.ActiveOrderEntry;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The stored pickup location is preselected on each appearance, so the previous choice
            // survives navigation back from later steps.
            SelectLocation(activeTowOrder.FromLoc);
        }
        public override void BackClicked(Object obj)
        {
            // Leaving to the main page still saves the current selection, which may be null, onto
            // the shared order.
            activeTowOrder.FromLoc = (Location)LocListView.SelectedItem;
            BaseApp.GotoMainPage();
        }
        public override void NextClicked(Object obj)
        {
            // Next is blocked until a location is selected; the alert reuses the prompt text.
            if (LocListView.SelectedItem == null)
            {
                DisplayErrorAlert(Trx.Tow_SelectPickupLoc).DoNotAwait(); return;
            }
            activeTowOrder.FromLoc = (Location)LocListView.SelectedItem;
            Logger.Log(LogLevel.Info, "Next Clicked");
            MainLink.GotoPage("RequestTowDestLocPage");
        }
    }
}
