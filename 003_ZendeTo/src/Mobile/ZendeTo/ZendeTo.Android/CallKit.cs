/*
 * Maps call-control requests from shared code onto BaseActiveCall objects and registers an Android
 * Telecom phone account for the app. Ending, holding, resuming and starting each forward to the
 * call's own method, passing a callback that does nothing and true as the last argument.
 * registerPhoneAccount stores the handle it builds in a field, and IsPhoneAccountConnected reads
 * that handle, so registration has to happen first.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Telecom;
using Android.Telephony;
using Android.Support.V4.Content;

using Java.Lang;
using Java.Util.Concurrent;

using Newtonsoft.Json;
using ZendeTo.Droid;

using static Android.Telecom.Connection;

[assembly: Xamarin.Forms.Dependency(typeof(ZendeTo.Droid.CallKit))]

namespace ZendeTo.Droid
{
    public class CallKit:ICallKit
    {
        static ComponentName COMPONENT_NAME;
        /// <summary>
        /// Set by registerPhoneAccount on Android 6.0 and later, and read by
        /// IsPhoneAccountConnected.
        /// </summary>
        PhoneAccountHandle phoneAccountHandle;
        public CallKit()
        {
        }

        public void EndCall(BaseActiveCall call)
        {
            // The flag is set before EndCall runs, so it is already true while the call ends.
            call.systemEnded = true;
            call.EndCall((bool successful) =>
            {
                //delegate for EndCall
            }, true);
        }

        /// <summary>
        /// Holding and resuming share HoldCall; its first argument chooses hold (true) or resume
        /// (false).
        /// </summary>
        public void PlaceCallOnHold(BaseActiveCall call)
        {
            call.HoldCall(true, (bool successful) =>
            {
            }, true);
        }

        public void RemoveCallFromOnHold(BaseActiveCall call)
        {
            call.HoldCall(false, (bool successful) =>
            {
            }, true);
        }

        public void ReportIncomingCall(string title,BaseActiveCall call)
        {
        }

        internal static void onSystemIncomingCallCreated(string uuid)
        {
        }

        internal static void onSystemIncomingCallStartFailed(string uuid)
        {
        }

        public void StartCall(BaseActiveCall call)
        {
            Logger.Log(LogLevel.Info, "CallKit: StartCall");

            call.StartCall((bool successful) => { return; }, true);
        }

        /// <summary>
        /// Looks up the call by uuid in BaseCallManager and starts it; the uuid must match a known
        /// call, because the result is used directly.
        /// </summary>
        public static void onSystemCallStarted(string uuid)
        {
            BaseActiveCall selectedCall = BaseCallManager.FindCall(uuid);
            selectedCall.StartCall((bool successful) => { return; }, true);
        }

        internal static void onSystemCallStartFailed(string uuid)
        {
        }

        /// <summary>
        /// Registers the app with TelecomManager. Nothing happens below Android 6.0. Android 9 and
        /// later get a self-managed account, and 6.0 to 8.1 get a call-provider account. Both kinds
        /// accept tel, sip and custom addresses.
        /// </summary>
        public void registerPhoneAccount(string id, Android.Net.Uri address, string name)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                return;
            }

            string customScheme = "custom";
            // The handle pairs the component with id and is kept for IsPhoneAccountConnected.
            phoneAccountHandle = new PhoneAccountHandle(COMPONENT_NAME, id);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
            {
                PhoneAccount.Builder selfManagedBuilder = new PhoneAccount.Builder(phoneAccountHandle, name)
                    .AddSupportedUriScheme("tel")
                    .AddSupportedUriScheme("sip")
                    .AddSupportedUriScheme(customScheme)
                    .SetAddress(address)
                    .SetCapabilities(PhoneAccount.CapabilitySelfManaged)
                    .SetShortDescription(name);
                PhoneAccount selfManagedAccount = selfManagedBuilder.Build();
                GetTelecomManager().RegisterPhoneAccount(selfManagedAccount);
                // Returning here stops the call-provider account below from also being registered.
                return;
            }

            PhoneAccount.Builder builder = new PhoneAccount.Builder(phoneAccountHandle, name)
                .AddSupportedUriScheme("tel")
                .AddSupportedUriScheme("sip")
                .AddSupportedUriScheme(customScheme)
                .SetAddress(address)
                .SetCapabilities(PhoneAccount.CapabilityCallProvider)
                .SetShortDescription(name);
            PhoneAccount account = builder.Build();
            GetTelecomManager().RegisterPhoneAccount(account);
        }

        /// <summary>
        /// Fetches the TelecomManager from the application context on each call.
        /// </summary>
        TelecomManager GetTelecomManager()
        {
            Context context = Application.Context;
            return (TelecomManager)context.GetSystemService(Context.TelecomService);
        }

        /// <summary>
        /// Opens the system screen where the user enables calling accounts; NewTask is needed
        /// because the activity is started from the application context, not from an activity.
        /// </summary>
        void AskUserToChangePhoneAccount()
        {
            Intent intent = new Intent("android.telecom.action.CHANGE_PHONE_ACCOUNTS");
            intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.SingleTop);
            Context context = Application.Context;
            context.StartActivity(intent);
        }

        /// <summary>
        /// Reports whether any call-capable account has the same component as the registered
        /// handle; the match is on component name, not account id. Returns false below Android 6.0
        /// or without READ_PHONE_STATE, which listing the accounts needs.
        /// </summary>
        bool IsPhoneAccountConnected()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                Context context = Application.Context;
                TelecomManager telecomManager = (TelecomManager)context.GetSystemService(Context.TelecomService);
                if (ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.ReadPhoneState) == Android.Content.PM.Permission.Granted)
                {
                    foreach (PhoneAccountHandle handle in telecomManager.CallCapablePhoneAccounts)
                    {
                        Logger.Log(LogLevel.Info, handle.ComponentName + "," + phoneAccountHandle.ComponentName);
                        if (handle.ComponentName.ToString() == phoneAccountHandle.ComponentName.ToString())
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    Logger.Log(LogLevel.Info, "Error: Read_Phone_state permission not granted");
                }
            }
            return false;
        }
    }
}
