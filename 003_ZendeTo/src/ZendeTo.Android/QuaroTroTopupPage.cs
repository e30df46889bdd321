/*
 * Runs a step-by-step wizard for buying airtime or a product for a phone number, or for cashing
 * out to one. The static topupStep moves from phone entry through provider selection, product
 * selection and amount entry to confirm. NextClicked and BackClicked change that step, and
 * ShowStepPage draws the matching screen. Screens that need server data (provider and product
 * lists, the phone check) send a request and return. MessagingCenter handlers filtered by
 * RequestedByThisPage then redraw when the reply arrives. The sale reply is handled in
 * DoSaleResponseAsync, and CleanupPage removes every subscription the constructor made.
 */
using System; 
using System.Collections.Generic; 
using System.Threading.Tasks; 
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ZendeTo.Mobile;
namespace ZendeTo
{ 
	/// <summary>
	/// Most wizard state is held in static fields, so it is shared by every instance of this page.
	/// The constructor resets it with ResetEntries, but the static purchaseType and PageParameter
	/// are overwritten by whichever instance was built last.
	/// </summary>
	public class QuaroTroTopupPage : BaseTopupPage
	{
        /// <summary>
        /// Current wizard step. ShowStepPage reads it; NextClicked, BackClicked and the response
        /// handlers write it; ResetEntries returns it to PhoneEntry.
        /// </summary>
        private static QuaroTroTopupStep topupStep = QuaroTroTopupStep.PhoneEntry;
        /// <summary>
        /// Sanitized number that last passed resaleCheckPhone with msg_no 200. The provider,
        /// product and amount screens compare the entered number against it, and on any mismatch
        /// they send a new check instead of drawing, so editing the number always forces a fresh
        /// lookup.
        /// </summary>
        private static string ProductPhoneNumber = "";
        /// <summary>
        /// Country id from the last successful phone check. Provider lists are filtered by it, and
        /// skipProviderSelection tests it. Until a check succeeds it keeps its initial value, or
        /// the value left by an earlier instance.
        /// </summary>
        private static int airtimePhoneCountryCode = 225;
        /// <summary>
        /// Provider id from the phone check, resolved with AccountInfo.GetProvider to preselect a
        /// provider or to pick it outright when provider selection is skipped.
        /// </summary>
        private static int airtimePhoneProvider = 0;
        /// <summary>
        /// Product id from the phone check, resolved with AccountInfo.GetProduct to preselect a
        /// product unless PageParameter supplies a different id.
        /// </summary>
        private static int airtimePhoneProduct = 0;
        private static double airtimePhoneAmount = 0;
        /// <summary>
        /// Set by the phone check. Cash-out is allowed to continue only when this is true.
        /// </summary>
        private static bool IsQuaroTroPhone = false;
        /// <summary>
        /// Provider chosen in the list or taken from the phone check. ResetEntries leaves it set,
        /// so the next provider list preselects it again.
        /// </summary>
        private static Provider SelectedProvider;
        /// <summary>
        /// Product chosen in the list or preselected. It must be non-null before a non-airtime sale
        /// or a non-airtime confirm screen is built, because both dereference it.
        /// </summary>
        private static Product SelectedProduct;
		

        private static double SelectedAmount = 0;
        /// <summary>
        /// Amount typed on the amount pad, parsed when leaving amount entry. It falls back to 0 if
        /// parsing fails.
        /// </summary>
        private static double CallingCardAmount = 0;

        private double TitleFontSize = DeviceDependent.FontSize(22);
        private ObservableCollection<PaymentMethod> PaymentPickerItems = new ObservableCollection<PaymentMethod>();
        private Grid DialPadGrid;
        private StackLayout PhoneNumberDisplay;
        private StackLayout BackNextStack;
        /// <summary>
        /// Rebuilt each time the provider screen is drawn. SelectProvider is a no-op while it is
        /// null.
        /// </summary>
        private VFListView ProviderListView;
        /// <summary>
        /// Rebuilt each time the product screen is drawn. ResetEntries and SelectProduct check it
        /// for null because it exists only after a product screen has been shown.
        /// </summary>
        private VFListView ProductListView;
        /// <summary>
        /// Single host whose Content each Show method replaces. The shared PhoneNumberDisplay,
        /// DialPadGrid and BackNextStack views are moved into each new layout.
        /// </summary>
        private ContentView MainDisplayArea;

        /// <summary>
        /// Only changes the wording of the success and failure messages in DoSaleResponseAsync.
        /// ResetEntries clears it.
        /// </summary>
        static bool CreditCardCharged = false;

        private static Month ExpiryMonth = Month.Months[0];

        /// <summary>
        /// Chooses the flow. CashOut goes from phone entry straight to amount entry and calls
        /// PerformCashOut. Airtime sends product code 1. Other types send SelectedProduct's code
        /// and show its name on the confirm screen.
        /// </summary>
        private static QuaroTroPurchaseType purchaseType;
        /// <summary>
        /// Page argument. When it parses as an int, it is the id of a product to preselect and jump
        /// past. When it is non-empty, Back from amount entry returns to phone entry.
        /// </summary>
        private static string PageParameter = "";
        Entry CCNumberEntry, CVVEntry, ZipCodeEntry;
        PaymentMethod AvailableCreditPaymentMethod;
        Picker ExpiryMonthPicker, ExpiryYearPicker;

        /// <summary>
        /// The order of setup matters. The shared views and MainDisplayArea must exist before
        /// ShowStepPage places them. ResetEntries runs first so a new page starts at phone entry
        /// even though the step is static.
        /// </summary>
        public QuaroTroTopupPage(string param, QuaroTroPurchaseType topupTyp = QuaroTroPurchaseType.Airtime)
        {
            this.ShowBalance = true;

            PageParameter = param;
            purchaseType = topupTyp;
            // Sets the shared account type. DoSaleResponseAsync reads it when it requests the
            // balance refresh after a sale.
            BaseTopupPage.userAccountType = UserAccountType.User;


            PhoneNumberDisplay = getPhoneDisplay();
            DialPadGrid = getDialPadGrid();
            SetButtonType(11, DialPadButtonType.Contacts);

            // One Back/Next bar wired to this page's handlers, reused on every step screen.
            BackNextStack = GetBackNextStack(NextClicked, BackClicked, DeviceDependent.proportionalHeight(70)); 

            MainDisplayArea = new ContentView { VerticalOptions = LayoutOptions.FillAndExpand }; 

            ResetEntries();
            ShowStepPage();

            Content = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 10),
                Children =
                {
                     GetNavStack()     ,
                     MainDisplayArea
                }
            };

            AvailableCreditPaymentMethod = new PaymentMethod(PaymentType.AvailableCredit, null);
            PopulatePaymentMethods();

            // Both list-update messages go to ShowProviderSelectionPage, even when the product
            // screen made the request. That method re-runs its checks from the top and moves on to
            // product selection itself when provider selection is skipped.
            MessagingCenter.Subscribe<AccountInfo, string>(this, "ProvidersUpdated", (obj, requestor) =>
            {
                if (RequestedByThisPage(requestor))
                {
                    Device.BeginInvokeOnMainThread(() => { ShowProviderSelectionPage(); });
                }
            });

            MessagingCenter.Subscribe<AccountInfo, string>(this, "ProductsUpdated", (obj, requestor) =>
            {
                if (RequestedByThisPage(requestor))
                {
                    Device.BeginInvokeOnMainThread(() => { ShowProviderSelectionPage(); });
                }
            });
            // The phone-check reply is marshalled to the main thread inside CheckPhoneResponse.
            // The sale reply is marshalled here before DoSaleResponseAsync runs.
            MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseresaleCheckPhone", (obj, json) => { if (RequestedByThisPage(json)) { CheckPhoneResponse(obj, json); } });
            MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseresaleDoSale", (obj, json) => { if (RequestedByThisPage(json)) { Device.BeginInvokeOnMainThread(async () => { await DoSaleResponseAsync(json); }); } });
        }

        /// <summary>
        /// Handles the resaleCheckPhone reply. Only msg_no 200 counts as success; any other value,
        /// including a missing one (read as 0), unblocks the UI, shows an error and returns to
        /// phone entry.
        /// </summary>
        void CheckPhoneResponse(APICall obj, JsonObj json)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                //Validate Response
                int msgNo = json.getInt("msg_no", 0); 

                if (msgNo == 200)
                {
                    // Records the number that was checked. This makes the number-mismatch test in
                    // the Show methods pass, so the next redraw goes on instead of checking again.
                    ProductPhoneNumber = BaseTopupPage.EnteredPhoneNum.SanitizePhone(); 
                    airtimePhoneProvider = json.getInt("id_resale_provider", 0);
                    airtimePhoneProduct = json.getInt("id_resale_product", 0);
                    airtimePhoneAmount = json.getDouble("amount", 0);
                    airtimePhoneCountryCode = json.getInt("id_country", 0); 
                    IsQuaroTroPhone = json.getBoolean("IsQuaroTro", false);  
                    // Cash-out needs the number to be flagged by the check. Its balance then
                    // bounds the amount in ValidScreenEntries. Other purchase types continue to
                    // provider selection, which unblocks the UI once its own checks pass.
                    if(purchaseType == QuaroTroPurchaseType.CashOut)
                    {
                        await BaseApp.UnblockInterface(); 
                        if(IsQuaroTroPhone)
                        {
                            AvailableCashOutBalance = json.getDouble("QuaroTroBalance", 0);
                            topupStep = QuaroTroTopupStep.AmountEntry;
                            ShowStepPage(); 
                        } else
                        {
                            // The alert is not awaited, so the screen switches back to phone entry
                            // while the alert is still showing.
                            DisplayErrorAlert(Trx.Error_PhoneNotQuaroTro).DoNotAwait();
                            topupStep = QuaroTroTopupStep.PhoneEntry;
                            ShowStepPage();
                        }
                    } else
                    {
                        ShowProviderSelectionPage();
                    }
                } else
                {
                    await BaseApp.UnblockInterface();
                    await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);
                    topupStep = QuaroTroTopupStep.PhoneEntry;
                    ShowStepPage(); 
                }
            });
        }

        /// <summary>
        /// Draws the phone entry screen. Next is enabled only when the sanitized entered number
        /// passes ValidPhoneNumber, which is checked against the current value when the screen is
        /// drawn.
        /// </summary>
        void ShowPhoneNumberPad()
        {
            MainDisplayArea.Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, DeviceDependent.proportionalHeight(15)),
                Children =
                {
                     new Label(){Text = Translation.GetText( Trx.Topup_WhatIsPhoneNumber) + "?", FontSize = TitleFontSize, Margin = new Thickness(15, DeviceDependent.proportionalHeight(10), 15, DeviceDependent.proportionalHeight(10)), HorizontalOptions = LayoutOptions.Center, TextColor = Color.White},
                     new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, Children = { PhoneNumberDisplay, new ContentView { VerticalOptions = LayoutOptions.FillAndExpand, Content = DialPadGrid }, BackNextStack } }
                }
            };

            EnableNextButton(StringExtensions.ValidPhoneNumber(BaseTopupPage.EnteredPhoneNum.SanitizePhone()));
        }
        /// <summary>
        /// Moves one step back and redraws. Phone entry has no case because its Back button is
        /// disabled by ShowStepPage.
        /// </summary>
        void BackClicked()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                switch (topupStep)
                {
                    case QuaroTroTopupStep.Confirm:
                        topupStep = QuaroTroTopupStep.AmountEntry;
                        break;

                    case QuaroTroTopupStep.AmountEntry:
                        // Cash-out never visits the selection screens. A page opened with a
                        // parameter skipped them because its product was preselected, so both
                        // cases return to phone entry.
                        if (purchaseType == QuaroTroPurchaseType.CashOut)
                        {
                            topupStep = QuaroTroTopupStep.PhoneEntry;
                        }
                        else
                        if (PageParameter == "")
                        {
                            topupStep = QuaroTroTopupStep.ProductSelection;
                        }
                        else
                        {
                            topupStep = QuaroTroTopupStep.PhoneEntry;
                        }
                        break;

                    case QuaroTroTopupStep.ProductSelection:
                        // When provider selection was skipped going forward, it is skipped going
                        // back too.
                        if (skipProviderSelection())
                        {
                            topupStep = QuaroTroTopupStep.PhoneEntry;
                        }
                        else
                        {
                            topupStep = QuaroTroTopupStep.ProviderSelection;
                        }
                        break;

                    case QuaroTroTopupStep.ProviderSelection:
                        topupStep = QuaroTroTopupStep.PhoneEntry;
                        break;
                }

                ShowStepPage();
            });
        }

		/// <summary>
		/// Validates the current screen first, which may await a confirm dialog, then advances one
		/// step. Confirm does not redraw here; the cash-out or sale result decides what is shown
		/// next.
		/// </summary>
		void NextClicked()
		{
            Logger.Log(LogLevel.Info, "Next Clicked");
            Device.BeginInvokeOnMainThread(async () => 
            {
                bool validEntries = await ValidScreenEntries(topupStep); 
                if (!validEntries)
                    return;
                Logger.Log(LogLevel.Info, "Checking Step");
                switch (topupStep)
                {
                    case QuaroTroTopupStep.PhoneEntry:
                        // Cash-out goes straight to amount entry. The amount screen's number check
                        // then triggers resaleCheckPhone, and its reply sets the balance and
                        // redraws amount entry.
                        if (purchaseType == QuaroTroPurchaseType.CashOut)
                        {
                            topupStep = QuaroTroTopupStep.AmountEntry;
                        }
                        else
                        {
                            topupStep = QuaroTroTopupStep.ProviderSelection;
                        }
                        break;

                    case QuaroTroTopupStep.ProviderSelection:
                        topupStep = QuaroTroTopupStep.ProductSelection;
                        break;

                    case QuaroTroTopupStep.ProductSelection:
                        topupStep = QuaroTroTopupStep.AmountEntry;
                        break;

                    case QuaroTroTopupStep.AmountEntry:
                        Logger.Log(LogLevel.Info, "Step is Amount Entry"); 
                        try
                        {
                            // double.Parse throws on empty or malformed text. For example, "" or
                            // "12a" gives 0 through the catch, while "15" gives 15.
                            CallingCardAmount = double.Parse(BaseTopupPage.AmountPadEnteredValue);
                        }
                        catch
                        {
                            CallingCardAmount = 0;
                        }
                        topupStep = QuaroTroTopupStep.Confirm;
                        break;

                    case QuaroTroTopupStep.Confirm:
                        Logger.Log(LogLevel.Info, "Doing Topup"); 
                        if (purchaseType == QuaroTroPurchaseType.CashOut)
                        {
                            PerformCashOut(); 
                        } else
                        {
                            PerformTopup();
                        }
                        return;
                }

                ShowStepPage();
            });
		}

        /// <summary>
        /// Sends a cash-out for the entered number and amount. When no request id is held yet
        /// (requestId &lt; 0), it only asks for one and returns; the cash-out is sent on a later
        /// Done press.
        /// </summary>
        void PerformCashOut()
        {
            if (AccountInfo.requestId < 0)
            {
                AccountInfo.getNextRequestId();
                return; 
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                await BaseApp.BlockInterface();

                // The API call is awaited on a background task so the main thread is not held
                // while waiting. Its result is then marshalled back to update the UI.
                Task.Run(async () =>
                {
                    JsonObj json = await APICall.CallAndWaitAsync("DoCashOut", "&requestId=" + AccountInfo.requestId + "&topupPhone=" + BaseTopupPage.EnteredPhoneNum.SanitizePhone() + "&amount=" + PurchaseAmount(), true);


                    int msgno = json.getInt("msg_no", 0);
                    // Every reply except msg_no 499 uses up the request id, so the next request
                    // carries a new one.
                    if (msgno != 499)
                    {
                        AccountInfo.IncrementRequestId();
                    }                         
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await BaseApp.UnblockInterface();
                        // On success the shared entries are cleared before closing the page. On
                        // failure the page stays on the confirm step so Done can be pressed again.
                        if (msgno == 200)
                        {
                            await DisplaySuccessAlert(Trx.General_Success);
                            ResetEntries();
                            ClosePage("", null, false, 1);
                        } else
                        {
                            DisplayErrorAlert(Trx.Error_UnableToCompleteRequest).DoNotAwait();
                        }
                    });
                }).DoNotAwait();
            });
        }

        /// <summary>
        /// pm is built with PaymentType.AvailableCredit, so the card branch below is skipped and
        /// control passes to PerformProductSale.
        /// </summary>
        void PerformTopup()
        {
            PaymentMethod pm = new PaymentMethod(PaymentType.AvailableCredit, null);

            if (pm.paymentType != PaymentType.AvailableCredit)
            {
                if (AccountInfo.requestId < 0)
                {
                    AccountInfo.getNextRequestId(); 
                    return; 
                }
                var creditCard = pm.creditCard;
                string ccDetailsStr = "";
                // Two-digit month followed by the last two characters of the year. For example,
                // month 03 and year "2027" give "0327".
                string expiry = ((Month)ExpiryMonthPicker.SelectedItem).getTwoDigitMonth() + ((string)ExpiryYearPicker.SelectedItem).Substring(2);

                if (pm.paymentType == PaymentType.CreditCardStored)
                {
                    ccDetailsStr = "&idcc=" + creditCard.Id + "&charge_cc_cvv=" + CVVEntry.Text;
                }
                else
                {
                    ccDetailsStr = "&charge_cc_number=" + CCNumberEntry.Text + "&charge_cc_expiry=" + expiry + "&charge_cc_cvv=" + CVVEntry.Text + "&charge_cc_zipcode=" + ZipCodeEntry.Text;
                }

                // Charges at least the account minimum. For example, a purchase of 2 with
                // MinCCChargeAmount 5 gives 5, and a purchase of 8 gives 8.
                double chargeAmount = PurchaseAmount() < AccountInfo.MinCCChargeAmount ? AccountInfo.MinCCChargeAmount : PurchaseAmount();
                return; 
            }

            PerformProductSale(); 
        }

		/// <summary>
		/// Returns false for an airtime purchase to the account's own phone, comparing against the
		/// number sanitized with "1". Otherwise returns true when the entered amount does not
		/// exceed AccountInfo.balance.
		/// </summary>
		bool CanUseExistingCredit()
		{
            if(purchaseType == QuaroTroPurchaseType.Airtime && BaseTopupPage.EnteredPhoneNum.SanitizePhone("1") == AccountInfo.phone)
            {
                return false; 
            }

            if (PurchaseAmount() <= AccountInfo.balance)
				return true;
			return false;
		}

		/// <summary>
		/// Draws the screen for the current step, then sets the buttons. The provider and product
		/// screens draw later on the main-thread queue, but the button state set here does not
		/// depend on them.
		/// </summary>
		void ShowStepPage()
		{
            switch(topupStep)
            {
                case QuaroTroTopupStep.PhoneEntry:
                    ShowPhoneNumberPad();
                    break;

                case QuaroTroTopupStep.ProviderSelection:
                    ShowProviderSelectionPage();
                    break; 

                case QuaroTroTopupStep.ProductSelection:
                    ShowProductSelectionPage();
                    break;

                case QuaroTroTopupStep.AmountEntry:
                    ShowAmountEntryPage();
                    break;

                case QuaroTroTopupStep.Confirm:
                    ShowConfirmScreen();
                    break;
            }

            // Back is disabled only on the first step, and Next becomes Done only on confirm.
            EnableBackButton(topupStep != QuaroTroTopupStep.PhoneEntry);
            SetNextButtonType(topupStep == QuaroTroTopupStep.Confirm ? NextButtonType.Done : NextButtonType.Next);
            
        }

        /// <summary>
        /// Draws the product list once several conditions hold: providers are loaded, products are
        /// loaded, the number has been checked, and a provider is chosen. A missing condition
        /// triggers a request or a redirect, then returns. Replies come back through the
        /// constructor's subscriptions.
        /// </summary>
        void ShowProductSelectionPage()
        {
            Device.BeginInvokeOnMainThread(async () => {
                if (AccountInfo.Providers.Count == 0)
                {
                    AccountInfo.UpdateProviders(this);
                    return;
                }

                if (AccountInfo.Products.Count == 0)
                {
                    AccountInfo.UpdateProducts(this);
                    return;
                }

                string enteredReceiverNumber = BaseTopupPage.EnteredPhoneNum.SanitizePhone();
                if (enteredReceiverNumber != ProductPhoneNumber)
                {
                    BaseApp.ApiCall("resaleCheckPhone", "&checkphone=" + enteredReceiverNumber, true, true, this).DoNotAwait();
                    return;
                }

                if(SelectedProvider == null)
                {
                    await DisplayErrorAlert(Trx.Topup_CarrierNotSelected); 
                    topupStep = QuaroTroTopupStep.ProviderSelection;
                    ShowStepPage(); 
                    return; 
                }

                Logger.Log(LogLevel.Info, "Displaying products for provider " + SelectedProvider);

                Product foundSelectedProduct = null;
                // Default preselection comes from the phone check. A numeric PageParameter
                // replaces it below.
                Product airtimeProduct = AccountInfo.GetProduct(airtimePhoneProduct); 
                bool settingProduct = false; 

                // If incoming parameter is product... set it. 
                if(PageParameter != "")
                {
                    if(int.TryParse(PageParameter, out int selIdProduct))
                    {
                        airtimeProduct = AccountInfo.GetProduct(selIdProduct);
                        settingProduct = true;
                    }
                }


                List<Product> productsForProvider = new List<Product>();
                foreach (Product product in AccountInfo.Products)
                {
                    if(product == airtimeProduct)
                    {
                        Logger.Log(LogLevel.Info, "Selected Product found"); 
                    }

                    if (!AccountInfo.ShowAirtimePINs && product.Type == ProductType.AirtimePIN)
                        continue; // skip THIS product as account preference disables it. 
                    // A product is kept when its operator is the selected provider. It is also
                    // kept when it is Airtime or InternationalRecharge and its operator shares the
                    // selected provider's CountryCode. AirtimePIN products are dropped first when
                    // the account hides them.
                    if (product.Operator == SelectedProvider || ((product.Category == ProductCategory.Airtime || product.Category == ProductCategory.InternationalRecharge) && product.Operator.CountryCode == SelectedProvider.CountryCode))
                    {
                        Logger.Log(LogLevel.Info, "Found a product for Provider: " + product); 
                        productsForProvider.Add(product);

                        // An earlier choice in SelectedProduct wins. The check's or parameter's
                        // product is used only when nothing is selected yet.
                        if (SelectedProduct == null && product == airtimeProduct)
                        {
                            foundSelectedProduct = product;
                        }

                        if (product == SelectedProduct)
                        {
                            foundSelectedProduct = product;
                        }
                    }
                }

                // With a parameter product, the list is never shown. The product is selected and
                // the wizard jumps to amount entry, or returns to phone entry when that product is
                // not among the provider's products.
                if (settingProduct)
                {
                    if (foundSelectedProduct == null)
                    {
                        await DisplayErrorAlert(Trx.Topup_PhoneNumberNoMatchProduct);
                        topupStep = QuaroTroTopupStep.PhoneEntry;
                        ShowStepPage();
                        return; 
                    }
                    SelectedProduct = foundSelectedProduct;
                    topupStep = QuaroTroTopupStep.AmountEntry;
                    ShowStepPage();
                    return;
                }

                if (productsForProvider.Count == 0)
                {
                    await DisplayErrorAlert(Trx.Topup_NoProductsForCarrier);
                    topupStep = QuaroTroTopupStep.PhoneEntry;
                    ShowStepPage();
                    return; 
                }

                // Sorts by Name with string.CompareTo, which is culture-sensitive.
                productsForProvider.Sort((Product x, Product y) => { return x.Name.CompareTo(y.Name); });

                // A new list is built on every visit, and the selection handler is attached to
                // that new instance.
                ProductListView = new VFListView
                {
                    ItemsSource = productsForProvider,
                    SelectionMode = ListViewSelectionMode.Single,
                    ItemTemplate = new DataTemplate(() =>
                    {
                        Label textLabel = new Label() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
                        textLabel.SetBinding(Label.TextProperty, "Name");
                        BoxView colorView = new BoxView { WidthRequest = DeviceDependent.proportionalWidth(20), HeightRequest = DeviceDependent.proportionalWidth(20), VerticalOptions = LayoutOptions.Center };
                        colorView.SetBinding(BoxView.BackgroundColorProperty, "SelectedColor");
                        StackLayout buttonStack = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(10, 3, 3, 3), Children = { colorView, textLabel } };
                        return new ViewCell { View = buttonStack };
                    })
                };
                if (DeviceDependent.IsAndroid())
                {
                    ProductListView.BackgroundColor = DeviceDependent.TableBackgroundColor;
                }
                ProductListView.ItemSelected += ProductListView_ItemSelected;

                MainDisplayArea.Content = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(0, 0, 0, 20), Children = { new Label() { Text = Translation.GetText(Trx.Topup_WhichProduct) + "?", FontSize = TitleFontSize, Margin = new Thickness(15, 30, 15, 10), HorizontalOptions = LayoutOptions.Center, TextColor = Color.White }, ProductListView, new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, Children = { BackNextStack } } } };
                // Highlights the preselected product, or passes null when none was found.
                SelectProduct(foundSelectedProduct);
            });
            // Runs before the queued drawing above, so Next is enabled even when that code then
            // redirects.
            EnableNextButton(true);
        }

        private void ProductListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            SelectedProduct = (Product)e.SelectedItem;
        }

        /// <summary>
        /// Selects and centers the item in the current product list. Does nothing before a product
        /// list has been built.
        /// </summary>
        public void SelectProduct(Product product, bool fromListView = false)
        {
            if (ProductListView != null)
            {
                ProductListView.SelectItemFromSource(product, bindProperty: false);
                ProductListView.ScrollTo(product, ScrollToPosition.Center, true);
            }
        }

        /// <summary>
        /// True only when the checked phone's country id equals 188. In that case the provider
        /// comes straight from the phone check and the provider list is never shown.
        /// </summary>
        bool skipProviderSelection()
        {
            return airtimePhoneCountryCode == 188;
        }

        /// <summary>
        /// Uses the same chain as the product screen: ensure providers and products are loaded, and
        /// ensure the entered number has been checked. The UI is blocked while the lists are
        /// loading and unblocked once the number check has passed.
        /// </summary>
        void ShowProviderSelectionPage()
        {
            Device.BeginInvokeOnMainThread(async () => { 

                if (AccountInfo.Providers.Count == 0)
                {
                    Logger.Log(LogLevel.Info, "Requesting Provider Update."); 
                    await BaseApp.BlockInterface();
                    AccountInfo.UpdateProviders(this);
                    return;
                } else
                {
                    Logger.Log(LogLevel.Info, "Providers OK."); 
                }

                if (AccountInfo.Products.Count == 0)
                {
                    Logger.Log(LogLevel.Info, "Requesting Product Update."); 
                    await BaseApp.BlockInterface();
                    AccountInfo.UpdateProducts(this);
                    return;
                } else
                {
                    Logger.Log(LogLevel.Info, "Products OK.");
                }

                string enteredReceiverNumber = BaseTopupPage.EnteredPhoneNum.SanitizePhone();
                if (enteredReceiverNumber != ProductPhoneNumber)
                {
                    BaseApp.ApiCall("resaleCheckPhone", "&checkphone=" + enteredReceiverNumber, true, true, this).DoNotAwait();
                    return;
                }

                await BaseApp.UnblockInterface();

                if (skipProviderSelection())
                {
                    Logger.Log(LogLevel.Info, "Skipping Provider Selection."); 
                    // With selection skipped, a provider id from the check that cannot be found
                    // sends the user back to correct the number.
                    SelectedProvider = AccountInfo.GetProvider(airtimePhoneProvider);
                    Logger.Log(LogLevel.Info, "Selected Provider is: " + (SelectedProvider == null ? "Null" : SelectedProvider.ToString()));
                    if (SelectedProvider == null)
                    {
                        await DisplayErrorAlert(Trx.Topup_CheckPhoneNum);
                        topupStep = QuaroTroTopupStep.PhoneEntry;
                        ShowStepPage();
                        return;
                    }
                    topupStep = QuaroTroTopupStep.ProductSelection;
                    ShowStepPage();
                    return;
                }

                Logger.Log(LogLevel.Debug, "Error: Need to implement Provider Selection fall through");

                Provider foundSelectedProvider = null;
                Provider airtimeProvider = AccountInfo.GetProvider(airtimePhoneProvider);

                // Lists every provider whose CountryCode equals the checked phone's country. A
                // previously chosen provider is preselected before the one the phone check
                // reported.
                List<Provider> providersForCountry = new List<Provider>();
                foreach (Provider provider in AccountInfo.Providers)
                {
                    if (provider == airtimeProvider)
                    {
                        Logger.Log(LogLevel.Info, "Selected Provider found");
                    }

                    if(provider.CountryCode == airtimePhoneCountryCode)
                    {
                        Logger.Log(LogLevel.Info, "Found a Provider for Country: " + provider);
                        providersForCountry.Add(provider);

                        if (SelectedProvider == null && provider == airtimeProvider)
                        {
                            foundSelectedProvider = provider;
                        }

                        if (provider == SelectedProvider)
                        {
                            foundSelectedProvider = provider;
                        }
                    }
                }

                // No provider for the country returns the user to phone entry with an error.
                if (providersForCountry.Count == 0)
                {
                    await DisplayErrorAlert(Trx.Topup_NoProductsForCarrier);
                    topupStep = QuaroTroTopupStep.PhoneEntry;
                    ShowStepPage();
                    return; 
                }

                providersForCountry.Sort((Provider x, Provider y) => { return x.Name.CompareTo(y.Name); });

                // RecycleElement reuses cells while scrolling. Each cell shows the provider Name
                // and a box bound to SelectedColor.
                ProviderListView = new VFListView(ListViewCachingStrategy.RecycleElement, false)
                {
                    ItemsSource = providersForCountry,
                    SelectionMode = ListViewSelectionMode.Single,
                    ItemTemplate = new DataTemplate(() =>
                    {
                        Label textLabel = new Label() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
                        textLabel.SetBinding(Label.TextProperty, "Name");
                        BoxView colorView = new BoxView { WidthRequest = DeviceDependent.proportionalWidth(20), HeightRequest = DeviceDependent.proportionalWidth(20), VerticalOptions = LayoutOptions.Center };
                        colorView.SetBinding(BoxView.BackgroundColorProperty, "SelectedColor");
                        StackLayout buttonStack = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(10, 3, 3, 3), Children = { colorView, textLabel } };
                        return new ViewCell { View = buttonStack };
                    })
                };
                if (DeviceDependent.IsAndroid())
                {
                    ProviderListView.BackgroundColor = DeviceDependent.TableBackgroundColor;
                }
                ProviderListView.ItemSelected += ProviderListView_ItemSelected;

                MainDisplayArea.Content = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(0, 0, 0, 20), Children = { new Label() { Text = Translation.GetText(Trx.Topup_WhichProduct) + "?", FontSize = TitleFontSize, Margin = new Thickness(15, 30, 15, 10), HorizontalOptions = LayoutOptions.Center, TextColor = Color.White }, ProviderListView, new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, Children = { BackNextStack } } } };
                // Highlights the preselected provider, or passes null when none matched.
                SelectProvider(foundSelectedProvider);
            });
        }

        private void ProviderListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            SelectedProvider = (Provider)e.SelectedItem;
        }

        /// <summary>
        /// Selects and centers the item in the current provider list. Does nothing before a
        /// provider list has been built.
        /// </summary>
        public void SelectProvider(Provider provider, bool fromListView = false)
        {
            if (ProviderListView != null)
            {
                ProviderListView.SelectItemFromSource(provider, bindProperty: false);
                ProviderListView.ScrollTo(provider, ScrollToPosition.Center, true);
            }
        }
        /// <summary>
        /// Only cash-out amount entry is checked; every other step passes. For example, with a
        /// balance of 50 and an entry of 60, an admin is asked to confirm and anyone else gets an
        /// error and stays on the screen.
        /// </summary>
        async Task<bool> ValidScreenEntries(QuaroTroTopupStep iScreen)
        {
            if (iScreen == QuaroTroTopupStep.AmountEntry)
            {
                if(purchaseType == QuaroTroPurchaseType.CashOut)
                {
                    if (PurchaseAmount() > AvailableCashOutBalance)
                    {
                        bool allowOverride = AccountInfo.GetAccessLevel(AccountLevelFlag.Admin) > 0;
                        if(allowOverride)
                        {
                            var selection = await this.DisplayAlert(Translation.GetText(Trx.General_Confirm), Translation.GetText(Trx.Topup_ExceedsAvailableBalance), Translation.GetText(Trx.General_Continue), Translation.GetText(Trx.General_Cancel));
                            if (selection)
                                return true;
                            else
                                return false;
                        }
                        else
                        {
                            DisplayErrorAlert(Trx.Topup_ExceedsAvailableBalance).DoNotAwait();
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        void PopulatePaymentMethods()
        {
        }
        
        /// <summary>
        /// Instance field, unlike the static state. It is set by the cash-out phone check, and on a
        /// new page it starts at 0 until that check succeeds.
        /// </summary>
        double AvailableCashOutBalance; 

        /// <summary>
        /// Parses the amount pad text with double.TryParse, so empty or invalid text gives 0. For
        /// example, "12.5" gives 12.5 when the current culture uses "." as the decimal separator.
        /// </summary>
        public double PurchaseAmount()
        {
            double amt = 0;

            double.TryParse(AmountPadEnteredValue, out amt);

            return amt;
        }


        /// <summary>
        /// Sends the sale. Like cash-out, it first makes sure a request id exists. Airtime uses
        /// product code 1, and other types need SelectedProduct to be set. The reply arrives
        /// through the APIResponseresaleDoSale subscription.
        /// </summary>
        void PerformProductSale()
		{
            Logger.Log(LogLevel.Info, "airtimeDoSale"); 
			if (AccountInfo.requestId < 0)
			{
				AccountInfo.getNextRequestId(); 
				return; 
			}
            int prodCode = 0;
            if (purchaseType == QuaroTroPurchaseType.Airtime)
            {
                prodCode = 1;
            }
            else
            {
                prodCode = SelectedProduct.ProductCode;
            }

            BaseApp.ApiCall("resaleDoSale", "&pendingOK=1&requestId=" + AccountInfo.requestId + "&productCode=" + prodCode + "&topupPhone=" + EnteredPhoneNum.SanitizePhone() + "&denomination=" + PurchaseAmount(), true, true, this).DoNotAwait(); 
        }

		void ShowAmountEntryPage()
		{
            // A number changed since the last check sends a new check instead of drawing. The
            // check's reply decides which screen follows.
            string enteredReceiverNumber = EnteredPhoneNum.SanitizePhone();
            if (enteredReceiverNumber != ProductPhoneNumber)
            {
                BaseApp.ApiCall("resaleCheckPhone", "&checkphone=" + enteredReceiverNumber, true, true, this).DoNotAwait();
                return;
            }

            Logger.Log(LogLevel.Info, "Show amount entry");  
            MainDisplayArea.Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 20),
                Children =
                 {
                      new Label(){Text = Translation.GetText( Trx.Topup_CreditAmount) + ":", FontSize = TitleFontSize, Margin = new Thickness(15, DeviceDependent.proportionalHeight(10), 15, DeviceDependent.proportionalHeight(10)), HorizontalOptions = LayoutOptions.Center, TextColor = Color.White},
                      new Label(){Text = purchaseType == QuaroTroPurchaseType.CashOut ? Translation.GetText(Trx.Topup_AvailableBalance) + ": " + AvailableCashOutBalance.FormatAmount() : "", FontSize = TitleFontSize, Margin = new Thickness(15, 0, 15, DeviceDependent.proportionalHeight(5)), HorizontalOptions = LayoutOptions.Center, TextColor = Color.SkyBlue},
                      GetAmountDisplay() ,
                      getAmountPadGrid() ,
                      new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, Children = { BackNextStack } }
                 }
            };
            DisplayAmountPad();
        }

        /// <summary>
        /// Builds the summary grid. Row 0 is the phone, row 1 is the product (omitted for
        /// cash-out), then the amount, then a two-column separator. ccrow tracks the next free row,
        /// so for cash-out the amount lands on row 1 and the separator on row 2.
        /// </summary>
        private void ShowConfirmScreen()
        {
            Logger.Log(LogLevel.Info, "Displaying confirm screen ...");

            string productString = PurchaseAmount().FormatAmount() + " " + Translation.GetText(Trx.Topup_Credit);
            // Airtime and cash-out show the amount as credit. Every other type shows
            // SelectedProduct, which must be set.
            if (purchaseType != QuaroTroPurchaseType.Airtime && purchaseType != QuaroTroPurchaseType.CashOut)
            {
                productString = SelectedProduct.ToString(); 
            }

            Grid ccConfirmGrid = new Grid { HorizontalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(5, 20, 5, 10), ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) } }, RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }, new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }, new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }, new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } } };

            Grid ccInputGrid = new Grid { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(5, 5, 5, 5), ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } } };

            int ccrow = 0;

            ccConfirmGrid.Children.Add(new Label { Text = Translation.GetText(Trx.General_Phone) + ":", HorizontalOptions = LayoutOptions.End, TextColor = Color.White }, 0, ccrow);
            ccConfirmGrid.Children.Add(new Label { Text = EnteredPhoneNum.SanitizePhone().FormatPhone(), TextColor = Color.White }, 1, ccrow);
            ccrow++;
            if (purchaseType != QuaroTroPurchaseType.CashOut)
            {
                ccConfirmGrid.Children.Add(new Label { Text = Translation.GetText(Trx.General_Product) + ":", HorizontalOptions = LayoutOptions.End, TextColor = Color.White }, 0, ccrow);
                ccConfirmGrid.Children.Add(new Label { Text = productString, TextColor = Color.White }, 1, ccrow);
                ccrow++;
            }
            ccConfirmGrid.Children.Add(new Label { Text = Translation.GetText(Trx.General_Amount) + ":", HorizontalOptions = LayoutOptions.End, TextColor = Color.White }, 0, ccrow);
            ccConfirmGrid.Children.Add(new Label { Text = PurchaseAmount().FormatAmount() + (purchaseType == QuaroTroPurchaseType.CashOut ? (" " + Translation.GetText(Trx.Menu_CashOut)) : ""), TextColor = Color.White }, 1, ccrow);
            ccrow++;

            ccConfirmGrid.Children.Add(new BoxView { HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(5, 5, 5, 5) }, 0, 2, ccrow, ccrow + 1);
            ccrow++;


            MainDisplayArea.Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 20),
                Children =
                {
                     new Label(){Text = Translation.GetText(Trx.General_Confirm) + "?", FontSize = TitleFontSize, Margin = new Thickness(15, 30, 15, 10), HorizontalOptions = LayoutOptions.Center, TextColor = Color.White},
                     ccConfirmGrid  ,
                     ccInputGrid  ,
                     new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, Children = { BackNextStack } }
                }
            };
        }

        /// <summary>
        /// Handles the sale reply. The interface is unblocked first so the result dialogs can be
        /// used. The request id is advanced for every msg_no except 499.
        /// </summary>
        async Task DoSaleResponseAsync(JsonObj json)
        {
            await BaseApp.UnblockInterface();

            int msgNo = json.getInt("msg_no", 0);
            if (msgNo != 499)
            {
                AccountInfo.IncrementRequestId(); 
            }

            // On success it clears the entries and returns to phone entry, then requests account
            // info without waiting so the shown balance is refreshed. On failure the state is kept
            // and the step stays on confirm.
            if (msgNo == 200)
            {
                string message = Translation.GetText(Trx.General_TransactionCompleted) + ".\n";
                if(CreditCardCharged)
                {
                    message = message + " " + Translation.GetText(Trx.Payment_CreditCardCharged);
                }
                await DisplaySuccessMessageAsync(message, false);
                Logger.Log(LogLevel.Info, "Resetting Pages");
                ResetEntries();
                ShowStepPage();
                BaseApp.ApiCall("info", "", false, userAccountType == UserAccountType.User).DoNotAwait(); // update balance. Since this is a standard API call, we don't have to wait to get info and do it now. 
            }
            else
            {
                string message = Translation.GetText(Trx.Topup_TopupFailed) + ".\n\n";
                if (CreditCardCharged)
                {
                    message = message + " " + Translation.GetText(Trx.Topup_CCChargedUseOrTransfer);
                }

                await DisplayErrorMessageAsync(message, false);
            }
        }

        /// <summary>
        /// Clears the per-purchase state and returns to phone entry. Clearing ProductPhoneNumber
        /// forces a new phone check. SelectedProvider and the ids from the phone check are kept.
        /// </summary>
        void ResetEntries()
        {
            CreditCardCharged = false;
            BaseTopupPage.EnteredPhoneNum = "";
            ProductPhoneNumber = "";
            BaseTopupPage.AmountPadEnteredValue = "";
            if (ProductListView != null)
            {
                ProductListView.SelectItemFromSource(null); 
            }

            SelectedProduct = null;
            SelectedAmount = 0;
            topupStep = QuaroTroTopupStep.PhoneEntry;
            UpdateDisplay();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Removes the four subscriptions made in the constructor, so later messages no longer
        /// reach this page.
        /// </summary>
        public override void CleanupPage()
        {
            base.CleanupPage();
            MessagingCenter.Unsubscribe<AccountInfo, string>(this, "ProvidersUpdated");
            MessagingCenter.Unsubscribe<AccountInfo, string>(this, "ProductsUpdated");
            MessagingCenter.Unsubscribe<APICall, JsonObj>(this, "APIResponseresaleCheckPhone");
            MessagingCenter.Unsubscribe<APICall, JsonObj>(this, "APIResponseresaleDoSale");
        }
    }

}
