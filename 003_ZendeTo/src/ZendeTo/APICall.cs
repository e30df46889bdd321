/*
 * Builds the app's HTTP requests to its backend and sends them. RequestUrl joins BackendUrl, the
 * function name, the account query from AccountQuery and the caller's parameters. RequestAsync
 * fetches that url with one shared HttpClient, turns any exception into a msg_no 500 JsonObj, and
 * passes successful "info" replies to AccountInfo. Call runs a request in the background and
 * publishes the reply through MessagingCenter on the main thread, while CallAndWaitAsync returns
 * the reply to its caller. Uploads go to upload.php as multipart forms carrying the same account
 * query.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZendeTo
{
    /// <summary>
    /// The app's requests to its backend: api.php?func=..&amp;phone=..&amp;app=.. with the caller's parameters,
    /// signed with the account's authkey, and uploads to upload.php. Every reply is a JsonObj whose msg_no is 200 on success.
    /// </summary>
    public class APICall
    {
        /// <summary>
        /// AccountQuery reads this on every request, and only SignatureUsername adds time and sig.
        /// </summary>
        public static APIAuthMethod AuthMethod = APIAuthMethod.Username;

        /// <summary>
        /// All requests share this one client. The 30 s timeout makes a hung request throw, and
        /// RequestAsync and UploadAsync turn that into a failure reply.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        static readonly APICall SharedInstance = new APICall();

        /// <summary>The backend's address: the ZENDETO_BACKEND_URL setting, else http://127.0.0.1:5080/.</summary>
        public static string BackendUrl
        {
            get
            {
                // The variable is read on every access, so a change to it applies from the next
                // request on.
                string url = Environment.GetEnvironmentVariable("ZENDETO_BACKEND_URL");
                if (string.IsNullOrEmpty(url))
                    url = "http://127.0.0.1:5080/";
                return url.EndsWith("/") ? url : url + "/";
            }
        }

        /// <summary>A url the app built on BaseApp.BackendUrl, pointed at the backend in use.</summary>
        public static string BackendRequestUrl(string url)
        {
            if (url != null && url.StartsWith(BaseApp.BackendUrl, StringComparison.Ordinal))
                return BackendUrl + url.Substring(BaseApp.BackendUrl.Length);
            return url;
        }

        public static string UrlEncode(string value)
        {
            // Null becomes an empty string, so a missing value yields an empty parameter instead
            // of throwing.
            return Uri.EscapeDataString(value ?? "");
        }

        /// <summary>phone, app and, for a signed account, time and sig (SHA-256 of func + phone + time + authkey).</summary>
        static string AccountQuery(string func)
        {
            string query = "phone=" + UrlEncode(AccountInfo.phone) + "&app=" + (int)AccountInfo.AppType;
            // The query is signed only when the account has an authkey. With no authkey, or with
            // another AuthMethod, it carries just phone and app.
            if (AuthMethod == APIAuthMethod.SignatureUsername && AccountInfo.password.Length > 0)
            {
                // The same seconds value goes into both the hash and the time parameter, so the
                // two agree.
                long time = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                // The hashed text is the plain concatenation with no separators. E.g. func info,
                // phone 555, time 100 and authkey k give info555100k, and sig is the lowercase hex
                // SHA-256 of that text.
                byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(func + AccountInfo.phone + time + AccountInfo.password));
                query += "&time=" + time + "&sig=" + Convert.ToHexString(hash).ToLowerInvariant();
            }
            return query;
        }

        /// <summary>The url of a backend function with the account's fields and the caller's parameters.</summary>
        public static string RequestUrl(string func, string param = "", bool userAccount = false)
        {
            // param is appended as it is, so each caller starts it with & and encodes its own
            // values, e.g. "&driver=1".
            return BackendUrl + "api.php?func=" + UrlEncode(func) + "&" + AccountQuery(func) + param + (userAccount ? "&userAccount=1" : "");
        }

        static JsonObj Failure(string message)
        {
            // A failure has the same shape as a backend reply, so callers check msg_no 200 the
            // same way whether the request failed locally or remotely.
            JsonObj json = new JsonObj("{}");
            json.AddLong("msg_no", 500);
            json.AddString("msg", message);
            return json;
        }

        static async Task<JsonObj> RequestAsync(string func, string param, bool userAccount)
        {
            string url = RequestUrl(func, param, userAccount);
            Logger.Log(LogLevel.Debug, "APICall: " + url);
            JsonObj json;
            try
            {
                // ConfigureAwait(false) lets the rest of this method run off the UI thread, so UI
                // work is posted back through Device.BeginInvokeOnMainThread.
                string reply = await client.GetStringAsync(url).ConfigureAwait(false);
                // A reply that is not valid JSON throws here as well and becomes a Failure.
                json = new JsonObj(reply);
            }
            catch (Exception e)
            {
                Logger.Log(LogLevel.Warning, "APICall " + func + " failed: " + e.Message);
                json = Failure(e.Message);
            }
            Logger.Log(LogLevel.Debug, "APICall " + func + " reply: " + json.GetJsonString());

            // Each successful info reply updates the balances before the caller sees it, and
            // BalanceUpdated is posted on the main thread.
            if (func == "info" && json.getInt("msg_no", 0) == 200)
            {
                AccountInfo.InfoReceived(json, userAccount);
                Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send<APICall>(SharedInstance, "BalanceUpdated"); });
            }
            return json;
        }

        /// <summary>Calls func and sends its reply on the main thread as "APIResponse" + func, with the requestor's name as RequestorObject.</summary>
        public static void Call(string func, string param = "", bool userAccount = false, object requestor = null)
        {
            // The name is captured before the background task starts.
            string requestorName = requestor?.ToString();
            Task.Run(async () =>
            {
                JsonObj json = await RequestAsync(func, param, userAccount).ConfigureAwait(false);
                // The tag lets subscribers to the shared APIResponse message tell which requestor
                // a reply answers.
                if (requestorName != null)
                    json.AddString("RequestorObject", requestorName);
                // The message name is APIResponse plus the function name, e.g.
                // APIResponseGetAppInitView, which AccountInfo subscribes to.
                Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send<APICall, JsonObj>(SharedInstance, "APIResponse" + func, json); });
            });
        }

        public static Task<JsonObj> CallAndWaitAsync(string func, string param = "", bool userAccount = false)
        {
            return RequestAsync(func, param, userAccount);
        }

        /// <summary>Posts a file with the fields (type, item, itemId) to upload.php; the reply holds its ImageId.</summary>
        static async Task<JsonObj> UploadAsync(Dictionary<string, string> fields, Func<byte[]> read, string fileName)
        {
            JsonObj json;
            try
            {
                // Each field becomes a form part named by its key, and the file part is added
                // after them under the name file.
                MultipartFormDataContent content = new MultipartFormDataContent();
                foreach (KeyValuePair<string, string> field in fields)
                    content.Add(new StringContent(field.Value), field.Key);
                // read is invoked only here, inside the try, so an unreadable path becomes a
                // failure reply rather than an exception for the caller.
                content.Add(new ByteArrayContent(read()), "file", fileName);
                HttpResponseMessage response = await client.PostAsync(BackendUrl + "upload.php?" + AccountQuery("upload"), content).ConfigureAwait(false);
                // The body is parsed whatever the HTTP status. Only a transport error or a body
                // that cannot be parsed becomes a Failure.
                json = new JsonObj(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
            catch (Exception e)
            {
                Logger.Log(LogLevel.Warning, "Upload failed: " + e.Message);
                json = Failure(e.Message);
            }
            Logger.Log(LogLevel.Debug, "Upload reply: " + json.GetJsonString());
            return json;
        }

        public static Task<JsonObj> UploadFileAsync(Dictionary<string, string> fields, byte[] data)
        {
            // In-memory data is sent under the fixed file name image.png.
            return UploadAsync(fields, () => data, "image.png");
        }

        public static Task<JsonObj> UploadFileAsync(Dictionary<string, string> fields, string path)
        {
            return UploadAsync(fields, () => File.ReadAllBytes(path), Path.GetFileName(path));
        }

        public static void UploadFile(Dictionary<string, string> fields, byte[] data)
        {
            // Nothing awaits this task, so the reply and any failure are only logged by
            // UploadAsync.
            Task.Run(() => UploadFileAsync(fields, data));
        }
    }
}
