/*
 * A single chat message, which is either text or a file. It can be built from server JSON or
 * posted to the backend. For a non-text message that came from the server, the file location is
 * built from the backend URL and the message id; otherwise it is the locally set file name.
 */
using System;
using System.Threading.Tasks;
namespace ZendeTo
{
	public class ChatMessage
	{
        public long id { get; set; }
        public string data { get; set; } = "";
        public DataFileType FileType { get; set; } = DataFileType.Text;
        public DateTime MessageTime { get; set; } = DateTime.Now;
        public bool Incoming { get; set; } = true;
        private string _DataFileName = "";
        public string DataFileName
        {
            get
            {
                // Server-loaded files resolve to the backend download URL; a message that was
                // created locally keeps the path assigned to it.
                if(FileType != DataFileType.Text && remoteData)
                {
                    return BaseApp.BackendUrl + "dataFromDB.php?id=" + id + "&item=chat";
                }
                return _DataFileName;
            }
            set => _DataFileName = value;
        }

        /// <summary>
        /// Exposes the message itself as a property, so a template can bind to the whole object.
        /// </summary>
        public ChatMessage thisMsg { get { return this; } }

        public bool remoteData = false;
        public string SenderPhone { get; set; } = "";

        public ChatMessage()
        {
        }

        public ChatMessage(JsonObj json)
        {
            UpdateFromJson(json);
        }

        public string sTime => MessageTime.ToString();
        public string SenderPhoneTime => (MessageTime.ToString() + " (" + SenderPhone + ")");

        public string GetNotificationText()
        {
            if(FileType == DataFileType.Text)
                return data;
            return "Audio";
        }

        int postCount = 0;
        /// <summary>
        /// Posts the message with the given conversation reference fragment and returns the
        /// server's chat id, or 0 after repeated failures.
        /// </summary>
        public async Task<long> PostMessage(string refs)
        {
            // Only text is sent inline; file messages are sent without data, and the file is
            // uploaded afterwards against the id that the server returns.
            string sData = FileType == DataFileType.Text ? "&data=" + APICall.UrlEncode(data) : "";
            var res = await APICall.CallAndWaitAsync("PostChatMessage", "&dataType=" + (int)FileType + sData + refs);
            if(res.getInt("msg_no") == 200)
            {
                id = res.getLong("id");
                long idChat = res.getLong("idChat");
                if (FileType != DataFileType.Text)
                {
                    var d = new System.Collections.Generic.Dictionary<string, string>
                    {
                        { "type", "0" },
                        { "item", "Chat" },
                        { "itemId", id + "" }
                    };
                    await APICall.UploadFileAsync(d, DataFileName);
                }
                return idChat;
            }
            else
            {
                // The counter lives on the instance and counts failures across calls: failures 1
                // to 10 each wait 5 seconds and retry, and the eleventh returns 0.
                ++postCount;
                if (postCount <= 10)
                {
                    await Task.Delay(5000);
                    return await PostMessage(refs);
                }
                else
                    return 0;
            }
        }

        internal void UpdateFromJson(JsonObj msg)
        {
            id = msg.getLong("id");
            data = msg.getString("data");
            MessageTime = msg.GetDateTime("time");
            Incoming = msg.getBoolean("incoming");
            // A missing dataType defaults to Text; any other type marks the message as remote, so
            // DataFileName yields the download URL.
            FileType = (DataFileType)msg.getInt("dataType", (int)DataFileType.Text);
            if(FileType != DataFileType.Text)
            {
                remoteData = true;
            }
            SenderPhone = msg.getString("sender");
        }
    }
}
