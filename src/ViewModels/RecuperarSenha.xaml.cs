/*
 * Popup page whose constructor only shows an access-denied alert. It has no content and no other
 * behaviour.
 */
using VelnoZa.Views;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelnoZa.ViewModels
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public class RecuperarSenha : PopupPage
	{
		public RecuperarSenha ()
		{
            DisplayAlert("ATENÇÃO!", "ACESSO NÃO AUTORIZADO.", "Retornar");
        }
    }
}
