// Stand-in for the PHP backend's master driver accounts: a master driver's sub-accounts (GetSubAccounts) and a
// sub-account's sales and cash-outs per day (GetSubAccountSummary), from the sales the backend records.

using System;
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

    }
}
