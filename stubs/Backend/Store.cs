// Stand-in for the PHP backend's database: everything the backend keeps, in memory, seeded from seed.json.
// Callers hold lock(store) while they read or change it.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public partial class Account
    {
        public long Id;
        public string Phone = "";
        public string FirstName = "";
        public string LastName = "";
        public string Authkey;                  // set on activation
        public string SipPassword;
        public int Driver, Seller, Taxi, Pharmacy, Tow, Septic, Admin;   // roles, held when > 0
        public int DriverStatus = 1;            // activationStatus in the driver app: 0 approved, 1 needs signup, 2 signup pending
        public int AutoSize;
        public long AutoImage, AcctImage;
        public int Language = 1;                // Language: 1 English, 2 Francais
        public double Balance;
        public List<Place> Locations = new List<Place>();
        public Dictionary<string, string> Settings = new Dictionary<string, string>();
    }

    public class Country
    {
        public int Id;
        public string Name, Prefix, Code2;
        public bool Covered;                    // activation allowed for phones of this country
        public int PhoneLength;                 // digits after the prefix
    }

    public partial class Place
    {
        public long Id;
        public string Name = "", Address = "";
        public double Lat, Lng;
    }

    public class Group
    {
        public int Id, Parent;
        public string Name;
    }

    public class Item
    {
        public int Id, Group;
        public string Name;
        public double Price;
        public long MainImage;
        public List<long> Images = new List<long>();
    }

    public partial class Upload
    {
        public long Id, Owner;
        public int Type;
        public string Item, ItemId, Name;
        public byte[] Data;
        public DateTime Time;
    }

    public partial class Notification
    {
        public long Id, UserId, RefId;
        public int App, Type, Validity;         // Type > 0: kept pending until confirmed; Validity in seconds, 0 = no end
        public string Title, Body;
        public JObject Data;
        public DateTime Created;
        public bool Confirmed;
    }

    public class Device
    {
        public string Token;
        public long UserId;
        public int App, Type;
    }

    public partial class Order
    {
        public long Id, CustomerId, DriverId;
        public int Type, Status;
    }

    public partial class Chat
    {
        public long Id, UserId, OtherId;        // OtherId 0: customer service (an admin)
    }

    public class ActivationCode
    {
        public string Phone, Code;
        public DateTime Sent;
        public int Language, CountryId;
    }

    public partial class Store
    {
        public Action<string> Log;
        public long LastId = 1000;
        public int DefaultCountry;
        public List<int> Apps = new List<int>();            // AppTypes served
        public JObject Settings = new JObject();
        public List<Country> Countries = new List<Country>();
        public List<Account> Accounts = new List<Account>();
        public List<Place> Places = new List<Place>();
        public List<Group> Groups = new List<Group>();
        public List<Item> Items = new List<Item>();
        public JArray Providers = new JArray();
        public JArray Products = new JArray();
        public List<Upload> Uploads = new List<Upload>();
        public List<Notification> Notifications = new List<Notification>();
        public List<Device> Devices = new List<Device>();
        public List<Order> Orders = new List<Order>();
        public List<Chat> Chats = new List<Chat>();
        public List<ActivationCode> Codes = new List<ActivationCode>();
        public Dictionary<string, List<JObject>> Pushes = new Dictionary<string, List<JObject>>();

        public Store(string seedFile, Action<string> log)
        {
            Log = log;
            JsonConvert.PopulateObject(File.ReadAllText(seedFile), this);
        }

        public long NewId()
        {
            return ++LastId;
        }

        public Account AccountByPhone(string phone)
        {
            return Accounts.FirstOrDefault(a => a.Phone == phone);
        }

        public Account AccountById(long id)
        {
            return Accounts.FirstOrDefault(a => a.Id == id);
        }

        public static string Time(DateTime t)
        {
            return t.ToString("yyyy-MM-dd HH:mm:ss");
        }

        // Notifies a user: records the notification and queues a push for each of the user's devices
        // (those of one app when app > 0). A notification with type > 0 stays pending (GetAppInitView's
        // Notifications) until ConfirmNotification or until validity seconds pass. Returns its id.
        public long Notify(long userId, string title, string body, JObject data, int app = 0, int type = 0, long refId = 0, int validity = 0)
        {
            Notification n = new Notification
            {
                Id = NewId(), UserId = userId, App = app, Type = type, RefId = refId, Validity = validity,
                Title = title, Body = body, Data = (JObject)data.DeepClone(), Created = DateTime.UtcNow
            };
            n.Data["idNotification"] = n.Id;
            Notifications.Add(n);
            foreach (Device d in Devices.Where(d => d.UserId == userId && (app == 0 || d.App == app)))
                Push(d.Token, title, body, n.Data);
            Log("push to user " + userId + ": " + data.Value<string>("msgType") + " " + title);
            return n.Id;
        }

        public void Push(string token, string title, string body, JObject data)
        {
            // A data message, as the app's messaging service reads it: the title and body ride in the data
            JObject strings = new JObject { ["notificationTitle"] = title, ["notificationBody"] = body };
            foreach (var pair in data)
                strings[pair.Key] = pair.Value.Type == JTokenType.String ? pair.Value : new JValue(pair.Value.ToString(Formatting.None));
            JObject msg = new JObject
            {
                ["from"] = "backend",
                ["data"] = strings
            };
            if (!Pushes.ContainsKey(token))
                Pushes[token] = new List<JObject>();
            Pushes[token].Add(msg);
        }

        public JArray TakePushes(string token)
        {
            List<JObject> list;
            Seen[token] = DateTime.UtcNow;
            if (!Pushes.TryGetValue(token, out list))
                return new JArray();
            Pushes.Remove(token);
            return new JArray(list);
        }

        public List<Notification> PendingNotifications(Account user, int app)
        {
            DateTime now = DateTime.UtcNow;
            return Notifications.Where(n => n.UserId == user.Id && n.Type > 0 && !n.Confirmed && (n.App == 0 || n.App == app)
                && (n.Validity == 0 || n.Created.AddSeconds(n.Validity) > now)).ToList();
        }
    }
}
