/*
 * Exposes the Java class org.webrtc.MediaCodecVideoEncoder and its nested Java types to managed
 * code by forwarding each call, property read and field write through JNI. Each bound type keeps
 * one static JniPeerMembers table keyed by its Java class name. Each member finds its Java
 * counterpart in that table by a "name.signature" string before invoking it. Java objects coming
 * back are wrapped with GetObject, and local JNI references made for arguments are freed in
 * finally blocks once the call returns. The three enum wrappers read their constants from Java
 * static fields, EncoderProperties and OutputBufferInfo read and write Java instance fields, and
 * the invoker class connects Java and managed implementations of the error callback in both
 * directions.
 */
using System;
using System.Text;
using Android.Runtime;
using Java.Interop;

namespace Org.Webrtc {
	// Metadata.xml XPath class reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder']"
	[global::Android.Runtime.Register ("org/webrtc/MediaCodecVideoEncoder", DoNotGenerateAcw=true)]
	public class MediaCodecVideoEncoder : global::Java.Lang.Object {

		/// <summary>
		/// Hands the base class this type's member table, so inherited JNI lookups resolve against
		/// org/webrtc/MediaCodecVideoEncoder rather than a base Java class.
		/// </summary>
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Reports the JNI class handle of org/webrtc/MediaCodecVideoEncoder to the base class's
		/// threshold checks; it comes from the same _members table as every other lookup here.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Managed type paired with ThresholdClass; _members records it as
		/// typeof(MediaCodecVideoEncoder).
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps a Java object that already exists. The transfer value decides whether the wrapper
		/// takes over javaReference or leaves it with the caller.
		/// </summary>
		protected MediaCodecVideoEncoder (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}


		/// <summary>
		/// Single member table for the outer class, built once during type initialisation. Every
		/// static method below resolves its Java method through it, so the class name here must
		/// match the Register attribute on the class.
		/// </summary>
		static readonly JniPeerMembers _members =  new XAPeerMembers ("org/webrtc/MediaCodecVideoEncoder", typeof (MediaCodecVideoEncoder));


		/// <summary>
		/// Raw JNI class handle for org/webrtc/MediaCodecVideoEncoder, read from the same table
		/// that ThresholdClass uses.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder']/constructor[@name='MediaCodecVideoEncoder' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe MediaCodecVideoEncoder () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle that is already set means this object is bound to a Java instance, so
			// creating a second Java object is skipped.
			if (Handle != IntPtr.Zero)
				return;




			// Creation runs in three steps in this order. StartCreateInstance makes the Java
			// object for signature ()V (no arguments, void result). SetHandle binds it with
			// TransferLocalRef, so the wrapper owns and frees that local reference.
			// FinishCreateInstance then completes construction against the now-bound peer.
			var __id = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__id.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder']/method[@name='isH264HighProfileHwSupported' and count(parameter)=0]"
		public static unsafe bool IsH264HighProfileHwSupported {
			// Each read calls the Java static method isH264HighProfileHwSupported again through
			// JNI. The answer is not cached, so every read crosses into Java. Signature ()Z means
			// no arguments and a boolean result.
			[Register ("isH264HighProfileHwSupported", "()Z", "GetIsH264HighProfileHwSupportedHandler")]
			get {
				// The id joins the method name and the signature with a dot, which is how the
				// member table finds the Java method. The null argument stands for an empty
				// argument list.
				return _members.StaticMethods.InvokeBooleanMethod ("isH264HighProfileHwSupported.()Z", null);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder']/method[@name='isH264HwSupported' and count(parameter)=0]"
		public static unsafe bool IsH264HwSupported {
			// Same pattern as IsH264HighProfileHwSupported: Java isH264HwSupported is called each
			// time the property is read.
			[Register ("isH264HwSupported", "()Z", "GetIsH264HwSupportedHandler")]
			get {
				return _members.StaticMethods.InvokeBooleanMethod ("isH264HwSupported.()Z", null);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder']/method[@name='isH264HwSupportedUsingTextures' and count(parameter)=0]"
		public static unsafe bool IsH264HwSupportedUsingTextures {
			// Calls Java isH264HwSupportedUsingTextures on every read. The result is whatever the
			// Java side returns at that moment.
			[Register ("isH264HwSupportedUsingTextures", "()Z", "GetIsH264HwSupportedUsingTexturesHandler")]
			get {
				return _members.StaticMethods.InvokeBooleanMethod ("isH264HwSupportedUsingTextures.()Z", null);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder']/method[@name='isVp8HwSupported' and count(parameter)=0]"
		public static unsafe bool IsVp8HwSupported {
			// Calls Java isVp8HwSupported on every read, with no managed caching.
			[Register ("isVp8HwSupported", "()Z", "GetIsVp8HwSupportedHandler")]
			get {
				return _members.StaticMethods.InvokeBooleanMethod ("isVp8HwSupported.()Z", null);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder']/method[@name='isVp8HwSupportedUsingTextures' and count(parameter)=0]"
		public static unsafe bool IsVp8HwSupportedUsingTextures {
			// Calls Java isVp8HwSupportedUsingTextures on every read.
			[Register ("isVp8HwSupportedUsingTextures", "()Z", "GetIsVp8HwSupportedUsingTexturesHandler")]
			get {
				return _members.StaticMethods.InvokeBooleanMethod ("isVp8HwSupportedUsingTextures.()Z", null);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder']/method[@name='isVp9HwSupported' and count(parameter)=0]"
		public static unsafe bool IsVp9HwSupported {
			// Calls Java isVp9HwSupported on every read.
			[Register ("isVp9HwSupported", "()Z", "GetIsVp9HwSupportedHandler")]
			get {
				return _members.StaticMethods.InvokeBooleanMethod ("isVp9HwSupported.()Z", null);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder']/method[@name='isVp9HwSupportedUsingTextures' and count(parameter)=0]"
		public static unsafe bool IsVp9HwSupportedUsingTextures {
			// Calls Java isVp9HwSupportedUsingTextures on every read.
			[Register ("isVp9HwSupportedUsingTextures", "()Z", "GetIsVp9HwSupportedUsingTexturesHandler")]
			get {
				return _members.StaticMethods.InvokeBooleanMethod ("isVp9HwSupportedUsingTextures.()Z", null);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder']/method[@name='disableH264HwCodec' and count(parameter)=0]"
		[Register ("disableH264HwCodec", "()V", "")]
		public static unsafe void DisableH264HwCodec ()
		{

			// Invokes Java static disableH264HwCodec. The "()V" half of the id means no parameters
			// and no return value, and any state it changes is held on the Java side.
			const string __id = "disableH264HwCodec.()V";
			try {
				// A zero-length stackalloc still gives a valid argument pointer for a Java method
				// that takes no parameters.
				JniArgumentValue* __args = stackalloc JniArgumentValue [0];
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder']/method[@name='disableVp8HwCodec' and count(parameter)=0]"
		[Register ("disableVp8HwCodec", "()V", "")]
		public static unsafe void DisableVp8HwCodec ()
		{

			// Invokes Java static disableVp8HwCodec with no arguments, in the same way as
			// DisableH264HwCodec.
			const string __id = "disableVp8HwCodec.()V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [0];
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder']/method[@name='disableVp9HwCodec' and count(parameter)=0]"
		[Register ("disableVp9HwCodec", "()V", "")]
		public static unsafe void DisableVp9HwCodec ()
		{

			// Invokes Java static disableVp9HwCodec with no arguments, in the same way as
			// DisableH264HwCodec.
			const string __id = "disableVp9HwCodec.()V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [0];
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder']/method[@name='printStackTrace' and count(parameter)=0]"
		[Register ("printStackTrace", "()V", "")]
		public static unsafe void PrintStackTrace ()
		{

			// Forwards to Java static printStackTrace with no arguments. Nothing comes back to
			// managed code.
			const string __id = "printStackTrace.()V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [0];
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder']/method[@name='setErrorCallback' and count(parameter)=1 and parameter[1][@type='org.webrtc.MediaCodecVideoEncoder.MediaCodecVideoEncoderErrorCallback']]"
		[Register ("setErrorCallback", "(Lorg/webrtc/MediaCodecVideoEncoder$MediaCodecVideoEncoderErrorCallback;)V", "")]
		public static unsafe void SetErrorCallback (MediaCodecVideoEncoder.IMediaCodecVideoEncoderErrorCallback errorCallback)
		{

			// The signature names the nested Java interface
			// MediaCodecVideoEncoder$MediaCodecVideoEncoderErrorCallback, which is the interface
			// IMediaCodecVideoEncoderErrorCallback is registered against.
			const string __id = "setErrorCallback.(Lorg/webrtc/MediaCodecVideoEncoder$MediaCodecVideoEncoderErrorCallback;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null callback reaches Java as a null reference (IntPtr.Zero). Otherwise the
				// callback's existing JNI handle is passed, so the callback must also be a
				// Java.Lang.Object or the cast throws InvalidCastException.
				__args [0] = new JniArgumentValue ((errorCallback == null) ? IntPtr.Zero : ((global::Java.Lang.Object) errorCallback).Handle);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder']/method[@name='vp8HwEncoderProperties' and count(parameter)=0]"
		[Register ("vp8HwEncoderProperties", "()Lorg/webrtc/MediaCodecVideoEncoder$EncoderProperties;", "")]
		public static unsafe MediaCodecVideoEncoder.EncoderProperties Vp8HwEncoderProperties ()
		{

			// The return part of the signature is EncoderProperties, the nested class bound
			// further down in this class.
			const string __id = "vp8HwEncoderProperties.()Lorg/webrtc/MediaCodecVideoEncoder$EncoderProperties;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [0];
				// InvokeObjectMethod hands back a local reference. GetObject wraps it with
				// TransferLocalRef, so the returned EncoderProperties owns that reference and the
				// caller does not free it.
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<MediaCodecVideoEncoder.EncoderProperties> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$BitrateAdjustmentType']"
		[global::Android.Runtime.Register ("org/webrtc/MediaCodecVideoEncoder$BitrateAdjustmentType", DoNotGenerateAcw=true)]
		public sealed class BitrateAdjustmentType : global::Java.Lang.Enum {

			/// <summary>
			/// BitrateAdjustmentType keeps its own member table for the nested Java enum class. Its
			/// class_ref is declared new because it hides the outer class's class_ref of the same
			/// name.
			/// </summary>
			static readonly JniPeerMembers _members =  new XAPeerMembers ("org/webrtc/MediaCodecVideoEncoder$BitrateAdjustmentType", typeof (BitrateAdjustmentType));
			internal static new IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			/// <summary>
			/// Points inherited JNI lookups at the nested enum class instead of the outer class.
			/// </summary>
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Threshold handle for the nested enum class, taken from its own table and not from
			/// the outer one.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Internal, so outside code gets values only through the static properties, ValueOf
			/// and Values, never by constructing one.
			/// </summary>
			internal BitrateAdjustmentType (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$BitrateAdjustmentType']/field[@name='DYNAMIC_ADJUSTMENT']"
			[Register ("DYNAMIC_ADJUSTMENT")]
			public static MediaCodecVideoEncoder.BitrateAdjustmentType DynamicAdjustment {
				// Each read fetches the Java static field DYNAMIC_ADJUSTMENT through JNI and wraps
				// the local reference it returns. A field id is the field name, a dot, and the
				// field's type signature.
				get {
					const string __id = "DYNAMIC_ADJUSTMENT.Lorg/webrtc/MediaCodecVideoEncoder$BitrateAdjustmentType;";
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<MediaCodecVideoEncoder.BitrateAdjustmentType> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$BitrateAdjustmentType']/field[@name='FRAMERATE_ADJUSTMENT']"
			[Register ("FRAMERATE_ADJUSTMENT")]
			public static MediaCodecVideoEncoder.BitrateAdjustmentType FramerateAdjustment {
				// Reads the Java static field FRAMERATE_ADJUSTMENT on every access, in the same
				// way as DynamicAdjustment.
				get {
					const string __id = "FRAMERATE_ADJUSTMENT.Lorg/webrtc/MediaCodecVideoEncoder$BitrateAdjustmentType;";
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<MediaCodecVideoEncoder.BitrateAdjustmentType> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$BitrateAdjustmentType']/field[@name='NO_ADJUSTMENT']"
			[Register ("NO_ADJUSTMENT")]
			public static MediaCodecVideoEncoder.BitrateAdjustmentType NoAdjustment {
				// Reads the Java static field NO_ADJUSTMENT on every access, in the same way as
				// DynamicAdjustment.
				get {
					const string __id = "NO_ADJUSTMENT.Lorg/webrtc/MediaCodecVideoEncoder$BitrateAdjustmentType;";
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<MediaCodecVideoEncoder.BitrateAdjustmentType> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$BitrateAdjustmentType']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
			[Register ("valueOf", "(Ljava/lang/String;)Lorg/webrtc/MediaCodecVideoEncoder$BitrateAdjustmentType;", "")]
			public static unsafe MediaCodecVideoEncoder.BitrateAdjustmentType ValueOf (string name)
			{
				// The name becomes a Java string before the try. The finally block deletes that
				// local reference whether or not valueOf throws, so it never outlives the call.
				IntPtr native_name = JNIEnv.NewString (name);
				const string __id = "valueOf.(Ljava/lang/String;)Lorg/webrtc/MediaCodecVideoEncoder$BitrateAdjustmentType;";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_name);
					// Java valueOf matches a constant by its exact Java name. For example
					// "NO_ADJUSTMENT" finds the constant, while the managed property name
					// "NoAdjustment" does not.
					var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
					return global::Java.Lang.Object.GetObject<MediaCodecVideoEncoder.BitrateAdjustmentType> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					JNIEnv.DeleteLocalRef (native_name);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$BitrateAdjustmentType']/method[@name='values' and count(parameter)=0]"
			[Register ("values", "()[Lorg/webrtc/MediaCodecVideoEncoder$BitrateAdjustmentType;", "")]
			public static unsafe MediaCodecVideoEncoder.BitrateAdjustmentType[] Values ()
			{
				// values() returns a Java array; the "[" before the class in the signature marks
				// an array return type.
				const string __id = "values.()[Lorg/webrtc/MediaCodecVideoEncoder$BitrateAdjustmentType;";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [0];
					var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
					// GetArray builds a managed array of wrappers from the Java array and, with
					// TransferLocalRef, takes over the array's local reference.
					return (MediaCodecVideoEncoder.BitrateAdjustmentType[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (MediaCodecVideoEncoder.BitrateAdjustmentType));
				} finally {
				}
			}

		}

		// Metadata.xml XPath class reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$EncoderProperties']"
		[global::Android.Runtime.Register ("org/webrtc/MediaCodecVideoEncoder$EncoderProperties", DoNotGenerateAcw=true)]
		public class EncoderProperties : global::Java.Lang.Object {

			// Metadata.xml XPath field reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$EncoderProperties']/field[@name='bitrateAdjustmentType']"
			[Register ("bitrateAdjustmentType")]
			public MediaCodecVideoEncoder.BitrateAdjustmentType BitrateAdjustmentType {
				// Reads the Java instance field on every access. No managed copy is kept, so a
				// change made on the Java side shows up on the next read.
				get {
					const string __id = "bitrateAdjustmentType.Lorg/webrtc/MediaCodecVideoEncoder$BitrateAdjustmentType;";
					var __v = _members.InstanceFields.GetObjectValue (__id, this);
					return global::Java.Lang.Object.GetObject<MediaCodecVideoEncoder.BitrateAdjustmentType> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
				// The value becomes a local JNI reference, is stored into the Java field, and the
				// local reference is deleted in finally. The Java field holds its own reference,
				// so deleting the local one does not clear the field.
				set {
					const string __id = "bitrateAdjustmentType.Lorg/webrtc/MediaCodecVideoEncoder$BitrateAdjustmentType;";
					IntPtr native_value = JNIEnv.ToLocalJniHandle (value);
					try {
						_members.InstanceFields.SetValue (__id, this, new JniObjectReference (native_value));
					} finally {
						JNIEnv.DeleteLocalRef (native_value);
					}
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$EncoderProperties']/field[@name='codecName']"
			[Register ("codecName")]
			public string CodecName {
				// Turns the Java string held in the field into a managed string and, through
				// TransferLocalRef, frees the local reference that GetObjectValue returned.
				get {
					const string __id = "codecName.Ljava/lang/String;";
					var __v = _members.InstanceFields.GetObjectValue (__id, this);
					return JNIEnv.GetString (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
				// Builds a new Java string from value on each assignment and releases its local
				// reference once SetValue returns.
				set {
					const string __id = "codecName.Ljava/lang/String;";
					IntPtr native_value = JNIEnv.NewString (value);
					try {
						_members.InstanceFields.SetValue (__id, this, new JniObjectReference (native_value));
					} finally {
						JNIEnv.DeleteLocalRef (native_value);
					}
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$EncoderProperties']/field[@name='colorFormat']"
			[Register ("colorFormat")]
			public int ColorFormat {
				// Primitive int field with signature "I". The value is copied both ways, so no JNI
				// references are made or freed.
				get {
					const string __id = "colorFormat.I";
					return _members.InstanceFields.GetInt32Value (__id, this);
				}
				set {
					const string __id = "colorFormat.I";
					_members.InstanceFields.SetValue (__id, this, value);
				}
			}
			/// <summary>
			/// Hides the outer class_ref with this nested class's own handle. The handle comes from
			/// the _members table declared below, which static initialisation sets before any
			/// member runs.
			/// </summary>
			internal static new IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			/// <summary>
			/// Hands the base class the EncoderProperties table, so its field reads and writes
			/// target the nested Java class.
			/// </summary>
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Threshold handle for the nested class, read from the same table.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Wraps an existing Java EncoderProperties, such as the one Vp8HwEncoderProperties
			/// returns, without making a new Java object.
			/// </summary>
			protected EncoderProperties (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}


			/// <summary>
			/// Member table for org/webrtc/MediaCodecVideoEncoder$EncoderProperties. All three
			/// field properties and the public constructor look up their Java members through it.
			/// </summary>
			static readonly JniPeerMembers _members =  new XAPeerMembers ("org/webrtc/MediaCodecVideoEncoder$EncoderProperties", typeof (MediaCodecVideoEncoder.EncoderProperties));

			// Metadata.xml XPath constructor reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$EncoderProperties']/constructor[@name='MediaCodecVideoEncoder.EncoderProperties' and count(parameter)=3 and parameter[1][@type='java.lang.String'] and parameter[2][@type='int'] and parameter[3][@type='org.webrtc.MediaCodecVideoEncoder.BitrateAdjustmentType']]"
			[Register (".ctor", "(Ljava/lang/String;ILorg/webrtc/MediaCodecVideoEncoder$BitrateAdjustmentType;)V", "")]
			public unsafe EncoderProperties (string codecName, int colorFormat, MediaCodecVideoEncoder.BitrateAdjustmentType bitrateAdjustmentType) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// As in the outer constructor, an already bound handle means there is nothing left
				// to create.
				if (Handle != IntPtr.Zero)
					return;

				// The codec name becomes a Java string before the try. The finally deletes it only
				// after both creation steps, so the string stays valid while the Java constructor
				// reads it.
				IntPtr native_codecName = JNIEnv.NewString (codecName);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [3];
					__args [0] = new JniArgumentValue (native_codecName);
					__args [1] = new JniArgumentValue (colorFormat);
					// A null adjustment type reaches Java as a null reference. colorFormat goes by
					// value as a plain int.
					__args [2] = new JniArgumentValue ((bitrateAdjustmentType == null) ? IntPtr.Zero : ((global::Java.Lang.Object) bitrateAdjustmentType).Handle);
					// The signature must list the arguments in the same order as __args: String,
					// then int, then the enum. A mismatch would pick a different Java constructor
					// or fail the lookup.
					var __id = _members.InstanceMethods.StartCreateInstance ("(Ljava/lang/String;ILorg/webrtc/MediaCodecVideoEncoder$BitrateAdjustmentType;)V", GetType (), __args);
					SetHandle (__id.Handle, JniHandleOwnership.TransferLocalRef);
					_members.InstanceMethods.FinishCreateInstance ("(Ljava/lang/String;ILorg/webrtc/MediaCodecVideoEncoder$BitrateAdjustmentType;)V", this, __args);
				} finally {
					JNIEnv.DeleteLocalRef (native_codecName);
				}
			}

		}

		// Metadata.xml XPath class reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$H264Profile']"
		[Register ("org/webrtc/MediaCodecVideoEncoder$H264Profile", DoNotGenerateAcw=true)]
		public sealed class H264Profile : global::Java.Lang.Enum {

			/// <summary>
			/// Member table for the nested Java enum H264Profile; the class_ref below hides the
			/// outer one with this enum's handle.
			/// </summary>
			static readonly JniPeerMembers _members =  new XAPeerMembers ("org/webrtc/MediaCodecVideoEncoder$H264Profile", typeof (H264Profile));
			internal static new IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			/// <summary>
			/// Points inherited JNI lookups at the H264Profile Java class.
			/// </summary>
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
			/// Internal, so H264Profile values come only from the static properties, ValueOf and
			/// Values.
			/// </summary>
			internal H264Profile (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$H264Profile']/field[@name='BASELINE']"
			[Register ("BASELINE")]
			public static MediaCodecVideoEncoder.H264Profile Baseline {
				// Baseline and the four properties after it each read their Java static field on
				// every access and wrap the result, like the BitrateAdjustmentType constants.
				get {
					const string __id = "BASELINE.Lorg/webrtc/MediaCodecVideoEncoder$H264Profile;";
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<MediaCodecVideoEncoder.H264Profile> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$H264Profile']/field[@name='CONSTRAINED_BASELINE']"
			[Register ("CONSTRAINED_BASELINE")]
			public static MediaCodecVideoEncoder.H264Profile ConstrainedBaseline {
				// Reads the Java static field CONSTRAINED_BASELINE on every access.
				get {
					const string __id = "CONSTRAINED_BASELINE.Lorg/webrtc/MediaCodecVideoEncoder$H264Profile;";
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<MediaCodecVideoEncoder.H264Profile> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$H264Profile']/field[@name='CONSTRAINED_HIGH']"
			[Register ("CONSTRAINED_HIGH")]
			public static MediaCodecVideoEncoder.H264Profile ConstrainedHigh {
				// Reads the Java static field CONSTRAINED_HIGH on every access.
				get {
					const string __id = "CONSTRAINED_HIGH.Lorg/webrtc/MediaCodecVideoEncoder$H264Profile;";
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<MediaCodecVideoEncoder.H264Profile> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$H264Profile']/field[@name='HIGH']"
			[Register ("HIGH")]
			public static MediaCodecVideoEncoder.H264Profile High {
				// Reads the Java static field HIGH on every access.
				get {
					const string __id = "HIGH.Lorg/webrtc/MediaCodecVideoEncoder$H264Profile;";
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<MediaCodecVideoEncoder.H264Profile> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$H264Profile']/field[@name='MAIN']"
			[Register ("MAIN")]
			public static MediaCodecVideoEncoder.H264Profile Main {
				// Reads the Java static field MAIN on every access.
				get {
					const string __id = "MAIN.Lorg/webrtc/MediaCodecVideoEncoder$H264Profile;";
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<MediaCodecVideoEncoder.H264Profile> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$H264Profile']/method[@name='getValue' and count(parameter)=0]"
			public unsafe int Value {
				// Unlike the constants, Value is an instance call. Java getValue runs on this
				// particular constant, and the int comes straight from Java; nothing here computes
				// or maps it.
				[Register ("getValue", "()I", "GetGetValueHandler")]
				get {
					const string __id = "getValue.()I";
					try {
						JniArgumentValue* __args = stackalloc JniArgumentValue [0];
						// InvokeAbstractInt32Method dispatches virtually on this object, so the
						// getValue implementation of the actual Java constant runs.
						var __rm = _members.InstanceMethods.InvokeAbstractInt32Method (__id, this, __args);
						return __rm;
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$H264Profile']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
			[Register ("valueOf", "(Ljava/lang/String;)Lorg/webrtc/MediaCodecVideoEncoder$H264Profile;", "")]
			public static unsafe MediaCodecVideoEncoder.H264Profile ValueOf (string name)
			{
				// Same string handling as BitrateAdjustmentType.ValueOf. For example "HIGH" finds
				// the High constant, and the local string reference is freed in finally.
				IntPtr native_name = JNIEnv.NewString (name);
				const string __id = "valueOf.(Ljava/lang/String;)Lorg/webrtc/MediaCodecVideoEncoder$H264Profile;";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_name);
					var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
					return global::Java.Lang.Object.GetObject<MediaCodecVideoEncoder.H264Profile> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					JNIEnv.DeleteLocalRef (native_name);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$H264Profile']/method[@name='values' and count(parameter)=0]"
			[Register ("values", "()[Lorg/webrtc/MediaCodecVideoEncoder$H264Profile;", "")]
			public static unsafe MediaCodecVideoEncoder.H264Profile[] Values ()
			{
				// Returns every H264Profile constant as a managed array, converted from the Java
				// array that values() returns.
				const string __id = "values.()[Lorg/webrtc/MediaCodecVideoEncoder$H264Profile;";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [0];
					var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
					return (MediaCodecVideoEncoder.H264Profile[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (MediaCodecVideoEncoder.H264Profile));
				} finally {
				}
			}

		}

		// Metadata.xml XPath interface reference: path="/api/package[@name='org.webrtc']/interface[@name='MediaCodecVideoEncoder$MediaCodecVideoEncoderErrorCallback']"
		[Register ("org/webrtc/MediaCodecVideoEncoder$MediaCodecVideoEncoderErrorCallback", "", "Org.Webrtc.MediaCodecVideoEncoder/IMediaCodecVideoEncoderErrorCallbackInvoker")]
		public interface IMediaCodecVideoEncoderErrorCallback : IJavaObject {

			// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc']/interface[@name='MediaCodecVideoEncoder$MediaCodecVideoEncoderErrorCallback']/method[@name='onMediaCodecVideoEncoderCriticalError' and count(parameter)=1 and parameter[1][@type='int']]"
			[Register ("onMediaCodecVideoEncoderCriticalError", "(I)V", "GetOnMediaCodecVideoEncoderCriticalError_IHandler:Org.Webrtc.MediaCodecVideoEncoder/IMediaCodecVideoEncoderErrorCallbackInvoker, ValteRel.Android")]
			void OnMediaCodecVideoEncoderCriticalError (int p0);

		}

		/// <summary>
		/// Invoker for the callback interface, named in the interface's own Register attribute. A
		/// Java object implementing MediaCodecVideoEncoderErrorCallback is wrapped in this class
		/// when it has to appear in managed code, and calls on it are forwarded back to Java.
		/// </summary>
		[global::Android.Runtime.Register ("org/webrtc/MediaCodecVideoEncoder$MediaCodecVideoEncoderErrorCallback", DoNotGenerateAcw=true)]
		internal class IMediaCodecVideoEncoderErrorCallbackInvoker : global::Java.Lang.Object, IMediaCodecVideoEncoderErrorCallback {

			/// <summary>
			/// A plain JniPeerMembers for the Java interface name. It supplies java_class_ref for
			/// the type check in Validate.
			/// </summary>
			static readonly JniPeerMembers _members = new JniPeerMembers ("org/webrtc/MediaCodecVideoEncoder$MediaCodecVideoEncoderErrorCallback", typeof (IMediaCodecVideoEncoderErrorCallbackInvoker));

			/// <summary>
			/// Static handle of the Java interface, used in this class only by Validate. It is
			/// separate from the instance field class_ref below.
			/// </summary>
			static IntPtr java_class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Hands the base class the interface's member table.
			/// </summary>
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Returns the per-instance class_ref, which is the runtime class of the wrapped Java
			/// object, not the interface class.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Global reference to the wrapped object's concrete Java class. The constructor
			/// creates it and Dispose releases it; it hides the outer class's static class_ref.
			/// </summary>
			IntPtr class_ref;

			/// <summary>
			/// Gives the managed view of a Java handle as the interface type. transfer decides
			/// whether the caller's reference is taken over.
			/// </summary>
			public static new IMediaCodecVideoEncoderErrorCallback GetObject (IntPtr handle, JniHandleOwnership transfer)
			{
				return global::Java.Lang.Object.GetObject<IMediaCodecVideoEncoderErrorCallback> (handle, transfer);
			}

			/// <summary>
			/// Runs before the base constructor stores the handle. An object that does not
			/// implement the Java interface is rejected with an InvalidCastException naming its
			/// actual Java class, and nothing is wrapped.
			/// </summary>
			static IntPtr Validate (IntPtr handle)
			{
				if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
					throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
							JNIEnv.GetClassNameFromInstance (handle), "org.webrtc.MediaCodecVideoEncoder.MediaCodecVideoEncoderErrorCallback"));
				return handle;
			}

			/// <summary>
			/// Deletes the global class reference and zeroes the field, so a second Dispose skips
			/// the delete. Base disposal runs afterwards and releases the object handle itself.
			/// </summary>
			protected override void Dispose (bool disposing)
			{
				if (this.class_ref != IntPtr.Zero)
					JNIEnv.DeleteGlobalRef (this.class_ref);
				this.class_ref = IntPtr.Zero;
				base.Dispose (disposing);
			}

			public IMediaCodecVideoEncoderErrorCallbackInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
			{
				// GetObjectClass yields a local reference. It is promoted to a global one so it
				// stays valid after this call frame ends and on other threads, and then the local
				// one is deleted.
				IntPtr __class_ref = JNIEnv.GetObjectClass (Handle);
				this.class_ref = JNIEnv.NewGlobalRef (__class_ref);
				JNIEnv.DeleteLocalRef (__class_ref);
			}

			/// <summary>
			/// Cached delegate for calls of onMediaCodecVideoEncoderCriticalError that come from
			/// Java; it is static, so all instances share it.
			/// </summary>
			static Delegate cb_onMediaCodecVideoEncoderCriticalError_I;
#pragma warning disable 0169
			/// <summary>
			/// The connector method named in the interface method's Register attribute. It builds
			/// the delegate on the first request and returns the cached one afterwards.
			/// </summary>
			static Delegate GetOnMediaCodecVideoEncoderCriticalError_IHandler ()
			{
				if (cb_onMediaCodecVideoEncoderCriticalError_I == null)
					cb_onMediaCodecVideoEncoderCriticalError_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_OnMediaCodecVideoEncoderCriticalError_I);
				return cb_onMediaCodecVideoEncoderCriticalError_I;
			}

			/// <summary>
			/// Entry point when Java calls the callback on a managed implementation. native__this
			/// is resolved to its managed object with DoNotTransfer, since that reference belongs
			/// to the JNI call frame, and the int p0 is passed on unchanged.
			/// </summary>
			static void n_OnMediaCodecVideoEncoderCriticalError_I (IntPtr jnienv, IntPtr native__this, int p0)
			{
				global::Java.Lang.Object.GetObject<IMediaCodecVideoEncoderErrorCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).OnMediaCodecVideoEncoderCriticalError (p0);
			}
#pragma warning restore 0169

			IntPtr id_onMediaCodecVideoEncoderCriticalError_I;
			public unsafe void OnMediaCodecVideoEncoderCriticalError (int p0)
			{
				// The method ID is looked up once per invoker on this object's own class and then
				// reused from the instance field.
				if (id_onMediaCodecVideoEncoderCriticalError_I == IntPtr.Zero)
					id_onMediaCodecVideoEncoderCriticalError_I = JNIEnv.GetMethodID (class_ref, "onMediaCodecVideoEncoderCriticalError", "(I)V");
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);
				// Calls the Java implementation's onMediaCodecVideoEncoderCriticalError with p0 as
				// its single int argument, signature (I)V.
				JNIEnv.CallVoidMethod (  Handle, id_onMediaCodecVideoEncoderCriticalError_I, __args);
			}

		}

		// Metadata.xml XPath class reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$OutputBufferInfo']"
		[global::Android.Runtime.Register ("org/webrtc/MediaCodecVideoEncoder$OutputBufferInfo", DoNotGenerateAcw=true)]
		public class OutputBufferInfo : global::Java.Lang.Object {

			// Metadata.xml XPath field reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$OutputBufferInfo']/field[@name='buffer']"
			[Register ("buffer")]
			public global::Java.Nio.ByteBuffer Buffer {
				// Reads the Java buffer field on each access and wraps it as a ByteBuffer. With
				// TransferLocalRef the wrapper owns the local reference it was given.
				get {
					const string __id = "buffer.Ljava/nio/ByteBuffer;";
					var __v = _members.InstanceFields.GetObjectValue (__id, this);
					return global::Java.Lang.Object.GetObject<Java.Nio.ByteBuffer> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
				// Stores a reference to the same ByteBuffer in the Java field. The temporary local
				// reference is deleted in finally, and the field keeps its own reference.
				set {
					const string __id = "buffer.Ljava/nio/ByteBuffer;";
					IntPtr native_value = JNIEnv.ToLocalJniHandle (value);
					try {
						_members.InstanceFields.SetValue (__id, this, new JniObjectReference (native_value));
					} finally {
						JNIEnv.DeleteLocalRef (native_value);
					}
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$OutputBufferInfo']/field[@name='index']"
			[Register ("index")]
			public int Index {
				// index is a Java int field (signature I), read and written by value on every
				// access with no caching.
				get {
					const string __id = "index.I";
					return _members.InstanceFields.GetInt32Value (__id, this);
				}
				set {
					const string __id = "index.I";
					_members.InstanceFields.SetValue (__id, this, value);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$OutputBufferInfo']/field[@name='isKeyFrame']"
			[Register ("isKeyFrame")]
			public bool IsKeyFrame {
				// Z is the JNI code for boolean. The flag is read from and written to the Java
				// field directly each time.
				get {
					const string __id = "isKeyFrame.Z";
					return _members.InstanceFields.GetBooleanValue (__id, this);
				}
				set {
					const string __id = "isKeyFrame.Z";
					_members.InstanceFields.SetValue (__id, this, value);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$OutputBufferInfo']/field[@name='presentationTimestampUs']"
			[Register ("presentationTimestampUs")]
			public long PresentationTimestampUs {
				// J is the JNI code for a 64-bit long, the same width as the C# long, so values
				// pass through without narrowing.
				get {
					const string __id = "presentationTimestampUs.J";
					return _members.InstanceFields.GetInt64Value (__id, this);
				}
				set {
					const string __id = "presentationTimestampUs.J";
					_members.InstanceFields.SetValue (__id, this, value);
				}
			}
			/// <summary>
			/// Hides the outer class_ref with the handle of the nested OutputBufferInfo Java class.
			/// </summary>
			internal static new IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			/// <summary>
			/// Hands the base class the OutputBufferInfo table, so the four field properties
			/// resolve against that Java class.
			/// </summary>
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
			/// Wraps an existing Java OutputBufferInfo without making a new one.
			/// </summary>
			protected OutputBufferInfo (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}


			/// <summary>
			/// Member table for org/webrtc/MediaCodecVideoEncoder$OutputBufferInfo, shared by the
			/// field properties and the constructor below.
			/// </summary>
			static readonly JniPeerMembers _members =  new XAPeerMembers ("org/webrtc/MediaCodecVideoEncoder$OutputBufferInfo", typeof (MediaCodecVideoEncoder.OutputBufferInfo));

			// Metadata.xml XPath constructor reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$OutputBufferInfo']/constructor[@name='MediaCodecVideoEncoder.OutputBufferInfo' and count(parameter)=4 and parameter[1][@type='int'] and parameter[2][@type='java.nio.ByteBuffer'] and parameter[3][@type='boolean'] and parameter[4][@type='long']]"
			[Register (".ctor", "(ILjava/nio/ByteBuffer;ZJ)V", "")]
			public unsafe OutputBufferInfo (int index, global::Java.Nio.ByteBuffer buffer, bool isKeyFrame, long presentationTimestampUs) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// An already bound handle means the Java object exists and construction stops
				// here.
				if (Handle != IntPtr.Zero)
					return;

				// __args is filled in the Java order (ILjava/nio/ByteBuffer;ZJ)V: int, ByteBuffer,
				// boolean, long. For example index 3, a buffer, true and 33000 fill slots 0 to 3
				// in that order.
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue (index);
				// A null buffer reaches Java as a null reference; otherwise the buffer's own
				// handle is passed.
				__args [1] = new JniArgumentValue ((buffer == null) ? IntPtr.Zero : ((global::Java.Lang.Object) buffer).Handle);
				__args [2] = new JniArgumentValue (isKeyFrame);
				__args [3] = new JniArgumentValue (presentationTimestampUs);
				// No Java strings are made here, so unlike the EncoderProperties constructor there
				// is no local reference to delete afterwards.
				var __id = _members.InstanceMethods.StartCreateInstance ("(ILjava/nio/ByteBuffer;ZJ)V", GetType (), __args);
				SetHandle (__id.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(ILjava/nio/ByteBuffer;ZJ)V", this, __args);
			}

		}

		// Metadata.xml XPath class reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$VideoCodecType']"
		[Register ("org/webrtc/MediaCodecVideoEncoder$VideoCodecType", DoNotGenerateAcw=true)]
		public sealed class VideoCodecType : global::Java.Lang.Enum {

			/// <summary>
			/// Member table for the nested Java enum VideoCodecType; its class_ref hides the outer
			/// one.
			/// </summary>
			static readonly JniPeerMembers _members =  new XAPeerMembers ("org/webrtc/MediaCodecVideoEncoder$VideoCodecType", typeof (VideoCodecType));
			internal static new IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			/// <summary>
			/// Points inherited JNI lookups at the VideoCodecType Java class.
			/// </summary>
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
			/// Internal, so VideoCodecType values come only from the static properties, ValueOf and
			/// Values.
			/// </summary>
			internal VideoCodecType (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$VideoCodecType']/field[@name='VIDEO_CODEC_H264']"
			[Register ("VIDEO_CODEC_H264")]
			public static MediaCodecVideoEncoder.VideoCodecType VideoCodecH264 {
				// Reads the Java static field VIDEO_CODEC_H264 on every access and wraps the
				// returned local reference.
				get {
					const string __id = "VIDEO_CODEC_H264.Lorg/webrtc/MediaCodecVideoEncoder$VideoCodecType;";
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<MediaCodecVideoEncoder.VideoCodecType> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$VideoCodecType']/field[@name='VIDEO_CODEC_VP8']"
			[Register ("VIDEO_CODEC_VP8")]
			public static MediaCodecVideoEncoder.VideoCodecType VideoCodecVp8 {
				// Reads the Java static field VIDEO_CODEC_VP8 on every access.
				get {
					const string __id = "VIDEO_CODEC_VP8.Lorg/webrtc/MediaCodecVideoEncoder$VideoCodecType;";
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<MediaCodecVideoEncoder.VideoCodecType> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$VideoCodecType']/field[@name='VIDEO_CODEC_VP9']"
			[Register ("VIDEO_CODEC_VP9")]
			public static MediaCodecVideoEncoder.VideoCodecType VideoCodecVp9 {
				// Reads the Java static field VIDEO_CODEC_VP9 on every access.
				get {
					const string __id = "VIDEO_CODEC_VP9.Lorg/webrtc/MediaCodecVideoEncoder$VideoCodecType;";
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<MediaCodecVideoEncoder.VideoCodecType> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$VideoCodecType']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
			[Register ("valueOf", "(Ljava/lang/String;)Lorg/webrtc/MediaCodecVideoEncoder$VideoCodecType;", "")]
			public static unsafe MediaCodecVideoEncoder.VideoCodecType ValueOf (string name)
			{
				// Java valueOf needs the exact Java constant name. For example "VIDEO_CODEC_VP8"
				// finds VideoCodecVp8, and the temporary Java string is deleted in finally.
				IntPtr native_name = JNIEnv.NewString (name);
				const string __id = "valueOf.(Ljava/lang/String;)Lorg/webrtc/MediaCodecVideoEncoder$VideoCodecType;";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_name);
					var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
					return global::Java.Lang.Object.GetObject<MediaCodecVideoEncoder.VideoCodecType> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					JNIEnv.DeleteLocalRef (native_name);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='org.webrtc']/class[@name='MediaCodecVideoEncoder$VideoCodecType']/method[@name='values' and count(parameter)=0]"
			[Register ("values", "()[Lorg/webrtc/MediaCodecVideoEncoder$VideoCodecType;", "")]
			public static unsafe MediaCodecVideoEncoder.VideoCodecType[] Values ()
			{
				// Returns every VideoCodecType constant as a managed array, converted from the
				// Java array with its local reference taken over.
				const string __id = "values.()[Lorg/webrtc/MediaCodecVideoEncoder$VideoCodecType;";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [0];
					var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
					return (MediaCodecVideoEncoder.VideoCodecType[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (MediaCodecVideoEncoder.VideoCodecType));
				} finally {
				}
			}

		}
	}
}
