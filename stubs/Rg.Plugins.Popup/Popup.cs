// Stand-in for the Rg.Plugins.Popup package (not served here): a popup is a page shown modally on the app's own navigation.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// HasKeyboardOffset and HasSystemPadding only store their values in this stub and nothing
    /// adjusts layout for them, unlike the package, which pads popups for system bars and the
    /// keyboard.
    /// </summary>
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty HasKeyboardOffsetProperty =
            BindableProperty.Create(nameof(HasKeyboardOffset), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty HasSystemPaddingProperty =
            BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);

        public bool HasKeyboardOffset
        {
            get => (bool)GetValue(HasKeyboardOffsetProperty);
            set => SetValue(HasKeyboardOffsetProperty, value);
        }

        public bool HasSystemPadding
        {
            get => (bool)GetValue(HasSystemPaddingProperty);
            set => SetValue(HasSystemPaddingProperty, value);
        }

        public ScaleAnimation Animation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public enum MoveAnimationOptions
    {
        Center,
        Bottom
    }

    /// <summary>
    /// How a popup enters and leaves; kept as set, the stand-in shows popups without animating.
    /// </summary>
    public class ScaleAnimation
    {
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation : IPopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigation();

        private readonly List<PopupPage> _popupStack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => _popupStack;

        /// <summary>
        /// animate is ignored and the page is pushed as a plain modal page on the app's navigation,
        /// unlike the package, which animates popups in its own layer above the current page.
        /// </summary>
        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            await Application.Current.MainPage.Navigation.PushModalAsync(page, false);
            _popupStack.Add(page);
        }

        /// <summary>
        /// Closes the top popup; throws when none is shown.
        /// </summary>
        public async Task PopAsync(bool animate = true)
        {
            _popupStack.RemoveAt(_popupStack.Count - 1);
            await Application.Current.MainPage.Navigation.PopModalAsync(false);
        }
    }
}
