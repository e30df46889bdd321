/*
 * Shows a map centred on LocationTracking.CurrentPosition with a pin there, plus Share and Save
 * buttons. While the page is visible, OnLocationChanged is registered with LocationTracking; it
 * moves the pin and recentres the map on each new position. Share opens ShareLocationPage for the
 * current position. Save asks for a name, saves the place to the backend and then adds it to the
 * sorted local list.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ZendeTo
{
    /// <summary>
    /// The device's current position on a map, to share with a phone or to save as a place.
    /// </summary>
    public class MyLocationPage : CustomContentDetailPage
    {
        Map map;
        Pin MyPin;

        public MyLocationPage()
        {
            menuType = MenuType.MainMenu;

            map = new Map
            {
                IsShowingUser = true,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            MyPin = new Pin
            {
                Label = Translation.GetText(Trx.Location_CurrentLocation),
                Position = LocationTracking.CurrentPosition,
                Type = PinType.Place
            };
            map.Pins.Add(MyPin);
            // The visible region is a 1 mile radius around the position, both here and on each
            // update.
            map.MoveToRegion(MapSpan.FromCenterAndRadius(LocationTracking.CurrentPosition, Distance.FromMiles(1)));

            Content = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, DeviceDependent.BottomMargin),
                Children =
                {
                    GetNavStack(),
                    map,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.Center,
                        Children =
                        {
                            new Button { Text = "  " + Translation.GetText(Trx.Location_ShareCurrentLoc) + "  ", BackgroundColor = Color.Green, TextColor = Color.White, Command = new Command(ShareClicked) },
                            new Button { Text = "  " + Translation.GetText(Trx.General_Save) + "  ", BackgroundColor = Color.Blue, TextColor = Color.White, Command = new Command(SaveClicked) }
                        }
                    }
                }
            };
        }

        void OnLocationChanged(object sender, Position pos)
        {
            // Position updates are marshalled to the main thread before the pin and map are
            // touched.
            Device.BeginInvokeOnMainThread(() =>
            {
                MyPin.Position = pos;
                map.MoveToRegion(MapSpan.FromCenterAndRadius(pos, Distance.FromMiles(1)));
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Registered on appearing and removed on disappearing, so updates reach the page only
            // while it is shown and each appearance is paired with one removal.
            LocationTracking.AddLocationMonitor(OnLocationChanged);
        }

        protected override void OnDisappearing()
        {
            LocationTracking.RemoveLocationMonitor(OnLocationChanged);
            base.OnDisappearing();
        }

        void ShareClicked(object obj)
        {
            // Uses the tracked position at tap time, which may differ from the pin until the next
            // update arrives.
            Location loc = new Location(Translation.GetText(Trx.Location_CurrentLocation), LocationTracking.CurrentPosition);
            // The modal page is shown without awaiting, so the button handler returns at once.
            BaseApp.ShowModalPage(new ShareLocationPage(loc, Translation.GetText(Trx.Location_ShareCurrentLoc)), true).DoNotAwait();
        }

        void SaveClicked(object obj)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                string name = await TextInputCancellableView.OpenInputAlertDialog(Translation.GetText(Trx.Location_WhatsNameOfLoc) + "?", null, Trx.General_Save, Trx.General_Cancel);
                // Null means the dialog was cancelled; unlike the places list, an empty name is an
                // error here because there is no default name.
                if (name == null)
                    return;
                if (name == "")
                {
                    await DisplayErrorAlert(Trx.Error_CantBeBlank);
                    return;
                }
                Location loc = new Location(name, LocationTracking.CurrentPosition);
                // The local list gets the place only after the backend save succeeds, and is then
                // re-sorted.
                if (await loc.SaveLocationAsync())
                {
                    Location.addLocation(loc);
                    Location.SortLocations();
                    await DisplaySuccessAlert(Trx.Location_LocationSaved);
                }
                else
                {
                    await DisplayErrorAlert(Trx.Location_UnableToSaveLoc);
                }
            });
        }
    }
}
