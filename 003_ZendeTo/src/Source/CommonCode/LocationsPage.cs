/*
 * Lists the user's places from Location.MyLocations by name, and the + button adds one. Adding
 * picks a place and asks for a name. It then saves the place to the backend, and only after that
 * adds it to the local list and re-sorts it. Tapping a row opens an action sheet to show the place
 * on a pin map, share it, or delete it after confirmation through the DeleteLocation backend call.
 * Both backend calls run with the interface blocked.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZendeTo
{
    /// <summary>
    /// The user's saved places (Location.MyLocations): add one (current position, map or place search), show, share or delete one.
    /// </summary>
    public class LocationsPage : CustomContentDetailPage
    {
        ListView LocListView;

        public LocationsPage()
        {
            menuType = MenuType.MainMenu;

            LocListView = new ListView
            {
                ItemsSource = Location.MyLocations,
                ItemTemplate = new DataTemplate(() =>
                {
                    Label txtLabel = new Label
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(DeviceDependent.proportionalWidth(10), 0, 0, 0)
                    };
                    // Each row shows its Location's name member; on Android rows get black text,
                    // and the list gets the table background below.
                    txtLabel.SetBinding(Label.TextProperty, "name");
                    if (DeviceDependent.IsAndroid())
                    {
                        txtLabel.TextColor = Color.Black;
                    }
                    return new ViewCell { View = txtLabel };
                })
            };
            if (DeviceDependent.IsAndroid())
            {
                LocListView.BackgroundColor = DeviceDependent.TableBackgroundColor;
            }
            LocListView.ItemTapped += LocListView_ItemTapped;

            Content = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, DeviceDependent.BottomMargin),
                Children =
                {
                    GetNavStack(),
                    new Label
                    {
                        Text = Translation.GetText(Trx.Menu_Places),
                        TextColor = Color.White,
                        FontSize = DeviceDependent.FontSize(24),
                        HorizontalOptions = LayoutOptions.Center
                    },
                    LocListView,
                    new Button
                    {
                        Text = "  +  ",
                        BackgroundColor = Color.Green,
                        TextColor = Color.White,
                        FontAttributes = FontAttributes.Bold,
                        FontSize = DeviceDependent.FontSize(20),
                        HorizontalOptions = LayoutOptions.Center,
                        Command = new Command(AddClicked)
                    }
                }
            };
        }

        void AddClicked(object obj)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // A null choice from SelectLocation ends the add with no change.
                Location chosen = await Location.SelectLocation(Translation.GetText(Trx.Location_HowToSelectLoc) + "?", this, false);
                if (chosen == null)
                    return;

                // The chosen place's name is the suggested text; null means cancel, and an empty
                // answer falls back to that name.
                string name = await TextInputCancellableView.OpenInputAlertDialog(Translation.GetText(Trx.Location_WhatsNameOfLoc) + "?", chosen.name, Trx.General_Save, Trx.General_Cancel);
                if (name == null)
                    return;
                if (name == "")
                    name = chosen.name;

                // A new Location is built from the name and the chosen position, so the picked
                // object itself is not stored.
                Location loc = new Location(name, chosen.position);
                await BaseApp.BlockInterface();
                // The place is saved to the backend first; the local list changes only when that
                // succeeds, and is then re-sorted so the new place lands in order.
                bool saveOk = await loc.SaveLocationAsync();
                await BaseApp.UnblockInterface();
                if (saveOk)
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

        void LocListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Location loc = e.Item as Location;
            // Clearing the selection removes the row highlight after each tap.
            LocListView.SelectedItem = null;
            // Tapped items that are not a Location are ignored.
            if (loc == null)
                return;

            Device.BeginInvokeOnMainThread(async () =>
            {
                string action = await DisplayActionSheet(loc.name, Translation.GetText(Trx.General_Cancel), null,
                    Translation.GetText(Trx.Location_ShowLocOnMap), Translation.GetText(Trx.Location_ShareLoc), Translation.GetText(Trx.General_Delete));

                // The sheet returns the chosen button's text, so each branch compares it with the
                // same translated string; Cancel or a dismissed sheet matches none and does
                // nothing.
                if (action == Translation.GetText(Trx.Location_ShowLocOnMap))
                {
                    // PinLocation.PinLocations is shared, so it is emptied first and the map page
                    // then shows only this place.
                    PinLocation.PinLocations.Clear();
                    PinLocation.PinLocations.Add(new PinLocation(loc.position, loc.name));
                    await BaseApp.ShowModalPage(new PinLocationPage(0, PinLocationPageType.MyPlaces, loc), true);
                }
                else if (action == Translation.GetText(Trx.Location_ShareLoc))
                {
                    await BaseApp.ShowModalPage(new ShareLocationPage(loc, Translation.GetText(Trx.Location_ShareLoc)), true);
                }
                else if (action == Translation.GetText(Trx.General_Delete))
                {
                    await DeleteLocationAsync(loc);
                }
            });
        }

        async Task DeleteLocationAsync(Location loc)
        {
            // Nothing is deleted unless the user confirms.
            bool confirmed = await DisplayAlert(Translation.GetText(Trx.General_Confirm), Translation.GetText(Trx.Location_ConfirmDelete) + "?",
                Translation.GetText(Trx.General_Yes), Translation.GetText(Trx.General_No));
            if (!confirmed)
                return;

            await BaseApp.BlockInterface();
            JsonObj json = await APICall.CallAndWaitAsync("DeleteLocation", "&locid=" + loc.id, true);
            await BaseApp.UnblockInterface();
            // The place leaves the local list only on msg_no 200; a missing msg_no reads as 0 and
            // shows an error instead.
            if (json.getInt("msg_no", 0) == 200)
            {
                Location.removeLocation(loc);
            }
            else
            {
                await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);
            }
        }
    }
}
