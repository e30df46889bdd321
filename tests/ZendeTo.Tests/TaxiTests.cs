using System.Text.RegularExpressions;
using Xunit;

namespace ZendeTo.Tests
{
    // Taxi rides and calls: a seeded taxi driver (each test its own) and a new customer, side by side
    [Collection("backend")]
    public class TaxiTests
    {
        readonly BackendFixture backend;
        public TaxiTests(BackendFixture backend) { this.backend = backend; }

        // The input number of the screen line holding the text
        static string N(string screen, string text) => Regex.Match(screen, @"\[(\d+)\][^\[\n]*" + Regex.Escape(text)).Groups[1].Value;

        // AppSession.Activated, at the tiles
        static AppSession Activated(BackendFixture backend, string app, string phone)
        {
            var session = AppSession.Activated(backend, app, phone);
            session.WaitFor("== TilePage ==");
            return session;
        }

        static void Allow(AppSession app)
        {
            // Every "Allow | Deny" prompt still on screen is answered, however many come.
            while (app.Screen.Contains("answer: Allow | Deny"))
                app.Do("answer Allow");
        }

        // The driver's tile 102: location allowed, online for private rides
        static AppSession OnlineDriver(BackendFixture backend, string phone)
        {
            var driver = Activated(backend, "driver", phone);
            driver.Do("tap " + N(driver.WaitFor("| Taxi"), "| Taxi"));
            Allow(driver);
            // The "Private" section is awaited first, then its switch is turned from off to on to
            // put the driver online.
            driver.Do("toggle " + N(driver.WaitFor("Private"), "Switch: off"));
            return driver;
        }

        // The customer's tile 2: permissions, current location, private ride, the taxi tapped on the map, then called
        static AppSession CallTaxi(BackendFixture backend, string phone, string taxiId)
        {
            var customer = Activated(backend, "customer", phone);
            customer.Do("tap " + N(customer.Screen, "| Taxi"));
            Allow(customer);
            // No "grant" text may remain, since all permissions have been given.
            Assert.DoesNotContain("grant", customer.Screen);
            customer.Do("tap " + N(customer.WaitFor("Select Taxi Pickup Location"), "Next"));
            customer.Do("tap " + N(customer.Screen, "Private"));
            customer.Do("tap " + N(customer.Screen, "Next"));
            // Each test has its own driver and taxi id, so a marker never belongs to another
            // test's taxi.
            customer.Do("tap " + N(customer.WaitFor("marker Taxi " + taxiId), "marker Taxi " + taxiId));
            // "\r" is removed so the check works whatever the line endings are.
            Assert.Contains("Taxi #\n" + taxiId, customer.Screen.Replace("\r", ""));
            customer.Do("tap " + N(customer.Screen, "phonegreen50.png"));
            return customer;
        }

        // Job 3: a near taxi on the map, called, asked for during the call; it comes (its position polled), the
        // customer says picked up, the driver completes the ride and the customer rates it
        [Fact]
        public void CustomerCallsANearTaxiRequestsItAndRatesTheRide()
        {
            using (var driver = OnlineDriver(backend, "773000001"))
            using (var customer = CallTaxi(backend, "773000002", "731"))
            {
                driver.Do("tap " + N(driver.WaitFor("Taxi Request"), "Answer"));
                customer.WaitFor("Answered");
                customer.Do("tap " + N(customer.Screen, "stoptaxired50.png"));
                customer.WaitFor("== CustomerTaxiArrivingPage ==");

                driver.WaitFor("== TaxiMapDirectionTaxi ==");
                // Moving the driver's GPS must show up on the customer's map, which polls the
                // taxi's position.
                driver.Do("gps 14.7001 -17.4502");
                customer.WaitFor("marker Taxi 731 at 14.7001,-17.4502");
                customer.Do("tap " + N(customer.Screen, "Pickup"));
                customer.WaitFor("== TilePage ==");

                driver.WaitFor("[alert] Complete");
                driver.Do("answer OK");
                driver.Do("tap " + N(driver.WaitFor("Ride Completed"), "Ride Completed"));
                driver.Do("tap " + N(driver.WaitFor("How was your Taxi Ride?"), "Close"));

                customer.WaitFor("How was your Taxi Ride?");
                // Adding 4 to the first star's input number taps the fifth star. No empty star may
                // remain afterwards.
                customer.Do("tap " + (int.Parse(N(customer.Screen, "☆")) + 4));
                Assert.DoesNotContain("☆", customer.Screen);
                customer.Do("tap " + N(customer.Screen, "Accept"));
                Assert.DoesNotContain("How was your Taxi Ride?", customer.Screen);
            }
        }

        // Job 19: the driver online, a taxi call with the customer's position, answered, the ride taken during the call;
        // the route to the customer, pickup, driving, ride complete and the rating
        [Fact]
        public void TaxiDriverTakesACallDrivesToTheCustomerAndCompletesTheRide()
        {
            using (var driver = OnlineDriver(backend, "773000003"))
            using (var customer = CallTaxi(backend, "773000004", "733"))
            {
                Assert.Contains("Pin: Customer (14.6937,-17.4441)", driver.WaitFor("Taxi Request"));
                driver.Do("tap " + N(driver.Screen, "Answer"));
                customer.WaitFor("Answered");
                driver.Do("tap " + N(driver.Screen, "stoptaxired50.png"));
                // The marker with an empty label sits at the customer position shown in the
                // request at 598.
                Assert.Contains("marker  at 14.6937,-17.4441", driver.WaitFor("== TaxiMapDirectionTaxi =="));
                Assert.Contains("route", driver.WaitFor("route"));
                customer.WaitFor("== CustomerTaxiArrivingPage ==");

                driver.Do("tap " + N(driver.Screen, "Pickup"));
                customer.WaitFor("Taxi Indicated that pickup is Complete");
                customer.Do("answer OK");
                driver.Do("tap " + N(driver.WaitFor("Ride Completed"), "Ride Completed"));
                // Adding 3 to the first star's input number gives the driver's rating of four
                // stars.
                driver.Do("tap " + (int.Parse(N(driver.WaitFor("How was your Taxi Ride?"), "☆")) + 3));
                driver.Do("tap " + N(driver.Screen, "Accept"));
                driver.WaitFor("== TilePage ==");
                customer.WaitFor("How was your Taxi Ride?");
            }
        }

        // Job 15: the call pages: ringing, answered, mute and speaker on the device, hung up by the other side; a call
        // hung up before it is answered closes the driver's page; a declined call shows the customer it failed
        [Fact]
        public void TaxiCallsRingAnswerMuteHangUpAndDecline()
        {
            using (var driver = OnlineDriver(backend, "773000005"))
            using (var customer = CallTaxi(backend, "773000006", "735"))
            {
                driver.WaitFor("Taxi Request");
                customer.WaitFor("Ringing ...");
                driver.Do("tap " + N(driver.Screen, "Answer"));
                customer.WaitFor("Answered");
                Assert.Contains("[device] microphone muted", customer.Do("tap " + N(customer.Screen, "Mute")));
                Assert.Contains("[device] speakerphone on", customer.Do("tap " + N(customer.Screen, "Speaker")));
                driver.Do("tap " + N(driver.Screen, "Hangup"));
                // After the other side hangs up, the microphone is switched back on and the
                // customer returns to TaxiPage.
                Assert.Contains("[device] microphone on", customer.WaitFor("== TaxiPage =="));

                customer.Do("tap " + N(customer.Screen, "phonegreen50.png"));
                driver.WaitFor("Taxi Request");
                // Hanging up while the call is still ringing must close the driver's request page.
                customer.Do("tap " + N(customer.WaitFor("Ringing ..."), "Hangup"));
                driver.WaitFor("== TaxiDriverViewPage ==");

                customer.Do("tap " + N(customer.WaitFor("== TaxiPage =="), "phonegreen50.png"));
                driver.Do("tap " + N(driver.WaitFor("Taxi Request"), "Decline"));
                customer.WaitFor("Failed");
                customer.Do("tap " + N(customer.Screen, "Hangup"));
                customer.WaitFor("== TaxiPage ==");
            }
        }

        // A driver whose app sleeps is off SIP: the call's voip push brings the app back, it registers and gets the call
        [Fact]
        public void ACallWakesTheSleepingDriverApp()
        {
            using (var driver = OnlineDriver(backend, "773000007"))
            {
                Assert.Contains("Home screen", driver.Do("sleep"));
                // The customer calls only after the driver's app is asleep, so the push has to
                // wake the app before it can take the call.
                using (var customer = CallTaxi(backend, "773000008", "737"))
                {
                    driver.Do("tap " + N(driver.WaitFor("Taxi Request"), "Answer"));
                    customer.WaitFor("Answered");
                }
            }
        }
    }
}
