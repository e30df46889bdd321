// Stands in for Syncfusion's Xamarin.Forms controls as the app uses them: SfPopupLayout with its PopupView (shown as a
// popup page above the app's pages while open), SfRating (a row of star buttons), SfDataGrid with text columns (a
// header line and a line per item), SfBusyIndicator (a running activity indicator), and SyncfusionLicenseProvider
// (records the key; nothing is checked or sent).
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static string LicenseKey { get; private set; }
        public static void RegisterLicense(string licenseKey) => LicenseKey = licenseKey;
    }
}

namespace Syncfusion.XForms.PopupLayout
{
    public class PopupView : ContentView
    {
        readonly SfPopupLayout owner;
        DataTemplate contentTemplate;
        string headerTitle;
        bool showCloseButton = true, showFooter = true;

        internal PopupView(SfPopupLayout owner) { this.owner = owner; }

        public DataTemplate ContentTemplate { get => contentTemplate; set { contentTemplate = value; owner.Refresh(); } }
        public string HeaderTitle { get => headerTitle; set { headerTitle = value; owner.Refresh(); } }
        public bool ShowCloseButton { get => showCloseButton; set { showCloseButton = value; owner.Refresh(); } }
        public bool ShowFooter { get => showFooter; set { showFooter = value; owner.Refresh(); } }
    }

    public class SfPopupLayout : ContentView
    {
        Rg.Plugins.Popup.Pages.PopupPage page;
        bool isOpen;

        public SfPopupLayout() { PopupView = new PopupView(this); }

        public PopupView PopupView { get; }
        public bool StaysOpen { get; set; }

        public event EventHandler Closed;

        public bool IsOpen
        {
            get => isOpen;
            set
            {
                if (isOpen == value) return;
                isOpen = value;
                if (value) Open();
                else Close();
            }
        }

        /// <summary>
        /// The isFullScreen argument is ignored, so the popup opens the same way either way, while
        /// Syncfusion's control fills the screen when it is true.
        /// </summary>
        public void Show(bool isFullScreen = false) => IsOpen = true;

        void Open()
        {
            page = new PopupLayoutPage(this);
            Refresh();
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(page);
        }

        void Close()
        {
            var p = page;
            page = null;
            if (p != null) Rg.Plugins.Popup.Services.PopupNavigation.RemovePageAsync(p);
            Closed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Builds what the open popup shows: header with its close button, the template's content, the footer.</summary>
        internal void Refresh()
        {
            if (page == null) return;
            var layout = new StackLayout();
            var header = new StackLayout { Orientation = StackOrientation.Horizontal };
            header.Children.Add(new Label { Text = PopupView.HeaderTitle });
            if (PopupView.ShowCloseButton) header.Children.Add(new Button { Text = "Close", Command = new Command(() => IsOpen = false) });
            layout.Children.Add(header);
            if (PopupView.ContentTemplate?.CreateContent() is View content)
            {
                (content.Parent as Layout<View>)?.Children.Remove(content);
                layout.Children.Add(content);
            }
            if (PopupView.ShowFooter)
                layout.Children.Add(new Button { Text = "ACCEPT", Command = new Command(() => IsOpen = false) });
            page.Content = layout;
        }

        class PopupLayoutPage : Rg.Plugins.Popup.Pages.PopupPage
        {
            readonly SfPopupLayout owner;
            public PopupLayoutPage(SfPopupLayout owner) { this.owner = owner; }

            protected override bool OnBackgroundClicked() => !owner.StaysOpen;

            protected override bool OnBackButtonPressed()
            {
                owner.IsOpen = false;
                return true;
            }
        }
    }
}

namespace Syncfusion.SfRating.XForms
{
    /// <summary>Five stars as buttons: tapping the n-th sets the value to n.</summary>
    public class SfRating : ContentView
    {
        double value;

        public SfRating() { Build(); }

        public double Value
        {
            get => value;
            set
            {
                if (this.value == value) return;
                this.value = value;
                Build();
            }
        }

        void Build()
        {
            var row = new StackLayout { Orientation = StackOrientation.Horizontal };
            for (int i = 1; i <= 5; i++)
            {
                int stars = i;
                row.Children.Add(new Button { Text = i <= value ? "★" : "☆", Command = new Command(() => Value = stars) });
            }
            Content = row;
        }
    }
}

namespace Syncfusion.SfDataGrid.XForms
{
    public enum ColumnSizer { None, Star }

    public class GridColumn : BindableObject
    {
        public string MappingName { get; set; }
        public string HeaderText { get; set; }
    }

    public class GridTextColumn : GridColumn { }

    public class Columns : ObservableCollection<GridColumn> { }

    /// <summary>A grid printed as text: the header line, then one line per item with its columns' values.</summary>
    public class SfDataGrid : ContentView
    {
        object itemsSource;
        bool autoGenerateColumns = true;

        public SfDataGrid()
        {
            Columns = new Columns();
            Columns.CollectionChanged += (s, e) => Build();
        }

        public Columns Columns { get; }
        /// <summary>
        /// AllowSorting and ColumnSizer are only stored, and Build never reads them, so tapping a
        /// header doesn't sort and columns aren't sized; Syncfusion's grid sorts by a tapped header
        /// when AllowSorting is true.
        /// </summary>
        public bool AllowSorting { get; set; }
        public ColumnSizer ColumnSizer { get; set; }

        /// <summary>
        /// The lines are rebuilt only when ItemsSource itself is set, not when an observable
        /// collection it holds changes, whereas Syncfusion's grid follows such changes.
        /// </summary>
        public object ItemsSource { get => itemsSource; set { itemsSource = value; Build(); } }
        public bool AutoGenerateColumns { get => autoGenerateColumns; set { autoGenerateColumns = value; Build(); } }

        void Build()
        {
            var items = (itemsSource as IEnumerable)?.Cast<object>().ToList() ?? new System.Collections.Generic.List<object>();
            var columns = Columns.ToList();
            if (columns.Count == 0 && autoGenerateColumns && items.Count > 0)
                columns = items[0].GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Select(p => (GridColumn)new GridTextColumn { MappingName = p.Name, HeaderText = p.Name }).ToList();
            var layout = new StackLayout();
            if (columns.Count > 0)
            {
                layout.Children.Add(new Label { Text = string.Join(" | ", columns.Select(c => c.HeaderText ?? c.MappingName)) });
                foreach (var item in items)
                    layout.Children.Add(new Label { Text = string.Join(" | ", columns.Select(c => Cell(item, c))) });
            }
            Content = layout;
        }

        static string Cell(object item, GridColumn column) => item.GetType().GetProperty(column.MappingName ?? "")?.GetValue(item)?.ToString() ?? "";
    }
}

namespace Syncfusion.SfBusyIndicator.XForms
{
    public enum AnimationTypes { Ball, HorizontalPulsingBox }

    /// <summary>A busy indicator: a running activity indicator.</summary>
    public class SfBusyIndicator : ContentView
    {
        public SfBusyIndicator() { Content = new ActivityIndicator { IsRunning = true }; }
        /// <summary>
        /// AnimationType is stored but not shown: the indicator is always the platform's activity
        /// indicator, where Syncfusion draws the chosen animation.
        /// </summary>
        public AnimationTypes AnimationType { get; set; }
    }
}
