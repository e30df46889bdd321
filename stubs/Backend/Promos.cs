// Stand-in for the PHP backend's system settings and promotions: GetSystemSettings, SetSystemSetting, GetPromos,
// SavePromo, SendPromo (a WebPromo push), and a running promotion's discount or charge on an order's price.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public class Promo
    {
        public long Id;
        public string Name = "", FeeName = "";
        public int OrderType, Param1;           // OrderType 0: every type; Param1: the delivery size, 0 every size
        public double DiscountPercent, Discount, FeePercent, Fee;   // percents as fractions
        public List<PromoTime> Times = new List<PromoTime>();
    }

    public class PromoTime
    {
        public long Id;
        public DateTime Start, End;             // UTC
    }

    public partial class Store
    {
        public List<Promo> Promos = new List<Promo>();
    }

    public static partial class Api
    {
        const int CustomerApp = 7;

        // A number as the app sends it: not URL-encoded, maybe with a decimal comma.
        static bool Number(Call c, string key, out double v)
        {
            return double.TryParse(c.Str(key).Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out v);
        }

        public static JObject GetSystemSettings(Call c)
        {
            if (c.Account.Admin <= 0)
                return Reply(403);
            JObject r = Reply(200);
            r["general"] = c.Store.Settings["general"].DeepClone();
            return r;
        }

        // &LocRefreshRate=&DeliveryDriverOffer=&MinToll1..3=&MaxToll1..3=&AirDistanceFactor= ; all or nothing is stored.
        public static JObject SetSystemSetting(Call c)
        {
            if (c.Account.Admin <= 0)
                return Reply(403);
            JObject general = (JObject)c.Store.Settings["general"];
            JObject changed = new JObject();
            foreach (var pair in general)
            {
                double v;
                if (!c.Has(pair.Key))
                    continue;
                bool whole = pair.Key == "LocRefreshRate" || pair.Key == "DeliveryDriverOffer";
                if (!Number(c, pair.Key, out v) || v < (whole ? 1 : 0) || (whole && v != Math.Floor(v)))
                    return Reply(400);
                changed[pair.Key] = whole ? new JValue((long)v) : new JValue(v);
            }
            general.Merge(changed);
            c.Store.Log("system settings: " + changed.ToString(Newtonsoft.Json.Formatting.None));
            return Reply(200);
        }

        static JObject PromoJson(Promo p)
        {
            return new JObject
            {
                ["id"] = p.Id, ["name"] = p.Name, ["orderType"] = p.OrderType, ["param1"] = p.Param1, ["discountPercent"] = p.DiscountPercent,
                ["discount"] = p.Discount, ["feePercent"] = p.FeePercent, ["fee"] = p.Fee, ["feeName"] = p.FeeName
            };
        }

        // -> Promos[] ; &id= -> that promotion and its promoTimes[] (id 0: a new one, no times).
        public static JObject GetPromos(Call c)
        {
            if (c.Account.Admin <= 0)
                return Reply(403);
            if (!c.Has("id"))
            {
                JObject list = Reply(200);
                list["Promos"] = new JArray(c.Store.Promos.Select(PromoJson));
                return list;
            }
            Promo p = c.Long("id") == 0 ? new Promo() : c.Store.Promos.FirstOrDefault(x => x.Id == c.Long("id"));
            if (p == null)
                return Reply(404);
            JObject r = PromoJson(p);
            r["msg_no"] = 200;
            r["promoTimes"] = new JArray(p.Times.Select(t => new JObject { ["id"] = t.Id, ["start"] = Store.Time(t.Start), ["end"] = Store.Time(t.End) }));
            return r;
        }

        // &id=(0 new)&name=&orderType=&param1=&discountPercent=&discount=&feePercent=&fee=&feeName=
        // &nDelete=&delete<i>=<time id>&nAdd=&start<i>=&end<i>= (UTC) -> id
        public static JObject SavePromo(Call c)
        {
            if (c.Account.Admin <= 0)
                return Reply(403);
            long id = c.Long("id");
            Promo p = id == 0 ? new Promo() : c.Store.Promos.FirstOrDefault(x => x.Id == id);
            if (p == null)
                return Reply(404);
            string[] keys = { "discountPercent", "discount", "feePercent", "fee" };
            double[] v = new double[keys.Length];
            for (int i = 0; i < keys.Length; i++)
                if (!Number(c, keys[i], out v[i]) || v[i] < 0)
                    return Reply(400);
            List<PromoTime> added = new List<PromoTime>();
            for (int i = 0; i < c.Int("nAdd"); i++)
            {
                DateTime start, end;
                DateTimeStyles utc = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
                if (!DateTime.TryParse(c.Str("start" + i), CultureInfo.InvariantCulture, utc, out start)
                    || !DateTime.TryParse(c.Str("end" + i), CultureInfo.InvariantCulture, utc, out end) || end <= start)
                    return Reply(400);
                added.Add(new PromoTime { Id = c.Store.NewId(), Start = start, End = end });
            }
            if (id == 0)
            {
                p.Id = c.Store.NewId();
                c.Store.Promos.Add(p);
            }
            p.Name = c.Str("name");
            p.FeeName = c.Str("feeName");
            p.OrderType = c.Int("orderType");
            p.Param1 = Math.Max(0, c.Int("param1"));
            p.DiscountPercent = v[0];
            p.Discount = v[1];
            p.FeePercent = v[2];
            p.Fee = v[3];
            for (int i = 0; i < c.Int("nDelete"); i++)
                p.Times.RemoveAll(t => t.Id == c.Long("delete" + i));
            p.Times.AddRange(added);
            JObject r = Reply(200);
            r["id"] = p.Id;
            return r;
        }

        // The promotions running now for an order type (and delivery size) on a price entry {param1, price, sub[]}:
        // each discount or charge becomes a sub[] entry and changes the price.
        public static void ApplyPromos(Store store, int orderType, JObject price)
        {
            DateTime now = DateTime.UtcNow;
            double basePrice = price.Value<double>("price");
            JArray sub = price["sub"] as JArray ?? new JArray();
            foreach (Promo p in store.Promos.Where(p => (p.OrderType == 0 || p.OrderType == orderType)
                && (p.Param1 <= 0 || p.Param1 == price.Value<int?>("param1")) && p.Times.Any(t => t.Start <= now && now < t.End)))
            {
                double discount = Math.Round(p.Discount + basePrice * p.DiscountPercent);
                double fee = Math.Round(p.Fee + basePrice * p.FeePercent);
                if (sub.Count == 0 && discount + fee > 0)
                    sub.Add(new JObject { ["type"] = 1, ["amount"] = basePrice, ["desc"] = "", ["display"] = "" });
                if (discount > 0)
                    sub.Add(new JObject { ["type"] = 5, ["amount"] = -discount, ["desc"] = p.Name, ["display"] = p.Name + " -" + discount + " CFA" });
                if (fee > 0)
                    sub.Add(new JObject { ["type"] = 3, ["amount"] = fee, ["desc"] = p.FeeName, ["display"] = p.FeeName + " " + fee + " CFA" });
                price["price"] = Math.Max(0, price.Value<double>("price") - discount + fee);
            }
            price["sub"] = sub;
        }

        // &title=&body=&url=[&toPhone=] : a WebPromo push to that phone's account, or to every customer without one.
        public static JObject SendPromo(Call c)
        {
            if (c.Account.Admin <= 0)
                return Reply(403);
            string url = c.Str("url").Trim(), title = c.Str("title").Trim();
            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute) || title.Length == 0)
                return Reply(400);
            List<Account> to = c.Str("toPhone").Length == 0 ? c.Store.Accounts.Where(a => a.Authkey != null).ToList()
                : c.Store.Accounts.Where(a => a.Phone == c.Str("toPhone").Trim()).ToList();
            if (to.Count == 0)
                return Reply(404);
            foreach (Account a in to)
                c.Store.Notify(a.Id, title, c.Str("body"), new JObject { ["msgType"] = "WebPromo", ["url"] = url }, CustomerApp);
            JObject r = Reply(200);
            r["sent"] = to.Count;
            return r;
        }
    }
}
