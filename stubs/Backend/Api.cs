// Stand-in for the PHP backend's api.php and upload.php: dispatch on func, the signature check,
// and the account functions (activation, GetAppInitView, balance, settings, notifications, devices).
// An api function is any `public static JObject Name(Call c)` of the partial class Api; other areas add theirs
// in their own files, in the same form.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Backend
{
    // One request: its arguments, the caller's account when the request is signed (else null) and the store.
    public class Call
    {
        public Store Store;
        public string Func, Phone, Host;
        public int App, Port;
        public Account Account;
        public Dictionary<string, string> Args;

        public bool Has(string key)
        {
            return Args.ContainsKey(key);
        }

        public string Str(string key, string def = "")
        {
            string v;
            return Args.TryGetValue(key, out v) && v != null ? v : def;
        }

        public long Long(string key, long def = 0)
        {
            long v;
            return long.TryParse(Str(key).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : def;
        }

        public int Int(string key, int def = 0)
        {
            return (int)Long(key, def);
        }

        public double Double(string key, double def = 0)
        {
            double v;
            return double.TryParse(Str(key).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : def;
        }
    }

    public static partial class Api
    {
        const int DriverApp = 2;
        static readonly string[] Unsigned = { "SendActivationCode", "ValidateActivationCode", "GetAppInitView" };

        public static JObject Reply(int msgNo)
        {
            return new JObject { ["msg_no"] = msgNo };
        }

        public static string Sign(string func, string phone, string time, string authkey)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(func + phone + time + authkey));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        static Call NewCall(Store store, Dictionary<string, string> args, string func)
        {
            Call c = new Call { Store = store, Args = args, Func = func };
            c.Phone = c.Str("phone");
            c.App = c.Int("app");
            Account acct = store.AccountByPhone(c.Phone);
            if (acct != null && acct.Authkey != null && c.Str("sig") == Sign(func, c.Phone, c.Str("time"), acct.Authkey))
                c.Account = acct;
            return c;
        }

        public static JObject Handle(Store store, Dictionary<string, string> args, HostString host)
        {
            JObject reply;
            string func = args.ContainsKey("func") ? args["func"] : "";
            MethodInfo m = typeof(Api).GetMethod(func, BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(Call) }, null);
            lock (store)
            {
                Call c = NewCall(store, args, func);
                c.Host = host.Host;
                c.Port = host.Port ?? 80;
                Account acct = store.AccountByPhone(c.Phone);
                bool activated = acct != null && acct.Authkey != null;
                if (m == null)
                    reply = Reply(400);
                else if (c.Account == null && (!Unsigned.Contains(func) || (func == "GetAppInitView" && activated)))
                    reply = Reply(401);
                else
                {
                    try
                    {
                        reply = (JObject)m.Invoke(null, new object[] { c });
                    }
                    catch (TargetInvocationException e)
                    {
                        store.Log("error in " + func + ": " + e.InnerException);
                        reply = Reply(500);
                    }
                }
                store.Log("api " + func + " " + c.Phone + " -> " + reply.Value<int>("msg_no"));
            }
            return reply;
        }

        // upload.php: stores the file; a user image (item UserImage, itemId 1 account photo, 2 vehicle photo) becomes the account's.
        public static JObject Upload(Store store, Dictionary<string, string> args, string fileName, byte[] data)
        {
            lock (store)
            {
                Call c = NewCall(store, args, "upload");
                if (c.Has("sig") && c.Account == null)
                    return Reply(401);
                if (fileName == null)
                    return Reply(400);
                Upload up = new Upload
                {
                    Id = store.NewId(), Owner = c.Account == null ? 0 : c.Account.Id, Type = c.Int("type"),
                    Item = c.Str("item"), ItemId = c.Str("itemId"), Name = fileName, Data = data, Time = DateTime.UtcNow
                };
                store.Uploads.Add(up);
                if (c.Account != null && up.Item == "UserImage" && up.ItemId == "1")
                    c.Account.AcctImage = up.Id;
                if (c.Account != null && up.Item == "UserImage" && up.ItemId == "2")
                    c.Account.AutoImage = up.Id;
                store.Log("upload " + up.Id + ": " + up.Item + " " + up.ItemId + " " + fileName + " (" + data.Length + " bytes)");
                JObject reply = Reply(200);
                reply["ImageId"] = up.Id;
                return reply;
            }
        }

        public static JObject UserJson(Account a)
        {
            return new JObject
            {
                ["id"] = a.Id, ["phone"] = a.Phone, ["firstname"] = a.FirstName, ["lastname"] = a.LastName, ["balance"] = a.Balance,
                ["driver"] = a.Driver, ["seller"] = a.Seller, ["taxi"] = a.Taxi, ["pharmacy"] = a.Pharmacy, ["tow"] = a.Tow,
                ["septic"] = a.Septic, ["admin"] = a.Admin, ["autoSize"] = a.AutoSize, ["autoImage"] = a.AutoImage,
                ["acctImage"] = a.AcctImage, ["language"] = a.Language, ["driverStatus"] = a.DriverStatus
            };
        }

        static string RandomHex(int bytes)
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
        }

        // &idCountry=&idLanguage=&development= ; the code goes to the backend's log only.
        public static JObject SendActivationCode(Call c)
        {
            Store store = c.Store;
            if (!store.Apps.Contains(c.App))
                return Reply(407);
            Country country = store.Countries.FirstOrDefault(x => x.Id == c.Int("idCountry"));
            if (country == null || !country.Covered)
                return Reply(487);
            if (!Regex.IsMatch(c.Phone, "^[0-9]+$") || !c.Phone.StartsWith(country.Prefix)
                || (country.PhoneLength > 0 && c.Phone.Length - country.Prefix.Length != country.PhoneLength))
                return Reply(488);
            DateTime now = DateTime.UtcNow;
            if (store.Codes.Count(x => x.Phone == c.Phone && x.Sent > now.AddMinutes(-10)) >= 5)
                return Reply(486);
            string code = RandomNumberGenerator.GetInt32(1000, 10000).ToString();
            store.Codes.Add(new ActivationCode { Phone = c.Phone, Code = code, Sent = now, Language = c.Int("idLanguage", 1), CountryId = country.Id });
            store.Log("activation code for " + c.Phone + ": " + code);
            return Reply(200);
        }

        // &code= -> authkey; an unknown phone gets a new account.
        public static JObject ValidateActivationCode(Call c)
        {
            Store store = c.Store;
            ActivationCode sent = store.Codes.LastOrDefault(x => x.Phone == c.Phone);
            if (sent == null || sent.Code != c.Str("code").Trim() || sent.Sent < DateTime.UtcNow.AddMinutes(-15))
                return Reply(403);
            store.Codes.RemoveAll(x => x.Phone == c.Phone);
            Account acct = store.AccountByPhone(c.Phone);
            if (acct == null)
            {
                acct = new Account { Id = store.NewId(), Phone = c.Phone, Language = sent.Language == 2 ? 2 : 1 };
                store.Accounts.Add(acct);
                store.Log("new account " + acct.Id + " for " + c.Phone);
            }
            if (acct.Authkey == null)
                acct.Authkey = RandomHex(16);
            if (acct.SipPassword == null)
                acct.SipPassword = RandomHex(8);
            JObject reply = Reply(200);
            reply["authkey"] = acct.Authkey;
            return reply;
        }

        // [&version=] ; the view for a signed account, or the public part for a phone not activated.
        public static JObject GetAppInitView(Call c)
        {
            Store store = c.Store;
            Account a = c.Account;
            Version version, min;
            if (Version.TryParse(c.Str("version"), out version) && Version.TryParse(store.Settings.Value<string>("MinAppVersion") ?? "", out min) && version < min)
            {
                JObject upgrade = Reply(489);
                upgrade["url"] = store.Settings.Value<string>("AppStoreUrl");
                return upgrade;
            }
            JObject r = Reply(200);
            r["LogLevel"] = store.Settings.Value<int?>("LogLevel") ?? 99;
            r["resetNotification"] = false;
            r["root"] = 0;
            SubItems(r, store, 0);
            r["locations"] = new JArray(a == null ? new JObject[0] : a.Locations.Select(PlaceJson).ToArray());
            r["countries"] = new JArray(store.Countries.Select(x => new JObject { ["name"] = x.Name, ["id"] = x.Id, ["prefix"] = x.Prefix, ["code2"] = x.Code2 }));
            r["defCountry"] = store.DefaultCountry;
            r["Notifications"] = new JArray(a == null ? new JObject[0] : store.PendingNotifications(a, c.App).Select(n => new JObject
            {
                ["id"] = n.Id, ["title"] = n.Title, ["body"] = n.Body, ["data"] = n.Data, ["creationdate"] = Store.Time(n.Created),
                ["type"] = n.Type, ["validity"] = n.Validity
            }).ToArray());
            r["TileStatus"] = TileStatus(a);
            ((JArray)r["TileStatus"]).Add(MasterTile(store, a));
            r["activationStatus"] = a != null && c.App == DriverApp ? a.DriverStatus : 0;
            if (a != null)
            {
                r["account"] = UserJson(a);
                r["balance"] = a.Balance;
                r["sipUser"] = Store.SipUser(a, c.App);
                r["sipPassword"] = a.SipPassword;
                r["sipDomain"] = c.Host;
                r["sipPort"] = c.Port;
            }
            return r;
        }

        public static JObject GroupJson(Group g)
        {
            return new JObject { ["id"] = g.Id, ["name"] = g.Name, ["parent"] = g.Parent };
        }

        public static JObject ItemJson(Item i)
        {
            return new JObject { ["id"] = i.Id, ["group"] = i.Group, ["name"] = i.Name, ["price"] = i.Price, ["mainImage"] = i.MainImage, ["images"] = new JArray(i.Images) };
        }

        public static JObject PlaceJson(Place p)
        {
            return new JObject { ["id"] = p.Id, ["name"] = p.Name, ["address"] = p.Address, ["lat"] = p.Lat, ["lng"] = p.Lng };
        }

        public static JObject info(Call c)
        {
            JObject r = Reply(200);
            r["balance"] = c.Account.Balance;
            r["currency"] = c.Store.Settings.Value<string>("Currency");
            return r;
        }

        // &setting=language&value=1|2 ; other settings are kept as given.
        public static JObject SetUserSetting(Call c)
        {
            string setting = c.Str("setting");
            if (setting == "language")
            {
                int lang = c.Int("value");
                if (lang != 1 && lang != 2)
                    return Reply(400);
                c.Account.Language = lang;
            }
            else if (setting.Length > 0)
                c.Account.Settings[setting] = c.Str("value");
            else
                return Reply(400);
            return Reply(200);
        }

        // &id=<notification> or &type=&idref=
        public static JObject ConfirmNotification(Call c)
        {
            long id = c.Long("id");
            int type = c.Int("type");
            long idref = c.Long("idref");
            List<Notification> list = c.Store.Notifications.Where(n => n.UserId == c.Account.Id
                && (id > 0 ? n.Id == id : (n.Type == type && n.RefId == idref))).ToList();
            foreach (Notification n in list)
                n.Confirmed = true;
            JObject r = Reply(200);
            r["confirmed"] = list.Count;
            return r;
        }

        // &token=&type= (1 Firebase): the device's pushes go to this account, for the calling app.
        public static JObject RegisterDevice(Call c)
        {
            string token = c.Str("token");
            if (token.Length == 0)
                return Reply(400);
            c.Store.Devices.RemoveAll(d => d.Token == token);
            c.Store.Devices.Add(new Device { Token = token, UserId = c.Account.Id, App = c.App, Type = c.Int("type", 1) });
            return Reply(200);
        }
    }
}
