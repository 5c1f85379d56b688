/*
 * Tabbed page where an administrator adds, edits and deletes drivers listed for the
 * administrator's code. Picking a list item copies it into the form on the first tab and sets
 * blnAlterar, which makes saving update instead of insert. LimparDados empties the form and
 * returns it to insert mode. Saving first runs ValidarDadosDigitados, which fills texto_erro and
 * rejects an e-mail already held by a guardian, then writes through DadosCondutor and reloads the
 * list. Text handlers cap each field's length as the user types.
 */
using VelnoZa.Service;
using VelnoZa.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Condutor : TabbedPage
    {
        private DadosCondutor dadoscondutor;
        private DadosResponsavel dadosresponsavel;
        private ResponsavelCL responsavelcl;
        /// <summary>
        /// Built line by line by ValidarDadosDigitados and shown by the save handler when
        /// validation fails.
        /// </summary>
        private String texto_erro;
        /// <summary>
        /// Last result of ConsultarCondutor; the list view gets a sorted copy, not this list
        /// itself.
        /// </summary>
        private List<CondutorCL> condutor;
        /// <summary>
        /// False makes save insert a new driver; true makes it update the one picked from the list.
        /// </summary>
        private Boolean blnAlterar = false;
        /// <summary>
        /// Id of the driver in the form; LimparDados sets it to 0, so an insert sends 0.
        /// </summary>
        private int intCodigoCondutor;
        private int intCodigoAdministrador;
        /// <summary>
        /// Access id copied from the selected driver and sent only on update.
        /// </summary>
        private int intMotoristaAcesso = 0;
        public Condutor(int _codigoadministrador)
        {
            InitializeComponent();
            // LimparDados runs before the data services exist, which works because it touches only
            // the form controls and fields.
            LimparDados();
            dadoscondutor = new DadosCondutor();
            dadosresponsavel = new DadosResponsavel();
            intCodigoAdministrador = _codigoadministrador;
            // ConsultarCondutor is async void, so the constructor returns before the list is
            // loaded and a load error surfaces later as an alert.
            ConsultarCondutor(intCodigoAdministrador);
        }
        protected override bool OnBackButtonPressed()
        {
            // Return true to disable hardware back button functionality
            return true;
        }

        /// <summary>
        /// Keeps at most 20 characters: pasting 25 cuts the text to its first 20, and the change
        /// that assignment raises sees 20 and leaves it alone. The empty catch absorbs any
        /// exception, such as a null NewTextValue.
        /// </summary>
        private void txTelFixo_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 20)
                {
                    txTelFixo.Text = this.txTelFixo.Text.Remove(20);
                }
            }
            catch
            {
            }
        }

        private void txCelular_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 20)
                {
                    txCelular.Text = this.txCelular.Text.Remove(20);
                }
            }
            catch
            {
            }
      }

        /// <summary>
        /// Same cap as the phone fields, at 40 characters.
        /// </summary>
        private void txNomeCondutor_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 40)
                {
                    txNomeCondutor.Text = this.txNomeCondutor.Text.Remove(40);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same cap, at 120 characters.
        /// </summary>
        private void txResidencia_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 120)
                {
                    txResidencia.Text = this.txResidencia.Text.Remove(120);
                }
            }
            catch
            {
            }
        }

        private void txHabilitacao_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 20)
                {
                    txHabilitacao.Text = this.txHabilitacao.Text.Remove(20);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same cap, at 30 characters.
        /// </summary>
        private void txEmail_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 30)
                {
                    txEmail.Text = this.txEmail.Text.Remove(30);
                }
            }
            catch
            {
            }
        }

        private async void BtnGravarCondutor_Clicked(object sender, EventArgs e)
        {
            // Disabled so a second tap cannot start another save while this one awaits; each exit
            // path below enables it again.
            BtnGravaCondutor.IsEnabled = false;
            if (await ValidarDadosDigitados() != true)
            {
                await DisplayAlert("Atenção", texto_erro, "Continuar");
                BtnGravaCondutor.IsEnabled = true;
                return;
            }


            // Validation has already confirmed each field is non-empty, so Trim is called on text
            // that is not null.
            var novoCondutor = new CondutorCL()
            {
                ID_CONDUTOR = intCodigoCondutor,
                TX_CONDUTOR = txNomeCondutor.Text.Trim(),
                ENDERECO_CONDUTOR = txResidencia.Text.Trim(),
                TELEFONE_FIXO_CONDUTOR = txTelFixo.Text.Trim(),
                TELEFONE_CELULAR_CONDUTOR = txCelular.Text.Trim(),
                TX_HABILITACAO_CONDUTOR = txHabilitacao.Text.Trim(),
                EMAIL_CONDUTOR = txEmail.Text.Trim(),
                ID_USUARIO_ADMINISTRADOR = intCodigoAdministrador,
                ID_MOTORISTA_ACESSO = 0
            };
            try
            {
                // An insert sends access id 0; an update sends the id kept from the selected
                // driver.
                if (blnAlterar == false)
                {
                    await dadoscondutor.AddCondutorAsync(novoCondutor);
                }
                else
                {
                    novoCondutor.ID_MOTORISTA_ACESSO = intMotoristaAcesso;
                    await dadoscondutor.UpdateCondutorAsync(novoCondutor);

                }
                // On success the form returns to insert mode before the list reloads; on failure
                // the catch leaves the form filled so the user can try again.
                LimparDados();
                await DisplayAlert("Condutor", "Dados gravados.", "Continuar");
                ConsultarCondutor(intCodigoAdministrador);
                BtnGravaCondutor.IsEnabled = true;
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Erro no cadadstro de condutor. Por favor, faça novamente.", "OK");
                BtnGravaCondutor.IsEnabled = true;
            }

        }

        private async void BtnExcluirCondutor_Clicked(object sender, EventArgs e)
        {
            bool resp = await DisplayAlert("Confirmação", "Deseja realmente excluir o condutor?", "Sim", "Não");
            if (resp == true)
            {
                try
                {
                    // Only the id is set: that of the driver last selected, or 0 if the form was
                    // cleared since.
                    var apagarCondutor = new CondutorCL()
                    {
                        ID_CONDUTOR = intCodigoCondutor
                    };
                    await dadoscondutor.DeletarCondutorAsync(apagarCondutor);
                    LimparDados();
                    // Not awaited, so the confirmation alert can appear while the list is still
                    // loading.
                    ConsultarCondutor(intCodigoAdministrador);
                    await DisplayAlert("Condutor", "Dados excluídos.", "Continuar");
                }
                catch
                {
                    await DisplayAlert("Atenção", "Erro no exclusão do condutor. Por favor, faça novamente.", "Continuar");
                }
            }
        }

        private void LstListaCondutor_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as CondutorCL;
            // SelectedItem is null when the selection is cleared, and then nothing is copied.
            if (item == null)
            {
                return;
            }
            intCodigoCondutor = item.ID_CONDUTOR;
            txNomeCondutor.Text = item.TX_CONDUTOR;
            txResidencia.Text = item.ENDERECO_CONDUTOR;
            txCelular.Text = item.TELEFONE_CELULAR_CONDUTOR;
            txTelFixo.Text = item.TELEFONE_FIXO_CONDUTOR;
            txHabilitacao.Text = item.TX_HABILITACAO_CONDUTOR;
            txEmail.Text = item.EMAIL_CONDUTOR;
            // A zero or negative value leaves no access id.
            intMotoristaAcesso = 0;
            if (item.ID_MOTORISTA_ACESSO > 0)
            {
                intMotoristaAcesso = item.ID_MOTORISTA_ACESSO;
            }
            // Shows the form tab with the copied data and puts save into update mode.
            CurrentPage = Children[0];
            blnAlterar = true;
        }

        /// <summary>
        /// intMotoristaAcesso is left as it is; the insert path in save sends 0 regardless.
        /// </summary>
        private void LimparDados()
        {
            intCodigoCondutor = 0;
            txNomeCondutor.Text = "";
            txCelular.Text = "";
            txTelFixo.Text = "";
            txResidencia.Text = "";
            txHabilitacao.Text = "";
            txEmail.Text = "";
            blnAlterar = false;
        }
        /// <summary>
        /// Fetches the drivers for the given code and shows them sorted by name.
        /// </summary>
        private async void ConsultarCondutor(int _codigoresponsavel)
        {
            try
            {
                condutor = await dadoscondutor.GetCondutorAsync(_codigoresponsavel);
                LstListaCondutor.ItemsSource = condutor.OrderBy(item => item.TX_CONDUTOR).ToList();
                // With at least one driver the second child is assigned as the page's selected
                // item; an empty result leaves the current tab in place.
                if (condutor.Count > 0)
                {
                    SelectedItem = Children[1];
                }
            }
            catch
            {
                // Any failure, a null result included, ends here and leaves the previously shown
                // list unchanged.
                await DisplayAlert("Atenção", "Erro ao consultar os condutores.", "Continuar");
            }
        }
        /// <summary>
        /// Each check appends its own line to texto_erro and sets the flag instead of returning
        /// early, so one alert lists every problem; an empty name and empty address give two lines.
        /// </summary>
        public async Task<Boolean> ValidarDadosDigitados()
        {
            Boolean blnerro = false;
            texto_erro = "";
            if (string.IsNullOrEmpty(txNomeCondutor.Text))
            {
                texto_erro += "Informe o nome \n";
                blnerro = true;
            }

            if (string.IsNullOrEmpty(txResidencia.Text))
            {
                texto_erro += "Informe o endereço \n";
                blnerro = true;
            }

            if (string.IsNullOrEmpty(txCelular.Text))
            {
                texto_erro += "Informe o número do celular \n";
                blnerro = true;
            }

            if (string.IsNullOrEmpty(txTelFixo.Text))
            {
                texto_erro += "Informe número do telefone fixo \n";
                blnerro = true;
            }

            if (string.IsNullOrEmpty(txHabilitacao.Text))
            {
                texto_erro += "Informe o número da habilitação \n";
                blnerro = true;
            }

            if (string.IsNullOrEmpty(txEmail.Text))
            {
                texto_erro += "Informe o E-Mail \n";
                blnerro = true;
            }

            // Runs even when the e-mail is empty. An address already held by a guardian is
            // rejected. A failed lookup returns null, as for an address no guardian holds.
            responsavelcl = await dadosresponsavel.GetResponsavelEmailAsync(txEmail.Text);

            if (responsavelcl != null)
            {
                texto_erro += "E-mail já informado para um responsável. Não permitido. \n";
                blnerro = true;
            }

            // Returns true only when no check above failed.
            if (blnerro == true)
            {
                return false;
            }
            return true;
        }
    }
}
