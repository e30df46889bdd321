// Stand-in for the PHP backend's taxi functions: drivers online per function and their posted positions, the taxis
// near a pickup, the ride's steps between the customer and the taxi driver (each a push to the other side),
// the taxi's position, straight-line directions and ratings.
// A taxi ride is a type 4 order (SubmitOrder, with idDriver: the taxi driver's account id, also his SIP extension t<id>).

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public partial class Account
    {
        public Dictionary<string, int> OnlineStatus = new Dictionary<string, int>();   // "<activity>:<function>" -> 1 online
        public double LocLat, LocLng;           // the last PostLocation
        public DateTime LocTime;
        public Dictionary<long, int> Ratings = new Dictionary<long, int>();     // order id -> stars given to this account
    }

    public static partial class Api
    {
        const int TaxiActivity = 4, RiderApp = 7, NearKm = 10;
        const int TaxiRequested = 11, PickedUp = 4, Completed = 7, Cancelled = 10;

        // &activity=&function=&status=1|0 (function 1 private, 2 ride share for taxis)
        public static JObject SetOnlineStatus(Call c)
        {
            if (c.Account.DriverStatus != 0 || c.Int("function") <= 0)
                return Reply(407);
            c.Account.OnlineStatus[c.Int("activity") + ":" + c.Int("function")] = c.Int("status") > 0 ? 1 : 0;
            return Reply(200);
        }

        // &activity= -> activity, online{"<function>": 0|1}, postLoc
        public static JObject GetOnlineStatus(Call c)
        {
            string prefix = c.Int("activity") + ":";
            JObject online = new JObject();
            foreach (var s in c.Account.OnlineStatus.Where(s => s.Key.StartsWith(prefix)))
                online[s.Key.Substring(prefix.Length)] = s.Value;
            JObject r = Reply(200);
            r["activity"] = c.Int("activity");
            r["online"] = online;
            r["postLoc"] = c.Account.OnlineStatus.Values.Any(v => v > 0);
            return r;
        }

        // &Lat=&Lng= : the device's position (foreground or the background location service)
        public static JObject PostLocation(Call c)
        {
            if (!c.Has("Lat") || !c.Has("Lng"))
                return Reply(400);
            c.Account.LocLat = c.Double("Lat");
            c.Account.LocLng = c.Double("Lng");
            c.Account.LocTime = DateTime.UtcNow;
            return Reply(200);
        }

        // &lat=&lng=&rideType= -> taxis[]{id, lat, lng, imageId, rating}: approved taxi drivers online for the ride type,
        // with a position near the pickup, not on a ride
        public static JObject GetNearTaxis(Call c)
        {
            double lat = c.Double("lat"), lng = c.Double("lng");
            string key = TaxiActivity + ":" + c.Int("rideType");
            IEnumerable<Account> taxis = c.Store.Accounts.Where(a => a.Taxi > 0 && a.DriverStatus == 0 && a.OnlineStatus.GetValueOrDefault(key) > 0
                && a.LocTime != default(DateTime) && Store.Km(lat, lng, a.LocLat, a.LocLng) <= NearKm
                && !c.Store.Orders.Any(o => o.Type == 4 && o.DriverId == a.Id && (o.Status == TaxiRequested || o.Status == PickedUp)));
            JObject r = Reply(200);
            r["taxis"] = new JArray(taxis.Select(a => new JObject
            {
                ["id"] = a.Id, ["lat"] = a.LocLat, ["lng"] = a.LocLng, ["imageId"] = a.AutoImage,
                ["rating"] = a.Ratings.Count == 0 ? -1 : Math.Round(a.Ratings.Values.Average(), 1)
            }));
            return r;
        }

        // The taxi order of the caller's side: the customer's (driver false) or the taxi driver's (driver true)
        static Order TaxiOrder(Call c, bool driver)
        {
            Order o = c.Store.Orders.FirstOrDefault(x => x.Id == c.Long("OrderId") && x.Type == 4);
            return o == null || (driver ? o.DriverId : o.CustomerId) != c.Account.Id ? null : o;
        }

        // Moves a taxi order on (from the given statuses; none given: while the ride is open) and tells the other side (the driver in the driver app, the customer in the customer app)
        static JObject TaxiStep(Call c, bool byDriver, int status, string updateType, string title, params int[] from)
        {
            Order o = TaxiOrder(c, byDriver);
            if (o == null)
                return Reply(404);
            if (from.Length == 0 ? o.Status == PickedUp || o.Status == Completed || o.Status == Cancelled : !from.Contains(o.Status))
                return Reply(409);
            o.Status = status;
            o.History.Add(new OrderStatusEntry { Status = status, Time = DateTime.UtcNow, Note = updateType });
            c.Store.Notify(byDriver ? o.CustomerId : o.DriverId, title, "Taxi ride " + o.Id,
                new JObject { ["msgType"] = "OrderUpdate", ["updateType"] = updateType, ["idOrder"] = o.Id }, byDriver ? RiderApp : DriverApp);
            return Reply(200);
        }

        // &OrderId=&taxiId=&Lat=&Lng= : the customer, on the call, asks the taxi to come
        public static JObject CustomerRequestTaxi(Call c)
        {
            Order o = TaxiOrder(c, false);
            if (o != null && o.DriverId != c.Long("taxiId"))
                return Reply(400);
            return TaxiStep(c, false, TaxiRequested, "CustomerTaxiRequest", "Taxi requested");
        }

        // &OrderId= : the taxi driver, on the call, takes the ride
        public static JObject RequestTaxi(Call c)
        {
            return TaxiStep(c, true, TaxiRequested, "TaxiRequest", "Your taxi is coming");
        }

        public static JObject TaxiPickup(Call c)
        {
            return TaxiStep(c, true, PickedUp, "TaxiPickup", "Your taxi is here", TaxiRequested);
        }

        public static JObject CancelTaxi(Call c)
        {
            return TaxiStep(c, true, Cancelled, "CancelTaxi", "Taxi cancelled", TaxiRequested);
        }

        public static JObject TaxiRideComplete(Call c)
        {
            return TaxiStep(c, true, Completed, "TaxiRideComplete", "Ride complete", PickedUp);
        }

        public static JObject CustomerTaxiPickup(Call c)
        {
            return TaxiStep(c, false, PickedUp, "CustomerTaxiPickup", "Customer picked up", TaxiRequested);
        }

        public static JObject CustomerCancelTaxiRequest(Call c)
        {
            return TaxiStep(c, false, Cancelled, "CustomerCancelTaxi", "Taxi cancelled by the customer", TaxiRequested);
        }

        // &taxiId= -> Lat, Lng: the taxi's last posted position, for the customer of one of its rides
        public static JObject GetTaxiLocation(Call c)
        {
            Account taxi = c.Store.AccountById(c.Long("taxiId"));
            if (taxi == null || taxi.LocTime == default(DateTime) || !c.Store.Orders.Any(o => o.Type == 4 && o.DriverId == taxi.Id && o.CustomerId == c.Account.Id))
                return Reply(404);
            JObject r = Reply(200);
            r["Lat"] = taxi.LocLat;
            r["Lng"] = taxi.LocLng;
            return r;
        }

        // &FromLat=&FromLng=&ToLat=&ToLng= -> polyline[]{lat, lng}: the straight line, a point every kilometre or so
        public static JObject GetDirections(Call c)
        {
            double fLat = c.Double("FromLat"), fLng = c.Double("FromLng"), tLat = c.Double("ToLat"), tLng = c.Double("ToLng");
            int steps = Math.Max(1, Math.Min(50, (int)Store.Km(fLat, fLng, tLat, tLng)));
            JObject r = Reply(200);
            r["polyline"] = new JArray(Enumerable.Range(0, steps + 1).Select(i => new JObject
            {
                ["lat"] = Math.Round(fLat + (tLat - fLat) * i / steps, 5), ["lng"] = Math.Round(fLng + (tLng - fLng) * i / steps, 5)
            }));
            return r;
        }

        // &OrderId=&rating=1..5 : the customer rates the order's driver, the driver rates the customer (once an order)
        public static JObject RateActivity(Call c)
        {
            Order o = c.Store.Orders.FirstOrDefault(x => x.Id == c.Long("OrderId"));
            int rating = c.Int("rating");
            if (o == null || (o.CustomerId != c.Account.Id && o.DriverId != c.Account.Id) || rating < 1 || rating > 5)
                return Reply(400);
            Account rated = c.Store.AccountById(o.CustomerId == c.Account.Id ? o.DriverId : o.CustomerId);
            if (rated == null)
                return Reply(404);
            rated.Ratings[o.Id] = rating;
            return Reply(200);
        }
    }
}
