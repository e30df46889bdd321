// Stand-in for the PHP backend's order functions (api.php): the area served and prices from the seed's
// settings, orders of every type with their status history, notes, photos and shares, and the order lists
// of the customer, the driver and the admin.

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Backend
{
    // A place of an order as the app sends it (&{pfx}LocName=&{pfx}LocId=&{pfx}Lat=&{pfx}Lng=)
    public class Spot
    {
        public string Name = "";
        public long Id;
        public double Lat, Lng;
    }

    public class OrderItem
    {
        public int Id, Qty;
    }

    public class OrderStatusEntry
    {
        public int Status;
        public DateTime Time;
        public string Note;
    }

    // An order's data entry: Type is the app's DataType (8 admin, 9 customer, 10 driver notes, 4/5 pickup/delivery notes)
    public class OrderNote
    {
        public long Id;
        public int Type;
        public string Text;
        public DateTime Time;
    }

    public partial class Order
    {
        public Spot Loc = new Spot(), From, PmtLoc;             // PmtLoc null: no payment location (PmtLocId=-1)
        public int Pmt, Size, WeightCat, RideType, Rating;      // Pmt: PaymentType (5 Orange Money); Size: SizeCat or septic val1
        public double Price, PaidAmount, Weight, Distance;
        public string Desc = "";
        public DateTime Created, CancelDate;
        public List<OrderStatusEntry> History = new List<OrderStatusEntry>();
        public List<OrderNote> Notes = new List<OrderNote>();
        public List<OrderItem> Items = new List<OrderItem>();
        public List<long> Shares = new List<long>();            // accounts the order is shared with
        public DateTime Tracked;                                // the customer's last look at the driver's position
    }

    public partial class Store
    {
        public static readonly string[] StatusNames = { "", "Processing", "Being prepared", "Ready for delivery", "Picked up",
            "On the way", "Delivered by the driver", "Delivered", "Driving to pickup", "Accepted", "Cancelled", "Taxi requested",
            "Created", "Waiting for payment" };

        public Order OrderById(long id)
        {
            return Orders.FirstOrDefault(o => o.Id == id);
        }

        // Changes an order's status: recorded in its history and pushed to the customer's app.
        public void SetOrderStatus(Order o, int status, string note = null)
        {
            o.Status = status;
            o.History.Add(new OrderStatusEntry { Status = status, Time = DateTime.UtcNow, Note = note });
            PushOrderStatus(o, o.CustomerId, 7);
            if (o.Tracked != default(DateTime) && status != 5 && status != 8)
            {
                o.Tracked = default(DateTime);
                Notify(o.DriverId, "", "", new JObject { ["msgType"] = "StopPostingLocation" }, 2);
            }
        }

        public void PushOrderStatus(Order o, long userId, int app)
        {
            JObject data = new JObject { ["msgType"] = "OrderUpdate", ["updateType"] = "StatusUpdate", ["idOrder"] = o.Id, ["updateValue"] = o.Status };
            Notify(userId, "Order " + o.Id, StatusNames[o.Status], data, app);
        }

        public OrderNote AddOrderData(Order o, int type, string text)
        {
            OrderNote n = new OrderNote { Id = NewId(), Type = type, Text = text, Time = DateTime.UtcNow };
            o.Notes.Add(n);
            return n;
        }

        public static double Km(double lat1, double lng1, double lat2, double lng2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLng = (lng2 - lng1) * r;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin(dLng / 2), 2);
            return 12742 * Math.Asin(Math.Sqrt(a));
        }

        JObject OrderSettings
        {
            get { return (JObject)Settings["Orders"]; }
        }

        // The seed's served area: a centre and a radius
        public bool Covered(Spot s)
        {
            JObject p = OrderSettings;
            return s != null && Km(p.Value<double>("CoverLat"), p.Value<double>("CoverLng"), s.Lat, s.Lng) <= p.Value<double>("CoverKm");
        }

        // The road distance guessed from the straight line
        public double RoadKm(Spot from, Spot to)
        {
            return from == null ? 0 : Km(from.Lat, from.Lng, to.Lat, to.Lng) * (Settings["general"].Value<double?>("AirDistanceFactor") ?? 1);
        }

        // An order's price: delivery by size from MinToll (near) to MaxToll (FullTollKm and beyond), septic by truck
        // size, tow from a base and a price per km, pharmacy the smallest delivery price.
        public double OrderPrice(int type, int size, double km)
        {
            JToken g = Settings["general"];
            JObject p = OrderSettings;
            double price = 0;
            if (type == 2 && size >= 1 && size <= 3)
            {
                double min = g.Value<double>("MinToll" + size), max = g.Value<double>("MaxToll" + size);
                price = min + (max - min) * Math.Min(1, km / p.Value<double>("FullTollKm"));
            }
            else if (type == 5)
                price = p.Value<double?>("SepticPrice" + size) ?? 0;
            else if (type == 6)
                price = p.Value<double>("TowBase") + p.Value<double>("TowPerKm") * km;
            else if (type == 3)
                price = g.Value<double>("MinToll1");
            return Math.Round(price / 25) * 25;
        }
    }

    public static partial class Api
    {
        static Spot ReadSpot(Call c, string pfx)
        {
            if (!c.Has(pfx + "Lat") && !c.Has(pfx + "LocId"))
                return null;
            Spot s = new Spot { Name = c.Str(pfx + "LocName"), Id = c.Long(pfx + "LocId"), Lat = c.Double(pfx + "Lat"), Lng = c.Double(pfx + "Lng") };
            return s.Id < 0 ? null : s;
        }

        static void PutSpot(JObject j, string pfx, Spot s)
        {
            j[pfx + "LocId"] = s == null ? -1 : s.Id;
            if (s == null)
                return;
            j[pfx + "LocName"] = s.Name;
            j[pfx + "Lat"] = s.Lat;
            j[pfx + "Lng"] = s.Lng;
        }

        // What the caller may see of an order: "customer" (own or shared), "driver" (given to him), "admin", or null
        static string OrderView(Call c, Order o)
        {
            long me = c.Account.Id;
            if (c.Has("admin") && c.Account.Admin > 0)
                return "admin";
            if (c.Has("driver") && (o.DriverId == me || o.OfferTo == me))
                return "driver";
            if (o.CustomerId == me || o.Shares.Contains(me))
                return "customer";
            if (o.DriverId == me)
                return "driver";
            return c.Account.Admin > 0 ? "admin" : null;
        }

        public static JObject OrderJson(Store store, Order o, long viewer)
        {
            Account cust = store.AccountById(o.CustomerId);
            JObject j = new JObject
            {
                ["id"] = o.Id, ["type"] = o.Type, ["is"] = o.Status, ["date"] = Store.Time(o.Created), ["idDriver"] = o.DriverId,
                ["CancelDate"] = o.CancelDate == DateTime.MinValue ? "" : Store.Time(o.CancelDate), ["pmt"] = o.Pmt, ["price"] = o.Price,
                ["paidAmount"] = o.PaidAmount, ["customerPhone"] = cust == null ? "" : cust.Phone, ["shared"] = o.Shares.Contains(viewer),
                ["Desc"] = o.Desc, ["Weight"] = o.Weight, ["WeightCat"] = o.WeightCat, ["SizeCat"] = o.Size, ["val1"] = o.Size,
                ["Distance"] = o.Distance, ["rideType"] = o.RideType
            };
            PutSpot(j, "", o.Loc);
            PutSpot(j, "Pmt", o.PmtLoc);
            if (o.From != null)
                PutSpot(j, "From", o.From);
            List<Upload> ups = store.Uploads.Where(u => u.Item == "Order" && u.ItemId == o.Id.ToString()).ToList();
            j["images"] = new JArray(ups.Where(u => u.Type == 2).GroupBy(u => Convert.ToBase64String(u.Data)).Select(g => g.First().Id));   // a modify sends the same photo again
            j["data"] = new JArray(o.Notes.Select(n => new JObject { ["id"] = n.Id, ["type"] = n.Type, ["time"] = Store.Time(n.Time) })
                .Concat(ups.Where(u => u.Type == 6 || u.Type == 7).Select(u => new JObject { ["id"] = u.Id, ["type"] = u.Type, ["time"] = Store.Time(u.Time) })));
            j["items"] = new JArray(o.Items.Select(i => new JObject { ["id"] = i.Id, ["qty"] = i.Qty }));
            j["pricing"] = Pricing(store, o);
            return j;
        }

        // The admin's price breakdown
        static JArray Pricing(Store store, Order o)
        {
            string cur = " " + store.Settings.Value<string>("Currency");
            JArray a = new JArray();
            double basePrice = o.Type == 2 ? Math.Min(o.Price, store.OrderPrice(2, o.Size, 0)) : o.Price;
            a.Add(new JObject { ["amount"] = basePrice, ["type"] = 1, ["desc"] = "Base", ["display"] = "Base price: " + basePrice + cur });
            if (o.Price > basePrice)
                a.Add(new JObject { ["amount"] = o.Price - basePrice, ["type"] = 4, ["desc"] = "Distance", ["display"] = "Distance " + o.Distance.ToString("F1") + " km: " + (o.Price - basePrice) + cur });
            a.Add(new JObject { ["amount"] = o.Price, ["type"] = 5, ["desc"] = "Total", ["display"] = "Total: " + o.Price + cur });
            return a;
        }

        // &type=&LocName=&LocId=&Lat=&Lng= -> covered
        public static JObject IsLocationCovered(Call c)
        {
            Spot s = ReadSpot(c, "");
            if (s == null)
                return Reply(400);
            JObject r = Reply(200);
            r["covered"] = c.Store.Covered(s);
            return r;
        }

        // &type= + Loc [+ From] -> prices[]{param1, price, sub[]}, distance; 487 with FromCovered when a place is outside the area
        public static JObject RequestOrderPrice(Call c)
        {
            Store store = c.Store;
            int type = c.Int("type");
            Spot loc = ReadSpot(c, ""), from = ReadSpot(c, "From");
            if (loc == null)
                return Reply(400);
            if ((from != null && !store.Covered(from)) || !store.Covered(loc))
            {
                JObject no = Reply(487);
                no["FromCovered"] = from == null || store.Covered(from);
                return no;
            }
            double km = store.RoadKm(from, loc);
            int[] sizes = type == 2 ? new[] { 1, 2, 3, 99 } : type == 5 ? new[] { 1, 2 } : new[] { 1 };
            JObject r = Reply(200);
            r["prices"] = new JArray(sizes.Select(s => new JObject { ["param1"] = s, ["price"] = store.OrderPrice(type, s, km), ["sub"] = new JArray() }));
            foreach (JObject p in r["prices"])
                ApplyPromos(store, type, p);
            r["distance"] = Math.Round(km, 3);
            return r;
        }

        // The order's fields from the request (SubmitOrder and SubmitOrderModify)
        static void ReadOrder(Call c, Order o)
        {
            o.Loc = ReadSpot(c, "") ?? o.Loc;
            o.From = ReadSpot(c, "From") ?? o.From;
            if (c.Has("PmtLocId"))
                o.PmtLoc = ReadSpot(c, "Pmt");
            o.Pmt = c.Int("pmt", o.Pmt);
            o.Size = c.Int(o.Type == 5 ? "val1" : "SizeCat", o.Size);
            o.WeightCat = c.Int("WeightCat", o.WeightCat);
            o.Weight = c.Double("weight", o.Weight);
            o.Desc = c.Has("Desc") ? c.Str("Desc") : o.Desc;
            o.Distance = Math.Round(c.Store.RoadKm(o.From, o.Loc), 3);
            o.Price = c.Double("price");
            if (o.Type == 1)
                o.Price = o.Items.Sum(i => i.Qty * (c.Store.Items.FirstOrDefault(x => x.Id == i.Id)?.Price ?? 0));
            else if (o.Price <= 0 || o.Type != 2)            // only a delivery's price is the app's choice (the size's price)
                o.Price = c.Store.OrderPrice(o.Type, o.Size, o.Distance);
        }

        // &type=&price= + Loc + [&pmt=] + Pmt place or &PmtLocId=-1 + the type's fields -> OrderId
        public static JObject SubmitOrder(Call c)
        {
            Store store = c.Store;
            Order o = new Order { Id = store.NewId(), CustomerId = c.Account.Id, Type = c.Int("type"), Created = DateTime.UtcNow, CancelDate = DateTime.MinValue };
            if (o.Type < 1 || o.Type > 6 || (o.Type != 4 && ReadSpot(c, "") == null))
                return Reply(400);
            for (int i = 0; i < c.Int("nItems"); i++)
                o.Items.Add(new OrderItem { Id = c.Int("id" + i), Qty = c.Int("qty" + i) });
            if (o.Items.Any(i => i.Qty <= 0 || !store.Items.Any(x => x.Id == i.Id)))
                return Reply(400);
            ReadOrder(c, o);
            if (o.Type == 4)
            {
                o.DriverId = c.Long("idDriver");
                o.RideType = c.Int("rideType");
            }
            o.Status = o.Pmt == 5 ? 13 : 1;                  // Orange Money: waiting for its payment
            o.History.Add(new OrderStatusEntry { Status = o.Status, Time = o.Created });
            store.Orders.Add(o);
            store.OfferOrder(o);
            store.Log("order " + o.Id + " type " + o.Type + " price " + o.Price + " from " + c.Phone);
            JObject r = Reply(200);
            r["OrderId"] = o.Id;
            return r;
        }

        // &id=&price= + the fields changed; the customer or an admin, before the order is picked up
        public static JObject SubmitOrderModify(Call c)
        {
            Order o = c.Store.OrderById(c.Long("id"));
            if (o == null || (o.CustomerId != c.Account.Id && c.Account.Admin <= 0))
                return Reply(404);
            if (o.Status == 10 || o.Status == 4 || o.Status == 5 || o.Status == 6 || o.Status == 7)
                return Reply(403);
            ReadOrder(c, o);
            c.Store.Log("order " + o.Id + " modified, price " + o.Price);
            return Reply(200);
        }

        // &idOrder=[&admin=1|&driver=1][&returnAction=] -> orders[] holding the one order, if the caller may see it
        public static JObject GetOrder(Call c)
        {
            Order o = c.Store.OrderById(c.Long("idOrder"));
            string view = o == null ? null : OrderView(c, o);
            if (view == null)
                return Reply(404);
            JObject r = Reply(200);
            r["orders"] = new JArray(OrderJson(c.Store, o, c.Account.Id));
            r["admin"] = view == "admin";
            r["driver"] = view == "driver";
            r["returnAction"] = c.Str("returnAction");
            r["lastId"] = o.Id;
            return r;
        }

        static DateTime? Day(Call c, string key)
        {
            DateTime d;
            return DateTime.TryParse(Uri.UnescapeDataString(c.Str(key)).Replace('+', ' '), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out d) ? d.Date : (DateTime?)null;
        }

        // [&admin=1|&driver=1|&customer=1]&lastId=[&orderPhone=&idDriver=&type=&status=&minDate=&maxDate=] -> orders[], admin, driver:
        // the admin's all orders, the driver's orders given to him, else the customer's own and shared ones; dates by day, inclusive
        public static JObject GetRecentOrders(Call c)
        {
            Account me = c.Account;
            bool admin = c.Has("admin"), driver = !admin && c.Has("driver");
            if (admin && me.Admin <= 0)
                return Reply(403);
            string phone = c.Str("orderPhone");
            long idDriver = c.Long("idDriver");
            int type = c.Int("type"), status = c.Int("status");
            DateTime? min = Day(c, "minDate"), max = Day(c, "maxDate");
            List<Order> list = c.Store.Orders.Where(o => (admin || (driver ? o.DriverId == me.Id : o.CustomerId == me.Id || o.Shares.Contains(me.Id)))
                && (phone.Length == 0 || (c.Store.AccountById(o.CustomerId)?.Phone ?? "").Contains(phone)) && (idDriver == 0 || o.DriverId == idDriver)
                && (type == 0 || o.Type == type) && (status == 0 || o.Status == status)
                && (min == null || o.Created.Date >= min) && (max == null || o.Created.Date <= max)).OrderByDescending(o => o.Id).ToList();
            JObject r = Reply(200);
            r["orders"] = new JArray(list.Select(o => OrderJson(c.Store, o, me.Id)));
            r["admin"] = admin;
            r["driver"] = driver;
            r["lastId"] = list.Count == 0 ? 0 : list[0].Id;
            return r;
        }

        static Order SeenOrder(Call c, string key)
        {
            Order o = c.Store.OrderById(c.Long(key));
            return o != null && OrderView(c, o) != null ? o : null;
        }

        // &id= -> History[]{status, time, note}
        public static JObject GetOrderStatusHistory(Call c)
        {
            Order o = SeenOrder(c, "id");
            if (o == null)
                return Reply(404);
            JObject r = Reply(200);
            r["History"] = new JArray(o.History.Select(h => new JObject { ["status"] = h.Status, ["time"] = Store.Time(h.Time), ["note"] = h.Note ?? "" }));
            return r;
        }

        // &orderId= : the customer while the order isn't on its way, an admin until it is delivered
        public static JObject CancelOrder(Call c)
        {
            Order o = SeenOrder(c, "orderId");
            if (o == null)
                return Reply(404);
            int[] open = c.Account.Admin > 0 ? new[] { 1, 2, 3, 4, 5, 8, 9, 12, 13 } : o.CustomerId == c.Account.Id ? new[] { 1, 2, 3, 9, 12, 13 } : new int[0];
            if (!open.Contains(o.Status))
                return Reply(403);
            o.CancelDate = DateTime.UtcNow;
            c.Store.SetOrderStatus(o, 10, "cancelled by " + c.Phone);
            if (o.DriverId > 0)
                c.Store.PushOrderStatus(o, o.DriverId, DriverApp);
            return Reply(200);
        }

        // &OrderID=&SharePhone=&UserType= : the other account sees the order as shared and gets a SharedOrder push
        public static JObject ShareOrder(Call c)
        {
            Order o = c.Store.OrderById(c.Long("OrderID"));
            string phone = c.Str("SharePhone").Trim();
            Account other = c.Store.AccountByPhone(phone) ?? c.Store.AccountByPhone("221" + phone);
            if (o == null || o.CustomerId != c.Account.Id)
                return Reply(404);
            if (other == null || other.Id == c.Account.Id)
                return Reply(488);
            if (!o.Shares.Contains(other.Id))
                o.Shares.Add(other.Id);
            JObject data = new JObject { ["msgType"] = "OrderUpdate", ["updateType"] = "SharedOrder", ["idOrder"] = o.Id, ["userType"] = c.Int("UserType") };
            c.Store.Notify(other.Id, "Shared order", c.Phone + " shared order " + o.Id + " with you", data, 7, 7, o.Id);
            return Reply(200);
        }

        // &orderId=&party=(1 admin, 2 customer, 3 driver)&note=
        public static JObject AddOrderNote(Call c)
        {
            Order o = SeenOrder(c, "orderId");
            int party = c.Int("party");
            if (o == null || party < 1 || party > 3 || c.Str("note").Trim().Length == 0 || (party == 1 && c.Account.Admin <= 0))
                return Reply(400);
            c.Store.AddOrderData(o, new[] { 0, 8, 9, 10 }[party], c.Str("note"));
            return Reply(200);
        }

        // &type=txt&ids=1,2 -> data[]{idOrder, id, data}: the text of the notes of orders the caller sees
        public static JObject GetOrderData(Call c)
        {
            HashSet<string> ids = new HashSet<string>(c.Str("ids").Split(','));
            JObject r = Reply(200);
            r["data"] = new JArray(c.Store.Orders.Where(o => OrderView(c, o) != null).SelectMany(o => o.Notes.Where(n => ids.Contains(n.Id.ToString()))
                .Select(n => new JObject { ["idOrder"] = o.Id, ["id"] = n.Id, ["data"] = n.Text })));
            return r;
        }

        // &action=SetDriver&idOrder=&idDriver= : an admin gives the order to a driver, who gets it by push
        public static JObject AdminUpdateOrder(Call c)
        {
            Order o = c.Store.OrderById(c.Long("idOrder"));
            Account driver = c.Store.AccountById(c.Long("idDriver"));
            if (c.Account.Admin <= 0)
                return Reply(403);
            if (o == null || c.Str("action") != "SetDriver" || driver == null)
                return Reply(400);
            o.DriverId = driver.Id;
            c.Store.Log("order " + o.Id + " given to driver " + driver.Id);
            JObject data = new JObject { ["msgType"] = "OrderUpdate", ["updateType"] = "DeliveryOrder", ["idOrder"] = o.Id };
            c.Store.Notify(driver.Id, "Order " + o.Id, "An order was given to you", data, DriverApp, 16, o.Id);
            return Reply(200);
        }

        // &id= -> PaidAmount (Orange Money is a billing service this stand-in never marks paid)
        public static JObject GetOrderPaidAmount(Call c)
        {
            Order o = SeenOrder(c, "id");
            if (o == null)
                return Reply(404);
            JObject r = Reply(200);
            r["PaidAmount"] = o.PaidAmount;
            return r;
        }

        // &tracked=Driver&OrderId= -> Lat, Lng, next: the last position the order's driver posted, while he drives to the
        // pickup or to the customer (408 after); the driver's app is asked by push to post its position while it is tracked
        public static JObject GetUserLocation(Call c)
        {
            Order o = SeenOrder(c, "OrderId");
            Account d = o == null ? null : c.Store.AccountById(o.DriverId);
            if (d == null || c.Str("tracked") != "Driver")
                return Reply(404);
            if (o.Status != 5 && o.Status != 8)
                return Reply(408);
            if (o.Tracked < DateTime.UtcNow.AddSeconds(-60))
                c.Store.Notify(d.Id, "", "", new JObject { ["msgType"] = "StartPostingLocation" }, DriverApp);
            o.Tracked = DateTime.UtcNow;
            if (d.LocTime == default(DateTime))
                return Reply(404);
            JObject r = Reply(200);
            r["Lat"] = d.LocLat;
            r["Lng"] = d.LocLng;
            r["next"] = 5;
            return r;
        }
    }
}
