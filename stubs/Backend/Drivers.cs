// Stand-in for the PHP backend's driver and admin functions: driver signup and its approval through admin
// alerts, the users (search, edit, notes) and the tiles each role sees.

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public partial class Account
    {
        public DateTime Dob;
        public List<string> Notes = new List<string>();

        public bool AnyDriverRole
        {
            get { return Driver > 0 || Taxi > 0 || Tow > 0 || Septic > 0 || Pharmacy > 0; }
        }
    }

    // An alert for the admins: Type 1 GeneralHelp (IParam1 chat id), 2 DriverSignup (IParam1 request type), 3 OrderNoDriver (IParam1 order id)
    public partial class Alert
    {
        public long Id, UserId, IParam1;
        public int Type;
        public string Text = "";
        public DateTime Time, Last;
        public bool Cleared;
    }

    public partial class Store
    {
        public List<Alert> Alerts = new List<Alert>();
        static readonly string[] AlertTitles = { "", "User Help Request", "Driver Signup", "Order No Driver" };

        // Creates an alert and pushes it to the admins' driver apps as a chat message to admin; returns its id.
        public long AddAlert(int type, long userId, long iParam1, string text)
        {
            Alert al = new Alert { Id = NewId(), Type = type, UserId = userId, IParam1 = iParam1, Text = text, Time = DateTime.UtcNow, Last = DateTime.UtcNow };
            Alerts.Add(al);
            JObject data = new JObject
            {
                ["msgType"] = "ChatMsg", ["toAdmin"] = true, ["idAlert"] = al.Id, ["data"] = text, ["dataType"] = 1,
                ["time"] = Time(al.Time), ["incoming"] = true
            };
            foreach (Account admin in Accounts.Where(x => x.Admin > 0))
                Notify(admin.Id, type < AlertTitles.Length ? AlertTitles[type] : "Alert", text, data, 2);
            return al.Id;
        }

        public void AddNote(Account a, string note)
        {
            a.Notes.Add(Time(DateTime.UtcNow) + " " + note);
        }
    }

    public static partial class Api
    {
        static readonly string[] Services = { "", "Delivery", "Taxi", "Septic", "Tow" };

        // The tiles by role: 101, 103 delivery; 102 taxi; 105, 107 tow; 106, 108 septic; 104 any driver role;
        // 201-208 admins.
        public static JArray TileStatus(Account a)
        {
            Dictionary<int, bool> shown = new Dictionary<int, bool>();
            bool admin = a != null && a.Admin > 0;
            foreach (int id in new[] { 201, 202, 203, 204, 205, 206, 207, 208 })
                shown[id] = admin;
            shown[101] = shown[103] = a != null && a.Driver > 0;
            shown[102] = a != null && a.Taxi > 0;
            shown[105] = shown[107] = a != null && a.Tow > 0;
            shown[106] = shown[108] = a != null && a.Septic > 0;
            shown[104] = a != null && a.AnyDriverRole;
            return new JArray(shown.Select(p => new JObject { ["id"] = p.Key, ["enabled"] = p.Value, ["hidden"] = !p.Value }));
        }

        // &firstName=&lastName=&dob=&requestType= (1 delivery, 2 taxi, 3 septic, 4 tow) &autoSize= ; the photos follow by upload.php.
        public static JObject DriverSignup(Call c)
        {
            Account a = c.Account;
            int type = c.Int("requestType");
            if (type < 1 || type > 4)
                return Reply(400);
            a.FirstName = c.Str("firstName").Trim();
            a.LastName = c.Str("lastName").Trim();
            DateTime dob;
            if (DateTime.TryParse(c.Str("dob"), out dob))
                a.Dob = dob;
            a.AutoSize = c.Int("autoSize");
            a.DriverStatus = 2;
            c.Store.AddNote(a, "Signup request: " + Services[type] + ", size " + a.AutoSize);
            c.Store.AddAlert(2, a.Id, type, (a.FirstName + " " + a.LastName).Trim() + " (" + a.Phone + ") applies as " + Services[type] + " driver");
            return Reply(200);
        }

        public static JObject CheckSignupStatus(Call c)
        {
            JObject r = Reply(200);
            r["activationStatus"] = c.Account.DriverStatus;
            return r;
        }

        static JObject AdminOnly(Call c)
        {
            return c.Account.Admin > 0 ? null : Reply(403);
        }

        public static JObject GetAlerts(Call c)
        {
            if (AdminOnly(c) != null)
                return Reply(403);
            JObject r = Reply(200);
            r["Alerts"] = new JArray(c.Store.Alerts.Where(x => !x.Cleared).Select(x =>
            {
                Account u = c.Store.AccountById(x.UserId);
                return new JObject
                {
                    ["id"] = x.Id, ["type"] = x.Type, ["desc"] = x.Text, ["time"] = Store.Time(x.Time), ["idUser"] = x.UserId,
                    ["phone"] = u == null ? "" : u.Phone, ["iParam1"] = x.IParam1, ["last"] = Store.Time(x.Last)
                };
            }));
            return r;
        }

        static Alert OpenAlert(Call c)
        {
            return c.Store.Alerts.FirstOrDefault(x => x.Id == c.Long("alertId") && !x.Cleared);
        }

        // &alertId=
        public static JObject ClearAlert(Call c)
        {
            Alert al = OpenAlert(c);
            if (AdminOnly(c) != null || al == null)
                return Reply(al == null ? 404 : 403);
            al.Cleared = true;
            return Reply(200);
        }

        // &Response=200 (accept: the role asked for) or 401 (decline) &alertId= of a driver signup alert
        public static JObject AlertResponse(Call c)
        {
            Alert al = OpenAlert(c);
            int response = c.Int("Response");
            if (AdminOnly(c) != null)
                return Reply(403);
            Account u = al == null || al.Type != 2 ? null : c.Store.AccountById(al.UserId);
            if (u == null || (response != 200 && response != 401))
                return Reply(u == null ? 404 : 400);
            if (response == 200)
            {
                switch (al.IParam1)
                {
                    case 1: u.Driver = 1; break;
                    case 2: u.Taxi = 1; break;
                    case 3: u.Septic = 1; break;
                    case 4: u.Tow = 1; break;
                }
                u.AutoSize = Math.Max(u.AutoSize, 1);
                u.DriverStatus = 0;
            }
            else
                u.DriverStatus = 3;
            al.Cleared = true;
            c.Store.AddNote(u, (response == 200 ? "Accepted as " : "Declined as ") + Services[al.IParam1] + " driver by " + c.Account.Phone);
            return Reply(200);
        }

        // &pfx= phone prefix (with or without the country's), &id= one user, or &driver=1 all drivers
        public static JObject GetUsers(Call c)
        {
            string pfx = c.Str("pfx").Trim();
            long id = c.Long("id");
            bool drivers = c.Int("driver") == 1;
            if (AdminOnly(c) != null && !drivers)
                return Reply(403);
            IEnumerable<Account> list = c.Store.Accounts;
            if (id > 0)
                list = list.Where(a => a.Id == id);
            else if (drivers)
                list = list.Where(a => a.AnyDriverRole && a.DriverStatus == 0);
            else
                list = list.Where(a => a.Authkey != null || a.Admin > 0).Where(a => pfx.Length == 0 || a.Phone.StartsWith(pfx)
                    || c.Store.Countries.Any(k => a.Phone.StartsWith(k.Prefix + pfx)));
            JObject r = Reply(200);
            r["users"] = new JArray(list.Take(100).Select(UserJson));
            return r;
        }

        static int Role(Call c, string key, int old)
        {
            return c.Int(key) > 0 ? Math.Max(old, 1) : 0;
        }

        // &uid=&firstname=&lastname=&driver=&autoSize=&seller=&taxi=&pharmacy=&tow=&septic=
        public static JObject SaveUser(Call c)
        {
            Account u = c.Store.AccountById(c.Long("uid"));
            if (AdminOnly(c) != null || u == null)
                return Reply(u == null ? 404 : 403);
            u.FirstName = c.Str("firstname").Trim();
            u.LastName = c.Str("lastname").Trim();
            u.Driver = Role(c, "driver", u.Driver);
            u.Seller = Role(c, "seller", u.Seller);
            u.Taxi = Role(c, "taxi", u.Taxi);
            u.Pharmacy = Role(c, "pharmacy", u.Pharmacy);
            u.Tow = Role(c, "tow", u.Tow);
            u.Septic = Role(c, "septic", u.Septic);
            u.AutoSize = c.Int("autoSize", u.AutoSize);
            if (u.AnyDriverRole)
                u.DriverStatus = 0;
            c.Store.AddNote(u, "Saved by " + c.Account.Phone + ": " + u.FirstName + " " + u.LastName + ", roles " + string.Join(",",
                new[] { "driver", "taxi", "tow", "septic", "pharmacy", "seller" }.Where(k => c.Int(k) > 0)));
            return Reply(200);
        }

        // &id= -> notes[]
        public static JObject GetUserNotes(Call c)
        {
            Account u = c.Store.AccountById(c.Long("id"));
            if (AdminOnly(c) != null || u == null)
                return Reply(u == null ? 404 : 403);
            JObject r = Reply(200);
            r["notes"] = new JArray(u.Notes);
            return r;
        }
    }
}
