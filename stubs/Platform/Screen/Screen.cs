// The phone's screen, which no outside package gives here: the renderer and touch screen as text.
// It prints what is visible (dialog, popup, modal page or main page), numbers what takes input, and runs
// the commands of DESIGN.md ("The phone's screen") against those numbers, letting the main thread idle after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Platform
{
    public static class Screen
    {
        /// <summary>Whether a drawable of that name ships with the app (images not found print `missing`).</summary>
        public static Func<string, bool> DrawableExists = DefaultDrawableExists;

        /// <summary>Folders holding the app's drawables, searched by the default DrawableExists.</summary>
        public static readonly List<string> DrawableFolders = new List<string>();

        /// <summary>Open popup pages (Rg.Plugins.Popup adds and removes them), the newest last; they show above modals.</summary>
        public static readonly List<Page> Popups = new List<Page>();

        /// <summary>Closes a popup for `back` when the popup did not handle it; Rg's PopupNavigation may replace it.</summary>
        public static Func<Page, Task> PopPopup = page =>
        {
            Popups.Remove(page);
            page.SendDisappearing();
            return Task.CompletedTask;
        };

        /// <summary>Something on the screen that takes input, numbered at the last render.</summary>
        class Input
        {
            public object Target;
            public Action Tap;
            public Action<string> Type;
            public Action Enter;
            public Action<string> Pick;
            public Action Toggle;
            public Func<double, double, bool> MapTap;
            public bool Disabled;
        }

        static List<Input> inputs = new List<Input>();
        static List<Input> building;
        static StringBuilder text;

        // ---------------------------------------------------------------- entry points

        /// <summary>Runs one command on the calling (main) thread, lets the app idle, and returns the screen.</summary>
        public static string Execute(string command)
        {
            string message = null;
            try { message = Run(command ?? ""); }
            catch (Exception e) { message = "error: " + (e is ScreenException ? e.Message : e.ToString()); }
            MainThread.RunUntilIdle();
            GC.Collect();   // the app is idle: the runtime may collect, as Android's does, so pages gone stop answering
            GC.WaitForPendingFinalizers();
            var screen = Render();
            return message == null ? screen : "! " + message + Environment.NewLine + screen;
        }

        /// <summary>Prints the first screen after idling, then runs commands a line at a time until the input ends;
        /// an empty line ends each screen.</summary>
        public static void Run(TextReader input, TextWriter output)
        {
            MainThread.RunUntilIdle();
            Write(output, Render() + Environment.NewLine);
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Write(output, "> " + line + Environment.NewLine);
                Write(output, Execute(line) + Environment.NewLine);
            }
        }

        static void Write(TextWriter output, string s)
        {
            lock (Phone.Output) { output.Write(s); output.Flush(); }
        }

        /// <summary>The visible screen as text; numbers the inputs afresh.</summary>
        public static string Render()
        {
            for (int attempt = 1; ; attempt++)
            {
                try { return RenderOnce(); }
                catch (InvalidOperationException) when (attempt < 3)
                {
                    // the app changed a list from another thread while it was being drawn: draw again
                    MainThread.RunFor(TimeSpan.FromMilliseconds(100));
                }
                catch (Exception e)
                {
                    inputs = building;
                    return text + "! drawing failed: " + e + Environment.NewLine;
                }
            }
        }

        static string RenderOnce()
        {
            building = new List<Input>();
            text = new StringBuilder();
            lock (Phone.Notifications)
            {
                for (int i = 0; i < Phone.Notifications.Count; i++)
                    Line(0, $"[shade] {i + 1}. {Phone.Notifications[i].Title}: {Phone.Notifications[i].Text}");
            }
            SystemDialog dialog;
            lock (Phone.Dialogs) dialog = Phone.Dialogs.LastOrDefault(d => !d.Answer.Task.IsCompleted);
            var app = Application.Current;
            if (Phone.Asleep) Line(0, "== Home screen == (the app is in the background; `resume` brings it back)");
            else if (dialog != null) RenderDialog(dialog);
            else if (Popups.Count > 0) RenderPage(Popups[Popups.Count - 1], 0, null);
            else if (app == null) Line(0, "(no application)");
            else if (app.TopPage == null) Line(0, "(blank)");
            else RenderPage(app.TopPage, 0, null);
            inputs = building;
            return text.ToString();
        }

        // ---------------------------------------------------------------- commands

        class ScreenException : Exception
        {
            public ScreenException(string message) : base(message) { }
        }

        static string Run(string command)
        {
            var space = command.IndexOf(' ');
            var verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : command.Substring(space + 1).Trim();
            if (Phone.Asleep && Array.IndexOf(new[] { "show", "notification", "gps", "sleep", "resume", "wait" }, verb) < 0)
                throw new ScreenException("the app is in the background: `resume` or `notification n` brings it back");
            switch (verb)
            {
                case "show":
                    return null;
                case "tap":
                    {
                        var i = InputAt(rest, out _);
                        if (i.Disabled) return "disabled";
                        if (i.Tap == null) throw new ScreenException("nothing to tap at " + rest);
                        i.Tap();
                        return null;
                    }
                case "hold":
                    {
                        var i = InputAt(rest, out var value);
                        if (!(i.Target is Button b)) throw new ScreenException("nothing to hold at " + rest);
                        if (i.Disabled) return "disabled";
                        b.SendPressed();
                        MainThread.RunFor(TimeSpan.FromSeconds(value.Length == 0 ? 1 : Number(value)));
                        b.SendReleased();
                        return null;
                    }
                case "type":
                    {
                        var i = InputAt(rest, out var value);
                        if (i.Type == null) throw new ScreenException("cannot type into " + rest);
                        if (i.Disabled) return "disabled";
                        // The whole value goes in at once, replacing any text already there, so
                        // TextChanged fires once with the full text; a device keyboard changes
                        // Text a character at a time.
                        i.Type(value);
                        return null;
                    }
                case "enter":
                    {
                        var i = InputAt(rest, out _);
                        if (i.Enter == null) throw new ScreenException("no enter at " + rest);
                        i.Enter();
                        return null;
                    }
                case "pick":
                    {
                        var i = InputAt(rest, out var value);
                        if (i.Pick == null) throw new ScreenException("nothing to pick at " + rest);
                        if (i.Disabled) return "disabled";
                        i.Pick(value);
                        return null;
                    }
                case "toggle":
                    {
                        var i = InputAt(rest, out _);
                        if (i.Toggle == null) throw new ScreenException("nothing to toggle at " + rest);
                        if (i.Disabled) return "disabled";
                        i.Toggle();
                        return null;
                    }
                case "maptap":
                    {
                        var i = InputAt(rest, out var value);
                        var parts = value.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length != 2) throw new ScreenException("maptap n lat lng");
                        if (i.MapTap == null) throw new ScreenException("no map at " + rest);
                        // A map tap is given here as a latitude and longitude, not as a point on
                        // the screen as on a device. It reaches the map only through the native
                        // view's MapTap, which reports whether the map took it.
                        if (!i.MapTap(Number(parts[0]), Number(parts[1]))) return "the map did not take the tap";
                        return null;
                    }
                case "answer":
                    return Answer(rest);
                case "back":
                    return Back();
                case "menu":
                    {
                        var mdp = FindMasterDetail();
                        if (mdp == null) throw new ScreenException("no menu");
                        mdp.IsPresented = !mdp.IsPresented;
                        return null;
                    }
                case "notification":
                    {
                        ShadeNotification n;
                        lock (Phone.Notifications)
                        {
                            if (!int.TryParse(rest, out var k) || k < 1 || k > Phone.Notifications.Count)
                                throw new ScreenException("no notification " + rest);
                            n = Phone.Notifications[k - 1];
                        }
                        n.Tap?.Invoke();
                        return null;
                    }
                case "gps":
                    {
                        var parts = rest.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length != 2) throw new ScreenException("gps lat lng");
                        Phone.SetPosition(Number(parts[0]), Number(parts[1]));
                        return null;
                    }
                case "sleep":
                    Phone.SetSleeping(true);
                    return null;
                case "resume":
                    Phone.SetSleeping(false);
                    return null;
                case "wait":
                    MainThread.RunFor(TimeSpan.FromSeconds(rest.Length == 0 ? 1 : Number(rest)));
                    return null;
                default:
                    throw new ScreenException("unknown command: " + command);
            }
        }

        static double Number(string s)
        {
            if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) throw new ScreenException("not a number: " + s);
            return d;
        }

        static Input InputAt(string rest, out string value)
        {
            var space = rest.IndexOf(' ');
            var n = space < 0 ? rest : rest.Substring(0, space);
            value = space < 0 ? "" : rest.Substring(space + 1);
            if (!int.TryParse(n, out var k) || k < 1 || k > inputs.Count) throw new ScreenException("no input [" + n + "]");
            return inputs[k - 1];
        }

        static string Answer(string rest)
        {
            SystemDialog dialog;
            lock (Phone.Dialogs) dialog = Phone.Dialogs.LastOrDefault(d => !d.Answer.Task.IsCompleted);
            if (dialog == null) throw new ScreenException("no dialog open");
            var bar = rest.IndexOf('|');
            var choice = (bar < 0 ? rest : rest.Substring(0, bar)).Trim();
            var button = dialog.Buttons.FirstOrDefault(b => b == choice)
                ?? dialog.Buttons.FirstOrDefault(b => string.Equals(b, choice, StringComparison.OrdinalIgnoreCase));
            if (button == null) throw new ScreenException("no button \"" + choice + "\"");
            if (bar >= 0) dialog.Value = rest.Substring(bar + 1).Trim();
            Close(dialog, button);
            return null;
        }

        static void Close(SystemDialog dialog, string answer)
        {
            lock (Phone.Dialogs) Phone.Dialogs.Remove(dialog);
            dialog.Answer.TrySetResult(answer);
        }

        static string Back()
        {
            SystemDialog dialog;
            lock (Phone.Dialogs) dialog = Phone.Dialogs.LastOrDefault(d => !d.Answer.Task.IsCompleted);
            if (dialog != null)
            {
                Close(dialog, dialog.Cancel);
                return null;
            }
            if (Popups.Count > 0)
            {
                var popup = Popups[Popups.Count - 1];
                if (!popup.SendBackButtonPressed()) PopPopup(popup);
                return null;
            }
            var app = Application.Current;
            if (app == null) throw new ScreenException("no application");
            if (app.Modals.Count > 0)
            {
                var top = app.Modals[app.Modals.Count - 1];
                if (!top.SendBackButtonPressed()) app.PopModal();
                return null;
            }
            if (app.MainPage != null && app.MainPage.SendBackButtonPressed()) return null;
            Phone.SetSleeping(true);
            return "the app went to the background";
        }

        static MasterDetailPage FindMasterDetail()
        {
            var app = Application.Current;
            if (app == null) return null;
            foreach (var page in app.Modals.AsEnumerable().Reverse().Concat(new[] { app.MainPage }))
            {
                for (var p = page; p != null;)
                {
                    if (p is MasterDetailPage mdp) return mdp;
                    p = p is NavigationPage np ? np.CurrentPage : null;
                }
            }
            return null;
        }

        // ---------------------------------------------------------------- rendering

        static void Line(int depth, string s)
        {
            foreach (var piece in (s ?? "").Replace("\r", "").Split('\n'))
                if (piece.Trim().Length > 0)
                    text.Append(' ', depth * 2).Append(piece).Append(Environment.NewLine);
        }

        static string Num(Input input)
        {
            building.Add(input);
            return "[" + building.Count + "] ";
        }

        static void RenderDialog(SystemDialog dialog)
        {
            Line(0, (dialog.IsActionSheet ? "[sheet] " : "[alert] ") + dialog.Title);
            if (!string.IsNullOrEmpty(dialog.Message))
                foreach (var l in dialog.Message.Replace("\r", "").Split('\n')) Line(1, l);
            if (dialog.IsActionSheet) foreach (var b in dialog.Buttons) Line(1, "- " + b);
            else Line(1, "answer: " + string.Join(" | ", dialog.Buttons));
        }

        /// <summary>A page: a MasterDetailPage shows Master while presented, else Detail; a NavigationPage its top page.</summary>
        static void RenderPage(Page page, int depth, List<ToolbarItem> inherited)
        {
            switch (page)
            {
                case MasterDetailPage mdp:
                    {
                        var items = (inherited ?? new List<ToolbarItem>()).Concat(mdp.ToolbarItems).ToList();
                        if (mdp.IsPresented && mdp.Master != null) { Line(depth, "(menu)"); RenderPage(mdp.Master, depth, null); }
                        else if (mdp.Detail != null) RenderPage(mdp.Detail, depth, items);
                        return;
                    }
                case NavigationPage np:
                    {
                        var top = np.CurrentPage;
                        if (top == null) { Line(depth, "(empty navigation)"); return; }
                        if (top is MasterDetailPage || top is NavigationPage) { RenderPage(top, depth, inherited); return; }
                        Line(depth, "== " + (np.Stack.Count > 1 ? "< " : "") + PageName(top) + " ==");
                        if (NavigationPage.GetHasNavigationBar(top))
                            foreach (var item in (inherited ?? new List<ToolbarItem>()).Concat(top.ToolbarItems).ToList())
                                RenderToolbarItem(item, depth);
                        RenderContent(top, depth);
                        return;
                    }
                default:
                    Line(depth, "== " + PageName(page) + " ==");
                    RenderContent(page, depth);
                    return;
            }
        }

        /// <summary>The page's title, else the name of its class (the screen's way to say which page is shown).</summary>
        static string PageName(Page page) => string.IsNullOrEmpty(page.Title) ? page.GetType().Name.Split('`')[0] : page.Title;

        static void RenderToolbarItem(ToolbarItem item, int depth)
        {
            var label = !string.IsNullOrEmpty(item.Text) ? item.Text : ImageName(item.Icon);
            Line(depth, Num(new Input { Target = item, Tap = item.Activate }) + "Toolbar: " + label);
        }

        static void RenderContent(Page page, int depth)
        {
            if (page is ContentPage cp)
            {
                if (page.IsBusy) Line(depth, "(busy)");
                RenderElement(cp.Content, depth, true);
            }
            else foreach (var child in ChildrenOf(page)) RenderElement(child, depth, true);
        }

        static IEnumerable<Element> ChildrenOf(Element e) => e.ChildElements.Where(c => c != null && !(c is ToolbarItem)).ToList();

        static bool Visible(Element e) => !(e is VisualElement ve) || ve.IsVisible;

        static TapGestureRecognizer[] Taps(Element e)
            => e is View v ? v.GestureRecognizers.OfType<TapGestureRecognizer>().ToArray() : new TapGestureRecognizer[0];

        static INativeView Native(Element e)
        {
            try { return Phone.NativeViewFor(e); }
            catch (Exception ex) { Phone.Print("renderer failed: " + ex.Message); return null; }
        }

        /// <summary>Whether anything below the element takes input (then it is printed in full, not summed up on one line).</summary>
        static bool HasInputs(Element e)
        {
            foreach (var c in ChildrenOf(e))
            {
                if (!Visible(c)) continue;
                if (c is Button || c is InputView || c is Picker || c is DatePicker || c is Switch || c is ListView || c is TableView
                    || c is Map || c is Page || Taps(c).Length > 0) return true;
                if (HasInputs(c)) return true;
            }
            return false;
        }

        /// <summary>The texts under an element, for a one-line summary of a row or a tappable group.</summary>
        static List<string> Texts(Element e)
        {
            var texts = new List<string>();
            foreach (var c in ChildrenOf(e))
            {
                if (!Visible(c)) continue;
                var own = OwnText(c);
                if (!string.IsNullOrEmpty(own)) texts.Add(own);
                texts.AddRange(Texts(c));
            }
            return texts;
        }

        static string OwnText(Element e)
        {
            switch (e)
            {
                case Label l: return l.Text;
                case Image i: return "Image: " + ImageText(i.Source);
                case ActivityIndicator a: return a.IsRunning ? "ActivityIndicator: running" : null;
                case WebView w: return "WebView: " + w.Source;
                default: return null;
            }
        }

        static void RenderElement(Element e, int depth, bool enabled)
        {
            if (e == null || !Visible(e)) return;
            if (e is VisualElement ve) enabled = enabled && ve.IsEnabled;
            var disabled = enabled ? "" : " (disabled)";
            var taps = Taps(e);
            var native = Native(e);

            switch (e)
            {
                case Page p:
                    RenderPage(p, depth, null);
                    return;
                case Button b:
                    {
                        var label = !string.IsNullOrEmpty(b.Text) ? b.Text : ImageName(b.Image ?? b.ImageSource);
                        Line(depth, Num(new Input { Target = b, Tap = b.SendClicked, Disabled = !enabled }) + "Button: " + label + disabled);
                        break;
                    }
                case SearchBar s:
                    Line(depth, Num(new Input
                    {
                        Target = s, Disabled = !enabled, Tap = () => s.Focus(),
                        Type = v => { s.Focus(); s.Text = v; },
                        Enter = () => { s.OnSearchButtonPressed(); s.Unfocus(); }
                    }) + "SearchBar" + Placeholder(s.Placeholder) + ": " + s.Text + disabled);
                    break;
                case Entry en:
                    Line(depth, Num(new Input
                    {
                        Target = en, Disabled = !enabled, Tap = () => en.Focus(),
                        Type = v => { en.Focus(); en.Text = v; },
                        Enter = () => { en.SendCompleted(); en.Unfocus(); }
                    }) + "Entry" + Placeholder(en.Placeholder) + ": " + en.Text + disabled);
                    break;
                case Editor ed:
                    Line(depth, Num(new Input
                    {
                        Target = ed, Disabled = !enabled, Tap = () => ed.Focus(),
                        Type = v => { ed.Focus(); ed.Text = v; },
                        Enter = () => { ed.SendCompleted(); ed.Unfocus(); }
                    }) + "Editor" + Placeholder(ed.Placeholder) + ": " + (ed.Text ?? "").Replace("\n", "\\n") + disabled);
                    break;
                case Picker pk:
                    {
                        var choices = pk.ChoiceTexts();
                        var index = pk.SelectedIndex;
                        var choice = index >= 0 && index < choices.Count ? choices[index] : "";
                        var list = choices.Count <= 12 ? " {" + string.Join(", ", choices) + "}" : " {" + choices.Count + " choices}";
                        Line(depth, Num(new Input { Target = pk, Disabled = !enabled, Pick = v => Pick(pk, v) })
                            + "Picker" + Placeholder(pk.Title) + ": " + choice + list + disabled);
                        break;
                    }
                case DatePicker dp:
                    Line(depth, Num(new Input
                    {
                        Target = dp, Disabled = !enabled,
                        Pick = v =>
                        {
                            if (!DateTime.TryParseExact(v.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
                                throw new ScreenException("date as yyyy-mm-dd");
                            if (d < dp.MinimumDate.Date || d > dp.MaximumDate.Date)
                                throw new ScreenException("the date dialog offers " + dp.MinimumDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                                    + " to " + dp.MaximumDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                            dp.Date = d;
                        }
                    }) + "DatePicker: " + dp.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + disabled);
                    break;
                case Switch sw:
                    Line(depth, Num(new Input { Target = sw, Disabled = !enabled, Toggle = () => sw.IsToggled = !sw.IsToggled, Tap = () => sw.IsToggled = !sw.IsToggled })
                        + "Switch: " + (sw.IsToggled ? "on" : "off") + disabled);
                    break;
                case Map map:
                    {
                        var region = map.VisibleRegion;
                        var centre = region == null ? "none" : Coordinates(region.Center);
                        Line(depth, Num(new Input
                        {
                            Target = map,
                            MapTap = (lat, lng) => native != null && native.MapTap(lat, lng)
                        }) + "Map centre " + centre);
                        foreach (var pin in map.Pins.ToList())
                        {
                            var p = pin;
                            Line(depth + 1, Num(new Input { Target = p, Tap = () => p.SendTap() }) + "Pin: " + p.Label + " (" + Coordinates(p.Position) + ")");
                        }
                        break;
                    }
                case ListView lv:
                    RenderList(lv, depth, enabled);
                    break;
                case TableView tv:
                    RenderTable(tv, depth, enabled);
                    break;
                default:
                    {
                        var own = OwnText(e);
                        if (taps.Length > 0)
                        {
                            Action tap = () => { foreach (var t in taps) t.SendTapped((View)e); };
                            if (!HasInputs(e))
                            {
                                var texts = new List<string>();
                                if (!string.IsNullOrEmpty(own)) texts.Add(own);
                                texts.AddRange(Texts(e));
                                Line(depth, Num(new Input { Target = e, Tap = tap, Disabled = !enabled }) + (texts.Count == 0 ? e.GetType().Name : string.Join(" | ", texts)) + disabled);
                                RenderNative(native, depth + 1);
                                return;
                            }
                            Line(depth, Num(new Input { Target = e, Tap = tap, Disabled = !enabled }) + (own ?? e.GetType().Name) + disabled);
                            RenderNative(native, depth + 1);
                            foreach (var c in ChildrenOf(e)) RenderElement(c, depth + 1, enabled);
                            return;
                        }
                        if (!string.IsNullOrEmpty(own)) Line(depth, own);
                        RenderNative(native, depth + 1);
                        foreach (var c in ChildrenOf(e)) RenderElement(c, depth, enabled);
                        return;
                    }
            }
            RenderNative(native, depth + 1);
        }

        static void RenderNative(INativeView native, int depth)
        {
            if (native == null) return;
            foreach (var l in native.Describe() ?? Enumerable.Empty<string>()) Line(depth, l);
            foreach (var t in native.Tappables() ?? Enumerable.Empty<KeyValuePair<string, Action>>())
            {
                var action = t.Value;
                Line(depth, Num(new Input { Target = t.Key, Tap = action }) + t.Key);
            }
        }

        static string Placeholder(string p) => string.IsNullOrEmpty(p) ? "" : " (" + p + ")";

        static string Coordinates(Position p)
            => p.Latitude.ToString("0.#####", CultureInfo.InvariantCulture) + "," + p.Longitude.ToString("0.#####", CultureInfo.InvariantCulture);

        static void Pick(Picker picker, string value)
        {
            var choices = picker.ChoiceTexts();
            var v = value.Trim();
            int index = choices.IndexOf(v);
            if (index < 0) index = choices.ToList().FindIndex(c => string.Equals(c, v, StringComparison.OrdinalIgnoreCase));
            // Unlike a device's picker dialog, which offers only its listed items to touch, a
            // choice can be named here by exact text, then text in any case, then a zero-based
            // index. For example, `pick 3 0` on choices {Red, Blue} selects Red.
            if (index < 0 && int.TryParse(v, out var k) && k >= 0 && k < choices.Count) index = k;
            if (index < 0) throw new ScreenException("no choice \"" + v + "\"");
            picker.SelectedIndex = index;
        }

        static void RenderList(ListView lv, int depth, bool enabled)
        {
            var cells = lv.Cells();
            if (cells.Count == 0) Line(depth, "(empty list)");
            foreach (var pair in cells)
            {
                var item = pair.Key;
                var cell = pair.Value;
                Action tap = () => lv.SendItemTapped(item, cell);
                RenderCell(cell, depth, enabled && cell.IsEnabled, tap, lv.SelectedItem != null && Equals(lv.SelectedItem, item));
            }
        }

        static void RenderTable(TableView tv, int depth, bool enabled)
        {
            if (tv.Root == null) return;
            foreach (var _ in tv.ChildElements) { }
            foreach (var section in tv.Root)
            {
                if (!string.IsNullOrEmpty(section.Title)) Line(depth, "-- " + section.Title + " --");
                foreach (var cell in section.ToList())
                {
                    var c = cell;
                    RenderCell(c, depth + (string.IsNullOrEmpty(section.Title) ? 0 : 1), enabled && c.IsEnabled, () => c.SendTapped(), false);
                }
            }
        }

        static void RenderCell(Cell cell, int depth, bool enabled, Action tap, bool selected)
        {
            var disabled = enabled ? "" : " (disabled)";
            var mark = selected ? " *" : "";
            switch (cell)
            {
                case EntryCell ec:
                    Line(depth, Num(new Input
                    {
                        Target = ec, Disabled = !enabled, Tap = tap,
                        Type = v => ec.Text = v, Enter = ec.SendCompleted
                    }) + "EntryCell " + ec.Label + Placeholder(ec.Placeholder) + ": " + ec.Text + disabled);
                    return;
                case SwitchCell sc:
                    Line(depth, Num(new Input { Target = sc, Disabled = !enabled, Toggle = () => sc.On = !sc.On, Tap = () => sc.On = !sc.On })
                        + "SwitchCell " + sc.Text + ": " + (sc.On ? "on" : "off") + disabled);
                    return;
                case ViewCell vc:
                    {
                        var view = vc.View;
                        if (view == null || !view.IsVisible) return;
                        if (!HasInputs(vc) && Taps(view).Length == 0)
                        {
                            var texts = Texts(vc);
                            Line(depth, Num(new Input { Target = vc, Disabled = !enabled, Tap = tap }) + "Row: " + string.Join(" | ", texts) + mark + disabled);
                            RenderNative(Native(view), depth + 1);
                            return;
                        }
                        Line(depth, Num(new Input { Target = vc, Disabled = !enabled, Tap = tap }) + "Row:" + mark + disabled);
                        RenderElement(view, depth + 1, enabled);
                        return;
                    }
                default:
                    Line(depth, Num(new Input { Target = cell, Disabled = !enabled, Tap = tap }) + "Row: " + cell.GetType().Name + mark + disabled);
                    return;
            }
        }

        // ---------------------------------------------------------------- images

        static string ImageName(ImageSource source) => source == null ? "" : ImageText(source);

        static string ImageText(ImageSource source)
        {
            switch (source)
            {
                case null: return "(none)";
                case FileImageSource f:
                    return string.IsNullOrEmpty(f.File) ? "(none)" : f.File + (DrawableExists(f.File) ? "" : " missing");
                case UriImageSource u: return u.Uri?.ToString();
                case StreamImageSource _: return "(picture)";
                default: return source.ToString();
            }
        }

        static HashSet<string> drawables;

        /// <summary>The app's drawables: the files of DrawableFolders, the Resources/drawable folder near the app's
        /// assembly, and the "drawable/..." resources embedded in the loaded assemblies.</summary>
        static bool DefaultDrawableExists(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            name = Path.GetFileName(name);
            foreach (var folder in DrawableFolders)
                if (File.Exists(Path.Combine(folder, name)) || Directory.Exists(folder) && Directory.EnumerateFiles(folder, name + ".*").Any())
                    return true;
            if (drawables == null || drawables.Count == 0) drawables = FindDrawables();
            return drawables.Contains(name) || drawables.Contains(Path.GetFileNameWithoutExtension(name));
        }

        static HashSet<string> FindDrawables()
        {
            var found = new HashSet<string>(StringComparer.Ordinal);
            void Add(string file)
            {
                found.Add(file);
                found.Add(Path.GetFileNameWithoutExtension(file));
            }
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic) continue;
                string[] names;
                try { names = assembly.GetManifestResourceNames(); }
                catch (Exception) { continue; }
                foreach (var n in names)
                {
                    var r = n.Replace('\\', '/');
                    if (r.StartsWith("drawable/")) Add(r.Substring("drawable/".Length));
                }
                string location;
                try { location = assembly.Location; }
                catch (Exception) { continue; }
                if (string.IsNullOrEmpty(location)) continue;
                for (var dir = Path.GetDirectoryName(location); dir != null; dir = Path.GetDirectoryName(dir))
                {
                    foreach (var candidate in new[] { Path.Combine(dir, "003_ZendeTo", "Resources", "drawable"), Path.Combine(dir, "Resources", "drawable") })
                        if (Directory.Exists(candidate))
                            foreach (var f in Directory.EnumerateFiles(candidate)) Add(Path.GetFileName(f));
                }
            }
            return found;
        }
    }
}
