// Stand-in for the PHP backend's resale functions: top-up providers and products (the seed's lists),
// the phone check, top-up sales paid from the caller's balance, and admins' cash outs from an account.
// Every sale and cash out is kept in the store's Sales.

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public class Sale
    {
        public long Id, AccountId, RequestId;   // AccountId: the account whose balance changed
        public DateTime Time;
        public double Amount;
        public string Kind;                     // "SaleCredit" a top-up sale, "Cash" a cash out
    }

    public partial class Store
    {
        public List<Sale> Sales = new List<Sale>();
    }

    public static partial class Api
    {
        public static JObject GetProviders(Call c)
        {
            JObject r = Reply(200);
            r["providers"] = c.Store.Providers;
            return r;
        }

        public static JObject GetProducts(Call c)
        {
            JObject r = Reply(200);
            r["products"] = c.Store.Products;
            return r;
        }

        // The provider of a phone: the first of the covered country whose prefix starts the phone, else null.
        static JObject PhoneProvider(Store s, string phone)
        {
            Country country = s.Countries.Where(x => x.Covered && phone.StartsWith(x.Prefix) && phone.Length - x.Prefix.Length == x.PhoneLength).FirstOrDefault();
            return country == null ? null : s.Providers.OfType<JObject>().FirstOrDefault(p => p.Value<string>("countryPrefix") == country.Prefix);
        }

        // The airtime product (category 1) of a provider.
        static JObject AirtimeProduct(Store s, JObject provider)
        {
            return s.Products.OfType<JObject>().FirstOrDefault(p => p.Value<int>("operatorCode") == provider.Value<int>("operatorCode") && p.Value<int>("category") == 1);
        }

        // &checkphone= -> the phone's provider, its airtime product and country; IsQuaroTro and QuaroTroBalance when it is an account.
        // 487 for a phone of no covered country.
        public static JObject resaleCheckPhone(Call c)
        {
            string phone = c.Str("checkphone");
            JObject provider = PhoneProvider(c.Store, phone);
            if (provider == null)
                return Reply(487);
            JObject product = AirtimeProduct(c.Store, provider);
            Account a = c.Store.AccountByPhone(phone);
            JObject r = Reply(200);
            r["id_resale_provider"] = provider["operatorCode"];
            r["id_resale_product"] = product == null ? 0 : product["productCode"];
            r["id_country"] = provider["countryCode"];
            r["amount"] = 0;
            r["IsQuaroTro"] = a != null;
            r["QuaroTroBalance"] = a == null ? 0 : a.Balance;
            return r;
        }

        static Sale AddSale(Store s, Account a, long requestId, double amount, string kind)
        {
            a.Balance -= amount;
            Sale sale = new Sale { Id = s.NewId(), AccountId = a.Id, RequestId = requestId, Time = DateTime.UtcNow, Amount = amount, Kind = kind };
            s.Sales.Add(sale);
            s.Log(kind + " " + sale.Id + ": " + amount + " from " + a.Phone + ", balance " + a.Balance);
            return sale;
        }

        // &requestId=&productCode= (1: the phone's airtime) &topupPhone=&denomination= ; paid from the caller's balance.
        // 400 bad product, amount or phone; 402 the balance is too low; 499 the request was already done.
        public static JObject resaleDoSale(Call c)
        {
            Store s = c.Store;
            string phone = c.Str("topupPhone");
            long code = c.Long("productCode");
            double amount = c.Double("denomination");
            JObject provider = PhoneProvider(s, phone);
            JObject product = code == 1 && provider != null ? AirtimeProduct(s, provider) : s.Products.OfType<JObject>().FirstOrDefault(p => p.Value<long>("productCode") == code);
            JObject op = product == null ? null : s.Providers.OfType<JObject>().FirstOrDefault(p => p.Value<int>("operatorCode") == product.Value<int>("operatorCode"));
            if (!c.Has("requestId") || provider == null || op == null || !phone.StartsWith(op.Value<string>("countryPrefix"))
                || amount < product.Value<double>("denominationMin") || amount > product.Value<double>("denominationMax"))
                return Reply(400);
            if (s.Sales.Any(x => x.Kind == "SaleCredit" && x.AccountId == c.Account.Id && x.RequestId == c.Long("requestId")))
                return Reply(499);
            double cost = amount * product.Value<double>("cost");
            if (cost > c.Account.Balance)
                return Reply(402);
            AddSale(s, c.Account, c.Long("requestId"), cost, "SaleCredit");
            return Reply(200);
        }

        // &requestId=&topupPhone=&amount= ; admins only: pays the amount out of that account's balance.
        // 403 not an admin; 400 no such account or a bad amount; 499 the request was already done.
        public static JObject DoCashOut(Call c)
        {
            if (c.Account.Admin <= 0)
                return Reply(403);
            Account target = c.Store.AccountByPhone(c.Str("topupPhone"));
            double amount = c.Double("amount");
            if (target == null || amount <= 0 || !c.Has("requestId"))
                return Reply(400);
            if (c.Store.Sales.Any(x => x.Kind == "Cash" && x.AccountId == target.Id && x.RequestId == c.Long("requestId")))
                return Reply(499);
            AddSale(c.Store, target, c.Long("requestId"), amount, "Cash");
            return Reply(200);
        }
    }
}
