// Stands in for Java.Lang (Mono.Android): the Java peer base Object (handle, peer members, GetObject, Class, Dispose),
// Java enums and the Java exceptions the device stand-ins throw. There is no JVM: a peer's handle is just a number
// that maps back to its managed object.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject, IDisposable, Java.Interop.IJavaPeerable
    {
        static readonly Dictionary<IntPtr, Object> peers = new Dictionary<IntPtr, Object>();
        static long nextHandle = 0x1000;

        IntPtr handle;

        public Object() { }

        public Object(IntPtr javaReference, JniHandleOwnership transfer)
        {
            if (javaReference != IntPtr.Zero) SetHandle(javaReference, transfer);
        }

        /// <summary>The peer's handle, given out (and mapped back to this object) the first time it is asked for; a bound
        /// Java class's peer (with its JniPeerMembers) has none until its Java object is made.</summary>
        public IntPtr Handle
        {
            get
            {
                if (handle == IntPtr.Zero && JniPeerMembers == null) SetHandle(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                return handle;
            }
        }

        public virtual Java.Interop.JniPeerMembers JniPeerMembers => null;
        protected virtual IntPtr ThresholdClass => IntPtr.Zero;
        protected virtual Type ThresholdType => GetType();

        /// <summary>The Java class of this peer.</summary>
        public Class Class => new Class(GetType());

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            lock (peers)
            {
                if (handle != IntPtr.Zero) peers.Remove(handle);
                handle = value != IntPtr.Zero ? value : new IntPtr(++nextHandle);
                peers[handle] = this;
            }
        }

        /// <summary>Java objects cast to string through their toString().</summary>
        public static explicit operator string(Object value) => value?.ToString();
        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(int value) => new Integer(value);

        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class
            => GetObject(handle, typeof(T)) as T;

        /// <summary>The peer of a handle; for an object of the Java side without one, a new peer of the type.</summary>
        internal static object GetObject(IntPtr handle, Type type)
        {
            var peer = Peer(handle);
            if (peer != null || !(Java.Interop.Jvm.Value(handle) is Java.Interop.JavaObject) || type.IsAbstract) return peer;
            return Activator.CreateInstance(type, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                null, new object[] { handle, JniHandleOwnership.DoNotTransfer }, null);
        }

        internal static Object Peer(IntPtr handle)
        {
            lock (peers) return peers.TryGetValue(handle, out var o) ? o : null;
        }

        /// <summary>A peer of an object of the Java side prints as Java's toString().</summary>
        public override string ToString() => handle != IntPtr.Zero && Java.Interop.Jvm.Value(handle) is Java.Interop.JavaObject o ? o.ToString() : base.ToString();

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class
            => GetObject<T>(handle, transfer);

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (handle != IntPtr.Zero) lock (peers) peers.Remove(handle);
        }
    }

    public class Class : Object
    {
        readonly Type type;
        public Class(Type type) { this.type = type; }
        public string Name => type.FullName;
    }

    public abstract class Enum : Object
    {
        protected Enum(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
    }

    public class IllegalStateException : Exception
    {
        public IllegalStateException(string message) : base(message) { }
    }
}
