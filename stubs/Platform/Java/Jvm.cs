// Stands in for the Java VM behind JNI, which can't be had here: a heap of Java objects by handle (strings, arrays,
// sets and the Java-side classes of stubs/Platform/WebRtc), the calls JniPeerMembers makes on those classes by member
// name and JNI signature, and the calls back from Java into a managed implementation through its binding's connector.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.Runtime;

namespace Java.Interop
{
    /// <summary>Marks a class of the Java side with its JNI name.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    sealed class JavaClassAttribute : Attribute
    {
        public JavaClassAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>An object on the Java side; its handle is its identity, its fields are kept by name.</summary>
    class JavaObject
    {
        public readonly IntPtr Handle;
        public readonly Dictionary<string, object> Fields = new Dictionary<string, object>();
        public JavaObject() { Handle = Jvm.Add(this, true); }
    }

    /// <summary>A Java enum constant: its name and ordinal, in the order its class declares them.</summary>
    class JavaEnum : JavaObject
    {
        static readonly Dictionary<Type, List<JavaEnum>> constants = new Dictionary<Type, List<JavaEnum>>();
        public readonly string Name;
        public readonly int Ordinal;

        protected JavaEnum(string name)
        {
            Name = name;
            lock (constants)
            {
                if (!constants.TryGetValue(GetType(), out var list)) constants[GetType()] = list = new List<JavaEnum>();
                Ordinal = list.Count;
                list.Add(this);
            }
        }

        public static object[] values(Type type)
        {
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            lock (constants) return constants[type].ToArray<object>();
        }

        public static JavaEnum valueOf(Type type, string name)
            => (JavaEnum)values(type).FirstOrDefault(c => ((JavaEnum)c).Name == name) ?? throw new Java.Lang.Exception("No enum constant " + type.Name + "." + name);

        public override string ToString() => Name;
    }

    static class Jvm
    {
        static readonly Dictionary<IntPtr, (object value, bool kept)> heap = new Dictionary<IntPtr, (object, bool)>();
        static long next = 0x40000000;
        static Dictionary<string, Type> classes;

        public static IntPtr Add(object value, bool kept)
        {
            lock (heap)
            {
                var h = new IntPtr(++next);
                heap[h] = (value, kept);
                return h;
            }
        }

        /// <summary>A handle for a Java value: a managed peer's own, a Java object's identity, else a new local reference.</summary>
        public static IntPtr Ref(object value) => value switch
        {
            null => IntPtr.Zero,
            Java.Lang.Object peer => peer.Handle,
            JavaObject o => o.Handle,
            _ => Add(value, false),
        };

        /// <summary>The Java value a handle refers to (a managed peer when the object lives on the managed side).</summary>
        public static object Value(IntPtr handle)
        {
            if (handle == IntPtr.Zero) return null;
            lock (heap) if (heap.TryGetValue(handle, out var v)) return v.value;
            return Java.Lang.Object.Peer(handle);
        }

        public static void Delete(IntPtr handle)
        {
            lock (heap) if (heap.TryGetValue(handle, out var v) && !v.kept) heap.Remove(handle);
        }

        public static JavaObject Object(IJavaPeerable self) => (JavaObject)Value(((Java.Lang.Object)self).Handle);

        static Type Class(string name)
        {
            lock (heap) classes ??= typeof(Jvm).Assembly.GetTypes().Where(t => t.GetCustomAttribute<JavaClassAttribute>() != null)
                .ToDictionary(t => t.GetCustomAttribute<JavaClassAttribute>().Name);
            return classes.TryGetValue(name, out var t) ? t : null;
        }

        /// <summary>The JNI type codes of a signature's parameters, then of its return type.</summary>
        static List<char> Codes(string signature)
        {
            var codes = new List<char>();
            for (int i = 0; i < signature.Length; i++)
            {
                char c = signature[i];
                if (c == '(' || c == ')') continue;
                int start = i;
                while (signature[i] == '[') i++;
                if (signature[i] == 'L') i = signature.IndexOf(';', i);
                codes.Add(start < i || c == 'L' ? 'L' : c);
            }
            return codes;
        }

        /// <summary>Calls a member ("name.(signature)") of a Java class: static when self is null, "&lt;init&gt;" makes an object.</summary>
        public static unsafe object Invoke(string className, string member, JavaObject self, JniArgumentValue* parameters)
        {
            int dot = member.IndexOf('.');
            string name = member.Substring(0, dot);
            var codes = Codes(member.Substring(dot + 1));
            var args = new object[codes.Count - 1];
            for (int i = 0; i < args.Length; i++)
                args[i] = codes[i] switch
                {
                    'Z' => parameters[i].Raw != 0,
                    'I' => (int)parameters[i].Raw,
                    'J' => parameters[i].Raw,
                    'F' or 'D' => parameters[i].Real,
                    _ => Value(new IntPtr(parameters[i].Raw)),
                };
            var type = self?.GetType() ?? Class(className);
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
            if (name == "<init>")
                return type == null ? new JavaObject() : Activator.CreateInstance(type, all & ~BindingFlags.Static, null, args, null);
            if (type != null && type.IsSubclassOf(typeof(JavaEnum)) && (name == "values" || name == "valueOf"))
                return name == "values" ? JavaEnum.values(type) : JavaEnum.valueOf(type, (string)args[0]);
            var method = type?.GetMethods(all).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length)
                ?? throw new Java.Lang.Exception("NoSuchMethodError: " + className + "." + member);
            return method.Invoke(self, args);
        }

        /// <summary>A static field of a Java class (an enum's constants).</summary>
        public static object StaticField(string className, string member)
        {
            var type = Class(className);
            var field = type?.GetField(member.Substring(0, member.IndexOf('.')), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            return field != null ? field.GetValue(null) : throw new Java.Lang.Exception("NoSuchFieldError: " + className + "." + member);
        }

        /// <summary>Calls a Java method on an object implemented on the managed side, through its binding's native callback.</summary>
        public static void Callback(object target, string name, string signature, params object[] args)
        {
            var peer = (Java.Lang.Object)target;
            var register = peer.GetType().GetInterfaces().SelectMany(i => i.GetMethods()).Select(m => m.GetCustomAttribute<RegisterAttribute>())
                .First(r => r != null && r.Name == name && r.Signature == signature);
            var connector = register.Connector.Split(':', ',');
            var invoker = peer.GetType().GetInterfaces().Select(i => i.Assembly.GetType(connector[1].Replace('/', '+'))).First(t => t != null);
            var handler = (Delegate)invoker.GetMethod(connector[0], BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).Invoke(null, null);
            var handles = args.Select(a => a is bool || a is int || a is long ? a : Ref(a)).ToArray();
            handler.DynamicInvoke(new object[] { IntPtr.Zero, peer.Handle }.Concat(handles).ToArray());
            foreach (var h in handles.OfType<IntPtr>()) Delete(h);
        }

        /// <summary>The managed peers of the items of a Java array or set.</summary>
        public static IEnumerable<object> Peers(IntPtr handle, Type type)
            => (Value(handle) as IEnumerable ?? Array.Empty<object>()).Cast<object>().Select(o => Java.Lang.Object.GetObject(Ref(o), type));
    }
}
