using Xamarin.Forms;

namespace ZendeTo
{
    public class RequestTowDestLocPage : BaseChooseLocationPage
    {
        TowOrder activeDeliveryOrder;
        public RequestTowDestLocPage() : base($"{Translation.GetText(Trx.Tow_SelectDest)}:", Color.Green, "icons8locationgreen30.png")
        {
            activeDeliveryOrder = GenericOrder.ModifyingOrder ? TowOrder.ActiveModifyOrderEntry : TowOrder.ActiveOrderEntry;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SelectLocation(activeDeliveryOrder.Loc);

        }
        public override void BackClicked(object obj)
        {
            activeDeliveryOrder.Loc = (Location)LocListView.SelectedItem;
            MainLink.GotoPage("RequestTowPickupLocPage");
        }
        public override void NextClicked(object obj)
        {
            if (LocListView.SelectedItem == null)
            {
                DisplayErrorAlert(Trx.Tow_SelectDest).DoNotAwait(); return;
            }
            activeDeliveryOrder.Loc = (Location)LocListView.SelectedItem;
            MainLink.GotoPage("RequestTowPhotoChoosePage");
        }

    }
}
