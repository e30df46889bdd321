// Stands in for Xamarin.Forms' layouts: Layout, Layout<T>, StackLayout, Grid (rows, columns, spans),
// ScrollView, ContentView and Frame; children get their Parent and the BindingContext passed down.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Of<Layout, Thickness>("Padding");
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsClippedToBounds { get; set; }
    }

    public abstract class Layout<T> : Layout where T : View
    {
        readonly ElementCollection<T> children;
        protected Layout() { children = new ElementCollection<T>(this); }
        public IList<T> Children => children;
        internal ElementCollection<T> ChildList => children;
        internal override IEnumerable<Element> ChildElements => children;
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Of<StackLayout, StackOrientation>("Orientation");
        public static readonly BindableProperty SpacingProperty = BindableProperty.Of<StackLayout, double>("Spacing", 6.0);
        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    public sealed class RowDefinition
    {
        public RowDefinition() { Height = GridLength.Star; }
        public GridLength Height { get; set; }
    }

    public sealed class ColumnDefinition
    {
        public ColumnDefinition() { Width = GridLength.Star; }
        public GridLength Width { get; set; }
    }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.Of<Grid, int>("Row");
        public static readonly BindableProperty ColumnProperty = BindableProperty.Of<Grid, int>("Column");
        public static readonly BindableProperty RowSpanProperty = BindableProperty.Of<Grid, int>("RowSpan", 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.Of<Grid, int>("ColumnSpan", 1);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Of<Grid, double>("ColumnSpacing", 6.0);

        public static int GetRow(BindableObject b) => (int)b.GetValue(RowProperty);
        public static int GetColumn(BindableObject b) => (int)b.GetValue(ColumnProperty);
        public static int GetRowSpan(BindableObject b) => (int)b.GetValue(RowSpanProperty);
        public static int GetColumnSpan(BindableObject b) => (int)b.GetValue(ColumnSpanProperty);
        public static void SetRow(BindableObject b, int value) => b.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject b, int value) => b.SetValue(ColumnProperty, value);
        public static void SetRowSpan(BindableObject b, int value) => b.SetValue(RowSpanProperty, value);
        public static void SetColumnSpan(BindableObject b, int value) => b.SetValue(ColumnSpanProperty, value);

        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

        public List<RowDefinition> RowDefinitions { get; set; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; set; } = new List<ColumnDefinition>();

        readonly GridChildren gridChildren;
        public Grid() { gridChildren = new GridChildren(this); }
        public new IGridList<View> Children => gridChildren;

        /// <summary>Children in layout order: by row, then column, then the order they were added.</summary>
        internal override IEnumerable<Element> ChildElements
            => ChildList.Select((v, i) => new { v, i }).OrderBy(x => GetRow(x.v)).ThenBy(x => GetColumn(x.v)).ThenBy(x => x.i).Select(x => (Element)x.v);

        public interface IGridList<T> : IList<T> where T : View
        {
            void Add(View view, int left, int top);
            void Add(View view, int left, int right, int top, int bottom);
        }

        class GridChildren : IGridList<View>
        {
            readonly Grid grid;
            public GridChildren(Grid grid) { this.grid = grid; }
            IList<View> List => grid.ChildList;

            /// <summary>
            /// Sets no span and checks no index in this stub; Xamarin.Forms throws
            /// ArgumentOutOfRangeException for a negative left or top and resets both spans to 1.
            /// </summary>
            public void Add(View view, int left, int top)
            {
                SetColumn(view, left); SetRow(view, top);
                List.Add(view);
            }

            /// <summary>
            /// Here a right at or before left, or a bottom at or before top, gives a span of 1, and
            /// negative indexes pass. Xamarin.Forms throws ArgumentOutOfRangeException for any of
            /// these.
            /// </summary>
            public void Add(View view, int left, int right, int top, int bottom)
            {
                SetColumn(view, left); SetRow(view, top);
                SetColumnSpan(view, Math.Max(1, right - left)); SetRowSpan(view, Math.Max(1, bottom - top));
                List.Add(view);
            }

            public View this[int index] { get => List[index]; set => List[index] = value; }
            public int Count => List.Count;
            public bool IsReadOnly => false;
            public void Add(View item) => List.Add(item);
            public void Clear() => List.Clear();
            public bool Contains(View item) => List.Contains(item);
            public void CopyTo(View[] array, int arrayIndex) => List.CopyTo(array, arrayIndex);
            public IEnumerator<View> GetEnumerator() => List.GetEnumerator();
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => List.GetEnumerator();
            public int IndexOf(View item) => List.IndexOf(item);
            public void Insert(int index, View item) => List.Insert(index, item);
            public bool Remove(View item) => List.Remove(item);
            public void RemoveAt(int index) => List.RemoveAt(index);
        }
    }

    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Of<ContentView, View>("Content", changed: (b, o, n) =>
        {
            ((Element)b).Release((Element)o);
            ((Element)b).Adopt((Element)n);
        });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        internal override IEnumerable<Element> ChildElements => Content == null ? Enumerable.Empty<Element>() : new Element[] { Content };
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Of<Frame, Color>("BorderColor", Color.Default);
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Of<Frame, bool>("HasShadow", true);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Of<Frame, float>("CornerRadius", -1f);
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Of<ScrollView, View>("Content", changed: (b, o, n) =>
        {
            ((Element)b).Release((Element)o);
            ((Element)b).Adopt((Element)n);
        });
        public static readonly BindableProperty OrientationProperty = BindableProperty.Of<ScrollView, ScrollOrientation>("Orientation");

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        /// <summary>
        /// Never raised in this stub, which does no scrolling; Xamarin.Forms raises it when the
        /// scroll position changes.
        /// </summary>
        public event EventHandler<ScrolledEventArgs> Scrolled;

        internal override IEnumerable<Element> ChildElements => Content == null ? Enumerable.Empty<Element>() : new Element[] { Content };
    }
}
