/*
 * Holds the device's account state in static fields and keeps it in step with the backend. The
 * constructor reloads phone, authkey, SIP transport and the request counter from
 * Application.Properties, and subscribes to the GetAppInitView reply that AppGetInitView requests.
 * InitViewReceived then fills the balance, access levels and signup fields, and registers the SIP
 * account. The Update methods call APICall.CallAndWaitAsync, replace their lists only on msg_no
 * 200, and announce the change through MessagingCenter. Saved values go through saveString and
 * saveLong, which write Properties and start a save that nothing awaits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZendeTo
{
    /// <summary>
    /// The account on this device and what the backend says about it: phone and authkey (kept in Application.Properties),
    /// balances, access levels, SIP account, drivers, sub-accounts, providers and products, and the driver signup in progress.
    /// Sender of "UserListUpdated", "ProvidersUpdated", "ProductsUpdated", "OrderStatusUpdate" and "RemoteNotificationReceivedJson".
    /// </summary>
    public class AccountInfo
    {
        /// <summary>
        /// This is the most recently constructed instance. It is the MessagingCenter sender for
        /// this class's messages, and the constructor unsubscribes it when a new instance replaces
        /// it.
        /// </summary>
        public static AccountInfo sharedInstance;

        public static AppTypes AppType = AppTypes.Customer;
        public static string phone = "";
        /// <summary>The authkey the backend gave at activation.</summary>
        public static string password = "";
        public static string currency = "USD";
        public static double balance = 0;
        public static double AgentBalance = 0;
        public static double MinCCChargeAmount = 0;
        public static bool ShowAirtimePINs = false;
        public static SIPTransportType SIPTransport = SIPTransportType.UDP;

        /// <summary>
        /// The keys are the int values of AccountLevelFlag. The table is cleared on each successful
        /// init reply, and a flag missing from it reads as level 0.
        /// </summary>
        static Dictionary<int, int> AccessLevels = new Dictionary<int, int>();

        /// <summary>
        /// This is an ObservableCollection so that bound views see changes, and UpdateDrivers
        /// changes it only on the main thread.
        /// </summary>
        public static ObservableCollection<Driver> Drivers = new ObservableCollection<Driver>();
        public static List<Driver> SubAccounts = new List<Driver>();
        public static List<Provider> Providers = new List<Provider>();
        public static List<Product> Products = new List<Product>();

        /// <summary>
        /// The value is -1 until the constructor loads it, after which getNextRequestId increments
        /// it and saves it.
        /// </summary>
        public static long requestId = -1;

        // Driver signup in progress
        public static string FirstName = "";
        public static string LastName = "";
        public static DateTime DOB = DateTime.Today;
        public static List<int> AccessRequests = new List<int>();
        public static int AutoSize = 1;
        public static byte[] AutoImageStream;
        public static byte[] AccountImageStream;
        public static long AutoImageId = 0;
        public static long AccountImageId = 0;

        public AccountInfo()
        {
            // Dropping the previous instance's subscription keeps a second construction from
            // handling each init reply twice.
            if (sharedInstance != null)
                MessagingCenter.Unsubscribe<APICall, JsonObj>(sharedInstance, "APIResponseGetAppInitView");
            sharedInstance = this;
            phone = getSavedString("phone", "");
            password = getSavedString("password", "");
            SIPTransport = (SIPTransportType)getSavedLong("SIPTransport", (long)SIPTransport);
            // The counter is seeded with the current Unix seconds only when none was saved, and
            // later runs continue from the stored value.
            requestId = getSavedLong("requestId", DateTimeOffset.UtcNow.ToUnixTimeSeconds());    // a new device starts its ids at the clock
            MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseGetAppInitView", (sender, json) => { InitViewReceived(json); });
            printInfo();
        }

        public static void saveString(string key, string value)
        {
            Application.Current.Properties[key] = value;
            // The save is not awaited, so the value is in Properties at once but the write to
            // storage may finish later.
            Application.Current.SavePropertiesAsync();
        }

        public static void saveLong(string key, long value)
        {
            Application.Current.Properties[key] = value;
            Application.Current.SavePropertiesAsync();
        }

        public static string getSavedString(string key, string def)
        {
            object value;
            // A null stored value counts as missing and returns def.
            if (Application.Current.Properties.TryGetValue(key, out value) && value != null)
                return value.ToString();
            return def;
        }

        public static long getSavedLong(string key, long def)
        {
            object value;
            if (Application.Current.Properties.TryGetValue(key, out value) && value != null)
                return Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture);
            return def;
        }

        public static void saveSettings()
        {
            saveString("phone", phone);
            saveString("password", password);
            saveLong("SIPTransport", (long)SIPTransport);
        }

        public static void printInfo()
        {
            // The authkey is logged only as set or not set, never by value.
            Logger.Log(LogLevel.Info, "Account: phone=" + phone + ", authkey " + (password.Length > 0 ? "set" : "not set") + ", app=" + AppType + ", balance=" + balance);
        }

        static bool Activated
        {
            get
            {
                // Push tokens are sent only when both phone and authkey are non-empty.
                return phone.Length > 0 && password.Length > 0;
            }
        }

        public static void AppGetInitView(AppTypes appType)
        {
            AppType = appType;
            // AppType is set first because AccountQuery puts it into the app parameter of this
            // very request.
            APICall.Call("GetAppInitView", "&version=" + APICall.UrlEncode(DependencyService.Get<IAppVersion>().Version) + "&idLanguage=" + (int)Translation.SelectedLanguage);
        }

        /// <summary>Reads the account's part of the GetAppInitView reply (BaseApp reads the rest).</summary>
        void InitViewReceived(JsonObj json)
        {
            // A failed reply leaves every field unchanged, including the access levels.
            if (json.getInt("msg_no", 0) != 200)
                return;
            balance = json.getDouble("balance", balance);
            // The levels are cleared even when the reply has no account object, which leaves every
            // access level at 0.
            AccessLevels.Clear();
            JsonObj account = json.getJson("account");
            if (account != null)
            {
                AccessLevels[(int)AccountLevelFlag.Admin] = account.getInt("admin", 0);
                AccessLevels[(int)AccountLevelFlag.Delivery] = account.getInt("driver", 0);
                AccessLevels[(int)AccountLevelFlag.Pharmacy] = account.getInt("pharmacy", 0);
                AccessLevels[(int)AccountLevelFlag.Taxi] = account.getInt("taxi", 0);
                AccessLevels[(int)AccountLevelFlag.Septic] = account.getInt("septic", 0);
                AccessLevels[(int)AccountLevelFlag.Tow] = account.getInt("tow", 0);
                AccessLevels[(int)AccountLevelFlag.CS] = account.getInt("cs", 0);
                FirstName = account.getString("firstname", FirstName);
                LastName = account.getString("lastname", LastName);
                AutoSize = account.getInt("autoSize", AutoSize);
                AutoImageId = account.getLong("autoImage", AutoImageId);
                AccountImageId = account.getLong("acctImage", AccountImageId);
                // A missing language field keeps the current selection.
                Translation.SelectedLanguage = (Language)account.getInt("language", (int)Translation.SelectedLanguage);
            }

            string sipUser = json.getString("sipUser", "");
            // SIP is configured and registered only when the reply names a user, and the port
            // defaults to 5060 when it is absent.
            if (sipUser.Length > 0)
            {
                ISIPPhone sip = DependencyService.Get<ISIPPhone>();
                sip.username = sipUser;
                sip.password = json.getString("sipPassword", "");
                sip.domain = json.getString("sipDomain", "");
                sip.sipPort = json.getInt("sipPort", 5060);
                Logger.Log(LogLevel.Info, "SIP account " + sipUser + " at " + json.getString("sipDomain", ""));
                sip.register();
            }
        }

        /// <summary>Reads the "info" reply: the balance of the account asked for.</summary>
        public static void InfoReceived(JsonObj json, bool userAccount)
        {
            // userAccount picks which balance the reply updates: true updates balance and false
            // updates AgentBalance. Fields missing from the reply keep their previous values.
            if (userAccount)
                balance = json.getDouble("balance", balance);
            else
                AgentBalance = json.getDouble("balance", AgentBalance);
            MinCCChargeAmount = json.getDouble("minCCCharge", MinCCChargeAmount);
            ShowAirtimePINs = json.getBoolean("showAirtimePINs", ShowAirtimePINs);
        }

        public static double GetBalance(UserAccountType type)
        {
            return type == UserAccountType.Agent ? AgentBalance : balance;
        }

        public static string GetCurrencySymbol()
        {
            // Only USD maps to a symbol, and other codes such as EUR are shown as the code itself.
            return currency == "USD" ? "$" : currency;
        }

        public static int GetAccessLevel(AccountLevelFlag flag)
        {
            int level;
            // A flag the backend never reported reads as 0.
            return AccessLevels.TryGetValue((int)flag, out level) ? level : 0;
        }

        public static bool IsDriver
        {
            get
            {
                // A positive level in any of these five service flags makes the account a driver,
                // and Admin and CS do not count.
                return GetAccessLevel(AccountLevelFlag.Delivery) > 0 || GetAccessLevel(AccountLevelFlag.Taxi) > 0 || GetAccessLevel(AccountLevelFlag.Septic) > 0
                    || GetAccessLevel(AccountLevelFlag.Tow) > 0 || GetAccessLevel(AccountLevelFlag.Pharmacy) > 0;
            }
        }

        /// <summary>Sends the device's push token to the backend (type 1: Firebase) and keeps it for RegisterTokens.</summary>
        public static void RegisterDevice(string token, int type)
        {
            // The token is saved before the activation check. A token that arrives before
            // activation is therefore kept, and RegisterTokens sends it later.
            saveString("PushToken", token);
            saveLong("PushTokenType", type);
            if (Activated)
                APICall.Call("RegisterDevice", "&token=" + APICall.UrlEncode(token) + "&type=" + type);
        }

        /// <summary>Sends the kept push token again, once the account is activated.</summary>
        public static void RegisterTokens()
        {
            string token = getSavedString("PushToken", "");
            if (token.Length > 0)
                RegisterDevice(token, (int)getSavedLong("PushTokenType", 1));
        }

        public static long getNextRequestId()
        {
            // The stored value is read first, so the counter continues from the last saved value.
            // E.g. a stored 41 gives 42, which is saved before it is returned.
            requestId = getSavedLong("requestId", requestId) + 1;
            saveLong("requestId", requestId);
            return requestId;
        }

        public static void IncrementRequestId()
        {
            getNextRequestId();
        }

        static List<Driver> ReadUsers(JsonObj json)
        {
            List<Driver> list = new List<Driver>();
            // Every element of users is expected to be an object, because the loop casts each one
            // to JsonObj. A missing users field gives an empty list.
            foreach (JsonObj u in json.getArray("users"))
                list.Add(new Driver(u));
            return list;
        }

        public static async Task UpdateDrivers()
        {
            // The list is built off the UI thread and then copied into the ObservableCollection on
            // the main thread.
            JsonObj json = await APICall.CallAndWaitAsync("GetUsers", "&driver=1", true);
            if (json.getInt("msg_no", 0) != 200)
                return;
            List<Driver> list = ReadUsers(json);
            Device.BeginInvokeOnMainThread(() =>
            {
                Drivers.Clear();
                foreach (Driver d in list)
                    Drivers.Add(d);
                // The string payload names which user list changed.
                MessagingCenter.Send<AccountInfo, string>(sharedInstance, "UserListUpdated", "Driver");
            });
        }

        public static Driver GetDriver(long id)
        {
            foreach (Driver d in Drivers)
            {
                // The search is linear and returns null when no driver has the id.
                if (d.Id == id)
                    return d;
            }
            return null;
        }

        public static async Task<bool> UpdateSubAccounts()
        {
            // On failure the method returns false and keeps the previous list. On success the list
            // is replaced, not merged.
            JsonObj json = await APICall.CallAndWaitAsync("GetSubAccounts", "", true);
            if (json.getInt("msg_no", 0) != 200)
                return false;
            SubAccounts = ReadUsers(json);
            return true;
        }

        public static async Task UpdateProviders(object requestor)
        {
            JsonObj json = await APICall.CallAndWaitAsync("GetProviders", "", true);
            if (json.getInt("msg_no", 0) != 200)
            {
                // On failure BaseApp.UnblockInterface is awaited and no ProvidersUpdated is sent,
                // so Providers keeps its old contents.
                await BaseApp.UnblockInterface();
                return;
            }
            List<Provider> list = new List<Provider>();
            foreach (JsonObj p in json.getArray("providers"))
                list.Add(new Provider(p));
            // A new list is assigned instead of the old one being refilled, so anyone holding the
            // previous list keeps it unchanged.
            Providers = list;
            // This message is not posted through Device.BeginInvokeOnMainThread, so it is sent on
            // whatever thread the await resumed on. The payload is the requestor's name.
            MessagingCenter.Send<AccountInfo, string>(sharedInstance, "ProvidersUpdated", requestor?.ToString());
        }

        public static async Task UpdateProducts(object requestor)
        {
            JsonObj json = await APICall.CallAndWaitAsync("GetProducts", "", true);
            if (json.getInt("msg_no", 0) != 200)
            {
                // Failure is handled as in UpdateProviders: Products keeps its old contents and
                // ProductsUpdated is not sent.
                await BaseApp.UnblockInterface();
                return;
            }
            List<Product> list = new List<Product>();
            foreach (JsonObj p in json.getArray("products"))
                list.Add(new Product(p));
            Products = list;
            MessagingCenter.Send<AccountInfo, string>(sharedInstance, "ProductsUpdated", requestor?.ToString());
        }

        public static Provider GetProvider(int code)
        {
            foreach (Provider p in Providers)
            {
                // The first provider with the code wins, and the result is null when there is
                // none. GetProduct searches Products the same way by ProductCode.
                if (p.Code == code)
                    return p;
            }
            return null;
        }

        public static Product GetProduct(int code)
        {
            foreach (Product p in Products)
            {
                if (p.ProductCode == code)
                    return p;
            }
            return null;
        }
    }
}
