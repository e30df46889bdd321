// Stand-in for the SIP server the app registers with: a relay of SIP messages carried as JSON over HTTP.
// POST sip/send {from, to, method, status, callId, headers{}, body}; GET sip/<user> hands out and removes what is queued.
// - SIP user = "<phone>-<app>" (GetAppInitView's sipUser): one per account and app, so the customer and driver apps of
//   one person each get their own calls. A request has status 0; a response has its status code (method then names
//   the request it answers).
// - REGISTER records `from` as online (headers.Expires "0": offline) and queues a 200 back to it.
// - INVITE with a new callId goes to the user behind the dialled extension (`to`, "sip:" and "@host" ignored):
//   t<taxi id> the taxi driver; d<order id> the order's driver; o<order id> the order's customer; od / op<order id>
//   (dialled by the driver: delivery / pickup contact) the order's customer; c1 customer service (an admin, online first);
//   h<chat id> the chat's other party (customer service when it has none); a plain phone of an account, that account.
//   Its headers are carried (X-Location, X-OrderId) and X-DestType (CallDestType), X-RefType, X-RefId are added.
//   The callee's app: the driver app for a taxi, a driver or customer service, else the customer app; another app of
//   the callee's when only that one is registered.
//   Unknown extension -> 404 back to the caller; callee offline -> a "voip" push wakes that app and the INVITE waits in
//   its queue, or 480 back when it has no device.
// - A response with a known callId goes back to `from`, who sent the request (SIP keeps the request's From in its
//   responses); ACK, BYE and CANCEL go to the other side of that call.

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public partial class SipCall
    {
        public string CallId, Caller, Callee, Extension;   // Caller, Callee: SIP users (Store.SipAccount gives the account)
        public int DestType, RefType, Cause;    // CallDestType, ReferenceType, CallTerminationCause
        public long RefId;
        public DateTime Start, Answered, End;
    }

    public partial class Store
    {
        public HashSet<string> SipOnline = new HashSet<string>();
        public List<SipCall> SipCalls = new List<SipCall>();
        public Dictionary<string, List<JObject>> SipQueues = new Dictionary<string, List<JObject>>();

        public static string SipUser(Account a, int app)
        {
            return a.Phone + "-" + app;
        }

        public Account SipAccount(string user)
        {
            return AccountByPhone(user.Split('-')[0]);
        }

        // The SIP user a call to this account goes to (null: none registered and no device)
        string SipCallee(Account callee, bool driverApp)
        {
            string driverUser = SipUser(callee, 2);
            List<string> online = SipOnline.Where(u => SipAccount(u) == callee).OrderBy(u => (u == driverUser) == driverApp ? 0 : 1).ToList();
            if (online.Count > 0)
                return online[0];
            Device device = Devices.Where(d => d.UserId == callee.Id).OrderBy(d => (d.App == 2) == driverApp ? 0 : 1).FirstOrDefault();
            return device == null ? null : SipUser(callee, device.App);
        }

        public JArray SipTake(string user)
        {
            List<JObject> list;
            if (!SipQueues.TryGetValue(user, out list))
                return new JArray();
            SipQueues.Remove(user);
            return new JArray(list);
        }

        void SipQueue(string user, JObject msg)
        {
            if (!SipQueues.ContainsKey(user))
                SipQueues[user] = new List<JObject>();
            SipQueues[user].Add(msg);
        }

        static JObject SipResponse(JObject request, int status)
        {
            return new JObject
            {
                ["from"] = request["to"], ["to"] = request["from"], ["method"] = request["method"], ["status"] = status,
                ["callId"] = request["callId"], ["headers"] = new JObject(), ["body"] = ""
            };
        }

        // Returns the msg_no for the POST: 200 relayed, 400 malformed, 404 no such call.
        public int SipSend(JObject msg, string host, int port)
        {
            string from = msg.Value<string>("from") ?? "";
            string method = (msg.Value<string>("method") ?? "").ToUpperInvariant();
            string callId = msg.Value<string>("callId") ?? "";
            int status = msg.Value<int?>("status") ?? 0;
            JObject headers = msg["headers"] as JObject;
            if (headers == null)
                msg["headers"] = headers = new JObject();
            if (from.Length == 0)
                return 400;

            if (status == 0 && method == "REGISTER")
            {
                bool off = headers.Value<string>("Expires") == "0";
                if (off)
                    SipOnline.Remove(from);
                else
                    SipOnline.Add(from);
                SipQueue(from, SipResponse(msg, 200));
                Log("sip " + from + (off ? " unregistered" : " registered"));
                return 200;
            }

            SipCall call = SipCalls.FirstOrDefault(x => x.CallId == callId);
            if (status == 0 && method == "INVITE" && call == null)
                return SipInvite(msg, from, callId, headers);
            if (call == null)
                return 404;

            DateTime now = DateTime.UtcNow;
            bool open = call.Answered == default(DateTime) && call.End == default(DateTime);
            if (status == 200 && method != "BYE" && method != "CANCEL" && open)
                call.Answered = now;
            else if (status >= 300 && open)
            {
                call.End = now;
                call.Cause = status == 404 ? 5 : status == 480 ? 2 : status == 486 || status == 600 || status == 603 ? 4 : status == 487 ? 7 : status == 408 ? 6 : 8;
            }
            else if (status == 0 && method == "CANCEL" && open)
            {
                call.End = now;
                call.Cause = 7;
            }
            else if (status == 0 && method == "BYE" && call.End == default(DateTime))
            {
                call.End = now;
                call.Cause = call.Answered == default(DateTime) ? 7 : 1;
            }
            SipQueue(status > 0 ? from : from == call.Caller ? call.Callee : call.Caller, msg);
            Log("sip " + (status > 0 ? status + " " : "") + method + " " + from + " (call " + callId + ")");
            return 200;
        }

        int SipInvite(JObject msg, string from, string callId, JObject headers)
        {
            string ext = msg.Value<string>("to") ?? "";
            if (ext.StartsWith("sip:"))
                ext = ext.Substring(4);
            if (ext.Contains("@"))
                ext = ext.Substring(0, ext.IndexOf('@'));
            SipCall call = new SipCall { CallId = callId, Caller = from, Extension = ext, Start = DateTime.UtcNow };
            Account callee = SipResolve(call, from, headers);
            SipCalls.Add(call);
            RecordCallApps(call, callee);
            Log("sip INVITE " + from + " -> " + ext + (callee == null ? " (no such destination)" : " = " + callee.Phone));
            if (callee == null)
            {
                call.End = call.Start;
                call.Cause = 5;
                SipQueue(from, SipResponse(msg, 404));
                return 200;
            }
            call.Callee = SipCallee(callee, call.DestType == 5 || call.DestType == 1 || call.DestType == 6 || (call.DestType == 7 && callee.Admin > 0));
            if (call.Callee == null)
            {
                call.End = call.Start;
                call.Cause = 2;
                SipQueue(from, SipResponse(msg, 480));
                return 200;
            }
            if (!SipOnline.Contains(call.Callee))
                Notify(callee.Id, "Incoming call", "", new JObject { ["msgType"] = "voip", ["callId"] = callId }, int.Parse(call.Callee.Split('-')[1]));
            headers["X-DestType"] = call.DestType.ToString();
            headers["X-RefType"] = call.RefType.ToString();
            headers["X-RefId"] = call.RefId.ToString();
            SipQueue(call.Callee, msg);
            return 200;
        }

        Account SipResolve(SipCall call, string from, JObject headers)
        {
            string ext = call.Extension;
            Account caller = SipAccount(from);
            if (ext == "c1")
            {
                call.DestType = 6;
                return CustomerService();
            }
            string kind = new string(ext.TakeWhile(char.IsLetter).ToArray());
            long id;
            if (kind.Length == 0 || !long.TryParse(ext.Substring(kind.Length), out id))
                return AccountByPhone(ext);
            Order order = Orders.FirstOrDefault(o => o.Id == id);
            call.RefType = 2;
            call.RefId = id;
            switch (kind)
            {
                case "t":
                    call.DestType = 5;
                    long orderId;
                    call.RefId = long.TryParse(headers.Value<string>("X-OrderId"), out orderId) ? orderId : 0;
                    return AccountById(id);
                case "d":
                    call.DestType = 1;
                    return order == null ? null : AccountById(order.DriverId);
                case "o":
                    call.DestType = 4;
                    return order == null ? null : AccountById(order.CustomerId);
                case "od":
                    call.DestType = 3;
                    return order == null ? null : AccountById(order.CustomerId);
                case "op":
                    call.DestType = 2;
                    return order == null ? null : AccountById(order.CustomerId);
                case "h":
                    call.DestType = 7;
                    call.RefType = 3;
                    Chat chat = Chats.FirstOrDefault(x => x.Id == id);
                    if (chat == null)
                        return null;
                    long other = caller != null && caller.Id == chat.UserId ? chat.OtherId : chat.UserId;
                    return other == 0 ? CustomerService() : AccountById(other);
            }
            return null;
        }

        Account CustomerService()
        {
            List<Account> admins = Accounts.Where(a => a.Admin > 0).ToList();
            return admins.FirstOrDefault(a => SipOnline.Contains(SipUser(a, 2))) ?? admins.FirstOrDefault();
        }
    }
}
