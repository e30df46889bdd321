// Stands in for Xamarin.Forms' pages and navigation: Page (lifecycle, DisplayAlert, DisplayActionSheet,
// toolbar items), ContentPage, NavigationPage (its stack), MasterDetailPage, the modal stack, and Application
// (Current, MainPage, OnStart/OnSleep/OnResume called by the platform through SendStart/SendSleep/SendResume).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
    }

    /// <summary>A page's Navigation: the NavigationPage above it for the stack, the application for modals.</summary>
    class PageNavigation : INavigation
    {
        readonly Page owner;
        public PageNavigation(Page owner) { this.owner = owner; }

        NavigationPage Stack()
        {
            for (Element e = owner; e != null; e = e.Parent)
                if (e is NavigationPage np) return np;
            if (owner is MasterDetailPage mdp && mdp.Detail is NavigationPage d) return d;
            throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        }

        static Application App => Application.Current ?? throw new InvalidOperationException("No application");

        public IReadOnlyList<Page> ModalStack => Application.Current == null ? new List<Page>() : Application.Current.Modals.ToList();
        /// <summary>
        /// The page is pushed before the task is returned, and that task is already complete. In
        /// Xamarin.Forms, PushAsync animates the push and its task completes only when the
        /// transition ends.
        /// </summary>
        public Task PushAsync(Page page) { Stack().Push(page); return Task.CompletedTask; }
        public Task PushModalAsync(Page page) => PushModalAsync(page, true);
        /// <summary>
        /// The animated argument is ignored, and the modal is on the stack (and on screen once the
        /// app has started) before the completed task comes back. Xamarin.Forms animates the push
        /// when animated is true.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated) { App.PushModal(page); return Task.CompletedTask; }
        public Task<Page> PopModalAsync() => PopModalAsync(true);
        /// <summary>
        /// The animated argument is ignored here as well, and an empty modal stack gives an already
        /// completed task holding null.
        /// </summary>
        public Task<Page> PopModalAsync(bool animated) => Task.FromResult(App.PopModal());
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Of<Page, string>("Title");
        public static readonly BindableProperty PaddingProperty = BindableProperty.Of<Page, Thickness>("Padding");
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Of<Page, bool>("IsBusy");
        public static readonly BindableProperty IconProperty = BindableProperty.Of<Page, FileImageSource>("Icon");

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public FileImageSource Icon { get => (FileImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }

        public Page()
        {
            ToolbarItems = new ElementCollection<ToolbarItem>(this);
        }

        public IList<ToolbarItem> ToolbarItems { get; }

        INavigation navigation;
        public INavigation Navigation => navigation ?? (navigation = new PageNavigation(this));

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        /// <summary>
        /// The back button is never handled by a plain page here, so a modal page is not popped by
        /// it. In Xamarin.Forms, the base method pops a page that is one of the application's
        /// modals and reports it handled.
        /// </summary>
        protected virtual bool OnBackButtonPressed() => false;

        /// <summary>The Android back button reaching this page; true when the page handled it.</summary>
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        internal bool HasAppeared;

        /// <summary>On the phone's screen (its renderer attached), even when covered by a modal page.</summary>
        internal bool Attached;

        /// <summary>The pages drawn inside this one (the current page of a NavigationPage; the master and the detail).</summary>
        internal virtual IEnumerable<Page> ShownPages => Enumerable.Empty<Page>();

        /// <summary>The page a container passes Appearing and Disappearing on to (a NavigationPage's current page).</summary>
        internal virtual Page CurrentChild => null;

        public void SendAppearing()
        {
            if (HasAppeared) return;
            HasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            CurrentChild?.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!HasAppeared) return;
            HasAppeared = false;
            CurrentChild?.SendDisappearing();
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The page and the pages drawn in it come on the screen: each appears.</summary>
        internal static void Attach(Page page)
        {
            if (page == null) return;
            page.Attached = true;
            page.AttachRenderers();
            page.SendAppearing();
            foreach (var p in page.ShownPages.ToList()) Attach(p);
        }

        /// <summary>The page and the pages drawn in it leave the screen: each disappears.</summary>
        internal static void Detach(Page page)
        {
            if (page == null) return;
            foreach (var p in page.ShownPages.ToList()) Detach(p);
            page.Attached = false;
            page.SendDisappearing();
        }

        internal override IEnumerable<Element> ChildElements => ToolbarItems;

        public Task DisplayAlert(string title, string message, string cancel)
            => global::Platform.Phone.ShowDialog(new global::Platform.SystemDialog { Title = title, Message = message, Buttons = { cancel }, Cancel = cancel });

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var answer = await global::Platform.Phone.ShowDialog(new global::Platform.SystemDialog { Title = title, Message = message, Buttons = { accept, cancel }, Cancel = cancel })
                .ConfigureAwait(false);
            return answer == accept;
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var dialog = new global::Platform.SystemDialog { Title = title, Cancel = cancel, IsActionSheet = true };
            if (destruction != null) dialog.Buttons.Add(destruction);
            dialog.Buttons.AddRange(buttons ?? new string[0]);
            if (cancel != null) dialog.Buttons.Add(cancel);
            return global::Platform.Phone.ShowDialog(dialog);
        }
    }

    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Of<ContentPage, View>("Content", changed: (b, o, n) =>
        {
            ((Element)b).Release((Element)o);
            ((Element)b).Adopt((Element)n);
        });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        internal override IEnumerable<Element> ChildElements => base.ChildElements.Concat(new Element[] { Content }).Where(e => e != null);
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Of<NavigationPage, Color>("BarBackgroundColor", Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Of<NavigationPage, Color>("BarTextColor", Color.Default);
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.Create("HasNavigationBar", typeof(bool), typeof(Page), true);

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }

        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);

        internal readonly List<Page> Stack = new List<Page>();

        public NavigationPage() { }
        public NavigationPage(Page root) { Push(root); }

        public Page CurrentPage => Stack.Count == 0 ? null : Stack[Stack.Count - 1];

        internal override IEnumerable<Page> ShownPages => CurrentPage == null ? Enumerable.Empty<Page>() : new[] { CurrentPage };
        internal override Page CurrentChild => CurrentPage;
        internal override IEnumerable<Element> ChildElements => base.ChildElements.Concat(Stack);

        internal void Push(Page page)
        {
            var old = CurrentPage;
            if (Attached) Detach(old);
            Stack.Add(page);
            Adopt(page);
            if (Attached) Attach(page);
        }

        internal Page Pop()
        {
            if (Stack.Count <= 1) return null;
            var top = CurrentPage;
            if (Attached) Detach(top);
            Stack.Remove(top);
            Release(top);
            if (Attached) Attach(CurrentPage);
            return top;
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed()) return true;
            if (Stack.Count > 1) { Pop(); return true; }
            return false;
        }
    }

    public class MasterDetailPage : Page
    {
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Of<MasterDetailPage, bool>("IsPresented", false, BindingMode.TwoWay);
        public static readonly BindableProperty IsGestureEnabledProperty = BindableProperty.Of<MasterDetailPage, bool>("IsGestureEnabled", true);

        public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }
        public bool IsGestureEnabled { get => (bool)GetValue(IsGestureEnabledProperty); set => SetValue(IsGestureEnabledProperty, value); }

        Page master, detail;

        public Page Master
        {
            get { return master; }
            set { Swap(ref master, value); }
        }

        public Page Detail
        {
            get { return detail; }
            set { Swap(ref detail, value); }
        }

        void Swap(ref Page field, Page value)
        {
            if (field == value) return;
            var old = field;
            if (Attached) Detach(old);
            Release(old);
            field = value;
            Adopt(value);
            if (Attached) Attach(value);
        }

        internal override IEnumerable<Page> ShownPages => new[] { Master, Detail }.Where(p => p != null);
        internal override IEnumerable<Element> ChildElements => base.ChildElements.Concat(ShownPages);

        protected override bool OnBackButtonPressed()
        {
            if (IsPresented) { IsPresented = false; return true; }
            return Detail != null && Detail.SendBackButtonPressed();
        }
    }

    public class ToolbarItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Of<ToolbarItem, string>("Text");
        public static readonly BindableProperty IconProperty = BindableProperty.Of<ToolbarItem, FileImageSource>("Icon");
        public static readonly BindableProperty CommandProperty = BindableProperty.Of<ToolbarItem, ICommand>("Command");
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Of<ToolbarItem, object>("CommandParameter");

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public FileImageSource Icon { get => (FileImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public event EventHandler Clicked;

        internal void Activate()
        {
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Application : Element
    {
        public static Application Current { get; set; }

        public Application()
        {
            Current = this;
        }

        Page mainPage;
        internal readonly List<Page> Modals = new List<Page>();
        internal bool Started;

        public Page MainPage
        {
            get { return mainPage; }
            set
            {
                // A null MainPage is accepted here: the old page and every modal are detached and
                // released, and mainPage becomes null. Xamarin.Forms throws ArgumentNullException
                // for a null MainPage.
                if (mainPage == value) return;
                var old = mainPage;
                if (Started)
                {
                    foreach (var m in Modals.AsEnumerable().Reverse().ToList()) Page.Detach(m);
                    Page.Detach(old);
                }
                foreach (var m in Modals) Release(m);
                Modals.Clear();
                Release(old);
                mainPage = value;
                Adopt(value);
                if (Started) Page.Attach(value);
                OnPropertyChanged("MainPage");
            }
        }

        /// <summary>The page on top: the top modal, else the main page.</summary>
        internal Page TopPage => Modals.Count > 0 ? Modals[Modals.Count - 1] : MainPage;

        internal void PushModal(Page page)
        {
            if (Started) TopPage?.SendDisappearing();
            Modals.Add(page);
            Adopt(page);
            if (Started) Page.Attach(page);
        }

        internal Page PopModal()
        {
            if (Modals.Count == 0) return null;
            var top = Modals[Modals.Count - 1];
            if (Started) Page.Detach(top);
            Modals.RemoveAt(Modals.Count - 1);
            Release(top);
            if (Started) TopPage?.SendAppearing();
            return top;
        }

        internal override IEnumerable<Element> ChildElements => new Element[] { MainPage }.Concat(Modals).Where(e => e != null);

        IDictionary<string, object> properties;
        static string PropertiesFile => System.IO.Path.Combine(global::Platform.Phone.Folder, "properties.json");

        /// <summary>The app's saved settings, kept in properties.json in the device folder (each value with its type).</summary>
        public IDictionary<string, object> Properties
        {
            get
            {
                if (properties != null) return properties;
                properties = new Dictionary<string, object>();
                if (System.IO.File.Exists(PropertiesFile))
                {
                    var saved = Newtonsoft.Json.Linq.JObject.Parse(System.IO.File.ReadAllText(PropertiesFile));
                    foreach (var p in saved.Properties())
                    {
                        var type = Type.GetType((string)p.Value["type"] ?? "");
                        var value = p.Value["value"];
                        properties[p.Name] = value == null || value.Type == Newtonsoft.Json.Linq.JTokenType.Null ? null
                            : type == null ? value.ToObject<object>() : value.ToObject(type);
                    }
                }
                return properties;
            }
        }

        public Task SavePropertiesAsync()
        {
            var saved = new Newtonsoft.Json.Linq.JObject();
            foreach (var p in Properties.ToList())
                saved[p.Key] = new Newtonsoft.Json.Linq.JObject
                {
                    ["type"] = p.Value?.GetType().FullName,
                    ["value"] = p.Value == null ? null : Newtonsoft.Json.Linq.JToken.FromObject(p.Value)
                };
            System.IO.File.WriteAllText(PropertiesFile, saved.ToString());
            return Task.CompletedTask;
        }

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        /// <summary>Called by the platform when the activity starts: OnStart, then the main page appears.</summary>
        public void SendStart()
        {
            OnStart();
            Started = true;
            // Appearing is raised from SendStart here. The main page appears first, then each
            // modal in order, and the page beneath each modal disappears as that modal attaches,
            // so only the top modal is left appeared. In Xamarin.Forms, SendStart only calls
            // OnStart, and Appearing comes from the platform renderers.
            Page.Attach(MainPage);
            for (int i = 0; i < Modals.Count; i++)
            {
                (i == 0 ? MainPage : Modals[i - 1])?.SendDisappearing();
                Page.Attach(Modals[i]);
            }
        }

        /// <summary>Called by the platform when the app goes to the background.</summary>
        public void SendSleep() => OnSleep();

        /// <summary>Called by the platform when the app comes back to the foreground.</summary>
        public void SendResume() => OnResume();
    }
}
