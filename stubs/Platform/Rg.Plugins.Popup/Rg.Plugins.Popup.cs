// Stands in for Rg.Plugins.Popup: PopupPage (a content page shown above the app's pages), PopupNavigation (its stack,
// which the screen shows: Platform.Screen.Popups), Popup.Init, and the namespaces the app imports without using them
// (Rg.Plugins.Popup.Extensions, and Rg.Plugins.Popup.Sample.XF from the plugin's sample).
using System.Linq;
using System.Threading.Tasks;
using Platform;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init(Android.Content.Context context, Android.OS.Bundle bundle) => Services.PopupNavigation.Install();
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        protected virtual Task OnAppearingAnimationEndAsync() => Task.CompletedTask;
        protected virtual Task OnDisappearingAnimationBeginAsync() => Task.CompletedTask;
        protected virtual bool OnBackgroundClicked() => true;

        internal Task AppearingAnimationEnd() => OnAppearingAnimationEndAsync();
        internal Task DisappearingAnimationBegin() => OnDisappearingAnimationBeginAsync();
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly PopupNavigationImplementation instance = new PopupNavigationImplementation();

        public static Contracts.IPopupNavigation Instance
        {
            get { Install(); return instance; }
        }

        /// <summary>`back` on a popup that does not handle it closes it through the popup stack.</summary>
        internal static void Install() => Screen.PopPopup = page => page is PopupPage p ? instance.RemovePageAsync(p) : Fallback(page);

        internal static Task RemovePageAsync(PopupPage page) => instance.RemovePageAsync(page);

        static Task Fallback(Page page)
        {
            Screen.Popups.Remove(page);
            page.SendDisappearing();
            return Task.CompletedTask;
        }
    }

    class PopupNavigationImplementation : Contracts.IPopupNavigation
    {
        /// <summary>
        /// Pushing a page that is already on the stack is silently ignored here, whereas the plugin
        /// throws InvalidOperationException. The animate argument is also ignored, whereas the
        /// plugin plays the popup's animation when it is true.
        /// </summary>
        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            if (Screen.Popups.Contains(page)) return;
            Screen.Popups.Add(page);
            page.SendAppearing();
            await page.AppearingAnimationEnd();
        }

        public Task PopAsync(bool animate = true)
        {
            var top = Screen.Popups.OfType<PopupPage>().LastOrDefault();
            if (top == null) throw new System.IndexOutOfRangeException("No Page in PopupStack");
            return RemovePageAsync(top);
        }

        public async Task RemovePageAsync(PopupPage page)
        {
            if (!Screen.Popups.Contains(page)) return;
            await page.DisappearingAnimationBegin();
            Screen.Popups.Remove(page);
            page.SendDisappearing();
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    internal static class ExtensionsNamespace { }
}

namespace Rg.Plugins.Popup.Sample.XF
{
    internal static class SampleNamespace { }
}
