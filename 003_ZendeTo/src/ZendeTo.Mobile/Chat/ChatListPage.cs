/*
 * Lists chat conversations newest first and opens each one modally in a ChatPage. Each time the
 * page appears it fetches the conversation list from the backend on a worker thread. It then
 * merges the entries by id into the bound collection on the main thread, re-sorts them, and opens
 * the conversation given at construction once. The pencil button asks for a subject and adds a
 * conversation not yet known to the server, carrying this page's party pair. Conversation holds a
 * chat's metadata and messages, merges server JSON into them, and builds the query fragment that
 * identifies the chat when a message is posted.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace ZendeTo
{
    public class ChatListPage : CustomContentDetailPage
    {

        ListView ConversationsListView;
        /// <summary>
        /// Bound as the list's ItemsSource, so every insert and sort shows at once; the code
        /// changes it only inside BeginInvokeOnMainThread callbacks.
        /// </summary>
        ObservableCollection<Conversation> Conversations = new ObservableCollection<Conversation>();

        /// <summary>
        /// Id of the conversation to open automatically after the first successful load; 0 means
        /// none, and it is reset to 0 once used.
        /// </summary>
        long IdLaunchChat = 0;

        ConversationParty Party;
        /// <summary>
        /// Used only for conversations started from this page; loaded conversations take both
        /// parties from the server JSON.
        /// </summary>
        ConversationParty RemotePartyForNewConversation;

        public ChatListPage(long idLanuchChat = 0, ConversationParty party = ConversationParty.Customer, ConversationParty remote = ConversationParty.Admin)
        {
            RemotePartyForNewConversation = remote;
            Party = party;
            IdLaunchChat = idLanuchChat;
            TopMenuButtons.Add(new Button
            {
                Image = "editpencil30.png",
                BackgroundColor = Color.Transparent,
                Padding = 0,
                Command = new Command(StartNewConversation)
            });


            ConversationsListView = new ListView
            {
                ItemsSource = Conversations,
                ItemTemplate = new DataTemplate(() =>
                {
                    var titleLabel = new Label();
                    titleLabel.SetBinding(Label.TextProperty, "Title");

                    var timeLabel = new Label
                    {
                        FontSize = DeviceDependent.FontSize(12)
                    };
                    // Binds the raw StartTime DateTime, so the label shows its default string
                    // conversion.
                    timeLabel.SetBinding(Label.TextProperty, "StartTime");

                    // Return an assembled ViewCell.
                    var viewLayout = new StackLayout
                    {
                        Margin = new Thickness(20, 2, 10, 2),
                        Children = { titleLabel, timeLabel },
                    };
                    var viewCell = new ViewCell
                    {
                        View = viewLayout
                    };

                    return viewCell;
                })
            };

            ConversationsListView.ItemTapped += ConversationsListView_ItemTapped;

            if (DeviceDependent.IsAndroid())
            {
                ConversationsListView.BackgroundColor = DeviceDependent.TableBackgroundColor;
            }
            Content = new StackLayout
            {
                Children = {
                    GetNavStack(),
                    ConversationsListView
                }
            };
        }

        private void StartNewConversation(object obj)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
				string sTitle = await TextInputCancellableView.OpenInputAlertDialog(Translation.GetText(Trx.Chat_WhatChatSubject), Translation.GetText(Trx.Chat_Subject), Trx.General_Continue, Trx.General_Cancel);
                // A null result returns without doing anything, while an empty subject shows an
                // error and creates no conversation.
                if (sTitle == null)
                    return;
                if (sTitle == "")
                {
                    await DisplayErrorAlert(Trx.Error_CantBeBlank);
                }
                else
                {
                    // The new conversation has Id 0, so getPostReference sends its title and party
                    // pair instead of an idChat until the server's id is set.
                    var c = new Conversation {
                        Title = sTitle,
                        StartTime = DateTime.Now,
                        Party = Party,
                        RemoteParty = RemotePartyForNewConversation
                    };
                    // Inserted at the top without sorting; because LastTime is still MinValue, the
                    // next Sort moves it below every conversation that has a later LastTime.
                    Conversations.Insert(0, c);
                    OtherExtensions.DoNotAwait(BaseApp.ShowModalPage(new ChatPage(c)));
                }
            });
        }

        private void ConversationsListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var conversation = (Conversation)e.Item;
            OtherExtensions.DoNotAwait(BaseApp.ShowModalPage(new ChatPage(conversation)));
        }

        protected override void OnAppearing()
        {
            // The network wait runs off the main thread, and all collection and UI changes are
            // marshalled back with BeginInvokeOnMainThread.
            System.Threading.Tasks.Task.Run(async () =>
            {
                var res = await APICall.CallAndWaitAsync("GetChats", "");
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (res.getInt("msg_no") == 200)
                    {
                        System.Collections.ArrayList chats = res.getArray("chats");
                        // Known ids are updated in place and unknown ids are inserted at index 0;
                        // nothing is removed, so conversations absent from the response stay
                        // listed.
                        foreach (JsonObj chat in chats)
                        {
                            Conversation c = GetConversation(chat.getLong("id"));
                            if (c == null)
                            {
                                Conversations.Insert(0, new Conversation(chat));
                            }
                            else
                                c.UpdateFromJson(chat);
                        }
                        Sort();
                        if (IdLaunchChat > 0)
                        {
                            var c = GetConversation(IdLaunchChat);
                            // Cleared before opening, so later appearances do not reopen it; if
                            // the id is not in the list, the request is dropped silently.
                            IdLaunchChat = 0;
                            if (c != null)
                                OtherExtensions.DoNotAwait(BaseApp.ShowModalPage(new ChatPage(c)));
                        }
                    }
                    else
                    {
                        OtherExtensions.DoNotAwait(DisplayErrorAlert(Trx.Error_UnableToCompleteRequest));
                    }
                });
            });
        }

        /// <summary>
        /// Linear scan by Id that returns null when no conversation matches.
        /// </summary>
        Conversation GetConversation(long id)
        {
            foreach (Conversation c in Conversations)
            {
                if (c.Id == id)
                    return c;
            }
            return null;
        }

        public void Sort()
        {
            // Orders by LastTime descending, then StartTime descending, then Id descending; for
            // example, LastTime 10:00 sorts before 9:00, and with both times equal, Id 7 sorts
            // before Id 3.
            Conversations.Sort((x, y) => (
                   (x.LastTime != y.LastTime) ? ((x.LastTime < y.LastTime) ? 1 : -1) :
                   (x.StartTime != y.StartTime) ? ((x.StartTime < y.StartTime) ? 1 : -1) :
                   y.Id.CompareTo(x.Id)
                   ));
        }
    }


    public enum ConversationParty
    {
        Admin = 0,
        Restaurant,
        Driver,
        Customer
    };

    /// <summary>
    /// A single chat: server-assigned id, subject, times, the two parties and its message
    /// collection, which ChatPage displays.
    /// </summary>
    public class Conversation
    {
        public long Id;
        public DateTime StartTime { get; set; }
        public string sStartTime => StartTime.ToString();
        public string Title { get; set; } = "";
        /// <summary>
        /// Stays MinValue until UpdateFromJson or a merged message raises it, which places such
        /// conversations last in Sort.
        /// </summary>
        public DateTime LastTime { get; set; } = DateTime.MinValue;
        public ObservableCollection<ChatMessage> ChatMessages = new ObservableCollection<ChatMessage>();

        public IReferenceObject ReferenceObject { get; set; }

        public ConversationParty Party { get; set; }
        public ConversationParty RemoteParty { get; set; }

        /// <summary>
        /// Raw reference id and type from the server JSON; ChatPage reads them to decide on the
        /// Order button, while getPostReference uses ReferenceObject instead.
        /// </summary>
        public long tempIdRef;
        public int tempRefType;

        public Conversation()
        {

        }

        public Conversation(JsonObj json)
        {
            UpdateFromJson(json);
        }

        /// <summary>
        /// Overwrites every server-held field, including Id and LastTime, with the values from the
        /// JSON object.
        /// </summary>
        public void UpdateFromJson(JsonObj json)
        {
            Id = json.getLong("id");
            Title = json.getString("title");
            StartTime = json.GetDateTime("startTime");
            tempIdRef = json.getLong("idReference");
            tempRefType = json.getInt("referenceType");
            LastTime = json.GetDateTime("last");
            Party = (ConversationParty)json.getInt("party");
            RemoteParty = (ConversationParty)json.getInt("remoteparty");
        }

        /// <summary>
        /// Messages are matched by id: new ones are appended and existing ones are updated.
        /// LastTime only ever moves forward, to the latest MessageTime seen.
        /// </summary>
        public void UpdateMessagesFromJson(JsonObj json)
        {
            System.Collections.ArrayList msgs = json.getArray("msgs");
            foreach (JsonObj jmsg in msgs)
            {
                ChatMessage msg = GetMessage(jmsg.getLong("id"));
                if (msg == null)
                {
                    msg = new ChatMessage(jmsg);
                    ChatMessages.Add(msg);
                }
                else
                {
                    msg.UpdateFromJson(jmsg);
                }
                if (msg.MessageTime > LastTime)
                    LastTime = msg.MessageTime;
            }
        }

        public ChatMessage GetMessage(long id)
        {
            foreach (ChatMessage msg in ChatMessages)
            {
                if (msg.id == id)
                    return msg;
            }
            return null;
        }

        /// <summary>
        /// A saved chat is sent as "&amp;idChat=5". An unsaved one with Party Customer and
        /// RemoteParty Admin is sent as
        /// "&amp;title=...&amp;idReference=0&amp;referenceType=0&amp;party=3&amp;remoteparty=0", or
        /// with the ReferenceObject's values when one is set.
        /// </summary>
        public string getPostReference()
        {
            if (Id > 0)
            {
                return "&idChat=" + Id;
            }

            var str = "&party=" + (int)Party + "&remoteparty=" + (int)RemoteParty;
            if (ReferenceObject != null)
            {
                return "&title=" + APICall.UrlEncode(Title) + "&idReference=" + ReferenceObject.ReferenceId + "&referenceType=" + ReferenceObject.ReferenceType + str;
            }

            return "&title=" + APICall.UrlEncode(Title) + "&idReference=0&referenceType=0" + str;
        }
    }
}
