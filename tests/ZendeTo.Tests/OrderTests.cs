using System.Text.RegularExpressions;
using Xunit;

namespace ZendeTo.Tests
{
    [Collection("backend")]
    public class OrderTests
    {
        readonly BackendFixture backend;
        public OrderTests(BackendFixture backend) { this.backend = backend; }

        AppSession Customer(string phone)
        {
            AppSession app = AppSession.Activated(backend, "customer", phone);
            app.WaitFor("== TilePage ==");
            return app;
        }

        // Taps the first element whose line holds the text, else the element the text is in
        static string Tap(AppSession app, string text)
        {
            Match m = Regex.Match(app.Screen, @"\[(\d+)\][^\n]*" + Regex.Escape(text));
            if (!m.Success)
                m = Regex.Match(app.Screen, @"\[(\d+)\][^\[]*" + Regex.Escape(text));
            Assert.True(m.Success, "no '" + text + "' on\n" + app.Screen);
            return app.Do("tap " + m.Groups[1].Value);
        }

        // Opens a tile of the tile page, allowing the location the first time
        static string Tile(AppSession app, string tile)
        {
            Tap(app, tile);
            return Allow(app);
        }

        static string Allow(AppSession app)
        {
            while (app.Screen.Contains("answer: Allow"))
                app.Do("answer Allow");
            return app.Screen;
        }

        static void PickOnMap(AppSession app, string lat, string lng)
        {
            Tap(app, "Choose From Map");
            app.Do("maptap 1 " + lat + " " + lng);
            Tap(app, "Select");
        }

        static string MyOrder(AppSession app, string row)
        {
            Tile(app, "My Orders");
            app.WaitFor(row);
            return Tap(app, row);
        }

        // Job 2: a delivery refused outside the area, then sent with a photo; two sizes, two prices; the detail; Modify changes the same order
        [Fact]
        public void CustomerRequestsADeliveryAndModifiesIt()
        {
            using (var app = Customer("771100001"))
            {
                Tile(app, "Delivery");
                Tap(app, "Current Location");
                PickOnMap(app, "14.79", "-16.93");
                Assert.Contains("not covered by our service", app.Screen);
                app.Do("answer OK");
                PickOnMap(app, "14.7097", "-17.4488");
                Tap(app, "From Camera");
                Allow(app);
                Tap(app, "Next");
                string sizes = app.WaitFor("What is the package size");
                Assert.Contains("deliveryscooter80h.png | 550 CFA", sizes);
                Assert.Contains("deliverytuctuc80h.png | 1075 CFA", sizes);
                Tap(app, "deliverytuctuc80h.png");
                Tap(app, "Cash");
                Tap(app, "Pickup Location");
                Assert.Contains("Total: 1075 CFA", app.Screen);
                string detail = Tap(app, "Send Request");
                Assert.Contains("== OrderDetailPage ==", detail);
                string id = Regex.Match(detail, @"# (\d+)").Groups[1].Value;
                Assert.Contains("Processing", detail);
                Assert.Contains("1075 CFA", detail);

                Tap(app, "Action");
                app.Do("answer Modify Order");
                Assert.Contains("== RequestDeliveryPickupLocPage ==", app.Screen);
                Tap(app, "Next");
                Assert.Contains("Choose From Map (14.710 , -17.449) *", app.Screen);
                Tap(app, "Next");
                Tap(app, "Next");
                app.WaitFor("deliveryscooter80h.png | 550 CFA");
                Tap(app, "deliveryscooter80h.png");
                Tap(app, "Cash");
                Tap(app, "Delivery Location");
                detail = Tap(app, "Send Request");
                Assert.Contains("# " + id, detail);
                Assert.Contains("550 CFA", detail);
                Assert.Contains("deliveryscooter50h.png", detail);
            }
        }

        // Job 4: a tow with its description, seen in My Orders
        [Fact]
        public void CustomerRequestsATow()
        {
            using (var app = Customer("771100002"))
            {
                Tile(app, "Tow Car");
                Tap(app, "Current Location");
                PickOnMap(app, "14.746", "-17.4561");
                Tap(app, "Skip");
                app.Do("type 2 Blue Peugeot 406, flat tyre");
                Tap(app, "Next");
                Tap(app, "Cash");
                Assert.Contains("Blue Peugeot 406, flat tyre", app.Screen);
                Assert.Contains("== TilePage ==", Tap(app, "Send Request"));
                string detail = MyOrder(app, "Tow");
                Assert.Contains("Blue Peugeot 406, flat tyre", detail);
            }
        }

        // Job 5: septic truck sizes with their prices, the order in My Orders
        [Fact]
        public void CustomerRequestsSepticEmptying()
        {
            using (var app = Customer("771100003"))
            {
                Tile(app, "Septic");
                Tap(app, "Current Location");
                string sizes = app.WaitFor("Large | 25000 CFA");
                Assert.Contains("Small | 15000 CFA", sizes);
                Tap(app, "Large");
                Tap(app, "Cash");
                Assert.Contains("== TilePage ==", Tap(app, "Send Request"));
                Assert.Contains("Septic Request", MyOrder(app, "Septic Request"));
            }
        }

        // Job 6: a prescription photo and the location picked with Change, which the order keeps
        [Fact]
        public void CustomerSendsAPharmacyRequest()
        {
            using (var app = Customer("771100004"))
            {
                Tile(app, "Pharmacy");
                app.Do("answer Take Photo From Camera");
                Allow(app);
                app.Do("answer Current Location");
                Allow(app);
                Tap(app, "Change");
                app.Do("answer Choose From Map");
                app.Do("maptap 1 14.6721 -17.4377");
                Tap(app, "Select");
                Assert.Contains("Deliver To: Choose From Map (14.67°,-17.44°)", app.Screen);
                Assert.Contains("== TilePage ==", Tap(app, "Confirm"));
                Tile(app, "My Orders");
                string list = app.WaitFor("Pharmacy");
                Assert.True(list.Contains("(14.67°,-17.44°)"), list);
            }
        }
    }
}
