/*
 * Checks driver settings, the master driver's views of sub-accounts, system settings and
 * promotions, using customer apps to see the effects on prices and promo pages. N waits for a text
 * and returns the bracketed input number on a line that shows it, and Tap and the typing steps
 * build their commands from that number. Quote walks a customer to the package-size screen, and
 * Price reads one size's price from it, so a price change is checked by comparing two quotes. The
 * factor and promotion tests set back what they change before they end.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace ZendeTo.Tests
{
    /// <summary>
    /// In the backend collection, so it shares the fixture and does not run alongside the other
    /// classes there.
    /// </summary>
    [Collection("backend")]
    public class SettingsTests
    {
        /// <summary>
        /// The shared backend that each session is opened on.
        /// </summary>
        readonly BackendFixture backend;
        public SettingsTests(BackendFixture backend) { this.backend = backend; }

        // The number of the input on the screen's line that shows the text (the first such line, or the last),
        // once the text has come
        static string N(AppSession app, string text, bool last = false)
        {
            // Waiting first means the regex runs on a screen that already holds the text.
            app.WaitFor(text);
            // Matches a line such as "[7] Entry: Air Distance Factor" and captures 7; the text is
            // escaped so bars, braces and dots in it match literally.
            var all = Regex.Matches(app.Screen, @"\[(\d+)\][^\n]*" + Regex.Escape(text));
            // Fails with the whole screen in the message when the text is showing but on no line
            // with a bracketed number.
            Assert.True(all.Count > 0, "no input with \"" + text + "\" on the screen:\n" + app.Screen);
            // last picks the final match, for labels that sit on more than one line, such as the
            // admin's second settings tile.
            return all[last ? all.Count - 1 : 0].Groups[1].Value;
        }

        /// <summary>
        /// Returns the screen that Do gives back, for asserts.
        /// </summary>
        static string Tap(AppSession app, string text, bool last = false) => app.Do("tap " + N(app, text, last));

        // A customer's delivery request from the tile page to the package sizes and their prices
        static string Quote(AppSession app)
        {
            // The plain word is used here, so N takes the first line that shows Delivery.
            Tap(app, "Delivery");
            while (app.Screen.Contains("answer: Allow"))
                app.Do("answer Allow");
            Tap(app, "Current Location");
            Tap(app, "Choose From Map");
            app.Do("maptap 1 14.7097 -17.4488");
            Tap(app, "Select");
            Tap(app, "Skip");
            // The description goes into the Editor input, found by its label rather than by a
            // fixed number.
            app.Do("type " + N(app, "Editor") + " A box of mangoes");
            Tap(app, "Next");
            return app.WaitFor("What is the package size");
        }

        /// <summary>
        /// Reads the number in "image | n CFA", e.g. "deliverytuctuc80h.png | 1500 CFA" gives 1500;
        /// int.Parse throws when that image has no price on the screen.
        /// </summary>
        static int Price(string screen, string image) => int.Parse(Regex.Match(screen, Regex.Escape(image) + @" \| (\d+) CFA").Groups[1].Value);

        // Job 20: tile 104: vehicle photo and language; Save confirms once, on this visit and the next
        [Fact]
        public void DriverChangesPhotoAndLanguageAndEachSaveConfirmsOnce()
        {
            // A kept device directory lets the saved photo be checked on the next start.
            string device = AppSession.NewDeviceDir();
            using (var app = AppSession.Activated(backend, "driver", "776000004", device))
            {
                app.WaitFor("== TilePage ==");
                Assert.DoesNotContain("icons8contactscolor48.png", app.Screen);   // no sub-accounts, no tile 301
                Tap(app, "settingscolor50.png | Settings");
                // The driver settings page must show the vehicle picture section.
                Assert.Contains("Auto Picture", app.WaitFor("== DriverSettingsPage =="));
                Tap(app, "Button: Change");
                Tap(app, "Change Picture");
                // Choosing the camera raises two permission prompts, each answered Allow.
                app.Do("answer From Camera");
                app.Do("answer Allow");
                app.Do("answer Allow");
                Tap(app, "Button: Save");
                app.WaitFor("== DriverSettingsPage ==");
                // The picker is found by its current value, English, and set to Francais.
                app.Do("pick " + N(app, "Picker: English") + " Francais");
                // This Save label is matched with its spaces as written, apart from the photo's
                // Save button.
                Tap(app, "Button:    Save");
                app.WaitFor("Les paramètres ont été sauvegardés");
                // Answering OK must land on the tile page, and with no [alert] left there was only
                // one confirmation.
                Assert.Contains("== TilePage ==", app.Do("answer OK"));
                Assert.DoesNotContain("[alert]", app.Screen);

                // With French on, the tile is found by its image alone, because its label is
                // translated now.
                Tap(app, "settingscolor50.png");
                app.Do("pick " + N(app, "Picker: Francais") + " English");
                Tap(app, "sauvegarder");
                app.WaitFor("Settings have been saved");
                Assert.Contains("== TilePage ==", app.Do("answer OK"));
                Assert.DoesNotContain("[alert]", app.Screen);
                // The English tile label is back after switching the language again.
                Assert.Contains("| Settings", app.Screen);
            }
            // The next start on the same device directory opens the settings again to find the
            // picture.
            using (var again = new AppSession(backend, "driver", device))
            {
                Tap(again, "settingscolor50.png");
                again.WaitFor("Image: (picture)");   // the photo the backend serves for him
            }
            Directory.Delete(device, true);
        }

        // Job 21: a sale on a sub-account's phone; the master driver sees his sub-accounts with their balances
        // (tile 301), then that one's sales and cash by day
        [Fact]
        public void MasterDriverSeesSubAccountsAndASubAccountsSalesByDay()
        {
            // The sub-account's own customer app makes a 1000 topup, which lowers its wallet from
            // 12500 to 11500.
            using (var sub = AppSession.Activated(backend, "customer", "776000002"))
            {
                sub.WaitFor("Wallet: 12500 CFA");
                Tap(sub, "| Topup");
                // Each digit is tapped on its own keypad button.
                foreach (char k in "776000030")
                    Tap(sub, "Button: " + k);
                Tap(sub, "Next »");
                Tap(sub, "Row: Orange");
                Tap(sub, "Next »");
                Tap(sub, "Row: Orange credit");
                Tap(sub, "Next »");
                sub.WaitFor("Credit Amount:");
                foreach (char k in "1000")
                    Tap(sub, "Button: " + k);
                Tap(sub, "Next »");
                Tap(sub, "Confirm");
                sub.WaitFor("Wallet: 11500 CFA");
            }
            using (var app = AppSession.Activated(backend, "driver", "776000001"))
            {
                app.WaitFor("== TilePage ==");
                Tap(app, "icons8contactscolor48.png");
                // The master's list must show the sub-account's balance after the sale.
                app.WaitFor("221776000002 | Awa Ndiaye | 11500 CFA");
                Assert.Contains("221776000003 | Cheikh Fall | 8000 CFA", app.Screen);
                Tap(app, "Awa Ndiaye");
                // Today's row, dated in UTC in the invariant MM/dd/yyyy form, shows the 1000 sale
                // and 0 cash.
                app.WaitFor(DateTime.UtcNow.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + " | 1000 | 0");
                Assert.Contains("12/01/2026 | 3000 | 2500", app.Screen);
                Assert.Contains("12/02/2026 | 5000 | 0", app.Screen);
            }
        }

        // Job 25: the admin reads the system settings and changes the air-distance factor (set back at the end):
        // a customer's next delivery price follows it
        [Fact]
        public void AdminChangesTheAirDistanceFactorAndTheNextPriceFollows()
        {
            int before;
            using (var customer = AppSession.Activated(backend, "customer", "776000023"))
                before = Price(Quote(customer), "deliverytuctuc80h.png");
            using (var admin = AppSession.Activated(backend, "driver", "770000000"))
            {
                admin.WaitFor("== TilePage ==");
                // The admin has more than one line with this label, and the system settings are on
                // the last one.
                Tap(admin, "settingscolor50.png | Settings", true);
                // Waiting for the Max Toll line makes sure the settings have loaded before the
                // factor is read.
                admin.WaitFor("Max Toll (Van): 4000");
                // Keeps the current factor text so it can be typed back at the end.
                string factor = Regex.Match(admin.Screen, @"Air Distance Factor: (\S+)").Groups[1].Value;
                // Typed as 2,6 with a comma; the page then shows 2.6.
                admin.Do("type " + N(admin, "Air Distance Factor") + " 2,6");
                Tap(admin, "Button:    Save");
                admin.WaitFor("== TilePage ==");
                Tap(admin, "settingscolor50.png | Settings", true);
                admin.WaitFor("Air Distance Factor: 2.6");
                // A second customer makes a new quote, which must cost more than the first.
                using (var customer = AppSession.Activated(backend, "customer", "776000024"))
                    Assert.True(Price(Quote(customer), "deliverytuctuc80h.png") > before);

                // A value that is not a number is refused with an error, and the saved factor
                // stays.
                admin.Do("type " + N(admin, "Air Distance Factor") + " x");
                Tap(admin, "Button:    Save");
                admin.WaitFor("Unable to complete request");
                admin.Do("answer OK");
                // Typing back the factor read earlier restores the setting for other tests.
                admin.Do("type " + N(admin, "Air Distance Factor") + " " + factor);
                Tap(admin, "Button:    Save");
                admin.WaitFor("== TilePage ==");
            }
        }

        // Job 28: a promotion with a time range (edited, saved, listed) discounts a customer's price; one is sent to his phone
        [Fact]
        public void AdminSavesAPromotionAndSendsOneToACustomer()
        {
            using (var customer = AppSession.Activated(backend, "customer", "776000020"))
            using (var admin = AppSession.Activated(backend, "driver", "770000000"))
            {
                customer.WaitFor("== TilePage ==");
                admin.WaitFor("== TilePage ==");
                Tap(admin, "icons8promotion48.png");
                Tap(admin, "Add");
                // "Time --" shows that the new promotion has no time range yet.
                admin.WaitFor("Time --");
                admin.Do("type " + N(admin, "EntryCell Name") + " Van week");
                admin.Do("pick " + N(admin, "Picker: All") + " Order Delivery");
                admin.Do("pick " + N(admin, "Picker:  {Scooter") + " Van");
                admin.Do("type " + N(admin, "Discount Percent") + " 10");
                // Add puts in a range row, whose end picker 3 is then set to tomorrow.
                Tap(admin, "Button:   Add");
                admin.Do("pick 3 " + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"));
                Tap(admin, "Save");
                // The range runs from today at 00:00 to tomorrow at 23:59, the form the list
                // shows.
                string range = DateTime.Today.ToString("yyyy-MM-dd") + " 00:00 - " + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd") + " 23:59";
                Assert.Contains(range, admin.Screen);
                // The second Save stores the promotion itself, after the range has been saved.
                Tap(admin, "Save");
                Quote(customer);
                // The van's price line must be followed by the promotion name and a negative
                // amount.
                Assert.Matches(@"deliveryvan80h.png \| \d+ CFA  \+ Van week -\d+ CFA", customer.WaitFor("Van week"));
                Tap(admin, "Row: Van week");
                Assert.Contains("Discount Percent (%): 10", admin.WaitFor(range));
                Tap(admin, "Button:   -");   // the range is taken off again: no promotion runs for other tests
                Tap(admin, "Save");
                // After the range is removed and saved, reopening the row shows it no longer holds
                // the range.
                Tap(admin, "Row: Van week");
                admin.WaitFor("Add");
                Assert.DoesNotContain(range, admin.Screen);
                Tap(admin, "Back");

                admin.Do("tap 1");
                Tap(admin, "icons8SendAd50.png");
                admin.Do("type " + N(admin, "EntryCell Title") + " Van week");
                admin.Do("type " + N(admin, "EntryCell URL") + " https://zendeto.example/promo/van");
                // Giving a phone sends the promotion to that one customer.
                admin.Do("type " + N(admin, "EntryCell Phone") + " 776000020");
                Tap(admin, "Send");
                admin.WaitFor("Request has been submitted");
                // The targeted customer's app opens a promo page with a web view of the sent
                // address.
                Assert.Contains("WebView: https://zendeto.example/promo/van", customer.WaitFor("== PromoPage =="));
            }
        }

        // A promotion sent to no phone reaches every customer; an unknown phone is refused
        [Fact]
        public void APromotionSentToNoPhoneReachesEveryCustomer()
        {
            using (var one = AppSession.Activated(backend, "customer", "776000021"))
            using (var two = AppSession.Activated(backend, "customer", "776000022"))
            using (var admin = AppSession.Activated(backend, "driver", "770000000"))
            {
                // All three apps are on their tile pages before sending, so they are running to
                // receive the promotion.
                one.WaitFor("== TilePage ==");
                two.WaitFor("== TilePage ==");
                admin.WaitFor("== TilePage ==");
                Tap(admin, "icons8SendAd50.png");
                admin.Do("type " + N(admin, "EntryCell Title") + " For everyone");
                admin.Do("type " + N(admin, "EntryCell URL") + " https://zendeto.example/promo/all");
                // A phone with no account is refused with an error.
                admin.Do("type " + N(admin, "EntryCell Phone") + " 776000099");
                Tap(admin, "Send");
                admin.WaitFor("Unable to complete request");
                admin.Do("answer OK");
                // The phone field is cleared, so the promotion goes to every customer.
                admin.Do("type " + N(admin, "EntryCell Phone") + " ");
                Tap(admin, "Send");
                admin.WaitFor("Request has been submitted");
                // Both customers, each opened on a different phone, get the promo page.
                Assert.Contains("https://zendeto.example/promo/all", one.WaitFor("== PromoPage =="));
                Assert.Contains("https://zendeto.example/promo/all", two.WaitFor("== PromoPage =="));
            }
        }
    }
}
