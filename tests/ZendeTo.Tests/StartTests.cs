/*
 * Runs the activation screen against the shared backend fixture, which is the source of the code
 * the customer must enter. One test activates with that code, then opens a second session on the
 * same device directory to show that the saved account skips activation. The other test checks the
 * phone number and the country before any code is sent.
 */
using System.IO;
using Xunit;

namespace ZendeTo.Tests
{
    [Collection("backend")]
    public class StartTests
    {
        readonly BackendFixture backend;
        public StartTests(BackendFixture backend) { this.backend = backend; }

        // Job 1: splash, ActivationPage, the code the backend printed, the tiles; a wrong code, a saved account
        [Fact]
        public void CustomerActivatesWithTheCodeAndStartsAtTheTilesNextTime()
        {
            // The directory is kept outside the first session so the second session reads the
            // account saved by the activation.
            string device = AppSession.NewDeviceDir();
            using (var app = new AppSession(backend, "customer", device))
            {
                app.WaitFor("== ActivationPage ==");
                app.Do("type 2 771000001");
                app.Do("tap 3");
                app.WaitFor("Enter the activation code");
                // The backend is asked for the full number: the country prefix 221 followed by the
                // number typed in element 2.
                string code = backend.ActivationCode("221771000001");

                // The wrong code always differs from the real one: 1111 when the real code is
                // 0000, otherwise 0000.
                app.Do("type 1 " + (code == "0000" ? "1111" : "0000"));
                app.Do("tap 2");
                app.WaitFor("The code you entered is not correct.");
                app.Do("answer OK");

                app.Do("type 1 " + code);
                app.Do("tap 2");
                string tiles = app.WaitFor("== TilePage ==");
                Assert.Contains("Delivery", tiles);
                Assert.Contains("Settings", tiles);
            }
            // With the same device directory, the app opens straight on the tiles and does not
            // show ActivationPage.
            using (var again = new AppSession(backend, "customer", device))
            {
                again.WaitFor("== TilePage ==");
            }
            Directory.Delete(device, true);
        }

        // The phone checks of activation: a bad number, a country the service doesn't cover
        [Fact]
        public void ActivationRefusesABadPhoneAndAnUncoveredCountry()
        {
            // No device directory is given here, so this session starts at ActivationPage.
            using (var app = new AppSession(backend, "customer"))
            {
                app.WaitFor("== ActivationPage ==");
                app.Do("type 2 1234");
                app.Do("tap 3");
                app.WaitFor("The phone number is not valid.");
                app.Do("answer OK");

                // Gambia has a valid number but is refused for coverage, and the app stays on the
                // phone question.
                app.Do("pick 1 Gambia (+220)");
                app.Do("type 2 7712345");
                app.Do("tap 3");
                app.WaitFor("The app is not available in your areas");
                app.Do("answer OK");
                Assert.Contains("What is your phone number?", app.Screen);
            }
        }
    }
}
