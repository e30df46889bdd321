// Stands in for Xamarin.Forms' lists and tables: DataTemplate and DataTemplateSelector, the cells
// (ViewCell, TextCell, EntryCell, SwitchCell), ListView (items made into cells through the template,
// ItemTapped, ItemSelected, SelectedItem, ScrollTo) and TableView with its root and sections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class DataTemplate
    {
        readonly Func<object> create;
        public DataTemplate() { }
        public DataTemplate(Func<object> loadTemplate) { create = loadTemplate; }
        public DataTemplate(Type type) { create = () => Activator.CreateInstance(type); }
        /// <summary>
        /// A template made with no loader gives null here. Xamarin.Forms throws
        /// InvalidOperationException when it has no template to load.
        /// </summary>
        public object CreateContent() => create?.Invoke();
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);

        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var template = OnSelectTemplate(item, container);
            if (template is DataTemplateSelector) throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector");
            return template;
        }
    }

    public abstract class Cell : Element
    {
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Of<Cell, bool>("IsEnabled", true);
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public event EventHandler Tapped;
        protected virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
        internal void SendTapped() => OnTapped();
    }

    public class ViewCell : Cell
    {
        View view;
        public View View
        {
            get { return view; }
            set { Release(view); view = value; Adopt(value); }
        }
        internal override IEnumerable<Element> ChildElements => view == null ? Enumerable.Empty<Element>() : new Element[] { view };
    }

    public class EntryCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Of<EntryCell, string>("Text", null, BindingMode.TwoWay);
        public static readonly BindableProperty LabelProperty = BindableProperty.Of<EntryCell, string>("Label");
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Of<EntryCell, string>("Placeholder");
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Of<EntryCell, Keyboard>("Keyboard", Keyboard.Default);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Of<EntryCell, TextAlignment>("HorizontalTextAlignment");
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public event EventHandler Completed;
        public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public class SwitchCell : Cell
    {
        public static readonly BindableProperty OnProperty = BindableProperty.Of<SwitchCell, bool>("On", false, BindingMode.TwoWay,
            (b, o, n) => ((SwitchCell)b).OnChanged?.Invoke(b, new ToggledEventArgs((bool)n)));
        public static readonly BindableProperty TextProperty = BindableProperty.Of<SwitchCell, string>("Text");
        public bool On { get => (bool)GetValue(OnProperty); set => SetValue(OnProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public event EventHandler<ToggledEventArgs> OnChanged;
    }

    public class ListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Of<ListView, IEnumerable>("ItemsSource");
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Of<ListView, DataTemplate>("ItemTemplate");
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Of<ListView, object>("SelectedItem", null, BindingMode.OneWayToSource,
            (b, o, n) => ((ListView)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(n)));
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Of<ListView, ListViewSelectionMode>("SelectionMode", ListViewSelectionMode.Single);
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Of<ListView, bool>("HasUnevenRows");
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Of<ListView, SeparatorVisibility>("SeparatorVisibility");

        public ListView() { }
        /// <summary>
        /// The strategy is ignored in this stub; Xamarin.Forms keeps it as the list's
        /// CachingStrategy.
        /// </summary>
        public ListView(ListViewCachingStrategy strategy) { }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        /// <summary>The item last scrolled to (the screen does not scroll).</summary>
        public object ScrolledTo { get; private set; }
        public void ScrollTo(object item, ScrollToPosition position, bool animated) { ScrolledTo = item; }

        readonly List<KeyValuePair<object, Cell>> cells = new List<KeyValuePair<object, Cell>>();
        DataTemplate cellsTemplate;

        /// <summary>The rows: one cell per item, made through the ItemTemplate (kept while the item stays).</summary>
        internal IList<KeyValuePair<object, Cell>> Cells()
        {
            var template = ItemTemplate;
            if (template != cellsTemplate) { foreach (var c in cells) Release(c.Value); cells.Clear(); cellsTemplate = template; }
            var items = ItemsSource == null ? new List<object>() : ItemsSource.Cast<object>().ToList();
            var fresh = new List<KeyValuePair<object, Cell>>();
            foreach (var item in items)
            {
                int at = cells.FindIndex(c => ReferenceEquals(c.Key, item) || (item != null && item.GetType().IsValueType && item.Equals(c.Key)));
                if (at >= 0)
                {
                    fresh.Add(cells[at]);
                    cells.RemoveAt(at);
                    continue;
                }
                fresh.Add(new KeyValuePair<object, Cell>(item, MakeCell(template, item)));
            }
            foreach (var c in cells) Release(c.Value);
            cells.Clear();
            cells.AddRange(fresh);
            return cells;
        }

        Cell MakeCell(DataTemplate template, object item)
        {
            if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, this);
            // With no template, this stub makes a ViewCell holding a Label with the item's text.
            // Xamarin.Forms makes a TextCell with that text.
            var cell = template?.CreateContent() as Cell ?? new ViewCell { View = new Label { Text = item?.ToString() } };
            Adopt(cell);
            cell.BindingContext = item;
            return cell;
        }

        internal override IEnumerable<Element> ChildElements => cells.Select(c => (Element)c.Value);

        /// <summary>A tap on a row: selection, then the cell's Tapped, then ItemTapped.</summary>
        internal void SendItemTapped(object item, Cell cell = null)
        {
            if (SelectionMode != ListViewSelectionMode.None) SelectedItem = item;
            cell?.SendTapped();
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item));
        }
    }

    public abstract class TableSectionBase<T> : ObservableCollection<T> where T : class
    {
        protected TableSectionBase() { }
        protected TableSectionBase(string title) { Title = title; }
        public string Title { get; set; }
    }

    public class TableSection : TableSectionBase<Cell>
    {
        public TableSection() { }
        public TableSection(string title) : base(title) { }
    }

    public sealed class TableRoot : TableSectionBase<TableSection>
    {
        public TableRoot() { }
        public TableRoot(string title) : base(title) { }
    }

    public class TableView : View
    {
        TableRoot root;
        public TableView() : this(new TableRoot()) { }
        public TableView(TableRoot root) { Root = root; }

        public TableRoot Root
        {
            get { return root; }
            set { root = value; foreach (var c in AllCells()) Adopt(c); }
        }

        public TableIntent Intent { get; set; }
        public bool HasUnevenRows { get; set; }

        IEnumerable<Cell> AllCells() => root == null ? Enumerable.Empty<Cell>() : root.SelectMany(s => s);

        internal override IEnumerable<Element> ChildElements
        {
            get
            {
                foreach (var c in AllCells()) if (c.Parent != this) Adopt(c);
                return AllCells();
            }
        }
    }
}
