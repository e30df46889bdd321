/*
 * Holds one call's state and forwards each user action to the ISIPPhone service from
 * DependencyService, reporting the outcome through the completion callback. StartCall and EndCall
 * also keep BaseCallManager.Calls current: the call is removed when a start fails and on every
 * end. SendStatus broadcasts the status text over MessagingCenter. When told "Ended", it marks the
 * call as ended by SIP, and EndCall then skips its own hangup.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ZendeTo
{
    /// <summary>
    /// A call in progress or ringing, kept by BaseCallManager. Its actions go to the SIP phone (ISIPPhone);
    /// it is the sender of the "CallStatus" message the call pages listen to.
    /// </summary>
    public class BaseActiveCall
    {
        public string UUID;
        public string Contact;
        public bool Outgoing;
        public long SessionId;
        public List<NameValueItem> SipHeaders = new List<NameValueItem>();
        /// <summary>
        /// Set only by SendStatus("Ended"); while true, EndCall does not ask the SIP phone to hang
        /// up.
        /// </summary>
        public bool sipEnded = false;
        public bool systemEnded = false;
        public Position CallerPosition;
        public long OrderId;
        public int CallPurpose;
        public bool OnHold = false;
        public bool Muted = false;

        public BaseActiveCall(string uuid, string contact, bool outgoing = false)
        {
            UUID = uuid;
            Contact = contact;
            Outgoing = outgoing;
        }

        public void StartCall(Action<bool> completion, bool fromSystem)
        {
            Logger.Log(LogLevel.Info, "BaseActiveCall: StartCall " + Contact + (fromSystem ? " (system)" : ""));
            bool ok = DependencyService.Get<ISIPPhone>().StartCall(this, SipHeaders);
            if (!ok)
            {
                // A failed start is removed and announced as "Failed" before completion runs, so
                // pages see the status first.
                BaseCallManager.Calls.Remove(this);
                SendStatus("Failed");
            }
            completion(ok);
        }

        public void AnswerCall(Action<bool> completion)
        {
            Logger.Log(LogLevel.Info, "BaseActiveCall: AnswerCall " + UUID);
            completion(DependencyService.Get<ISIPPhone>().AnswerCall(this));
        }

        public void EndCall(Action<bool> completion, bool fromSystem)
        {
            Logger.Log(LogLevel.Info, "BaseActiveCall: EndCall " + UUID + (sipEnded ? " (ended by SIP)" : ""));
            bool ok = true;
            if (!sipEnded)
            {
                ok = DependencyService.Get<ISIPPhone>().HangupCall(this);
            }
            // Removal happens whatever HangupCall returned; ok only reaches completion.
            BaseCallManager.Calls.Remove(this);
            completion(ok);
        }

        public void HoldCall(bool hold, Action<bool> completion, bool fromSystem)
        {
            bool ok = DependencyService.Get<ISIPPhone>().HoldCall(this, hold);
            // OnHold and Muted change only when the SIP phone reports success, so they mirror its
            // last accepted request.
            if (ok)
                OnHold = hold;
            completion(ok);
        }

        public void MuteCall(bool mute)
        {
            if (DependencyService.Get<ISIPPhone>().MuteCall(this, mute))
                Muted = mute;
        }

        public void SetSpeakerPhone(bool speaker)
        {
            DependencyService.Get<ISIPPhone>().speaker(speaker);
        }

        // Tells the call pages how the call goes: "Ringing", "Answered", "Failed" or "Ended".
        public void SendStatus(string status)
        {
            Logger.Log(LogLevel.Info, "BaseActiveCall: " + UUID + " " + status);
            if (status == "Ended")
                sipEnded = true;
            // Subscribers filter on the sender type BaseActiveCall and the message name
            // "CallStatus".
            MessagingCenter.Send<BaseActiveCall, string>(this, "CallStatus", status);
        }
    }
}
