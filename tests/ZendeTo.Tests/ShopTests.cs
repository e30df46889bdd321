using System.IO;
using Xunit;

namespace ZendeTo.Tests
{
    [Collection("backend")]
    public class ShopTests
    {
        readonly BackendFixture backend;
        public ShopTests(BackendFixture backend) { this.backend = backend; }

        // Taps the element whose line shows the text.
        static string Tap(AppSession app, string text) => app.Do("tap " + app.Number(text));

        // Puts two Rice 5 kg (a tile of a sub-group's page) and one Sugar 1 kg in the cart; returns the cart's screen.
        static string FillCart(AppSession app)
        {
            app.WaitFor("== TilePage ==");
            Tap(app, "| Shop");
            app.WaitFor("(picture) | Phone charger");
            Assert.Contains("Groceries", app.Screen);
            Tap(app, "| Rice and grains");
            app.WaitFor("(picture) | Millet 1 kg");
            Tap(app, "| Rice 5 kg");
            Assert.Contains("3500 CFA", app.WaitFor("== RemoteItemPage =="));
            // The quantity is raised to 2 before adding, so the cart receives two of this item.
            Tap(app, "Button:   +");
            // The cart badge counts units: 2 after the rice, 3 after the sugar.
            Assert.Contains("| 2", Tap(app, "Add to Cart"));
            Tap(app, "| Back");
            Tap(app, "| Sugar 1 kg");
            Assert.Contains("| 3", Tap(app, "Add to Cart"));
            // The cart icon opens the cart and returns its screen.
            return Tap(app, "icons8sellstockfilled0096FF50.png");
        }

        // Job 8: the shop's groups and items with pictures, an item page, the cart with its badge and total, the order in My Orders
        // (after a restart too, where the app asks for the items it doesn't hold)
        [Fact]
        public void ShopItemsIntoTheCartAndTheOrderIntoMyOrders()
        {
            string device = AppSession.NewDeviceDir();
            using (var app = AppSession.Activated(backend, "customer", "777000011", device))
            {
                string cart = FillCart(app);
                Assert.Contains("2 x 3500 CFA", cart);
                Assert.Contains("1 x 700 CFA", cart);
                // The total is 2 × 3500 + 1 × 700 = 7700.
                Assert.Contains("Total: 7700 CFA", cart);
                Tap(app, "Confirm");
                app.Do("answer Current Location");
                app.Do("answer Allow");
                app.WaitFor("Request has been submitted");
                app.Do("answer OK");
            }
            // Same device directory: after this restart the app fetches the ordered items it
            // doesn't hold.
            using (var again = new AppSession(backend, "customer", device))
            {
                again.Do("menu");
                Tap(again, "My Orders");
                string orders = again.WaitFor("Rice 5 kg");
                Assert.Contains("7700", orders);
                Assert.Contains("Qty = 2", orders);
                Assert.Contains("Sugar 1 kg", orders);
            }
            Directory.Delete(device, true);
        }

        // An emptied cart says so and can't be confirmed
        [Fact]
        public void AnEmptiedCartCannotBeConfirmed()
        {
            using (var app = AppSession.Activated(backend, "customer", "777000012"))
            {
                FillCart(app);
                // The cart holds three units (two rice, one sugar), so three minus taps empty it.
                // Each tap uses the first minus shown.
                Tap(app, "Button:   -");
                Tap(app, "Button:   -");
                string cart = Tap(app, "Button:   -");
                Assert.Contains("Your cart is empty", cart);
                Assert.Contains("Confirm   (disabled)", cart);
            }
        }
    }
}
