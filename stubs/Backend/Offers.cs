// Stand-in for the PHP backend's dispatch of orders to drivers: a new delivery, pharmacy, septic or tow order is
// offered by push to one online driver of its service at a time (the driver app last registered first), for
// general.DeliveryDriverOffer seconds; a decline or the time running out passes it on, and an order no driver
// takes becomes an OrderNoDriver alert for the admins. Then the driver's and the customer's order updates.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public partial class Order
    {
        public long OfferTo, OfferNote;         // the driver asked now, and the push's notification
        public DateTime OfferEnd;
        public List<long> OfferedTo = new List<long>();
    }

    public partial class Store
    {
        Timer offerTimer;
        public Dictionary<string, DateTime> Seen = new Dictionary<string, DateTime>();     // a device's last fetch of its pushes

        // A driver app is online while its device fetches its pushes; septic trucks must be of the order's size
        static bool Serves(Account a, Order o)
        {
            switch (o.Type)
            {
                case 2: return a.Driver > 0;
                case 3: return a.Driver > 0 || a.Pharmacy > 0;
                case 5: return a.Septic > 0 && a.AutoSize == o.Size;
                case 6: return a.Tow > 0;
            }
            return false;
        }

        // Offers the order to the next driver, or alerts the admins when none is left
        public void OfferOrder(Order o)
        {
            EndOffer(o);
            if (o.DriverId > 0 || o.Status != 1 || !new[] { 2, 3, 5, 6 }.Contains(o.Type))
                return;
            Account d = Enumerable.Reverse(Devices).Where(x => x.App == 2 && Seen.ContainsKey(x.Token) && Seen[x.Token] > DateTime.UtcNow.AddSeconds(-10)).Select(x => AccountById(x.UserId))
                .FirstOrDefault(a => a != null && a.DriverStatus == 0 && Serves(a, o) && !o.OfferedTo.Contains(a.Id));
            if (d == null)
            {
                Log("order " + o.Id + ": no driver left");
                AddAlert(3, o.CustomerId, o.Id, "Order " + o.Id + " (" + StatusNames[o.Status] + ") has no driver");
                return;
            }
            int secs = Settings["general"].Value<int?>("DeliveryDriverOffer") ?? 60;
            o.OfferTo = d.Id;
            o.OfferedTo.Add(d.Id);
            o.OfferEnd = DateTime.UtcNow.AddSeconds(secs);
            JObject data = new JObject { ["msgType"] = "OrderUpdate", ["updateType"] = "OrderOffer", ["idOrder"] = o.Id };
            o.OfferNote = Notify(d.Id, "Order " + o.Id, "A new order for you", data, 2, 17, o.Id, secs);
            if (offerTimer == null)
                offerTimer = new Timer(_ => { lock (this) { foreach (Order x in Orders.Where(x => x.OfferTo > 0 && x.OfferEnd < DateTime.UtcNow).ToList()) OfferOrder(x); } }, null, 1000, 1000);
        }

        // The current offer is over: its notification is no longer replayed
        public void EndOffer(Order o)
        {
            foreach (Notification n in Notifications.Where(n => n.Id == o.OfferNote))
                n.Confirmed = true;
            o.OfferTo = 0;
        }
    }

    public static partial class Api
    {
        // &OrderID=&response=1 (accept) or 2 (decline), by the driver the order is offered to
        public static JObject OfferResponse(Call c)
        {
            Order o = c.Store.OrderById(c.Long("OrderID"));
            int response = c.Int("response");
            if (o == null || o.OfferTo != c.Account.Id)
                return Reply(o == null ? 404 : 410);
            if (response == 1)
            {
                c.Store.EndOffer(o);
                o.DriverId = c.Account.Id;
                c.Store.SetOrderStatus(o, 8, "accepted by " + c.Phone);
            }
            else if (response == 2)
                c.Store.OfferOrder(o);
            else
                return Reply(400);
            return Reply(200);
        }

        static readonly Dictionary<string, int> DriverUpdates = new Dictionary<string, int>
        {
            ["DrivingToPickup"] = 8, ["Pickup"] = 4, ["DrivingToCustomer"] = 5, ["DriverConfirmDelivery"] = 6
        };

        // &updateType=&id=[&item=&notes=] : the order's driver moves it on (each change pushed to the customer);
        // UserConfirmDelivery: the customer confirms a delivered order (pushed to the driver); CallAnswered is only noted
        public static JObject OrderUpdate(Call c)
        {
            Store store = c.Store;
            Order o = store.OrderById(c.Long("id"));
            string type = c.Str("updateType");
            JObject r = Reply(200);
            r["updateType"] = type;
            if (o == null)
                r["msg_no"] = 404;
            else if (type == "UserConfirmDelivery" && o.CustomerId == c.Account.Id && o.Status == 6)
            {
                store.SetOrderStatus(o, 7);
                store.PushOrderStatus(o, o.DriverId, DriverApp);
            }
            else if (DriverUpdates.ContainsKey(type) && o.DriverId == c.Account.Id && o.Status != 7 && o.Status != 10)
            {
                if (c.Str("notes").Length > 0)
                    store.AddOrderData(o, type == "Pickup" ? 4 : 5, c.Str("notes"));
                if (o.Status != DriverUpdates[type])
                    store.SetOrderStatus(o, DriverUpdates[type]);
                if (type == "DriverConfirmDelivery")
                    store.Notify(o.CustomerId, "Order " + o.Id, "Your order was delivered: please confirm",
                        new JObject { ["msgType"] = "OrderUpdate", ["updateType"] = "DriverDelivery", ["idOrder"] = o.Id }, 7);
            }
            else if (type != "CallAnswered")
                r["msg_no"] = 403;
            return r;
        }
    }
}
