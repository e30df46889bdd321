using System.Net.Http;
using System.Text;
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
                customer.Do("tap " + N(customer.WaitFor("Contact CS"), "Contact CS"));
                customer.Do("tap " + N(customer.WaitFor("editpencil30.png"), "editpencil30.png"));
                customer.Do("type 1 Parcel 901 lost");
                customer.Do("tap " + N(customer.Screen, "Continue"));
                Assert.Contains("(empty list)", customer.Do("tap " + N(customer.WaitFor("== ChatPage =="), "iconsend50.png")));
                customer.Do("type " + N(customer.Screen, "Entry:") + " Where is my parcel?");
                customer.Do("tap " + N(customer.Screen, "iconsend50.png"));
                Assert.Contains("recorded", customer.Do("hold " + N(customer.Screen, "microphone50.png") + " 2"));
                Assert.Contains("playfilled.png", customer.Screen);
                customer.Do("back");

                admin.Do("notification " + N(admin.WaitFor("Parcel 901 lost"), "Parcel 901 lost"));
                admin.WaitFor("Where is my parcel? |");
                admin.WaitFor("playfilled.png");
                Assert.Contains("dataFromDB.php?id=", admin.Do("tap " + N(admin.Screen, "playfilled.png")));
                admin.WaitFor("finished playing");
                admin.Do("type " + N(admin.Screen, "Entry:") + " It is on its way");
                admin.Do("tap " + N(admin.Screen, "iconsend50.png"));

                customer.Do("notification " + N(customer.WaitFor("It is on its way"), "It is on its way"));
                customer.WaitFor("== ChatPage ==");
                Assert.Contains("Where is my parcel? |", customer.WaitFor("It is on its way |"));
            }
        }
    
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

                void Answer(string text)
                {
                    admin.Do("type " + N(admin.Screen, "Entry:") + " " + text);
                    admin.Do("tap " + N(admin.Screen, "iconsend50.png"));
                }
                Answer("First answer");
                Assert.Contains("== ChatListPage ==", customer.WaitFor("QuaroTro: First answer"));
                customer.Do("wait 2");
                Assert.Equal(1, Count(customer.Screen, "First answer"));

                customer.Do("sleep");
                Answer("Second answer");
                customer.WaitFor("Push 904: Second answer");
                customer.Do("resume");
                customer.WaitFor("== ChatPage ==");
                Assert.Equal(1, Count(customer.WaitFor("Second answer |"), "Second answer |"));

                customer.Do("sleep");
                Answer("Third answer");
                customer.Do("notification " + N(customer.WaitFor("Push 904: Third answer"), "Third answer"));
                customer.Do("wait 2");
                Assert.Equal(1, Count(customer.WaitFor("Third answer |"), "Third answer |"));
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
                friend.WaitFor("== TilePage ==");
                friend.Do("sleep");
                owner.Do("tap " + N(owner.WaitFor("Septic"), "Septic"));
                while (owner.Screen.Contains("answer: Allow"))
                    owner.Do("answer Allow");
                owner.Do("tap " + N(owner.Screen, "Current Location"));
                owner.Do("tap " + N(owner.WaitFor("Small |"), "Small |"));
                owner.Do("tap " + N(owner.Screen, "Cash"));
                owner.Do("tap " + N(owner.Screen, "Send Request"));
                owner.Do("tap " + N(owner.WaitFor("My Orders"), "My Orders"));
                owner.Do("tap " + N(owner.WaitFor("Septic Request"), "Septic Request"));
                owner.Do("tap " + N(owner.WaitFor("Action"), "Action"));
                owner.Do("answer Share");
                foreach (char digit in "775000906")
                    owner.Do("tap " + N(owner.Screen, "Button: " + digit));
                owner.Do("tap " + N(owner.Screen, "Next"));
                owner.Do("tap " + N(owner.WaitFor("Other"), "Other"));
                owner.Do("tap " + N(owner.Screen, "Next"));
                owner.WaitFor("Request has been submitted");

                friend.Do("notification " + N(friend.WaitFor("Shared order:"), "Shared order:"));
                friend.WaitFor("An order has been shared with you.");
                friend.Do("answer OK");
                friend.Do("menu");
                friend.Do("tap " + N(friend.Screen, "Main Menu"));
                Assert.DoesNotContain("[alert]", friend.WaitFor("== TilePage =="));
                Assert.DoesNotContain("[alert]", friend.Do("wait 2"));
                friend.Do("sleep");
                Assert.DoesNotContain("[alert]", friend.Do("resume"));
            }
        }

        // A SIP message through the backend's relay, as the phones' SIP clients send them
        void Sip(string from, string to, string method, int status, string callId)
        {
            string json = "{\"from\":\"" + from + "\",\"to\":\"" + to + "\",\"method\":\"" + method + "\",\"status\":" + status + ",\"callId\":\"" + callId + "\",\"headers\":{}}";
            using (var http = new HttpClient())
                http.PostAsync(backend.Url + "sip/send", new StringContent(json, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
        }

        // Job 27: a call to customer service, answered and hung up, in the admin's call log
        [Fact]
        public void AdminCallLogListsAnAnsweredCall()
        {
            using (var customer = AppSession.Activated(backend, "customer", "775000903"))
            using (var admin = AppSession.Activated(backend, "driver", "770000000"))
            {
                customer.WaitFor("Contact CS");
                Sip("221775000903", "c1", "INVITE", 0, "call903");
                Sip("221770000000", "221775000903", "INVITE", 200, "call903");
                admin.Do("wait 2");
                Sip("221775000903", "221770000000", "BYE", 0, "call903");
                admin.Do("tap " + N(admin.WaitFor("Calls"), "Calls"));
                string row = admin.WaitFor("221775000903");
                Assert.Matches(@"Dur: 0:(0[1-9]|[1-5][0-9]) \| Ref: None #0 \| From: \| 221775000903 \| App: Biz \| Answered \| To: \| 221770000000 \| App: Driver \| Type: CS", row);
            }
        }
    }
}
