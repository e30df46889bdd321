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
            string device;
            using (var app = new AppSession(backend, "customer"))
            {
                device = app.DeviceDir;
                Assert.Contains("== ActivationPage ==", app.Screen);
                app.Do("type 2 771000001");
                Assert.Contains("Enter the activation code", app.Do("tap 3"));
                string code = backend.ActivationCode("221771000001");

                app.Do("type 1 " + (code == "0000" ? "1111" : "0000"));
                Assert.Contains("The code you entered is not correct.", app.Do("tap 2"));
                app.Do("answer OK");

                app.Do("type 1 " + code);
                string tiles = app.Do("tap 2");
                Assert.Contains("== TilePage ==", tiles);
                Assert.Contains("Delivery", tiles);
                Assert.Contains("Settings", tiles);
            }
            using (var again = new AppSession(backend, "customer", device))
            {
                Assert.Contains("== TilePage ==", again.Screen);
            }
            Directory.Delete(device, true);
        }
    }
}
