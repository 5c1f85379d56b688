/*
 * Popup page built on Rg.Plugins.Popup whose layout comes from its compiled XAML; its handlers
 * take the (object, EventArgs) event signature so the XAML can bind them by name.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RotasAutomatizadasPopUp : PopupPage
    {
        public RotasAutomatizadasPopUp()
        {
            // InitializeComponent builds the controls declared in XAML, so any named element must
            // be used only after this call.
            InitializeComponent();
        }

        void OnImageButtonSubtrair(System.Object sender, System.EventArgs e)
        {
        }

        void OnImageButtonSomar(System.Object sender, System.EventArgs e)
        {
        }

        void BtnRetornar_Clicked(System.Object sender, System.EventArgs e)
         {
        }
    }
}
