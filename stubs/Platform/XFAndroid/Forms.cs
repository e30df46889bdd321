// Stands in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init and Forms.Context,
// FormsAppCompatActivity (LoadApplication; the activity's lifecycle drives the Forms application's start, sleep and
// resume), ViewRenderer, ElementChangedEventArgs, the ExportRenderer attribute and the renderer registry that hands
// the screen the native view an exported renderer made for an element; and Xamarin.FormsMaps.Init.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Platform;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target) { HandlerType = handler; TargetType = target; }
        public Type HandlerType { get; }
        public Type TargetType { get; }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>The activity Forms was started with.</summary>
        [Obsolete("Context is obsolete as of version 2.5.")]
        public static global::Android.Content.Context Context { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            IsInitialized = true;
            Xamarin.Forms.Platform.Android.Renderers.Install();
        }
    }
}

namespace Xamarin
{
    public static class FormsMaps
    {
        public static bool IsInitialized { get; private set; }
        /// <summary>
        /// Only sets the flag; Xamarin's own Init also initializes the Google Maps services with
        /// the activity.
        /// </summary>
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) => IsInitialized = true;
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    /// <summary>The activity that hosts a Forms application: OnStart after OnCreate starts it, OnStop puts it to sleep,
    /// OnRestart and OnStart resume it.</summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        enum Step { None, Create, Start, Restart, Resume, Pause, Stop }
        Step previous = Step.None, current = Step.None;
        Xamarin.Forms.Application application;

        public FormsAppCompatActivity() { }

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            // Only records the application and makes it current; no native page is made for its
            // MainPage, whereas Forms' activity sets its content to the main page's renderer.
            this.application = application;
            Xamarin.Forms.Application.Current = application;
        }

        void Moved(Step step)
        {
            previous = current;
            current = step;
            if (application == null) return;
            if (previous == Step.Create && current == Step.Start) application.SendStart();
            else if (previous == Step.Restart && current == Step.Start) application.SendResume();
            else if (previous == Step.Pause && current == Step.Stop) application.SendSleep();
        }

        protected override void OnCreate(global::Android.OS.Bundle savedInstanceState) => Moved(Step.Create);
        protected override void OnStart() => Moved(Step.Start);
        protected override void OnRestart() => Moved(Step.Restart);
        protected override void OnResume() => Moved(Step.Resume);
        protected override void OnPause() => Moved(Step.Pause);
        protected override void OnStop() => Moved(Step.Stop);
    }

    /// <summary>What the registry needs of any renderer.</summary>
    internal interface IRenderer
    {
        void SetElement(Element element);
        INativeView NativeView { get; }
    }

    public class ViewRenderer<TView, TNativeView> : global::Android.Views.ViewGroup, IRenderer
        where TView : View where TNativeView : global::Android.Views.View
    {
        public ViewRenderer(global::Android.Content.Context context) : base(context) { }

        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        /// <summary>
        /// Only keeps the control; Forms' renderer also adds it as a child of this view group and
        /// lays it out, which this one doesn't do.
        /// </summary>
        protected void SetNativeControl(TNativeView control) => Control = control;

        public void SetElement(Element element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= ElementPropertyChanged;
            Element = (TView)element;
            if (Element != null) Element.PropertyChanged += ElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
        }

        void ElementPropertyChanged(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        internal virtual INativeView NativeView => new NoNativeView();
        INativeView IRenderer.NativeView => NativeView;
    }

    class NoNativeView : INativeView
    {
        public IEnumerable<string> Describe() => Enumerable.Empty<string>();
        public IEnumerable<KeyValuePair<string, Action>> Tappables() => Enumerable.Empty<KeyValuePair<string, Action>>();
        public bool MapTap(double latitude, double longitude) => false;
    }

    /// <summary>The exported renderers ([assembly: ExportRenderer]); one renderer per element, made as Android makes it.</summary>
    internal static class Renderers
    {
        static Dictionary<Type, Type> exported;
        static readonly ConditionalWeakTable<Element, IRenderer> made = new ConditionalWeakTable<Element, IRenderer>();

        public static void Install() => Phone.NativeViewFor = element => element is Element e ? For(e)?.NativeView : null;

        static Dictionary<Type, Type> Exported()
        {
            if (exported != null) return exported;
            var map = new Dictionary<Type, Type>();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic) continue;
                try
                {
                    foreach (var a in asm.GetCustomAttributes<ExportRendererAttribute>()) map[a.HandlerType] = a.TargetType;
                }
                catch (Exception) { }
            }
            return exported = map;
        }

        static Type RendererTypeFor(Type elementType)
        {
            var map = Exported();
            for (var t = elementType; t != null; t = t.BaseType)
                if (map.TryGetValue(t, out var r)) return r;
            return null;
        }

        /// <summary>The element's renderer, made and handed its element the first time the element is shown.</summary>
        public static IRenderer For(Element element)
        {
            if (made.TryGetValue(element, out var renderer)) return renderer;
            var type = RendererTypeFor(element.GetType());
            if (type == null || !typeof(IRenderer).IsAssignableFrom(type)) return null;
            var withContext = type.GetConstructor(new[] { typeof(global::Android.Content.Context) });
            renderer = (IRenderer)(withContext != null ? withContext.Invoke(new object[] { Forms.Context }) : Activator.CreateInstance(type));
            made.Add(element, renderer);
            renderer.SetElement(element);
            if (renderer is Xamarin.Forms.Maps.Android.MapRenderer map) map.DeliverMap();
            return renderer;
        }
    }
}
