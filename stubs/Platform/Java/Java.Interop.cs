// Stands in for Java.Interop: JniPeerMembers (static and instance methods and fields of a bound Java class),
// JniArgumentValue, JniObjectReference and JniPeerType, as the generated WebRTC bindings (002_Multiplatform) call them,
// and the ExportField attribute. There is no JVM: invocations return defaults and fields keep their values per object.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Java.Interop
{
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
        public JniObjectReference PeerReference => new JniObjectReference(IntPtr.Zero);
    }

    public class JniPeerMembers
    {
        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            ManagedPeerType = managedPeerType;
            JniPeerType = new JniPeerType(jniPeerTypeName);
            StaticMethods = new JniStaticMethods();
            StaticFields = new JniStaticFields();
            InstanceMethods = new JniInstanceMethods();
            InstanceFields = new JniInstanceFields();
        }

        public Type ManagedPeerType { get; }
        public JniPeerType JniPeerType { get; }
        public JniStaticMethods StaticMethods { get; }
        public JniStaticFields StaticFields { get; }
        public JniInstanceMethods InstanceMethods { get; }
        public JniInstanceFields InstanceFields { get; }

        public sealed unsafe class JniStaticMethods
        {
            public JniObjectReference InvokeObjectMethod(string encodedMember, JniArgumentValue* parameters) => default;
            public bool InvokeBooleanMethod(string encodedMember, JniArgumentValue* parameters) => false;
            public void InvokeVoidMethod(string encodedMember, JniArgumentValue* parameters) { }
        }

        public sealed class JniStaticFields
        {
            public JniObjectReference GetObjectValue(string encodedMember) => default;
        }

        public sealed unsafe class JniInstanceMethods
        {
            public JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters) => default;
            public void FinishCreateInstance(string constructorSignature, IJavaPeerable self, JniArgumentValue* parameters) { }
            public JniObjectReference InvokeVirtualObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => default;
            public bool InvokeVirtualBooleanMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => false;
            public void InvokeVirtualVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) { }
            public int InvokeAbstractInt32Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => 0;
        }

        /// <summary>Instance fields, kept per object.</summary>
        public sealed class JniInstanceFields
        {
            readonly ConditionalWeakTable<object, Dictionary<string, object>> values = new ConditionalWeakTable<object, Dictionary<string, object>>();
            Dictionary<string, object> Of(object self) => values.GetOrCreateValue(self);
            object Get(string member, object self) { var d = Of(self); lock (d) return d.TryGetValue(member, out var v) ? v : null; }
            void Set(string member, object self, object value) { var d = Of(self); lock (d) d[member] = value; }

            public JniObjectReference GetObjectValue(string encodedMember, IJavaPeerable self) => Get(encodedMember, self) is JniObjectReference r ? r : default;
            public bool GetBooleanValue(string encodedMember, IJavaPeerable self) => Get(encodedMember, self) is bool b && b;
            public int GetInt32Value(string encodedMember, IJavaPeerable self) => Get(encodedMember, self) is int i ? i : 0;
            public long GetInt64Value(string encodedMember, IJavaPeerable self) => Get(encodedMember, self) is long l ? l : 0;
            public void SetValue(string encodedMember, IJavaPeerable self, JniObjectReference value) => Set(encodedMember, self, value);
            public void SetValue(string encodedMember, IJavaPeerable self, bool value) => Set(encodedMember, self, value);
            public void SetValue(string encodedMember, IJavaPeerable self, int value) => Set(encodedMember, self, value);
            public void SetValue(string encodedMember, IJavaPeerable self, long value) => Set(encodedMember, self, value);
        }
    }

    /// <summary>A Java peer (Java.Lang.Object is one).</summary>
    public interface IJavaPeerable { }
}
