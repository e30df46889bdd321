// Stands in for Java.Interop: JniPeerMembers (static and instance methods and fields of a bound Java class),
// JniArgumentValue, JniObjectReference and JniPeerType, as the generated WebRTC bindings (002_Multiplatform) call them,
// and the ExportField attribute. The calls reach the Java-side classes through the Java VM stand-in (Jvm.cs).
using System;

namespace Java.Interop
{
    /// <summary>
    /// Member calls go to the Jvm class by type name and encoded member string instead of through
    /// JNI.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportFieldAttribute : Attribute
    {
        public ExportFieldAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public struct JniObjectReference
    {
        public JniObjectReference(IntPtr handle) { Handle = handle; }
        public IntPtr Handle { get; }
    }

    public struct JniArgumentValue
    {
        readonly long value;
        readonly double real;
        internal long Raw => value;
        internal double Real => real;
        public JniArgumentValue(IntPtr value) { this.value = (long)value; real = 0; }
        public JniArgumentValue(int value) { this.value = value; real = 0; }
        public JniArgumentValue(long value) { this.value = value; real = 0; }
        public JniArgumentValue(bool value) { this.value = value ? 1 : 0; real = 0; }
        public JniArgumentValue(float value) { this.value = 0; real = value; }
        public JniArgumentValue(double value) { this.value = 0; real = value; }
    }

    public sealed class JniPeerType
    {
        public JniPeerType(string name) { Name = name; }
        public string Name { get; }
        /// <summary>
        /// This is always a zero handle, while the real type gives its class reference.
        /// </summary>
        public JniObjectReference PeerReference => new JniObjectReference(IntPtr.Zero);
    }

    public class JniPeerMembers
    {
        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            ManagedPeerType = managedPeerType;
            JniPeerType = new JniPeerType(jniPeerTypeName);
            StaticMethods = new JniStaticMethods(jniPeerTypeName);
            StaticFields = new JniStaticFields(jniPeerTypeName);
            InstanceMethods = new JniInstanceMethods(jniPeerTypeName);
            InstanceFields = new JniInstanceFields();
        }

        public Type ManagedPeerType { get; }
        public JniPeerType JniPeerType { get; }
        public JniStaticMethods StaticMethods { get; }
        public JniStaticFields StaticFields { get; }
        public JniInstanceMethods InstanceMethods { get; }
        public JniInstanceFields InstanceFields { get; }

        static JniObjectReference Ref(object value) => new JniObjectReference(Jvm.Ref(value));

        public sealed unsafe class JniStaticMethods
        {
            readonly string type;
            internal JniStaticMethods(string type) { this.type = type; }
            public JniObjectReference InvokeObjectMethod(string encodedMember, JniArgumentValue* parameters) => Ref(Jvm.Invoke(type, encodedMember, null, parameters));
            public bool InvokeBooleanMethod(string encodedMember, JniArgumentValue* parameters) => (bool)Jvm.Invoke(type, encodedMember, null, parameters);
            public void InvokeVoidMethod(string encodedMember, JniArgumentValue* parameters) => Jvm.Invoke(type, encodedMember, null, parameters);
        }

        public sealed class JniStaticFields
        {
            readonly string type;
            internal JniStaticFields(string type) { this.type = type; }
            public JniObjectReference GetObjectValue(string encodedMember) => Ref(Jvm.StaticField(type, encodedMember));
        }

        public sealed unsafe class JniInstanceMethods
        {
            readonly string type;
            internal JniInstanceMethods(string type) { this.type = type; }
            public JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters)
                => Ref(Jvm.Invoke(type, "<init>." + constructorSignature, null, parameters));
            /// <summary>
            /// This does nothing, because StartCreateInstance's call to the Jvm already builds the
            /// object.
            /// </summary>
            public void FinishCreateInstance(string constructorSignature, IJavaPeerable self, JniArgumentValue* parameters) { }
            public JniObjectReference InvokeVirtualObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Ref(Jvm.Invoke(type, encodedMember, Jvm.Object(self), parameters));
            public bool InvokeVirtualBooleanMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => (bool)Jvm.Invoke(type, encodedMember, Jvm.Object(self), parameters);
            public void InvokeVirtualVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Jvm.Invoke(type, encodedMember, Jvm.Object(self), parameters);
            public int InvokeAbstractInt32Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => (int)Jvm.Invoke(type, encodedMember, Jvm.Object(self), parameters);
        }

        /// <summary>Instance fields, kept on the Java object by name.</summary>
        public sealed class JniInstanceFields
        {
            /// <summary>
            /// A field is keyed by the member text before its first dot, and a field that was never
            /// set reads as null, false or 0 rather than failing.
            /// </summary>
            static object Get(string member, IJavaPeerable self) => Jvm.Object(self).Fields.TryGetValue(member.Substring(0, member.IndexOf('.')), out var v) ? v : null;
            static void Set(string member, IJavaPeerable self, object value) => Jvm.Object(self).Fields[member.Substring(0, member.IndexOf('.'))] = value;

            public JniObjectReference GetObjectValue(string encodedMember, IJavaPeerable self) => Ref(Get(encodedMember, self));
            public bool GetBooleanValue(string encodedMember, IJavaPeerable self) => Get(encodedMember, self) is bool b && b;
            public int GetInt32Value(string encodedMember, IJavaPeerable self) => Get(encodedMember, self) is int i ? i : 0;
            public long GetInt64Value(string encodedMember, IJavaPeerable self) => Get(encodedMember, self) is long l ? l : 0;
            public void SetValue(string encodedMember, IJavaPeerable self, JniObjectReference value) => Set(encodedMember, self, Jvm.Value(value.Handle));
            public void SetValue(string encodedMember, IJavaPeerable self, bool value) => Set(encodedMember, self, value);
            public void SetValue(string encodedMember, IJavaPeerable self, int value) => Set(encodedMember, self, value);
            public void SetValue(string encodedMember, IJavaPeerable self, long value) => Set(encodedMember, self, value);
        }
    }

    /// <summary>A Java peer (Java.Lang.Object is one).</summary>
    public interface IJavaPeerable { }
}
