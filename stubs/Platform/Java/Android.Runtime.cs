// Stands in for Android.Runtime (Mono.Android): the attributes and JNI helpers that the app's Android code and the
// generated WebRTC binding classes (002_Multiplatform) use. JNIEnv works on the Java VM stand-in's heap (Jvm.cs) and
// the peer table of Java.Lang.Object.
using System;
using System.Collections.Generic;
using System.Linq;
using Java.Interop;

namespace Android.Runtime
{
    /// <summary>
    /// Handles are heap slots of the Jvm class, and several JNIEnv calls only imitate JNI, skipping
    /// its checks and reference management.
    /// </summary>
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Constructor, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, string signature, string connector) { Name = name; Signature = signature; Connector = connector; }
        public string Name { get; }
        public string Signature { get; set; }
        public string Connector { get; set; }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public struct JValue
    {
        readonly IntPtr value;
        public JValue(IntPtr value) { this.value = value; }
    }

    public static class JNIEnv
    {
        public static IntPtr NewString(string text) => Jvm.Ref(text);

        public static string GetString(IntPtr handle, JniHandleOwnership transfer)
        {
            var text = Jvm.Value(handle) as string;
            if (transfer == JniHandleOwnership.TransferLocalRef) Jvm.Delete(handle);
            return text;
        }

        public static void DeleteLocalRef(IntPtr handle) => Jvm.Delete(handle);

        /// <summary>
        /// A global reference is the same handle here and deleting it does nothing, unlike JNI,
        /// which makes and frees a separate reference.
        /// </summary>
        public static IntPtr NewGlobalRef(IntPtr handle) => handle;
        public static void DeleteGlobalRef(IntPtr handle) { }
        public static IntPtr ToLocalJniHandle(Java.Lang.Object value) => value == null ? IntPtr.Zero : value.Handle;
        public static IntPtr GetObjectClass(IntPtr handle) => handle;
        /// <summary>
        /// The class is ignored, so any non-zero handle counts as an instance.
        /// </summary>
        public static bool IsInstanceOf(IntPtr handle, IntPtr classRef) => handle != IntPtr.Zero;
        public static string GetClassNameFromInstance(IntPtr handle) => Java.Lang.Object.GetObject<Java.Lang.Object>(handle, JniHandleOwnership.DoNotTransfer)?.GetType().FullName;
        public static IntPtr GetMethodID(IntPtr classRef, string name, string signature) => NewString(name + signature);
        /// <summary>
        /// This does nothing, and the method is never called.
        /// </summary>
        public static unsafe void CallVoidMethod(IntPtr handle, IntPtr methodId, JValue* args) { }

        public static Array GetArray(IntPtr handle, JniHandleOwnership transfer, Type elementType)
        {
            var items = Jvm.Peers(handle, elementType).ToArray();
            var array = Array.CreateInstance(elementType, items.Length);
            items.CopyTo(array, 0);
            if (transfer == JniHandleOwnership.TransferLocalRef) Jvm.Delete(handle);
            return array;
        }
    }

    public static class JNINativeWrapper
    {
        public static Delegate CreateDelegate(Delegate dlg) => dlg;
    }

    /// <summary>A java.util.Set seen from .NET.</summary>
    public class JavaSet<T> : HashSet<T>
    {
        public static ICollection<T> FromJniHandle(IntPtr handle, JniHandleOwnership transfer)
        {
            var set = new JavaSet<T>();
            foreach (T item in Jvm.Peers(handle, typeof(T))) set.Add(item);
            if (transfer == JniHandleOwnership.TransferLocalRef) Jvm.Delete(handle);
            return set;
        }

        public static IntPtr ToLocalJniHandle(ICollection<T> items)
            => items == null ? IntPtr.Zero : Jvm.Ref(new HashSet<object>(items.Select(i => Jvm.Value(((IJavaObject)i).Handle))));
    }

    /// <summary>Peer members of a class bound by Xamarin.Android.</summary>
    public class XAPeerMembers : Java.Interop.JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType) { }
    }
}
