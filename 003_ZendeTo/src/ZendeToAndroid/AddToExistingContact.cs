/*
 * Shows a modal page that loads the device's contacts in the background and lets the user pick
 * one. The constructor shows a loading label and fetches every contact through the IContacts
 * service on a worker thread. It then hops back to the main thread so DisplayNameList can build
 * the list. Picking a row opens AddContactView modally with the stored phone string and the chosen
 * contact, and sets a flag. When this page reappears, that flag makes it close itself. Cancel
 * simply pops this page.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZendeTo
{
    public class AddToExistingContact : ContentPage
    {
        /// <summary>
        /// Raw result of the contacts service; it stays null until the background fetch completes,
        /// so DisplayNameList reads it only after that.
        /// </summary>
        public ObservableCollection<VFContact> PContacts;
        /// <summary>
        /// Bound as the ListView's ItemsSource before it is filled, so each Add in DisplayNameList
        /// appears in the list as it is made.
        /// </summary>
        public ObservableCollection<VFContact> Contacts = new ObservableCollection<VFContact>();
        private string Phone;
        /// <summary>
        /// Set only by ContactSelected and read in OnAppearing to tell a return from AddContactView
        /// apart from the first appearance.
        /// </summary>
        private bool ContactWasSelected;

        public AddToExistingContact(string phone)
        {
            Phone = phone;

            // Top padding depends on the device: 40 for iPhoneX, 15 for other iPhones, and 0 for
            // everything else.
            DeviceType type = DependencyService.Get<IAppVersion>().GetDeviceType;
            if (DeviceType.iPhoneX == type)
            {
                Padding = new Thickness(0, 40, 0, 0);
            }
            else if (DeviceType.OtherIPhone == type)
            {
                Padding = new Thickness(0, 15, 0, 0);
            }
            else
            {
                Padding = new Thickness(0, 0, 0, 0);
            }

            Content = new Label
            { Text = Translation.GetText(Trx.Contacts_LoadingContacts) + " ...", VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };

            // The fetch runs off the UI thread, so the loading label stays responsive; building
            // the list must then be marshalled back to the main thread.
            Task.Run(async () => {
                PContacts = await DependencyService.Get<IContacts>().GetAllContacts();

                Device.BeginInvokeOnMainThread(() => {
                    DisplayNameList();
                });
            });
        }

        private void DisplayNameList()
        {
            var list = new ListView()
            {
                Margin = new Thickness(0, 0, 0, 10),
            };
            list.ItemsSource = Contacts;
            list.ItemTemplate = new DataTemplate(() =>
            {
                return new ContactRecordCell();   
            });

            list.ItemSelected += ContactSelected;

            Logger.Log(LogLevel.Info, "Contact #: " + PContacts.Count);

            Content = new StackLayout()
            {
                Children =
                        {
                            new Label()
                            {
                                Text = Translation.GetText(Trx.Contacts_SelectContact) + ":",
                                HorizontalOptions = LayoutOptions.Center,
                                FontSize = DeviceDependent.FontSize(20),
                                Margin = new Thickness(5,10,5,0)
                            },
                            list,
                            new StackLayout()
                            {
                                Orientation = StackOrientation.Horizontal,
                                VerticalOptions = LayoutOptions.End,
                                HorizontalOptions = LayoutOptions.Start,
                                Margin = new Thickness(20, 0, 20, 10),
                                Spacing = 30,
                                Children =
                                {
                                    new Button
                                    {
                                        Text = "  « " + Translation.GetText(Trx.General_Cancel) + "  ", BackgroundColor = Color.Red, TextColor = Color.White,
                                        FontAttributes = FontAttributes.Bold,
                                        HorizontalOptions = LayoutOptions.Start,
                                        Command=new Command(Cancel)
                                    }
                                }
                            }
                        }
            };

            // Copying happens after Content is replaced, so the list is already on screen and
            // fills from the observable collection.
            foreach (var c in PContacts)
            {
                Contacts.Add(c);
            }
        }

        void Cancel(object obj)
        {
            Navigation.PopModalAsync();
        }

        void ContactSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ContactWasSelected = true;
            // The selected item is cast with 'as', so anything that is not a VFContact reaches
            // AddContactView as null.
            Navigation.PushModalAsync(new AddContactView(Phone, e.SelectedItem as VFContact));
        }

        /// <summary>
        /// On first appearance the flag is false and nothing happens. After AddContactView is
        /// dismissed, the flag makes this page pop as well, so the user returns past it.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if(ContactWasSelected)
            {
                Navigation.PopModalAsync();
            }
        }
    }

    /// <summary>
    /// Row template showing the bound FullName text in a horizontal stack with 20 left and 10 right
    /// padding.
    /// </summary>
    public class ContactRecordCell : ViewCell
    {
        public ContactRecordCell()
        {
            var fullName = new Label
            {
                FontSize = DeviceDependent.FontSize(16),
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            };
            fullName.SetBinding(Label.TextProperty, "FullName");

            var firstName = new Label();
            firstName.SetBinding(Label.TextProperty, "FirstName");

            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(20, 0, 10, 0),
                Margin = new Thickness(0),
                Children = {fullName}
            };
            View = stackLayout;
        }
    }
}
