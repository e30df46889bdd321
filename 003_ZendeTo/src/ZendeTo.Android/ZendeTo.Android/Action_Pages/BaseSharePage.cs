/*
 * A phone-number entry screen with a dialpad, plus three pages built on it or alongside it.
 * BaseSharePage builds the display, a 4x3 keypad and either one Share button or a Back/Next pair.
 * Each key press or erase changes EnteredPhoneNum and then calls UpdateDisplay, which formats the
 * number, checks whether it is valid, and turns on the erase, add-contact, process and Next
 * controls to match. Subclasses override ShareClicked to act on the number: ShareOrderPage stores
 * it in a static field and opens a user-type page, and ShareLocationPage sends a location through
 * an API call. TrackOrderDriverLocPage adds Call and optional Share buttons to a tracking page and
 * opens ShareOrderPage.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Xamarin.Forms.Maps;
using Rg.Plugins.Popup.Services;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Globalization;

namespace ZendeTo {
    public class BaseSharePage : CustomContentDetailPage
    {
        /// <summary>
        /// Raw typed digits and '+', with no formatting; UpdateDisplay derives the shown text and
        /// the validity state from it.
        /// </summary>
        public string EnteredPhoneNum = ""; // Our parameter
        /// <summary>
        /// Indexed in keypad order: 0 to 8 are keys 1 to 9, 9 is the key left of 0, 10 is 0, and 11
        /// is the key right of 0. Only slots 9 and 11 are filled in and kept; the other keys are
        /// created inline in getDialPadGrid.
        /// </summary>
        public Button[] DialpadButton = new Button[12];
        /// <summary>
        /// Parallel to DialpadButton; ButtonClickedDialpad reads slots 9 and 11 to decide what
        /// those two special keys do.
        /// </summary>
        public DialPadButtonType[] ButtonType = new DialPadButtonType[12];

        public Label PhoneDisplayLabel;
        public Image PhoneEraseDigit;
        public Image PhoneAddToContact;
        public Button DialpadProcessButton;

        public LabelButton NextButton;
        public LabelButton BackButton;
        public NextButtonType nextButtonType;
        /// <summary>
        /// Remembered separately from NextButton.IsEnabled so UpdateNextButtonStyle can pick the
        /// colour, and so the state is kept even while NextButton is null.
        /// </summary>
        public bool nextButtonEnabled;

        /// <summary>
        /// Both flags are set only by UpdateDisplay and gate the tap handlers, because the images
        /// stay tappable even when they show the invisible square.
        /// </summary>
        bool PhoneEraseDigitEnabled;
        bool PhoneAddContactEnabled;

        public UserAccountType userAccountType;

        string TitleTrx;

        public BaseSharePage(string title = "", BottomNavigationStyle bottomNavigationStyle = BottomNavigationStyle.Single) {

            TitleTrx = title;
            menuType = MenuType.Back;
            TerminationMethod = PageTerminationMethod.ModalPop;

            DialButton.CustomStyle = DialButtonStyle.DarkBackground;
            

            // Starts as the blank square and only switches to the add-user icon once UpdateDisplay
            // finds a valid number.
            PhoneAddToContact = new Image { Source = "blacksquare25.png" };
            TapGestureRecognizer AddToContactTapGestureRecognizer = new TapGestureRecognizer();
            AddToContactTapGestureRecognizer.Command = new Command(AddToContact);
            PhoneAddToContact.GestureRecognizers.Add(AddToContactTapGestureRecognizer);

            PhoneEraseDigit = new Image { Source = "blacksquare25.png", HorizontalOptions = LayoutOptions.End };
            TapGestureRecognizer eraseTapGestureRecognizer = new TapGestureRecognizer();
            // Removes the last character, so an entry of "5551" becomes "555", then refreshes
            // every dependent control.
            eraseTapGestureRecognizer.Command = new Command(() => {
                if (PhoneEraseDigitEnabled) {
                    if (EnteredPhoneNum.Length > 0) {
                        EnteredPhoneNum = EnteredPhoneNum.Substring(0, EnteredPhoneNum.Length - 1);
                        UpdateDisplay();
                    }
                }
            });
            PhoneEraseDigit.GestureRecognizers.Add(eraseTapGestureRecognizer);

            // Starts with a single space rather than empty text; UpdateDisplay keeps that
            // convention for an empty number.
            PhoneDisplayLabel = new Label {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = DeviceDependent.FontSize(24),
                Text = " ",
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.LimeGreen,
                FontAttributes = FontAttributes.Bold
            };

            // Slots 9 and 11 are created here, before getDialPadGrid runs, because the grid places
            // these same instances instead of making new ones.
            DialpadButton[9] = new DialButton {
                Text = "+",
                Command = new Command(() => { ButtonClickedDialpad(9, "+"); })
            };

            // The "Next" text is set only briefly: SetButtonType below clears it and shows the
            // contacts icon instead. The "-" value only reaches the digit path if the slot's type
            // is neither MyNumber, Blank nor Contacts.
            DialpadButton[11] = new DialButton {
                Text = Translation.GetText(Trx.General_Next) + " »",
                Command = new Command(() => { ButtonClickedDialpad(11, "-"); })
            };


            StackLayout PhoneDisplayLayout = getPhoneDisplay();
            Grid DialPad = getDialPadGrid();

            // Must run after slot 11 exists, since SetButtonType writes straight into
            // DialpadButton[11].
            SetButtonType(11, DialPadButtonType.Contacts);

            View navigateStack;
            // Single style gives one Share button. Any other style builds the Back/Next grid, and
            // only then are NextButton and BackButton assigned.
            if (bottomNavigationStyle == BottomNavigationStyle.Single) {
                Button ShareButton = new Button {
                    Text = Translation.GetText(Trx.General_Share),
                    BackgroundColor = Color.Green,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10),
                    Margin = new Thickness(5)
                };
                // Command passes its parameter to ShareClicked, while the Back/Next path passes
                // the page itself.
                ShareButton.Command = new Command(ShareClicked);

                navigateStack = ShareButton;
            } else {
                // Next calls the same ShareClicked override as the Share button, so subclasses
                // handle both styles in one place.
                navigateStack = GetBackNextStack(new Action(() => { ShareClicked(this); }), new Action(BackClicked), 50);
            }

            double textHeight = DeviceDependent.FontSize(25);
            StackLayout MainStack = new StackLayout {
                Margin = new Thickness(0, 0, 0, 10),
                Children =
                {
                    GetNavStack(),
                    new StackLayout {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0, 0, 0, DeviceDependent.proportionalHeight(15)),
                        Children =
                        {
                            new Label { Text = TitleTrx, FontSize = textHeight, Margin = new Thickness(15, DeviceDependent.proportionalHeight(10), 15, DeviceDependent.proportionalHeight(10)), HorizontalOptions = LayoutOptions.Center,  TextColor = Color.White},
                            new Label { Text = Translation.GetText(Trx.Topup_WhatIsPhoneNumber) + "?", FontSize = textHeight, Margin = new Thickness(15, DeviceDependent.proportionalHeight(10), 15, DeviceDependent.proportionalHeight(10)), HorizontalOptions = LayoutOptions.Center,  TextColor = Color.White},
                            new StackLayout {
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Children =
                                {
                                    PhoneDisplayLayout,
                                    new ContentView { VerticalOptions = LayoutOptions.FillAndExpand, Content = DialPad, },
                                }
                            },
                            navigateStack
                        }
                    }
                }
            };

            // The layout stacks, top to bottom: the nav bar, the title, the question label, the
            // number display with the keypad, and the share or Back/Next controls.
            Content = MainStack;
        }

        public virtual void BackClicked() {
            // Default Back action; it closes this page with an empty result.
            ClosePage("", null, false, 1);
        }

        /// <summary>
        /// Left empty here; each subclass decides what sharing means for the entered number.
        /// </summary>
        public virtual void ShareClicked(object obj) {
            
        }


        /// <summary>
        /// Records the role of a special key and restyles it. The text and image set here are what
        /// the user sees, while ButtonClickedDialpad uses the stored type to pick the action.
        /// </summary>
        public void SetButtonType(int iButton, DialPadButtonType type) {
            ButtonType[iButton] = type;

            switch (type) {
                case DialPadButtonType.IntlPlus:
                    DialpadButton[iButton].Text = "+";
                    DialpadButton[iButton].TextColor = Color.Black;
                    break;
                case DialPadButtonType.MyNumber:
                    DialpadButton[iButton].Text = "my #";
                    DialpadButton[iButton].TextColor = Color.Blue;
                    break;
                case DialPadButtonType.Blank:
                    DialpadButton[iButton].Text = "";
                    break;
                case DialPadButtonType.Call:
                    DialpadButton[iButton].Text = "";
                    DialpadButton[iButton].Image = "icons8phonegreen40.png";
                    break;
                case DialPadButtonType.Contacts:
                    DialpadButton[iButton].Text = "";
                    DialpadButton[iButton].Image = "icons8contacts25.png";
                    break;
            }
        }


        /// <summary>
        /// Lays keys out by (column, row): digits 1 to 9 fill rows 0 to 2, and row 3 holds slot 9,
        /// the 0 key and slot 11. Each key sends its slot index and the character to append.
        /// </summary>
        public Grid getDialPadGrid() {
            Grid dialpad = new Grid {
                Margin = new Thickness(DeviceDependent.SideInset(50), 0, DeviceDependent.SideInset(50), 0),
                VerticalOptions = LayoutOptions.Center
            };

            dialpad.Children.Add(new DialButton {
                Text = "1",
                Command = new Command(() => { ButtonClickedDialpad(0, "1"); })
            }, 0, 0);

            dialpad.Children.Add(new DialButton {
                Text = "2",
                Command = new Command(() => { ButtonClickedDialpad(1, "2"); })
            }, 1, 0);

            dialpad.Children.Add(new DialButton {
                Text = "3",
                Command = new Command(() => { ButtonClickedDialpad(2, "3"); })
            }, 2, 0);
            dialpad.Children.Add(new DialButton {
                Text = "4",
                Command = new Command(() => { ButtonClickedDialpad(3, "4"); })
            }, 0, 1);
            dialpad.Children.Add(new DialButton {
                Text = "5",
                Command = new Command(() => { ButtonClickedDialpad(4, "5"); })
            }, 1, 1);
            dialpad.Children.Add(new DialButton {
                Text = "6",
                Command = new Command(() => { ButtonClickedDialpad(5, "6"); })
            }, 2, 1);
            dialpad.Children.Add(new DialButton {
                Text = "7",
                Command = new Command(() => { ButtonClickedDialpad(6, "7"); })
            }, 0, 2);
            dialpad.Children.Add(new DialButton {
                Text = "8",
                Command = new Command(() => { ButtonClickedDialpad(7, "8"); })
            }, 1, 2);
            dialpad.Children.Add(new DialButton {
                Text = "9",
                Command = new Command(() => { ButtonClickedDialpad(8, "9"); })
            }, 2, 2);

            dialpad.Children.Add(DialpadButton[9], 0, 3);
            dialpad.Children.Add(new DialButton {
                Text = "0",
                Command = new Command(() => { ButtonClickedDialpad(10, "0"); })
            }, 1, 3);
            dialpad.Children.Add(DialpadButton[11], 2, 3);

            return dialpad;
        }

        /// <summary>
        /// The erase image sits at the right and the add-contact image at the left, with the number
        /// label filling the space between them.
        /// </summary>
        public StackLayout getPhoneDisplay() {
            StackLayout phoneDisplay = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Black,
                Margin = new Thickness(5, 0, 5, 0),
                Padding = new Thickness(5, 10, 5, 10),
                MinimumHeightRequest = 50,
                Children = {
                    PhoneAddToContact,
                    PhoneDisplayLabel,
                    PhoneEraseDigit
                }
            };

            return phoneDisplay;
        }

        /// <summary>
        /// Does nothing unless UpdateDisplay last judged the number valid. If the user cancels or
        /// dismisses the sheet, the result matches neither case and nothing happens.
        /// </summary>
        private void AddToContact(object obj) {
            if (PhoneAddContactEnabled) {
                Device.BeginInvokeOnMainThread(async () => {
                    Logger.Log(LogLevel.Info, "Add To Contacts");
                    string op = await DisplayActionSheet(null, Translation.GetText(Trx.General_Cancel), null, Translation.GetText(Trx.Contacts_AddToExistingContact), Translation.GetText(Trx.Contacts_CreateNewContact));
                    switch (op) {
                        // Options are matched by their translated text, because DisplayActionSheet
                        // returns the chosen label.
                        case string a when a == Translation.GetText(Trx.Contacts_AddToExistingContact):
                            BaseApp.ShowModalPage(new AddToExistingContact(EnteredPhoneNum), true).DoNotAwait();
                            break;
                        case string c when c == Translation.GetText(Trx.Contacts_CreateNewContact):
                            BaseApp.ShowModalPage(new AddContactView(EnteredPhoneNum, null), true).DoNotAwait();
                            break;
                    }
                });
            }
        }

        /// <summary>
        /// Slots 9 and 11 first get their special action by type; any other key, or a special key
        /// of another type, appends its character under the length rules below.
        /// </summary>
        public virtual void ButtonClickedDialpad(int iButton, string v) {
            // Handle the special buttons on either side of 0
            if (iButton == 9 || iButton == 11) {
                switch (ButtonType[iButton]) {
                    case DialPadButtonType.MyNumber:
                        // Enter My Phone Number
                        EnteredPhoneNum = AccountInfo.phone.Substring(1);
                        UpdateDisplay();
                        return;
                    case DialPadButtonType.Blank:
                        // No action for this button so ignore it
                        return;
                    case DialPadButtonType.Contacts:
                        // Opens the platform contact picker. If no contact is selected, the entry
                        // is left as it was.
                        Device.BeginInvokeOnMainThread(async () => {
                            IContacts contacts = DependencyService.Get<IContacts>();
                            string number = await contacts.ChooseContact();
                            if (contacts.SelectedContact != null) {
                                // Keeps only digits and '+', so a pick like "+1 (555) 010-2000"
                                // becomes "+15550102000".
                                EnteredPhoneNum = Regex.Replace(number, @"[^0123456789+]", ""); // Remove any non-digit/+ characters since might be different than anticipated
                                UpdateDisplay();
                                Logger.Log(LogLevel.Info, $"{number}({contacts.SelectedContact.FullName})");
                            }
                        });
                        return;
                }
            }
            // Length cap: the first five characters are always taken, and after that the limit
            // depends on the first character. Example: "55512" starts with '5', so the cap is 9,
            // and digits are added until the length reaches 9; "+4420" allows up to 18.
            int cnt = 0;
            if (EnteredPhoneNum.Length < 5) {
                EnteredPhoneNum = EnteredPhoneNum + v;
            } else {
                if (EnteredPhoneNum.Substring(0, 1) == "0" || EnteredPhoneNum.Substring(0, 1) == "+") {
                    cnt = 18; // International format
                } else if (EnteredPhoneNum.Substring(0, 1) == "1") {
                    cnt = 11; // North America
                } else {
                    cnt = 9; // Assume local #
                }
                // The check comes before appending, so the length can reach cnt but never go past
                // it.
                if (EnteredPhoneNum.Length < cnt) {
                    EnteredPhoneNum = EnteredPhoneNum + v;
                }
            }
            UpdateDisplay();
        }


        /// <summary>
        /// The single refresh point after any change to EnteredPhoneNum. It sets the label, the
        /// erase and add-contact icons and flags, and the process button, and it informs
        /// EnableNextButton and the ValidPhoneEntry hook.
        /// </summary>
        public virtual void UpdateDisplay() {
            // Update the text with the dialed phone number
            string strFormattedPhone = StringExtensions.FormatPhoneEntry(EnteredPhoneNum);

            // An empty formatted result is shown as a space, matching the label's initial text.
            PhoneDisplayLabel.Text = strFormattedPhone == "" ? " " : strFormattedPhone;

            // Validate number here so extra labels can be displayed and other features like the Add To Contact feature
            string sanitizedPhone = StringExtensions.SanitizePhone(EnteredPhoneNum, PhoneNumber.DefaultCountryCode);
            Logger.Log(LogLevel.Info, $"Sanitized phone number={sanitizedPhone}");
            bool validPhone = StringExtensions.ValidPhoneNumber(sanitizedPhone);
            // Erase is offered for any non-empty entry, but add-contact needs both a non-empty and
            // a valid number.
            if (EnteredPhoneNum.Length > 0) {
                PhoneEraseDigit.Source = "clear25.png";
                PhoneEraseDigitEnabled = true;

                if (validPhone) {
                    PhoneAddToContact.Source = "adduser25.png";
                    PhoneAddContactEnabled = true;
                } else {
                    PhoneAddToContact.Source = "blacksquare25.png"; // Invisible
                    PhoneAddContactEnabled = false;
                }
            } else {
                PhoneEraseDigit.Source = "blacksquare25.png"; // Invisible
                PhoneEraseDigitEnabled = false;
                PhoneAddToContact.Source = "blacksquare25.png"; // Invisible
                PhoneAddContactEnabled = false;
            }

            // Null unless a subclass assigns it, so the check lets pages without a process button
            // share this method.
            if (DialpadProcessButton != null) {
                DialpadProcessButton.IsEnabled = validPhone;
            }
            EnableNextButton(validPhone);
            ValidPhoneEntry(validPhone);
        }

        /// <summary>
        /// Clearing goes through UpdateDisplay so every icon and button returns to its empty state
        /// together.
        /// </summary>
        public void ResetDisplay() {
            EnteredPhoneNum = "";
            UpdateDisplay();
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        public virtual void EnableProcessButton(bool enabled) {
            
        }

        /// <summary>
        /// Empty hook called on each UpdateDisplay with the current validity, so subclasses can
        /// show extra feedback.
        /// </summary>
        public virtual void ValidPhoneEntry(bool valid) {
            
        }


        /// <summary>
        /// Assigns BackButton and NextButton as a side effect. The methods that style or enable
        /// them depend on this having run.
        /// </summary>
        public Grid GetBackNextStack(Action ButtonClickedProcess, Action ButtonClickedBack, double buttonHeight)
        {
            BackButton = new LabelButton
            {
                Text = "  « " + Translation.GetText(Trx.General_Back) + "  ",
                FontSize = DeviceDependent.FontSize(20),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Orange,
                TextColor = Color.White,
                Command = new Command(ButtonClickedBack),
                HeightRequest = buttonHeight,
                Margin = new Thickness(10)
            };


            // Starts in the MenuAction wording; SetNextButtonType can switch it to Confirm.
            NextButton = new LabelButton
            {
                Text = "  " + Translation.GetText(Trx.General_Next) + " »  ",
                FontSize = DeviceDependent.FontSize(20),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Green,
                TextColor = Color.White,
                Command = new Command(ButtonClickedProcess),
                HeightRequest = buttonHeight,
                Margin = new Thickness(10)
            };

            // Grid is a bit lighter weight than StackPanel
            Grid navstack = new Grid
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 0, 10, 0)
            };

            // Adding components horizontally
            navstack.Children.Add(BackButton, 0, 0);
            // Back goes in column 0 and Next in column 1 of one row.
            navstack.Children.Add(NextButton, 1, 0);

            return navstack;
        }

        public virtual void EnableBackButton(bool enabled)
        {
            // A disabled Back button is shown in yellow, and an enabled one in orange.
            BackButton.IsEnabled = enabled;
            BackButton.BackgroundColor = enabled ? Color.Orange : Color.Yellow;
        }

        /// <summary>
        /// The flag is stored before the null check. With the Single style there is no NextButton,
        /// so only the flag changes.
        /// </summary>
        public virtual void EnableNextButton(bool enabled) {
            nextButtonEnabled = enabled;
            if (NextButton == null) {
                return;
            }

            NextButton.IsEnabled = enabled;
            UpdateNextButtonStyle();
        }

        /// <summary>
        /// Matches a requestor string against this page's ToString text.
        /// </summary>
        public bool RequestedByThisPage(string requestor) {
            return requestor == this.ToString();
        }

        /// <summary>
        /// Reads the "RequestorObject" field, and a missing field becomes "" before the comparison.
        /// </summary>
        public bool RequestedByThisPage(JsonObj json) {
            return json.getString("RequestorObject", "") == this.ToString();
        }

        /// <summary>
        /// MenuAction shows "Next »", and any other type shows "Confirm"; the colour is then
        /// reapplied for the new type.
        /// </summary>
        public void SetNextButtonType(NextButtonType type) {
            nextButtonType = type;
            if (type == NextButtonType.MenuAction) {
                NextButton.Text = "  " + Translation.GetText(Trx.General_Next) + " »  ";
            } else {
                NextButton.Text = "  " + Translation.GetText(Trx.General_Confirm) + "  ";
            }
            UpdateNextButtonStyle();
        }

        /// <summary>
        /// Blue shades mean MenuAction and green shades mean any other type; the lighter shade
        /// marks a disabled button.
        /// </summary>
        public void UpdateNextButtonStyle() {
            if (nextButtonType == NextButtonType.MenuAction) {
                NextButton.BackgroundColor = nextButtonEnabled ? Color.Blue : Color.LightBlue;
            } else {
                NextButton.BackgroundColor = nextButtonEnabled ? Color.Green : Color.LightGreen;
            }
        }

        protected override void OnAppearing() {
            base.OnAppearing();

            // Refreshing on each appearance makes icons and button states match the current entry,
            // including the first empty state.
            UpdateDisplay();
        }


    }


    /// <summary>
    /// Uses the Back/Next style, so Next drives ShareClicked.
    /// </summary>
    public class ShareOrderPage : BaseSharePage {
        /// <summary>
        /// Static fields belong to the type, so these values outlive the page instance and are
        /// shared by every ShareOrderPage.
        /// </summary>
        public static string PhoneNumber = "";
        public static ShareUserType UserType = ShareUserType.None;
        public static GenericOrder GOrder;

        public ShareOrderPage(GenericOrder order = null) : base(Translation.GetText(Trx.Order_ShareOrder), BottomNavigationStyle.BackNext) {
            // Overwrites the shared static order each time a page is built.
            GOrder = order;
        }

        public override void ShareClicked(object obj) {
            // Sanitized with an empty country code, unlike the default-code check in
            // UpdateDisplay. The result is kept in the static field before the validity test.
            PhoneNumber = StringExtensions.SanitizePhone(EnteredPhoneNum, "");
            if (StringExtensions.ValidPhoneNumber(PhoneNumber)) {
                // A valid number moves on to the next modal page; an invalid one gets an alert and
                // keeps the user on this page.
                BaseApp.ShowModalPage(new ShareOrderUserTypePage(), true).DoNotAwait();
            } else {
                DisplayErrorAlert(Trx.Topup_CheckPhoneNum).DoNotAwait();
            }
        }

    }

    public class ShareLocationPage : BaseSharePage {
        Location location;

        /// <summary>
        /// Uses the Single style, so one Share button calls ShareClicked.
        /// </summary>
        public ShareLocationPage(Location loc, string title = "") : base(title, BottomNavigationStyle.Single) {
            location = loc;
            Logger.Log(LogLevel.Info, "Shared Location=" + loc.GetFormattedPosition());
        }

        public override void ShareClicked(object obj) {
            // Blocks the interface on the UI thread, runs the network call on a worker thread,
            // then goes back to the UI thread to unblock it and show the result.
            Device.BeginInvokeOnMainThread(async () => { 
                await BaseApp.BlockInterface();
                Task.Run(async () => {
                    // Latitude and longitude are formatted with five decimals under en-US, so the
                    // decimal separator is always '.' whatever the device locale. The location
                    // name is URL-encoded, and the phone is sanitized with an empty country code.
                    JsonObj json = await APICall.CallAndWaitAsync("SendLocation", "&toPhone=" + StringExtensions.SanitizePhone(EnteredPhoneNum, "") + "&locLat=" + location.position.Latitude.ToString("F5", new CultureInfo("en-US")) + "&locLng=" + location.position.Longitude.ToString("F5", new CultureInfo("en-US")) + "&locName=" + APICall.UrlEncode(location.name), true);
                    Device.BeginInvokeOnMainThread(async () => {
                        await BaseApp.UnblockInterface();

                        // A msg_no of 200 counts as success. A missing msg_no reads as 0 and so
                        // shows the error alert.
                        if (json.getInt("msg_no", 0) == 200) {
                            await DisplaySuccessAlert(Trx.General_RequestSent);

                            // The page closes only after the success alert has been awaited, so
                            // the user sees it first.
                            ClosePage("", null, false, 1);
                        } else {
                            await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);
                        }
                    });
                }).DoNotAwait();
            });
        }

    }

    public class TrackOrderDriverLocPage : BaseTrackUserLocationPage {

        GenericOrder GOrder;

        /// <summary>
        /// Passes a query fragment built from the order id, the driver label, the destination, the
        /// marker image and a "d"-prefixed id to the base tracking page.
        /// </summary>
        public TrackOrderDriverLocPage(GenericOrder order, string annotImage, Position DestPosition)
            : base("&tracked=Driver&OrderId=" + order.Id, Translation.GetText(Trx.General_Driver), DestPosition, annotImage, "d" + order.Id, Translation.GetText(Trx.General_Driver))
        {
            GOrder = order;

            // Call goes in column 1 of the bottom grid, and Share, if added, goes in column 2.
            BottomBtnGrid.Children.Add(new Button() {
                Text = "  " + Translation.GetText(Trx.General_Call) + "  ",
                BackgroundColor = Color.Green,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                Command = new Command(callUser)
            }, 1, 0);

            // The Share button is added only when the order allows sharing.
            if (order.CanShareOrder()) {
                BottomBtnGrid.Children.Add(new Button() {
                    Text = "  " + Translation.GetText(Trx.General_Share) + "  ",
                    BackgroundColor = Color.Blue,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    Command = new Command(shareOrder)
                }, 2, 0);
            }
        }

        void shareOrder(object obj) {
            // Opens the phone-entry page for this order. That constructor also replaces the static
            // ShareOrderPage.GOrder.
            BaseApp.ShowModalPage(new ShareOrderPage(GOrder), true).DoNotAwait();
        }

    }

}
