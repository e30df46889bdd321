// Stand-in for the app's PHP backend server (api.php, upload.php, imageFromDB.php, dataFromDB.php),
// which also plays Firebase Cloud Messaging (fcm/<token>) and the SIP server (sip/send, sip/<user>).
// Data lives in memory for the life of the process, seeded from seed.json beside the program.
//
// Wire protocol
// - api.php (GET or POST): api.php?func=<name>&phone=<account phone>&app=<AppTypes int>[&time=&sig=]&<the caller's pieces>
//   The caller's pieces ("&idOrder=12&driver=1") are appended verbatim; POST form fields are read as well.
//   phone: digits with country code (221771234567). app: AppTypes (1 Customer, 2 Driver, 6 BE).
//   When the account has an authkey: time = unix seconds, sig = lowercase hex SHA-256 of (func + phone + time + authkey).
//   Every function checks the signature (bad or missing: msg_no 401) except SendActivationCode, ValidateActivationCode,
//   and GetAppInitView for a phone that is not activated (no account or no authkey yet).
//   Reply: a JSON object, always with msg_no (200 ok; 400 bad request or unknown function; 401 bad signature;
//   407 not authorized for app; 486 can't send code; 487 area not covered; 488 bad phone; 489 upgrade required (url);
//   403 wrong activation code; 500 server error). Dates are "yyyy-MM-dd HH:mm:ss" UTC.
// - upload.php (POST multipart): fields type, item, itemId and one file part -> {msg_no:200, ImageId}.
//   The account query (phone, app, time, sig with func "upload") may ride on the URL; when sig is there it is checked.
// - imageFromDB.php?id=&maxHeight=&maxWidth= and dataFromDB.php?id=&item= -> the uploaded bytes (content type from the
//   stored file name, png by default), 404 when unknown.
// - fcm/<token> (GET): JSON array of the pushes queued for that device token, removed on read; each
//   {"from":..., "data":{"notificationTitle":..., "notificationBody":..., "msgType":..., "idNotification":"..", ...}}
//   (data values are strings, as Firebase delivers them).
// - sip/send (POST JSON {from, to, method, status, callId, headers{}, body}) and sip/<user> (GET: JSON array of such
//   messages queued for that SIP user, removed on read). See Sip.cs.
//
// Start: `dotnet run --project stubs/Backend` (http://127.0.0.1:5080; another address with --urls <url>).
// In-process: `using var server = Backend.Server.Start("http://127.0.0.1:0");` then server.Urls gives the bound address.
// The activation code is written through Server.Log (Console.Out by default), or the log passed to Start.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public static class Server
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        // Where the backend's console lines go (the activation codes among them).
        public static Action<string> Log = line => Console.Out.WriteLine(line);

        public static void Main(string[] args)
        {
            WebApplication app = Build(args, null, null, null);
            app.Run();
        }

        // Starts a server on url (port 0 picks a free one) and returns it; dispose it to stop.
        public static WebApplication Start(string url, Action<string> log = null, string seedFile = null)
        {
            WebApplication app = Build(new string[0], url, log, seedFile);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        static WebApplication Build(string[] args, string url, Action<string> log, string seedFile)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url ?? builder.Configuration["urls"] ?? DefaultUrl);
            WebApplication app = builder.Build();

            Store store = new Store(seedFile ?? Path.Combine(AppContext.BaseDirectory, "seed.json"), log ?? (line => Log(line)));
            app.Lifetime.ApplicationStarted.Register(() => store.Log("backend listening on " + string.Join(", ", app.Urls)));

            app.MapMethods("/api.php", new[] { "GET", "POST" }, async (HttpContext ctx) =>
            {
                Dictionary<string, string> args2 = await ReadArgs(ctx.Request);
                return Json(Api.Handle(store, args2, ctx.Request.Host));
            });

            app.MapPost("/upload.php", async (HttpContext ctx) =>
            {
                Dictionary<string, string> args2 = await ReadArgs(ctx.Request);
                IFormFile file = ctx.Request.HasFormContentType ? ctx.Request.Form.Files.FirstOrDefault() : null;
                byte[] data = new byte[0];
                if (file != null)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        await file.CopyToAsync(ms);
                        data = ms.ToArray();
                    }
                }
                return Json(Api.Upload(store, args2, file == null ? null : file.FileName, data));
            });

            app.MapGet("/imageFromDB.php", (HttpContext ctx) => Download(store, ctx.Request.Query["id"]));
            app.MapGet("/dataFromDB.php", (HttpContext ctx) => Download(store, ctx.Request.Query["id"], ctx.Request.Query["item"]));

            // In this stub pushes wait in a queue until the app polls this route, and are removed
            // on read. Firebase Cloud Messaging instead delivers them to the device itself.
            app.MapGet("/fcm/{token}", (string token) =>
            {
                lock (store)
                {
                    return Json(store.TakePushes(token));
                }
            });

            // In this stub SIP messages arrive as JSON over HTTP and are picked up by polling
            // sip/<user>. A SIP server instead exchanges SIP text messages with the user agents
            // directly.
            app.MapPost("/sip/send", async (HttpContext ctx) =>
            {
                string body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                JObject msg;
                try
                {
                    msg = JObject.Parse(body);
                }
                catch (JsonException)
                {
                    return Json(new JObject { ["msg_no"] = 400 });
                }
                lock (store)
                {
                    return Json(new JObject { ["msg_no"] = store.SipSend(msg, ctx.Request.Host.Host, ctx.Request.Host.Port ?? 80) });
                }
            });

            app.MapGet("/sip/{user}", (string user) =>
            {
                lock (store)
                {
                    return Json(store.SipTake(user));
                }
            });

            return app;
        }

        static IResult Json(JToken json)
        {
            return Results.Content(json.ToString(Formatting.None), "application/json");
        }

        static async Task<Dictionary<string, string>> ReadArgs(HttpRequest request)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            if (request.HasFormContentType)
            {
                IFormCollection form = await request.ReadFormAsync();
                foreach (var pair in form)
                    args[pair.Key] = pair.Value.ToString();
            }
            foreach (var pair in request.Query)
                args[pair.Key] = pair.Value.ToString();
            return args;
        }

        // item=chat: the file uploaded for that chat message (upload item Chat, itemId the message)
        static IResult Download(Store store, string id, string item = null)
        {
            long n;
            Upload up = null;
            lock (store)
            {
                if (long.TryParse(id, out n))
                    up = store.Uploads.LastOrDefault(u => item == "chat" ? u.Item == "Chat" && u.ItemId == id : u.Id == n);
            }
            if (up == null)
                return Results.NotFound();
            string type;
            if (!new FileExtensionContentTypeProvider().TryGetContentType(up.Name ?? "", out type))
                type = "image/png";
            return Results.Bytes(up.Data, type);
        }
    }
}
