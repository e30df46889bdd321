// Stands in for Xamarin.Forms' controls: Label, Button, Entry, Editor, SearchBar, Image and image sources,
// BoxView, ActivityIndicator, Switch, Slider, Picker, DatePicker, WebView, and the animations
// (which finish at once at their end values).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Of<Label, string>("Text");
        public static readonly BindableProperty TextColorProperty = BindableProperty.Of<Label, Color>("TextColor", Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Of<Label, double>("FontSize", 14.0);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Of<Label, FontAttributes>("FontAttributes");
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Of<Label, TextAlignment>("HorizontalTextAlignment");
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Of<Label, TextAlignment>("VerticalTextAlignment");
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Of<Label, LineBreakMode>("LineBreakMode", LineBreakMode.WordWrap);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Of<Button, string>("Text");
        public static readonly BindableProperty TextColorProperty = BindableProperty.Of<Button, Color>("TextColor", Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Of<Button, double>("FontSize", 14.0);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Of<Button, FontAttributes>("FontAttributes");
        public static readonly BindableProperty ImageProperty = BindableProperty.Of<Button, FileImageSource>("Image");
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Of<Button, ImageSource>("ImageSource");
        public static readonly BindableProperty PaddingProperty = BindableProperty.Of<Button, Thickness>("Padding");
        public static readonly BindableProperty CommandProperty = BindableProperty.Of<Button, ICommand>("Command");
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Of<Button, object>("CommandParameter");
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Of<Button, Color>("BorderColor", Color.Default);
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Of<Button, double>("BorderWidth", -1.0);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Of<Button, int>("CornerRadius", -1);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public FileImageSource Image { get => (FileImageSource)GetValue(ImageProperty); set => SetValue(ImageProperty, value); }
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

        public event EventHandler Clicked;
        public event EventHandler Pressed;
        public event EventHandler Released;

        public void SendPressed() => Pressed?.Invoke(this, EventArgs.Empty);
        public void SendReleased() => Released?.Invoke(this, EventArgs.Empty);

        /// <summary>A tap: Pressed, Released, the Command, then Clicked.</summary>
        public void SendClicked()
        {
            // Unlike Xamarin.Forms, whose SendClicked does not raise Pressed or Released and does
            // nothing for a disabled button, this tap ignores IsEnabled, raises both events,
            // checks CanExecute at the tap, and raises Clicked even when the command is skipped.
            SendPressed();
            SendReleased();
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Of<InputView, string>("Text", null, BindingMode.TwoWay,
            (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Of<InputView, string>("Placeholder");
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Of<InputView, Keyboard>("Keyboard", Keyboard.Default);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Of<InputView, Color>("TextColor", Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Of<InputView, double>("FontSize", 14.0);
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Of<InputView, int>("MaxLength", int.MaxValue);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }

        public event EventHandler<TextChangedEventArgs> TextChanged;
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Of<Entry, TextAlignment>("HorizontalTextAlignment");
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }

        public event EventHandler Completed;
        public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public class Editor : InputView
    {
        public event EventHandler Completed;
        public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public class SearchBar : InputView
    {
        public static readonly BindableProperty SearchCommandProperty = BindableProperty.Of<SearchBar, ICommand>("SearchCommand");
        public ICommand SearchCommand { get => (ICommand)GetValue(SearchCommandProperty); set => SetValue(SearchCommandProperty, value); }

        public event EventHandler SearchButtonPressed;

        public void OnSearchButtonPressed()
        {
            // Xamarin.Forms passes SearchCommandParameter and returns without raising
            // SearchButtonPressed when the command cannot execute; here the command gets null and
            // the event is raised even when CanExecute is false.
            if (SearchCommand != null && SearchCommand.CanExecute(null)) SearchCommand.Execute(null);
            SearchButtonPressed?.Invoke(this, EventArgs.Empty);
        }
    }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = _ => Task.FromResult(stream()) };
        public static implicit operator ImageSource(string source)
            => Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
        public static implicit operator ImageSource(Uri uri) => FromUri(uri);
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }
        public static implicit operator FileImageSource(string file) => (FileImageSource)FromFile(file);
        public static implicit operator string(FileImageSource file) => file?.File;
        public override string ToString() => File;
    }

    public sealed class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }
        public override string ToString() => Uri?.ToString();
    }

    public sealed class StreamImageSource : ImageSource
    {
        public Func<System.Threading.CancellationToken, Task<Stream>> Stream { get; set; }
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Of<Image, ImageSource>("Source");
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Of<BoxView, Color>("Color", Color.Default);
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Of<ActivityIndicator, bool>("IsRunning");
        public static readonly BindableProperty ColorProperty = BindableProperty.Of<ActivityIndicator, Color>("Color", Color.Default);
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Of<Switch, bool>("IsToggled", false, BindingMode.TwoWay,
            (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));
        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
        public event EventHandler<ToggledEventArgs> Toggled;
    }

    /// <summary>
    /// Empty here: Xamarin.Forms' Slider has Minimum, Maximum and Value properties and a
    /// ValueChanged event, none of which exist on this stub.
    /// </summary>
    public class Slider : View
    {
    }

    public class Picker : View
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Of<Picker, string>("Title");
        public static readonly BindableProperty TextColorProperty = BindableProperty.Of<Picker, Color>("TextColor", Color.Default);
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Of<Picker, IList>("ItemsSource");
        /// <summary>
        /// Xamarin.Forms clamps SelectedIndex to the range from -1 to the last item; this stub
        /// keeps any value, so with three Items an index of 5 stays 5 and IndexChanged sets
        /// SelectedItem to null.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Of<Picker, int>("SelectedIndex", -1, BindingMode.TwoWay,
            (b, o, n) => ((Picker)b).IndexChanged());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Of<Picker, object>("SelectedItem", null, BindingMode.TwoWay,
            (b, o, n) => ((Picker)b).ItemChanged(n));

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        /// <summary>
        /// Items stays a plain list that ItemsSource never fills; in Xamarin.Forms Items is
        /// observable and holds the display texts of ItemsSource, the texts that ChoiceTexts builds
        /// here.
        /// </summary>
        public IList<string> Items { get; } = new List<string>();
        public event EventHandler SelectedIndexChanged;

        /// <summary>The texts of the choices, as the picker shows them.</summary>
        public IList<string> ChoiceTexts()
        {
            if (ItemsSource == null) return Items;
            var texts = new List<string>();
            foreach (var item in ItemsSource) texts.Add(item?.ToString());
            return texts;
        }

        bool updating;

        void IndexChanged()
        {
            if (!updating)
            {
                updating = true;
                var source = ItemsSource;
                SelectedItem = source != null && SelectedIndex >= 0 && SelectedIndex < source.Count ? source[SelectedIndex]
                    : source == null && SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null;
                updating = false;
            }
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        void ItemChanged(object item)
        {
            if (updating) return;
            updating = true;
            SelectedIndex = ItemsSource != null ? ItemsSource.IndexOf(item) : Items.IndexOf(item as string);
            updating = false;
        }
    }

    public class DatePicker : View
    {
        /// <summary>
        /// Xamarin.Forms coerces Date into the range from MinimumDate to MaximumDate; this stub
        /// stores any date, so one earlier than MinimumDate stays as set.
        /// </summary>
        public static readonly BindableProperty DateProperty = TodayByDefault(BindableProperty.Of<DatePicker, DateTime>("Date", default(DateTime), BindingMode.TwoWay));

        static BindableProperty TodayByDefault(BindableProperty property)
        {
            property.DefaultValueCreator = b => DateTime.Today;
            return property;
        }

        public static readonly BindableProperty FormatProperty = BindableProperty.Of<DatePicker, string>("Format", "d");
        public static readonly BindableProperty MinimumDateProperty = BindableProperty.Of<DatePicker, DateTime>("MinimumDate", new DateTime(1900, 1, 1));
        public static readonly BindableProperty MaximumDateProperty = BindableProperty.Of<DatePicker, DateTime>("MaximumDate", new DateTime(2100, 12, 31));

        public DateTime Date { get => (DateTime)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
        public DateTime MinimumDate { get => (DateTime)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }
        public DateTime MaximumDate { get => (DateTime)GetValue(MaximumDateProperty); set => SetValue(MaximumDateProperty, value); }
    }

    public abstract class WebViewSource : BindableObject
    {
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
        public static implicit operator WebViewSource(Uri url) => new UrlWebViewSource { Url = url?.AbsoluteUri };
    }

    public class UrlWebViewSource : WebViewSource
    {
        public string Url { get; set; }
        public override string ToString() => Url;
    }

    public class WebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Of<WebView, WebViewSource>("Source");
        public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    }

    public static class ViewExtensions
    {
        /// <summary>
        /// Sets the end opacity at once and ignores length; Xamarin.Forms animates over length
        /// milliseconds and gives true only when the animation was cancelled, so the true returned
        /// here reads as cancelled to a caller.
        /// </summary>
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250)
        {
            view.Opacity = opacity;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Also jumps straight to the bounds and returns true, which in Xamarin.Forms means
        /// cancelled rather than finished.
        /// </summary>
        public static Task<bool> LayoutTo(this VisualElement view, Rectangle bounds, uint length = 250)
        {
            view.Layout(bounds);
            return Task.FromResult(true);
        }
    }
}
