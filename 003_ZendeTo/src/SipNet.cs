/*
 * Drives phone calls for the app over SIP on Android, with one static SIP client that register
 * creates and unregister drops, so register must succeed before call can work. A single call at a
 * time is tracked through callRequest plus the incoming and answered flags. The public methods
 * change that state under lock(this), and the client's request and response events take the same
 * lock. Results go back to the app in two ways: as broadcasts carrying the session id, or, for a
 * new incoming call, through BaseCallManager on the main thread.
 */
using System;
using System.Collections.Generic;
using Independentsoft.Sip;
using Independentsoft.Sip.Methods;

[assembly: Xamarin.Forms.Dependency(typeof(ZendeTo.SipNet))]

namespace ZendeTo
{
    public class SipNet : ISIPPhone
    {
		/// <summary>
		/// Shared by every instance. Null means there is no connection, so call refuses to dial and
		/// unregister does nothing.
		/// </summary>
		private static Independentsoft.Sip.SipClient client;
		/// <summary>
		/// Read only when register builds a new client, so a change through sipPort takes effect
		/// after the next unregister.
		/// </summary>
		private static int port = 19996;
		private static Independentsoft.Sip.Logger logger;
		private const int maxLocalPort = 10008;
		private string user = "YOUR_SIP_USER";
		private string pass = "YOUR_SIP_PASSWORD";
		private string host = "203.0.113.10";
		private ISIPPhoneDelegate sIPPhoneDelegate;
		private Xamarin.Forms.Maps.Position callerPosition;
		private string uuid = "";
		private long orderId;
		private int _CallPurpose;
		/// <summary>
		/// Counter behind sessionId. Each incoming INVITE and each StartCall takes the next value,
		/// so the first call gets 1 and the next gets 2.
		/// </summary>
		private static long lastSession;
		private long sessionId;
		/// <summary>
		/// The INVITE of the current call, whether sent or received. Non-null means a call is on.
		/// CallOver clears it.
		/// </summary>
		private Request callRequest;
		private bool incoming;
		private bool answered;
		/// <summary>
		/// Holds one of "Unregistered", "Registering", "Registered" or "Failed".
		/// </summary>
		private string registration = "Unregistered";
		
		public void setDelegate(ISIPPhoneDelegate iSIPPhoneDelegate)
		{
			sIPPhoneDelegate = iSIPPhoneDelegate;
		}
		
		public string username
		{
			set
			{
				user = value;
			}
		}
		
		public string password
		{
			set
			{
				pass = value;
			}
		}
		
		public string domain
		{
			set
			{
				host = value;
			}
		}
		
		public int CallPurpose
		{
			get { return _CallPurpose; }
		}
		
		public Xamarin.Forms.Maps.Position CallerPosition
		{
			get { return callerPosition; }
			set {callerPosition = value;}
		}
		
		public string Uuid
		{
			get { return uuid; }
			set {uuid = value;}
		}
		
		public long OrderId
		{
			get { return orderId; }
			set {orderId = value;}
		}
		
        public SipNet()
		{
			// SharedInstance points to the most recently built instance.
			SharedInstance = this;
		}

        public void answer()
		{
			lock (this)
			{
				// Acts only on an incoming call that is still ringing. Setting answered before
				// sending makes a repeated answer a no-op.
				if (callRequest == null || !incoming || answered)
					return;
				answered = true;
				client.SendResponse(callRequest, 200, "OK");
			}
		}

        public bool call(string phone, List<NameValueItem> headers)
        {
			lock (this)
			{
				if (client == null || callRequest != null)
				{
					Logger.Log(LogLevel.Warning, "SipNet: can't call " + phone + (client == null ? ", not registered" : ", a call is on"));
					return false;
				}
				Invite invite = new Invite();
				invite.Uri = "sip:" + phone + "@" + host;
				invite.From = new ContactInfo(user, "sip:" + user + "@" + host);
				invite.To = new ContactInfo(phone, "sip:" + phone + "@" + host);
				// Uses uuid, which StartCall sets from the call's UUID. Received(Response) matches
				// replies on this id.
				invite.CallID = uuid;
				// A null header list is treated as empty.
				foreach (NameValueItem header in headers ?? new List<NameValueItem>())
					invite.Headers[header.Name] = header.Value;
				// The call state is set before sending, so the reply handler, which waits on the
				// same lock, finds this INVITE.
				callRequest = invite;
				incoming = false;
				answered = false;
				client.SendRequest(invite);
			}
            return true;
        }

        public string getRegistrationStatus()
		{
            return registration;
        }

        public void hangup()
		{
			lock (this)
			{
				if (callRequest == null)
					return;
				// An incoming call not yet answered is declined with 603 instead. The lock is
				// re-entrant, so rejectCall can take it again.
				if (incoming && !answered)
				{
					rejectCall();
					return;
				}
				// An answered call ends with BYE, while an outgoing call still ringing is
				// withdrawn with CANCEL. The remote party is the original From on incoming calls
				// and the original To on outgoing ones.
				Request end = answered ? (Request)new Bye() : new Cancel();
				end.Uri = callRequest.Uri;
				end.From = new ContactInfo(user, "sip:" + user + "@" + host);
				end.To = incoming ? callRequest.From : callRequest.To;
				end.CallID = callRequest.CallID;
				// Safe to clear here because end has already copied what it needs from
				// callRequest.
				CallOver();
				client.SendRequest(end);
			}
        }

        public bool microphoneEnabled(bool request)
		{
			Logger.Log(LogLevel.Info, "SipNet: Need to implement RejectCall");
            return true;
        }

        public void mute(bool mt)
		{
			AudioManager().MicrophoneMute = mt;
        }

        public bool PermissionGranted()
		{
			Logger.Log(LogLevel.Info, "SipNet: Need to implement RejectCall");
            return true;
        }

        public void register()
		{
			// Does nothing until the username has been changed from its initial value.
			if (user == "YOUR_SIP_USER")
			{
				Logger.Log(LogLevel.Info, "SipNet: no SIP account yet");
				return;
			}
			// When the account has changed, the old client is dropped so a new one is built with
			// the new credentials. A change of host or password alone reuses the existing client.
			if (client != null && client.Username != user)
				unregister();
			if (client == null)
			{
				client = new SipClient(host, port, user, pass);
				logger = new Independentsoft.Sip.Logger();
				logger.WriteLog += new WriteLogEventHandler(OnWriteLog);
				client.Logger = logger;
				client.ReceiveRequest += new ReceiveRequestEventHandler(OnReceiveRequest);
				client.ReceiveResponse += new ReceiveResponseEventHandler(OnReceiveResponse);
				client.Connect();
			}
			// Not broadcast. The outcome arrives later when Received(Response) handles the
			// REGISTER reply.
			registration = "Registering";

			string sipuri = "sip:" + user + "@" + host;

			Register request = new Register();
			request.Uri = "sip:" + host;
			request.From = new ContactInfo(user, sipuri);
			request.To = new ContactInfo(user, sipuri);
			// Asks the server to keep the binding for 3600 seconds.
			request.Expires = 3600;
			client.SendRequest(request);
        }

        public void rejectCall()
		{
			lock (this)
			{
				if (callRequest == null || !incoming || answered)
					return;
				client.SendResponse(callRequest, 603, "Decline");
				CallOver();
			}
        }

        public void RequestPermissions()
		{
			Logger.Log(LogLevel.Info, "SipNet: Need to implement RejectCall");
        }

        public bool softphoneShouldbeEnabled()
		{
			Logger.Log(LogLevel.Info, "SipNet: Need to implement RejectCall");
            return true;
        }

        public void speaker(bool spkr)
		{
			AudioManager().SpeakerphoneOn = spkr;
        }

        public void unregister()
		{
			lock (this)
			{
				if (client == null)
					return;
				// Uses the client's own username rather than user, because register calls this
				// after user already holds the new account.
				string sipuri = "sip:" + client.Username + "@" + host;
				Register request = new Register();
				request.Uri = "sip:" + host;
				request.From = new ContactInfo(client.Username, sipuri);
				request.To = new ContactInfo(client.Username, sipuri);
				// In SIP, Expires 0 removes the binding. The client disconnects right after
				// sending, without waiting for the reply.
				request.Expires = 0;
				client.SendRequest(request);
				client.Disconnect();
				client = null;
			}
			// The assignment also sets registration, and the broadcast is sent after the lock is
			// released.
			Status(global::ZendeTo.Droid.SIPService.RegisterStatusAction, registration = "Unregistered");
        }

		static global::Android.Media.AudioManager AudioManager()
		{
			return (global::Android.Media.AudioManager)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.AudioService);
		}

		// Reported as SIPService's broadcasts, which PortMessageReceiver handles on the main thread.
		void Status(string action, string description)
		{
			global::Android.Content.Intent intent = new global::Android.Content.Intent(action);
			intent.PutExtra("Description", description);
			intent.PutExtra("SessionID", sessionId);
			global::Android.App.Application.Context.SendBroadcast(intent);
		}

		void CallStatus(string status)
		{
			// Any status other than "Ringing" or "Answered", such as "Ended" or "Failed", clears
			// the call and resets the audio before the broadcast.
			if (status != "Ringing" && status != "Answered")
				CallOver();
			Status(global::ZendeTo.Droid.SIPService.CallStatusAction, status);
		}

		// The call is over: the device's audio back to normal
		void CallOver()
		{
			callRequest = null;
			mute(false);
			speaker(false);
		}

		// The app's CallType for the extension the caller dialled (the relay's kinds).
		static int Purpose(string extension)
		{
			// Drops trailing digits before matching. For example, "od12" becomes "od" (Delivery),
			// "t5" becomes "t" (Taxi), and "x" or "" falls through to Call.
			string kind = extension.TrimEnd("0123456789".ToCharArray());
			if (kind == "t")
				return (int)CallType.Taxi;
			if (kind == "d" || kind == "o" || kind == "od" || kind == "op")
				return (int)CallType.Delivery;
			if (kind == "c" || kind == "h")
				return (int)CallType.Support;
			return (int)CallType.Call;
		}

		void Received(Request request)
		{
			// Computed before the switch, so a BYE or CANCEL is tied to the current call only when
			// its Call-ID matches.
			bool current = callRequest != null && request.CallID == callRequest.CallID;
			switch (request.Method)
			{
				case "INVITE":
					// Any new INVITE during a call gets 486, and the existing call is left
					// untouched.
					if (callRequest != null)
					{
						client.SendResponse(request, 486, "Busy Here");
						return;
					}
					callRequest = request;
					incoming = true;
					answered = false;
					sessionId = ++lastSession;
					uuid = request.CallID;
					string location;
					// X-Location is expected as "lat,lng" in invariant culture, so "12.5,-3.25"
					// gives (12.5, -3.25). A missing header, a wrong field count or an unparsable
					// number gives (0, 0).
					string[] latLng = (request.Headers.TryGetValue("X-Location", out location) ? location : "").Split(',');
					double lat, lng;
					callerPosition = latLng.Length == 2 && double.TryParse(latLng[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out lat)
						&& double.TryParse(latLng[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out lng) ? new Xamarin.Forms.Maps.Position(lat, lng) : new Xamarin.Forms.Maps.Position(0, 0);
					string header;
					// A missing or unparsable X-OrderId gives 0.
					orderId = request.Headers.TryGetValue("X-OrderId", out header) && long.TryParse(header, out orderId) ? orderId : 0;
					_CallPurpose = Purpose(request.To.DisplayName ?? "");
					client.SendResponse(request, 180, "Ringing");
					// Copies the values into locals so the main-thread callback sees this call's
					// data even if the fields change before it runs.
					long session = sessionId, order = orderId;
					string callId = uuid;
					int purpose = _CallPurpose;
					Xamarin.Forms.Maps.Position position = callerPosition;
					Xamarin.Forms.Device.BeginInvokeOnMainThread(() => BaseCallManager.IncomingSIPCall(session, position, callId, order, purpose));
					break;
				case "BYE":
				case "CANCEL":
					// Every BYE or CANCEL is answered. Only one that matches the current call ends
					// it.
					client.AcceptRequest(request);
					if (current)
						CallStatus("Ended");
					break;
				// Left unanswered, because in SIP an ACK gets no response.
				case "ACK":
					break;
				default:
					client.AcceptRequest(request);
					break;
			}
		}

		void Received(Response response)
		{
			if (response.Method == "REGISTER")
			{
				// Any REGISTER reply other than 200, for example 401, counts as "Failed".
				registration = response.StatusCode == 200 ? "Registered" : "Failed";
				Status(global::ZendeTo.Droid.SIPService.RegisterStatusAction, registration);
				return;
			}
			// Only replies to the current outgoing INVITE matter. Other replies, and anything
			// received during an incoming call, are dropped.
			if (callRequest == null || incoming || response.CallID != callRequest.CallID || response.Method != "INVITE")
				return;
			if (response.StatusCode == 180)
				CallStatus("Ringing");
			else if (response.StatusCode == 200)
			{
				// A 200 to an INVITE must be acknowledged, so the ACK reuses the INVITE's URI,
				// parties and Call-ID.
				Ack ack = new Ack();
				ack.Uri = callRequest.Uri;
				ack.From = callRequest.From;
				ack.To = callRequest.To;
				ack.CallID = callRequest.CallID;
				client.SendRequest(ack);
				answered = true;
				CallStatus("Answered");
			}
			else if (response.StatusCode >= 300)
				CallStatus("Failed");
		}

		public static SipNet SharedInstance;
		private SIPTransportType transport = SIPTransportType.UDP;
		private Action<bool> permissionResponse;
		private bool audioActive = false;

		public int sipPort
		{
			set { port = value; }
		}

		public void SetTransport(SIPTransportType type)
		{
			transport = type;
			Logger.Log(LogLevel.Info, "SipNet: transport " + type);
		}

		public void RequestPermission(Action<bool> Response)
		{
			if (ZendeTo.Droid.Permissions.PermissionGranted(PermissionCategories.SIP))
			{
				Response(true);
				return;
			}
			permissionResponse = Response;
			ZendeTo.Droid.Permissions.RequestPermissions(PermissionCategories.SIP);
		}

		// The answer to Permissions.RequestPermissions(SIP), which asks with the CameraAndPhotos request code.
		public void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
		{
			if (permissionResponse == null || requestCode != (int)PermissionCategories.CameraAndPhotos)
				return;
			// Granted only if there is at least one result and all of them are granted. An empty
			// result array counts as not granted.
			bool granted = grantResults.Length > 0;
			foreach (var grant in grantResults)
			{
				if (grant != global::Android.Content.PM.Permission.Granted)
					granted = false;
			}
			Logger.Log(LogLevel.Info, "SipNet: SIP permissions " + (granted ? "granted" : "not granted"));
			var response = permissionResponse;
			// Cleared before the callback runs, so a callback that asks again can store its new
			// callback.
			permissionResponse = null;
			response(granted);
		}

		public void OnActivityResult(int requestCode, global::Android.App.Result resultCode, global::Android.Content.Intent data)
		{
			Logger.Log(LogLevel.Info, "SipNet: activity result " + requestCode + ", " + resultCode);
		}

		public void ReportBackgroundIncomingCall(string title)
		{
			// Finds the call by uuid, which holds the Call-ID of the latest incoming INVITE.
			BaseActiveCall activeCall = BaseCallManager.FindCall(uuid);
			if (activeCall != null)
				Xamarin.Forms.DependencyService.Get<ICallKit>().ReportIncomingCall(title, activeCall);
			else
				Logger.Log(LogLevel.Info, "SipNet: no call to report for " + title);
		}

		public void StartAudio()
		{
			audioActive = true;
			Logger.Log(LogLevel.Info, "SipNet: call audio started");
		}

		public void StopAudio()
		{
			audioActive = false;
			Logger.Log(LogLevel.Info, "SipNet: call audio stopped");
		}

		public bool StartCall(BaseActiveCall call, List<NameValueItem> headers)
		{
			uuid = call.UUID;
			// The session id is written to both the call and this instance before dialing, so
			// broadcasts for this call carry it.
			call.SessionId = sessionId = ++lastSession;
			return this.call(call.Contact, headers);
		}

		public bool HangupCall(BaseActiveCall call)
		{
			hangup();
			return true;
		}

		public bool AnswerCall(BaseActiveCall call)
		{
			uuid = call.UUID;
			// Acts on the single current call, whatever call was passed in.
			answer();
			return true;
		}

		public bool RejectCall(BaseActiveCall call)
		{
			rejectCall();
			return true;
		}

		public bool HoldCall(BaseActiveCall call, bool hold)
		{
			Logger.Log(LogLevel.Info, "SipNet: hold is not supported, call " + call.UUID);
			return false;
		}

		public bool MuteCall(BaseActiveCall call, bool mute)
		{
			this.mute(mute);
			return true;
		}

		private void OnReceiveRequest(object sender, RequestEventArgs e)
		{
			Logger.Log(LogLevel.Info, "Received Request: ");
			Logger.Log(LogLevel.Info, e.Request.ToString());
			// The events arrive on the client's threads. The lock keeps them from interleaving
			// with the public methods that also lock this instance.
			lock (this)
				Received(e.Request);
		}

		private void OnReceiveResponse(object sender, ResponseEventArgs e)
		{
			Logger.Log(LogLevel.Info, "Received Response: ");
			Logger.Log(LogLevel.Info, e.Response.ToString());
			lock (this)
				Received(e.Response);
		}

		private static void OnWriteLog(object sender, WriteLogEventArgs e)
		{
			Logger.Log(LogLevel.Info, "SIPNet Log: " + e.Log);
		}
    }
}
