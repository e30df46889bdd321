/*
 * Drives the driver and customer apps through AppSession to check driver signup, the admin's
 * review of applicants and users, and delivery, septic and tow orders from offer to confirmation.
 * Each test opens its sessions in using blocks so they are disposed at the end, and checks the
 * screen text that Do, WaitFor and Screen give back. Apply, RequestDelivery, Offer and Photo are
 * shared step sequences. Tap finds an element by the text on its line and taps its number. The
 * test that restarts an app keeps a device directory from NewDeviceDir, reopens it with the
 * AppSession constructor and deletes it afterwards.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace ZendeTo.Tests
{
    /// <summary>
    /// Puts the class in the xUnit collection named backend, so its tests run one after another
    /// with the other classes of that collection and get the shared BackendFixture through the
    /// constructor.
    /// </summary>
    [Collection("backend")]
    public class DriverTests
    {
        /// <summary>
        /// The shared backend, passed to every session this class opens.
        /// </summary>
        readonly BackendFixture backend;
        public DriverTests(BackendFixture backend) { this.backend = backend; }

        /// <summary>
        /// Opens a new driver-app session on the admin's phone each time it is called; the caller
        /// must dispose it.
        /// </summary>
        AppSession Admin() => AppSession.Activated(backend, "driver", "770000000");

        // A new phone in the driver app walks the signup (service, size when asked, both photos, names) and sends it
        AppSession Apply(string phone, string service, string size, string device = null)
        {
            var app = AppSession.Activated(backend, "driver", phone, device);
            // Apply expects a phone with no account, which lands on the service page; the fixed
            // input numbers below belong to that signup flow.
            app.WaitFor("== DriverSignupServicePage ==");
            app.Do("tap " + app.Number(service));
            // The size is tapped only when one is given: the septic test passes one, and the tow
            // test passes null.
            if (size != null) app.Do("tap " + app.Number(size));
            app.Do("tap 1");
            // The two Allow answers must match the two permission prompts that follow the tap; the
            // fixed numbers after them depend on both being answered.
            app.Do("answer Allow");
            app.Do("answer Allow");
            app.Do("tap 4");
            Assert.Contains("== DriverSignupAutoPicturePage ==", app.Screen);
            // Tapping input 4 on the vehicle picture page must show the vehicle photo prompt,
            // which is checked on the text Do returns.
            Assert.Contains("Photo of Vehicle.", app.Do("tap 4"));
            app.Do("answer OK");
            app.Do("tap 1");
            app.Do("tap 4");
            app.Do("type 1 Test");
            // The applicant's name field gets Test and the phone field gets the phone itself, so
            // the admin tests can find the applicant by phone.
            app.Do("type 2 " + phone);
            app.Do("tap 5");
            // Returns only once the pending page shows, so callers start the admin side after the
            // signup has been sent.
            app.WaitFor("== SignupPendingPage ==");
            return app;
        }

        // Jobs 16 and 23: a septic signup with both photos, pending; the admin accepts it from tile 202; the applicant gets the septic tiles only
        [Fact]
        public void DriverSignsUpAndAnAdminAcceptsFromTheAlerts()
        {
            // The applicant signs up before the admin session opens, and the admin then looks for
            // the phone among the alerts.
            using (var driver = Apply("772000011", "Septic Tank", "Large"))
            using (var admin = Admin())
            {
                admin.Do("tap " + admin.Number("Alerts"));
                // Waits until the alert for this phone is listed before looking up its number to
                // tap it.
                admin.WaitFor("772000011");
                admin.Do("tap " + admin.Number("772000011"));
                admin.Do("answer Respond");
                admin.WaitFor("== UserEditPage ==");
                // The septic switch being on shows that the service chosen in Apply reached the
                // admin's user page.
                Assert.Contains("SwitchCell Septic: on", admin.Screen);
                admin.WaitFor("Photo of Driver | Image: (picture)");
                admin.Do("tap " + admin.Number("Button: Accept"));

                // The applicant's screen changes only after the other session accepts, so this
                // wait passes 90 as WaitFor's second argument.
                string tiles = driver.WaitFor("== TilePage ==", 90);
                Assert.Contains("Septic", tiles);
                // The applicant must get neither the Deliveries tile nor the Alerts tile.
                Assert.DoesNotContain("Deliveries", tiles);
                Assert.DoesNotContain("Alerts", tiles);
            }
        }

        // Job 23 and the taxi/tow branch of the user page: the admin's push opens the applicant, who is declined
        [Fact]
        public void AnAdminDeclinesATowApplicantFromThePush()
        {
            // The admin opens first here, so the admin is already running when the signup is sent
            // and can get the push for it.
            using (var admin = Admin())
            using (var driver = Apply("772000012", "Tow Truck", null))
            {
                admin.WaitFor("772000012");
                // The regex takes the number at the start of the screen line that mentions the
                // phone, e.g. a line "3. New driver 772000012" gives 3, and passes it to the
                // notification command.
                admin.Do("notification " + Regex.Match(admin.Screen, @"(\d+)\. [^\n]*772000012").Groups[1].Value);
                admin.WaitFor("== UserEditPage ==");
                // The tow switch is on because Apply was given Tow Truck and no size.
                Assert.Contains("SwitchCell Tow: on", admin.Screen);
                admin.Do("tap " + admin.Number("Button: Decline"));
                // Checked on the current screen without waiting: the user page must close as soon
                // as Decline is tapped.
                Assert.DoesNotContain("== UserEditPage ==", admin.Screen);
                // The applicant sees the decline from the other session, so this wait also passes
                // 90.
                driver.WaitFor("Declined", 90);
            }
        }

        // Job 24: tile 203 finds a user by prefix, changes the name and gives the tow role; the user's next start shows it
        [Fact]
        public void AdminEditsAUserFoundByPrefix()
        {
            // A kept device directory lets the same phone start again later with its saved state.
            string device = AppSession.NewDeviceDir();
            // This first session only registers the phone and stops on the service page, so the
            // user exists before the admin edits it.
            using (var user = AppSession.Activated(backend, "driver", "772000013", device))
                user.WaitFor("== DriverSignupServicePage ==");
            using (var admin = Admin())
            {
                admin.Do("tap " + admin.Number("Users"));
                // Only a prefix of the phone is typed. The row is then picked by the number as the
                // list shows it.
                admin.Do("type 2 77200001");
                admin.Do("tap 3");
                admin.Do("tap " + admin.Number("221772000013"));
                admin.WaitFor("== UserEditPage ==");
                admin.Do("type 1 Fatou");
                // Toggling the tow switch gives the role that the tile check after the restart
                // expects.
                admin.Do("toggle " + admin.Number("SwitchCell Tow"));
                admin.Do("tap " + admin.Number("Button: Save"));
                admin.WaitFor("User Saved");
                admin.Do("answer OK");
                // The user is reopened after saving, and the regex requires the newly typed name
                // somewhere after "Saved by".
                admin.Do("tap 3");
                admin.Do("tap " + admin.Number("221772000013"));
                Assert.Matches("Saved by .*Fatou", admin.WaitFor("Saved by"));
            }
            // A new session on the same device directory, made with the constructor and not with
            // Activated, stands for the user's next start.
            using (var again = new AppSession(backend, "driver", device))
            {
                string tiles = again.WaitFor("== TilePage ==");
                // The tow role shows as the Tow Car tile, and the user still has no Deliveries
                // tile.
                Assert.Contains("Tow Car", tiles);
                Assert.DoesNotContain("Deliveries", tiles);
            }
            System.IO.Directory.Delete(device, true);
        }
        /// <summary>
        /// Returns the screen that Do gives back after the tap; callers use it in their asserts.
        /// </summary>
        static string Tap(AppSession app, string text) => app.Do("tap " + app.Number(text));

        // The customer's delivery from here to Marche HLM, paid cash at the given place; returns the order detail
        static string RequestDelivery(AppSession app, string payAt)
        {
            // The leading bar makes the match fall on the tile's label line rather than on other
            // text that contains the word.
            Tap(app, "| Delivery");
            while (app.Screen.Contains("answer: Allow")) app.Do("answer Allow");
            Tap(app, "Current Location");
            Tap(app, "Choose From Map");
            // The map tap sets a fixed point on map 1 as the other end of the trip.
            app.Do("maptap 1 14.7097 -17.4488");
            Tap(app, "Select");
            Tap(app, "Skip");
            app.Do("type 2 A box of mangoes");
            Tap(app, "Next");
            app.WaitFor("What is the package size");
            // The package size is chosen by the name of its image.
            Tap(app, "deliveryscooter80h.png");
            Tap(app, "Cash");
            // payAt is the text of the option that says where the cash is paid; the tests pass
            // Pickup Location or Delivery Location.
            Tap(app, payAt);
            Tap(app, "Send Request");
            // The order detail is returned so callers can read the order number after "# ".
            return app.WaitFor("== OrderDetailPage ==");
        }

        // Waits for an offer on the driver's screen, allowing the location on the way
        static string Offer(AppSession driver)
        {
            // Runs at most 60 rounds, each answering an Allow prompt if one is showing or
            // otherwise waiting 1, and stops as soon as an offer page is on screen.
            for (int i = 0; i < 60 && !driver.Screen.Contains("OfferPage =="); i++)
                driver.Do(driver.Screen.Contains("answer: Allow") ? "answer Allow" : "wait 1");
            // The loop can end after 60 rounds with no offer; this WaitFor then decides whether
            // one has come.
            return driver.WaitFor("OfferPage ==");
        }

        /// <summary>
        /// Takes a camera photo, answering any permission prompts, and goes on with Next; it is
        /// used at both pickup and drop-off.
        /// </summary>
        static void Photo(AppSession driver)
        {
            Tap(driver, "From Camera");
            while (driver.Screen.Contains("answer: Allow")) driver.Do("answer Allow");
            Tap(driver, "Next");
        }

        // Job 17: a delivery declined by both online drivers (the last registered asked first) becomes an alert for the admins
        [Fact]
        public void ADeclinedOfferGoesToTheNextDriverThenToTheAdmins()
        {
            using (var admin = Admin())
            using (var first = AppSession.Activated(backend, "driver", "772000902"))
            using (var last = AppSession.Activated(backend, "driver", "772000905"))
            using (var customer = AppSession.Activated(backend, "customer", "772000102"))
            {
                // The order number comes from "# n" on the order detail, e.g. "# 57" gives 57, and
                // is used to match the admin alert.
                string id = Regex.Match(RequestDelivery(customer, "Pickup Location"), @"# (\d+)").Groups[1].Value;
                Assert.Contains("Delivery Request", Offer(last));
                Tap(last, "Decline");
                // The declined offer must leave that driver's screen at once.
                Assert.DoesNotContain("OfferPage", last.Screen);
                // The other driver gets the offer only after the first decline.
                Offer(first);
                Tap(first, "Decline");
                // The alert text names the order, its Processing status and the missing driver.
                admin.WaitFor("Order " + id + " (Processing) has no driver");
            }
        }

        // Job 18: accepted, picked up with photo and notes, delivered with photo, payment asked at the customer's, confirmed by the customer; then in History
        [Fact]
        public void DriverCarriesOutADelivery()
        {
            using (var driver = AppSession.Activated(backend, "driver", "772000901"))
            using (var customer = AppSession.Activated(backend, "customer", "772000103"))
            {
                // The driver is on the tile page before the customer asks, so there is a driver
                // for the offer to go to.
                driver.WaitFor("== TilePage ==");
                string id = Regex.Match(RequestDelivery(customer, "Delivery Location"), @"# (\d+)").Groups[1].Value;
                Offer(driver);
                Tap(driver, "Accept");
                // After accepting, the driver's screen shows the order by its number and the
                // customer gets an Accepted notice, dismissed with OK.
                driver.WaitFor("# " + id);
                customer.WaitFor("Accepted");
                customer.Do("answer OK");

                Tap(driver, "Action");
                // The Action menu offers more than one step, and Pickup is chosen here.
                driver.Do("answer Pickup");
                Tap(driver, "Collected");
                Photo(driver);
                // Notes for the pickup go into input 1.
                driver.Do("type 1 Fragile");
                Tap(driver, "Confirm Pickup");
                Assert.Contains("Order Picked Up", driver.WaitFor("== OrderDetailPage =="));
                // The pickup is confirmed on the customer's side as well.
                customer.WaitFor("Ready For Delivery");

                Tap(driver, "Action");
                driver.Do("answer Delivery");
                Tap(driver, "Delivered");
                Photo(driver);
                // The payment question comes because this order was placed to be paid at the
                // Delivery Location.
                Assert.Contains("Did you collect the payment?", driver.Screen);
                Tap(driver, "Yes");
                Tap(driver, "Confirm");
                // The driver is asked to rate the service and closes the prompt.
                driver.WaitFor("How was the service?");
                Tap(driver, "Close");

                // The order ends only when the customer confirms receipt from the other session.
                customer.WaitFor("Please confirm if you have received your order");
                Tap(customer, "Confirm");
                Tap(customer, "Close");
                Tap(driver, "History");
                // The History list shows the order as Delivered under its number.
                Assert.Contains("# " + id, driver.WaitFor("Delivered"));
            }
        }

        // A septic order goes to the truck of its size only, and through the location map to the customer's confirm
        [Fact]
        public void SepticJobGoesToATruckOfItsSize()
        {
            using (var small = AppSession.Activated(backend, "driver", "772000906"))
            using (var large = AppSession.Activated(backend, "driver", "772000904"))
            using (var customer = AppSession.Activated(backend, "customer", "772000104"))
            {
                // The small truck waits on its tile page first, so it is online when the order
                // goes out and the no-offer check at the end means something.
                small.WaitFor("== TilePage ==");
                Tap(customer, "| Septic");
                while (customer.Screen.Contains("answer: Allow")) customer.Do("answer Allow");
                Tap(customer, "Current Location");
                // Waits until the Large option is listed before tapping it.
                customer.WaitFor("Large |");
                Tap(customer, "Large");
                Tap(customer, "Cash");
                Tap(customer, "Send Request");
                Offer(large);
                Tap(large, "Accept");
                Tap(large, "Action");
                // Septic orders go through the Location Map choice and have no pickup step, so
                // Delivered follows directly.
                large.Do("answer Location Map");
                Tap(large, "Delivered");
                Photo(large);
                Tap(large, "Confirm");
                Tap(large, "Close");
                customer.WaitFor("Driver Delivered");
                // show gives back the small truck's current screen, which must hold no offer page
                // because the order was for the large size.
                Assert.DoesNotContain("OfferPage", small.Do("show"));
            }
        }
        // A tow accepted from its offer, then carried out from the Tow Car tile's list: pickup and drop-off with photos
        [Fact]
        public void TowJobFromItsTile()
        {
            using (var driver = AppSession.Activated(backend, "driver", "772000903"))
            using (var customer = AppSession.Activated(backend, "customer", "772000105"))
            {
                // The tow driver is on its tile page before the request is sent.
                driver.WaitFor("== TilePage ==");
                Tap(customer, "| Tow Car");
                while (customer.Screen.Contains("answer: Allow")) customer.Do("answer Allow");
                Tap(customer, "Current Location");
                Tap(customer, "Choose From Map");
                // The map tap sets the drop-off point, and the text typed into input 2 describes
                // the vehicle.
                customer.Do("maptap 1 14.746 -17.4561");
                Tap(customer, "Select");
                Tap(customer, "Skip");
                customer.Do("type 2 Red Toyota");
                Tap(customer, "Next");
                Tap(customer, "Cash");
                Tap(customer, "Send Request");
                Offer(driver);
                Tap(driver, "Accept");
                // The order number is read from the detail shown right after Accept.
                string id = Regex.Match(driver.WaitFor("== OrderDetailPage =="), @"# (\d+)").Groups[1].Value;
                // Goes back to the tiles and reopens the same order from the Tow Car tile's list
                // by its number.
                driver.Do("back");
                Tap(driver, "Tow Car");
                Tap(driver, "# " + id);
                Tap(driver, "Action");
                driver.Do("answer Pickup");
                Tap(driver, "Collected");
                Photo(driver);
                Tap(driver, "Confirm Pickup");
                Assert.Contains("Order Picked Up", driver.WaitFor("== OrderDetailPage =="));
                Tap(driver, "Action");
                driver.Do("answer Delivery");
                Tap(driver, "Delivered");
                Photo(driver);
                Tap(driver, "Confirm");
                Tap(driver, "Close");
                // The customer is asked to confirm receipt once the tow is marked delivered.
                customer.WaitFor("Please confirm if you have received your order");
            }
        }
    }
}
