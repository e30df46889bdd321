// Stand-in for the PHP backend's call log (GetCalls): the calls the SIP relay (Sip.cs) recorded, with the apps of
// both sides taken when the call was placed (the app of each account's last registered device).

using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public partial class SipCall
    {
        public int CallerApp, CalleeApp;
    }

    public partial class Store
    {
        // Called by the relay when an INVITE is routed: the apps the two sides run (their last registered device's).
        void RecordCallApps(SipCall call, Account callee)
        {
            Account caller = AccountByPhone(call.Caller);
            call.CallerApp = caller == null ? 0 : Devices.Where(d => d.UserId == caller.Id).Select(d => d.App).LastOrDefault();
            call.CalleeApp = callee == null ? 0 : Devices.Where(d => d.UserId == callee.Id).Select(d => d.App).LastOrDefault();
        }
    }

    public static partial class Api
    {
        // -> calls[] {from, to, app, toApp, destType, refType, refId, duration (s, from the answer to the end), cause, start}, newest first; admins only.
        public static JObject GetCalls(Call c)
        {
            if (c.Account.Admin == 0)
                return Reply(401);
            DateTime now = DateTime.UtcNow;
            JObject r = Reply(200);
            r["calls"] = new JArray(c.Store.SipCalls.AsEnumerable().Reverse().Select(x => new JObject
            {
                ["from"] = x.Caller, ["to"] = x.Callee ?? x.Extension, ["app"] = x.CallerApp, ["toApp"] = x.CalleeApp,
                ["destType"] = x.DestType, ["refType"] = x.RefType, ["refId"] = x.RefId, ["cause"] = x.Cause, ["start"] = Store.Time(x.Start),
                ["duration"] = x.Answered == default(DateTime) ? 0 : (int)((x.End == default(DateTime) ? now : x.End) - x.Answered).TotalSeconds
            }));
            return r;
        }
    }
}
