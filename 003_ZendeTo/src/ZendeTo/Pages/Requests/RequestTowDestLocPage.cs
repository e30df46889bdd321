/*
 * Destination step of the tow flow. It reads and writes the Loc of the shared active tow order,
 * and goes back to the pickup page or on to the photo page.
 */
using Xamarin.Forms;

namespace ZendeTo
{
    public class RequestTowDestLocPage : BaseChooseLocationPage
    {
        TowOrder activeTowOrder;
        public RequestTowDestLocPage() : base($"{Translation.GetText(Trx.Tow_SelectDest)}:", Color.Green, "icons8locationgreen30.png")
        {
            activeTowOrder = GenericOrder.ModifyingOrder ? TowOrder.ActiveModifyOrderEntry : TowOrder.ActiveOrderEntry;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The stored destination is preselected each time the page appears, so returning from
            // later steps shows the earlier choice.
            SelectLocation(activeTowOrder.Loc);

        }
        public override void BackClicked(object obj)
        {
            // Back saves the current selection without checking it, so a null selection clears the
            // stored destination.
            activeTowOrder.Loc = (Location)LocListView.SelectedItem;
            MainLink.GotoPage("RequestTowPickupLocPage");
        }
        public override void NextClicked(object obj)
        {
            // Next requires a selection; Back does not.
            if (LocListView.SelectedItem == null)
            {
                DisplayErrorAlert(Trx.Tow_SelectDest).DoNotAwait(); return;
            }
            activeTowOrder.Loc = (Location)LocListView.SelectedItem;
            MainLink.GotoPage("RequestTowPhotoChoosePage");
        }

    }
}
