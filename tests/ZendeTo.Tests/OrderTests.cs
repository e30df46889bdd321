using System;
using System.Text.RegularExpressions;
using Xunit;

namespace ZendeTo.Tests
{
    [Collection("backend")]
    public class OrderTests
    {
        readonly BackendFixture backend;
        public OrderTests(BackendFixture backend) { this.backend = backend; }

        // An app with a phone activated, at its tiles
        AppSession Start(string kind, string phone)
        {
            var app = AppSession.Activated(backend, kind, phone);
            app.WaitFor("== TilePage ==");
            return app;
        }

        AppSession Customer(string phone) => Start("customer", phone);

        // Taps the first element whose line holds the text, else the element the text is in
        static string Tap(AppSession app, string text) => app.Do("tap " + app.Number(text));

        // Opens a tile of the tile page, allowing the location the first time
        static string Tile(AppSession app, string tile)
        {
            Tap(app, tile);
            // Location prompts may come any number of times, including none once the permission is
            // already given.
            return Allow(app);
        }

        /// <summary>
        /// Answers every pending permission prompt and returns the screen that is left.
        /// </summary>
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

        /// <summary>
        /// The list loads after the tile opens, so the test waits for the row before tapping it; it
        /// returns the order's detail.
        /// </summary>
        static string MyOrder(AppSession app, string row)
        {
            Tile(app, "My Orders");
            app.WaitFor(row);
            return Tap(app, row);
        }

        // Job 2: a delivery refused outside the area, then sent with a photo; two sizes, two prices; the detail; Modify changes the same order;
        // a second delivery is a new order, its pickup named
        [Fact]
        public void CustomerRequestsADeliveryAndModifiesIt()
        {
            using (var app = Customer("771100001"))
            {
                Tile(app, "Delivery");
                Tap(app, "Current Location");
                // This point lies outside the served area and must be refused with an alert.
                PickOnMap(app, "14.79", "-16.93");
                app.WaitFor("not covered by our service");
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
                // The price follows the chosen size: tuctuc gives 1075 and scooter gives 550.
                Assert.Contains("Total: 1075 CFA", app.Screen);
                Tap(app, "Send Request");
                string detail = app.WaitFor("== OrderDetailPage ==");
                string id = Regex.Match(detail, @"# (\d+)").Groups[1].Value;
                Assert.Contains("Processing", detail);
                Assert.Contains("1075 CFA", detail);

                Tap(app, "Action");
                app.Do("answer Modify Order");
                Assert.Contains("== RequestDeliveryPickupLocPage ==", app.Screen);
                Tap(app, "Next");
                // The kept pickup is shown rounded to three places: 14.7097 becomes 14.710 and
                // -17.4488 becomes -17.449.
                Assert.Contains("Choose From Map (14.710 , -17.449) *", app.Screen);
                Tap(app, "Next");
                Tap(app, "Next");
                app.WaitFor("deliveryscooter80h.png | 550 CFA");
                Tap(app, "deliveryscooter80h.png");
                Tap(app, "Cash");
                Tap(app, "Delivery Location");
                Tap(app, "Send Request");
                // Modify must keep the same order id while the size and price change to the
                // scooter's 550.
                detail = app.WaitFor("# " + id);
                Assert.Contains("# " + id, detail);
                Assert.Contains("550 CFA", detail);
                Assert.Contains("deliveryscooter50h.png", detail);

                Tap(app, "squaredmenu50.png");      // a second delivery in the same run is a new request
                Tile(app, "Delivery");
                Tap(app, "Current Location");
                PickOnMap(app, "14.7097", "-17.4488");
                Tap(app, "Skip");
                app.Do("type 2 A second box");
                Tap(app, "Next");
                app.WaitFor("What is the package size");
                Tap(app, "deliveryscooter80h.png");
                Tap(app, "Cash");
                Tap(app, "Pickup Location");
                Tap(app, "Send Request");
                // The new request must get a different id from the modified order.
                Assert.DoesNotContain("# " + id, app.WaitFor("== OrderDetailPage =="));
                Tap(app, "squaredmenu50.png");
                Tile(app, "My Orders");
                Assert.DoesNotContain("From:  (", app.WaitFor("A second box"));     // the pickups keep their names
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
                Tap(app, "Send Request");
                app.WaitFor("== TilePage ==");
                string detail = MyOrder(app, "Tow");
                Assert.Contains("Blue Peugeot 406, flat tyre", detail);
            }
        }

        // Job 5: septic truck sizes with their prices, the order with its size in My Orders; modified, it is listed once
        [Fact]
        public void CustomerRequestsSepticEmptying()
        {
            using (var app = Customer("771100003"))
            {
                Tile(app, "Septic");
                Tap(app, "Current Location");
                // Waiting for the Large row makes sure the prices have loaded before the Small row
                // is checked.
                string sizes = app.WaitFor("Large | 25000 CFA");
                Assert.Contains("Small | 15000 CFA", sizes);
                Tap(app, "Large");
                Tap(app, "Cash");
                Tap(app, "Send Request");
                app.WaitFor("== TilePage ==");
                Assert.Contains("Size: Large", MyOrder(app, "Size: Large"));      // in the list and the detail

                Tap(app, "Action");
                app.Do("answer Modify Order");
                Tap(app, "Next");
                Tap(app, "Small");
                Tap(app, "Cash");
                Tap(app, "Send Request");
                app.WaitFor("== TilePage ==");
                Tile(app, "My Orders");
                // The modified order replaces the first one, so this phone lists exactly one
                // septic request.
                Assert.Single(Regex.Matches(app.WaitFor("Size: Small"), "Septic Request"));
            }
        }

        // Job 6: a prescription photo, which can be changed, and the location picked with Change, which the order keeps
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
                Assert.Contains("Please provide a picture of the prescription.", Tap(app, "Image: (picture)"));    // the photo can be changed
                // Cancel keeps the photo that was taken.
                app.Do("answer Cancel");
                Tap(app, "Change");
                app.Do("answer Choose From Map");
                app.Do("maptap 1 14.6721 -17.4377");
                Tap(app, "Select");
                // The picked point is shown to two places: 14.6721 becomes 14.67 and -17.4377
                // becomes -17.44.
                Assert.Contains("Deliver To: Choose From Map (14.67°,-17.44°)", app.Screen);
                Tap(app, "Confirm");
                app.WaitFor("== TilePage ==");
                Tile(app, "My Orders");
                string list = app.WaitFor("Pharmacy");
                // The list is passed as the failure message so that a failing run shows what was
                // listed.
                Assert.True(list.Contains("(14.67°,-17.44°)"), list);
            }
        }

        // A septic order from the tiles, paid by cash or Orange Money
        static void SepticOrder(AppSession app, string payment)
        {
            Tile(app, "Septic");
            Tap(app, "Current Location");
            app.WaitFor("Small | 15000 CFA");
            Tap(app, "Small");
            Tap(app, payment);
            Tap(app, "Send Request");
            app.WaitFor("== TilePage ==");
        }

        // Lets time pass until the driver's screen shows the text, passing on the orders of other tests offered to him
        static string Passing(AppSession driver, string text)
        {
            // Up to 90 rounds. The text is checked before any offer is declined, so an offer that
            // holds the text is kept; offers of other tests are declined so that they do not block
            // the driver.
            for (int i = 0; i < 90 && !driver.Screen.Contains(text); i++)
            {
                if (driver.Screen.Contains("answer: Allow"))
                    driver.Do("answer Allow");
                else if (driver.Screen.Contains("OfferPage =="))
                    Tap(driver, "Decline");
                else
                    driver.Do("wait 1");
            }
            return driver.WaitFor(text);
        }

        // The driver takes the offer of the order at the customer's position
        static void AcceptOfferAt(AppSession driver, string position)
        {
            // The position uses the same "lat,lng" that the customer's gps was set to, which
            // singles out this test's offer.
            Passing(driver, "Pin: Customer (" + position + ")");
            Tap(driver, "Accept");
        }

        static string Filter(AppSession app, string command)
        {
            Tap(app, "Filter");
            app.Do(command);
            // The second tap on Filter applies the choice and returns the list.
            return Tap(app, "Filter");
        }

        // Job 11: My Orders, its filter, Pay with Orange Money (left unpaid), the status history, cancel (No, then Yes)
        [Fact]
        public void CustomerFiltersPaysAndCancelsAnOrder()
        {
            using (var app = Customer("771100011"))
            {
                SepticOrder(app, "Cash");
                // A cash order stays Processing, while an Orange Money order waits for payment, so
                // the filter has both statuses to choose from.
                SepticOrder(app, "orangemoney");
                Tile(app, "My Orders");
                Assert.Contains("| Processing |", app.WaitFor("| Waiting For Payment |"));
                Filter(app, "pick 4 Waiting For Payment");
                // The filter has been applied only once no Processing row is left.
                string list = app.Until(screen => !screen.Contains("| Processing |"));
                string id = Regex.Match(list, @"# (\d+) \| Septic Request \| Waiting For Payment").Groups[1].Value;

                Tap(app, "Waiting For Payment");
                Tap(app, "Action");
                app.Do("answer Pay");
                app.WaitFor("OrangeMoneyRedirect.php?orderId=" + id);
                // The redirect page moves on to the Orange Money page after a delay; the payment
                // is then left unfinished.
                app.Do("wait 6");
                Assert.Contains("== OrangeMoneyPage ==", app.Screen);
                Tap(app, "Back");
                Tap(app, "Action");
                app.Do("answer Status");
                string history = app.WaitFor("Created");
                // Newest first: the status, then its "yyyy-mm-dd hh:mm:ss" time, then Created.
                Assert.Matches(@"Waiting For Payment\n\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\nCreated", history);
                Tap(app, "Back");

                Tap(app, "Action");
                app.Do("answer Cancel Order");
                // Answering No must leave the order as it was.
                Assert.Contains("Waiting For Payment", app.Do("answer No"));
                Tap(app, "Action");
                app.Do("answer Cancel Order");
                app.Do("answer Yes");
                app.WaitFor("Order has been cancelled");
                app.Do("answer OK");
                Filter(app, "pick 4 Cancelled");
                app.WaitFor("# " + id + " | Septic Request | Cancelled");
            }
        }

        // Sharing: the other phone gets the push and sees the order as shared; adding the phone to a contact, then
        // cancelling, stays on the keypad
        [Fact]
        public void CustomerSharesAnOrderWithAnotherPhone()
        {
            using (var owner = Customer("771100013"))
            using (var friend = Customer("771100014"))
            {
                SepticOrder(owner, "Cash");
                MyOrder(owner, "Septic Request");
                Tap(owner, "Action");
                owner.Do("answer Share");
                // The friend's phone is entered digit by digit on the share page's keypad.
                foreach (char d in "771100014")
                    Tap(owner, "Button: " + d);
                Tap(owner, "Image: adduser25.png");
                // Cancelling the new contact must return to the share page and not leave it.
                Assert.Contains("== ShareOrderPage ==", owner.Do("answer Cancel"));
                Tap(owner, "Next");
                Tap(owner, "Delivery");
                Tap(owner, "Next");
                owner.WaitFor("Request has been submitted");

                // The friend was started above so that his app is running when the push arrives.
                friend.WaitFor("An order has been shared with you.");
                friend.Do("answer View");
                friend.WaitFor("Shared: Septic Request");
            }
        }

        // Job 22: the admin's orders in tile 201, filtered by phone and status, the price breakdown, a new driver, a note in the status history, a cancel
        [Fact]
        public void AdminFiltersAnnotatesAndCancelsOrders()
        {
            using (var app = Customer("771100021"))
            {
                SepticOrder(app, "Cash");
                SepticOrder(app, "orangemoney");
            }
            using (var admin = Start("driver", "770000000"))
            {
                Tap(admin, "Manage Orders");
                // The admin list shows the customer's phone with 221 in front.
                admin.WaitFor("(221771100021)");
                Filter(admin, "type 1 771100021");
                // Waits until the filter leaves exactly this customer's two orders.
                string list = admin.Until(screen => Regex.Matches(screen, @"# \d+ \(").Count == 2);
                Assert.Equal(2, Regex.Matches(list, @"# \d+ \(221771100021\)").Count);

                // The Processing one is the cash order, whose base and total are both the Small
                // size's 15000.
                string detail = Tap(admin, "| Processing |");
                Assert.Contains("Base price: 15000 CFA", detail);
                Assert.Contains("Total: 15000 CFA", detail);
                Tap(admin, "Action");
                admin.Do("answer Change Driver");
                admin.Do("pick 2 Ousmane Gueye (Scooter)");
                Tap(admin, "Save");
                admin.WaitFor("Driver Has been Saved.");
                admin.Do("answer OK");
                admin.WaitFor("Processing(Ousmane Gueye)");
                Tap(admin, "Action");
                admin.Do("answer Add any notes");
                admin.Do("type 1 Gate code 1234");
                Tap(admin, "Save");
                Tap(admin, "Action");
                admin.Do("answer Status");
                if (!admin.WaitFor("Created").Contains("Gate code 1234"))
                {
                    Tap(admin, "Back");      // the note's text comes when the detail appears again
                    Tap(admin, "Action");
                    admin.Do("answer Status");
                    admin.WaitFor("Created");
                }
                // The note is stored with this prefix in front of its text.
                Assert.Contains("QuaroTro:Gate code 1234", admin.Screen);
                Tap(admin, "Back");
                Tap(admin, "Back");

                // The admin filter's status picker is field 7, whereas the customer's is field 4.
                Filter(admin, "pick 7 Waiting For Payment");
                // Only the Orange Money order is left to cancel.
                admin.Until(screen => Regex.Matches(screen, @"# \d+ \(").Count == 1);
                Tap(admin, "(221771100021)");
                Tap(admin, "Action");
                admin.Do("answer Cancel Order");
                admin.Do("answer Yes");
                admin.WaitFor("Order has been cancelled");
            }
        }

        // Job 11: the driver who accepted the order is on his way; the customer tracks him on the map. Job 18: the driver's
        // menu Orders lists it, after the Deliveries tile listed none
        [Fact]
        public void CustomerTracksTheDriverOnTheWay()
        {
            using (var driver = Start("driver", "771100900"))
            using (var app = Customer("771100031"))
            {
                // The customer's position identifies the offer to accept, and the driver's
                // position is the marker the customer must see.
                driver.Do("gps 14.7003 -17.4512");
                app.Do("gps 14.7211 -17.4701");
                Tile(app, "Pharmacy");
                app.Do("answer Take Photo From Camera");
                Allow(app);
                app.Do("answer Current Location");
                Allow(app);
                Tap(app, "Confirm");
                app.WaitFor("== TilePage ==");
                AcceptOfferAt(driver, "14.7211,-17.4701");
                Passing(driver, "Driving To Pickup");

                MyOrder(app, "Pharmacy Order");
                Tap(app, "Action");
                app.Do("answer Track Driver Location");
                Assert.Contains("== TrackOrderDriverLocPage ==", app.Screen);
                // Both sessions wait in turn, so the driver's location is sent and the customer's
                // map is redrawn.
                for (int i = 0; i < 90 && !app.Screen.Contains("marker Driver at 14.7003,-17.4512"); i++)
                {
                    driver.Do("wait 1");
                    app.Do("wait 1");
                }
                Assert.Contains("marker Driver at 14.7003,-17.4512", app.Screen);

                Tap(driver, "Back");
                Tap(driver, "Deliveries");
                // The Deliveries tile lists no orders, while the menu's Orders list must show the
                // accepted one.
                driver.WaitFor("You have no orders");
                // The menu entry's number is read from its "[N] Driver" line.
                driver.Do("tap " + Regex.Match(driver.Do("menu"), @"\[(\d+)\] Driver\n").Groups[1].Value);
                // The padding matches the menu line exactly, so no other line that holds "Orders"
                // is hit.
                Tap(driver, "     Orders");
                Passing(driver, "Pharmacy Order");
            }
        }

        // Job 11: the truck empties the tank; the customer confirms the delivered order from My Orders and rates it
        [Fact]
        public void CustomerConfirmsADeliveredOrderAndRatesIt()
        {
            using (var truck = Start("driver", "771100901"))
            using (var app = Customer("771100041"))
            {
                // The position is set before ordering so that the truck's offer shows it.
                app.Do("gps 14.7212 -17.4702");
                SepticOrder(app, "Cash");
                AcceptOfferAt(truck, "14.7212,-17.4702");
                Tap(truck, "Action");
                truck.Do("answer Location Map");
                Tap(truck, "Delivered");
                Tap(truck, "From Camera");
                Allow(truck);
                Tap(truck, "Next");
                Tap(truck, "Confirm");
                Tap(truck, "Close");

                app.WaitFor("Please confirm if you have received your order");
                Tap(app, "Confirm");
                app.WaitFor("How was the service?");
                app.Do("tap 5");
                Tap(app, "Accept");
                app.WaitFor("== TilePage ==");
                MyOrder(app, "Septic Request | Delivered");
                Tap(app, "Action");
                app.Do("answer Status");
                string history = app.WaitFor("Created");
                // Newest first: Delivered, its time, then the driver's Driver Delivered status.
                Assert.Matches(@"Delivered\n.*\nDriver Delivered\n", history);
            }
        }
    }
}
