/*
 * Manages one administrator's vehicles on a tabbed page: an entry form for name and plate, and a
 * list of that administrator's vehicles loaded through DadosVeiculo. The constructor clears the
 * form and starts loading the list without waiting for it. Picking a list item copies it into the
 * form, sets edit mode and shows the first tab, so the next save updates that record instead of
 * adding one. intCodigoVeiculo and blnAlterar carry the selection between handlers, and
 * LimparDados resets both after every save or delete.
 */
using VelnoZa.Models;
using VelnoZa.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Veiculo : TabbedPage
    {
        /// <summary>
        /// True only after a list item is picked; decides whether saving updates or adds.
        /// </summary>
        bool blnAlterar = false;
        DadosVeiculo dadosveiculo;
        string texto_erro;
        public List<VeiculoCL> veiculo;
        int intcodigo_administrador = 0;
        int intCodigoVeiculo;
        public Veiculo(int _codigoresponsavel)
        {
            InitializeComponent();
            LimparDados();
            dadosveiculo = new DadosVeiculo();
            intcodigo_administrador = _codigoresponsavel;
            ConsultarVeiculo(intcodigo_administrador);
        }
        /// <summary>
        /// Returning true marks the hardware back press as handled, so it does not leave this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        /// <summary>
        /// Trims input to 30 characters: a 31-character paste keeps its first 30. Setting Text
        /// raises this event again with length 30, which passes the check, so it does not loop.
        /// </summary>
        private void txVeiculo_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 30)
                {
                    txVeiculo.Text = txVeiculo.Text.Remove(30);
                }
            }
            catch { }
        }

        /// <summary>
        /// Same trimming as the vehicle field, with a limit of 10 characters for the plate.
        /// </summary>
        private void txPlaca_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 10)
                {
                    txPlaca.Text = txPlaca.Text.Remove(10);
                }
            }
            catch { }
        }
        /// <summary>
        /// The button stays disabled while validation and the server call run, and every exit path
        /// turns it back on.
        /// </summary>
        async void BtnGravarVeiculo_Clicked(object sender, EventArgs e)
        {
            BtnGravaVeiculo.IsEnabled = false;
            if (!ValidarDadosDigitados())
            {
                await DisplayAlert("Atenção", texto_erro, "Continuar");
                BtnGravaVeiculo.IsEnabled = true;
                return;
            }

            // The id is 0 after a clear and the picked vehicle's id in edit mode; both text values
            // are trimmed before sending.
            VeiculoCL novoVeiculo = new VeiculoCL
            {
                ID_VEICULO = intCodigoVeiculo,
                TX_VEICULO = txVeiculo.Text.Trim(),
                TX_PLACA_VEICULO = txPlaca.Text.Trim(),
                ID_USUARIO_ADMINISTRADOR = intcodigo_administrador
            };
            try
            {
                if (blnAlterar == false)
                {
                    await dadosveiculo.AddVeiculoAsync(novoVeiculo);
                }
                else
                {
                    await dadosveiculo.UpdateVeiculoAsync(novoVeiculo);
                }
                // The form is cleared before the list reloads, so edit mode ends once a save
                // succeeds.
                LimparDados();
                await DisplayAlert("veículo", "Dados gravados.", "Continuar");
                ConsultarVeiculo(intcodigo_administrador);
                BtnGravaVeiculo.IsEnabled = true;
            }
            catch (Exception)
            {
                await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "OK");
                BtnGravaVeiculo.IsEnabled = true;
            }
        }
        async void BtnExcluirVeiculo_Clicked(object sender, EventArgs e)
        {

            // Nothing is sent unless the user confirms; the id used is 0 when nothing has been
            // picked since the last clear.
            bool resp = await DisplayAlert("Confirmação", "Deseja realmente excluir o veículo?", "Sim", "Não");
            if (resp == true)
            {
                try
                {
                    VeiculoCL apagarVeiculo = new VeiculoCL() { ID_VEICULO = intCodigoVeiculo };
                    await dadosveiculo.DeletarVeiculoAsync(apagarVeiculo);

                    LimparDados();
                    ConsultarVeiculo(intcodigo_administrador);
                    await DisplayAlert("Veículo", "Dados excluídos.", "Continuar");
                }
                catch
                {
                    await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
                }
            }
        }
        private void LstListaVeiculo_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            VeiculoCL selecione = e.SelectedItem as VeiculoCL;
            if (selecione == null)
            {
                return;
            }
            intCodigoVeiculo = selecione.ID_VEICULO;
            txVeiculo.Text = selecione.TX_VEICULO;
            txPlaca.Text = selecione.TX_PLACA_VEICULO;
            // Moves to the form tab so the copied values are visible for editing.
            this.CurrentPage = this.Children[0];
            blnAlterar = true;
        }

        void LimparDados()
        {
            intCodigoVeiculo = 0;
            txVeiculo.Text = "";
            txPlaca.Text = "";
            blnAlterar = false;
        }

        /// <summary>
        /// Called from several places without being awaited; any failure only shows an alert.
        /// </summary>
        async void ConsultarVeiculo(int id_usuario_administrador)
        {
            try
            {
                veiculo = await dadosveiculo.GetVeiculoAsync(0, id_usuario_administrador);
                // Only the displayed copy is sorted by vehicle name; the veiculo field keeps the
                // server's order.
                LstListaVeiculo.ItemsSource = veiculo.OrderBy(item => item.TX_VEICULO).ToList();
                if (veiculo.Count > 0)
                {
                    // Opens the second tab only when the administrator has at least one vehicle.
                    this.SelectedItem = this.Children[1];
                }
            }
            catch
            {
                await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
            }
        }

        /// <summary>
        /// Collects one message line per empty field, so both missing values show in a single
        /// alert.
        /// </summary>
        bool ValidarDadosDigitados()
        {
            bool blnerro = false;

            texto_erro = "";
            if (string.IsNullOrEmpty(txVeiculo.Text))
            {
                texto_erro += "Informe o veículo \n";
                blnerro = true;
            }
            if (string.IsNullOrEmpty(txPlaca.Text))
            {
                texto_erro += "Informe a placa \n";
                blnerro = true;
            }

            if (blnerro)
            {
                return false;
            }
            return true;
        }
    }
}
