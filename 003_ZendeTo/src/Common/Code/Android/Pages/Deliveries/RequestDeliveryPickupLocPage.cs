/*
 * Lets the user pick the pickup location of a delivery order on a shared location-choosing page.
 * The constructor binds to either the order being modified or the new order entry, and the
 * selection is written back on Back, on Next and whenever the page disappears. Next requires a
 * selection, asks the server whether the location is covered, and only then opens the destination
 * page. Back and Next share one debounce key, so only one of them runs during a burst of taps.
 */
using ZendeTo.Mobile;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZendeTo
{
    public class RequestDeliveryPickupLocPage : BaseChooseLocationPage
    {
        DeliveryOrder activeDeliveryOrder = null;

        public RequestDeliveryPickupLocPage():base(Translation.GetText(Trx.Location_SelectPickupLoc) + ":", Color.Blue, "icons8locationblue30.png", null)
        {
            // The same order object is also handed to the base page, so both work on one entry;
            // when an existing order is being modified, going back is disabled.
            activeDeliveryOrder = GenericOrder.ModifyingOrder ? DeliveryOrder.ActiveModifyOrderEntry: DeliveryOrder.ActiveOrderEntry;
            activeOrderEntry = activeDeliveryOrder;

            if (GenericOrder.ModifyingOrder)
            {
                BackButton.IsEnabled = false;
            }
        }

        protected override void OnAppearing()
        {
            
            activeDeliveryOrder.CurrentRequestStep = "RequestDeliveryPickupLocPage";
            base.OnAppearing();
            SelectLocation(activeDeliveryOrder.FromLoc);
            // A location picked from the map is also marked selected after the list selection is
            // restored.
            if(activeDeliveryOrder.FromLoc != null && activeDeliveryOrder.FromLoc.locationType == LocationType.ChooseFromMap)
            {
                activeDeliveryOrder.FromLoc.SetIsSelected(true);
            }
        }

        public override void BackClicked(object obj)
        {
            if (!EventDebouncer.ShouldExecute("RequestDeliveryPickupLocBackNext"))
            { 
                return;
            }
            activeDeliveryOrder.FromLoc = (Location)LocListView.SelectedItem;
            ClosePage("MainPage");
        }
        protected override void OnDisappearing()
        {
            // Runs after Back and Next as well, so the last list selection always reaches the
            // order.
            activeDeliveryOrder.ModifyFromLoc((Location)LocListView.SelectedItem);
            base.OnDisappearing();
        }

        public override void NextClicked(object obj)
        {
            if (!EventDebouncer.ShouldExecute("RequestDeliveryPickupLocBackNext"))
            {
                return;
            }
            if (((Location)LocListView.SelectedItem) == null)
            {
                DisplayAlert(Translation.GetText(Trx.General_Error), Translation.GetText(Trx.Location_SelectPickupLoc) + ".", Translation.GetText(Trx.General_OK));
                return;
            }
            activeDeliveryOrder.FromLoc = (Location)LocListView.SelectedItem;
            // Blocks the interface on the main thread, runs the server call on a background task
            // that is not awaited, then returns to the main thread for alerts and navigation.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await BaseApp.BlockInterface();
                OtherExtensions.DoNotAwait(Task.Run(async () =>
                {
                    JsonObj json = await APICall.CallAndWaitAsync("IsLocationCovered", "&type=" + (int)OrderType.Delivery + activeDeliveryOrder.FromLoc.GetUrlParams(""),true);
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Only a 200 reply with covered explicitly false stops the user; missing
                        // fields default to 0 and true, so a reply like {"msg_no":500} lets them
                        // continue.
                        if(json.getInt("msg_no",0) == 200 && !json.getBoolean("covered", true))
                        {
                            await BaseApp.UnblockInterface();
                            await DisplayErrorAlert(Trx.Location_LocationNotCovered);
                        }
                        else
                        {
                            // When the pickup equals the current destination, the destination is
                            // cleared so a different one must be chosen.
                            if ( activeDeliveryOrder.FromLoc.SameLocation(activeDeliveryOrder.Loc))
                            {
                                activeDeliveryOrder.Loc = null;
                            }

                            Logger.Log(LogLevel.Info, "Next Clicked");
                            ClosePage("RequestDeliveryDestLocPage");
                            await BaseApp.UnblockInterface();
                        }
                        
                    });
                }));
            });
        }
    }
}
