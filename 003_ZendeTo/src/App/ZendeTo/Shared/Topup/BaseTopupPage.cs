/*
 * Builds the shared pieces of the top-up screens: a phone-number dial pad with its display, a
 * typed amount pad, a plus/minus amount grid, Back/Next buttons and a status and balance strip.
 * The entered values live in static fields, so every instance and subclass sees the same values. A
 * key press goes through ButtonClickedDialpad or ButtonClickedAmountPad into EnteredPhoneNum or
 * AmountPadEnteredValue. UpdateDisplay or DisplayAmountPad then redraws the display, switches the
 * erase and add-contact icons, and enables Next only for a number that passes validation. The
 * layout getters create or place controls that later calls need, so GetBackNextStack must run
 * before SetNextButtonType or UpdateNextButtonStyle. While the page is visible it listens for
 * balance-update messages and refreshes the balance label.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace ZendeTo
{
    /// <summary>
    /// The constructor creates the controls that the layouts reuse, and the get... methods place
    /// them into layouts when asked; subclasses hook in by overriding the virtual methods.
    /// </summary>
    public class BaseTopupPage : CustomContentDetailPage
    {
        // Static values available to subclasses of this page
        public static string EnteredPhoneNum = "";
        /// <summary>
        /// Raw digit string typed on the amount pad. Because it is static, it keeps its value
        /// across page instances until something erases it.
        /// </summary>
        public static string AmountPadEnteredValue = "";
        /// <summary>
        /// Last value passed to EnableNextButton. It is stored even while NextButton is still null,
        /// so a later UpdateNextButtonStyle picks the right colour.
        /// </summary>
        public static bool nextButtonEnabled = false;

        /// <summary>
        /// The constructor fills only slots 9 and 11. The digit keys from getDialPadGrid are
        /// created inline and never stored here, so SetButtonType must be given 9 or 11, since the
        /// other slots stay null.
        /// </summary>
        public Button[] DialpadButton = new Button[12];
        /// <summary>
        /// Role of each special key; ButtonClickedDialpad looks at indexes 9 and 11 only, before
        /// falling through to normal digit entry.
        /// </summary>
        public DialPadButtonType[] ButtonType = new DialPadButtonType[12];

        public Label PhoneDisplayLabel;
        public Image PhoneEraseDigit;
        public Image PhoneAddToContact;
        /// <summary>
        /// Not created in this class; when a subclass assigns it, UpdateDisplay enables it only
        /// while the entered number is valid.
        /// </summary>
        public Button DialpadProcessButton;

        /// <summary>
        /// Both stay null until GetBackNextStack creates them.
        /// </summary>
        public LabelButton NextButton;
        public LabelButton BackButton;

        public Label AmountDisplayLabel;   // Large Label above amount grid
        public VFImageButton AmountEraseDigit;

        public Label StatusMsg;
        public LabelButton BalanceLabel;
        public LabelButton StatusBtn;
        /// <summary>
        /// Static flags that gate the erase and add-contact taps. UpdateDisplay sets them together
        /// with the icon swap, so a blank icon also ignores taps.
        /// </summary>
        static bool PhoneEraseDigitEnabled = false;
        static bool PhoneAddContactEnabled = false;
        public static string StatusBtnAction = "";
        /// <summary>
        /// Chooses which account the balance tap's API call and the BalanceUpdated handler refer
        /// to.
        /// </summary>
        public static UserAccountType userAccountType = UserAccountType.User;
        public Label AmountGridLabel;
        /// <summary>
        /// Value shown on the plus/minus amount grid, kept between 0 and 100 by
        /// AmountButtonClicked.
        /// </summary>
        public static double AmountGridAmount = 0;
        /// <summary>
        /// Decides the Next button's label and colour pair; change it through SetNextButtonType so
        /// the button is restyled too.
        /// </summary>
        public NextButtonType nextButtonType = NextButtonType.Next;

        /// <summary>
        /// Order matters here: BalanceLabel must exist before ClearBalance styles it. The controls
        /// are built but not laid out; the get... methods do that.
        /// </summary>
        public BaseTopupPage():base()
        {

            // Sets the style on the DialButton type itself, before any dial key below is created.
            DialButton.CustomStyle = DialButtonStyle.DarkBackground;

            // Placeholder content that only shows Title until Content is replaced.
            Content = new Label()
            {
                Text = Title
            };

            // Status line written by DisplaySuccessMessageAsync and DisplayWarningMessage.
            StatusMsg = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = DeviceDependent.FontSize(16)
            };

            // Hidden until something sets its text and makes it visible. A tap goes to
            // StatusBtnClicked, which is empty in this class.
            StatusBtn = new LabelButton()
            {
                Text = "",
                BackgroundColor = Color.Blue,
                TextColor = Color.White,
                IsVisible = false,
                Command = new Command(StatusBtnClicked)
            };

            // Tapping the balance fires an "info" API call without awaiting it. The last argument
            // is true only for the User account type.
            BalanceLabel = new LabelButton()
            {
                HorizontalOptions = LayoutOptions.Center,
                Command = new Command(() => { BaseApp.ApiCall("info", "", false, userAccountType == UserAccountType.User).DoNotAwait(); })
            };
            ClearBalance();     // Blank until we get balance

            // Starts as a blank square and ignores taps until UpdateDisplay sees a valid number.
            PhoneAddToContact = new Image()
            {
                Source = "blacksquare25.png",   // Blank
            };
            var tapAddToContacts = new TapGestureRecognizer()
            {
                Command = new Command(AddToContact)
            };
            PhoneAddToContact.GestureRecognizers.Add(tapAddToContacts);

            PhoneEraseDigit = new Image()
            {
                Source = "blacksquare25.png",   // Blank
                HorizontalOptions = LayoutOptions.End,
            };
            // Tap handler for the erase icon of the phone display.
            var tapErasePhone = new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    // Both the flag and the length are checked, so tapping the blank icon or an
                    // empty entry does nothing. Otherwise one trailing character is dropped, e.g.
                    // "0712" becomes "071", and the display is refreshed.
                    if (PhoneEraseDigitEnabled && EnteredPhoneNum.Length > 0)
                    {
                        EnteredPhoneNum = EnteredPhoneNum.Substring(0, EnteredPhoneNum.Length - 1);
                        UpdateDisplay();
                    }
                })
            };
            PhoneEraseDigit.GestureRecognizers.Add(tapErasePhone);

            // Phone Keypad
            PhoneDisplayLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = DeviceDependent.FontSize(24),
                Text = " ",
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.LimeGreen,
                FontAttributes = FontAttributes.Bold
            };

            ////////////////////////////////////////////
            // Call Dialpad
            ////////////////////////////////////////////
            DialpadButton[9] = new DialButton()           // "+" button
            {
                Text = "+",
                Command = new Command(() => ButtonClickedDialpad(9, "+"))
            };

           // Key 11 starts as a Next key. The EnableNextButton(false) call below only records the
           // flag, because NextButton is still null at this point.
           DialpadButton[11] = new DialButton()          // "Next" button
            {
                Text = Translation.GetText(Trx.General_Next) + " »",
                Command = new Command(() => ButtonClickedDialpad(11, "-"))
            };

            // Keep these disabled until valid phone number
            EnableNextButton(false);

            ////////////////////////////////////////////
            /// Amount picker
            ////////////////////////////////////////////

            AmountDisplayLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = DeviceDependent.FontSize(24),
                Text = AccountInfo.GetCurrencySymbol() + " ",
                TextColor = Color.LimeGreen,
                FontAttributes = FontAttributes.Bold
            };

            // Devices under 300 width units get a smaller font for the amount grid label, so the
            // currency and value fit on one unwrapped line.
            var grfont = DependencyService.Get<IAppVersion>().DeviceWidth < 300 ? DeviceDependent.FontSize(22) : DeviceDependent.FontSize(25);

            AmountGridLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Text = AccountInfo.GetCurrencySymbol() + " ",
                BackgroundColor = Color.Transparent,
                TextColor = Color.LimeGreen,
                FontSize = grfont,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0),
                LineBreakMode = LineBreakMode.NoWrap
            };

            // Erase key for the amount pad; it starts blank, and DisplayAmountPad switches its
            // icon and enabled state.
            AmountEraseDigit = new VFImageButton()
            {
                Image = "blacksquare25.png",   // Blank
                HorizontalOptions = LayoutOptions.End,
                Command = new Command(() => {
                        // On an empty value the tap is ignored. Otherwise the last digit is
                        // removed and the pad redrawn, which disables this button once nothing is
                        // left.
                        if (AmountPadEnteredValue.Length > 0)
                        {
                            AmountPadEnteredValue = AmountPadEnteredValue.Substring(0, AmountPadEnteredValue.Length - 1);
                            DisplayAmountPad();
                        }
                })
            };


        }

        /// <summary>
        /// Hook for the status button; it is empty here, so each subclass decides what a tap does.
        /// </summary>
        public virtual void StatusBtnClicked(object obj)
        {
        }

        ///////////////////////////////////////////////////////////
        /// Initialization functions
        ///////////////////////////////////////////////////////////
        public void SetButtonType(int iButton, DialPadButtonType type)
        {
            // The type is stored first so the next tap is routed by ButtonClickedDialpad. Each
            // case changes only the properties it names, so a previous image or text colour stays
            // when switching types.
            ButtonType[iButton] = type;
            switch(type)
            {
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
        /// Lays out a 3x4 phone keypad. Digits 1 to 9 send indexes 0 to 8 and "0" sends index 10.
        /// The two bottom corners are the shared DialpadButton entries, so each call makes new
        /// digit keys but reuses those two instances.
        /// </summary>
        public Grid getDialPadGrid()
        {
            var grid = new Grid
            {
                Margin = new Thickness(DeviceDependent.SideInset(50), 0, DeviceDependent.SideInset(50), 0),
                VerticalOptions = LayoutOptions.Center

            };

            // The index passed on is the key's position counted row by row, not its digit.
            grid.Children.Add(new DialButton()
            {
                Text = "1",
                Command = new Command(() => ButtonClickedDialpad(0, "1"))
            }, 0, 0);

            grid.Children.Add(new DialButton()
            {
                Text = "2",
                Command = new Command(() => ButtonClickedDialpad(1, "2"))
            }, 1, 0);

            grid.Children.Add(new DialButton()
            {
                Text = "3",
                Command = new Command(() => ButtonClickedDialpad(2, "3"))
            }, 2, 0);

            grid.Children.Add(new DialButton()
            {
                Text = "4",
                Command = new Command(() => ButtonClickedDialpad(3, "4"))
            }, 0, 1);

            grid.Children.Add(new DialButton()
            {
                Text = "5",
                Command = new Command(() => ButtonClickedDialpad(4, "5"))
            }, 1, 1);

            grid.Children.Add(new DialButton()
            {
                Text = "6",
                Command = new Command(() => ButtonClickedDialpad(5, "6"))
            }, 2, 1);

            grid.Children.Add(new DialButton()
            {
                Text = "7",
                Command = new Command(() => ButtonClickedDialpad(6, "7"))
            }, 0, 2);

            grid.Children.Add(new DialButton()
            {
                Text = "8",
                Command = new Command(() => ButtonClickedDialpad(7, "8"))
            }, 1, 2);

            grid.Children.Add(new DialButton()
            {
                Text = "9",
                Command = new Command(() => ButtonClickedDialpad(8, "9"))
            }, 2, 2);

            // Bottom-left and bottom-right cells hold the configurable keys whose role
            // SetButtonType decides.
            grid.Children.Add(DialpadButton[9], 0, 3);

            grid.Children.Add(new DialButton()
            {
                Text = "0",
                Command = new Command(() => ButtonClickedDialpad(10, "0"))
            }, 1, 3);

            grid.Children.Add(DialpadButton[11], 2, 3);

            return grid;
        }

        /// <summary>
        /// Same 3x4 layout for entering an amount. The two bottom corner keys have empty labels and
        /// append an empty string, so pressing them only redraws the pad.
        /// </summary>
        public Grid getAmountPadGrid()
        {
            var grid = new Grid
            {
                Margin = new Thickness(DeviceDependent.SideInset(50), 0, DeviceDependent.SideInset(50), 0),
                VerticalOptions = LayoutOptions.CenterAndExpand

            };

            grid.Children.Add(new DialButton()
            {
                Text = "1",
                Command = new Command(() => ButtonClickedAmountPad(0, "1"))
            }, 0, 0);

            grid.Children.Add(new DialButton()
            {
                Text = "2",
                Command = new Command(() => ButtonClickedAmountPad(1, "2"))
            }, 1, 0);

            grid.Children.Add(new DialButton()
            {
                Text = "3",
                Command = new Command(() => ButtonClickedAmountPad(2, "3"))
            }, 2, 0);

            grid.Children.Add(new DialButton()
            {
                Text = "4",
                Command = new Command(() => ButtonClickedAmountPad(3, "4"))
            }, 0, 1);

            grid.Children.Add(new DialButton()
            {
                Text = "5",
                Command = new Command(() => ButtonClickedAmountPad(4, "5"))
            }, 1, 1);

            grid.Children.Add(new DialButton()
            {
                Text = "6",
                Command = new Command(() => ButtonClickedAmountPad(5, "6"))
            }, 2, 1);

            grid.Children.Add(new DialButton()
            {
                Text = "7",
                Command = new Command(() => ButtonClickedAmountPad(6, "7"))
            }, 0, 2);

            grid.Children.Add(new DialButton()
            {
                Text = "8",
                Command = new Command(() => ButtonClickedAmountPad(7, "8"))
            }, 1, 2);

            grid.Children.Add(new DialButton()
            {
                Text = "9",
                Command = new Command(() => ButtonClickedAmountPad(8, "9"))
            }, 2, 2);

            grid.Children.Add(new DialButton()       
            {
                Text = "",
                Command = new Command(() => ButtonClickedAmountPad(9, ""))
            }, 0, 3);

            grid.Children.Add(new DialButton()
            {
                Text = "0",
                Command = new Command(() => ButtonClickedAmountPad(10, "0"))
            }, 1, 3);

            grid.Children.Add(new DialButton()       
            {
                Text = "",
                Command = new Command(() => ButtonClickedAmountPad(11, ""))
            }, 2, 3);

            return grid;
        }
        /// <summary>
        /// Appends with no length limit and no leading-zero check; pressing 0, 0, 5 stores "005",
        /// which is displayed as 5.
        /// </summary>
        private void ButtonClickedAmountPad(int iButton, string s)
        {
            AmountPadEnteredValue += s;

            DisplayAmountPad();
        }

        public virtual void DisplayAmountPad()
        {
            double amt = 0;
            // TryParse leaves amt at 0 when the text is empty or does not parse, so an empty pad
            // shows a formatted zero. Parsing uses the current culture.
            double.TryParse(AmountPadEnteredValue, out amt);
            AmountDisplayLabel.Text = amt.FormatAmount(CurrencySymbolPosition.Default);

            // The erase icon and its enabled state follow whether any digits remain.
            if (AmountPadEnteredValue.Length > 0)
            {
                AmountEraseDigit.Image = "clear25.png";
                AmountEraseDigit.IsEnabled = true;
            } else
            {
                AmountEraseDigit.Image = "blacksquare25.png";
                AmountEraseDigit.IsEnabled = false;
            }

        }

        /// <summary>
        /// Puts the shared AmountDisplayLabel and AmountEraseDigit side by side on a black strip
        /// with proportional minimum height.
        /// </summary>
        public StackLayout GetAmountDisplay()
        {
            var ret = new StackLayout
           {
               Orientation = StackOrientation.Horizontal,
               HorizontalOptions = LayoutOptions.FillAndExpand,
               BackgroundColor = Color.Black,
               Margin = new Thickness(5, 0, 5, 0),
               Padding = new Thickness(5, 10, 5, 10),
               MinimumHeightRequest = DeviceDependent.proportionalHeight(50)
           };

            ret.Children.Add(AmountDisplayLabel);
            ret.Children.Add(AmountEraseDigit);

            return ret;
        }

        /// <summary>
        /// Row of add-contact icon, formatted number and erase icon; unlike the amount display, its
        /// minimum height is a fixed 50 rather than proportional.
        /// </summary>
        public StackLayout getPhoneDisplay()
        {
            StackLayout ret = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Black,
                Margin = new Thickness(5, 0, 5, 0),
                Padding = new Thickness(5, 10, 5, 10),
                MinimumHeightRequest = 50
        };

            ret.Children.Add(PhoneAddToContact);
            ret.Children.Add(PhoneDisplayLabel);
            ret.Children.Add(PhoneEraseDigit);

            return ret;
        }

        /// <summary>
        /// Ignores taps unless UpdateDisplay marked the current number valid. Otherwise it offers
        /// to add the number to an existing contact or create a new one.
        /// </summary>
        private void AddToContact(object obj)
        {
            if (PhoneAddContactEnabled)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Logger.Log(LogLevel.Info, "Add To Contacts");
                   
                    var action = await DisplayActionSheet(null, Translation.GetText(Trx.General_Cancel), null,
                        Translation.GetText(Trx.Contacts_AddToExistingContact),
                        Translation.GetText(Trx.Contacts_CreateNewContact));

                    // The choice is matched against the same translated strings given to
                    // DisplayActionSheet; Cancel or dismissal matches neither and does nothing.
                    if (action == Translation.GetText(Trx.Contacts_AddToExistingContact))
                    {
                        // Opens the contact page as a modal without awaiting it, passing the raw
                        // entered number rather than the sanitised one.
                        BaseApp.ShowModalPage(new AddToExistingContact(EnteredPhoneNum)).DoNotAwait();
                    }
                    else if (action == Translation.GetText(Trx.Contacts_CreateNewContact))
                    {
                        BaseApp.ShowModalPage(new AddContactView(EnteredPhoneNum)).DoNotAwait();
                    }
                });
            }
        }


        /// <summary>
        /// Handles every dial key. MyNumber, Blank and Contacts on keys 9 and 11 are dealt with and
        /// return early. Any other case, including IntlPlus, falls through and appends v subject to
        /// the length limits below.
        /// </summary>
        public virtual void ButtonClickedDialpad(int iButton, string v)
        {
            if (iButton == 9 || iButton == 11)
            {
                switch (ButtonType[iButton])
                {
                    case DialPadButtonType.MyNumber:
                        // Drops the first character of the account's stored phone number, e.g.
                        // "+123456" becomes "123456", and replaces whatever was typed.
                        EnteredPhoneNum = AccountInfo.phone.Substring(1);
                        UpdateDisplay();
                        return;

                    case DialPadButtonType.Blank:
                        return;

                    case DialPadButtonType.Contacts:
                        // The contact picker is awaited inside the main-thread callback, so this
                        // method returns at once and the number appears later, when the picker
                        // completes.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            var c = DependencyService.Get<IContacts>();
                            var selectedNumber = await c.ChooseContact();

                            // Only a chosen contact changes the entry; cancelling the picker
                            // leaves the typed number alone.
                            if (c.SelectedContact != null)
                            {
                                // Keeps only digits and "+", e.g. "(071) 234-56" becomes
                                // "07123456".
                                EnteredPhoneNum = Regex.Replace(selectedNumber, @"[^0123456789+]", "");
                                UpdateDisplay();
                                Logger.Log(LogLevel.Info, selectedNumber + "(" + c.SelectedContact.FullName + ")");
                            }
                        });
                        return;
                }
            }

            int maxLen = 0;

            // Limit phone entry, but note that maxlen in design is independent of local vs international
            if (EnteredPhoneNum.Length < 5)
            {
                // The first five characters are accepted without any limit; the limit only applies
                // from the sixth press on.
                EnteredPhoneNum += v;
            }
            else
            {
                // Shortcat 0 OR + Store#  +  CC # (for 0 or +, two digits and up to 15 for phone number)
                if (EnteredPhoneNum.Substring(0, 1) == "0" || EnteredPhoneNum.Substring(0, 1) == "+")
                {
                    // Numbers starting with 0 or + may grow to 18 characters.
                    maxLen = 18;
                }

                else if (EnteredPhoneNum.Substring(0, 1) == "1")
                {   // For North America
                    // A leading 1 allows 11 characters, e.g. "1" followed by ten digits.
                    maxLen = 11;
                }

                else
                {   // Assume regional till we can get from server
                    // Any other leading digit caps the entry at 9 characters.
                    maxLen = 9;
                }

                // A press beyond the limit is dropped, but the display is still refreshed below.
                if (EnteredPhoneNum.Length < maxLen)
                {
                    EnteredPhoneNum += v;
                }
            }

            // Redraws even when the digit was refused, so the icons and the Next state always
            // match the current entry.
            UpdateDisplay();
        }

        /// <summary>
        /// Central refresh after any change to EnteredPhoneNum. It formats the number for display,
        /// sanitises it with the default country code to decide validity, then syncs the icons, the
        /// tap flags, the optional process button, the Next button and the ValidPhoneEntry hook.
        /// </summary>
        public virtual void UpdateDisplay()
        {
            // Update phone display
            var formattedPhone = EnteredPhoneNum.FormatPhoneEntry();

            // An empty formatted result shows a single space, the same text the label starts with.
            PhoneDisplayLabel.Text = (formattedPhone == "") ? " " : formattedPhone;

            var sanitizedPhone = EnteredPhoneNum.SanitizePhone(PhoneNumber.DefaultCountryCode);
            Logger.Log(LogLevel.Info, "Sanitized phone number=" + sanitizedPhone);

            var validPhone = sanitizedPhone.ValidPhoneNumber();

            // Erase is offered for any non-empty entry, but add-contact only when the number is
            // also valid.
            if (EnteredPhoneNum.Length > 0)
            {
                PhoneEraseDigit.Source = "clear25.png";
                PhoneEraseDigitEnabled = true;

                if (validPhone)
                {
                    PhoneAddToContact.Source = "adduser25.png";
                    PhoneAddContactEnabled = true;
                } else
                {
                    PhoneAddToContact.Source = "blacksquare25.png";
                    PhoneAddContactEnabled = false;
                }
            }
            else
            {
                PhoneEraseDigit.Source = "blacksquare25.png";
                PhoneEraseDigitEnabled = false;
                PhoneAddToContact.Source = "blacksquare25.png";
                PhoneAddContactEnabled = false;
            }
           
            // DialpadProcessButton is optional, hence the null check.
            if (DialpadProcessButton != null)
                DialpadProcessButton.IsEnabled = validPhone;

            // Validity drives Next first and then the subclass hook, so an override of
            // ValidPhoneEntry sees Next already updated.
            EnableNextButton(validPhone);
            ValidPhoneEntry(validPhone);
        }

        /// <summary>
        /// Hides the status button and clears the number; UpdateDisplay then blanks the icons and
        /// disables Next. StatusMsg text and the amount values are left unchanged.
        /// </summary>
        public void ResetDisplay()
        {
            // Clears any error messages and resets back to the initial value
            StatusBtn.IsVisible = false;
            EnteredPhoneNum = "";
            UpdateDisplay();
        }

        /// <summary>
        /// Empty hook; subclasses supply what enabling the process button means.
        /// </summary>
        public virtual void EnableProcessButton(bool enabled)
        {
        }

        /// <summary>
        /// Called at the end of every UpdateDisplay with the current validity; empty here.
        /// </summary>
        public virtual void ValidPhoneEntry(bool valid)
        {
        }

        /// <summary>
        /// Shows a translated "Balance?" prompt in white on blue as a tappable placeholder, at a
        /// fixed size 12 rather than the device-scaled size SetBalance uses.
        /// </summary>
        public void ClearBalance()
        {
            BalanceLabel.Text = Translation.GetText(Trx.Menu_Balance) + "?";
            BalanceLabel.FontSize = 12;
            BalanceLabel.BackgroundColor = Color.Blue;
            BalanceLabel.TextColor = Color.White;
        }

        public void SetBalance(double bal)
        {

            // "F" uses the current culture's default number of decimals, e.g. 12.5 shows as
            // "12.50" under the invariant culture.
            BalanceLabel.Text = AccountInfo.GetCurrencySymbol() + " " + bal.ToString("F");
            BalanceLabel.FontSize = DeviceDependent.FontSize(18);
            BalanceLabel.BackgroundColor = Color.Transparent;
            BalanceLabel.TextColor = Color.Black;
        }

        /// <summary>
        /// Creates new Back and Next buttons on every call, replacing the fields, and wires them to
        /// the given actions with buttonHeight as their height. The new Next button starts enabled
        /// and green until EnableNextButton or SetNextButtonType restyles it.
        /// </summary>
        public StackLayout GetBackNextStack(Action ButtonClickedProcess, Action ButtonClickedBack, double buttonHeight)
        {
            BackButton = new LabelButton()
            {
                Text = "  « " + Translation.GetText(Trx.General_Back) + "  ",
                FontSize = DeviceDependent.FontSize(20),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Orange,
                TextColor = Color.White,
                Command = new Command(ButtonClickedBack),
                HeightRequest = buttonHeight
            };
            NextButton = new LabelButton()
            {
                Text = "  " + Translation.GetText(Trx.General_Next) + " »  ",
                FontSize = DeviceDependent.FontSize(20),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Green,
                TextColor = Color.White,
                Command = new Command(ButtonClickedProcess),
                HeightRequest = buttonHeight
            };
            var ret = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = DeviceDependent.proportionalWidth(30)
            };
            ret.Children.Add(BackButton);
            ret.Children.Add(NextButton);

            return ret;
        }

        /// <summary>
        /// The disabled look is yellow instead of orange; GetBackNextStack must have run, since
        /// BackButton is used without a null check.
        /// </summary>
        public virtual void EnableBackButton(bool enabled)
        {
            BackButton.IsEnabled = enabled;
            BackButton.BackgroundColor = enabled ? Color.Orange : Color.Yellow;
        }

        /// <summary>
        /// The flag is stored before the null check, so the state set before NextButton exists is
        /// still applied by later style updates.
        /// </summary>
        public virtual void EnableNextButton(bool enabled)
        {
            nextButtonEnabled = enabled;

            if (NextButton == null)
                return;

            NextButton.IsEnabled = enabled;

            UpdateNextButtonStyle();
        }

        /// <summary>
        /// A request belongs to this page when the requestor text equals this page's ToString()
        /// result.
        /// </summary>
        public bool RequestedByThisPage(string requestor)
        {
            return requestor == this.ToString();
        }
        /// <summary>
        /// Same test, applied to the "RequestorObject" field of a JSON reply.
        /// </summary>
        public bool RequestedByThisPage(JsonObj json)
        {
            return json.getString("RequestorObject") == this.ToString();
        }

        /// <summary>
        /// Next and Confirm differ in label and in colour pair; NextButton must already exist.
        /// </summary>
        public void SetNextButtonType(NextButtonType type)
        {
            nextButtonType = type;

            if (type == NextButtonType.Next)
                NextButton.Text = "  " + Translation.GetText(Trx.General_Next) + " »  ";
            else
                NextButton.Text = "  " + Translation.GetText(Trx.General_Confirm) + "  ";

            UpdateNextButtonStyle();
        }

        public void UpdateNextButtonStyle()
        {
            // Next is blue when enabled and light blue when not; Confirm is green or light green.
            if (nextButtonType == NextButtonType.Next)
                NextButton.BackgroundColor = nextButtonEnabled ? Color.Blue : Color.LightBlue;
            else
                NextButton.BackgroundColor = nextButtonEnabled ? Color.Green : Color.LightGreen;
        }
        /// <summary>
        /// The left frame holds the status message and status button, the right frame a fixed
        /// caption above the balance label. Both reuse the shared field controls rather than new
        /// ones.
        /// </summary>
        public StackLayout GetStatusStack()
        {
            var Result = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(DeviceDependent.proportionalHeight(5)),
                MinimumHeightRequest = DeviceDependent.proportionalHeight(50)
            };


            Result.Children.Add(new Frame
            {
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        StatusMsg,
                        StatusBtn
                    }
                },
                HasShadow = false,
                BorderColor = Color.Black,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(DeviceDependent.proportionalHeight(5))
            });

            Result.Children.Add(new Frame
            {
                BorderColor = Color.Black,
                HasShadow = false,
                Padding = new Thickness(DeviceDependent.proportionalHeight(5)),
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    Children =
                    {
                        new Label() {Text="Garvelio", TextColor=Color.Blue, HorizontalOptions=LayoutOptions.Center },
                        BalanceLabel
                    }
                }
            });

            return Result;
        }



        /// <summary>
        /// The optional reset runs first. The message then goes either into StatusMsg in green, or
        /// into a modal alert that is awaited until the user dismisses it.
        /// </summary>
        public async Task DisplaySuccessMessageAsync(string msg, bool resetDisplay, bool onStatusMsg = true)
        {
            if (resetDisplay) ResetDisplay();
            if (onStatusMsg)
            {
                StatusMsg.Text = msg;
                StatusMsg.TextColor = Color.Green;
            } else
            {
                await DisplayAlert(Translation.GetText(Trx.General_Success), msg, Translation.GetText(Trx.General_OK));

            }

        }



        /// <summary>
        /// Errors always use a modal alert and never the status line.
        /// </summary>
        public async Task DisplayErrorMessageAsync(string msg, bool resetDisplay)
        {
            if (resetDisplay) ResetDisplay();

            await DisplayAlert(Translation.GetText(Trx.General_Error), msg, Translation.GetText(Trx.General_OK));
        }

        /// <summary>
        /// Synchronous counterpart that writes an orange warning to the status line, after an
        /// optional reset.
        /// </summary>
        public void DisplayWarningMessage(string msg, bool resetDisplay)
        {
            if (resetDisplay) ResetDisplay();
            StatusMsg.Text = msg;
            StatusMsg.TextColor = Color.DarkOrange;
        }



        /// <summary>
        /// Builds one row of five columns: clear, minus one, the value label, plus one and plus
        /// five. Each button sends a short code to AmountButtonClicked.
        /// </summary>
        public Grid GetAmountGrid()
        {
            // Our Phone Pads display 4 values in a row, call them small amounts
            // Our Amount Pads display 5 values in a row, which is fewer pixels and since we add "-$", we'll reuse the smallest column size
            var minimumColWidth = DeviceDependent.proportionalWidth(80);

            // Loosely speaking, we're mimic'ing virtual Control Panel  amount buttons
            var ret = new Grid
            {
                Margin = new Thickness(5, 0, 5, 0),
                Padding = new Thickness(0),
                IsClippedToBounds = true

            };
            // Star widths 1:1:2:1:1 give the middle label two sixths of the width, e.g. 120 of 360
            // units, and each button 60.
            ret.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            ret.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            ret.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            ret.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            ret.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
 
            ret.Children.Add(new Button
            {
                BorderWidth = 1,
                FontSize = DeviceDependent.FontSize(30),
                TextColor = Color.White,
                BackgroundColor = Color.Orange,
                MinimumWidthRequest = minimumColWidth,
                Text = "C",
                Command = new Command(() => AmountButtonClicked("C"))
            }, 0, 0);

            ret.Children.Add(new Button
            {
                BorderWidth = 1,
                FontSize = DeviceDependent.FontSize(25),
                TextColor = Color.Black,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Black,
                Text = "-$",
                MinimumWidthRequest = minimumColWidth,
                Command = new Command(() => AmountButtonClicked("-"))
            }, 1, 0);

            // A zero-padding frame wraps the shared AmountGridLabel that DisplayAmountGridValue
            // rewrites.
            ret.Children.Add(new Frame
            {
                BackgroundColor = Color.Black,
                Content = AmountGridLabel,
                CornerRadius = (float)DeviceDependent.proportionalWidth(5),
                Padding = new Thickness(0)
            }, 2, 0);

            ret.Children.Add(new Button
            {
                BorderWidth = 1,
                FontSize = DeviceDependent.FontSize(25),
                TextColor = Color.Black,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Black,
                Text = "+$",
                MinimumWidthRequest = minimumColWidth,
                Command = new Command(() => AmountButtonClicked("+"))
            }, 3, 0);

            ret.Children.Add(new Button
            {
                BorderWidth = 1,
                FontSize = DeviceDependent.FontSize(25),
                TextColor = Color.Black,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Black,
                Text = "+$$",
                MinimumWidthRequest = minimumColWidth,
                Command = new Command(() => AmountButtonClicked("++"))
            }, 4, 0);

            return ret;
        }

        /// <summary>
        /// Clamps to the range 0 to 100: from 98, "++" gives 100, and from 0, "-" stays 0. An
        /// unknown code only redraws.
        /// </summary>
        private void AmountButtonClicked(string v)
        {
            switch (v)
            {
                case "C":
                    AmountGridAmount = 0;
                    break;

                case "-":
                    AmountGridAmount = Math.Max(0, AmountGridAmount - 1);
                    break;

                case "+":
                    AmountGridAmount = Math.Min(100, AmountGridAmount + 1);
                    break;

                case "++":
                    AmountGridAmount = Math.Min(100, AmountGridAmount + 5);
                    break;
            }

            DisplayAmountGridValue();
        }

        /// <summary>
        /// Format "#" prints no digits for zero, so a zero amount shows only the symbol and
        /// spacing. On devices under 280 wide, 7 is shown as symbol, two spaces, "7" and 25 as
        /// symbol then "25"; on wider ones a single space separates them.
        /// </summary>
        private void DisplayAmountGridValue()
        {
            if (DependencyService.Get<IAppVersion>().DeviceWidth < 280)
            {
                if (AmountGridAmount < 10)
                {
                    AmountGridLabel.Text = AccountInfo.GetCurrencySymbol() + "  " + AmountGridAmount.ToString("#").Trim();
                } else
                {
                    AmountGridLabel.Text = AccountInfo.GetCurrencySymbol() + AmountGridAmount.ToString("#").Trim();
                }
                
            } else
            {
                AmountGridLabel.Text = AccountInfo.GetCurrencySymbol() + " " + AmountGridAmount.ToString("#");
            }

        }

        /// <summary>
        /// Subscribes only while the page is visible. The handler reads the balance for
        /// userAccountType again and applies it through the main thread before touching the label.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // These both update the same thing and we just want the last one
            // Balance update after completing another transaction where we show new balance
            // As far as I know, it is the only which could return a different value
            MessagingCenter.Subscribe<APICall>(this, "BalanceUpdated", (APICall obj) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SetBalance(AccountInfo.GetBalance(userAccountType));
                });
            });
        }

        /// <summary>
        /// Removes the subscription made in OnAppearing before the base teardown, so a hidden page
        /// stops updating its balance.
        /// </summary>
        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<APICall>(this, "BalanceUpdated");


            base.OnDisappearing();
        }




    }


}
