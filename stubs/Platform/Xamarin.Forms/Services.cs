// Stands in for Xamarin.Forms' services: Device (main-thread dispatch, platform, OpenUri), MessagingCenter
// (by sender type, argument type and message), DependencyService (Register, Get, and the implementations
// named by [assembly: Dependency]), plus the namespaces Xamarin.Forms.Xaml, .Internals and .PlatformConfiguration.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string Android = "Android";
        public const string iOS = "iOS";
        public const string UWP = "UWP";

        /// <summary>
        /// Fixed to Android in this stub; Xamarin.Forms reports the platform the app is running on.
        /// </summary>
        public static string RuntimePlatform => Android;

        /// <summary>Queues the action on the main thread (always later, as Android's handler does).</summary>
        public static void BeginInvokeOnMainThread(Action action) => global::Platform.MainThread.Post(action);

        /// <summary>
        /// Only prints the URI in this stub; Xamarin.Forms hands it to the platform to open.
        /// </summary>
        public static void OpenUri(Uri uri) => global::Platform.Phone.Print("open " + uri);
    }

    public static class MessagingCenter
    {
        // As Xamarin.Forms holds them: the subscriber weakly, and the callback's target weakly when it is the
        // subscriber (else strongly), so a page that is gone and collected stops answering.
        class Subscription
        {
            public WeakReference Subscriber;
            public string Message;
            public Type SenderType;
            public Type ArgsType;
            public object Source;
            public MethodInfo Method;
            public object StrongTarget;
            public WeakReference WeakTarget;

            public object Target => WeakTarget != null ? WeakTarget.Target : StrongTarget;
            public bool Dead => !Subscriber.IsAlive || (WeakTarget != null && !WeakTarget.IsAlive);
        }

        static readonly List<Subscription> subscriptions = new List<Subscription>();

        static void Add(object subscriber, string message, Type sender, Type args, object source, Delegate callback)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            if (callback == null) throw new ArgumentNullException("callback");
            bool weak = callback.Target == subscriber;
            lock (subscriptions)
                subscriptions.Add(new Subscription
                {
                    Subscriber = new WeakReference(subscriber), Message = message, SenderType = sender, ArgsType = args, Source = source,
                    Method = callback.Method, StrongTarget = weak ? null : callback.Target, WeakTarget = weak ? new WeakReference(subscriber) : null
                });
        }

        static void Remove(object subscriber, string message, Type sender, Type args)
        {
            lock (subscriptions)
                subscriptions.RemoveAll(s => s.Dead || (s.Subscriber.Target == subscriber && s.Message == message && s.SenderType == sender && s.ArgsType == args));
        }

        static void Deliver(object sender, string message, Type senderType, Type argsType, object args)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            List<Subscription> matching;
            lock (subscriptions)
            {
                subscriptions.RemoveAll(s => s.Dead);
                matching = subscriptions.Where(s => s.Message == message && s.SenderType == senderType && s.ArgsType == argsType
                    && (s.Source == null || s.Source == sender)).ToList();
            }
            foreach (var s in matching)
            {
                bool still;
                object target = s.Target;
                lock (subscriptions) still = subscriptions.Contains(s) && s.Subscriber.IsAlive;
                if (still && (target != null || s.Method.IsStatic))
                    s.Method.Invoke(target, argsType == null ? new[] { sender } : new[] { sender, args });
            }
        }

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
            => Add(subscriber, message, typeof(TSender), null, source, callback);

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
            => Add(subscriber, message, typeof(TSender), typeof(TArgs), source, callback);

        public static void Send<TSender>(TSender sender, string message) where TSender : class
            => Deliver(sender, message, typeof(TSender), null, null);

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
            => Deliver(sender, message, typeof(TSender), typeof(TArgs), args);

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
            => Remove(subscriber, message, typeof(TSender), null);

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
            => Remove(subscriber, message, typeof(TSender), typeof(TArgs));
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        internal Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly List<Type> registered = new List<Type>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();

        public static void Register<T>() where T : class => Register(typeof(T));

        static void Register(Type type)
        {
            lock (registered) if (!registered.Contains(type)) registered.Add(type);
        }

        /// <summary>Registers the types named by [assembly: Dependency] in every loaded assembly not yet looked at.</summary>
        static void Scan()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                lock (registered)
                {
                    if (!scanned.Add(assembly)) continue;
                }
                if (assembly.IsDynamic) continue;
                foreach (var attribute in assembly.GetCustomAttributes<DependencyAttribute>())
                    Register(attribute.Implementor);
            }
        }

        public static T Get<T>() where T : class
        {
            Scan();
            Type impl;
            lock (registered) impl = registered.FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
            if (impl == null) return null;
            lock (instances)
            {
                if (!instances.TryGetValue(impl, out var instance))
                    instances[impl] = instance = Activator.CreateInstance(impl);
                return (T)instance;
            }
        }
    }
}

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }
}

namespace Xamarin.Forms.Internals
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class Android { }
    public sealed class iOS { }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    public enum UIModalPresentationStyle { FullScreen, FormSheet }
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
    public enum WindowSoftInputModeAdjust { Pan, Resize, Unspecified }

    public static class Application
    {
        public static readonly BindableProperty WindowSoftInputModeAdjustProperty = BindableProperty.Create("WindowSoftInputModeAdjust",
            typeof(WindowSoftInputModeAdjust), typeof(Application), WindowSoftInputModeAdjust.Pan);

        public static void SetWindowSoftInputModeAdjust(BindableObject element, WindowSoftInputModeAdjust value)
            => element.SetValue(WindowSoftInputModeAdjustProperty, value);

    }
}
