/*
 * Builds a tappable link and routes page names to screens. The constructor wraps a label in a
 * dark, full-width view and stores a page name; tapping it calls GotoPage with that name. GotoPage
 * logs an analytics event, then compares the name against a long chain of string literals and
 * usually replaces BaseApp.MasterDetailPage.Detail with a new BaseNavigationPage wrapping a
 * freshly built page. Its optional param and param2 are cast to whatever type the matched branch
 * needs. After any branch it closes the master pane and refreshes the cart badge, and
 * PermissionsGranted decides whether the taxi page opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;

namespace ZendeTo
{
    /// <summary>
    /// This is a temporary visual on the Main page linking to one of many 
    /// implemented pages. This can be removed at a later point when a more 
    /// custom approach is taken.
    /// </summary>
    public class MainLink : ContentView
    {
        /// <summary>
        /// Creates a link that shows name as blue text and opens the page named by classn when
        /// tapped. The tap passes no extra arguments, so param and param2 are null for every link
        /// built this way.
        /// </summary>
        public MainLink(string name, string classn)
        {
            // The 20-unit top and bottom margins give each link a taller tap target inside the
            // dark background.
            Content = new Label
            {
                Text = name,
                Margin = new Thickness(0, 20, 0, 20),           
                TextColor = Color.FromRgb(0, 150, 255),
                HorizontalTextAlignment = TextAlignment.Start
            };

            HorizontalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = Color.FromRgb(30, 30, 30);

            // Stored in a field so the tap handler reads the name when the tap happens, not when
            // the constructor runs.
            className = classn;


            // Code taken from 'https://docs.microsoft.com/en-gb/xamarin/xamarin-forms/app-fundamentals/gestures'
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            // A single tap is enough to trigger navigation; the event arguments are ignored.
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                GotoPage(className);
            };
            GestureRecognizers.Add(tapGestureRecognizer);    
        }

        /// <summary>
        /// Page name matched by GotoPage; it is set once in the constructor.
        /// </summary>
        private string className;

        /// <summary>
        /// Goes to specified page.
        /// </summary>
        public static void GotoPage(string className, object param=null, object param2 = null)
        {
            // A null param is logged as the text "Null", so the analytics dictionary never holds a
            // null value; any other object is logged through its ToString().
            var myParam = param == null ? "Null" : param.ToString();
            // Every call is logged, including names that match no branch, with the page name under
            // "Category".
            Analytics.TrackEvent("MainLink GotoPage", new Dictionary<string, string>() { { "Category", className }, { "Param", myParam } });

            // Nothing below changes this flag, so the master pane is closed after every call.
            bool ToggleMaster = false;

            // The main page goes through BaseApp.GotoMainPage instead of replacing Detail here.
            if(className == "MainPage")
            {
                BaseApp.GotoMainPage();
            }
            else if(className == "MyLocationPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new MyLocationPage());
            }
            else if (className == "LocationsPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new LocationsPage());
            }
            else if (className == "SendLocationPage")
            {
                // param is cast to Location, so callers of this branch must pass a Location
                // object.
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new SendLocation((Location)param));
            }
            else if (className == "ShoppingCartPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new ShoppingCartPage());
            }
            else if (className == "MyOrdersPage")
            {                
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new MyOrders());
            }
            else if (className == "DriverOrdersPage")
            {
                // Driver order list of undelivered orders. param is an optional user ID as text
                // and param2 an optional OrderType.
                long UserID = 0;

                string P = param == null ? "" : (string)param;
                // TryParse sets UserID to 0 when parsing fails, so "42" gives 42, while "abc" or a
                // null param both give 0.
                Int64.TryParse(P, out UserID);

                // A null param2 becomes OrderType.Blank; any other value must be an OrderType, or
                // the unboxing cast throws.
                var ot = param2 == null ? OrderType.Blank : (OrderType)param2;
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new BaseOrderListPage(ListRecordsType.NotDelivered, OrderListType.Driver, UserID, null, ot));
            }
            else if (className == "DriverOrdersPageHistory")
            {
                // Same parsing as the driver branch above, but the list shows orders that have
                // been delivered.
                long UserID = 0;

                string P = param == null ? "" : (string)param;
                Int64.TryParse(P, out UserID);

                var ot = param2 == null ? OrderType.Blank : (OrderType)param2;
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new BaseOrderListPage(ListRecordsType.Delivered, OrderListType.Driver, UserID, null, ot));              
            }
            else if (className == "ShopPage")
            {
                // Opens the category display for store group 0.
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new BaseCategoryDisplayPage(StoreGroup.GetGroup(0)));
            }
            else if (className == "TilePage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new TilePage(BaseApp.TileGroups));
            }
            else if (className == "SystemSettingsPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new SystemSettingsPage());
            }
            else if (className == "TaxiChoosePickupLocPage")
            {
                // Location permission is requested first. The SIP request starts only if location
                // was granted, so a denied location shows its own alert and SIP is never asked
                // for.
                BaseApp.RequestPermission(PermissionCategories.Location, (locgranted) =>
                {
                    if (locgranted)
                    {
                        BaseApp.RequestPermission(PermissionCategories.SIP, (sipgranted) =>
                        {
                            // Both the page swap and the alert change the UI from inside a
                            // permission callback, so they are posted to the main thread.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                if (sipgranted)
                                {
                                     BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new TaxiChoosePickupLocPage());
                                }
                                else
                                {
                                    BaseApp.MasterDetailPage.DisplayAlert("Error", "Please grant the permissions. The permissions are required to be able to talk to taxi drivers.", "OK");
                                } 
                            });
                        });
                    }
                    else
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            BaseApp.MasterDetailPage.DisplayAlert("Error", "Please grant location tracking permissions. The permissions are required to determine your current location for taxi pickup.", "OK");
                        });       
                    }          
                });
            }
            else if (className == "TaxiPage")
            {
                // When a permission is missing, PermissionsGranted has already requested it and no
                // page opens. The master pane is still closed and the badge refreshed below.
                if (PermissionsGranted(new PermissionCategories[] { PermissionCategories.SIP, PermissionCategories.Location }))
                {
                    BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new TaxiPage());
                }                 
            }
            else if (className == "PharmacyPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new PharmacyPage());
            }
            else if (className == "AllOrdersPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new BaseOrderListPage(ListRecordsType.All, OrderListType.Customer));
            }
            else if (className == "TaxiSettingsPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new TaxiSettingsPage());
            }
            else if (className == "TowRequestPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestTowPage());
            }
            else if (className == "TaxiDriverViewPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new TaxiDriverViewPage());
            }
            else if (className == "CallCSPage")
            {
                // The in-call page is given an empty list of name/value items and ends by going to
                // the main page.
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new InCallPage("c1", "Customer Service", PageTerminationMethod.GotoMainPage, new List<NameValueItem>()));
            }
            else if (className == "QuaroTroTopupPage")
            {
                // A null param becomes an empty string; any other value must be a string for the
                // cast to succeed.
                string P = param == null ? "" : (string)param;             
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new QuaroTroTopupPage(P, QuaroTroPurchaseType.Airtime));
            }
            else if (className == "OrderAdminPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new BaseOrderListPage(ListRecordsType.All, OrderListType.Admin));
            }
            else if (className == "AdminAlertsPage")
            {                
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new AdminAlertsPage(0));
            }
            else if (className == "RequestDeliveryPickupLocPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestDeliveryPickupLocPage());
            }
            else if (className == "RequestDeliveryDestLocPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestDeliveryDestLocPage());
            }
            else if (className == "RequestDeliverySizePage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestDeliverySizePage());
            }
            else if (className == "RequestDeliveryWeightCatPage")
            {               
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestDeliveryWeightCatPage());
            }
            else if (className == "RequestDeliveryWeightNumPage")
            {               
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestDeliveryWeightNumPage());
            }
            else if (className == "RequestDeliveryPhotoChoosePage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestDeliveryPhotoChoosePage());                
            }
            else if (className == "RequestDeliveryItemDescPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestDeliveryItemDescPage());
            }
            else if (className == "RequestDeliveryConfirmPage")
            {
                // The delivery confirmation page is built with a null argument here.
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestDeliveryConfirmPage(null));
            }
            else if (className == "RequestTowPickupLocPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestTowPickupLocPage());
            }
            else if (className == "RequestTowDestLocPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestTowDestLocPage());
            }
            else if (className == "RequestTowPhotoChoosePage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestTowPhotoChoosePage());
            }
            else if (className == "RequestTowItemDescPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestTowItemDescPage());
            }
            else if (className == "RequestTowPaymentPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestTowPaymentPage());
            }
            else if (className == "RequestTowConfirmPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestTowConfirmPage());
            }
            else if (className == "RequestSepticLocationPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestSepticLocationPage());
            }
            else if (className == "RequestSepticSizePage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestSepticSizePage());
            }
            else if (className == "RequestSepticPaymentPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestSepticPaymentPage());
            }
            else if (className == "RequestSepticConfirmPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestSepticConfirmPage());
            }
            else if (className == "UsersPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new UsersPage());
            }
            else if(className == "SettingsPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new SettingsPage());
            }
            else if (className == "TrackOrderDriverPage")
            {
                string P = param == null ? "" : (string)param;     
                // Tracks a driver whose identifier comes from param as a string, or an empty
                // string when param is null. The map starts at position (0, 0) and uses the van
                // image as its marker.
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new BaseTrackUserLocationPage(P, "Driver", new Xamarin.Forms.Maps.Position(0, 0), "van50.png"));               
            }
            else if (className == "TaxiChooseRideTypePage")
            {           
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new TaxiChooseRideTypePage());
            }
            else if (className == "RequestSepticPictureSizePage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestSepticPictureSizePage());
            }
            else if (className == "RequestDeliveryPaymentPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestDeliveryPaymentPage());
            }
            else if (className == "RequestDeliverySizeOtherPage")
            {           
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestDeliverySizeOtherPage());
            }
            else if (className == "RequestDeliveryPaymentLocPage")
            {           
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestDeliveryPaymentLocPage());
            }
            else if (className == "DeliveryPickupPhotoPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new DeliveryPickupPhotoPage());
            }
            else if (className == "DeliveryPickupNotesPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new DeliveryPickupNotesPage());
            }
            else if (className == "DriverSettingsPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new DriverSettingsPage());
            }
            else if(className == "ShareOrderPage")
            {       
                // param must be a GenericOrder, because it is cast before the page is built.
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new ShareOrderPage((GenericOrder)param));
            }
            else if (className == "ShareOrderUserTypePage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new ShareOrderUserTypePage());
            }
            else if (className == "RequestDeliveryProcessingPage")
            {
                // param must be a DeliveryOrder for this cast.
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new RequestDeliveryProcessingPage((DeliveryOrder)param));
            }
            else if (className == "DriverSignupServicePage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new DriverSignupServicePage());
            }
            else if (className == "DriverSignupAutoClassPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new DriverSignupAutoClassPage());
            }
            else if (className == "DriverSignupSepticAutoSizePage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new DriverSignupSepticAutoSizePage());
            }
            else if (className == "DriverSignupDriverPicturePage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new DriverSignupDriverPicturePage());
            }
            else if (className == "DriverSignupAutoPicturePage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new DriverSignupAutoPicturePage());
            }
            else if (className == "DriverSignupDriverInfoPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new DriverSignupDriverInfoPage());
            }
            else if (className == "SignupPendingPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new SignupPendingPage());
            }
            else if (className == "CashOutPage")
            {
                // Cash-out reuses the top-up page with an empty string and the CashOut purchase
                // type, while the top-up branch passes param with the Airtime type.
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new QuaroTroTopupPage("", QuaroTroPurchaseType.CashOut));
            }
            else if(className == "PromotionsPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new PromotionsPage());
            }
            else if(className == "SendPromoPage")
            {
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new SendPromoPage());
            }
            else if (className == "ContactCSTextPage")
            {
                // The contact page gets ReferenceType.None and 0, then its TerminationMethod is
                // set from param.
                var page = new ContactCSTextPage(ReferenceType.None, 0);
                // param is unboxed to PageTerminationMethod, so it must be supplied. A null param
                // throws here because a value type cannot be unboxed from null.
                page.TerminationMethod = (PageTerminationMethod)param;
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(page);
            }
            else if(className == "ChatListPage")
            {               
                // Opens the chat list for id 0, using the Customer and Admin conversation parties.
                var page = new ChatListPage(0, ConversationParty.Customer, ConversationParty.Admin);            
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(page);
            }
            else if(className == "AdminCallsPage")
            {
                var page = new AdminCallsPage();
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(page);
            }
            else if(className == "ShareAppPage")
            {
                // param is unboxed to int. A value of 1 titles the page "Share Customer App", and
                // any other value, such as 2, gives "Share Driver App". The same number is also
                // passed to the page.
                var type = (int)param == 1 ? "Share Customer App" : "Share Driver App";
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new ShareAppPage(type, (int)param));
            }
            else if(className == "AircraftPage")
            {
                // param must be a string or null for this cast.
                var page = new AircraftPage((string)param);           
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(page);
            }
            else if(className == "MasterDriverAccountPage")
            {
                var page = new MasterDriverAccountPage();           
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(page);
            }
            else if(className == "StartDeliveryRequest")
            {
                // This branch does not set Detail itself. It hands control to
                // DeliveryOrder.StartRequest, and the shared steps after the chain still run.
                DeliveryOrder.StartRequest();
            }
            else
            {              
                // Any name not matched above, including a misspelled one, shows the ComingSoon
                // page instead of throwing.
                BaseApp.MasterDetailPage.Detail = new BaseNavigationPage(new ComingSoon());             
            }

            // Runs after every branch, including the permission branches whose callbacks may act
            // later, so the master menu is closed once navigation starts.
            BaseApp.MasterDetailPage.IsPresented = ToggleMaster;
            // The cart badge is refreshed after each navigation call.
            BaseApp.SetCartBadge();
        }

        /// <summary>
        /// Returns true only when every listed permission is granted. An empty array returns true.
        /// </summary>
        public static bool PermissionsGranted(PermissionCategories[] RequiredPermissions)
        {           
            foreach(var item in RequiredPermissions)
            {
                // Permissions are checked in array order. The first missing one is requested and
                // the method returns false at once, so later entries are neither checked nor
                // requested on that call. For example, with SIP missing, only SIP is requested and
                // Location is not looked at.
                if (!BaseApp.PermissionGranted(item)) {
                    BaseApp.RequestPermission(item);
                    return false;             
                }                       
            }     
          
            return true;           
        }
    }
}
