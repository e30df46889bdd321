/*
 * Provides a form that sends a location to a phone number through the "SendLocation" API call. The
 * constructor fills a picker with the label of each country in Country.All and selects the default
 * country. When Send is tapped, the handler asks the user to choose a location if none was passed
 * in. It then cleans the typed number with the chosen country's dial code, sends the coordinates
 * and name, shows a success alert and closes the page.
 */
using System;

using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace ZendeTo {
	public class SendLocation : CustomContentDetailPage {

        private Picker CountryPicker;
        private Entry PhoneEntry;
        Location SelectedLocation;

        public SendLocation( Location location = null, String title = "" ) {
            menuType = MenuType.Back;
            // Closing this page returns to the main page rather than popping back.
            TerminationMethod = PageTerminationMethod.GotoMainPage;
            SelectedLocation = location;
            CountryPicker = new Picker {
                HorizontalOptions = LayoutOptions.Center
            };
            PhoneEntry = new Entry();
            Content = new StackLayout {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    GetNavStack(),
                    new StackLayout {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Padding = new Thickness( 40 ),
                        Children = {
                            new Label {
                                Text = title,
                                FontSize = 24,
                                 TextColor = Color.White, FontAttributes = FontAttributes.Bold,
                                Margin = new Thickness( 5, 0, 5, 30 ),
                                HorizontalOptions = LayoutOptions.Center
                            },
                            CountryPicker,
                            new Label {
                                Text = Translation.GetText(Trx.General_PhoneNumber),
                                HorizontalOptions = LayoutOptions.Center ,
                                    TextColor = Color.White
                            },
                            PhoneEntry,
                            new Button {
                                Text = Translation.GetText(Trx.General_Send),
                                BackgroundColor = Color.Lime,
                                Margin = new Thickness( 0, 60, 0, 0 ),
                                    Command = new Command(Handle_Clicked)
                            }
                        }
                    }
                }
            };

            //Add countries from Country list
            foreach( Country c in Country.All ) {
                System.Console.WriteLine( "Adding " + c.ToString() );
                // The picker holds Country.ToString() labels, and Handle_Clicked maps the selected
                // label back with Country.GetCountryFromLabel, so the two must stay in step.
                CountryPicker.Items.Add( c.ToString() );
            }
            CountryPicker.SelectedItem = Country.DefaultCountry.ToString();
        }

        void Handle_Clicked(object sender) {

            // Runs on the main thread because it awaits the location chooser and alerts that touch
            // the UI.
            Device.BeginInvokeOnMainThread(async () => {
                if (SelectedLocation == null)
                {
                    // If this still yields null, nothing is sent and the page simply closes below.
                    SelectedLocation = await Location.SelectLocation(Translation.GetText(Trx.Location_WhichLocToSend) + "?", this, true);
                }
 
                if ( SelectedLocation != null ) {
                    String toPhone = PhoneEntry.Text;
                    Country country = Country.GetCountryFromLabel( (String)CountryPicker.SelectedItem );
                    String dialCode = country.dialCode;
                    String phone = toPhone.SanitizePhone( dialCode );
                    // "F5" with en-US formats each coordinate to exactly five decimals with a
                    // period, so 4.9 becomes "4.90000". Only the location name is URL-encoded; the
                    // phone is appended as SanitizePhone returned it.
                    APICall.Call( "SendLocation", "&toPhone=" + phone + "&locLat=" + SelectedLocation.position.Latitude.ToString( "F5", new System.Globalization.CultureInfo( "en-US" ) ) + "&locLng=" + SelectedLocation.position.Longitude.ToString( "F5", new System.Globalization.CultureInfo( "en-US" ) ) + "&locName=" + APICall.UrlEncode(SelectedLocation.name));
                    await DisplaySuccessAlert(Trx.Location_LocSent);
                }
                // Runs whether or not a location was sent.
                ClosePage();
            });
        }
    }

}
