using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ZendeTo.Tests
{
    /// <summary>
    /// Classes in the same xUnit collection never run in parallel, so sales against the shared
    /// backend cannot interleave and change each other's expected balances.
    /// </summary>
    [Collection("backend")]
    public class TopupTests
    {
        readonly BackendFixture backend;
        public TopupTests(BackendFixture backend) { this.backend = backend; }

        /// <summary>The number of the element whose line ends with the text, once the text has come.</summary>
        internal static string Num(AppSession app, string text)
        {
            app.WaitFor(text);
            // Only numbered lines such as "[12] ... text" count; First throws if the text came but
            // no such line ends with it.
            string line = app.Screen.Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("[") && l.EndsWith(text));
            return Regex.Match(line, @"^\[(\d+)\]").Groups[1].Value;
        }

        internal static string Tap(AppSession app, string text) => app.Do("tap " + Num(app, text));

        static void Keys(AppSession app, string keys)
        {
            // Each character is its own button, so "771112233" takes nine taps and "" taps
            // nothing.
            foreach (char k in keys)
                Tap(app, "Button: " + k);
        }

        // Phone on the keypad, provider, product (null: the tile's own), amount, confirm
        static void Sell(AppSession app, string phone, string provider, string product, string amount)
        {
            Keys(app, phone);
            Tap(app, "Next »");
            // The provider rows only show up after the phone number is accepted.
            app.WaitFor("Row: " + provider);
            Tap(app, "Row: " + provider);
            Tap(app, "Next »");
            // A null product skips the product list, for a tile that sells one product.
            if (product != null)
            {
                Tap(app, "Row: " + product);
                Tap(app, "Next »");
            }
            app.WaitFor("Credit Amount:");
            Keys(app, amount);
            Tap(app, "Next »");
            Tap(app, "Confirm");
        }

        // Job 7: a customer with a balance tops up another phone and his own, then through an operator tile; each sale debits the wallet.
        // Adding the number to a contact, then cancelling, stays on the keypad
        [Fact]
        public void CustomerTopsUpPhonesFromHisBalance()
        {
            using (var app = AppSession.Activated(backend, "customer", "774000001"))
            {
                app.WaitFor("Wallet: 10000 CFA");
                Tap(app, "| Topup");
                Keys(app, "771112233");
                Tap(app, "Image: adduser25.png");
                Assert.Contains("What Is the phone number?", app.Do("answer Cancel"));
                // The empty phone taps nothing, so the sale goes to the 771112233 still on the
                // keypad after the contact cancel.
                Sell(app, "", "Orange", "Orange credit", "1000");
                // 10000 - 1000 = 9000.
                app.WaitFor("Wallet: 9000 CFA");
                // After a sale the flow goes back to the phone keypad.
                Assert.Contains("What Is the phone number?", app.Screen);
                Sell(app, "774000001", "Tigo", "Tigo credit", "2500");
                // 9000 - 2500 = 6500.
                app.WaitFor("Wallet: 6500 CFA");

                app.Do("menu");
                Tap(app, "Main Menu");
                Tap(app, "Image: orangemoneywhite50.png");
                Sell(app, "771112233", "Orange Money", null, "4000");
                // 6500 - 4000 = 2500.
                app.WaitFor("Wallet: 2500 CFA");
            }
        }

        // A phone of an uncovered country and a sale above the balance are refused
        [Fact]
        public void TopupRefusesAnUncoveredPhoneAndASaleAboveTheBalance()
        {
            using (var app = AppSession.Activated(backend, "customer", "774000003"))
            {
                app.WaitFor("Wallet: 5000 CFA");
                Tap(app, "| Topup");
                Keys(app, "+2207712345");
                Tap(app, "Next »");
                app.WaitFor("Unable to complete request. Try again");
                app.Do("answer OK");
                // Clearing continues until the clear button disappears, so the next number starts
                // from an empty keypad.
                while (app.Screen.Contains("Image: clear25.png"))
                    Tap(app, "Image: clear25.png");
                // 6000 is more than the 5000 balance.
                Sell(app, "771112233", "Orange", "Orange credit", "6000");
                app.WaitFor("We're unable to complete the topup.");
                // A refused sale leaves the balance where it was.
                Assert.Contains("Wallet: 5000 CFA", app.Do("answer OK"));
            }
        }

        // Job 26: the admin cashes out an amount from a customer's account, whose balance drops, after a phone
        // that is not a QuaroTro phone is refused; a second cash-out to the same phone sees the new balance
        [Fact]
        public void AdminCashesOutFromACustomersBalance()
        {
            using (var app = AppSession.Activated(backend, "driver", "770000000"))
            {
                Tap(app, "| Cash Out");
                Keys(app, "771112233");
                Tap(app, "Next »");
                app.WaitFor("Phone number is not an QuaroTro phone number.");
                app.Do("answer OK");
                while (app.Screen.Contains("Image: clear25.png"))
                    Tap(app, "Image: clear25.png");
                Keys(app, "774000002");
                Tap(app, "Next »");
                app.WaitFor("Available Balance: 8000 CFA");
                Keys(app, "3000");
                Tap(app, "Next »");
                // The confirm screen must show the amount before anything is debited.
                Assert.Contains("3000 CFA Cash Out", app.Screen);
                Tap(app, "Confirm");
                app.WaitFor("Success");
                app.Do("answer OK");

                Tap(app, "| Cash Out");
                Keys(app, "774000002");
                Tap(app, "Next »");
                // 8000 - 3000 = 5000, read again from the backend.
                app.WaitFor("Available Balance: 5000 CFA");
            }
            // The customer's own session must see the same 5000.
            using (var customer = AppSession.Activated(backend, "customer", "774000002"))
                customer.WaitFor("Wallet: 5000 CFA");
        }
    }
}
