using System.Text.RegularExpressions;
using Xunit;

namespace ZendeTo.Tests
{
    [Collection("backend")]
    public class DriverTests
    {
        readonly BackendFixture backend;
        public DriverTests(BackendFixture backend) { this.backend = backend; }

        // The number of the first input line on the screen that shows the text
        static string Num(string screen, string text)
        {
            var m = Regex.Match(screen, @"\[(\d+)\][^\n]*" + Regex.Escape(text));
            Assert.True(m.Success, text + " not on the screen:\n" + screen);
            return m.Groups[1].Value;
        }

        AppSession Admin() => AppSession.Activated(backend, "driver", "770000000");

        // A new phone in the driver app walks the signup (service, size when asked, both photos, names) and sends it
        AppSession Apply(string phone, string service, string size, string device = null)
        {
            var app = AppSession.Activated(backend, "driver", phone, device);
            app.WaitFor("== DriverSignupServicePage ==");
            app.Do("tap " + Num(app.Screen, service));
            if (size != null) app.Do("tap " + Num(app.Screen, size));
            app.Do("tap 1");
            app.Do("answer Allow");
            app.Do("answer Allow");
            app.Do("tap 4");
            Assert.Contains("== DriverSignupAutoPicturePage ==", app.Screen);
            Assert.Contains("Photo of Vehicle.", app.Do("tap 4"));
            app.Do("answer OK");
            app.Do("tap 1");
            app.Do("tap 4");
            app.Do("type 1 Test");
            app.Do("type 2 " + phone);
            app.Do("tap 5");
            app.WaitFor("== SignupPendingPage ==");
            return app;
        }

        // Jobs 16 and 23: a septic signup with both photos, pending; the admin accepts it from tile 202; the applicant gets the septic tiles only
        [Fact]
        public void DriverSignsUpAndAnAdminAcceptsFromTheAlerts()
        {
            using (var driver = Apply("772000011", "Septic Tank", "Large"))
            using (var admin = Admin())
            {
                admin.Do("tap " + Num(admin.Screen, "Alerts"));
                admin.WaitFor("772000011");
                admin.Do("tap " + Num(admin.Screen, "772000011"));
                admin.Do("answer Respond");
                admin.WaitFor("== UserEditPage ==");
                Assert.Contains("SwitchCell Septic: on", admin.Screen);
                Assert.Contains("Photo of Driver | Image: (picture)", admin.Screen);
                admin.Do("tap " + Num(admin.Screen, "Button: Accept"));

                string tiles = driver.WaitFor("== TilePage ==", 90);
                Assert.Contains("Septic", tiles);
                Assert.DoesNotContain("Deliveries", tiles);
                Assert.DoesNotContain("Alerts", tiles);
            }
        }

        // Job 23 and the taxi/tow branch of the user page: the admin's push opens the applicant, who is declined
        [Fact]
        public void AnAdminDeclinesATowApplicantFromThePush()
        {
            using (var admin = Admin())
            using (var driver = Apply("772000012", "Tow Truck", null))
            {
                admin.WaitFor("772000012");
                admin.Do("notification " + Regex.Match(admin.Screen, @"(\d+)\. [^\n]*772000012").Groups[1].Value);
                admin.WaitFor("== UserEditPage ==");
                Assert.Contains("SwitchCell Tow: on", admin.Screen);
                admin.Do("tap " + Num(admin.Screen, "Button: Decline"));
                Assert.DoesNotContain("== UserEditPage ==", admin.Screen);
                driver.WaitFor("Declined", 90);
            }
        }

        // Job 24: tile 203 finds a user by prefix, changes the name and gives the tow role; the user's next start shows it
        [Fact]
        public void AdminEditsAUserFoundByPrefix()
        {
            string device = AppSession.NewDeviceDir();
            using (var user = AppSession.Activated(backend, "driver", "772000013", device))
                user.WaitFor("== DriverSignupServicePage ==");
            using (var admin = Admin())
            {
                admin.Do("tap " + Num(admin.Screen, "Users"));
                admin.Do("type 2 77200001");
                admin.Do("tap 3");
                admin.Do("tap " + Num(admin.Screen, "221772000013"));
                admin.WaitFor("== UserEditPage ==");
                admin.Do("type 1 Fatou");
                admin.Do("toggle " + Num(admin.Screen, "SwitchCell Tow"));
                Assert.Contains("User Saved", admin.Do("tap " + Num(admin.Screen, "Button: Save")));
                admin.Do("answer OK");
                admin.Do("tap 3");
                admin.Do("tap " + Num(admin.Screen, "221772000013"));
                Assert.Matches("Saved by .*Fatou", admin.WaitFor("Saved by"));
            }
            using (var again = new AppSession(backend, "driver", device))
            {
                string tiles = again.WaitFor("== TilePage ==");
                Assert.Contains("Tow Car", tiles);
                Assert.DoesNotContain("Deliveries", tiles);
            }
            System.IO.Directory.Delete(device, true);
        }
    }
}
