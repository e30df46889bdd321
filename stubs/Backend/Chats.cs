// Stand-in for the PHP backend's chat functions (GetChats, PostChatMessage): conversations with customer service or
// about an order, their messages (text, or audio uploaded with item Chat and served by dataFromDB.php?item=chat),
// and the ChatMsg push to the other side (the admins, for customer service).

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public partial class Chat
    {
        public string Title = "";
        public DateTime Start, Last;
        public long IdReference, AlertId;
        public int ReferenceType, Party, RemoteParty;   // ConversationParty: 0 Admin, 2 Driver, 3 Customer
        public List<ChatMessage> Msgs = new List<ChatMessage>();
    }

    public class ChatMessage
    {
        public long Id, SenderId;
        public int Side, DataType;                      // the sender's party; DataFileType: 1 text, 3 audio
        public string Data = "";
        public DateTime Time;
    }

    public static partial class Api
    {
        const int AdminParty = 0, CustomerParty = 3, OrderRef = 2;

        // The caller's party in a chat; an admin who is no party reads it as customer service; -1 when neither.
        static int ChatSide(Chat chat, Account a)
        {
            if (a.Id == chat.UserId && chat.Party != AdminParty)
                return chat.Party;
            if (a.Id == chat.OtherId && chat.RemoteParty != AdminParty)
                return chat.RemoteParty;
            return a.Admin > 0 ? AdminParty : -1;
        }

        static JObject ChatJson(Chat chat)
        {
            return new JObject
            {
                ["id"] = chat.Id, ["title"] = chat.Title, ["startTime"] = Store.Time(chat.Start), ["last"] = Store.Time(chat.Last),
                ["idReference"] = chat.IdReference, ["referenceType"] = chat.ReferenceType, ["party"] = chat.Party, ["remoteparty"] = chat.RemoteParty
            };
        }

        static JObject MessageJson(Store store, ChatMessage m, int side)
        {
            Account sender = store.AccountById(m.SenderId);
            return new JObject
            {
                ["id"] = m.Id, ["data"] = m.Data, ["time"] = Store.Time(m.Time), ["incoming"] = m.Side != side,
                ["dataType"] = m.DataType, ["sender"] = sender == null ? "" : sender.Phone
            };
        }

        static JObject ChatReply(Store store, Chat chat, int side)
        {
            JObject r = Reply(200);
            r["idChat"] = chat == null ? 0 : chat.Id;
            if (chat != null)
            {
                r["chat"] = ChatJson(chat);
                r["msgs"] = new JArray(chat.Msgs.Select(m => MessageJson(store, m, side)));
            }
            return r;
        }

        // "" the caller's conversations (all with &admin=1 for an admin); &id= one with its messages;
        // &refType=2&idReference=&party=&remoteparty= an order's conversation between two parties (idChat 0 when none yet).
        public static JObject GetChats(Call c)
        {
            Store store = c.Store;
            Account a = c.Account;
            if (c.Has("id"))
            {
                Chat chat = store.Chats.FirstOrDefault(x => x.Id == c.Long("id"));
                if (chat == null || ChatSide(chat, a) < 0)
                    return Reply(404);
                return ChatReply(store, chat, ChatSide(chat, a));
            }
            if (c.Has("refType"))
            {
                int p = c.Int("party"), rp = c.Int("remoteparty");
                Chat chat = store.Chats.FirstOrDefault(x => x.ReferenceType == c.Int("refType") && x.IdReference == c.Long("idReference")
                    && ((x.Party == p && x.RemoteParty == rp) || (x.Party == rp && x.RemoteParty == p)) && ChatSide(x, a) >= 0);
                return ChatReply(store, chat, chat == null ? 0 : ChatSide(chat, a));
            }
            bool all = c.Int("admin") == 1 && a.Admin > 0;
            JObject r = Reply(200);
            r["chats"] = new JArray(store.Chats.Where(x => all || x.UserId == a.Id || x.OtherId == a.Id).Select(ChatJson));
            return r;
        }

        // &dataType=[&data=] and &idChat=, or a new conversation's &title=&idReference=&referenceType=&party=&remoteparty=;
        // [&admin=1] an admin answering for customer service. -> id, idChat; the other side gets a ChatMsg push.
        public static JObject PostChatMessage(Call c)
        {
            Store store = c.Store;
            Account a = c.Account;
            int dataType = c.Int("dataType");
            string data = c.Str("data");
            if (dataType < 1 || dataType > 4 || (dataType == 1 && data.Trim().Length == 0))
                return Reply(400);
            Chat chat;
            DateTime now = DateTime.UtcNow;
            if (c.Long("idChat") > 0)
            {
                chat = store.Chats.FirstOrDefault(x => x.Id == c.Long("idChat"));
                if (chat == null || ChatSide(chat, a) < 0)
                    return Reply(404);
            }
            else
            {
                chat = NewChat(c, now);
                if (chat == null)
                    return Reply(400);
            }
            int side = c.Int("admin") == 1 && a.Admin > 0 ? AdminParty : ChatSide(chat, a);
            ChatMessage m = new ChatMessage { Id = store.NewId(), SenderId = a.Id, Side = side, DataType = dataType, Data = dataType == 1 ? data : "", Time = now };
            chat.Msgs.Add(m);
            chat.Last = now;
            foreach (Alert al in store.Alerts.Where(x => x.Id == chat.AlertId))
                al.Last = now;
            if (c.Long("idChat") > 0 || chat.AlertId == 0)     // a new alert's push already told the admins
                PushChatMessage(store, chat, m);
            JObject r = Reply(200);
            r["id"] = m.Id;
            r["idChat"] = chat.Id;
            return r;
        }

        static Chat NewChat(Call c, DateTime now)
        {
            Store store = c.Store;
            Account a = c.Account;
            int party = c.Int("party", CustomerParty), remote = c.Int("remoteparty", AdminParty), refType = c.Int("referenceType");
            long idRef = c.Long("idReference");
            Order order = refType == OrderRef ? store.Orders.FirstOrDefault(o => o.Id == idRef) : null;
            if (c.Str("title").Trim().Length == 0 || party == remote || (party == AdminParty && a.Admin == 0) || (refType == OrderRef && order == null))
                return null;
            Chat chat = new Chat
            {
                Id = store.NewId(), Title = c.Str("title").Trim(), Start = now, Last = now, IdReference = idRef, ReferenceType = refType,
                Party = party, RemoteParty = remote, UserId = party == AdminParty ? 0 : a.Id,
                OtherId = remote == AdminParty || order == null ? 0 : remote == CustomerParty ? order.CustomerId : order.DriverId
            };
            store.Chats.Add(chat);
            store.Log("new chat " + chat.Id + " by " + a.Phone + ": " + chat.Title);
            if (remote == AdminParty)
                chat.AlertId = store.AddAlert(1, a.Id, chat.Id, chat.Title);
            return chat;
        }

        // The ChatMsg push, to the other party's account (its app), or to every admin's driver app for customer service.
        static void PushChatMessage(Store store, Chat chat, ChatMessage m)
        {
            bool fromStarter = m.Side == chat.Party;
            int otherSide = fromStarter ? chat.RemoteParty : chat.Party;
            long otherId = fromStarter ? chat.OtherId : chat.UserId;
            Account sender = store.AccountById(m.SenderId);
            JObject data = new JObject
            {
                ["msgType"] = "ChatMsg", ["idChat"] = chat.Id, ["id"] = m.Id, ["data"] = m.Data, ["dataType"] = m.DataType,
                ["time"] = Store.Time(m.Time), ["sender"] = sender.Phone, ["refType"] = chat.ReferenceType, ["idRef"] = chat.IdReference,
                ["toAdmin"] = otherSide == AdminParty, ["idAlert"] = chat.AlertId
            };
            string body = m.DataType == 1 ? m.Data : "Audio";
            List<long> to = otherSide == AdminParty ? store.Accounts.Where(x => x.Admin > 0 && x.Id != m.SenderId).Select(x => x.Id).ToList() : new List<long> { otherId };
            foreach (long id in to.Where(id => id > 0))
                store.Notify(id, chat.Title, body, data, otherSide == CustomerParty ? CustomerApp : DriverApp);
        }
    }
}
