/*
 * Provides a popup base class that shows a given view over a dimmed backdrop. It exposes a task
 * that callers await for the dialog's typed result. Content fades in and out, and neither the back
 * button nor a backdrop tap dismisses the popup.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;

namespace ZendeTo
{
    public class InputAlertDialogBase<T> : PopupPage
    {
        public TaskCompletionSource<T> PageClosedTaskCompletionSource { get; set; }
        /// <summary>
        /// Completes only when a result is set on PageClosedTaskCompletionSource.
        /// </summary>
        public Task<T> PageClosedTask { get { return PageClosedTaskCompletionSource.Task; } }

        public InputAlertDialogBase(View contentBody)
        {
            Content = contentBody;
            // Black at 40% opacity.
            BackgroundColor = new Color(0, 0, 0, 0.4);
            PageClosedTaskCompletionSource = new TaskCompletionSource<T>();
        }
        protected override Task OnAppearingAnimationEndAsync()
        {
            return Content.FadeTo(1, 250);
        }

        protected override Task OnDisappearingAnimationBeginAsync()
        {
            return Content.FadeTo(0, 250);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the popup stays open.
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the backdrop is tapped.
            return false;
        }
    }

}
