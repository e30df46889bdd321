using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;

namespace ZendeTo.Droid
{
    /// <summary>
    /// Keeps the app's process, and so its SIP phone (registered by BaseApp), alive in the background; started by MainActivityHookOld.
    /// The SIP phone reports registration and call status by the broadcasts PortMessageReceiver handles.
    /// </summary>
    [Service]
    public class SIPService : Service
    {
        public const string RegisterStatusAction = "PortSip.AndroidSample.Test.RegisterStatusChagnge";
        public const string CallStatusAction = "PortSip.AndroidSample.Test.CallStatusChagnge";

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            Logger.Log(LogLevel.Info, "SIPService: started, SIP registration " + DependencyService.Get<ISIPPhone>().getRegistrationStatus());
            return StartCommandResult.Sticky;
        }
    }
}
