using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace ZendeTo.Tests
{
    /// <summary>The backend stand-in, in the tests' process on a free loopback port; its console lines are kept.</summary>
    public sealed class BackendFixture : IDisposable
    {
        readonly WebApplication server;
        readonly BlockingCollection<string> log = new BlockingCollection<string>();
        public readonly string Url;

        public BackendFixture()
        {
            // Port 0 makes the OS pick a free port, so the real address is only known from
            // server.Urls once the server has started.
            server = Backend.Server.Start("http://127.0.0.1:0", line => log.Add(line));
            Url = server.Urls.First() + "/";
        }

        /// <summary>The activation code the backend printed for a phone.</summary>
        public string ActivationCode(string phone)
        {
            // A line such as "activation code for 221775000901: 4821" gives "4821"; the phone must
            // carry its country prefix.
            var pattern = new Regex("activation code for " + phone + ": (\\d+)");
            // Each take removes the line from the log, so lines skipped here are gone for later
            // calls. The wait is 20 seconds per line, not in total.
            while (log.TryTake(out string line, TimeSpan.FromSeconds(20)))
            {
                var m = pattern.Match(line);
                if (m.Success) return m.Groups[1].Value;
            }
            throw new TimeoutException("no activation code for " + phone);
        }

        public void Dispose() => server.DisposeAsync().AsTask().Wait();
    }

    [CollectionDefinition("backend")]
    public class BackendCollection : ICollectionFixture<BackendFixture> { }

    /// <summary>One app of the program, run by the host (the phone) as a user runs it: commands in, screens out.</summary>
    public sealed class AppSession : IDisposable
    {
        readonly Process process;
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        /// <summary>
        /// The ErrorDataReceived handler trims this to the last 40 lines; they are only shown in
        /// the message of a screen timeout.
        /// </summary>
        readonly ConcurrentQueue<string> errors = new ConcurrentQueue<string>();     // the last lines of the app's log
        public readonly string DeviceDir;
        readonly bool ownDevice;
        public string Screen { get; private set; }

        public AppSession(BackendFixture backend, string app, string deviceDir = null)
        {
            // Only a folder created here is deleted on Dispose, so a folder passed in keeps its
            // device state for a later session.
            ownDevice = deviceDir == null;
            DeviceDir = deviceDir ?? NewDeviceDir();
            var start = new ProcessStartInfo("dotnet", "Host.dll " + app)
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            start.Environment["ZENDETO_BACKEND_URL"] = backend.Url;
            start.Environment["ZENDETO_DEVICE_DIR"] = DeviceDir;
            process = Process.Start(start);
            // Handlers are attached before the Begin…ReadLine calls below so that no early line is
            // missed.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
            process.ErrorDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                errors.Enqueue(e.Data);
                while (errors.Count > 40) errors.TryDequeue(out _);
            };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // The app draws its first screen before any command; Settle then waits out a Launch
            // page.
            Screen = ReadScreen();
            Settle();
        }

        /// <summary>Starts an app and activates a Senegal phone (its nine digits) with the code the backend printed;
        /// returns at the page that follows.</summary>
        public static AppSession Activated(BackendFixture backend, string app, string phone, string deviceDir = null)
        {
            var session = new AppSession(backend, app, deviceDir);
            session.WaitFor("What is your phone number?");
            session.Do("type 2 " + phone);
            session.Do("tap 3");
            session.WaitFor("Enter the activation code");
            session.Do("type 1 " + backend.ActivationCode("221" + phone));
            session.Do("tap 2");
            // Any page but the activation page counts, since what follows depends on the app.
            session.Until(screen => !screen.Contains("== ActivationPage =="));    // the page that follows the validation
            return session;
        }

        /// <summary>Lets time pass, a second at a time, until the screen shows the text.</summary>
        public string WaitFor(string text, int seconds = 30) => Until(screen => screen.Contains(text), seconds, "no '" + text + "' on\n");

        /// <summary>Lets time pass, a second at a time, until the screen is as expected; else fails, the message before the screen.</summary>
        public string Until(Func<string, bool> ok, int seconds = 30, string failure = "")
        {
            // The check runs before every wait, so at most `seconds` waits of one second are sent
            // before the assert.
            for (int i = 0; i < seconds && !ok(Screen); i++)
                Do("wait 1");
            Assert.True(ok(Screen), failure + Screen);
            return Screen;
        }

        /// <summary>The number of the first input whose line shows the text, else of the input the text stands under;
        /// waits for it to come.</summary>
        public string Number(string text)
        {
            Match m = null;
            for (int i = 0; i < 30; i++)
            {
                // The first pattern wants the text on the input's own line, as in "[3] Entry:"
                // giving "3". The second lets it stand on later lines, up to the next "[".
                m = Regex.Match(Screen, @"\[(\d+)\][^\n]*" + Regex.Escape(text));
                if (!m.Success)
                    m = Regex.Match(Screen, @"\[(\d+)\][^\[]*" + Regex.Escape(text));
                if (m.Success)
                    break;
                Do("wait 1");
            }
            Assert.True(m.Success, "no '" + text + "' on\n" + Screen);
            return m.Groups[1].Value;
        }

        /// <summary>A new, empty device folder.</summary>
        public static string NewDeviceDir() => Path.Combine(Path.GetTempPath(), "zendeto-" + Guid.NewGuid().ToString("N"));

        /// <summary>Types a command on the screen and returns the screen that follows it.</summary>
        public string Do(string command)
        {
            Send(command);
            return Settle();
        }

        void Send(string command)
        {
            // Every command is answered by exactly one screen, so the screen must be read before
            // the next command is sent.
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
            Screen = ReadScreen();
        }

        // While the app waits on the backend (the Processing page, the Launch page of a start) time passes, a second at a time
        string Settle()
        {
            // Send rather than Do, since Do calls Settle again. After 60 waits the screen is
            // returned as it is.
            for (int i = 0; i < 60 && (Screen.Contains("== ProcessingPage ==") || Screen.Contains("== LaunchPage ==")); i++)
                Send("wait 1");
            return Screen;
        }

        string ReadScreen()
        {
            var screen = new StringBuilder();
            // An empty line ends a screen. A 60-second gap with no line throws, adding the tail of
            // the app's log.
            while (lines.TryTake(out string line, TimeSpan.FromSeconds(60)))
            {
                if (line.Length == 0) return screen.ToString();
                screen.AppendLine(line);
            }
            throw new TimeoutException("no screen" + (process.HasExited ? " (the app exited)" : "") + "; so far:\n" + screen
                + "\nthe app's log:\n" + string.Join("\n", errors));
        }

        public void Dispose()
        {
            // Closing standard input lets the app end itself. Errors are ignored because the
            // process may already have exited.
            try { process.StandardInput.Close(); process.WaitForExit(5000); } catch (Exception) { }
            if (!process.HasExited) process.Kill(true);
            process.Dispose();
            if (ownDevice && Directory.Exists(DeviceDir)) Directory.Delete(DeviceDir, true);
        }
    }
}
