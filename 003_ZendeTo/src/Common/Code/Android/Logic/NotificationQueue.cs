/*
 * Keeps one process-wide list of received notifications, deduplicated by numeric id, and turns
 * each one into a JSON string. Both Add overloads first look up the id through
 * GetNotificationFromId and drop a notification whose id is already queued, so the first one added
 * wins. The list is a public static field shared by all callers, and nothing here removes entries.
 */
using System.Collections.Generic;

namespace ZendeTo
{
    public class NotificationQueue
    {

        public NotificationQueue()
        {
        }

        public static List<Notification> Notifications = new List<Notification>();

        public static void Add (string title, string body, string from, string json, long id)
        {
            if(null != GetNotificationFromId(id))
            {
                return;
            }
            Notifications.Add(new Notification(title, body, from, json, id));
        }
        public static void Add(string title, string body, string from, JsonObj json, long id)
        {
            if (null != GetNotificationFromId(id))
            {
                return;
            }
            Notifications.Add(new Notification(title, body, from, json, id));
        }
        /// <summary>
        /// Linear scan returning the first entry with a matching id, or null when none matches,
        /// including when the list is empty.
        /// </summary>
        public static Notification GetNotificationFromId(long id)
        {
            foreach(Notification item in Notifications)
            {
                if(item.Id ==id)
                {
                    return item;
                }
            }
            return null;
        }
    }
    public class Notification
    {

        public string Title = "";
        public string Body = "";
        public string From = "";
        public JsonObj Data;
        public long Id = 0;

        public Notification(string title, string body, string from, string json, long id)
        {
            Title = title;
            Body = body;
            From = from;
            // The string overload parses the raw JSON text into a JsonObj here.
            Data = new JsonObj(json);
            Id = id;
        }
        public Notification(string title, string body, string from, JsonObj json, long id)
        {
            Title = title;
            Body = body;
            From = from;
            Data = json;
            Id = id;
        }

        /// <summary>
        /// Built by hand, e.g. true gives ..."LaunchedFromNotification":true, "data":{...}}; Data
        /// must be non-null, since the JsonObj constructor stores whatever it is given.
        /// </summary>
        public string GetJsonString(bool LaunchFromNotification)
        {
            return "{" + JsonUtil.JsonStringField("title", Title) + "," +
                JsonUtil.JsonStringField("body", Body) + "," +
                JsonUtil.JsonStringField("from", From) + ", \"LaunchedFromNotification\":" + (LaunchFromNotification ? "true" : "false") + ", " +
                "\"data\":" + Data.GetJsonString() + "}";
        }
    }
}
