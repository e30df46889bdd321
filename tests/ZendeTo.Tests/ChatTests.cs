/*
 * Tests that drive two or three app processes against one shared backend at once, each started
 * through AppSession.Activated with its own phone. The admin is the driver app activated with one
 * fixed number, reused across tests. Each test sends commands to the apps and reads their screens:
 * taps, typed text, dialog answers, taps on shade notifications, sleep and resume. Many tests
 * check that a push, whether it arrives in the foreground, is replayed on resume or is tapped in
 * the shade, is handled exactly once. They check this by counting text on the screen or by
 * checking that an alert is absent later. N turns the text on a screen into the number a command
 * needs.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace ZendeTo.Tests
{
    [Collection("backend")]
    public class ChatTests
    {
        readonly BackendFixture backend;
        public ChatTests(BackendFixture backend) { this.backend = backend; }

        // The number of the input (or shade notification) whose line holds the text
        static string N(string screen, string text)
        {
            // Matches an input line such as "[3] Button: Continue", which gives 3, or a shade line
            // such as "[shade] 2. Push 904: text", which gives 2. The number must be followed by
            // "]" or "." and the text must be on that same line. Unlike AppSession.Number, this
            // does not wait and does not look past the line.
            Match m = Regex.Match(screen, @"\[(?:shade\] )?(\d+)[\].][^\n]*" + Regex.Escape(text));
            Assert.True(m.Success, "no \"" + text + "\" on\n" + screen);
            return m.Groups[1].Value;
        }

        // Job 9: a conversation with customer service, text and recorded audio, the admin's answer by push
        [Fact]
        public void CustomerChatsWithCustomerServiceWhoAnswersByPush()
        {
            using (var customer = AppSession.Activated(backend, "customer", "775000901"))
            using (var admin = AppSession.Activated(backend, "driver", "770000000"))
            {
                // WaitFor returns the screen that held the text, so N reads the number from the
                // very screen the tap will act on.
                customer.Do("tap " + N(customer.WaitFor("Contact CS"), "Contact CS"));
                customer.Do("tap " + N(customer.WaitFor("editpencil30.png"), "editpencil30.png"));
                // The subject typed here is the text the admin later sees in the notification it
                // taps.
                customer.Do("type 1 Parcel 901 lost");
                customer.Do("tap " + N(customer.Screen, "Continue"));
                // Tapping send while the entry is still empty must leave the chat's message list
                // empty.
                Assert.Contains("(empty list)", customer.Do("tap " + N(customer.WaitFor("== ChatPage =="), "iconsend50.png")));
                customer.Do("type " + N(customer.Screen, "Entry:") + " Where is my parcel?");
                customer.Do("tap " + N(customer.Screen, "iconsend50.png"));
                // The hold command presses the microphone input with argument 2. The screen that
                // follows must report a recording, and the next check requires a play icon for it.
                Assert.Contains("recorded", customer.Do("hold " + N(customer.Screen, "microphone50.png") + " 2"));
                Assert.Contains("playfilled.png", customer.Screen);
                // The customer leaves the chat page here, so the admin's answer is later reached
                // by tapping its notification.
                customer.Do("back");

                // The new conversation reaches the admin app as a notification that carries the
                // customer's subject. Tapping it opens that chat.
                admin.Do("notification " + N(admin.WaitFor("Parcel 901 lost"), "Parcel 901 lost"));
                // A listed message shows its text followed by " |". Matching on the bar finds a
                // message row, not other text on the page.
                admin.WaitFor("Where is my parcel? |");
                admin.WaitFor("playfilled.png");
                // Tapping play must show an address containing dataFromDB.php?id=, which is where
                // the recording is loaded from.
                Assert.Contains("dataFromDB.php?id=", admin.Do("tap " + N(admin.Screen, "playfilled.png")));
                // The answer is typed only after the screen reports that playback has ended.
                admin.WaitFor("finished playing");
                admin.Do("type " + N(admin.Screen, "Entry:") + " It is on its way");
                admin.Do("tap " + N(admin.Screen, "iconsend50.png"));

                // The answer arrives as a notification. Tapping it must open the chat page with
                // both the question and the answer listed.
                customer.Do("notification " + N(customer.WaitFor("It is on its way"), "It is on its way"));
                customer.WaitFor("== ChatPage ==");
                Assert.Contains("Where is my parcel? |", customer.WaitFor("It is on its way |"));
            }
        }
    
        // A small septic emptying at the current location, paid cash
        static void SepticOrder(AppSession customer)
        {
            // Used by several tests to place a fresh order. It returns only once the app is back
            // on the tiles page.
            customer.Do("tap " + N(customer.WaitFor("Septic"), "Septic"));
            // A permission prompt shows "answer: Allow", and more than one prompt can follow in a
            // row. Each one is answered until none is left.
            while (customer.Screen.Contains("answer: Allow"))
                customer.Do("answer Allow");
            customer.Do("tap " + N(customer.Screen, "Current Location"));
            customer.Do("tap " + N(customer.WaitFor("Small |"), "Small |"));
            customer.Do("tap " + N(customer.Screen, "Cash"));
            customer.Do("tap " + N(customer.Screen, "Send Request"));
            customer.WaitFor("== TilePage ==");
        }

        /// <summary>
        /// Counts non-overlapping literal matches. A value of 1 proves a message was not added
        /// twice, for example once by a foreground push and again by a replay of the same push.
        /// </summary>
        static int Count(string screen, string text) => Regex.Matches(screen, Regex.Escape(text)).Count;

        // Job 14: a push in the foreground on another page, one replayed on resume, one tapped in the shade, each handled once
        [Fact]
        public void ChatPushesArriveOnceAwakeAndAsleep()
        {
            using (var customer = AppSession.Activated(backend, "customer", "775000904"))
            using (var admin = AppSession.Activated(backend, "driver", "770000000"))
            {
                customer.Do("tap " + N(customer.WaitFor("Contact CS"), "Contact CS"));
                customer.Do("tap " + N(customer.WaitFor("editpencil30.png"), "editpencil30.png"));
                customer.Do("type 1 Push 904");
                customer.Do("tap " + N(customer.Screen, "Continue"));
                customer.Do("type " + N(customer.WaitFor("== ChatPage =="), "Entry:") + " Hello 904");
                customer.Do("tap " + N(customer.Screen, "iconsend50.png"));
                customer.Do("back");
                admin.Do("notification " + N(admin.WaitFor("Push 904"), "Push 904"));
                admin.WaitFor("Hello 904 |");

                // The admin is still on the chat it opened just above. Each call types one message
                // into the entry and sends it, giving one push to the customer.
                void Answer(string text)
                {
                    admin.Do("type " + N(admin.Screen, "Entry:") + " " + text);
                    admin.Do("tap " + N(admin.Screen, "iconsend50.png"));
                }
                Answer("First answer");
                // The customer went back to the chat list, so this answer arrives in the
                // foreground on a different page. It shows up as a line on the chat list page.
                Assert.Contains("== ChatListPage ==", customer.WaitFor("QuaroTro: First answer"));
                // After two more seconds the answer must still appear only once, so a late second
                // delivery would fail the count.
                customer.Do("wait 2");
                Assert.Equal(1, Count(customer.Screen, "First answer"));

                // While asleep, the second answer shows only in the shade, as "subject: text".
                customer.Do("sleep");
                Answer("Second answer");
                customer.WaitFor("Push 904: Second answer");
                // The app resumes without the notification being tapped. It must still open the
                // chat page, and the message row must appear exactly once.
                customer.Do("resume");
                customer.WaitFor("== ChatPage ==");
                Assert.Equal(1, Count(customer.WaitFor("Second answer |"), "Second answer |"));

                customer.Do("sleep");
                Answer("Third answer");
                // The third answer is reached by tapping its shade line. N's optional "[shade] "
                // prefix is what lets it match that line.
                customer.Do("notification " + N(customer.WaitFor("Push 904: Third answer"), "Third answer"));
                customer.Do("wait 2");
                Assert.Equal(1, Count(customer.WaitFor("Third answer |"), "Third answer |"));
                // Going back from a chat opened by a push must land on the chat list page.
                Assert.Contains("== ChatListPage ==", customer.Do("back"));
            }
        }

        // An order shared with a sleeping phone: tapped in the shade, its Shared alert shows once, not again when the tiles come back
        [Fact]
        public void SharedOrderPushTappedInTheShadeIsHandledOnce()
        {
            using (var owner = AppSession.Activated(backend, "customer", "775000905"))
            using (var friend = AppSession.Activated(backend, "customer", "775000906"))
            {
                // The friend has to reach the tiles before sleeping, so the shared-order push
                // finds a settled app.
                friend.WaitFor("== TilePage ==");
                friend.Do("sleep");
                SepticOrder(owner);
                owner.Do("tap " + N(owner.WaitFor("My Orders"), "My Orders"));
                owner.Do("tap " + N(owner.WaitFor("Septic Request"), "Septic Request"));
                owner.Do("tap " + N(owner.WaitFor("Action"), "Action"));
                owner.Do("answer Share");
                // The friend's nine digits are entered one keypad button at a time, each button
                // labelled "Button: " followed by its digit.
                foreach (char digit in "775000906")
                    owner.Do("tap " + N(owner.Screen, "Button: " + digit));
                owner.Do("tap " + N(owner.Screen, "Next"));
                owner.Do("tap " + N(owner.WaitFor("Other"), "Other"));
                owner.Do("tap " + N(owner.Screen, "Next"));
                owner.WaitFor("Request has been submitted");

                // The friend taps the shade notification, which must show the Shared alert.
                // Answering OK closes it.
                friend.Do("notification " + N(friend.WaitFor("Shared order:"), "Shared order:"));
                friend.WaitFor("An order has been shared with you.");
                friend.Do("answer OK");
                friend.Do("menu");
                friend.Do("tap " + N(friend.Screen, "Main Menu"));
                // Back on the tiles, no "[alert]" may come up again: not at once, not after two
                // seconds, and not after another sleep and resume.
                Assert.DoesNotContain("[alert]", friend.WaitFor("== TilePage =="));
                Assert.DoesNotContain("[alert]", friend.Do("wait 2"));
                friend.Do("sleep");
                Assert.DoesNotContain("[alert]", friend.Do("resume"));
            }
        }

        // Two promotions sent to a sleeping phone: on resume the first page, on back the second, then the tiles
        [Fact]
        public void PromotionsQueuedWhileAsleepShowOneAfterTheOther()
        {
            using (var customer = AppSession.Activated(backend, "customer", "775000907"))
            using (var admin = AppSession.Activated(backend, "driver", "770000000"))
            {
                customer.WaitFor("== TilePage ==");
                customer.Do("sleep");
                // Both promotions are sent while the customer sleeps. Each one is seen in the
                // customer's shade before the next is sent, which fixes the order they arrive in.
                foreach (string promo in new[] { "first", "second" })
                {
                    admin.Do("tap " + N(admin.WaitFor("icons8SendAd50.png"), "icons8SendAd50.png"));
                    admin.Do("type " + N(admin.WaitFor("EntryCell Title"), "EntryCell Title") + " Promo " + promo);
                    admin.Do("type " + N(admin.Screen, "EntryCell URL") + " https://zendeto.example/promo/" + promo);
                    // The promotion is addressed by the nine digits without the 221 prefix.
                    admin.Do("type " + N(admin.Screen, "EntryCell Phone") + " 775000907");
                    admin.Do("tap " + N(admin.Screen, "Send"));
                    admin.WaitFor("Request has been submitted");
                    admin.Do("answer OK");
                    customer.WaitFor("Promo " + promo);
                    // After OK the admin may not be back on the page with the send-ad icon. It
                    // goes back once so the next pass can find the icon.
                    if (!admin.Screen.Contains("icons8SendAd50.png"))
                        admin.Do("back");
                }
                // On resume the first promotion must open its web view. Back must open the second
                // one, and a further back must return to the tiles.
                customer.Do("resume");
                Assert.Contains("WebView: https://zendeto.example/promo/first", customer.WaitFor("== PromoPage =="));
                customer.Do("back");
                Assert.Contains("WebView: https://zendeto.example/promo/second", customer.WaitFor("== PromoPage =="));
                customer.Do("back");
                customer.WaitFor("== TilePage ==");
                // Three seconds later the tiles must still be shown, with no exception text, so
                // nothing more was queued.
                string after = customer.Do("wait 3");
                Assert.DoesNotContain("exception", after);
                Assert.Contains("== TilePage ==", after);
            }
        }

        // A friend's location in the foreground and while asleep (from the shade), each shown once
        [Fact]
        public void FriendLocationArrivesOnceAwakeAndAsleep()
        {
            using (var sender = AppSession.Activated(backend, "customer", "775000908"))
            using (var friend = AppSession.Activated(backend, "customer", "775000909"))
            {
                friend.WaitFor("== TilePage ==");
                // Sends the sender's current location to the friend's nine digits through the
                // menu. It answers any permission prompts and dismisses the confirmation.
                void Send()
                {
                    sender.Do("menu");
                    sender.Do("tap " + N(sender.Screen, "Send My Location"));
                    // N takes the first line on the page holding "Entry:", once the page showing
                    // "Phone Number" has appeared.
                    sender.Do("type " + N(sender.WaitFor("Phone Number"), "Entry:") + " 775000909");
                    sender.Do("tap " + N(sender.Screen, "Button: Send"));
                    sender.Do("answer Current Location");
                    while (sender.Screen.Contains("answer: Allow"))
                        sender.Do("answer Allow");
                    sender.WaitFor("Location Sent");
                    sender.Do("answer OK");
                }
                // Waits up to thirty seconds for the location page, answering a permission prompt
                // whenever one is shown. WaitFor then fails the test if the page never came.
                string Seen()
                {
                    for (int i = 0; i < 30 && !friend.Screen.Contains("== FriendLocationNotificationPage =="); i++)
                        friend.Do(friend.Screen.Contains("answer: Allow") ? "answer Allow" : "wait 1");
                    return friend.WaitFor("== FriendLocationNotificationPage ==");
                }
                Send();
                // The pin has to sit at the same coordinates that the order tests expect for the
                // customer.
                Assert.Contains("Pin: Customer (14.6937,-17.4441)", Seen());
                // Ignore must go straight back to the tiles.
                Assert.Contains("== TilePage ==", friend.Do("tap " + N(friend.Screen, "Ignore")));

                friend.Do("sleep");
                Send();
                // While the friend sleeps, the location comes as a shade notification, and tapping
                // it opens the same page.
                friend.Do("notification " + N(friend.WaitFor("sent you a location"), "sent you a location"));
                Seen();
                friend.Do("tap " + N(friend.Screen, "Ignore"));
                // Two seconds after Ignore the tiles must still be shown, so the location page did
                // not come back a second time.
                Assert.Contains("== TilePage ==", friend.Do("wait 2"));
            }
        }

        // An order given to a driver by the admin: to the sleeping driver app from the shade, then in the foreground, each once
        [Fact]
        public void DeliveryOrderPushReachesTheDriverAsleepAndAwake()
        {
            using (var customer = AppSession.Activated(backend, "customer", "775000910"))
            using (var driver = AppSession.Activated(backend, "driver", "775000950"))
            using (var admin = AppSession.Activated(backend, "driver", "770000000"))
            {
                // The order has to exist before the admin can open it in Manage Orders.
                SepticOrder(customer);
                driver.WaitFor("Deliveries");
                // The driver app first waits for its "Deliveries" text, then sleeps, so the first
                // assignment reaches it only through the shade.
                driver.Do("sleep");

                admin.Do("tap " + N(admin.WaitFor("Manage Orders"), "Manage Orders"));
                // The admin lists the order by the customer's full number, which is the 221 prefix
                // plus the nine digits passed to Activated.
                admin.Do("tap " + N(admin.WaitFor("(221775000910)"), "(221775000910)"));
                // Assigns the order through the Action menu and a picker. It returns once the
                // order shows the chosen driver's name, so the push has been sent.
                void GiveToDriver()
                {
                    admin.Do("tap " + N(admin.WaitFor("Action"), "Action"));
                    admin.Do("answer Change Driver");
                    admin.Do("pick " + N(admin.WaitFor("== AdminManageOrderPage =="), "Picker") + " Mamadou Ba (Scooter)");
                    admin.Do("tap " + N(admin.Screen, "Save"));
                    admin.WaitFor("Driver Has been Saved.");
                    admin.Do("answer OK");
                    admin.WaitFor("(Mamadou Ba)");
                }
                // Waits for the delivery request page, answering any permission prompts. It checks
                // the customer pin, then checks that OK returns to the tiles and that they stay
                // there for two seconds.
                void Shown()
                {
                    for (int i = 0; i < 30 && !driver.Screen.Contains("== NotificationRequestDelivery =="); i++)
                        driver.Do(driver.Screen.Contains("answer: Allow") ? "answer Allow" : "wait 1");
                    Assert.Contains("Pin: Customer (14.6937,-17.4441)", driver.WaitFor("Delivery Request"));
                    Assert.Contains("== TilePage ==", driver.Do("tap " + N(driver.Screen, "OK")));
                    Assert.Contains("== TilePage ==", driver.Do("wait 2"));
                }
                GiveToDriver();
                driver.Do("notification " + N(driver.WaitFor("An order was given to you"), "An order was given to you"));
                Shown();
                // The second assignment finds the driver awake on the tiles after Shown, so the
                // page must come up with no notification tap.
                GiveToDriver();
                Shown();
            }
        }

        // Orders offered to a septic truck: asleep, from the shade, declined; awake, on its page, accepted
        [Fact]
        public void OrderOfferReachesTheDriverAsleepAndAwake()
        {
            using (var truck = AppSession.Activated(backend, "driver", "775000951"))
            using (var customer = AppSession.Activated(backend, "customer", "775000911"))
            {
                // The driver app is on its tiles showing "Septic" before it sleeps, so the first
                // offer arrives only in the shade.
                truck.WaitFor("Septic");
                truck.Do("sleep");
                SepticOrder(customer);
                truck.Do("notification " + N(truck.WaitFor("A new order for you"), "A new order for you"));
                // The button labels carry three spaces after "Button:". Permission prompts are
                // answered until the Accept button is shown.
                void Offer(string answer)
                {
                    for (int i = 0; i < 30 && !truck.Screen.Contains("Button:   Accept"); i++)
                        truck.Do(truck.Screen.Contains("answer: Allow") ? "answer Allow" : "wait 1");
                    Assert.Contains("Pin: Customer (14.6937,-17.4441)", truck.WaitFor("Button:   Decline"));
                    truck.Do("tap " + N(truck.Screen, "Button:   " + answer));
                }
                Offer("Decline");
                Assert.Contains("== TilePage ==", truck.WaitFor("== TilePage =="));
                // Two seconds after declining, no Accept may show, so the declined offer does not
                // come back.
                Assert.DoesNotContain("Accept", truck.Do("wait 2"));
                // A second order is placed while the truck is awake. Its offer must appear on its
                // own page, and accepting it must open the order's detail page.
                SepticOrder(customer);
                Offer("Accept");
                Assert.Contains("Septic Request", truck.WaitFor("== OrderDetailPage =="));
            }
        }

        // Job 27: the admin calls a customer from their conversation, answered then declined; the call log lists both
        // and opens the conversation
        [Fact]
        public void AdminCallLogListsCallsAndOpensTheirChat()
        {
            using (var customer = AppSession.Activated(backend, "customer", "775000903"))
            using (var admin = AppSession.Activated(backend, "driver", "770000000"))
            {
                customer.Do("tap " + N(customer.WaitFor("Contact CS"), "Contact CS"));
                customer.Do("tap " + N(customer.WaitFor("editpencil30.png"), "editpencil30.png"));
                customer.Do("type 1 Call 903");
                customer.Do("tap " + N(customer.Screen, "Continue"));
                customer.Do("type " + N(customer.WaitFor("== ChatPage =="), "Entry:") + " Please call me");
                customer.Do("tap " + N(customer.Screen, "iconsend50.png"));
                admin.Do("notification " + N(admin.WaitFor("Call 903"), "Call 903"));
                // The call button is tapped only once the customer's message row is listed, so the
                // chat has fully loaded.
                admin.Do("tap " + N(admin.WaitFor("Please call me |"), "Button:   Call"));
                // Permission prompts are answered until the incoming call page appears.
                for (int i = 0; i < 30 && !customer.Screen.Contains("== IncomingCallPage =="); i++)
                    customer.Do(customer.Screen.Contains("answer: Allow") ? "answer Allow" : "wait 1");
                customer.Do("tap " + N(customer.WaitFor("Answer"), "Answer"));
                admin.WaitFor("Answered");
                // The two-second wait gives the answered call a duration of at least one second,
                // which the log check below requires.
                admin.Do("wait 2");
                admin.Do("tap " + N(admin.Screen, "Hangup"));
                admin.Do("tap " + N(admin.WaitFor("== ChatPage =="), "Button:   Call"));
                customer.Do("tap " + N(customer.WaitFor("Decline"), "Decline"));
                // The declined call shows "Failed" on the admin's screen, and the admin then hangs
                // up.
                admin.Do("tap " + N(admin.WaitFor("Failed"), "Hangup"));
                admin.WaitFor("== ChatPage ==");
                admin.Do("back");
                admin.Do("menu");
                admin.Do("tap " + N(admin.Screen, "Main Menu"));
                admin.Do("tap " + N(admin.WaitFor("Calls"), "Calls"));
                // Waits until the call log lists the customer's full number.
                string log = admin.WaitFor("221775000903");
                // A regex format string: {0} is replaced with the call's status, and the escaped
                // bars match the log's separators.
                string call = @" \| Ref: Chat #\d+ \| From: \| 221770000000 \| App: Driver \| {0} \| To: \| 221775000903 \| App: Biz \| Type: ChatUser";
                // The answered call must be logged with a duration from 0:01 to 0:59.
                Assert.Matches("Dur: 0:(0[1-9]|[1-5][0-9])" + string.Format(call, "Answered"), log);
                // The declined call is logged with duration 0:00 and status Busy, even though the
                // admin's screen showed Failed.
                Assert.Matches("Dur: 0:00" + string.Format(call, "Busy"), log);
                // Tapping the answered call's line in the log must reopen its chat, showing the
                // original message.
                admin.Do("tap " + N(log, "Answered"));
                Assert.Contains("Please call me |", admin.WaitFor("== ChatPage =="));
            }
        }
    }
}
