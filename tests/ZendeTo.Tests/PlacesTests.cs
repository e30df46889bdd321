/*
 * Checks saved places, sending a location to another phone, and the language setting in the
 * customer app. Tap and Num come from TopupTests through the static using. AddPlace carries the
 * steps every new place shares: the plus button, a choosing step passed in as a delegate, and the
 * name prompt. Tests that check a restart keep a device directory, reopen it with the AppSession
 * constructor and delete it at the end.
 */
using System.IO;
using Xunit;
using static ZendeTo.Tests.TopupTests;

namespace ZendeTo.Tests
{
    /// <summary>
    /// Shares the backend collection, so these tests do not run alongside the other backend
    /// classes.
    /// </summary>
    [Collection("backend")]
    public class PlacesTests
    {
        /// <summary>
        /// The shared backend that each session is opened on.
        /// </summary>
        readonly BackendFixture backend;
        public PlacesTests(BackendFixture backend) { this.backend = backend; }

        // Adds a place: the way to choose it, what is done there, then its name (empty: the suggested one)
        static void AddPlace(AppSession app, string how, System.Action choose, string name)
        {
            // The label is matched with its three spaces exactly as written.
            Tap(app, "Button:   +");
            app.Do("answer " + how);
            // choose runs between picking the way and the name prompt, so each kind of place
            // supplies only its own steps.
            choose();
            app.WaitFor("What's the name of this location?");
            app.Do("type 1 " + name);
            Tap(app, "Save");
            // The saved notice is dismissed, so the next AddPlace starts from the list again.
            app.WaitFor("Location has been saved");
            app.Do("answer OK");
        }

        // Job 10: places from the current position (permission answered late), a map pick and a search; a cancelled name saves nothing; kept after a restart; one deleted
        [Fact]
        public void CustomerSavesPlacesThatStayAfterARestartAndDeletesOne()
        {
            string device = AppSession.NewDeviceDir();
            using (var app = AppSession.Activated(backend, "customer", "774000021", device))
            {
                Tap(app, "| Places");
                AddPlace(app, "Current Location", () =>
                {
                    // The Allow prompt must be on the screen that the 11-second wait returns,
                    // before anything answers it.
                    Assert.Contains("Allow ZendeTo to use location?", app.Do("wait 11"));
                    app.Do("answer Allow");
                }, "Home");
                AddPlace(app, "Choose From Map", () =>
                {
                    app.Do("maptap 1 14.70 -17.45");
                    Tap(app, "Select");
                }, "Office");
                AddPlace(app, "Choose From Map", () =>
                {
                    // The search text goes into the search bar's input, found by its label.
                    app.Do("type " + Num(app, "SearchBar:") + " sandaga");
                    app.WaitFor("Marche Sandaga | Avenue Emile Badiane, Dakar");
                    Tap(app, "Marche Sandaga | Avenue Emile Badiane, Dakar");
                    app.WaitFor("Pin: Marche Sandaga");
                    Tap(app, "Select");
                }, "");
                // A fourth place is begun and cancelled at the name prompt; the count of three
                // rows after the restart shows it saved nothing.
                Tap(app, "Button:   +");
                app.Do("answer Current Location");
                app.WaitFor("What's the name of this location?");
                Tap(app, "Cancel");
            }
            // Reopening the same device directory stands for the restart.
            using (var app = new AppSession(backend, "customer", device))
            {
                app.WaitFor("| Places");
                string places = Tap(app, "| Places");
                Assert.Contains("Row: Home", places);
                Assert.Contains("Row: Marche Sandaga", places);
                // Splitting on "Row:" gives one more part than there are rows, so three rows give
                // four parts.
                Assert.Equal(3, places.Split("Row:").Length - 1);
                Tap(app, "Row: Office");
                app.Do("answer Delete");
                app.Do("answer Yes");
                // Polls up to 30 times, with one wait each, until the deleted row leaves the list;
                // the assert after the loop fails if it never does.
                for (int i = 0; i < 30 && app.Screen.Contains("Row: Office"); i++)
                    app.Do("wait 1");
                Assert.DoesNotContain("Row: Office", app.Screen);
                Assert.Contains("Row: Home", app.Screen);
            }
            Directory.Delete(device, true);
        }

        // Job 13: Send My Location reaches the other phone, which saves it, and returns to the tiles; the menu's Main Menu
        // and a link without a page
        [Fact]
        public void SendMyLocationReachesAFriendWhoSavesIt()
        {
            // The friend's app is opened first, so it is running when the location is sent.
            using (var friend = AppSession.Activated(backend, "customer", "774000023"))
            using (var app = AppSession.Activated(backend, "customer", "774000022"))
            {
                app.WaitFor("| Places");
                app.Do("menu");
                Tap(app, "Send My Location");
                // The friend's phone goes into the input whose line shows Entry.
                app.Do("type " + Num(app, "Entry:") + " 774000023");
                Tap(app, "Button: Send");
                app.Do("answer Current Location");
                app.Do("answer Allow");
                app.WaitFor("Location Sent");
                app.Do("answer OK");
                app.WaitFor("== TilePage ==");     // the page is done

                // The friend must allow location before the received location is offered.
                friend.WaitFor("Allow ZendeTo to use location?");
                friend.Do("answer Allow");
                friend.WaitFor("You have received a location from a Friend");
                Tap(friend, "Save");
                friend.Do("type 1 Friend");
                Tap(friend, "Save");
                friend.WaitFor("| Places");
                Tap(friend, "| Places");
                // The saved row carries the given name and the sender's number in spaced form.
                friend.WaitFor("Row: Friend (77 400 00 22)");

                app.Do("menu");
                Tap(app, "Main Menu");
                Assert.Contains("| Places", app.Screen);
                app.Do("menu");
                // Tap returns the screen, which must show Coming Soon for a menu link with no
                // page.
                Assert.Contains("Coming Soon", Tap(app, "Call Driver"));
            }
        }

        // Job 12: French chosen in Settings changes the texts and stays after a restart
        [Fact]
        public void FrenchChosenInSettingsStaysAfterARestart()
        {
            // A kept device directory lets the language be checked after the restart.
            string device = AppSession.NewDeviceDir();
            using (var app = AppSession.Activated(backend, "customer", "774000024", device))
            {
                Tap(app, "| Settings");
                // The language picker is found by its list of two options and set to Francais.
                app.Do("pick " + Num(app, "{English, Francais}") + " Francais");
                Tap(app, "Save");
                app.WaitFor("Les paramètres ont été sauvegardés");
                app.Do("answer OK");
                // Waits for a French label, so the texts have changed within the same session.
                app.WaitFor("Portefeuille");
            }
            using (var app = new AppSession(backend, "customer", device))
                app.WaitFor("| Livraison");
            Directory.Delete(device, true);
        }
    }
}
