/*
 * When Firebase refreshes the instance-ID token, this service reads the new token, logs it and
 * registers it through AccountInfo.RegisterDevice.
 */
using Android.App;

using Firebase.Iid;
using Android.Content;
using Android.Util;

namespace ZendeTo.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class EzFirebaseIIDService : FirebaseInstanceIdService
    {
        const string TAG = "EzFirebaseIIDService";

        public override void OnCreate()
        {
            base.OnCreate();
        }

        public override void OnTokenRefresh()
        {
            // The callback passes no token, so the current one is read from the shared
            // FirebaseInstanceId instance.
            string refreshedToken = FirebaseInstanceId.Instance.Token;
            Logger.Log(LogLevel.Info, "Refreshed token: " + refreshedToken);
            SendRegistrationToServer(refreshedToken);
        }

        private void SendRegistrationToServer(string token)
        {
            ZendeTo.AccountInfo.RegisterDevice(token,1 );
        }
    }
}
