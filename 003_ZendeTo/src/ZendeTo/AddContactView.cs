/*
 * A page for creating or editing a contact's name and phone numbers. Each phone row is a
 * PhoneEntryLine (type picker, number entry, action button) kept in EntryLines, and its controls
 * are placed in the three columns of a Grid. Rows are never removed from EntryLines: deleting one
 * only marks its ContactPhoneEntry MarkedForDelete and rebuilds the grid, so each row's iRow stays
 * a valid index into EntryLines. The last row's "+" button turns itself into "-" and appends a new
 * row. Save copies the fields into a VFContact, hands it to IContacts.SaveContact and closes the
 * modal only when that succeeds.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;

namespace ZendeTo
{
    public class AddContactView : ContentPage
    {
        Grid MainView;
        Entry FirstNameEntry, LastNameEntry;
        /// <summary>
        /// The grid row where the next appended row goes; incremented on add and decremented on
        /// delete, so it tracks the visible row count.
        /// </summary>
        int nVisibleEntries = 0;
        /// <summary>
        /// Null when creating a new contact; Save then makes one.
        /// </summary>
        VFContact vfContact;
        List<PhoneEntryLine> EntryLines = new List<PhoneEntryLine>();

        public AddContactView(string phone, VFContact contact = null)
        {
            vfContact = contact;

            DeviceType dtype = DependencyService.Get<IAppVersion>().GetDeviceType;
            if (DeviceType.iPhoneX == dtype)
            {
                Padding = new Thickness(0, 40, 0, 0);
            }
            else if (DeviceType.OtherIPhone == dtype)
            {
                Padding = new Thickness(0, 15, 0, 0);
            }
            else
            {
                Padding = new Thickness(0, 0, 0, 0);
            }


            MainView = new Grid();
            MainView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Auto) });
            MainView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            MainView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            String fname = "";
            String lname = "";

            // Each existing number gets a "-" row bound to the contact's own ContactPhoneEntry
            // object, so Save updates it in place.
            if (vfContact != null)
            {
                // Check And Display PhoneNumbers
                foreach (ContactPhoneEntry entry in vfContact.PhoneNumbers)
                {
                    PhoneEntryLine line = new PhoneEntryLine(nVisibleEntries, entry.Type);
                    EntryLines.Add(line);

                    line.PhoneEntry.Text = entry.PhoneNumber;
                    // Replaces the fresh entry made by the PhoneEntryLine constructor, so that
                    // Save's Contains check finds this entry already in PhoneNumbers and does not
                    // add it twice.
                    line.contactPhoneEntry = entry;
                    SetActionButton(line.ActionButton, "-", line.iRow);

                    MainView.Children.Add(line.TypePicker, 0, nVisibleEntries);
                    MainView.Children.Add(line.PhoneEntry, 1, nVisibleEntries);
                    MainView.Children.Add(line.ActionButton, 2, nVisibleEntries);
                    nVisibleEntries++;
                }
                fname = vfContact.FirstName;
                lname = vfContact.LastName;
            }

            // A non-empty phone argument adds one more Mobile row. Example: a contact with two
            // numbers plus phone "123" gives rows 0 and 1 (existing), row 2 (the extra number) and
            // row 3 (the empty "+" row), leaving nVisibleEntries at 4.
            if (phone.Length > 0)
            {
                // Add Extra Phone
                PhoneEntryLine line = new PhoneEntryLine(nVisibleEntries, ContactPhoneEntryType.Mobile);
                EntryLines.Add(line);
                line.PhoneEntry.Text = phone;
                SetActionButton(line.ActionButton, "-", line.iRow);

                MainView.Children.Add(line.TypePicker, 0, nVisibleEntries);
                MainView.Children.Add(line.PhoneEntry, 1, nVisibleEntries);
                MainView.Children.Add(line.ActionButton, 2, nVisibleEntries);
                nVisibleEntries++;
            }

            // Add + Phone
            PhoneEntryLine eline = new PhoneEntryLine(nVisibleEntries, ContactPhoneEntryType.Mobile);
            EntryLines.Add(eline);
            SetActionButton(eline.ActionButton, "+", eline.iRow);
            MainView.Children.Add(eline.TypePicker, 0, nVisibleEntries);
            MainView.Children.Add(eline.PhoneEntry, 1, nVisibleEntries);
            MainView.Children.Add(eline.ActionButton, 2, nVisibleEntries);
            nVisibleEntries++;

            FirstNameEntry = new Entry { Placeholder = Translation.GetText(Trx.Contacts_FirstName), Text = fname };
            LastNameEntry = new Entry { Placeholder = Translation.GetText(Trx.Contacts_LastName), Text = lname };

            Content = new StackLayout
            {
                Margin = new Thickness(5, 10, 5, 10),
                Children =
                {
                new ScrollView {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = new StackLayout {
                        VerticalOptions = LayoutOptions.Start,
                        Children = {
                        FirstNameEntry,LastNameEntry,MainView
                    }
                    }
                },
                new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.Center,
                    Spacing = 30,
                    Children = {

                        new Button { Text = "  " + Translation.GetText(Trx.General_Cancel) + "  ", BackgroundColor = Color.Red,TextColor=Color.White,FontAttributes = FontAttributes.Bold, Command = new Command (Cancel) },

                        new Button { Text = "   " + Translation.GetText(Trx.General_Save) + "   ", BackgroundColor = Color.Green,TextColor=Color.White,FontAttributes = FontAttributes.Bold, Command = new Command (Save) }
                    }
                }
            }
            };
        }

        void PopulateMainView()
        {
            MainView.Children.Clear();
            int iVisible = 0;
            foreach (PhoneEntryLine line in EntryLines)
            {
                if (!line.contactPhoneEntry.MarkedForDelete)
                {

                    MainView.Children.Add(line.TypePicker, 0, iVisible);
                    MainView.Children.Add(line.PhoneEntry, 1, iVisible);
                    MainView.Children.Add(line.ActionButton, 2, iVisible);
                    iVisible++;
                }
            }
        }

        void Cancel(object obj)
        {
            Navigation.PopModalAsync();
        }

        void Save(object obj)
        {

            // A new contact is built from the name entries; its other two string arguments are
            // empty.
            if (vfContact == null)
            {
                vfContact = new VFContact("", FirstNameEntry.Text, LastNameEntry.Text, "");
            }
            else
            {
                vfContact.FirstName = FirstNameEntry.Text;
                vfContact.LastName = LastNameEntry.Text;
            }

            // Every line, even a deleted one, has its text and type copied into its
            // ContactPhoneEntry. Existing entries change in place through that shared object;
            // deleted lines only keep the flag.
            foreach (PhoneEntryLine line in EntryLines)
            {
                line.contactPhoneEntry.PhoneNumber = line.PhoneEntry.Text;
                // The picker items are ContactPhoneEntry wrappers, so the selected item's Type is
                // copied.
                line.contactPhoneEntry.Type = ((ContactPhoneEntry)line.TypePicker.SelectedItem).Type;
                // Check Not Marked for Delete
                // Check Text is > length 0
                // Check Phone Does not already exist
                if ((!line.contactPhoneEntry.MarkedForDelete) &&
                   (line.PhoneEntry.Text.Trim().Length > 0) &&
                   (!vfContact.PhoneNumbers.Contains(line.contactPhoneEntry)))
                {

                    vfContact.PhoneNumbers.Add(line.contactPhoneEntry); // Add To Phonebook
                }
            }

            if (DependencyService.Get<ZendeTo.IContacts>().SaveContact(vfContact))
            {
                Navigation.PopModalAsync();
            }
            else
            {
                // On failure the page stays open with the user's edits, so they can retry or
                // cancel.
                DisplayAlert(Translation.GetText(Trx.General_Error), Translation.GetText(Trx.Contacts_UnableToSave), Translation.GetText(Trx.General_OK));
            }

        }

        /// <summary>
        /// iRow is captured in the command's closure. The "+" handler turns its own button into "-"
        /// before AddRow, so only the newest row ever shows "+".
        /// </summary>
        void SetActionButton(LabelButton actButton, String txt, int iRow)
        {


            if (txt == "+")
            {
                actButton.Text = "  +  ";
                actButton.BackgroundColor = Color.Green;
                actButton.Command = new Command(() => { SetActionButton(actButton, "-", iRow); AddRow(); });
            }
            else
            {
                actButton.Text = "  -  ";
                actButton.BackgroundColor = Color.Red;
                actButton.Command = new Command(() => { DeleteRow(iRow); });
            }
        }

        void AddRow()
        {
            // EntryLines.Count equals the new line's index, since lines are only ever appended, so
            // DeleteRow can index by iRow directly.
            PhoneEntryLine line = new PhoneEntryLine(EntryLines.Count, ContactPhoneEntryType.Mobile);
            EntryLines.Add(line);

            Device.BeginInvokeOnMainThread(() =>
            {
                SetActionButton(line.ActionButton, "+", line.iRow);
                MainView.Children.Add(line.TypePicker, 0, nVisibleEntries);
                MainView.Children.Add(line.PhoneEntry, 1, nVisibleEntries);
                MainView.Children.Add(line.ActionButton, 2, nVisibleEntries);
                nVisibleEntries++;

            });

        }
        void DeleteRow(int iRow)
        {
            Logger.Log(LogLevel.Info, "Delete Row");
            // The line is looked up right away, but the flag, the counter and the grid rebuild all
            // happen on the main thread.
            PhoneEntryLine line = EntryLines[iRow];
            Device.BeginInvokeOnMainThread(() =>
            {
                line.contactPhoneEntry.MarkedForDelete = true;
                nVisibleEntries--;
                PopulateMainView();
            });
        }
    }

    /// <summary>
    /// Bundles one row's controls with the ContactPhoneEntry they edit. It arranges them in its own
    /// horizontal stack, but AddContactView places the controls in its grid one by one.
    /// </summary>
    public class PhoneEntryLine : StackLayout // Phone, type, Action Button
    {
        public int iRow;
        public Picker TypePicker;
        public Entry PhoneEntry;
        public LabelButton ActionButton;
        public ContactPhoneEntry contactPhoneEntry;
        public PhoneEntryLine(int i, ContactPhoneEntryType selectedType = ContactPhoneEntryType.Mobile)
        {
            iRow = i;
            TypePicker = GetPhoneTypePicker(selectedType);
            PhoneEntry = new Entry { Placeholder = Translation.GetText(Trx.General_PhoneNumber), Text = "" };

            ActionButton = new LabelButton { Text = "  +  ", BackgroundColor = Color.Green, TextColor = Color.White, FontAttributes = FontAttributes.Bold };

            Orientation = StackOrientation.Horizontal;
            Children.Add(TypePicker);
            Children.Add(PhoneEntry);
            Children.Add(ActionButton);

            // A new entry with the chosen type and no number; AddContactView replaces it for
            // numbers the contact already has.
            contactPhoneEntry = new ContactPhoneEntry(selectedType);
        }

        /// <summary>
        /// Builds a separate entry from the current picker type and text, unlike contactPhoneEntry,
        /// which Save updates in place.
        /// </summary>
        public ContactPhoneEntry GetContactPhoneEntry()
        {
            return new ContactPhoneEntry(((ContactPhoneEntry)TypePicker.SelectedItem).Type, PhoneEntry.Text);
        }

        /// <summary>
        /// Moves the three controls into a new horizontal stack that fills the available width.
        /// </summary>
        public StackLayout GetStack()
        {
            StackLayout l = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            l.Children.Add(TypePicker);
            l.Children.Add(PhoneEntry);
            l.Children.Add(ActionButton);
            return l;
        }
        /// <summary>
        /// Offers one ContactPhoneEntry per enum value, in declaration order. The item matching the
        /// selected type is preselected; if none matches, the first item is.
        /// </summary>
        public Picker GetPhoneTypePicker(ContactPhoneEntryType selected = ContactPhoneEntryType.Mobile)
        {
            List<ContactPhoneEntry> items = new List<ContactPhoneEntry>();
            Array phoneTypes = Enum.GetValues(typeof(ContactPhoneEntryType));
            int i = 0;
            int iSelectedIndex = 0;
            foreach (ContactPhoneEntryType entry in phoneTypes)
            {
                items.Add(new ContactPhoneEntry(entry));
                if (entry == selected)
                {
                    iSelectedIndex = i;
                }
                i++;
            }

            Picker picker = new Picker
            {
                ItemsSource = items,
                SelectedItem = items[iSelectedIndex]
            };

            return picker;
        }
    }
}
