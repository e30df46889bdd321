using Xamarin.Forms;



namespace ZendeTo
{
  public class RequestSepticLocationPage : BaseChooseLocationPage
  {

    SepticOrder activeDeliveryOrder;

    public RequestSepticLocationPage() : base(Translation.GetText(Trx.Order_SelectSepticLoc)+":",
                                             Color.Blue,
                                             "icons8locationgreen30.png",
                                             null)
    {
      activeDeliveryOrder = GenericOrder.ModifyingOrder ? SepticOrder.ActiveModifyOrderEntry : SepticOrder.ActiveOrderEntry;  
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();
      SelectLocation (activeDeliveryOrder.Loc);
    }

    public override void BackClicked(object obj)
    {
      activeDeliveryOrder.Loc = (Location)LocListView.SelectedItem;
      BaseApp.GotoMainPage ();
    }

    public override void NextClicked(object obj)
    {      
      if (LocListView.SelectedItem == null) {
        DisplayErrorAlert(Trx.Order_SelectSepticLoc).DoNotAwait();       
        return;
      }

      activeDeliveryOrder.Loc = (Location)LocListView.SelectedItem;
      Logger.Log (LogLevel.Info, "Next Clicked");
      MainLink.GotoPage ("RequestSepticPictureSizePage");
    }

  }
}
