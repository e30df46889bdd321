/*
 * Runs the be app against the shared backend and checks that its two aircraft tiles open web views
 * at different addresses.
 */
using Xunit;

namespace ZendeTo.Tests
{
    /// <summary>
    /// Every class in this collection gets the same BackendFixture instance. The backend keeps
    /// running between tests, so orders, chats and calls from earlier tests are still stored there,
    /// and xUnit runs these tests one after another rather than in parallel.
    /// </summary>
    [Collection("backend")]
    public class BeAppTests
    {
        readonly BackendFixture backend;
        public BeAppTests(BackendFixture backend) { this.backend = backend; }

        // Job 29: the BE app's two aircraft tiles, each opening the web view of its page
        [Fact]
        public void BothAircraftTilesOpenTheirWebView()
        {
            using (var app = new AppSession(backend, "be"))
            {
                app.WaitFor("Aircraft 2");
                Assert.Contains("WebView: http://node-host.example:1880/ui", app.Do("tap 1"));
                // The web view replaces the tiles, so the test goes through the menu and taps its
                // first entry to get back to them before tapping the second tile.
                app.Do("menu");
                app.Do("tap 1");
                app.WaitFor("Aircraft 2");
                Assert.Contains("WebView: https://aircraft-vendor.example/", app.Do("tap 2"));
            }
        }
    }
}
