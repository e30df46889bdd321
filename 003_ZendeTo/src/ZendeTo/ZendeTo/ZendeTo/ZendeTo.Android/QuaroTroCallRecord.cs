/*
 * Represents one call for the admin call list and keeps the loaded records in one static
 * observable collection shared with any page bound to it. GetCalls fetches the calls from the
 * server and replaces the collection's contents only on a 200 reply. The S- and Formatted-
 * properties turn raw fields into display strings for binding.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace ZendeTo
{
    public class QuaroTroCallRecord : CallRecord
    {
        /// <summary>
        /// Static and observable, so bound lists update when GetCalls clears and refills it.
        /// </summary>
        public static ObservableCollection<QuaroTroCallRecord> Calls = new ObservableCollection<QuaroTroCallRecord>();
        public string FromPhone { get; set; } = "";
        public AppTypes FromApp { get; set; } = AppTypes.Customer;
        public AppTypes ToApp { get; set; } = AppTypes.Customer;
        public CallDestType DestType { get; set; } = CallDestType.Customer;
        public ReferenceType RefType { get; set; }
        public int RefId { get; set; }
        public int Duration { get; set; } // seconds
        public CallTerminationCause TerminationCause { get; set; }

        public string FormattedDuration { get { return "Dur: " + StringExtensions.formatDuration(Duration); } }
        /// <summary>
        /// For example, RefType Order with RefId 42 yields "Ref: Order #42".
        /// </summary>
        public string FormattedReference { get { return "Ref: " + RefType.ToString() + " #" + RefId.ToString(); } }
        public string FromAppS { get { return "App: " + FromApp.ToString(); } }
        public string ToAppS { get { return "App: " + ToApp.ToString(); } }
        public string DestTypeS { get { return "Type: " + DestType.ToString(); } }
        public static async Task<bool>GetCalls() {
            var json = await APICall.CallAndWaitAsync("GetCalls", "", true);

            if (json.getInt("msg_no", 0) == 200)
            {
                // Cleared only after a successful reply, so a failed fetch keeps the previous list
                // and returns false.
                Calls.Clear();
                var calls = json.getArray("calls");
               foreach (JsonObj jCall in calls)
                {
                    // Missing numeric fields read as 0 and are cast directly to the enums, so they
                    // map to whichever member has the value 0.
                    Calls.Add(new QuaroTroCallRecord()
                    {
                        FromPhone = jCall.getString("from", ""),
                        Phone = jCall.getString("to", ""),
                        FromApp = (AppTypes)jCall.getInt("app", 0),
                        ToApp = (AppTypes)jCall.getInt("toApp", 0),
                        DestType = (CallDestType)jCall.getInt("destType", 0),
                        RefType = (ReferenceType)jCall.getInt("refType", 0),
                        RefId = jCall.getInt("refId", 0),
                        Duration = jCall.getInt("duration", 0),
                        TerminationCause = (CallTerminationCause)jCall.getInt("cause", 0),
                        CallTime = jCall.GetDateTime("start"),
                        FormattedTime = jCall.GetDateTime("start").HistoryTimeExpanded()
                    });
                }
            
                return true;
            }
            return false;


        }
    }
}
