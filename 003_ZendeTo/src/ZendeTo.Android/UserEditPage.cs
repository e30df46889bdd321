/*
 * Shows one user's name, role switches, vehicle-size pickers, photos and server notes, and either
 * saves the edits or answers an admin alert. The constructor builds every cell and section; the
 * driver and septic switches insert or remove their size picker as the second row of their own
 * section. When an alert is passed, the role cells are disabled, the buttons become Decline and
 * Accept, and the alert's iParam1 may turn on one role switch. Notes load on a background task and
 * are added on the main thread. SaveUser copies the cell values into the user object, blocks the
 * interface, then calls the server off the main thread.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZendeTo
{
    public class UserEditPage : CustomContentDetailPage
    {
        /// <summary>
        /// Edited in place: SaveUser writes the cell values straight into this object, and nothing
        /// writes to it before that.
        /// </summary>
        private User user;

        private EntryCell FirstNameCell;
        private EntryCell LastNameCell;

        private SwitchCell DriverCell;
        private PickerCell DriverAutoTypeCell;
        private Picker DriverAutoTypePicker;

        private SwitchCell TaxiCell;
        private SwitchCell TowCell;

        private SwitchCell SepticCell;
        private PickerCell SepticAutoTypeCell;
        private Picker SepticAutoTypePicker;

        private SwitchCell PharmacyCell;
        private SwitchCell SellerCell;

        private TableSection AccessSection;
        private TableSection NotesSection;
        private TableSection DriverSection;
        private TableSection SepticSection;

        /// <summary>
        /// Null means plain edit mode; non-null means alert-response mode, which changes the button
        /// texts, disables the role cells and routes both buttons through the AlertResponse call.
        /// </summary>
        AdminAlert Alert;

		public UserEditPage(User u, AdminAlert alert=null)
        {
            TerminationMethod = PageTerminationMethod.ModalPop;
            user = u;
            menuType = alert == null ? MenuType.Master : MenuType.Alert;
            Alert = alert;
            FirstNameCell = new EntryCell { Label = "First Name", Text = u.FirstName };
            LastNameCell = new EntryCell { Label = "Last Name", Text = u.LastName };

            // Every role switch and picker cell gets IsEnabled=alert==null, so in alert mode they
            // are shown but read-only.
            DriverCell = new SwitchCell { Text = "Driver", On = u.IsDriver, IsEnabled=alert==null };
            DriverCell.OnChanged += DriverCell_OnChanged;

            var autoType = DeliveryOrder.GetSizeList();
            // The preselected size is found from the user's AutoSize; the septic picker below is
            // seeded from the same AutoSize value.
            DriverAutoTypePicker = new Picker() { ItemsSource = autoType, SelectedItem = DeliveryOrder.GetAutoType(autoType, u.AutoSize)};
            DriverAutoTypeCell = new PickerCell() { Label = Translation.GetText(Trx.Settings_AutoType), Picker = DriverAutoTypePicker, IsEnabled=alert==null };

            TaxiCell = new SwitchCell { Text = "Taxi", On = u.IsTaxi, IsEnabled=alert==null };

            TowCell = new SwitchCell { Text = "Tow", On = u.IsTow, IsEnabled=alert==null };

            SepticCell = new SwitchCell { Text = "Septic", On = u.IsSeptic, IsEnabled=alert==null };
            // Mirrors DriverCell_OnChanged. The lambda reads the SepticAutoTypePicker field when
            // it runs, so assigning that field a few lines later is enough.
            SepticCell.OnChanged += (sender, e) => {
                UpdateSepticAutoTypeCell(e.Value);
                if (e.Value)
                {
                    SepticAutoTypePicker.Focus();
                }
            };
            var sizeType = SepticOrder.GetSizeList();
            SepticAutoTypePicker = new Picker() { ItemsSource = sizeType, SelectedItem = SepticOrder.GetAutoType(sizeType, u.AutoSize) };
            SepticAutoTypeCell = new PickerCell() { Label = Translation.GetText(Trx.Settings_AutoType), Picker = SepticAutoTypePicker, IsEnabled=alert==null };

            PharmacyCell = new SwitchCell { Text = "Pharmacy", On = u.IsPharmacy, IsEnabled=alert==null };

            SellerCell = new SwitchCell { Text = "Seller", On = u.IsSeller, IsEnabled=alert==null };

            // The switch is added first so it sits at index 0, which lets the Update methods put
            // the picker at index 1 directly under it.
            DriverSection = new TableSection("");
            DriverSection.Add(DriverCell);
            SepticSection = new TableSection("");
            SepticSection.Add(SepticCell);
            AccessSection = new TableSection("Other");
            AccessSection.Add(TaxiCell);
            AccessSection.Add(TowCell);
            AccessSection.Add(PharmacyCell);
            AccessSection.Add(SellerCell);
            // Runs after the switches are in their sections, so a role that is already on shows
            // its picker when the page opens.
            UpdateDriverAutoTypeCell(u.IsDriver);
            UpdateSepticAutoTypeCell(u.IsSeptic);

            var autoImageRow = new ViewCell() { View = new StackLayout() { Orientation = StackOrientation.Horizontal, HeightRequest=100, Margin = new Thickness(20, 5, 5, 5), HorizontalOptions=LayoutOptions.FillAndExpand,
            Children = {
                new Label() { Text=Translation.GetText(Trx.General_AutoPicture), VerticalOptions=LayoutOptions.Center, HorizontalOptions=LayoutOptions.FillAndExpand },
                new RemoteImage(user.AutoImageId, 400, 600, false, "General") { HorizontalOptions=LayoutOptions.End }}}};
            var driverImageRow = new ViewCell() { View = new StackLayout() { Orientation = StackOrientation.Horizontal, HeightRequest=100, Margin = new Thickness(20, 5, 5, 5), HorizontalOptions=LayoutOptions.FillAndExpand,
            Children = {
                new Label() { Text=Translation.GetText(Trx.Signup_PictureDriver), VerticalOptions=LayoutOptions.Center, HorizontalOptions=LayoutOptions.FillAndExpand },
                new RemoteImage(user.AccountImageId, 400, 600, false, "General") { HorizontalOptions=LayoutOptions.End }}}};

            NotesSection = new TableSection("Notes");
            // The first section's header is built from the phone number and the balance in CFA,
            // for example "555  (1200 CFA)".
            var tv = new TableView() { Root = new TableRoot { new TableSection(u.Phone + "  (" + u.Balance + " CFA)") { FirstNameCell, LastNameCell }, DriverSection, SepticSection, AccessSection, new TableSection("Photos") { driverImageRow, autoImageRow }, NotesSection }, Intent=TableIntent.Settings, HasUnevenRows=true };
            // Cancel/Decline sits in column 0 and Save/Accept in column 1. In alert mode, Decline
            // sends Response=401 and closes the page only if msg_no is 200; otherwise it shows an
            // error and the page stays open.
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10),
                Children = 
                {
                    { new Button { Text=Translation.GetText(alert == null ? Trx.General_Cancel : Trx.General_Decline), BackgroundColor=Color.Red, TextColor=Color.White, Command=new Command(async ()=>{ if(alert==null) ClosePage(); else { JsonObj resp = await APICall.CallAndWaitAsync("AlertResponse", "&Response=401&alertId=" + Alert.Id); Device.BeginInvokeOnMainThread( async() => { if( resp.getInt("msg_no",0) == 200 ) { await BaseApp.UnblockInterface(); ClosePage(); } else await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest); });} }) }, 0, 0 },
                    { new Button { Text=Translation.GetText(alert == null ? Trx.General_Save : Trx.General_Accept), BackgroundColor=Color.Green, TextColor=Color.White, Command=new Command(SaveUser) }, 1, 0 }
                }
            };

            Content = new StackLayout { Children = { GetNavStack(), tv, grid }, Margin=new Thickness(0, 0, 0, DeviceDependent.BottomMargin) };

            // iParam1 values 1 to 4 turn on the driver, taxi, septic or tow switch. Turning on an
            // off driver or septic switch raises OnChanged, which inserts that picker. Any other
            // value leaves the switches as loaded.
            if(Alert!=null)
            {
                Logger.Log(LogLevel.Info, "Alert iparam1 = " + Alert.iParam1);
                switch(Alert.iParam1)
                {
                    case 1: DriverCell.On = true; break;
                    case 2: TaxiCell.On = true; break;
                    case 3: SepticCell.On = true; break;
                    case 4: TowCell.On = true; break;
                }
            }

            // The notes request runs off the UI thread, and the rows are added back on the main
            // thread. A reply whose msg_no is not 200 adds nothing, so the Notes section stays
            // empty.
            Task.Run(async () => {
                JsonObj json = await APICall.CallAndWaitAsync("GetUserNotes", "&id=" + u.Id);
                if (json.getInt("msg_no", 0) == 200)
                {
                    Logger.Log(LogLevel.Info, "Adding Notes");
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var list = json.getStringArray("notes");
                        foreach (var note in list)
                            NotesSection.Add(new ViewCell() { View = new Label
                            { Text = note, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode=LineBreakMode.WordWrap, Margin = new Thickness(20, 5, 5, 5) }});
                    });
                }
            });
        }

        /// <summary>
        /// Shows or hides the driver size picker to match the switch, and focuses the picker when
        /// the switch is turned on.
        /// </summary>
        void DriverCell_OnChanged(object sender, ToggledEventArgs e)
        {
            UpdateDriverAutoTypeCell(e.Value);
            if (e.Value)
            {
                DriverAutoTypePicker.Focus();
            }
        }

        /// <summary>
        /// Inserting at index 1 places the picker right after DriverCell. It relies on switch-on
        /// and switch-off alternating, so each insert is followed by a remove.
        /// </summary>
        void UpdateDriverAutoTypeCell(bool enabled)
        {
            if (enabled)
            {
                DriverSection.Insert(1, DriverAutoTypeCell);
            }
            else
            {
                DriverSection.Remove(DriverAutoTypeCell);
            }
        }

        /// <summary>
        /// Same show and hide rule as UpdateDriverAutoTypeCell, applied to the septic section.
        /// </summary>
        void UpdateSepticAutoTypeCell(bool enabled)
        {
            if (enabled)
            {
                SepticSection.Insert(1, SepticAutoTypeCell);
            }
            else
            {
                SepticSection.Remove(SepticAutoTypeCell);
            }
        }

		/// <summary>
		/// Bound as the Save/Accept command; the object parameter is unused.
		/// </summary>
		void SaveUser(object obj)
		{
			user.FirstName = FirstNameCell.Text;
			user.LastName = LastNameCell.Text;
			user.IsDriver = DriverCell.On;
			user.IsTow = TowCell.On;
            user.IsTaxi = TaxiCell.On;
            user.IsSeptic = SepticCell.On;
            user.IsSeller = SellerCell.On;
            user.IsPharmacy = PharmacyCell.On;
            // The driver size takes priority. If both driver and septic are on, AutoSize comes
            // from the driver picker. If neither is on, AutoSize keeps its old value.
            if (user.IsDriver)
            {
                var dat = (DeliveryAutoType)DriverAutoTypePicker.SelectedItem;
                user.AutoSize = dat.Size;
            }
            else if (user.IsSeptic)
            {
                var dat = (SepticAutoType)SepticAutoTypePicker.SelectedItem;
                user.AutoSize = dat.Size;
            }
            // The interface is blocked on the main thread before the network work is started as a
            // fire-and-forget task, so the user cannot press the buttons again during the call.
            Device.BeginInvokeOnMainThread(async () => {
                await BaseApp.BlockInterface();
                Task.Run(async () => {
                    // In edit mode, a successful save shows a confirmation and then closes the
                    // page. A failed save unblocks the interface and keeps the page open for
                    // another try.
                    if (Alert == null)
                    {
                        bool Saved = await user.SaveAsync();
                        Device.BeginInvokeOnMainThread(async () => { await BaseApp.UnblockInterface(); if (Saved) { await DisplayAlert("Success", "User Saved", "OK"); ClosePage(); } else await DisplayAlert("Error", "Unable to save", "OK"); });
                    }
                    else
                    {
                        // In alert mode this branch answers the alert with Response=200 instead of
                        // calling SaveAsync. The page closes only when msg_no is 200.
                        JsonObj resp = await APICall.CallAndWaitAsync("AlertResponse", "&Response=200&alertId=" + Alert.Id);
                        Device.BeginInvokeOnMainThread(async () => { await BaseApp.UnblockInterface(); if (resp.getInt("msg_no", 0) == 200) ClosePage(); else await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest); });
                    }
                }).DoNotAwait();
			});
		}
	}
}
