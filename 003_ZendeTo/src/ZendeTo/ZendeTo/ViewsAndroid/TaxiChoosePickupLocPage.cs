/*
 * Lets the user pick the taxi pickup location. It defaults to CurrentLoc when the order has none,
 * preselects the stored location whenever the page appears, and writes the selection back to the
 * order on Back and Next.
 */
using Rg.Plugins.Popup.Services;
using ZendeTo;
using Xamarin.Forms;


namespace ZendeTo
{
  public class TaxiChoosePickupLocPage : BaseChooseLocationPage
  {
    TaxiOrder activeOrder;   

    public TaxiChoosePickupLocPage() : base(Translation.GetText(Trx.Taxi_SelectTaxiPickupLoc)+":",
      Color.Blue,
      "icons8locationblue30.png",      
      null)
    {
      activeOrder = GenericOrder.ModifyingOrder ? TaxiOrder.ActiveModifyOrderEntry : TaxiOrder.ActiveOrderEntry;

      // The default is set only when no pickup location exists, so an earlier choice survives when
      // the order is being modified.
      if (activeOrder.PickupLocation == null)
      {
        activeOrder.PickupLocation = CurrentLoc;  
      }

    }

    protected override void OnAppearing()
    {
      base.OnAppearing();      
      SelectLocation (activeOrder.PickupLocation);
    }

    public override void BackClicked(object obj)
    {
      // Back stores the current selection, even if it is null, and then closes the page.
      activeOrder.PickupLocation = (Location)LocListView.SelectedItem;
      ClosePage ();
    }

    public override void NextClicked(object obj)
    {      
      if (LocListView.SelectedItem == null) {
        DisplayErrorAlert(Trx.Taxi_SelectTaxiPickupLoc).DoNotAwait();       
        return;
      }

      activeOrder.PickupLocation = (Location)LocListView.SelectedItem;
      Logger.Log (LogLevel.Info, "Next Clicked");
      // Closes this page and names TaxiChooseRideTypePage as the next step.
      ClosePage ("TaxiChooseRideTypePage");  
    }

  }
}
