/*
 * A base content page that draws its own top bar instead of the navigation bar, keeps a cart badge
 * and a wallet balance label in step through messages, and decides how the page closes. Setting
 * menuType picks the bar's left control and also TerminationMethod, so set it before GetNavStack
 * runs. Each GetNavStack call builds new controls and rebinds cartLabel, BalanceLabel and Cart to
 * them, so the message handlers update only the latest bar. ClosePage queues ClosePageAsync on the
 * main thread, which unsubscribes from the messages and then goes to a page or pops modal pages.
 * Subclasses hook in through InitializeItems, MenuBackClicked, OnAppearingInherit and
 * OnDisappearingInherit.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZendeTo
{
    public class CustomContentDetailPage : ContentPage
    {
        /// <summary>
        /// The menu and back tap handlers check this guard, set it to 1 while they start a close,
        /// and reset it to 0 afterwards.
        /// </summary>
        private int _tapCount = 0;
        private Label cartLabel;

        MenuType _menuType;

        /// <summary>
        /// The setter also sets TerminationMethod: MainMenu gives GotoMainPage and any other value
        /// gives ModalPop. A later assignment to menuType overwrites any TerminationMethod set
        /// before it.
        /// </summary>
        public MenuType menuType
        {
            get
            {
                return _menuType;
            }
            set
            {
                _menuType = value;
                if (_menuType == MenuType.MainMenu)
                    TerminationMethod = PageTerminationMethod.GotoMainPage;
                else
                    TerminationMethod = PageTerminationMethod.ModalPop;
            }
        }

        /// <summary>
        /// HideIfNoItems shows the cart icon only while the cart holds at least one item, and Show
        /// always shows it (see ShowHideCart).
        /// </summary>
        public CartDisplayType cartDisplay = CartDisplayType.HideIfNoItems;
        public PageTerminationMethod TerminationMethod = PageTerminationMethod.GotoMainPage;
        public List<Button> TopMenuButtons = new List<Button>();
        public PermissionCategories[] RequiredPermissions;

        /// <summary>
        /// This only decides whether GetNavStack puts BalanceLabel into the bar; the label is built
        /// and updated either way.
        /// </summary>
        public bool ShowBalance = false;
        /// <summary>
        /// True while Content is shrunk for the keyboard. It pairs each shrink with one restore, so
        /// the height changes by PopupKeyboardSize once in each direction.
        /// </summary>
        public bool keyboardShown = false;

        /// <summary>
        /// GetNavStack returns this as it is when menuType is CustomNavigation; nothing in this
        /// class assigns it, so a subclass must set it.
        /// </summary>
        public StackLayout CustomNavigationStack;
        public Label BalanceLabel;
        private static int TopBarHeight = 40;
        private Grid Cart;
        private bool CartShown;

        public CustomContentDetailPage() : base()
        {
            // The page draws its own top bar through GetNavStack, so the platform navigation bar
            // is hidden.
            NavigationPage.SetHasNavigationBar(this, false);

            // Both subscriptions last until CleanupPage removes them.
            MessagingCenter.Subscribe<Page>(this, "CartUpdated", CartUpdatedAction);
            MessagingCenter.Subscribe<APICall>(this, "BalanceUpdated",(obj)=> {
                // BalanceLabel is null until GetNavStack has run, so balance messages that arrive
                // earlier are dropped.
                if (BalanceLabel != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        BalanceLabel.Text = Translation.GetText(Trx.General_Wallet) + ": " + CurrencyExtension.FormatAmount(AccountInfo.balance, CurrencySymbolPosition.Default);
                    });
                }
            });

            BackgroundColor = Color.Black;
        }

        /// <summary>
        /// Builds the horizontal bar in this order: menu icon (MainMenu) or back icon and text
        /// (Back), then TopMenuButtons, the optional balance, and last the cart icon with its count
        /// badge.
        /// </summary>
        public StackLayout GetNavStack()
        {
            if (menuType == MenuType.CustomNavigation)
            {
                return CustomNavigationStack;
            }

            // The device-dependent top margin sets how far the bar sits from the top edge.
            double topMargin = DeviceDependent.TopMargin;

            StackLayout GridText = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, topMargin, 10, 0),
            };

            if (menuType == MenuType.MainMenu)
            {
                var menuIcon = new Image
                {
                    Source = "squaredmenu50.png",
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = TopBarHeight,
                    WidthRequest = TopBarHeight
                };

                var tapMenu = new TapGestureRecognizer();
                tapMenu.NumberOfTapsRequired = 1;
                tapMenu.Tapped += BtnMenuTapGesture_Tapped;
                menuIcon.GestureRecognizers.Add(tapMenu);
                GridText.Children.Add(menuIcon);
            }
            else if (menuType == MenuType.Back)
            {
                StackLayout lytBack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                };

                lytBack.Children.Add(new Image
                {
                    Source = "icons8backfilledbl32.png",
                    HeightRequest = TopBarHeight,
                    WidthRequest = TopBarHeight,
                });

                lytBack.Children.Add(new Label
                {
                    Text = Translation.GetText(Trx.General_Back),
                    TextColor = Color.FromRgb(0, 150, 255),
                    FontSize = 20,
                    VerticalOptions = LayoutOptions.Center
                });

                var tapBack = new TapGestureRecognizer();
                tapBack.NumberOfTapsRequired = 1;
                tapBack.Tapped += BtnBackTapGesture_Tapped;
                lytBack.GestureRecognizers.Add(tapBack);
                GridText.Children.Add(lytBack);

            }
            // Buttons must be in TopMenuButtons before this call; buttons added later do not
            // appear in this bar.
            foreach (Button b in TopMenuButtons)
            {
                Logger.Log(LogLevel.Info, "Adding Button to Menu: " + b.Text);
                b.HorizontalOptions = LayoutOptions.End;
                GridText.Children.Add(b);
                
            }

            // The label is built even when ShowBalance is false, so the BalanceUpdated handler has
            // a label to write to once the bar exists.
            BalanceLabel = new Label
            {
                Text = Translation.GetText(Trx.General_Wallet) + ": " + CurrencyExtension.FormatAmount(AccountInfo.balance, CurrencySymbolPosition.Default),
                TextColor = Color.White,
                FontSize = DeviceDependent.FontSize(20),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End
            };
            if (ShowBalance)
            {
                GridText.Children.Add(BalanceLabel);
            }

           
            // An empty cart gives blank badge text here rather than "0".
            cartLabel = new Label
            {
                TextColor = Color.White,
                BackgroundColor = Color.Red,
                FontSize = 13,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 20,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 3, 0),
                Text = ShoppingCart.TotalItemCount() > 0 ? ShoppingCart.TotalItemCount().ToString() : ""
            };

            // The Grid has no rows or columns, so the badge sits over the icon in the same cell.
            // It starts hidden until ShowHideCart sets its real visibility.
            Cart = new Grid
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsVisible = false,
                Children =
                  {
                       new Image {
                              Source = "icons8sellstockfilled0096FF50.png",
                              HorizontalOptions = LayoutOptions.End,
                              VerticalOptions = LayoutOptions.Center,
                              HeightRequest = TopBarHeight,
                              WidthRequest = TopBarHeight
                      },
                      cartLabel
                  }
            };

            var tap = new TapGestureRecognizer();
            tap.NumberOfTapsRequired = 1;
            // Tapping the cart closes this page and opens ShoppingCartPage.
            tap.Tapped += BtnCartTapGesture_Tapped;

            Cart.GestureRecognizers.Add(tap);

            GridText.Children.Add(Cart);

            ShowHideCart();
            
            return GridText;
        }

        /// <summary>
        /// For example, HideIfNoItems with 0 items hides the icon and with 2 items shows it; Show
        /// always shows it. Cart must already exist, so this runs only after GetNavStack has built
        /// it.
        /// </summary>
        private void ShowHideCart()
        {
            Cart.IsVisible = cartDisplay == CartDisplayType.Show || (cartDisplay == CartDisplayType.HideIfNoItems && ShoppingCart.TotalItemCount() > 0);
        }

        public virtual void InitializeItems()
        {
            //An overridable inherited method for pages to initilize
            //all items escpecially ones that inherit
            //eg. switch checks.
        }

        private void BtnMenuTapGesture_Tapped(object sender, System.EventArgs e)
        {
            if (_tapCount < 1)
            {
                _tapCount = 1;
                // With GotoMainPage termination this goes straight to "MainPage"; with ModalPop it
                // pops this page first and then goes to "MainPage".
                ClosePage("MainPage", null, false, 1);
                _tapCount = 0;
            }
        }

        private void BtnBackTapGesture_Tapped(object sender, System.EventArgs e)
        {
            if (_tapCount < 1)
            {
                _tapCount = 1;
                // The subclass hook runs before the close is queued, while the subscriptions are
                // still active.
                MenuBackClicked();
                // An empty gotoPage means GotoMainPage termination returns to the main page, and
                // ModalPop only pops this page.
                ClosePage("", null, false, 1);
                _tapCount = 0;
            }
        }

        public virtual void MenuBackClicked()
        {
            // This method is overridable by any pages that want to do extra things when back is clicked
        }

        private void BtnCartTapGesture_Tapped(object sender, System.EventArgs e)
        {
            // Uses the default arguments, so with ModalPop termination this page is popped before
            // ShoppingCartPage opens.
            ClosePage("ShoppingCartPage");
        }

        void CartUpdatedAction(Page obj)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The count is written even when it is 0, unlike the first badge text set in
                // GetNavStack.
                string CartText = ShoppingCart.TotalItemCount().ToString();

                // cartLabel is null until GetNavStack builds the bar, so updates that come before
                // that are skipped.
                if (cartLabel != null)
                {
                    cartLabel.Text = CartText;
                    ShowHideCart();
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            OnAppearingInherit();
        }

        //An overridable inherited method for pages to
        // use when controls have been initialized
        public virtual void OnAppearingInherit()
        {
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            OnDisappearingInherit();
        }

        // An overridable inherited method for pages to
        // use before the class has been disposed
        public virtual void OnDisappearingInherit()
        {
        }

        /// <summary>
        /// Shrinks Content by the platform's PopupKeyboardSize over 250 ms. For example, with a
        /// size of 300, bounds of 360x640 become 360x340. Bounds with zero size are ignored, and
        /// keyboardShown stops a second shrink.
        /// </summary>
        public void OnKeyboardPresent(object sender, EventArgs args)
        {
            double top = Content.Bounds.Top;
            double left = Content.Bounds.Left;
            double width = Content.Bounds.Width;
            double height = Content.Bounds.Height;
            Logger.Log(LogLevel.Info, "Current view to: " + left + ", " + top + ", " + width + ", " + height);
            Logger.Log(LogLevel.Info, "Resizing view to: 0, 0, " + width + ", " + height);
            if (width > 0 && height > 0 && !keyboardShown)
            {
                keyboardShown = true;
                Content.LayoutTo(new Rectangle(
                    left,
                    top,
                    width,
                    height - DependencyService.Get<IAppVersion>().PopupKeyboardSize), 250);
            }
        }

        /// <summary>
        /// Adds the same PopupKeyboardSize back, but only after a shrink; for example, 340 returns
        /// to 640.
        /// </summary>
        public void OnKeyboardNotPresent(object sender, EventArgs args)
        {
            if (keyboardShown)
            {
                double top = Content.Bounds.Top;
                double left = Content.Bounds.Left;
                double width = Content.Bounds.Width;
                double height = Content.Bounds.Height;
                Content.LayoutTo(new Rectangle(
                    left,
                    top,
                    width,
                    height + DependencyService.Get<IAppVersion>().PopupKeyboardSize), 250);
                keyboardShown = false;
            }
        }

        /// <summary>
        /// The title, the message and the OK button text all come from Translation.
        /// </summary>
        public async Task DisplaySuccessAlert(Trx trx)
        {
            await DisplayAlert(Translation.GetText(Trx.General_Success), Translation.GetText(trx), Translation.GetText(Trx.General_OK));
        }

        public async Task DisplayErrorAlert(Trx trx)
        {
            await DisplayAlert(Translation.GetText(Trx.General_Error), Translation.GetText(trx), Translation.GetText(Trx.General_OK));
        }

        /// <summary>
        /// Returns at once and runs ClosePageAsync later on the main thread, so callers cannot
        /// await the close.
        /// </summary>
        public virtual void ClosePage(string gotoPage = "", object gotoParam = null, bool PopAll = false, int nPages = 1)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => { await ClosePageAsync(gotoPage, gotoParam, PopAll, nPages); });
        }

        /// <summary>
        /// It removes each subscription made in the constructor; an override that skips base leaves
        /// the page subscribed after it closes.
        /// </summary>
        public virtual void CleanupPage()
        {
            MessagingCenter.Unsubscribe<Page>(this, "CartUpdated");
            MessagingCenter.Unsubscribe<APICall>(this, "BalanceUpdated");
        }

        /// <summary>
        /// gotoPage must not be null, because its Length is read. ModalPop pops every modal page
        /// when PopAll is set, otherwise pops nPages pages when nPages is above 1, otherwise pops
        /// only this page, and then opens gotoPage if it is non-empty. Any TerminationMethod other
        /// than these two skips popping and only handles gotoPage.
        /// </summary>
        public virtual async Task ClosePageAsync(string gotoPage = "", object gotoParam = null, bool PopAll = false, int nPages = 1)
        {
            // Unsubscribes first, so the message handlers stop touching this page while and after
            // it closes.
            CleanupPage();

            // GotoMainPage goes to gotoPage when it is given, otherwise to the main page, and
            // returns without popping anything.
            if (TerminationMethod == PageTerminationMethod.GotoMainPage)
            {
                if (gotoPage.Length > 0)
                {
                    MainLink.GotoPage(gotoPage, gotoParam);
                }
                else
                {
                    BaseApp.GotoMainPage();
                }
                return;
            }
            else if (TerminationMethod == PageTerminationMethod.ModalPop)
            {
                if (PopAll)
                {
                    await BaseApp.PopAllModalPages();
                }
                else if (nPages > 1)
                {
                    await BaseApp.PopPages(nPages);
                }
                else
                {
                    await BaseApp.PopModalPage(this);
                }
            }
            if (gotoPage.Length > 0)
            {
                MainLink.GotoPage(gotoPage, gotoParam);
            }

        }

        /// <summary>
        /// Replaces the whole content with a new top bar above a LoadingView; the page leaves this
        /// state only when its content is set again.
        /// </summary>
        public void ShowLoading()
        {
            StackLayout layout = new StackLayout();
            layout.Children.Add(GetNavStack());
            layout.Children.Add(new LoadingView());
            this.Content = layout;
        }
    }
}
