/*
 * Exposes the Java class org.webrtc.apprtc.AppRTCAudioManager, its two nested enums and its
 * listener interface to managed code over JNI. Each managed member finds its Java field or method
 * through a shared JniPeerMembers table, keyed by a "name.signature" string, and wraps or unwraps
 * handles. An ownership flag on each wrap says whether the wrapper must free the reference. Calls
 * also run the other way: Java reaches each virtual member through a static n_ callback, whose
 * delegate a Get...Handler method builds once and caches, so a managed subclass can override the
 * Java behaviour. Start hands a listener to Java, and IAudioManagerEventsInvoker lets managed code
 * call a listener that exists only as a Java object.
 */
using System;
using Android.Runtime;
using Java.Interop;
using System.Collections.Generic;

namespace Org.Webrtc.Apprtc {
	// Metadata.xml XPath class reference: path="/api/package[@name='org.webrtc.apprtc']/class[@name='AppRTCAudioManager']"
	[global::Android.Runtime.Register ("org/webrtc/apprtc/AppRTCAudioManager", DoNotGenerateAcw=true)]
	public class AppRTCAudioManager : global::Java.Lang.Object {
		// Metadata.xml XPath class reference: path="/api/package[@name='org.webrtc.apprtc']/class[@name='AppRTCAudioManager']/interface[@name='AppRTCAudioManager.AudioManagerEvents']"
		[global::Android.Runtime.Register ("org/webrtc/apprtc/AppRTCAudioManager$AudioManagerEvents", "", "Org.Webrtc.Apprtc.AppRTCAudioManager/IAudioManagerEventsInvoker")]
		public interface IAudioManagerEvents : global::Android.Runtime.IJavaObject, global::System.IDisposable {

			// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc.apprtc']/class[@name='AppRTCAudioManager']/interface[@name='AppRTCAudioManager.AudioManagerEvents']/method[@name='onAudioDeviceChanged' and count(parameter)=2 and parameter[1][@type='org.webrtc.apprtc.AppRTCAudioManager.AudioDevice'] and parameter[2][@type='java.util.Set&lt;org.webrtc.apprtc.AppRTCAudioManager.AudioDevice&gt;']]"
			[global::Android.Runtime.Register ("onAudioDeviceChanged", "(Lorg/webrtc/apprtc/AppRTCAudioManager$AudioDevice;Ljava/util/Set;)V", "GetOnAudioDeviceChanged_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_Ljava_util_Set_Handler:Org.Webrtc.Apprtc.AppRTCAudioManager/IAudioManagerEventsInvoker, ValteRel.Android")]
			void OnAudioDeviceChanged (global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice p0, global::System.Collections.Generic.ICollection<global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice> p1);
		}

		/// <summary>
		/// Managed view of the Java enum AudioManagerState; DoNotGenerateAcw stops the build from
		/// creating a Java wrapper class for it, because the Java type already exists.
		/// </summary>
		[global::Android.Runtime.Register ("org/webrtc/apprtc/AppRTCAudioManager$AudioManagerState", DoNotGenerateAcw=true)]
		public sealed class AudioManagerState : global::Java.Lang.Enum {


			/// <summary>
			/// Each read fetches the Java static field again through _members; the key is the field
			/// name, a dot, then the field's JNI type descriptor.
			/// </summary>
			[Register ("PREINITIALIZED")]
			public static global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioManagerState Preinitialized {
				get {
					const string __id = "PREINITIALIZED.Lorg/webrtc/apprtc/AppRTCAudioManager$AudioManagerState;";
					var __v = _members.StaticFields.GetObjectValue (__id);
					// TransferLocalRef hands the local reference from the field read to the
					// wrapper, which becomes responsible for freeing it, so __v must not be
					// released separately.
					return global::Java.Lang.Object.GetObject<global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioManagerState> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Same lookup as Preinitialized, differing only in the field name inside the key
			/// string.
			/// </summary>
			[Register ("RUNNING")]
			public static global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioManagerState Running {
				get {
					const string __id = "RUNNING.Lorg/webrtc/apprtc/AppRTCAudioManager$AudioManagerState;";
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioManagerState> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			[Register ("UNINITIALIZED")]
			public static global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioManagerState Uninitialized {
				get {
					const string __id = "UNINITIALIZED.Lorg/webrtc/apprtc/AppRTCAudioManager$AudioManagerState;";
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioManagerState> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Raw JNI class handle for AudioManagerState, taken from the peer type that _members
			/// resolves.
			/// </summary>
			internal static IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			/// <summary>
			/// Points the base Java.Lang.Object machinery at this enum's member table, so lookups
			/// resolve against this class rather than java.lang.Enum.
			/// </summary>
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Together with ThresholdType, tells the runtime which Java class and managed type
			/// this wrapper binds directly.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Used when GetObject wraps an existing Java constant; transfer says whether the
			/// wrapper takes over the reference it is given.
			/// </summary>
			internal AudioManagerState (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Maps a constant name to its Java value, so ValueOf("RUNNING") yields the same Java
			/// constant that the Running property reads; new hides the inherited static of the same
			/// name.
			/// </summary>
			[Register ("valueOf", "(Ljava/lang/String;)Lorg/webrtc/apprtc/AppRTCAudioManager$AudioManagerState;", "")]
			public static new unsafe global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioManagerState ValueOf (string name)
			{
				// The name becomes a JNI local string reference that must stay alive for the call
				// and be freed afterwards.
				IntPtr native_name = JNIEnv.NewString (name);
				try {
					// Stack-allocated argument array with one slot, matching the single String
					// parameter in the signature.
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_name);
					// Java's valueOf throws IllegalArgumentException for a name that matches no
					// constant, and that exception surfaces here as a managed exception.
					var __rm = _members.StaticMethods.InvokeObjectMethod ("valueOf.(Ljava/lang/String;)Lorg/webrtc/apprtc/AppRTCAudioManager$AudioManagerState;", __args);
					return global::Java.Lang.Object.GetObject<global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioManagerState> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					// Runs even when valueOf throws, so the string reference is always released.
					JNIEnv.DeleteLocalRef (native_name);
				}
			}

			/// <summary>
			/// Returns every constant in Java declaration order, as Java's values() defines it;
			/// each call builds a new array.
			/// </summary>
			[Register ("values", "()[Lorg/webrtc/apprtc/AppRTCAudioManager$AudioManagerState;", "")]
			public static new unsafe global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioManagerState[] Values ()
			{
				// JNIEnv.GetArray turns the returned Java array into a managed array of
				// AudioManagerState wrappers and takes over the local reference to the Java array.
				return (global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioManagerState[]) JNIEnv.GetArray (_members.StaticMethods.InvokeObjectMethod ("values.()[Lorg/webrtc/apprtc/AppRTCAudioManager$AudioManagerState;", null).Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioManagerState));
			}

			/// <summary>
			/// Member table for the enum: it binds the JNI class name to this managed type and
			/// resolves the field and method keys used above.
			/// </summary>
			internal static readonly JniPeerMembers _members = new XAPeerMembers ("org/webrtc/apprtc/AppRTCAudioManager$AudioManagerState", typeof (AudioManagerState));
		}

		/// <summary>
		/// Managed view of the Java enum AudioDevice, built the same way as AudioManagerState:
		/// static properties for constants, plus ValueOf and Values.
		/// </summary>
		[global::Android.Runtime.Register ("org/webrtc/apprtc/AppRTCAudioManager$AudioDevice", DoNotGenerateAcw=true)]
		public sealed class AudioDevice : global::Java.Lang.Enum {


			/// <summary>
			/// Reads Java field BLUETOOTH afresh on every access; the other device properties
			/// follow the same steps with their own field names.
			/// </summary>
			[Register ("BLUETOOTH")]
			public static global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice Bluetooth {
				get {
					const string __id = "BLUETOOTH.Lorg/webrtc/apprtc/AppRTCAudioManager$AudioDevice;";
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			[Register ("EARPIECE")]
			public static global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice Earpiece {
				get {
					const string __id = "EARPIECE.Lorg/webrtc/apprtc/AppRTCAudioManager$AudioDevice;";
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			[Register ("NONE")]
			public static global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice None {
				get {
					const string __id = "NONE.Lorg/webrtc/apprtc/AppRTCAudioManager$AudioDevice;";
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			[Register ("SPEAKER_PHONE")]
			public static global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice SpeakerPhone {
				get {
					const string __id = "SPEAKER_PHONE.Lorg/webrtc/apprtc/AppRTCAudioManager$AudioDevice;";
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			[Register ("WIRED_HEADSET")]
			public static global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice WiredHeadset {
				get {
					const string __id = "WIRED_HEADSET.Lorg/webrtc/apprtc/AppRTCAudioManager$AudioDevice;";
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// JNI class handle for AudioDevice, resolved through this enum's own _members table.
			/// </summary>
			internal static IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Wrapping constructor used by GetObject for AudioDevice handles returned from Java.
			/// </summary>
			internal AudioDevice (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// For example, ValueOf("EARPIECE") returns the same Java constant that the Earpiece
			/// property reads, and an unknown name makes Java throw.
			/// </summary>
			[Register ("valueOf", "(Ljava/lang/String;)Lorg/webrtc/apprtc/AppRTCAudioManager$AudioDevice;", "")]
			public static new unsafe global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice ValueOf (string name)
			{
				// Temporary local string reference, freed in the finally block below whether or
				// not the call succeeds.
				IntPtr native_name = JNIEnv.NewString (name);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_name);
					var __rm = _members.StaticMethods.InvokeObjectMethod ("valueOf.(Ljava/lang/String;)Lorg/webrtc/apprtc/AppRTCAudioManager$AudioDevice;", __args);
					return global::Java.Lang.Object.GetObject<global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					JNIEnv.DeleteLocalRef (native_name);
				}
			}

			/// <summary>
			/// Every AudioDevice constant in Java declaration order, in a new managed array on each
			/// call.
			/// </summary>
			[Register ("values", "()[Lorg/webrtc/apprtc/AppRTCAudioManager$AudioDevice;", "")]
			public static new unsafe global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice[] Values ()
			{
				return (global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice[]) JNIEnv.GetArray (_members.StaticMethods.InvokeObjectMethod ("values.()[Lorg/webrtc/apprtc/AppRTCAudioManager$AudioDevice;", null).Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice));
			}

			/// <summary>
			/// Member table for AudioDevice, separate from the one used by AudioManagerState and by
			/// the outer class.
			/// </summary>
			internal static readonly JniPeerMembers _members = new XAPeerMembers ("org/webrtc/apprtc/AppRTCAudioManager$AudioDevice", typeof (AudioDevice));
		}

		/// <summary>
		/// Member table for the outer class; every instance and static call below resolves its Java
		/// method through it using the "name.signature" key.
		/// </summary>
		internal static readonly JniPeerMembers _members = new XAPeerMembers ("org/webrtc/apprtc/AppRTCAudioManager", typeof (AppRTCAudioManager));

		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType name the exact Java class and managed type of this
		/// binding. For an instance whose type differs, such as a managed subclass, the runtime
		/// calls the Java method non-virtually, so an override that calls base is not re-entered.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Protected, so only GetObject and managed subclasses wrap a Java instance; Create is the
		/// public way to get one.
		/// </summary>
		protected AppRTCAudioManager (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Cached delegate for the Java-to-managed getAudioDevices callback; the static field keeps
		/// it reachable for as long as Java may call it.
		/// </summary>
		static Delegate cb_getAudioDevices;

		/// <summary>
		/// Java calls this when getAudioDevices runs on an object whose peer is a managed subclass.
		/// It borrows the instance reference without taking ownership, reads the virtual
		/// AudioDevices property so any override runs, and returns a new local Java Set reference
		/// for Java to own.
		/// </summary>
		static IntPtr n_GetAudioDevices (IntPtr jnienv, IntPtr native__this)
		{
			AppRTCAudioManager __this = global::Java.Lang.Object.GetObject<AppRTCAudioManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JavaSet<AppRTCAudioManager.AudioDevice>.ToLocalJniHandle (__this.AudioDevices);
		}

		/// <summary>
		/// The runtime finds this method by the name given in the Register attribute on
		/// AudioDevices; it builds the delegate on first request and reuses it afterwards.
		/// </summary>
		static Delegate GetGetAudioDevicesHandler ()
		{
			// JNINativeWrapper.CreateDelegate wraps the callback so a managed exception is passed
			// back to Java instead of crossing the native boundary unhandled.
			if (cb_getAudioDevices == null)
				cb_getAudioDevices = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetAudioDevices);
			return cb_getAudioDevices;
		}

		/// <summary>
		/// Asks Java for the set of available devices on every access; the result is a JavaSet
		/// wrapping the Java set.
		/// </summary>
		public virtual unsafe global::System.Collections.Generic.ICollection<global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice> AudioDevices {
			// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc.apprtc']/class[@name='AppRTCAudioManager']/method[@name='getAudioDevices' and count(parameter)=0]"
			[Register ("getAudioDevices", "()Ljava/util/Set;", "GetGetAudioDevicesHandler")]
			get {
				const string __id = "getAudioDevices.()Ljava/util/Set;";
				try {
					// Dispatches through Java virtually for a plain wrapper and non-virtually for
					// a managed subclass, as the threshold members decide.
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					// TransferLocalRef gives the returned local reference to the JavaSet wrapper,
					// which then owns it.
					return JavaSet<AppRTCAudioManager.AudioDevice>.FromJniHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		/// <summary>
		/// Cached delegate for the isAMStart callback, kept for the same reason as
		/// cb_getAudioDevices.
		/// </summary>
		static Delegate cb_isAMStart;

		/// <summary>
		/// A boolean callback returns the value directly, so no JNI reference is created or
		/// released.
		/// </summary>
		static bool n_IsAMStart (IntPtr jnienv, IntPtr native__this)
		{
			AppRTCAudioManager __this = global::Java.Lang.Object.GetObject<AppRTCAudioManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.IsAMStart;
		}

		static Delegate GetIsAMStartHandler ()
		{
			if (cb_isAMStart == null)
				cb_isAMStart = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsAMStart);
			return cb_isAMStart;
		}

		/// <summary>
		/// Boolean read from Java on every access through the "()Z" signature, which takes no
		/// arguments and returns a boolean.
		/// </summary>
		public virtual unsafe bool IsAMStart {
			// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc.apprtc']/class[@name='AppRTCAudioManager']/method[@name='isAMStart' and count(parameter)=0]"
			[Register ("isAMStart", "()Z", "GetIsAMStartHandler")]
			get {
				const string __id = "isAMStart.()Z";
				try {
					var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
					return __rm;
				} finally {
				}
			}
		}

		/// <summary>
		/// Cached delegate for the getSelectedAudioDevice callback.
		/// </summary>
		static Delegate cb_getSelectedAudioDevice;

		static IntPtr n_GetSelectedAudioDevice (IntPtr jnienv, IntPtr native__this)
		{
			AppRTCAudioManager __this = global::Java.Lang.Object.GetObject<AppRTCAudioManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Converts the managed AudioDevice from the virtual property into a local reference
			// that Java takes over as the return value.
			return JNIEnv.ToLocalJniHandle (__this.SelectedAudioDevice);
		}

		static Delegate GetGetSelectedAudioDeviceHandler ()
		{
			if (cb_getSelectedAudioDevice == null)
				cb_getSelectedAudioDevice = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetSelectedAudioDevice);
			return cb_getSelectedAudioDevice;
		}

		/// <summary>
		/// Reads the selected device from Java on every access; the Java enum value comes back as
		/// an AudioDevice wrapper that owns the returned reference.
		/// </summary>
		public virtual unsafe global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice SelectedAudioDevice {
			// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc.apprtc']/class[@name='AppRTCAudioManager']/method[@name='getSelectedAudioDevice' and count(parameter)=0]"
			[Register ("getSelectedAudioDevice", "()Lorg/webrtc/apprtc/AppRTCAudioManager$AudioDevice;", "GetGetSelectedAudioDeviceHandler")]
			get {
				const string __id = "getSelectedAudioDevice.()Lorg/webrtc/apprtc/AppRTCAudioManager$AudioDevice;";
				try {
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					return global::Java.Lang.Object.GetObject<global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc.apprtc']/class[@name='AppRTCAudioManager']/method[@name='create' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
		[Register ("create", "(Landroid/content/Context;)Lorg/webrtc/apprtc/AppRTCAudioManager;", "")]
		public static unsafe global::Org.Webrtc.Apprtc.AppRTCAudioManager Create (global::Android.Content.Context context)
		{
			// Static factory; no public constructor takes a Context, so instances come from here
			// or from Java.
			const string __id = "create.(Landroid/content/Context;)Lorg/webrtc/apprtc/AppRTCAudioManager;";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null context is sent to Java as a JNI null reference; a non-null one passes its
			// existing handle without a new reference.
			__args [0] = new JniArgumentValue ((context == null) ? IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
			var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
			// The new Java object gets a managed peer that takes ownership of the returned local
			// reference.
			return global::Java.Lang.Object.GetObject<global::Org.Webrtc.Apprtc.AppRTCAudioManager> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// Cached delegate for the selectAudioDevice callback.
		/// </summary>
		static Delegate cb_selectAudioDevice_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_;

		/// <summary>
		/// Java calls this when selectAudioDevice runs on a managed subclass. Both handles are
		/// borrowed, so DoNotTransfer leaves their release to JNI, and the virtual call lets an
		/// override decide the boolean sent back.
		/// </summary>
		static bool n_SelectAudioDevice_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_ (IntPtr jnienv, IntPtr native__this, IntPtr native_device)
		{
			AppRTCAudioManager __this = global::Java.Lang.Object.GetObject<AppRTCAudioManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice device = global::Java.Lang.Object.GetObject<global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice> (native_device, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.SelectAudioDevice (device);
			return __ret;
		}

		static Delegate GetSelectAudioDevice_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_Handler ()
		{
			if (cb_selectAudioDevice_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_ == null)
				cb_selectAudioDevice_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_SelectAudioDevice_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_);
			return cb_selectAudioDevice_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc.apprtc']/class[@name='AppRTCAudioManager']/method[@name='selectAudioDevice' and count(parameter)=1 and parameter[1][@type='org.webrtc.apprtc.AppRTCAudioManager.AudioDevice']]"
		[Register ("selectAudioDevice", "(Lorg/webrtc/apprtc/AppRTCAudioManager$AudioDevice;)Z", "GetSelectAudioDevice_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_Handler")]
		public virtual unsafe bool SelectAudioDevice (global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice device)
		{
			// The signature means one AudioDevice argument and a boolean result.
			const string __id = "selectAudioDevice.(Lorg/webrtc/apprtc/AppRTCAudioManager$AudioDevice;)Z";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null device becomes a JNI null argument; a non-null one passes the Java handle of
			// the enum constant.
			__args [0] = new JniArgumentValue ((device == null) ? IntPtr.Zero : ((global::Java.Lang.Object) device).Handle);
			// The boolean comes straight from the Java method; this code gives true or false no
			// meaning of its own.
			var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
			return __rm;
		}

		/// <summary>
		/// Cached delegate for the setDefaultAudioDevice callback.
		/// </summary>
		static Delegate cb_setDefaultAudioDevice_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_;

		/// <summary>
		/// Same path as the selectAudioDevice callback: borrowed handles, a virtual call, and the
		/// boolean result returned to Java.
		/// </summary>
		static bool n_SetDefaultAudioDevice_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_ (IntPtr jnienv, IntPtr native__this, IntPtr native_defaultDevice)
		{
			AppRTCAudioManager __this = global::Java.Lang.Object.GetObject<AppRTCAudioManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice defaultDevice = global::Java.Lang.Object.GetObject<global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice> (native_defaultDevice, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.SetDefaultAudioDevice (defaultDevice);
			return __ret;
		}

		static Delegate GetSetDefaultAudioDevice_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_Handler ()
		{
			if (cb_setDefaultAudioDevice_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_ == null)
				cb_setDefaultAudioDevice_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_SetDefaultAudioDevice_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_);
			return cb_setDefaultAudioDevice_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc.apprtc']/class[@name='AppRTCAudioManager']/method[@name='setDefaultAudioDevice' and count(parameter)=1 and parameter[1][@type='org.webrtc.apprtc.AppRTCAudioManager.AudioDevice']]"
		[Register ("setDefaultAudioDevice", "(Lorg/webrtc/apprtc/AppRTCAudioManager$AudioDevice;)Z", "GetSetDefaultAudioDevice_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_Handler")]
		public virtual unsafe bool SetDefaultAudioDevice (global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice defaultDevice)
		{
			const string __id = "setDefaultAudioDevice.(Lorg/webrtc/apprtc/AppRTCAudioManager$AudioDevice;)Z";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// Null is sent as a JNI null, as in SelectAudioDevice.
			__args [0] = new JniArgumentValue ((defaultDevice == null) ? IntPtr.Zero : ((global::Java.Lang.Object) defaultDevice).Handle);
			var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
			return __rm;
		}

		/// <summary>
		/// Cached delegate for the start callback.
		/// </summary>
		static Delegate cb_start_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioManagerEvents_;

		/// <summary>
		/// Java-side start on a managed subclass lands here. The listener handle is wrapped as
		/// IAudioManagerEvents, which gives an IAudioManagerEventsInvoker for a plain Java listener
		/// because the interface's Register attribute names that type.
		/// </summary>
		static void n_Start_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioManagerEvents_ (IntPtr jnienv, IntPtr native__this, IntPtr native_audioManagerEvents)
		{
			AppRTCAudioManager __this = global::Java.Lang.Object.GetObject<AppRTCAudioManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Org.Webrtc.Apprtc.AppRTCAudioManager.IAudioManagerEvents audioManagerEvents = global::Java.Lang.Object.GetObject<global::Org.Webrtc.Apprtc.AppRTCAudioManager.IAudioManagerEvents> (native_audioManagerEvents, JniHandleOwnership.DoNotTransfer);
			__this.Start (audioManagerEvents);
		}

		static Delegate GetStart_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioManagerEvents_Handler ()
		{
			if (cb_start_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioManagerEvents_ == null)
				cb_start_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioManagerEvents_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_Start_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioManagerEvents_);
			return cb_start_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioManagerEvents_;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc.apprtc']/class[@name='AppRTCAudioManager']/method[@name='start' and count(parameter)=1 and parameter[1][@type='org.webrtc.apprtc.AppRTCAudioManager.AudioManagerEvents']]"
		[Register ("start", "(Lorg/webrtc/apprtc/AppRTCAudioManager$AudioManagerEvents;)V", "GetStart_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioManagerEvents_Handler")]
		public virtual unsafe void Start (global::Org.Webrtc.Apprtc.AppRTCAudioManager.IAudioManagerEvents audioManagerEvents)
		{
			const string __id = "start.(Lorg/webrtc/apprtc/AppRTCAudioManager$AudioManagerEvents;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// The cast to Java.Lang.Object means an IAudioManagerEvents implementation must derive
			// from Java.Lang.Object, or this line throws InvalidCastException; a null listener is
			// sent as a JNI null.
			__args [0] = new JniArgumentValue ((audioManagerEvents == null) ? IntPtr.Zero : ((global::Java.Lang.Object) audioManagerEvents).Handle);
			// Void call; an exception thrown by the Java start method surfaces here as a managed
			// exception.
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

		/// <summary>
		/// Cached delegate for the stop callback.
		/// </summary>
		static Delegate cb_stop;

		/// <summary>
		/// Java-to-managed entry for stop; it borrows the instance reference and runs the virtual
		/// Stop so an override is honoured.
		/// </summary>
		static void n_Stop (IntPtr jnienv, IntPtr native__this)
		{
			AppRTCAudioManager __this = global::Java.Lang.Object.GetObject<AppRTCAudioManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Stop ();
		}

		static Delegate GetStopHandler ()
		{
			if (cb_stop == null)
				cb_stop = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Stop);
			return cb_stop;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc.apprtc']/class[@name='AppRTCAudioManager']/method[@name='stop' and count(parameter)=0]"
		[Register ("stop", "()V", "GetStopHandler")]
		public virtual unsafe void Stop ()
		{
			const string __id = "stop.()V";
			try {
				// No arguments are passed, so null stands in for the argument array.
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
			} finally {
			}
		}

		/// <summary>
		/// Cached delegate for the updateAudioDeviceState callback.
		/// </summary>
		static Delegate cb_updateAudioDeviceState;

		/// <summary>
		/// Java-to-managed entry for updateAudioDeviceState, following the same steps as n_Stop.
		/// </summary>
		static void n_UpdateAudioDeviceState (IntPtr jnienv, IntPtr native__this)
		{
			AppRTCAudioManager __this = global::Java.Lang.Object.GetObject<AppRTCAudioManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.UpdateAudioDeviceState ();
		}

		static Delegate GetUpdateAudioDeviceStateHandler ()
		{
			if (cb_updateAudioDeviceState == null)
				cb_updateAudioDeviceState = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_UpdateAudioDeviceState);
			return cb_updateAudioDeviceState;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc.apprtc']/class[@name='AppRTCAudioManager']/method[@name='updateAudioDeviceState' and count(parameter)=0]"
		[Register ("updateAudioDeviceState", "()V", "GetUpdateAudioDeviceStateHandler")]
		public virtual unsafe void UpdateAudioDeviceState ()
		{
			const string __id = "updateAudioDeviceState.()V";
			try {
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
			} finally {
			}
		}

		/// <summary>
		/// Wraps a Java object that implements AudioManagerEvents but has no managed peer, so
		/// managed code can call OnAudioDeviceChanged on it; the runtime builds one when such a
		/// handle is requested as IAudioManagerEvents.
		/// </summary>
		[global::Android.Runtime.Register ("org/webrtc/apprtc/AppRTCAudioManager$AudioManagerEvents", DoNotGenerateAcw=true)]
		internal class IAudioManagerEventsInvoker : global::Java.Lang.Object, IAudioManagerEvents {

			/// <summary>
			/// Member table for the Java interface itself; java_class_ref below uses it for the
			/// instance check in Validate.
			/// </summary>
			internal static readonly JniPeerMembers _members = new JniPeerMembers ("org/webrtc/apprtc/AppRTCAudioManager$AudioManagerEvents", typeof (IAudioManagerEventsInvoker));

			/// <summary>
			/// Global reference to the wrapped object's own Java class, set in the constructor and
			/// freed in Dispose; the method ID is resolved against it.
			/// </summary>
			IntPtr class_ref;

			static IntPtr java_class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Reports the object's concrete runtime class rather than the interface class.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Goes through the runtime's peer lookup, so a handle that already has a registered
			/// peer returns that peer.
			/// </summary>
			public static IAudioManagerEvents GetObject (IntPtr handle, JniHandleOwnership transfer)
			{
				return global::Java.Lang.Object.GetObject<IAudioManagerEvents> (handle, transfer);
			}

			/// <summary>
			/// Rejects a Java object that does not implement the interface before any wrapper owns
			/// its handle.
			/// </summary>
			static IntPtr Validate (IntPtr handle)
			{
				// The error message names the object's real Java class beside the interface name,
				// which shows what kind of object was passed.
				if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
					throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
							JNIEnv.GetClassNameFromInstance (handle), "org.webrtc.apprtc.AppRTCAudioManager.AudioManagerEvents"));
				return handle;
			}

			/// <summary>
			/// Frees the global class reference first, then lets the base class release the object
			/// handle.
			/// </summary>
			protected override void Dispose (bool disposing)
			{
				if (this.class_ref != IntPtr.Zero)
					JNIEnv.DeleteGlobalRef (this.class_ref);
				// Zeroing the field makes a second Dispose skip DeleteGlobalRef, so the global
				// reference is freed only once.
				this.class_ref = IntPtr.Zero;
				base.Dispose (disposing);
			}

			/// <summary>
			/// Validate runs as the base constructor argument, so the type check happens before
			/// base stores the handle with the given ownership.
			/// </summary>
			public IAudioManagerEventsInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
			{
				// GetObjectClass returns a local reference, valid only until the current JNI frame
				// returns, so it is promoted to a global reference and the local one is deleted at
				// once.
				IntPtr local_ref = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
				this.class_ref = JNIEnv.NewGlobalRef (local_ref);
				JNIEnv.DeleteLocalRef (local_ref);
			}

			/// <summary>
			/// Cached delegate for Java calls into a managed listener on this interface.
			/// </summary>
			static Delegate cb_onAudioDeviceChanged_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_Ljava_util_Set_;
#pragma warning disable 0169
			/// <summary>
			/// Found by name through the third argument of the interface's Register attribute on
			/// OnAudioDeviceChanged; no managed code calls it directly.
			/// </summary>
			static Delegate GetOnAudioDeviceChanged_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_Ljava_util_Set_Handler ()
			{
				if (cb_onAudioDeviceChanged_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_Ljava_util_Set_ == null)
					cb_onAudioDeviceChanged_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_Ljava_util_Set_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_OnAudioDeviceChanged_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_Ljava_util_Set_);
				return cb_onAudioDeviceChanged_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_Ljava_util_Set_;
			}

			/// <summary>
			/// Java-to-managed entry for onAudioDeviceChanged. All three handles are borrowed from
			/// the JNI call, so each is wrapped with DoNotTransfer, and the set is exposed as a
			/// JavaSet view.
			/// </summary>
			static void n_OnAudioDeviceChanged_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_Ljava_util_Set_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
			{
				global::Org.Webrtc.Apprtc.AppRTCAudioManager.IAudioManagerEvents __this = global::Java.Lang.Object.GetObject<global::Org.Webrtc.Apprtc.AppRTCAudioManager.IAudioManagerEvents> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice p0 = global::Java.Lang.Object.GetObject<global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice> (native_p0, JniHandleOwnership.DoNotTransfer);
				global::System.Collections.Generic.ICollection<global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice> p1 = global::Android.Runtime.JavaSet<global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice>.FromJniHandle (native_p1, JniHandleOwnership.DoNotTransfer);
				__this.OnAudioDeviceChanged (p0, p1);
			}
#pragma warning restore 0169

			/// <summary>
			/// Method ID for onAudioDeviceChanged, looked up lazily against class_ref and kept per
			/// instance; IntPtr.Zero means it is not yet resolved.
			/// </summary>
			IntPtr id_onAudioDeviceChanged_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_Ljava_util_Set_;
			public unsafe void OnAudioDeviceChanged (global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice p0, global::System.Collections.Generic.ICollection<global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice> p1)
			{
				// Resolving against the object's own class means repeated calls on one instance
				// reuse the ID, while each new invoker looks it up once.
				if (id_onAudioDeviceChanged_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_Ljava_util_Set_ == IntPtr.Zero)
					id_onAudioDeviceChanged_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_Ljava_util_Set_ = JNIEnv.GetMethodID (class_ref, "onAudioDeviceChanged", "(Lorg/webrtc/apprtc/AppRTCAudioManager$AudioDevice;Ljava/util/Set;)V");
				// The managed collection becomes a Java Set local reference owned by this method,
				// which must free it after the call.
				IntPtr native_p1 = JavaSet<global::Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice>.ToLocalJniHandle (p1);
				JValue* __args = stackalloc JValue [2];
				// A null device becomes a JNI null; a non-null one passes its existing handle,
				// which this method does not own and does not delete.
				__args [0] = new JValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				__args [1] = new JValue (native_p1);
				// CallVoidMethod dispatches virtually on the Java object, so the listener's own
				// Java implementation runs.
				JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onAudioDeviceChanged_Lorg_webrtc_apprtc_AppRTCAudioManager_AudioDevice_Ljava_util_Set_, __args);
				// Frees the temporary set reference from ToLocalJniHandle; p0's handle is left
				// alone because it belongs to its wrapper.
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}
	}
}
