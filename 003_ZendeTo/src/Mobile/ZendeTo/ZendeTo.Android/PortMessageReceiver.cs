using Android.Content;

namespace ZendeTo.Droid
{
    /// <summary>
    /// Receives the SIP phone's broadcasts (registered by MainActivityHookOld): registration status is logged,
    /// call status ("Ringing", "Answered", "Failed", "Ended") goes to the call's pages as "CallStatus".
    /// </summary>
    public class PortMessageReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            string status = intent.GetStringExtra("Description") ?? "";
            if (intent.Action == SIPService.RegisterStatusAction)
            {
                Logger.Log(LogLevel.Info, "SIP registration: " + status);
            }
            else if (intent.Action == SIPService.CallStatusAction)
            {
                long sessionId = intent.GetLongExtra("SessionID", 0);
                BaseActiveCall call = BaseCallManager.FindCall(sessionId);
                if (call != null)
                {
                    call.SendStatus(status);
                }
                else
                {
                    Logger.Log(LogLevel.Warning, "SIP call status for unknown session " + sessionId + ": " + status);
                }
            }
        }
    }
}
