/*
 * Builds a home screen of tappable tiles in named groups, three to a row, plus an optional switch
 * that shows and changes the user's online status through the API. OnAppearing subscribes to
 * messaging-center notices, draws the tiles, starts an info call and, when the switch is shown,
 * asks the server for the current status. OnDisappearing removes those subscriptions and the
 * switch handler. Status replies arrive as messages and are applied on the UI thread, where
 * SystemSetOnlineStatus sets the label and switch with the toggle handler detached, so only user
 * taps send SetOnlineStatus. Tile.GetTile maps a numeric id to a preset tile.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;

namespace ZendeTo
{
    public class TilePage : CustomContentDetailPage
    {
        /// <summary>
        /// Static, so it applies to every TilePage; OnAppearing and OnDisappearing both test it to
        /// decide whether the status subscriptions and the Toggled handler are attached and
        /// removed.
        /// </summary>
        public static bool ShowSwitch = false;
        /// <summary>
        /// Static, so the toggled state outlives each layout rebuild and each page instance;
        /// ShowTiles places this same control in every new layout.
        /// </summary>
        static Switch OnlineSwitch = new Switch { IsToggled = false };

        /// <summary>
        /// Sent as the activity query value, and compared with the activity in each GetOnlineStatus
        /// reply; replies for any other activity are ignored.
        /// </summary>
        public static int SwitchActivity = 2;
        /// <summary>
        /// Sent as the function query value, and turned into a string to pick the key inside the
        /// reply's "online" object.
        /// </summary>
        public static int SwitchFunction = 1;
        List<TileGroup> TileGroups;
        /// <summary>
        /// Created by ShowTiles only when ShowSwitch is set; both response handlers write to it, so
        /// OnAppearing builds the layout before requesting the status.
        /// </summary>
        static Label OnlineLabel;
        /// <summary>
        /// Read once, in the constructor, so changing it later affects only TilePages created
        /// afterwards.
        /// </summary>
        public static bool ShowBalanceOnTilePage = true;

        /// <summary>
        /// Only stores the groups; the layout is built in ShowTiles each time the page appears.
        /// </summary>
        public TilePage(List<TileGroup> tileGroups)
        {
            menuType = MenuType.None;
            cartDisplay = CartDisplayType.HideIfNoItems;
            TileGroups = tileGroups;
            ShowBalance = ShowBalanceOnTilePage;
            Logger.Log(LogLevel.Info, "Finished Creating TilePage");
        }
        /// <summary>
        /// Handles the reply to the request sent by OnOnlineToggled, so the switch already shows
        /// the state the user picked. A missing msg_no reads as 0 and takes the final branch. On
        /// 200 only the label and location posting follow the switch; 431 forces the switch on and
        /// shows an error; any other code reverts the tap and shows an error.
        /// </summary>
        private void SetOnlineStatusResponse(APICall arg1, JsonObj json)
        {
            int msgNo = json.getInt("msg_no", 0);
            // Touches the label and switch, so the work is moved to the UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (msgNo == 431)
                {

                    SystemSetOnlineStatus(true);
                    DisplayErrorAlert(Trx.Error_UnableToCompleteRequest).DoNotAwait();

                }
                else if (msgNo == 200)
                {

                    if (OnlineSwitch.IsToggled)
                    {
                        OnlineLabel.Text = Translation.GetText(Trx.General_Online);
                        LocationTracking.StartPostingPosition(PostLocationEvent.Online);
                    }
                    else
                    {
                        OnlineLabel.Text = Translation.GetText(Trx.General_Offline);
                        LocationTracking.StopPostingPosition(PostLocationEvent.Online);
                    }
                }
                else
                {
                    // Reverts the tap: if the user turned the switch on and the request failed,
                    // IsToggled is true, so this sets it back to false without sending another
                    // request.
                    SystemSetOnlineStatus(!OnlineSwitch.IsToggled);
                    DisplayErrorAlert(Trx.Error_UnableToCompleteRequest).DoNotAwait();
                }
            });
        }
        /// <summary>
        /// Rebuilds the whole page Content on every call, from OnAppearing and from each
        /// RefreshTiles message. Hidden groups and hidden tiles are skipped without taking a slot.
        /// </summary>
        private void ShowTiles()
        {
            StackLayout ParentStack = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            var iGroup = 0;
            foreach (var tileGroup in TileGroups)
            {
                if (!tileGroup.Hide)
                {
                    var grid = new Grid();
                    int iRow = 0;
                    int iCol = 0;

                    foreach (var tile in tileGroup.Tiles)
                    {
                        if (!tile.Hide)
                        {
                            addTile(grid, tile, iRow, iCol);
                            iCol += 1;
                            // Wraps after three columns. Five visible tiles land at row 0 columns
                            // 0 to 2, then row 1 columns 0 and 1; a hidden tile does not advance
                            // iCol, so it leaves no gap.
                            if (iCol > 2)
                            {
                                iCol = 0;
                                iRow += 1;
                            }
                        }
                    }
                    // iGroup counts only visible groups, so a separator goes between two shown
                    // groups and never above the first.
                    if (iGroup > 0) //Add a seperator line
                        ParentStack.Children.Add(new BoxView { HeightRequest = 1, WidthRequest = 1, BackgroundColor = Color.White, Color = Color.White });

                    ParentStack.Children.Add(new Label { Text = Translation.GetText(tileGroup.Name), TextColor = Color.White, FontAttributes = FontAttributes.Bold, Margin = new Thickness(10, 0, 0, 0) });
                    ParentStack.Children.Add(grid);

                    iGroup += 1;
                }
            }

            StackLayout mainStack = new StackLayout();
            mainStack.Margin = new Thickness(10, 0, 10, 0);
            mainStack.Children.Add(GetNavStack());

            // The label text comes from the switch's current state, so a rebuild keeps label and
            // switch in step.
            if (ShowSwitch)
            {
                OnlineLabel = new Label { Text = Translation.GetText(OnlineSwitch.IsToggled ? Trx.General_Online : Trx.General_Offline), HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.End, TextColor = Color.White, VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.FillAndExpand };

                var sl = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
                sl.Children.Add(OnlineLabel);
                sl.Children.Add(OnlineSwitch);
                mainStack.Children.Add(sl);
            }

            // Only the tile groups scroll; the nav stack and the switch row stay fixed above them.
            mainStack.Children.Add(new ScrollView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Content = ParentStack });
            Content = mainStack;

        }

        /// <summary>
        /// Enabled tiles get a blue frame and a tap handler; disabled tiles are grey and get no
        /// handler, so they stay visible but cannot navigate. Grid.Children.Add takes the column
        /// before the row.
        /// </summary>
        private void addTile(Grid mainGrid, Tile tile, int iRow, int iCol)
        {
            var titleStack = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            titleStack.Children.Add(new Image { Source = tile.IconName, HorizontalOptions = LayoutOptions.FillAndExpand });
            titleStack.Children.Add(new Label { Text = Translation.GetText(tile.Name), TextColor = Color.White, FontSize = 12, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center });

            var frame = new Frame
            {
                BackgroundColor = tile.Enabled ? Color.FromRgb(50, 50, 255) : Color.FromRgb(100, 100, 100),
                HorizontalOptions = LayoutOptions.Fill,
                Padding = 5,
                CornerRadius = 10,
                MinimumHeightRequest = 100,
                MinimumWidthRequest = 100,
                Content = titleStack
            };

            if (tile.Enabled)
            {
                var tgr = new TapGestureRecognizer();
                tgr.Tapped += (s, e) =>
                {
                    // The lambda captures this tile, so each frame opens its own page with its own
                    // two parameters.
                    MainLink.GotoPage(tile.PageName, tile.Parameter, tile.Parameter2);
                };
                frame.GestureRecognizers.Add(tgr);
            }
            mainGrid.Children.Add(frame, iCol, iRow);
        }
        /// <summary>
        /// Subscriptions are made before ShowTiles and before the status request, so the reply
        /// cannot arrive unhandled. ShowTiles runs before the request so OnlineLabel exists when a
        /// handler writes to it.
        /// </summary>
        protected override void OnAppearing()
        {
            Logger.Log(LogLevel.Info, "TilePage Appearing");
            base.OnAppearing();
            // RefreshTiles may be sent from any thread, so the rebuild is moved to the UI thread.
            MessagingCenter.Subscribe<object>(this, "RefreshTiles", (obj) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Logger.Log(LogLevel.Info, "Refreshing Tiles");
                    ShowTiles();
                });
            });
            if (ShowSwitch)
                MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseGetOnlineStatus", GetOnlineStatusResponse, null);
            if (ShowSwitch)
                MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseSetOnlineStatus", SetOnlineStatusResponse, null);
            ShowTiles();
            BaseApp.ApiCall("info", "", false, true, this).DoNotAwait();
            if (ShowSwitch)
            {
                Logger.Log(LogLevel.Info, "Calling Get Online Status.");
                APICall.Call("GetOnlineStatus", "&activity=" + SwitchActivity, true);
                Logger.Log(LogLevel.Info, "Finished Calling Get Online Status.");
                // The handler is attached only while the page is visible; OnDisappearing removes
                // it again.
                OnlineSwitch.Toggled += OnOnlineToggled;
            }
            Logger.Log(LogLevel.Info, "Tile Page appearing End");

            BaseApp.SharedInstance.DisplayPendingNotifications();
        }
        /// <summary>
        /// Mirrors OnAppearing, so status replies that arrive after leaving the page are no longer
        /// handled here.
        /// </summary>
        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<object>(this, "RefreshTiles");
            Logger.Log(LogLevel.Info, "TilePage Disappering");
            if (ShowSwitch)
            {
                MessagingCenter.Unsubscribe<APICall, JsonObj>(this, "APIResponseGetOnlineStatus");

                MessagingCenter.Unsubscribe<APICall, JsonObj>(this, "APIResponseSetOnlineStatus");

                OnlineSwitch.Toggled -= OnOnlineToggled;
            }
            base.OnDisappearing();
        }
        /// <summary>
        /// Sends the switch's new state as status 1 or 0; SetOnlineStatusResponse handles the
        /// reply.
        /// </summary>
        void OnOnlineToggled(object sender, ToggledEventArgs e)
        {
            Console.WriteLine("Online Toggled");
            APICall.Call("SetOnlineStatus", "&activity=" + SwitchActivity + "&function=" + SwitchFunction + "&status=" + (OnlineSwitch.IsToggled ? "1" : "0"));
        }
        /// <summary>
        /// Applies a state decided by the server or by an error path. The handler is detached
        /// before IsToggled is set so the resulting Toggled event sends no SetOnlineStatus, then
        /// attached again whatever its state was on entry.
        /// </summary>
        void SystemSetOnlineStatus(bool online)
        {
            if (online)
            {
                Logger.Log(LogLevel.Info, "Setting Online label to online");
                OnlineLabel.Text = Translation.GetText(Trx.General_Online);
            }
            else
            {
                Logger.Log(LogLevel.Info, "Setting Online label to offline");
                OnlineLabel.Text = Translation.GetText(Trx.General_Offline);
            }
            Logger.Log(LogLevel.Info, "Remove Event");
            OnlineSwitch.Toggled -= OnOnlineToggled;
            Logger.Log(LogLevel.Info, "Set Value");
            OnlineSwitch.IsToggled = online;
            Logger.Log(LogLevel.Info, "Add Event");
            OnlineSwitch.Toggled += OnOnlineToggled;
        }
        /// <summary>
        /// Ignores the reply entirely when it has no "online" object or when its activity differs
        /// from SwitchActivity.
        /// </summary>
        private void GetOnlineStatusResponse(APICall api, JsonObj json)
        {
            Logger.Log(LogLevel.Info, "Processing GetOnlineStatus Response");
            Device.BeginInvokeOnMainThread(() =>
            {
                JsonObj status = json.getJson("online");
                if (status != null)
                {
                    int Activity = json.getInt("activity", 0);
                    Logger.Log(LogLevel.Info, "Activity=" + Activity);
                    if (Activity != SwitchActivity)
                        return;


                    // With SwitchFunction 1 this reads key "1"; any value above 0 means online,
                    // and a missing key reads as 0, which means offline.
                    bool online = status.getInt("" + SwitchFunction, 0) > 0;
                    Logger.Log(LogLevel.Info, "Online=" + online);
                    Logger.Log(LogLevel.Info, "Switch Is Toggled =" + OnlineSwitch.IsToggled);
                    // Changes the switch only when it differs from the server, so an unchanged
                    // state leaves the label and handler alone.
                    if (OnlineSwitch.IsToggled != online)
                    {
                        SystemSetOnlineStatus(online);
                    }
                    // Location posting follows postLoc, not the online flag; when postLoc is
                    // missing it defaults to false, which stops posting.
                    var postLoc = json.getBoolean("postLoc", false);

                    if (postLoc)
                    {
                        LocationTracking.StartPostingPosition(PostLocationEvent.Online);
                    }
                    else
                    {
                        LocationTracking.StopPostingPosition(PostLocationEvent.Online);
                    }
                }
            });
        }

    }
    /// <summary>
    /// Name is translated and shown as the group heading; Hide drops the whole group, heading and
    /// grid included.
    /// </summary>
    public class TileGroup
    {
        public Trx Name;
        public List<Tile> Tiles = new List<Tile>();
        public bool Hide = false;
        public TileGroup(Trx nam)
        {
            Name = nam;
        }
    }
    /// <summary>
    /// Hide removes the tile from the grid without leaving a gap; Enabled false keeps it visible
    /// but grey and inert.
    /// </summary>
    public class Tile
    {
        public int Id;
        public Trx Name;
        public string IconName = "";
        public string PageName = "";
        public bool Enabled = true;
        public object Parameter;
        public object Parameter2;
        public bool Hide = false;

        /// <summary>
        /// The optional parameters come in a different order from the fields, so GetTile passes
        /// enabled, hide and param2 by name.
        /// </summary>
        public Tile(int id, Trx nam, string icon, string pag, object param = null, bool enabled = true, object param2 = null, bool hide = false)
        {
            Id = id;
            Name = nam;
            IconName = icon;
            PageName = pag;
            Parameter = param;
            Parameter2 = param2;
            Enabled = enabled;
            Hide = hide;
        }


        /// <summary>
        /// Returns null for any id not listed, so a caller adding the result to a group must check
        /// it. Ids 1 to 24 are under the customer heading, 101 to 108 under drivers, and 201 onward
        /// under admin. Several ids open the same page and differ only in their parameters; for
        /// example, 101, 105 and 106 all open DriverOrdersPage with a different order type in
        /// Parameter2.
        /// </summary>
        public static Tile GetTile(int id, bool enabled = true, bool hide = false)
        {
            switch (id)
            {

                //Customers version **************************************
                case 1: return new Tile(id, Trx.Menu_Delivery, "deliveryscooter50h.png", "StartDeliveryRequest", enabled: enabled, hide: hide);
                case 2: return new Tile(id, Trx.Menu_Taxi, "taxi50.png", "TaxiChoosePickupLocPage", enabled: enabled, hide: hide);
                case 3: return new Tile(id, Trx.Menu_TowCar, "towtruck50.png", "RequestTowPickupLocPage", enabled: enabled, hide: hide);
                case 4: return new Tile(id, Trx.Menu_Septic, "septictruck50.png", "RequestSepticLocationPage", enabled: enabled, hide: hide);
                case 5: return new Tile(id, Trx.Menu_Topup, "phonecredit30.png", "QuaroTroTopupPage", enabled: enabled, hide: hide);
                case 6: return new Tile(id, Trx.Blank, "orangelogo50.png", "QuaroTroTopupPage", "45", enabled: enabled, hide: hide);
                case 7: return new Tile(id, Trx.Blank, "orangemoneywhite50.png", "QuaroTroTopupPage", "575", enabled: enabled, hide: hide);
                case 8: return new Tile(id, Trx.Blank, "tigologo50.png", "QuaroTroTopupPage", "46", enabled: enabled, hide: hide);
                case 9: return new Tile(id, Trx.Blank, "tigomoney50.png", "QuaroTroTopupPage", "576", enabled: enabled, hide: hide);
                case 10: return new Tile(id, Trx.Blank, "espressologo50.png", "QuaroTroTopupPage", "465", enabled: enabled, hide: hide);
                case 11: return new Tile(id, Trx.Blank, "jonijoni50.png", "QuaroTroTopupPage", "574", enabled: enabled, hide: hide);
                case 12: return new Tile(id, Trx.Menu_CallCS, "phone50.png", "CallCSPage", enabled: enabled, hide: hide);
                // Here Parameter holds a PageTerminationMethod value rather than a string.
                case 13: return new Tile(id, Trx.General_ContactCS, "chaticon50.png", "ContactCSTextPage", PageTerminationMethod.GotoMainPage, enabled: enabled, hide: hide);
                case 14: return new Tile(id, Trx.General_ContactCS, "chaticon50.png", "ChatListPage", enabled: enabled, hide: hide);
                case 15: return new Tile(id, Trx.Menu_Places, "locations50.png", "LocationsPage", enabled: enabled, hide: hide);
                case 16: return new Tile(id, Trx.Menu_Orders, "shoporders50.png", "AllOrdersPage", enabled: enabled, hide: hide);
                case 17: return new Tile(id, Trx.Menu_Orders, "ShopOrdersNew50.png", "AllOrdersPage", enabled: enabled, hide: hide);
                case 18: return new Tile(id, Trx.Menu_Deliveries, "DeliverOrdersNew50.png", "MyDeliveries", enabled: enabled, hide: hide);
                case 19: return new Tile(id, Trx.Menu_Settings, "settingscolor50.png", "SettingsPage", enabled: enabled, hide: hide);
                case 20: return new Tile(id, Trx.Blank, "shoppingcolor50.png", "ShopPage", enabled: enabled, hide: hide);
                case 21: return new Tile(id, Trx.Menu_Pharmacy, "pharmacy50.png", "PharmacyPage", enabled: enabled, hide: hide);

                case 22: return new Tile(id, Trx.General_Share, "ezlifeblueandroidicon40.png", "ShareAppPage", 1, enabled: enabled, hide: hide);
                case 23: return new Tile(id, Trx.General_Share, "ezlifeblackandroidicon40.png", "ShareAppPage", 2, enabled: enabled, hide: hide);

                case 24: return new Tile(id, Trx.Shop_Shop, "shoppingcolor50.png", "ShopPage", enabled: enabled, hide: hide);

                //Drivers version **************************************
                case 101: return new Tile(id, Trx.Menu_Deliveries, "deliveryvan50h.png", "DriverOrdersPage", enabled: enabled, param2: OrderType.Delivery, hide: hide);
                case 102: return new Tile(id, Trx.Menu_Taxi, "taxi50.png", "TaxiDriverViewPage", enabled: enabled, hide: hide);
                case 103: return new Tile(id, Trx.Menu_History, "deliverorders50.png", "DriverOrdersPageHistory", enabled: enabled, param2: OrderType.Delivery, hide: hide);
                case 104: return new Tile(id, Trx.Menu_Settings, "settingscolor50.png", "DriverSettingsPage", enabled: enabled, hide: hide);
                case 105: return new Tile(id, Trx.Menu_TowCar, "towtruck50.png", "DriverOrdersPage", enabled: enabled, param2: OrderType.Tow, hide: hide);
                case 106: return new Tile(id, Trx.Menu_Septic, "septictruck50.png", "DriverOrdersPage", enabled: enabled, param2: OrderType.Septic, hide: hide);
                case 107: return new Tile(id, Trx.Menu_History, "deliverorders50.png", "DriverOrdersPageHistory", enabled: enabled, param2: OrderType.Tow, hide: hide);
                case 108: return new Tile(id, Trx.Menu_History, "deliverorders50.png", "DriverOrdersPageHistory", enabled: enabled, param2: OrderType.Septic, hide: hide);

                //Admin **************************************
                case 201: return new Tile(id, Trx.Menu_ManageOrders, "deliverorders50.png", "OrderAdminPage", enabled: enabled, hide: hide);
                case 202: return new Tile(id, Trx.Menu_Alerts, "icons8urgentmessage48.png", "AdminAlertsPage", enabled: enabled, hide: hide);
                case 203: return new Tile(id, Trx.Menu_Users, "icons8contactscolor48.png", "UsersPage", enabled: enabled, hide: hide);
                case 204: return new Tile(id, Trx.Menu_Settings, "settingscolor50.png", "SystemSettingsPage", enabled: enabled, hide: hide);
                case 205: return new Tile(id, Trx.Menu_CashOut, "sendmoney50.png", "CashOutPage", enabled: enabled, hide: hide);

                case 206: return new Tile(id, Trx.Call_Calls, "phonegreen50.png", "AdminCallsPage", enabled: enabled, hide: hide);
                case 207: return new Tile(id, Trx.General_Promotions, "icons8promotion48.png", "PromotionsPage", enabled: enabled, hide: hide);
                case 208: return new Tile(id, Trx.General_SendAd, "icons8SendAd50.png", "SendPromoPage", enabled: enabled, hide: hide);

                case 301: return new Tile(id, Trx.General_Driver, "icons8contactscolor48.png", "MasterDriverAccountPage", enabled: enabled, hide: hide);
                case 10001: return new Tile(id, Trx.BE_Aircraft1, "airplane100.png", "AircraftPage", "http://node-host.example:1880/ui", enabled: enabled, hide: hide);
                case 10002: return new Tile(id, Trx.BE_Aircraft2, "airplanered100.png", "AircraftPage", "https://aircraft-vendor.example/", enabled: enabled, hide: hide);
                default: return null;
            }
        }
    }
}
