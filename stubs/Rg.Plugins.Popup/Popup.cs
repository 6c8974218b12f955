// Stand-in for Rg.Plugins.Popup: popup pages drawn over the current page on the phone's screen
// (Android.Host.Screen), without navigating away from it: the page under a popup stays shown.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(object context) => IsInitialized = true;
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    using Rg.Plugins.Popup.Pages;

    public interface IPopupNavigation
    {
        Task PushAsync(PopupPage page, bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Interfaces.Animations
{
    public interface IPopupAnimation { }
}

namespace Rg.Plugins.Popup.Animations
{
    using Rg.Plugins.Popup.Interfaces.Animations;

    public class ScaleAnimation : IPopupAnimation
    {
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
    }
}

namespace Rg.Plugins.Popup.Pages
{
    using Rg.Plugins.Popup.Interfaces.Animations;

    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public IPopupAnimation Animation { get; set; }

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        /// <summary>A tap outside the popup: closes it when CloseWhenBackgroundIsClicked.</summary>
        public Task SendBackgroundClick() =>
            CloseWhenBackgroundIsClicked ? Services.PopupNavigation.RemovePageAsync(this) : Task.CompletedTask;
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Android.Host;
    using Rg.Plugins.Popup.Contracts;
    using Rg.Plugins.Popup.Pages;

    public static class PopupNavigation
    {
        static readonly IPopupNavigation instance = new PopupNavigationImplementation();

        public static IPopupNavigation Instance => instance;

        public static Task PushAsync(PopupPage page, bool animate = true) => instance.PushAsync(page, animate);

        public static Task RemovePageAsync(PopupPage page, bool animate = true) => instance.RemovePageAsync(page, animate);

        sealed class PopupNavigationImplementation : IPopupNavigation
        {
            public Task PushAsync(PopupPage page, bool animate = true) =>
                Device.InvokeOnMainThreadAsync(() =>
                {
                    page.Parent = Application.Current;
                    Screen.ShowPopup(page);
                });

            public Task RemovePageAsync(PopupPage page, bool animate = true) =>
                Device.InvokeOnMainThreadAsync(() => Screen.HidePopup(page));
        }
    }
}
