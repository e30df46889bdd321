using System;
using System.Collections.Generic;
using Independentsoft.Sip;
using Independentsoft.Sip.Methods;

[assembly: Xamarin.Forms.Dependency(typeof(ZendeTo.SipNet))]

namespace ZendeTo
{
    public class SipNet : ISIPPhone
    {
		private static Independentsoft.Sip.SipClient client;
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
			SharedInstance = this;
		}

        public void answer()
		{
			Logger.Log(LogLevel.Info, "SipNet: Need to implement RejectCall");
		}

        public bool call(string phone, List<NameValueItem> headers)
        {
			Logger.Log(LogLevel.Info, "SipNet: Need to implement RejectCall");
            return true;
        }

        public string getRegistrationStatus()
		{
			Logger.Log(LogLevel.Info, "SipNet: Need to implement RejectCall");
            return "";
        }

        public void hangup()
		{
			Logger.Log(LogLevel.Info, "SipNet: Need to implement RejectCall");
        }

        public bool microphoneEnabled(bool request)
		{
			Logger.Log(LogLevel.Info, "SipNet: Need to implement RejectCall");
            return true;
        }

        public void mute(bool mt)
		{
			Logger.Log(LogLevel.Info, "SipNet: Need to implement RejectCall");
        }

        public bool PermissionGranted()
		{
			Logger.Log(LogLevel.Info, "SipNet: Need to implement RejectCall");
            return true;
        }

        public void register()
		{
			client = new SipClient(host, port, user, pass);
			logger = new Independentsoft.Sip.Logger();
			logger.WriteLog += new WriteLogEventHandler(OnWriteLog);
			client.Logger = logger;
			client.ReceiveRequest += new ReceiveRequestEventHandler(OnReceiveRequest);
			client.ReceiveResponse += new ReceiveResponseEventHandler(OnReceiveResponse);
			client.Connect();

			string sipuri = "sip:" + user + "@" + host;

			Register request = new Register();
			request.Uri = "sip:" + host;
			request.From = new ContactInfo(user, sipuri);
			request.To = new ContactInfo(user, sipuri);
			request.Expires = 3600;
			client.SendRequest(request);
        }

        public void rejectCall()
		{
			Logger.Log(LogLevel.Info, "SipNet: Need to implement RejectCall");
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
			Logger.Log(LogLevel.Info, "SipNet: Need to implement RejectCall");
        }

        public void unregister()
		{
			Logger.Log(LogLevel.Info, "SipNet: Need to implement RejectCall");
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
			bool granted = grantResults.Length > 0;
			foreach (var grant in grantResults)
			{
				if (grant != global::Android.Content.PM.Permission.Granted)
					granted = false;
			}
			Logger.Log(LogLevel.Info, "SipNet: SIP permissions " + (granted ? "granted" : "not granted"));
			var response = permissionResponse;
			permissionResponse = null;
			response(granted);
		}

		public void OnActivityResult(int requestCode, global::Android.App.Result resultCode, global::Android.Content.Intent data)
		{
			Logger.Log(LogLevel.Info, "SipNet: activity result " + requestCode + ", " + resultCode);
		}

		public void ReportBackgroundIncomingCall(string title)
		{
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

		private static void OnReceiveRequest(object sender, RequestEventArgs e)
		{
			Logger.Log(LogLevel.Info, "Received Request: ");
			Logger.Log(LogLevel.Info, e.Request.ToString());
			client.AcceptRequest(e.Request);
		}

		private static void OnReceiveResponse(object sender, ResponseEventArgs e)
		{
			Logger.Log(LogLevel.Info, "Received Response: ");
			Logger.Log(LogLevel.Info, e.Response.ToString());
		}

		private static void OnWriteLog(object sender, WriteLogEventArgs e)
		{
			Logger.Log(LogLevel.Info, "SIPNet Log: " + e.Log);
		}
    }
}
