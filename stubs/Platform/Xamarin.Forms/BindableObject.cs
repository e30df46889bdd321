// Stands in for Xamarin.Forms' property system: BindableObject, BindableProperty, Binding and the
// binding engine (paths on the BindingContext, INotifyPropertyChanged sources, two-way bindings),
// and the element tree (Element, VisualElement, View) with the BindingContext passed down.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        internal BindingPropertyChangedDelegate PropertyChanged;
        internal Func<BindableObject, object> DefaultValueCreator;

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
        {
            if (defaultValue == null && returnType.IsValueType)
                defaultValue = Activator.CreateInstance(returnType);
            return new BindableProperty
            {
                PropertyName = propertyName, ReturnType = returnType, DeclaringType = declaringType, DefaultValue = defaultValue,
                DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode,
                PropertyChanged = propertyChanged
            };
        }

        internal static BindableProperty Of<TDeclarer, TValue>(string name, TValue defaultValue = default(TValue),
            BindingMode mode = BindingMode.OneWay, BindingPropertyChangedDelegate changed = null)
            => Create(name, typeof(TValue), typeof(TDeclarer), defaultValue, mode, propertyChanged: changed);
    }

    /// <summary>A binding applied to one property of one target: follows its path and listens for changes.</summary>
    class BindingExpression
    {
        readonly BindableObject target;
        readonly BindableProperty property;
        readonly string path;
        readonly List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>> listening =
            new List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>>();
        object leaf;
        PropertyInfo leafProperty;

        public BindingExpression(BindableObject target, BindableProperty property, string path)
        {
            this.target = target; this.property = property; this.path = path;
        }

        /// <summary>
        /// The mode always comes from the property's default here, because SetBinding takes only a
        /// path; a Xamarin.Forms Binding can carry its own mode, source, converter and string
        /// format.
        /// </summary>
        BindingMode Mode => property.DefaultBindingMode;

        public void Detach()
        {
            foreach (var l in listening) l.Key.PropertyChanged -= l.Value;
            listening.Clear();
        }

        public void Apply()
        {
            Detach();
            leaf = null; leafProperty = null;
            object value = target.BindingContext;
            // Only dotted names are followed, so an indexer part such as Items[0], which
            // Xamarin.Forms accepts, is looked up as a plain member name, is not found, and the
            // target gets the property's default.
            var parts = string.IsNullOrEmpty(path) || path == "." ? new string[0] : path.Split('.');
            bool found = value != null;
            for (int i = 0; i < parts.Length && value != null; i++)
            {
                var part = parts[i];
                if (Mode != BindingMode.OneTime && value is INotifyPropertyChanged inpc)
                {
                    PropertyChangedEventHandler handler = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == part) Apply();
                    };
                    inpc.PropertyChanged += handler;
                    listening.Add(new KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>(inpc, handler));
                }
                var prop = value.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
                if (prop == null)
                {
                    // Unlike Xamarin.Forms, which binds only to properties, a public field on the
                    // path is read here too; a field never becomes the leaf, so a two-way binding
                    // never writes back into it.
                    var field = value.GetType().GetField(part, BindingFlags.Public | BindingFlags.Instance);
                    if (field == null) { found = false; value = null; break; }
                    value = field.GetValue(value);
                    continue;
                }
                if (i == parts.Length - 1) { leaf = value; leafProperty = prop; }
                value = prop.GetValue(value);
            }
            if (Mode == BindingMode.OneWayToSource)
            {
                PushBack(target.GetValue(property));
                return;
            }
            if (!found && value == null)
            {
                target.SetValueFromBinding(property, property.DefaultValue);
                return;
            }
            target.SetValueFromBinding(property, ConvertTo(value, property.ReturnType, property.DefaultValue));
        }

        /// <summary>The target's value changed: a two-way binding writes it to the source.</summary>
        public void PushBack(object value)
        {
            if (Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource) return;
            if (leaf == null || leafProperty == null || !leafProperty.CanWrite) return;
            var converted = ConvertTo(value, leafProperty.PropertyType, null);
            if (Equals(leafProperty.GetValue(leaf), converted)) return;
            leafProperty.SetValue(leaf, converted);
        }

        internal static object ConvertTo(object value, Type type, object fallback)
        {
            if (value == null) return type.IsValueType ? fallback : null;
            if (type.IsInstanceOfType(value)) return value;
            if (type == typeof(string)) return value.ToString();
            if (type == typeof(ImageSource) && value is string s) return ImageSource.FromFile(s);
            try
            {
                var t = Nullable.GetUnderlyingType(type) ?? type;
                if (t.IsEnum) return Enum.ToObject(t, value);
                return System.Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
            }
            catch (Exception) { return fallback; }
        }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, BindingExpression> bindings = new Dictionary<BindableProperty, BindingExpression>();
        object bindingContext;
        bool contextSetHere;
        bool fromBinding;

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create("BindingContext", typeof(object), typeof(BindableObject));

        /// <summary>
        /// No PropertyChanging event is raised before a value changes, unlike Xamarin.Forms'
        /// BindableObject.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get { return bindingContext; }
            set { contextSetHere = value != null; SetContext(value); }
        }

        internal void SetInheritedContext(object value)
        {
            if (!contextSetHere) SetContext(value);
        }

        void SetContext(object value)
        {
            if (ReferenceEquals(bindingContext, value)) return;
            bindingContext = value;
            foreach (var b in bindings.Values.ToList()) b.Apply();
            OnBindingContextChanged();
            OnPropertyChanged("BindingContext");
        }

        protected virtual void OnBindingContextChanged()
        {
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }

        public object GetValue(BindableProperty property)
        {
            if (property == BindingContextProperty) return bindingContext;
            if (values.TryGetValue(property, out var v)) return v;
            if (property.DefaultValueCreator != null)
            {
                v = property.DefaultValueCreator(this);
                values[property] = v;
                return v;
            }
            return property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (property == BindingContextProperty) { BindingContext = value; return; }
            var old = GetValue(property);
            if (Equals(old, value)) { values[property] = value; return; }
            values[property] = value;
            property.PropertyChanged?.Invoke(this, old, value);
            OnPropertyChanged(property.PropertyName);
            if (!fromBinding && bindings.TryGetValue(property, out var b)) b.PushBack(value);
        }

        internal void SetValueFromBinding(BindableProperty property, object value)
        {
            fromBinding = true;
            try { SetValue(property, value); }
            finally { fromBinding = false; }
        }

        /// <summary>Binds the property to a path of the BindingContext, in the property's default mode.</summary>
        public void SetBinding(BindableProperty targetProperty, string path)
        {
            if (bindings.TryGetValue(targetProperty, out var old)) old.Detach();
            var expression = new BindingExpression(this, targetProperty, path);
            bindings[targetProperty] = expression;
            expression.Apply();
        }

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }

    public class Element : BindableObject
    {
        Element parent;

        public Element Parent
        {
            get { return parent; }
            set
            {
                if (parent == value) return;
                parent = value;
                if (value != null) SetInheritedContext(value.BindingContext);
                OnParentSet();
                OnPropertyChanged("Parent");
                if (IsOnScreen(value)) AttachRenderers();
            }
        }

        static bool IsOnScreen(Element e)
        {
            for (; e != null; e = e.Parent)
                if (e is Page page && page.Attached) return true;
            return false;
        }

        /// <summary>As on Android, an element gets its renderer when it comes on the screen, with its page or added to a shown page.</summary>
        internal void AttachRenderers()
        {
            global::Platform.Phone.NativeViewFor(this);
            foreach (var child in ChildElements.ToList()) child?.AttachRenderers();
        }

        protected virtual void OnParentSet() { }

        /// <summary>The elements below this one, in layout order (the screen walks them).</summary>
        internal virtual IEnumerable<Element> ChildElements => Enumerable.Empty<Element>();

        internal void Adopt(Element child)
        {
            if (child != null) child.Parent = this;
        }

        internal void Release(Element child)
        {
            if (child != null && child.Parent == this) child.Parent = null;
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in ChildElements.ToList()) child?.SetInheritedContext(BindingContext);
            base.OnBindingContextChanged();
        }
    }

    /// <summary>A list of child elements that sets each child's Parent.</summary>
    public class ElementCollection<T> : ObservableCollection<T> where T : Element
    {
        readonly Element owner;
        internal ElementCollection(Element owner) { this.owner = owner; }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            owner.Adopt(item);
        }

        protected override void SetItem(int index, T item)
        {
            owner.Release(this[index]);
            base.SetItem(index, item);
            owner.Adopt(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            owner.Release(item);
        }

        protected override void ClearItems()
        {
            var items = this.ToList();
            base.ClearItems();
            foreach (var item in items) owner.Release(item);
        }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public VisualElement VisualElement { get; private set; }
        public bool IsFocused { get; private set; }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Of<VisualElement, bool>("IsVisible", true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Of<VisualElement, bool>("IsEnabled", true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Of<VisualElement, Color>("BackgroundColor", Color.Default);
        /// <summary>
        /// Xamarin.Forms clamps Opacity to the range 0 to 1; this stub stores any value, so 1.5
        /// stays 1.5.
        /// </summary>
        public static readonly BindableProperty OpacityProperty = BindableProperty.Of<VisualElement, double>("Opacity", 1.0);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Of<VisualElement, double>("WidthRequest", -1.0);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Of<VisualElement, double>("HeightRequest", -1.0);
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Of<VisualElement, double>("MinimumWidthRequest", -1.0);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Of<VisualElement, double>("MinimumHeightRequest", -1.0);

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }

        Rectangle bounds = new Rectangle(0, 0, -1, -1);
        public Rectangle Bounds => bounds;
        public double X => bounds.X;
        public double Y => bounds.Y;
        /// <summary>
        /// Before the first Layout this falls back to WidthRequest, for example 120 when only
        /// WidthRequest is 120; in Xamarin.Forms Width stays -1 until the element is laid out.
        /// </summary>
        public double Width => bounds.Width >= 0 ? bounds.Width : WidthRequest;
        public double Height => bounds.Height >= 0 ? bounds.Height : HeightRequest;

        /// <summary>
        /// SizeChanged is raised on every call, even with an unchanged size, and no PropertyChanged
        /// is raised for X, Y, Width or Height; Xamarin.Forms raises SizeChanged only when the size
        /// changes.
        /// </summary>
        public void Layout(Rectangle bounds)
        {
            this.bounds = bounds;
            SizeChanged?.Invoke(this, EventArgs.Empty);
        }
        public event EventHandler SizeChanged;

        public bool IsFocused { get; private set; }
        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        static VisualElement focused;

        /// <summary>Takes the focus (the one focused element loses it first).</summary>
        public bool Focus()
        {
            // Focus changes at once and the result is always true; in Xamarin.Forms the request
            // goes to the platform view, the result tells whether focus was taken, and IsFocused
            // is a bindable property with change notification.
            if (IsFocused) return true;
            if (focused != null && focused != this) focused.Unfocus();
            focused = this;
            IsFocused = true;
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            if (!IsFocused) return;
            IsFocused = false;
            if (focused == this) focused = null;
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Of<View, LayoutOptions>("HorizontalOptions", LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Of<View, LayoutOptions>("VerticalOptions", LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Of<View, Thickness>("Margin");

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }

        /// <summary>
        /// A plain list: Xamarin.Forms keeps gesture recognizers in an observable collection and
        /// makes the view their parent.
        /// </summary>
        readonly List<IGestureRecognizer> gestures = new List<IGestureRecognizer>();
        public IList<IGestureRecognizer> GestureRecognizers => gestures;
    }
}
