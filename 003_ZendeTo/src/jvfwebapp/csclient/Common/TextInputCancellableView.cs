/*
 * Builds a white framed dialog around a single text entry and wires its OK and Cancel buttons to
 * events. OpenInputAlertDialog puts the view in a popup and turns those events into the result of
 * the popup's completion task. It pushes the popup, waits for that task, then pops the popup
 * again. DialogFrame is internal and takes any body views, giving every caller the same title,
 * body and button layout.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace ZendeTo
{
    /// <summary>
    /// A popup asking for one line of text, with an OK and a Cancel button.
    /// OpenInputAlertDialog returns the text, or null when cancelled.
    /// </summary>
    public class TextInputCancellableView : ContentView
    {
        public event EventHandler OkButtonEventHandler;
        public event EventHandler CancelButtonEventHandler;

        readonly Entry InputEntry;

        public string TextInputResult
        {
            get
            {
                // A null entry text reads as empty, so pressing OK with nothing typed yields an
                // empty string rather than null.
                return InputEntry.Text ?? "";
            }
        }

        public TextInputCancellableView(string title, string placeholder, string ok, string cancel)
        {
            InputEntry = new Entry { Placeholder = placeholder ?? "", Text = "", HorizontalOptions = LayoutOptions.FillAndExpand };

            // The button actions raise the events at click time. Handlers attached after
            // construction, as OpenInputAlertDialog does, therefore still run.
            Content = DialogFrame(title, ok, cancel, () => OkButtonEventHandler?.Invoke(this, EventArgs.Empty),
                () => CancelButtonEventHandler?.Invoke(this, EventArgs.Empty), InputEntry);
        }

        /// <summary>A dialog's frame: the title, the body views, then the Cancel and OK buttons.</summary>
        internal static Frame DialogFrame(string title, string ok, string cancel, Action okClicked, Action cancelClicked, params View[] body)
        {
            StackLayout stack = new StackLayout
            {
                Children = { new Label { Text = title, TextColor = Color.Black, FontSize = DeviceDependent.FontSize(18), HorizontalOptions = LayoutOptions.Center } }
            };
            // Body views sit between the title and the button row, in the order passed. With none,
            // the title sits right above the buttons. Cancel is placed to the left of OK.
            foreach (View view in body)
                stack.Children.Add(view);
            stack.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    new Button { Text = "  " + cancel + "  ", BackgroundColor = Color.Red, TextColor = Color.White, Command = new Command(cancelClicked) },
                    new Button { Text = "  " + ok + "  ", BackgroundColor = Color.Green, TextColor = Color.White, Command = new Command(okClicked) }
                }
            });
            return new Frame
            {
                BackgroundColor = Color.White,
                CornerRadius = 10,
                Margin = new Thickness(20),
                VerticalOptions = LayoutOptions.Center,
                Content = stack
            };
        }

        public static async Task<string> OpenInputAlertDialog(string title, string placeholder = null, Trx ok = Trx.General_OK, Trx cancel = Trx.General_Cancel)
        {
            var inputView = new TextInputCancellableView(title, placeholder, Translation.GetText(ok), Translation.GetText(cancel));
            var popup = new InputAlertDialogBase<string>(inputView);

            // TrySetResult lets the first button tap win. A second tap before the popup closes is
            // ignored instead of throwing.
            inputView.OkButtonEventHandler += (sender, e) => popup.PageClosedTaskCompletionSource.TrySetResult(inputView.TextInputResult);
            inputView.CancelButtonEventHandler += (sender, e) => popup.PageClosedTaskCompletionSource.TrySetResult(null);

            await PopupNavigation.Instance.PushAsync(popup);
            string result = await popup.PageClosedTask;
            // The popup is removed only after an answer, so the caller's await lasts as long as
            // the dialog is open.
            await PopupNavigation.Instance.PopAsync();
            return result;
        }
    }
}
