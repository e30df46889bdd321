// Stand-in for the PHP backend's master driver accounts: a master driver's sub-accounts (GetSubAccounts) and a
// sub-account's sales and cash-outs per day (GetSubAccountSummary), from the sales the backend records.

using System.Linq;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public partial class Account
    {
        public long Master;                     // the master driver's account id, 0 for none
    }

    public static partial class Api
    {
        // GetAppInitView's TileStatus for tile 301: shown to accounts that have sub-accounts.
        public static JObject MasterTile(Store store, Account a)
        {
            bool master = a != null && store.Accounts.Any(x => x.Master == a.Id);
            return new JObject { ["id"] = 301, ["enabled"] = master, ["hidden"] = !master };
        }

        // -> users[] : the caller's sub-accounts.
        public static JObject GetSubAccounts(Call c)
        {
            JObject r = Reply(200);
            r["users"] = new JArray(c.Store.Accounts.Where(a => a.Master == c.Account.Id).Select(UserJson));
            return r;
        }

        // &id=<sub-account> -> SaleCredit[], Cash[] {date, tot}: the sub-account's sales and cash-outs per day.
        public static JObject GetSubAccountSummary(Call c)
        {
            Account sub = c.Store.AccountById(c.Long("id"));
            if (sub == null || sub.Master != c.Account.Id)
                return Reply(403);
            JObject r = Reply(200);
            foreach (string kind in new[] { "SaleCredit", "Cash" })
                r[kind] = new JArray(c.Store.Sales.Where(s => s.AccountId == sub.Id && s.Kind == kind).GroupBy(s => s.Time.Date)
                    .OrderByDescending(g => g.Key).Select(g => new JObject { ["date"] = g.Key.ToString("yyyy-MM-dd"), ["tot"] = g.Sum(s => s.Amount) }));
            return r;
        }
    }
}
