/*
 * Lets the user pick the septic service location from the shared location list. The order's
 * current location is preselected each time the page appears, and the selection is written back to
 * the order.
 */
using Xamarin.Forms;



namespace ZendeTo
{
  public class RequestSepticLocationPage : BaseChooseLocationPage
  {

    SepticOrder activeOrder;

    public RequestSepticLocationPage() : base(Translation.GetText(Trx.Order_SelectSepticLoc)+":",
                                             Color.Blue,
                                             "icons8locationgreen30.png",
                                             null)
    {
      activeOrder = GenericOrder.ModifyingOrder ? SepticOrder.ActiveModifyOrderEntry : SepticOrder.ActiveOrderEntry;  
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();
      SelectLocation (activeOrder.Loc);
    }

    public override void BackClicked(object obj)
    {
      // Back stores the selection even if it is null and goes to the main page, so whatever was
      // chosen is kept.
      activeOrder.Loc = (Location)LocListView.SelectedItem;
      BaseApp.GotoMainPage ();
    }

    public override void NextClicked(object obj)
    {      
      // Next needs a selection. Without one it shows the prompt as an error and stays on this
      // page.
      if (LocListView.SelectedItem == null) {
        DisplayErrorAlert(Trx.Order_SelectSepticLoc).DoNotAwait();       
        return;
      }

      activeOrder.Loc = (Location)LocListView.SelectedItem;
      Logger.Log (LogLevel.Info, "Next Clicked");
      MainLink.GotoPage ("RequestSepticPictureSizePage");
    }

  }
}
