/*
 * Shows a fixed legend of the map pins for vehicle tracking: nine entries, each pairing a status
 * label with the pin image drawn for that status. The Return button pops the top page of the
 * Rg.Plugins.Popup stack.
 */
using VelnoZa.Models;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LegendMapaVeiculo : ContentPage
    {
        public LegendMapaVeiculo()
        {
            InitializeComponent();
            // Entries carry no id or address because this list only displays them. Two statuses
            // share PinVermelho.png, so they look the same on the map.
            List<LegendaMapa> registros = new List<LegendaMapa>()
            {
                new LegendaMapa() { Nome = "Aguardando Residência", ImagemCaminho = "PinVermelho.png", Cor = "Black"},                
                new LegendaMapa() { Nome = "Fora Embarque Residência", ImagemCaminho = "PinVermelhoSemFoco.png", Cor = "Black"},
                new LegendaMapa() { Nome = "Embarcado Residência", ImagemCaminho = "PinAmarelo.png", Cor = "Black" },
                new LegendaMapa() { Nome = "Desembarcado Instituição", ImagemCaminho = "PinNavajo.png", Cor = "Black" },
                new LegendaMapa() { Nome = "Embarcado Instituição", ImagemCaminho = "PinRoxa.png", Cor = "Black" },
                new LegendaMapa() { Nome = "Fora Embarque Instituição", ImagemCaminho = "PinVermelho.png", Cor = "Black"},                            
                new LegendaMapa() { Nome = "Fora Rota do Dia", ImagemCaminho = "PinAzulClaro.png", Cor = "Black"},
                new LegendaMapa() { Nome = "Fim Rota", ImagemCaminho = "PinVerde.png", Cor = "Black"},
                new LegendaMapa() { Nome = "Instituição", ImagemCaminho = "PinAzul.png", Cor = "Black" }
            };

            listLegenda.ItemsSource = registros;
           
        }

        private void BtnRetornar_Clicked(object sender, EventArgs e)
        {
            // Animated pop of the topmost Rg.Plugins.Popup page. The returned task is not awaited,
            // so the handler finishes before the animation does.
            PopupNavigation.PopAsync(true);
        }
    }
}
