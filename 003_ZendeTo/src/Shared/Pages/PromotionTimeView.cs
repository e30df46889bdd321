/*
 * Collects a promotion's start and end as two date pickers and two HH:mm text entries inside a
 * shared dialog frame. OK checks both times and the order of the two moments. On failure it shows
 * the error in the red label and the dialog stays open; on success it stores Result and raises
 * OkButtonEventHandler. OpenDialog wires both events to the popup's completion source, pushes the
 * popup, waits for the first answer and then pops it.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace ZendeTo
{
    /// <summary>
    /// A popup asking for the time range of a promotion: start and end dates and times (HH:mm).
    /// OpenDialog returns the new PromotionTime, or null when cancelled.
    /// </summary>
    public class PromotionTimeView : ContentView
    {
        public event EventHandler OkButtonEventHandler;
        public event EventHandler CancelButtonEventHandler;

        readonly DatePicker StartDatePicker = new DatePicker { Date = DateTime.Today };
        readonly Entry StartTimeEntry = new Entry { Placeholder = "HH:mm", Text = "00:00" };
        readonly DatePicker EndDatePicker = new DatePicker { Date = DateTime.Today };
        readonly Entry EndTimeEntry = new Entry { Placeholder = "HH:mm", Text = "23:59" };
        readonly Label ErrorLabel = new Label { TextColor = Color.Red, IsVisible = false };

        public PromotionTimeView(string title, string ok, string cancel)
        {
            Content = TextInputCancellableView.DialogFrame(title, ok, cancel, OkClicked, () => CancelButtonEventHandler?.Invoke(this, EventArgs.Empty),
                new Label { Text = Translation.GetText(Trx.General_From), TextColor = Color.Black },
                new StackLayout { Orientation = StackOrientation.Horizontal, Children = { StartDatePicker, StartTimeEntry } },
                new Label { Text = Translation.GetText(Trx.General_To), TextColor = Color.Black },
                new StackLayout { Orientation = StackOrientation.Horizontal, Children = { EndDatePicker, EndTimeEntry } },
                ErrorLabel);
        }

        /// <summary>
        /// Null until OK succeeds; OpenDialog reads it only from the OK handler.
        /// </summary>
        public PromotionTime Result { get; private set; }

        void OkClicked()
        {
            TimeSpan startTime, endTime;
            // The format "h\\:mm" parses "9:05" to 9 h 5 min; a null entry text becomes empty and
            // fails the parse.
            if (!TimeSpan.TryParseExact(StartTimeEntry.Text ?? "", "h\\:mm", CultureInfo.InvariantCulture, out startTime)
                || !TimeSpan.TryParseExact(EndTimeEntry.Text ?? "", "h\\:mm", CultureInfo.InvariantCulture, out endTime))
            {
                ErrorLabel.Text = Translation.GetText(Trx.General_Error) + ": HH:mm";
                ErrorLabel.IsVisible = true;
                return;
            }
            // Example: on the same day, a start of 23:00 and an end of 22:00 put end before start
            // and are rejected; equal moments are rejected too.
            DateTime start = StartDatePicker.Date.Date + startTime;
            DateTime end = EndDatePicker.Date.Date + endTime;
            if (end <= start)
            {
                ErrorLabel.Text = Translation.GetText(Trx.General_Error) + ": " + Translation.GetText(Trx.General_From) + " > " + Translation.GetText(Trx.General_To);
                ErrorLabel.IsVisible = true;
                return;
            }
            Result = new PromotionTime { Start = start, End = end };
            OkButtonEventHandler?.Invoke(this, EventArgs.Empty);
        }

        public static async Task<PromotionTime> OpenDialog(string title, Trx ok, Trx cancel)
        {
            var timeView = new PromotionTimeView(title, Translation.GetText(ok), Translation.GetText(cancel));
            var popup = new InputAlertDialogBase<PromotionTime>(timeView);

            // TrySetResult keeps only the first answer, so a second tap cannot fault the task.
            timeView.OkButtonEventHandler += (sender, e) => popup.PageClosedTaskCompletionSource.TrySetResult(timeView.Result);
            timeView.CancelButtonEventHandler += (sender, e) => popup.PageClosedTaskCompletionSource.TrySetResult(null);

            await PopupNavigation.Instance.PushAsync(popup);
            PromotionTime result = await popup.PageClosedTask;
            // The popup is popped only after an answer arrives, so it stays up while OkClicked
            // rejects input.
            await PopupNavigation.Instance.PopAsync();
            return result;
        }
    }
}
