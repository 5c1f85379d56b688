// Stand-in for Rg.Plugins.Popup (1.x API): popup pages shown over the app on the stand-in phone's screen (Telefone.Tela.Sobrepostas).
using Android.Content;
using Android.OS;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Telefone;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        // The text screen needs no native set-up.
        public static void Init(Context context, Bundle bundle) { }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupAnimation { }
}

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Rg.Plugins.Popup.Animations
{
    // Kept as set in XAML; the text screen does not animate.
    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public IPopupAnimation Animation { get; set; }

        // Back closes the popup unless the page handles it (returns true).
        protected override bool OnBackButtonPressed() => false;
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        internal static Task PushAsync(PopupPage page)
        {
            // A page of the running application, enabled on the platform so that DisplayAlert answers.
            page.Parent = Application.Current;
            page.IsPlatformEnabled = true;
            Tela.Sobrepostas.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public static async Task PopAsync(bool animate = true)
        {
            var pilha = Tela.Sobrepostas;
            if (pilha.Count == 0)
                throw new InvalidOperationException("No page in the popup stack.");
            var page = pilha[^1];
            pilha.RemoveAt(pilha.Count - 1);
            page.SendDisappearing();
            page.Parent = null;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true) => Services.PopupNavigation.PushAsync(page);
    }
}
