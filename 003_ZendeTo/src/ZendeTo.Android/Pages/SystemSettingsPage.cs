/*
 * Shows and edits system-wide settings. On appearing, it shows a loading label, fetches
 * "GetSystemSettings" on a background task, then on the main thread builds a table from a picker
 * and entry cells and fills them from the response's "general" object. The cells are fields
 * created once in the constructor, so the same instances appear in the table and are read back by
 * Save. Save blocks the interface and sends the cell texts to "SetSystemSetting" off the UI
 * thread. It then unblocks on the main thread and either closes the page or shows an error.
 */
using System;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using System.Threading.Tasks;

namespace ZendeTo
{
    public class SystemSettingsPage : CustomContentDetailPage
    {
        /// <summary>
        /// Its items are the strings "1" to "120", so SelectedItem is a string both when loaded and
        /// when sent.
        /// </summary>
        Picker locationRefreshRatePicker;            
        /// <summary>
        /// The entry cells live in fields so that the table built in OnAppearing and the body built
        /// in Save use the same instances.
        /// </summary>
        EntryCell DeliveryDriverOfferTimeEntry;
        EntryCell AirDistanceFactorEntry, MinToll1, MinToll2, MinToll3, MaxToll1, MaxToll2, MaxToll3;

        public SystemSettingsPage()
        {
            TerminationMethod = PageTerminationMethod.GotoMainPage;


            locationRefreshRatePicker = new Picker();
            // The items are strings, so a loaded number must go through ToString to match one; for
            // example, 30 selects "30".
            for (int i = 1; i <= 120; i++)
                locationRefreshRatePicker.Items.Add(i.ToString());

            DeliveryDriverOfferTimeEntry = new EntryCell { Label = "Delivery Driver Offer Time (Seconds)" };
            AirDistanceFactorEntry = new EntryCell { Label = "Air Distance Factor", HorizontalTextAlignment = TextAlignment.End };

            MinToll1 = new EntryCell { Label = "Min Toll (Scooter)", HorizontalTextAlignment = TextAlignment.End };
            MinToll2 = new EntryCell { Label = "Min Toll (TucTuc)", HorizontalTextAlignment = TextAlignment.End };
            MinToll3 = new EntryCell { Label = "Min Toll (Van)", HorizontalTextAlignment = TextAlignment.End };
            MaxToll1 = new EntryCell { Label = "Max Toll (Scooter)", HorizontalTextAlignment = TextAlignment.End };
            MaxToll2 = new EntryCell { Label = "Max Toll (TucTuc)", HorizontalTextAlignment = TextAlignment.End };
            MaxToll3 = new EntryCell { Label = "Max Toll (Van)", HorizontalTextAlignment = TextAlignment.End };
        }
       

        /// <summary>
        /// The object parameter lets Save be passed to new Command(Save); its value is never read.
        /// </summary>
        void Save(object obj)
        {
                          

            // BlockInterface is awaited on the main thread, so the interface is blocked before the
            // request starts.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await BaseApp.BlockInterface();

                // The request runs off the UI thread, and the outer lambda returns once this task
                // is started.
                Task.Run(async () =>
                {
                    // Every part begins with "&", so the body does too; values go in as typed,
                    // e.g. picker "30" and offer "15" give
                    // "&LocRefreshRate=30&DeliveryDriverOffer=15…".
                    string body = "&LocRefreshRate=" + locationRefreshRatePicker.SelectedItem;
                    body += "&DeliveryDriverOffer=" + DeliveryDriverOfferTimeEntry.Text;
                    body += "&MinToll1=" + MinToll1.Text;
                    body += "&MinToll2=" + MinToll2.Text;
                    body += "&MinToll3=" + MinToll3.Text;
                    body += "&MaxToll1=" + MaxToll1.Text;
                    body += "&MaxToll2=" + MaxToll2.Text;
                    body += "&MaxToll3=" + MaxToll3.Text;
                    body += "&AirDistanceFactor=" + AirDistanceFactorEntry.Text;


                    var json = await APICall.CallAndWaitAsync("SetSystemSetting", body);

                    // The result is handled back on the main thread, and UnblockInterface runs
                    // before the outcome is checked, so the interface is released on success and
                    // failure alike.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await BaseApp.UnblockInterface();

                        // Only msg_no 200 closes the page; any other value keeps the page open so
                        // the edits can be retried.
                        if (json.getInt("msg_no") == 200)
                            ClosePage();
                        else
                            await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);

                    });

                }).DoNotAwait();
            });                        
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A placeholder with the nav bar and loading text is shown at once, so the page is not
            // empty while the request is pending.
            StackLayout workingStack = new StackLayout();
            workingStack.Margin = new Thickness(0, 0, 0, DeviceDependent.BottomMargin);
            workingStack.Children.Add(GetNavStack());
            workingStack.Children.Add(new Label { Text = Translation.GetText(Trx.General_Loading), VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.White });
            Content = workingStack;


            // The load runs off the UI thread; all view work is handed back to the main thread
            // below.
            Task.Run(async () =>
            {
                var json = await APICall.CallAndWaitAsync("GetSystemSettings");

                Device.BeginInvokeOnMainThread(async () =>
                {
                    
                    if (json.getInt("msg_no") == 200)
                    {
                        // The PickerCell wraps the field picker, so a selection made here is what
                        // Save reads.
                        PickerCell locationRefreshRatePickerCell = new PickerCell { Label = "Location Tracking Refresh Rate (seconds)", Picker = locationRefreshRatePicker };

                        TableView table = new TableView()
                        {
                            Root = new TableRoot()
                            {
                                new TableSection(Translation.GetText(Trx.General_General))
                                {
                                    locationRefreshRatePickerCell,
                                    DeliveryDriverOfferTimeEntry
                                },
                              new TableSection("Pricing")
                                {
                                    AirDistanceFactorEntry,
                                    MinToll1,
                                    MinToll2,
                                    MinToll3,
                                    MaxToll1,
                                    MaxToll2,
                                    MaxToll3
                                },
                            },
                            Intent = TableIntent.Settings,
                            HasUnevenRows = false
                        };


                        // The table background is only set on Android.
                        if (DeviceDependent.IsAndroid())
                            table.BackgroundColor = DeviceDependent.TableBackgroundColor;

                        // The whole content is rebuilt, nav stack included, instead of changing
                        // the placeholder.
                        workingStack = new StackLayout();
                        workingStack.Margin = new Thickness(0, 0, 0, DeviceDependent.BottomMargin);
                        workingStack.Children.Add(GetNavStack());
                        workingStack.Children.Add(table);
                        workingStack.Children.Add(new StackLayout {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.Center,
                            Children = {
                                new Button { BackgroundColor = Color.Red, TextColor = Color.White, Text = "  " + Translation.GetText(Trx.General_Cancel) + "  ", Command = new Command(()=> { ClosePage("MainPage"); }) },
                                new Button { BackgroundColor = Color.Green, TextColor = Color.White, Text = "   " + Translation.GetText(Trx.General_Save) + "   ", Command = new Command(Save) },
                            }
                        });
                        
                        Content = workingStack;

                        // The values are filled in after Content is set, so the cells already
                        // shown in the table pick up the loaded texts.
                        var general = json.getJson("general");
                        // The value is read as an int with 0 as the second argument, then turned
                        // into a string to match a picker item.
                        locationRefreshRatePicker.SelectedItem = general.getInt("LocRefreshRate", 0).ToString();
                        DeliveryDriverOfferTimeEntry.Text = general.getInt("DeliveryDriverOffer", 0).ToString();
                        
                        // double.ToString uses the current culture, so 2.5 may show as "2,5", and
                        // Save sends that text back unchanged.
                        MinToll1.Text = general.getDouble("MinToll1", 0).ToString();
                        MinToll2.Text = general.getDouble("MinToll2", 0).ToString();
                        MinToll3.Text = general.getDouble("MinToll3", 0).ToString();
                        MaxToll1.Text = general.getDouble("MaxToll1", 0).ToString();
                        MaxToll2.Text = general.getDouble("MaxToll2", 0).ToString();
                        MaxToll3.Text = general.getDouble("MaxToll3", 0).ToString();
                        
                        AirDistanceFactorEntry.Text = general.getDouble("AirDistanceFactor", 0).ToString();
                    }
                    else
                    {
                        // If the load fails, the page shows this fixed text without translation,
                        // then closes.
                        await DisplayAlert("Error", "Unable to load",  "OK");
                        ClosePage();
                    }

                    
                });
            });
        }


        

    }
}
