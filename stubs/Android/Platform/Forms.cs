// Stand-in phone: stands in for Xamarin.Forms.Platform.Android (Forms.Init, FormsAppCompatActivity,
// ElementChangedEventArgs). Instead of renderers it installs the headless platform of Telefone.Plataforma.
namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle) => Telefone.Plataforma.Instalar();
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>Shows the application's MainPage and starts it, as the Android activity does.</summary>
        protected void LoadApplication(Xamarin.Forms.Application application) => Telefone.Plataforma.Carregar(application);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }
}
