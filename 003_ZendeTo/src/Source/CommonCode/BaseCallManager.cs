/*
 * Keeps a static list of active calls and hands the platform work of starting, ending and holding
 * calls to the ICallKit service that DependencyService resolves. Outgoing calls get a fresh GUID
 * as their uuid. Incoming SIP calls are registered under the uuid and session id they arrive with,
 * then announced through MessagingCenter. Lookups scan the list linearly by uuid or by session id
 * and return null when nothing matches.
 */
using System;
using System.Collections.Generic;
using static ZendeTo.APICall;
using Xamarin.Forms;
using static ZendeTo.Constants;

namespace ZendeTo
{
	public class BaseCallManager
	{
		static public List<BaseActiveCall> Calls
		{
			get;
			set;
		} = new List<BaseActiveCall>();
		/// <summary>
		/// Returns the first call whose UUID equals the argument, or null. Every UUID it passes is
		/// logged, so the log grows with the size of Calls.
		/// </summary>
		static public BaseActiveCall FindCall(string uuid)
		{
			Logger.Log(LogLevel.Info, "Looking for uuid=" + uuid);
			foreach (BaseActiveCall c in Calls)
			{
				Logger.Log(LogLevel.Info, "Call uuid=" + c.UUID);
				if (c.UUID == uuid)
					return c;
			}
			Logger.Log(LogLevel.Info, "Call Not Found");

			return null;
		}

		/// <summary>
		/// Same linear scan as the uuid overload, matching on SessionId instead and returning null
		/// when no call matches.
		/// </summary>
		static public BaseActiveCall FindCall(long sessionId)
		{
			Logger.Log(LogLevel.Info, "Looking for Session Id=" + sessionId);
			foreach (BaseActiveCall c in Calls)
			{
				Logger.Log(LogLevel.Info, "Call ID=" + c.SessionId);
				if (c.SessionId == sessionId)
					return c;
			}
			Logger.Log(LogLevel.Info, "Call Not Found");
			return null;


		}

		/// <summary>
		/// The call is added to Calls before ICallKit.StartCall runs, so FindCall by its new GUID
		/// can already resolve it while the platform handles the start.
		/// </summary>
		static public BaseActiveCall StartCall(string contact, List<NameValueItem> sipHeaders)
		{
			BaseActiveCall call = new BaseActiveCall(Guid.NewGuid().ToString(), contact, true);
			call.SipHeaders = sipHeaders;
			Calls.Add(call);
			DependencyService.Get<ICallKit>().StartCall(call);
			return call;
		}

		static public void EndCall(BaseActiveCall call, bool fromSIP = false)
		{
			// sipEnded is set before ICallKit.EndCall is invoked, so the platform side can see
			// that the SIP layer ended the call.
			if (fromSIP)
				call.sipEnded = true;
			DependencyService.Get<ICallKit>().EndCall(call);
		}

		static public void PlaceCallOnHold(BaseActiveCall call)
		{
			DependencyService.Get<ICallKit>().PlaceCallOnHold(call);
		}
		static public void RemoveCallFromOnHold(BaseActiveCall call)
		{
			DependencyService.Get<ICallKit>().RemoveCallFromOnHold(call);
		}
		static public void EndCall(string uuid)
		{
			BaseActiveCall call = FindCall(uuid);
			if (call != null)
				EndCall(call);


		}


		/// <summary>
		/// The call is created with an empty contact. It is broadcast as the sender of the
		/// "IncomingCall" message, so subscribers must use that exact message name and the
		/// BaseActiveCall sender type.
		/// </summary>
		static public void IncomingSIPCall(long sessionId, Xamarin.Forms.Maps.Position callerPosition, string uuid, long orderId, int callPurpose)
		{
			BaseActiveCall c = new BaseActiveCall(uuid, "");
			c.SessionId = sessionId;
			c.CallerPosition = callerPosition;
			c.OrderId = orderId;
			c.CallPurpose = callPurpose;
			Calls.Add(c);
			Logger.Log(LogLevel.Info, "BaseCallManager(IncomingSIPCall): broadcasting incoming call");
			MessagingCenter.Send<BaseActiveCall>(c, "IncomingCall");

		}

	}
}
