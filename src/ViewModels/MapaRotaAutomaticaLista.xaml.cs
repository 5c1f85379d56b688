/*
 * Popup page that shows route entries having a transport latitude, in numeric sequence order, and
 * closes itself when the return button is clicked.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WebApiAplication.Models;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapaRotaAutomaticaLista : Rg.Plugins.Popup.Pages.PopupPage
    {
        public MapaRotaAutomaticaLista(List<Rota_Automatica_Dados> lista_aluno)
        {
            InitializeComponent();

            // Ordering is numeric after conversion to int, so sequence 10 follows 2.
            lvRotaSequencia.ItemsSource = lista_aluno
                .Where(P => P.LATITUDE_ENDERECO_TRANSPORTE != null)
                .OrderBy(P => Convert.ToInt32(P.SEQUENCIA))
                .ToList();
        }

        async void BtnRetornar_Clicked(object sender, EventArgs args)
        {
            try
            {
                // Any exception from closing the top popup is swallowed, so the click handler
                // never throws.
                await PopupNavigation.PopAsync();
            }
            catch
            {

            }
        }
    }
}
