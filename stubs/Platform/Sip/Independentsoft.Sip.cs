// Stands in for Independentsoft.Sip (SIP.NET): SipClient, its requests and responses, ContactInfo and the Logger,
// as SipNet calls them. There is no SIP server or RTP here: the client carries its messages through the backend's
// SIP relay. Wire shape (both ways): {"from": "<user>", "to": "<user or extension>", "method": "REGISTER",
// "headers": {"Expires": "3600", ...}, "body": "", "callId": "...", "status": 200, "reason": "OK"} - from/to are the
// user parts of the SIP addresses ("sip:" and "@host" dropped; rebuilt as sip:<user>@<domain> on receipt);
// "status"/"reason" only on responses (a status above 0). Sending is POST {backend}sip/send with one object; Connect starts polling GET {backend}sip/{username}
// every second (a JSON array of such objects), raising ReceiveRequest and ReceiveResponse.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Platform;

namespace Independentsoft.Sip
{
    public delegate void WriteLogEventHandler(object sender, WriteLogEventArgs e);
    public delegate void ReceiveRequestEventHandler(object sender, RequestEventArgs e);
    public delegate void ReceiveResponseEventHandler(object sender, ResponseEventArgs e);

    public class WriteLogEventArgs : EventArgs
    {
        public WriteLogEventArgs(string log) { Log = log; }
        public string Log { get; }
    }

    public class RequestEventArgs : EventArgs
    {
        public RequestEventArgs(Request request) { Request = request; }
        public Request Request { get; }
    }

    public class ResponseEventArgs : EventArgs
    {
        public ResponseEventArgs(Response response) { Response = response; }
        public Response Response { get; }
    }

    public class Logger
    {
        public event WriteLogEventHandler WriteLog;
        internal void Write(string text) => WriteLog?.Invoke(this, new WriteLogEventArgs(text));
    }

    public class ContactInfo
    {
        public ContactInfo(string address) { Address = address; }
        public ContactInfo(string displayName, string address) { DisplayName = displayName; Address = address; }
        public string DisplayName { get; set; }
        public string Address { get; set; }
        public override string ToString() => (string.IsNullOrEmpty(DisplayName) ? "" : "\"" + DisplayName + "\" ") + "<" + Address + ">";
    }

    /// <summary>What requests and responses share: parties, call id, headers and body.</summary>
    public abstract class Message
    {
        public ContactInfo From { get; set; }
        public ContactInfo To { get; set; }
        public string CallID { get; set; }
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();
        public string Body { get; set; } = "";

        protected string HeaderText()
        {
            var sb = new StringBuilder();
            sb.Append("From: ").Append(From).Append("\r\n");
            sb.Append("To: ").Append(To).Append("\r\n");
            sb.Append("Call-ID: ").Append(CallID).Append("\r\n");
            foreach (var h in Headers) sb.Append(h.Key).Append(": ").Append(h.Value).Append("\r\n");
            sb.Append("Content-Length: ").Append(Encoding.UTF8.GetByteCount(Body ?? "")).Append("\r\n\r\n").Append(Body);
            return sb.ToString();
        }
    }

    public class Request : Message
    {
        public Request() { }
        public Request(string method) { Method = method; }
        public string Method { get; set; }
        public string Uri { get; set; }
        public override string ToString() => Method + " " + Uri + " SIP/2.0\r\n" + HeaderText();
    }

    public class Response : Message
    {
        public Response() { }
        public Response(int statusCode, string reasonPhrase) { StatusCode = statusCode; ReasonPhrase = reasonPhrase; }
        public int StatusCode { get; set; }
        public string ReasonPhrase { get; set; }
        /// <summary>The method of the request answered.</summary>
        public string Method { get; set; }
        public override string ToString() => "SIP/2.0 " + StatusCode + " " + ReasonPhrase + "\r\n" + HeaderText();
    }

    public class SipClient
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        int polling;

        public SipClient(string domain, int port, string username, string password)
        {
            Domain = domain;
            Port = port;
            Username = username;
            Password = password;
        }

        public string Domain { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// Password is stored but never used in this stub, so nothing answers a 401 or 407 digest
        /// challenge, as a SIP client holding credentials does.
        /// </summary>
        public string Password { get; set; }
        public Logger Logger { get; set; }

        public event ReceiveRequestEventHandler ReceiveRequest;
        public event ReceiveResponseEventHandler ReceiveResponse;

        /// <summary>Starts listening: the backend's relay is polled for this user's messages.</summary>
        public void Connect()
        {
            if (Interlocked.Exchange(ref polling, 1) == 1) return;
            Logger?.Write("connected to " + Domain + ":" + Port + " as " + Username);
            new Thread(Poll) { IsBackground = true, Name = "sip " + Username }.Start();
        }

        public void Disconnect()
        {
            Interlocked.Exchange(ref polling, 0);
            Logger?.Write("disconnected");
        }

        public void SendRequest(Request request)
        {
            if (string.IsNullOrEmpty(request.CallID)) request.CallID = Guid.NewGuid().ToString("N") + "@" + Domain;
            Send(ToJson(request));
            Logger?.Write("sent:\r\n" + request);
        }

        public void SendResponse(Response response)
        {
            Send(ToJson(response));
            Logger?.Write("sent:\r\n" + response);
        }

        /// <summary>Answers a request with 200 OK.</summary>
        public void AcceptRequest(Request request) => SendResponse(request, 200, "OK");

        /// <summary>Answers a request with any status (180 Ringing, 486 Busy Here, 603 Decline...).</summary>
        public void SendResponse(Request request, int status, string reason)
            => SendResponse(new Response(status, reason) { From = request.From, To = request.To, CallID = request.CallID, Method = request.Method });

        void Send(JObject message)
        {
            try
            {
                var content = new StringContent(message.ToString(Newtonsoft.Json.Formatting.None), Encoding.UTF8, "application/json");
                http.PostAsync(Phone.BackendUrl + "sip/send", content).Result.EnsureSuccessStatusCode();
            }
            catch (Exception e)
            {
                // Datagrams to an unreachable server are lost without an error, as over UDP.
                Logger?.Write("send failed: " + (e.InnerException ?? e).Message);
            }
        }

        /// <summary>The user part of a SIP address: sip:user@host -> user.</summary>
        static string User(ContactInfo c) => UserPart(c?.Address);

        static string UserPart(string a)
        {
            if (a == null) return null;
            if (a.StartsWith("sip:")) a = a.Substring(4);
            var at = a.IndexOf('@');
            return at < 0 ? a : a.Substring(0, at);
        }

        ContactInfo Contact(JToken user)
        {
            var u = UserPart((string)user);
            return new ContactInfo(u, "sip:" + u + "@" + Domain);
        }

        static JObject Headers(Message m) => new JObject(m.Headers.Select(h => new JProperty(h.Key, h.Value)));

        static JObject ToJson(Request r)
        {
            var headers = Headers(r);
            if (r is Methods.Register reg) headers["Expires"] = reg.Expires.ToString();
            return new JObject
            {
                ["from"] = User(r.From), ["to"] = User(r.To), ["method"] = r.Method,
                ["headers"] = headers, ["body"] = r.Body ?? "", ["callId"] = r.CallID
            };
        }

        static JObject ToJson(Response r) => new JObject
        {
            ["from"] = User(r.From), ["to"] = User(r.To), ["method"] = r.Method,
            ["headers"] = Headers(r), ["body"] = r.Body ?? "", ["callId"] = r.CallID,
            ["status"] = r.StatusCode, ["reason"] = r.ReasonPhrase
        };

        void Fill(Message m, JToken j)
        {
            m.From = Contact(j["from"]);
            m.To = Contact(j["to"]);
            m.CallID = (string)j["callId"];
            m.Body = (string)j["body"] ?? "";
            if (j["headers"] is JObject h)
                foreach (var p in h.Properties()) m.Headers[p.Name] = p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString();
        }

        void Poll()
        {
            while (polling == 1)
            {
                try
                {
                    var reply = http.GetStringAsync(Phone.BackendUrl + "sip/" + Uri.EscapeDataString(Username)).Result;
                    foreach (var j in string.IsNullOrWhiteSpace(reply) ? new JArray() : JArray.Parse(reply))
                    {
                        if (j["status"] != null && j["status"].Type == JTokenType.Integer && (int)j["status"] > 0)
                        {
                            var response = new Response((int)j["status"], (string)j["reason"] ?? "") { Method = (string)j["method"] };
                            Fill(response, j);
                            Logger?.Write("received:\r\n" + response);
                            ReceiveResponse?.Invoke(this, new ResponseEventArgs(response));
                        }
                        else
                        {
                            var request = new Request((string)j["method"]) { Uri = "sip:" + UserPart((string)j["to"]) + "@" + Domain };
                            Fill(request, j);
                            Logger?.Write("received:\r\n" + request);
                            ReceiveRequest?.Invoke(this, new RequestEventArgs(request));
                        }
                    }
                }
                catch (Exception) { }
                Thread.Sleep(1000);
            }
        }
    }
}

namespace Independentsoft.Sip.Methods
{
    public class Register : Request
    {
        public Register() : base("REGISTER") { }
        public int Expires { get; set; }
    }

    public class Invite : Request { public Invite() : base("INVITE") { } }

    public class Ack : Request { public Ack() : base("ACK") { } }

    public class Bye : Request { public Bye() : base("BYE") { } }

    public class Cancel : Request { public Cancel() : base("CANCEL") { } }
}
