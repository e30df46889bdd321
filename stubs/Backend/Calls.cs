// Stand-in for the PHP backend's call log (GetCalls): the calls the SIP relay (Sip.cs) recorded; a SIP user
// "<phone>-<app>" gives the phone and the app of each side.

using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public static partial class Api
    {
        static int SipApp(string user)
        {
            int app;
            return user != null && user.Contains('-') && int.TryParse(user.Substring(user.IndexOf('-') + 1), out app) ? app : 0;
        }

        // -> calls[] {from, to, app, toApp, destType, refType, refId, duration (s, from the answer to the end), cause, start}, newest first; admins only.
        public static JObject GetCalls(Call c)
        {
            if (c.Account.Admin == 0)
                return Reply(401);
            DateTime now = DateTime.UtcNow;
            JObject r = Reply(200);
            r["calls"] = new JArray(c.Store.SipCalls.AsEnumerable().Reverse().Select(x => new JObject
            {
                ["from"] = x.Caller.Split('-')[0], ["to"] = (x.Callee ?? x.Extension).Split('-')[0], ["app"] = SipApp(x.Caller), ["toApp"] = SipApp(x.Callee),
                ["destType"] = x.DestType, ["refType"] = x.RefType, ["refId"] = x.RefId, ["cause"] = x.Cause, ["start"] = Store.Time(x.Start),
                ["duration"] = x.Answered == default(DateTime) ? 0 : (int)((x.End == default(DateTime) ? now : x.End) - x.Answered).TotalSeconds
            }));
            return r;
        }
    }
}
