/*
 * A tabbed page that lets a van administrator, or a logged-in guardian, pick a pupil, open or
 * create one of its school-transport contracts, edit the terms, preview the instalment schedule,
 * capture the client's signature, save everything and e-mail an HTML copy of the contract. Control
 * runs from the constructor through ConsultarTransportados to the pupil picker, then
 * GerarListaContratos, whose selection loads contract, instalments and guardians, and the guardian
 * picker rebuilds the HTML through htmlMensagem. The fields blnAlterar, blnExistePagamento,
 * blnExisteAtivo, blnEncerrado and blnCriaNovo decide which inputs are enabled and whether a save
 * inserts or updates. lstcontrato_parcela is both the schedule on screen and the list written by
 * BtnGravar_Clicked, so it has to be rebuilt by the preview before an edit can be saved.
 * base64VarMemory and base64VarAdm carry the two signatures as base64 PNG text into the contract
 * HTML and the stored signature row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelnoZa.Models;
using VelnoZa.Service;
using System.Timers;
using Xamarin.Essentials;
using SignaturePad.Forms;
using SkiaSharp;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Android.Content;
using Java.Nio.FileNio;
using Android.App;
using VelnoZa.InputKit.Popups;
using Rg.Plugins.Popup.Extensions;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContratoFirmado : TabbedPage
    {
        /// <summary>
        /// Guardians linked to the selected pupil, bound as lstResponsavel's item source.
        /// htmlMensagem reads it at lstResponsavel.SelectedIndex, so its order has to match the
        /// picker's. GerarListaResponsavelTransportado clears and refills it.
        /// </summary>
        public ObservableCollection<ApresentarResponsavelTransportado> LstResponsavelEscolhido { get; }
        /// <summary>
        /// Pupil of the contract on screen, set when a pupil is picked; it goes into new contracts
        /// and into every instalment GerarParcelas creates.
        /// </summary>
        private int intCodigoAluno;
        /// <summary>
        /// Guardian of the contract, set from a chosen contract or from the guardian picker. Any
        /// positive value makes DesabilitarHabilitarCamposContrato hand over to DsabilitarTodos.
        /// </summary>
        private int intCodigoResponsavel;
        /// <summary>
        /// Contract ID sent on save. It is 0 for an insert and copied from transportado_responsavel
        /// when an existing contract is saved.
        /// </summary>
        private int intidcontrato = 0;
        /// <summary>
        /// Administrator whose pupils, signature and profile are loaded. For a guardian login it
        /// starts at the value passed in and is replaced by the first pupil's administrator in
        /// ConsultarTransportados.
        /// </summary>
        private int intcodigoadministrador;
        /// <summary>
        /// Date format for every date shown, compared or saved on this page: day 7 of month 3
        /// becomes "07-03-" followed by the four-digit year.
        /// </summary>
        public string formato_so_data = "dd-MM-yyyy";
        /// <summary>
        /// When true, LimparDadosTela also empties the guardian, contract and instalment lists, not
        /// just the input fields.
        /// </summary>
        private bool blnlimpalista = false;
        /// <summary>
        /// Set by CarregarParcelas when any loaded instalment has a payment date. It decides
        /// whether value, count and first due date are locked. On save it decides whether the
        /// schedule is regenerated from the fields or the previewed rows are written back.
        /// </summary>
        private bool blnExistePagamento = false;
        /// <summary>
        /// Set by GerarListaContratos when a pupil with several contracts has one with no
        /// suspension date. BtnGravar_Clicked uses it to refuse reactivating a closed contract
        /// while another is active.
        /// </summary>
        private bool blnExisteAtivo = false;
        /// <summary>
        /// True when the loaded contract has a suspension date. lvParcela_ItemSelected then refuses
        /// to open instalments for payment.
        /// </summary>
        private bool blnEncerrado = false;

        /// <summary>
        /// Instalment count and value as loaded. The unfocus handlers compare edits against them to
        /// drop an outdated preview.
        /// </summary>
        string strqtdparcelas = string.Empty;
        string strValor = string.Empty;
        /// <summary>
        /// Client's signature as base64 PNG text. Empty means unsigned. It is filled from the
        /// stored signature or from the pad and is used in the HTML and the saved signature row.
        /// </summary>
        string base64VarMemory;
        /// <summary>
        /// Administrator's signature as base64 PNG text, filled by CarregarDadosAdinistrador and
        /// embedded as the second image of the contract HTML.
        /// </summary>
        string base64VarAdm = string.Empty;

        /// <summary>
        /// Pupils returned for the current login, unsorted. The picker shows a sorted copy, and the
        /// count is used to auto-select a single pupil.
        /// </summary>
        List<Transportado> transportado;
        DadosTransportado dadostransportado;

        /// <summary>
        /// Contract being viewed or edited. After a new contract is inserted it is read back from
        /// the server so its generated ID can be used.
        /// </summary>
        Contrato transportado_responsavel;
        DadosTransportadoResponsavel dadostransportadoresponsavel;
        DadosResponsavel dadosresponsavel;

        DadosContrato dadoscontrato;
        DadosContratoParcela dadoscontratoparcela;
        DadosContratoFoto dadoscontratofoto;
        DadosAdministradorAssinatura dadosadministradorassinatura;

        /// <summary>
        /// Administrator signature row. Its ID_USUARIO_ADMINISTRADOR is 0 when no signature exists.
        /// htmlMensagem also reads the registration number, identity and address from it.
        /// </summary>
        Tab_Administrador_Assinatura tab_administrador_assinatura;

        DadosAdministrador dadosadministrador;
        /// <summary>
        /// Administrator profile, loaded only when a signature row exists. It supplies the name and
        /// CPF for the HTML and the sender address for the e-mail.
        /// </summary>
        Administrador lstadministrador;

        List<TransportadoResponsavel> transportadoresponsavel;
        /// <summary>
        /// Guardian data list, of which entry 0 is used for phone, CPF, identity, address and
        /// e-mail.
        /// </summary>
        List<ResponsavelCL> responsavelPorCodigo;
        /// <summary>
        /// Guardian record used on a guardian login to name the single entry of the guardian list.
        /// </summary>
        ResponsavelCL responsavelId;

        /// <summary>
        /// Schedule on screen and the exact list written to the server on save. GerarParcelas,
        /// CarregarParcelas and AtualizarParcelasEmAberto rebuild it in place.
        /// </summary>
        List<Contrato_Parcela> lstcontrato_parcela;
        /// <summary>
        /// Instalments exactly as read by CarregarParcelas. AtualizarParcelasEmAberto rebuilds the
        /// preview from it and compares its count with the edited one.
        /// </summary>
        List<Contrato_Parcela> lercontratoparcela;
        /// <summary>
        /// Contracts of the selected pupil, used as the contract picker's source and searched for
        /// one with no suspension date.
        /// </summary>
        List<Contrato> lstContatosAluno;

        ContratoFoto Lstcontratofoto;

        /// <summary>
        /// True once an existing contract has been loaded. It makes the preview update open
        /// instalments, makes saves update instead of insert, and allows payment entry.
        /// </summary>
        bool blnAlterar;
        /// <summary>
        /// First due date as loaded, compared against the picker when it loses focus.
        /// </summary>
        string dtPrimeiroVenc;

        int intResponsavelLogado;
        bool blnLoginResponsavel = false;

        EnviarEmailContrato enviaremailcontrato;
        HtmlWebViewSource strHTML;
        /// <summary>
        /// Set when the user chooses to create a new contract although the pupil has contracts.
        /// DsabilitarTodos then reopens value, count and dates.
        /// </summary>
        bool blnCriaNovo;

        public ContratoFirmado(int _codigoadministrador, int _codigo_responsavel)

        {
            InitializeComponent();
            intcodigoadministrador = _codigoadministrador;
            dadosadministradorassinatura = new DadosAdministradorAssinatura();
            dadosadministrador = new DadosAdministrador();
            blnCriaNovo = false;

            intResponsavelLogado = _codigo_responsavel;
            // A guardian login drops the last tab, so the rest of the page (including the
            // Children[0] and Children[1] tab switches) works on the remaining tabs.
            if (_codigo_responsavel > 0)
            {
                Children.RemoveAt(Children.Count() - 1);
            }
            if (intResponsavelLogado > 0)
            {
                blnLoginResponsavel = true;
            }

            dadostransportado = new DadosTransportado();
            dadosresponsavel = new DadosResponsavel();
            dadostransportadoresponsavel = new DadosTransportadoResponsavel();

            dadoscontrato = new DadosContrato();
            dadoscontratoparcela = new DadosContratoParcela();
            dadoscontratofoto = new DadosContratoFoto();

            enviaremailcontrato = new EnviarEmailContrato();
            strHTML = new HtmlWebViewSource();

            // A guardian login lists the pupils linked to that guardian; otherwise the
            // administrator's pupils are listed. ConsultarTransportados is async void and is not
            // awaited, so the constructor carries on while the lookup runs.
            if (intResponsavelLogado > 0)
            {
                ConsultarTransportados(0, intResponsavelLogado);
            }
            else
            {
                ConsultarTransportados(_codigoadministrador, 0);
            }
            // The guardian collection is created here and filled later by
            // GerarListaResponsavelTransportado.
            LstResponsavelEscolhido = new ObservableCollection<ApresentarResponsavelTransportado>();

            lstcontrato_parcela = new List<Contrato_Parcela>();
            lstContatosAluno = new List<Contrato>();
            // The suspension and reajuste date pickers start hidden; OnOffswSuspensao and
            // OnOffReajuste show them when their switches are turned on.
            swSuspensao.IsToggled = false;
            pckDataSuspensao.IsVisible = false;
            pckDataReajuste.IsVisible = false;
            LimparDadosTela();
            lstAluno.Focus();
            // Builds the first contract text with whatever is selected so far. It is not awaited,
            // so the location line and the final WebView source arrive when the GPS lookup ends.
            htmlMensagem();


        }

        /// <summary>
        /// Loads a chosen contract. CarregarDadosContrato runs before CarregarParcelas because the
        /// instalment caption depends on the reajuste switch it sets. blnAlterar is set only after
        /// both loads. The guardian list is then rebuilt with the contract's guardian preselected,
        /// which fires lstResponsavel_SelectedIndexChanged.
        /// </summary>
        private async void lstContrato_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstContrato.SelectedIndex >= 0)
            {
                // Recuperando o id do transportado e responsvel para gerar a lista de contratos

                Contrato contrato = (Contrato)lstContrato.SelectedItem;
                intCodigoResponsavel = contrato.ID_RESPONSAVEL;
                transportado_responsavel = contrato;

                await CarregarDadosContrato();
                await CarregarParcelas();
                blnAlterar = true;

                await GerarListaResponsavelTransportado(contrato.ID_TRANSPORTADO, contrato.ID_RESPONSAVEL);
            }
        }
        /// <summary>
        /// Picking a pupil first clears both signatures and reloads the administrator's, so a
        /// previous pupil's client signature cannot leak into this contract's HTML or save.
        /// </summary>
        private async void lstaluno_SelectedIndexChanged(Object sender, EventArgs e)
        {
            base64VarMemory = string.Empty;
            base64VarAdm = string.Empty;

            await CarregarDadosAdinistrador();

            if (lstAluno.SelectedIndex >= 0)
            {
                // Clears the old schedule and forces LimparDadosTela to empty the guardian and
                // contract pickers as well.
                lstcontrato_parcela.Clear();
                lvParcela.ItemsSource = null;
                lblsomatorio.IsVisible = false;
                lbldescriaco.IsVisible = false;
                blnlimpalista = true;

                LimparDadosTela();
                Transportado transportado = (Transportado)lstAluno.SelectedItem;
                intCodigoAluno = transportado.ID_TRANSPORTADO;

                // Loads the pupil's contracts. This may select one and so start the contract load
                // through lstContrato_SelectedIndexChanged.
                await GerarListaContratos(transportado.ID_TRANSPORTADO);

                // With no contracts the page is ready for a new one: all terms enabled, the
                // signature pad emptied and the stored-signature image removed.
                if (lstContatosAluno.Count == 0)
                {
                    blnExistePagamento = false;
                    DesabilitarHabilitarCamposContrato(false, false);
                    Pad.Clear();
                    imgesignature.IsEnabled = false;
                    imgesignature.Source = null;
                    swContrato.IsToggled = false;
                }
                else
                {
                    blnExistePagamento = true;
                }
            }
        }

        /// <summary>
        /// Choosing a guardian reloads that guardian's data and rebuilds the contract HTML. It then
        /// sets the fields' enabled state from whether payments exist. Once a positive guardian
        /// code is set, DesabilitarHabilitarCamposContrato hands over to DsabilitarTodos, so the
        /// arguments passed here matter only for a code of zero or less.
        /// </summary>
        private async void lstResponsavel_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (lstResponsavel.SelectedIndex >= 0)
                {
                    ApresentarResponsavelTransportado responsavel = (ApresentarResponsavelTransportado)lstResponsavel.SelectedItem;
                    intCodigoResponsavel = responsavel.CodigoResponsavel;
                    // The contract text and the e-mail use the chosen guardian's data.
                    responsavelPorCodigo = await dadosresponsavel.GetResponsavelIdAsync(intCodigoResponsavel, intcodigoadministrador);
                    htmlMensagem();
                }

                if (blnExistePagamento)
                {
                    DesabilitarHabilitarCamposContrato(true, blnExisteAtivo);
                }
                else
                {
                    DesabilitarHabilitarCamposContrato(false, blnExisteAtivo);
                }
            }
            catch
            {
                await DisplayAlert("Atenção", "Por favor, verifique seu acesso ao internet.", "Continuar");
            }
        }

        /// <summary>
        /// Sets which inputs can be edited. A guardian login locks every contract term and the save
        /// button. An administrator gets value, count and dates locked only when a payment exists.
        /// blnCriaNovo is applied last, so a new contract reopens those four fields whatever the
        /// payment flag says.
        /// </summary>
        void DsabilitarTodos()
        {
            try
            {
                lstAluno.IsEnabled = true;

                if (blnLoginResponsavel)
                {
                    txParcela.IsEnabled = false;
                    txValor.IsEnabled = false;
                    pckDataPrimeroVencimento.IsEnabled = false;
                    txParcela.IsEnabled = false;
                    txValor.IsEnabled = false;
                    pckDataFirmado.IsEnabled = false;
                    swEnviaCobranca.IsEnabled = false;
                    txDiasPrazoEnvio.IsEnabled = false;
                    txDiasPrazoReenvio.IsEnabled = false;
                    swAlertaVencimento.IsEnabled = false;
                    txDiasAposVencimento.IsEnabled = false;
                    swReajuste.IsEnabled = false;
                    pckDataReajuste.IsEnabled = false;
                    txPercentualReajuste.IsEnabled = false;
                    txValorReajuste.IsEnabled = false;
                    swMultaAtraso.IsEnabled = false;
                    swJurosAtraso.IsEnabled = false;
                    BtnGravar.IsEnabled = false;
                    pckDataSuspensao.IsEnabled = false;
                    swSuspensao.IsEnabled = false;
                    swContrato.IsEnabled = false;
                }
                else
                {
                    if (blnExistePagamento)
                    {
                        txParcela.IsEnabled = false;
                        txValor.IsEnabled = false;
                        pckDataPrimeroVencimento.IsEnabled = false;
                        pckDataFirmado.IsEnabled = false;
                    }
                    else
                    {
                        txParcela.IsEnabled = true;
                        txValor.IsEnabled = true;
                        pckDataPrimeroVencimento.IsEnabled = true;
                        pckDataFirmado.IsEnabled = true;
                    }
                }

                if (blnCriaNovo)
                {
                    txParcela.IsEnabled = true;
                    txValor.IsEnabled = true;
                    pckDataPrimeroVencimento.IsEnabled = true;
                    pckDataFirmado.IsEnabled = true;
                }


            }
            catch
            {

            }
        }
        /// <summary>
        /// Desabilita campos caso o contrato ja tenha pagamento efetuado
        /// </summary>
        void DesabilitarHabilitarCamposContrato(bool blnacao, bool blnativoEncerrado)
        {
            try
            {
                // Any positive guardian code skips the rest of this method, and DsabilitarTodos
                // decides instead.
                if (intCodigoResponsavel > 0)
                {
                    DsabilitarTodos();
                    return;
                }
                // blnacao true locks value, count and first due date, the terms from which the
                // schedule is computed.
                if (blnacao)
                {
                    txParcela.IsEnabled = false;
                    txValor.IsEnabled = false;
                    pckDataPrimeroVencimento.IsEnabled = false;
                }
                else
                {
                    txParcela.IsEnabled = true;
                    txValor.IsEnabled = true;
                    pckDataPrimeroVencimento.IsEnabled = true;
                }

                // The other terms are locked only when the caller passes true and no active
                // contract was found. For example, the call with (false, false) for a new contract
                // enables all of them.
                if (blnativoEncerrado && !blnExisteAtivo)
                {
                    pckDataFirmado.IsEnabled = false;
                    swEnviaCobranca.IsEnabled = false;
                    txDiasPrazoEnvio.IsEnabled = false;
                    txDiasPrazoReenvio.IsEnabled = false;
                    swAlertaVencimento.IsEnabled = false;
                    txDiasAposVencimento.IsEnabled = false;
                    swReajuste.IsEnabled = false;
                    pckDataReajuste.IsEnabled = false;
                    txPercentualReajuste.IsEnabled = false;
                    txValorReajuste.IsEnabled = false;
                    swMultaAtraso.IsEnabled = false;
                    swJurosAtraso.IsEnabled = false;

                }
                else
                {
                    pckDataFirmado.IsEnabled = true;
                    swEnviaCobranca.IsEnabled = true;
                    txDiasPrazoEnvio.IsEnabled = true;
                    txDiasPrazoReenvio.IsEnabled = true;
                    swAlertaVencimento.IsEnabled = true;
                    txDiasAposVencimento.IsEnabled = true;
                    swReajuste.IsEnabled = true;
                    pckDataReajuste.IsEnabled = true;
                    txPercentualReajuste.IsEnabled = true;
                    txValorReajuste.IsEnabled = true;
                    swMultaAtraso.IsEnabled = true;
                    swJurosAtraso.IsEnabled = true;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Copies the contract in transportado_responsavel into the inputs and keeps the loaded
        /// count, value and first due date for the unfocus comparisons. It marks the contract
        /// closed when it has a suspension date, then loads the stored signature and chooses
        /// between image and pad by who is logged in. Any failure, such as an unparsable date, ends
        /// in a single connection message.
        /// </summary>
        private async Task CarregarDadosContrato()
        {
            try
            {
                strqtdparcelas = transportado_responsavel.QUANTIDADE_PARCELA.ToString();
                strValor = transportado_responsavel.VALOR_CONTRATO.ToString();

                dtPrimeiroVenc = transportado_responsavel.DATA_PRIMEIRO_VENCIMENTO.ToString();

                pckDataFirmado.Date = Convert.ToDateTime(
                       transportado_responsavel.DATA_FIRMADO.ToString());
                txParcela.Text = transportado_responsavel.QUANTIDADE_PARCELA.ToString();
                // The value is shown in currency format; txValor_OnFocus and the save path strip
                // "R$" before parsing it back.
                txValor.Text = transportado_responsavel.VALOR_CONTRATO.ToString("C");
                pckDataPrimeroVencimento.Date = Convert.ToDateTime(
                        transportado_responsavel.DATA_PRIMEIRO_VENCIMENTO.ToString());
                swEnviaCobranca.IsToggled = Convert.ToBoolean(transportado_responsavel.ENVIA_COBRACA_SN);
                txDiasPrazoEnvio.Text = transportado_responsavel.DIAS_PRAZO_ENVIO_COBRANCA.ToString();
                // A zero day count is shown as an empty box, and BtnGravar_Clicked turns an empty
                // box back into 0 on save.
                if (Convert.ToInt32(txDiasPrazoEnvio.Text) == 0)
                {
                    txDiasPrazoEnvio.Text = string.Empty;
                }
                txDiasPrazoReenvio.Text = transportado_responsavel.REENVIO_APOS_DIAS.ToString();
                if (Convert.ToInt32(txDiasPrazoReenvio.Text) == 0)
                {
                    txDiasPrazoReenvio.Text = string.Empty;
                }
                // An empty DATA_ULTIMO_ENVIO_COBRANCA means no charge was sent, so the label and
                // date are hidden.
                if (transportado_responsavel.DATA_ULTIMO_ENVIO_COBRANCA != "")
                {
                    lblCobranca.IsVisible = true;
                    TxDataUtimoEnvio.IsVisible = true;
                    TxDataUtimoEnvio.Text = Convert.ToDateTime(transportado_responsavel.DATA_ULTIMO_ENVIO_COBRANCA).ToString(formato_so_data);
                }
                else
                {
                    lblCobranca.IsVisible = false;
                    TxDataUtimoEnvio.IsVisible = false;
                }
                swAlertaVencimento.IsToggled = Convert.ToBoolean(transportado_responsavel.ENVIAR_ALERTA_VENCIMENTO_SN);
                txDiasAposVencimento.Text = transportado_responsavel.ALERTA_DIAS_ANTES_VENCIMENTO.ToString();
                swReajuste.IsToggled = Convert.ToBoolean(transportado_responsavel.REAJUSTE_SN);
                // The reajuste picker is set only when a start date is stored; otherwise it keeps
                // its previous date.
                if (transportado_responsavel.REAJUSTE_PARTIR_DE.Length > 0)
                {
                    pckDataReajuste.Date = Convert.ToDateTime(transportado_responsavel.REAJUSTE_PARTIR_DE.ToString());
                }
                txPercentualReajuste.Text = transportado_responsavel.REJUSTE_PERCENTUAL.ToString();
                txValorReajuste.Text = transportado_responsavel.REAJUSTE_VALOR.ToString("C");
                swMultaAtraso.IsToggled = Convert.ToBoolean(transportado_responsavel.MULTA_PG_ATRASO_SN);
                swJurosAtraso.IsToggled = Convert.ToBoolean(transportado_responsavel.JUROS_PG_ATRASO_SN);

                // A suspension date marks the contract closed: the switch and picker show it, the
                // contract picker text turns red, and lvParcela_ItemSelected refuses payments. An
                // open contract is shown in green.
                if (transportado_responsavel.DATA_SUSPENSAO.Length > 0)
                {
                    blnEncerrado = true;
                    swSuspensao.IsToggled = true;
                    pckDataSuspensao.IsVisible = true;
                    pckDataSuspensao.Date = Convert.ToDateTime(transportado_responsavel.DATA_SUSPENSAO.ToString());
                    lstContrato.TextColor = Color.Red;
                }
                else
                {
                    blnEncerrado = false;
                    swSuspensao.IsToggled = false;
                    pckDataSuspensao.IsVisible = false;
                    lstContrato.TextColor = Color.Green;
                }

                // The signature row is looked up by contract; an ID_CONTRATO above 0 means a
                // stored signature exists.
                Lstcontratofoto = await dadoscontratofoto.GetContratoFotoIdContrato(transportado_responsavel.ID_CONTRATO);

                if (Lstcontratofoto.ID_CONTRATO > 0)
                {
                    // The stored base64 text is decoded into an image and also kept in
                    // base64VarMemory, so a save or e-mail without a new drawing reuses it.
                    byte[] Base64Stream = Convert.FromBase64String(Lstcontratofoto.FOTO);
                    imgesignature.Source = ImageSource.FromStream(() => new MemoryStream(Base64Stream));
                    base64VarMemory = Lstcontratofoto.FOTO;
                    swContrato.IsToggled = false;
                    // This exact label text is what BtnGravar_Clicked checks to update the
                    // existing signature row instead of inserting one.
                    lblContratoStatus.Text = "Alterar Assinatura ?";
                    // Only an administrator session, with no guardian logged in, gets the stored
                    // image enabled; a guardian only sees it.
                    if (intcodigoadministrador > 0 && intResponsavelLogado == 0)
                    {
                        imgesignature.IsEnabled = true;
                        imgesignature.IsVisible = true;
                        Pad.IsVisible = false;
                        Pad.IsEnabled = false;
                    }
                    else
                    {
                        imgesignature.IsEnabled = false;
                        imgesignature.IsVisible = true;
                        Pad.IsVisible = false;
                        Pad.IsEnabled = false;
                    }
                }
                else
                {
                    // Without a stored signature an administrator gets the pad to sign; a guardian
                    // sees neither pad nor image.
                    if (intcodigoadministrador > 0 && intResponsavelLogado == 0)
                    {
                        lblContratoStatus.Text = "Assinar";
                        imgesignature.IsEnabled = false;
                        imgesignature.IsVisible = false;
                        Pad.IsEnabled = true;
                    }
                    else
                    {
                        lblContratoStatus.IsVisible = false;
                        imgesignature.IsEnabled = false;
                        imgesignature.IsVisible = false;
                        Pad.IsVisible = false;
                    }
                }
                BtnVisualizar.Focus();
                // A guardian viewing an open contract is told how to record a payment; closed
                // contracts skip the hint.
                if (intResponsavelLogado > 0)
                {
                    if (!blnEncerrado)
                    {
                        await DisplayAlert("Atenção", "Clique em VISUALIZAR PARCELAS, selecione a parcela, o tipo de pagamento, data de pagamento e confirme.", "Continuar");
                    }
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Erro ao apresentar o contrato, verifique seu acesso ao internet.", "Continuar");
            }
        }
        /// <summary>
        /// Loads the administrator's signature and profile before a pupil's contracts are shown.
        /// When no signature exists an administrator is sent to the main menu to create one. With
        /// no administrator code the e-mail and signing controls are hidden instead. A failed call
        /// also sends the user to the main menu.
        /// </summary>
        private async Task CarregarDadosAdinistrador()
        {
            try
            {
                tab_administrador_assinatura = await dadosadministradorassinatura.GetAdminostradorAssinaturaAsync(intcodigoadministrador);
                if (tab_administrador_assinatura.ID_USUARIO_ADMINISTRADOR > 0)
                {
                    byte[] Base64Stream = Convert.FromBase64String(tab_administrador_assinatura.ASSINATURA);
                    // Kept for the second image of the contract HTML; the profile read next
                    // supplies name, CPF and the e-mail sender address.
                    base64VarAdm = tab_administrador_assinatura.ASSINATURA;
                    lstadministrador = await dadosadministrador.GetUsuarioCodigoAdministradorAsync(intcodigoadministrador);
                }
                else
                {
                    if (intcodigoadministrador > 0)
                    {
                        await DisplayAlert("Atenção", "Assinatura do administrador não existe. Acesse no menu a opção Administrador e assine.", "Fechar");
                        await Navigation.PushModalAsync(new MainMenu(0, intcodigoadministrador, 0, true, string.Empty, 0, 0));
                    }
                    else
                    {
                        BtnEemail.IsVisible = false;
                        Pad.IsVisible = false;
                        lblContratoStatus.IsVisible = false;
                        swContrato.IsVisible = false;
                    }
                }
            }
            catch
            {
                await DisplayAlert("Atenção", "FALHA ao carregar dados do administrador da van escolar.", "Fechar");
                await Navigation.PushModalAsync(new MainMenu(0, intcodigoadministrador, 0, true, string.Empty, 0, 0));
            }
        }
        /// <summary>
        /// Reads the contract's instalments from the server and rebuilds lstcontrato_parcela with
        /// dates in the page format. It sums their values for the total label and sets
        /// blnExistePagamento when any instalment has a payment date. For example, three
        /// instalments of 100 with one paid give a total of R$ 300,00 and a payment flag of true.
        /// Errors are swallowed, leaving whatever was shown.
        /// </summary>
        private async Task CarregarParcelas()
        {
            string dtDataPg = string.Empty;
            bool blnParcelapaga = false;

            try
            {
                lstcontrato_parcela.Clear();
                lvParcela.ItemsSource = null;
                lblsomatorio.IsVisible = true;
                lbldescriaco.IsVisible = true;

                lercontratoparcela = await dadoscontratoparcela.GetContratoIdParcela(
                       transportado_responsavel.ID_CONTRATO);
                if (lercontratoparcela.Count == 0)
                {
                    blnExistePagamento = false;
                }

                double dblTotalParcela = 0;
                // The flag is reset before the loop, so it ends true only if one of the rows just
                // read has a payment date.
                blnExistePagamento = false;
                foreach (Contrato_Parcela dados in lercontratoparcela)
                {
                    dblTotalParcela += dados.VALOR_PARCELA;
                    // An empty DATA_PAGAMENTO marks an unpaid instalment. Paid ones get their date
                    // reformatted, and BLNPAGAMENTO records the state for the list.
                    if (dados.DATA_PAGAMENTO != "")
                    {
                        dtDataPg = Convert.ToDateTime(dados.DATA_PAGAMENTO).ToString(formato_so_data);
                        blnExistePagamento = true;
                        blnParcelapaga = true;
                    }
                    else
                    {
                        dtDataPg = null;
                        blnParcelapaga = false;
                    }
                    lstcontrato_parcela.Add(new Contrato_Parcela
                    {
                        ID_CONTRATO_PARCELA = dados.ID_CONTRATO_PARCELA,
                        ID_CONTRATO = dados.ID_CONTRATO,
                        NUMERO_PARCELA = dados.NUMERO_PARCELA,
                        ID_RESPONSAVEL = dados.ID_RESPONSAVEL,
                        ID_TRANSPORTADO = dados.ID_TRANSPORTADO,
                        VALOR_PARCELA = Convert.ToDouble(dados.VALOR_PARCELA.ToString("F")),
                        JUROS_ATRASO = dados.JUROS_ATRASO,
                        MULTA_ATRASO = dados.MULTA_ATRASO,
                        DATA_VENCIMENTO = Convert.ToDateTime(dados.DATA_VENCIMENTO).ToString(formato_so_data),
                        DATA_PAGAMENTO = dtDataPg,
                        VALOR_PAGO = dados.VALOR_PAGO,
                        ID_MODALIDADE_PAGAMENTO = dados.ID_MODALIDADE_PAGAMENTO,
                        BLNPAGAMENTO = blnParcelapaga
                    });
                }
                lvParcela.ItemsSource = lstcontrato_parcela;
                lblsomatorio.IsVisible = true;
                lbldescriaco.IsVisible = true;
                lblsomatorio.Text = dblTotalParcela.ToString("C");
                // The caption follows the reajuste switch, which CarregarDadosContrato has already
                // set for this contract.
                if (swReajuste.IsToggled)
                {
                    lbldescriaco.Text = "Contrato + Reajuste";
                }
                else
                {
                    lbldescriaco.Text = "Valor Contrato";
                }
            }
            catch
            {

            }
        }
        void OnDateSelected_DataFirmado(object sender, DateChangedEventArgs e)
        {
            try
            {

            }
            catch
            {

            }
        }
        void OnDateSelected_pckDataReajuste(object sender, DateChangedEventArgs e)
        {
            try
            {

            }
            catch
            {

            }

        }
        void OnDateSelected_DataPrimeroVencimento(object sender, DateChangedEventArgs e)
        {
            try
            {

            }
            catch
            {

            }

        }
        void OnDateSelected_DataSuspensao(object sender, DateChangedEventArgs e)
        {
            try
            {

            }
            catch
            {

            }

        }

        void txDiasPrazoReenvio_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
            }
            catch
            {
            }
        }

        /// <summary>
        /// Leaving the first due date picker with a date different from the loaded one empties the
        /// preview. Saving an edited contract requires a non-empty preview, so the user has to
        /// press Visualizar again. On a new contract dtPrimeiroVenc is null, Convert.ToDateTime
        /// gives DateTime.MinValue, and any date counts as changed.
        /// </summary>
        void pckDataPrimeroVencimento_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                if (pckDataPrimeroVencimento.Date != Convert.ToDateTime(dtPrimeiroVenc))
                {
                    lstcontrato_parcela.Clear();
                    lvParcela.ItemsSource = null;
                    lblsomatorio.IsVisible = false;
                    lbldescriaco.IsVisible = false;
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// A changed instalment count empties the preview, for the same reason as the due date.
        /// When either text is not a number, the conversion throws and the catch leaves the preview
        /// as it is.
        /// </summary>
        void txtParcela_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                if (Convert.ToInt32(txParcela.Text) != Convert.ToInt32(strqtdparcelas))
                {
                    lstcontrato_parcela.Clear();
                    lvParcela.ItemsSource = null;
                    lblsomatorio.IsVisible = false;
                    lbldescriaco.IsVisible = false;
                }
            }
            catch
            {

            }

        }
        /// <summary>
        /// Reformats the typed value as currency, so "1200,5" becomes "R$ 1.200,50" under a culture
        /// using the R$ symbol. It then drops the preview when the value differs from the loaded
        /// one.
        /// </summary>
        void txValor_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                double valor = Convert.ToDouble(txValor.Text);
                txValor.Text = string.Format("{0}", valor.ToString("C"));
                if (valor != Convert.ToDouble(strValor))
                {
                    lstcontrato_parcela.Clear();
                    lvParcela.ItemsSource = null;
                    lblsomatorio.IsVisible = false;
                    lbldescriaco.IsVisible = false;
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Same currency reformatting for the reajuste value; the preview is not touched.
        /// </summary>
        void txValorReajuste_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                double valor = Convert.ToDouble(txValorReajuste.Text);
                txValorReajuste.Text = string.Format("{0}", valor.ToString("C"));
            }
            catch
            {

            }

        }
        void txPercentualReajuste_Unfocused(object sender, FocusEventArgs e)
        {

            try
            {

            }
            catch
            {

            }
        }
        void txDiasPrazoEnvio_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
               
            }
            catch
            {

            }
        }
        void txDiasAposVencimento_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {

            }
            catch
            {

            }
        }
        /// <summary>
        /// Turns the currency text back into a plain two-decimal number for editing. For example
        /// "R$ 1.200,50" loses its symbol, parses to 1200.5 and is shown as "1200,50" under a
        /// comma-decimal culture.
        /// </summary>
        void txValor_OnFocus(object sender, FocusEventArgs e)
        {
            try
            {
                txValor.Text = txValor.Text.Replace("R$", "");
                double valor = Convert.ToDouble(txValor.Text);
                txValor.Text = string.Format("{0}", valor.ToString("F"));
            }
            catch
            {

            }

        }
        void txParcela_OnFocus(object sender, FocusEventArgs e)
        {
            try
            {
            }
            catch
            {

            }
        }
        /// <summary>
        /// Same as txValor_OnFocus for the reajuste value, skipped while the box has no text.
        /// </summary>
        void txValorReajuste_OnFocus(object sender, FocusEventArgs e)
        {
            try
            {
                if (txValorReajuste.Text != null)
                {
                    txValorReajuste.Text = txValorReajuste.Text.Replace("R$", "");
                    double valor = Convert.ToDouble(txValorReajuste.Text);
                    txValorReajuste.Text = string.Format("{0}", valor.ToString("F"));
                }
            }
            catch
            {

            }

        }
        void txPercentualMulta_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                
            }
            catch
            {

            }
        }
        void txPercentualJuro_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                
            }
            catch
            {

            }
        }

        /// <summary>
        /// Only shows or hides the suspension date; BtnGravar_Clicked saves DATA_SUSPENSAO only
        /// while this switch is on, and sends null otherwise.
        /// </summary>
        void OnOffswSuspensao(object sender, ToggledEventArgs e)
        {
            var isToggled = e.Value;
            if (isToggled)
            {
                pckDataSuspensao.IsVisible = true;
            }
            else
            {
                pckDataSuspensao.IsVisible = false;
            }
        }
        /// <summary>
        /// Turning the switch on shows an enabled pad to draw a new signature. Turning it off shows
        /// the stored-signature image again. BtnGravar_Clicked requires a signature only while the
        /// switch is on.
        /// </summary>
        async void OnOffswContrato(object sender, ToggledEventArgs e)
        {
            var Onoff = e.Value;

            if (Onoff)
            {
                imgesignature.IsVisible = false;
                Pad.IsEnabled = true;
                Pad.IsVisible = true;
                Pad.Focus();
            }
            else
            {
                Pad.IsVisible = false;
                imgesignature.IsEnabled = true;
                imgesignature.IsVisible = true;
            }
        }

        /// <summary>
        /// Turning reajuste off empties both the percentage and the value.
        /// AtualizarParcelasEmAberto does not look at the switch, so these empty texts are what
        /// keep it from adding a surcharge, and the save maps them to 0.
        /// </summary>
        void OnOffReajuste(object sender, ToggledEventArgs e)
        {
            var isToggled = e.Value;
            if (isToggled)
            {
                pckDataReajuste.IsVisible = true;
                txPercentualReajuste.IsEnabled = true;
                txValorReajuste.IsEnabled = true;
            }
            else
            {
                pckDataReajuste.IsVisible = false;
                txPercentualReajuste.Text = string.Empty;
                txPercentualReajuste.IsEnabled = false;
                txValorReajuste.Text = string.Empty;
                txValorReajuste.IsEnabled = false;
            }
        }
        /// <summary>
        /// The day counts for charge sending are editable only while sending is on, and turning it
        /// off empties them, so they are saved as 0. Focus moves only when no contract is selected,
        /// that is for a new contract.
        /// </summary>
        void OnOffEnviaCobranca(object sender, ToggledEventArgs e)
        {
            var isToggled = e.Value;
            if (isToggled)
            {
                txDiasPrazoEnvio.IsEnabled = true;
                txDiasPrazoReenvio.IsEnabled = true;
                if (lstContrato.SelectedIndex == -1) { txDiasPrazoEnvio.Focus(); }

            }
            else
            {
                txDiasPrazoEnvio.Text = string.Empty;
                txDiasPrazoEnvio.IsEnabled = false;
                txDiasPrazoReenvio.Text = string.Empty;
                txDiasPrazoReenvio.IsEnabled = false;
            }
        }
        /// <summary>
        /// Changes only the displayed text; the saved percentages are the fixed 2 and 1 set in
        /// BtnGravar_Clicked.
        /// </summary>
        void OnOffswMultaAtraso(object sender, ToggledEventArgs e)
        {
            var isToggled = e.Value;
            if (isToggled)
            {
                txPercentualMulta.Text = "2% Parcela";
            }
            else
            {
                txPercentualMulta.Text = "0%";
            }
        }
        void OnOffswJuroAtraso(object sender, ToggledEventArgs e)
        {
            var isToggled = e.Value;
            if (isToggled)
            {
                txPercentualJuro.Text = "1% Mês";
            }
            else
            {
                txPercentualJuro.Text = "0%";
            }
        }
        /// <summary>
        /// The alert-days box is enabled and focused only when no contract is selected. On an
        /// existing contract turning the switch on leaves the box as DsabilitarTodos or
        /// DesabilitarHabilitarCamposContrato left it, while turning it off clears and disables it.
        /// </summary>
        void OnOffAlertaVencimento(object sender, ToggledEventArgs e)
        {
            var isToggled = e.Value;
            if (isToggled)
            {
                if (lstContrato.SelectedIndex == -1) 
                {
                    txDiasAposVencimento.IsEnabled = true;
                    txDiasAposVencimento.Focus();
                }
            }
            else
            {
                txDiasAposVencimento.Text = string.Empty;
                txDiasAposVencimento.IsEnabled = false;
            }
        }

        /// <summary>
        /// Opens the payment screen for a tapped instalment. Closed contracts and unsaved schedules
        /// are refused, because an unsaved preview has no contract or instalment IDs. An unpaid
        /// instalment has a null DATA_PAGAMENTO, which Convert.ToDateTime turns into
        /// DateTime.MinValue before formatting.
        /// </summary>
        async void lvParcela_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if(blnEncerrado)
                {
                    await DisplayAlert("ENCERRADO", "Contrato ENCERRADO. Não é possível movimentar pagamentos", "Continuar");
                }
                else
                {
                    if (!blnAlterar)
                    {
                        await DisplayAlert("Atenção", "Contrato e parcelas ainda não gravados. Baixa somente após a gravação.", "Continuar");
                    }
                    else
                    {
                        var parcela_select = (Contrato_Parcela)e.SelectedItem;
                        await Navigation.PushModalAsync(
                            new ParcelaDetalhe(
                            intcodigoadministrador,
                            parcela_select.NUMERO_PARCELA.ToString(),
                            parcela_select.VALOR_FORMATADO,
                            Convert.ToDateTime(parcela_select.DATA_FORMATADA).ToString(formato_so_data),
                            parcela_select.STATUS,
                            parcela_select.ID_MODALIDADE_PAGAMENTO,

                            swMultaAtraso.IsToggled,
                            swJurosAtraso.IsToggled,
                            parcela_select.Cor,
                            parcela_select.MULTA_ATRASO,
                            parcela_select.JUROS_ATRASO,
                            parcela_select.VALOR_PAGO,
                            Convert.ToDateTime(parcela_select.DATA_PAGAMENTO).ToString(formato_so_data),
                            parcela_select.ID_CONTRATO,
                            parcela_select.ID_CONTRATO_PARCELA,
                            parcela_select.ID_RESPONSAVEL,
                            parcela_select.ID_TRANSPORTADO));
                    }
                }   
            }
            catch
            {
                await DisplayAlert("Atenção", "Ocorreu um problema ao selecionar a parcela.", "Continuar");
            }
        }
        /// <summary>
        /// A positive percentage sets the reajuste value to "0,00", since GerarParcelas uses the
        /// value first and ignores the percentage while the value is above zero. "0,00" parses to
        /// zero, so txValorReajuste_TextChanged does not clear the percentage back. Then characters
        /// outside digits, comma, R and $ are removed and a second comma restores the previous
        /// text. Each assignment to Text raises this handler again.
        /// </summary>
        void txPercentualReajuste_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (Convert.ToDouble(txPercentualReajuste.Text) > 0)
                {
                    txValorReajuste.Text = "0,00";
                }

                string strAceitavel = "0123456789,R$";
                for (int i = 0; i < e.NewTextValue.Length; i++)
                {
                    if (!strAceitavel.Contains(e.NewTextValue.Substring(i, 1)))
                    {
                        txPercentualReajuste.Text = txPercentualReajuste.Text.Remove(i, 1);
                    }
                    if (txPercentualReajuste.Text.Count(f => f == ',') > 1)
                    {
                        txPercentualReajuste.Text = e.OldTextValue;
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Mirror of the percentage handler: a positive value sets the percentage to "0,00". Text
        /// starting with "R" is the formatted currency written by txValorReajuste_Unfocused, and
        /// the character filter lets it through untouched.
        /// </summary>
        void txValorReajuste_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (Convert.ToDouble(txValorReajuste.Text) > 0)
                {
                    txPercentualReajuste.Text = "0,00";
                }
                if (e.NewTextValue.Length > 0)
                {
                    if (Convert.ToDouble(txValorReajuste.Text) > 0)
                    {
                        txPercentualReajuste.Text = "0,00";
                    }

                }

                if (e.NewTextValue.Substring(0, 1) != "R")
                {
                    string strAceitavel = "0123456789,R$";
                    for (int i = 0; i < e.NewTextValue.Length; i++)
                    {
                        if (!strAceitavel.Contains(e.NewTextValue.Substring(i, 1)))
                        {
                            txValorReajuste.Text = txValorReajuste.Text.Remove(i, 1);
                        }
                        if (txValorReajuste.Text.Count(f => f == ',') > 1)
                        {
                            txValorReajuste.Text = e.OldTextValue;
                        }
                    }
                }

            }
            catch
            {

            }

        }
        /// <summary>
        /// Character filter for the contract value. Text starting with "R" comes from the currency
        /// formatting in txValor_Unfocused and is left as is. Otherwise a character outside digits,
        /// comma, R and $ is removed, so typing "12a" leaves "12", and a second comma restores the
        /// previous text.
        /// </summary>
        void txValor_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Substring(0, 1) != "R")
                {
                    string strAceitavel = "0123456789,R$";
                    for (int i = 0; i < e.NewTextValue.Length; i++)
                    {
                        if (!strAceitavel.Contains(e.NewTextValue.Substring(i, 1)))
                        {
                            txValor.Text = txValor.Text.Remove(i, 1);
                        }
                        if (txValor.Text.Count(f => f == ',') > 1)
                        {
                            txValor.Text = e.OldTextValue;
                        }
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Switching to the second tab and then to the first ends on the first tab, and the
        /// selection still changes when the first tab was already current.
        /// </summary>
        async void BtnRetornar_Clicked(object sender, EventArgs e)
        {
            try
            {
                this.SelectedItem = this.Children[1];
                this.SelectedItem = this.Children[0];
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Erro ao retornar, tente novamente.", "Retornar");
            }
        }

        /// <summary>
        /// After validation, a contract not yet saved gets a fresh schedule with contract ID 0, and
        /// the real ID is filled in on save. A loaded contract gets its open instalments
        /// recomputed. The page then moves to the second tab, the one with the instalment list.
        /// </summary>
        async void BtnVisualizar_Clicked(object sender, EventArgs e)

        {
            try
            {
                if (await CriticaInformacaoTela())
                {
                    if (!blnAlterar)
                    {
                        await GerarParcelas(Convert.ToDouble(this.txValor.Text.Replace("R$", "")), Convert.ToInt32(this.txParcela.Text), 0);
                    }
                    else
                    {
                        await AtualizarParcelasEmAberto();
                    }
                    this.SelectedItem = this.Children[0];
                    this.SelectedItem = this.Children[1];
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Erro ao gerar a visualização das parcelas. Por favor, tente novamente.", "Retornar");
            }
        }

        /// <summary>
        /// HTML-encodes a value placed in the contract text and turns null into an empty string. "A
        /// &amp; B" becomes "A &amp;amp; B", so names with markup characters cannot break the page.
        /// </summary>
        private static string TextoHtml(string texto)
        {
            return System.Net.WebUtility.HtmlEncode(texto ?? string.Empty);
        }

        /// <summary>
        /// Builds the contract document from the selected pupil and guardian, the administrator's
        /// data, the fixed clauses, the value split, place and signing date, and both signatures.
        /// The same strHTML object is reused, so Source is cleared first and set again only once
        /// the text is complete. BtnEmail_Clicked awaits it so the e-mail carries the current text.
        /// </summary>
        async Task htmlMensagem()
        {

            webViewMensagem.Source = null;

            strHTML.Html = string.Empty;
            strHTML.Html = "<html> ";
            strHTML.Html = strHTML.Html + "<body lang=PT-BR>";

            strHTML.Html = strHTML.Html + "<p align=center style='text-align:center'><span style='color:black'>CONTRATO DE PRESTAÇÃO DE SERVIÇO DE TRANSPORTE ESCOLAR<o:p></o:p></span></p>";
            strHTML.Html = strHTML.Html + "<p class=MsoNormal style = 'margin-bottom:0cm;margin-bottom:.0001pt;text-align:";
            strHTML.Html = strHTML.Html + "justify;line-height:normal;text-autospace:none'><span style='font-size:9.5pt";

            // The pupil line appears only when a pupil is selected.
            if (lstAluno.SelectedIndex >= 0)
            {
                strHTML.Html = strHTML.Html + "<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:";
                strHTML.Html = strHTML.Html + "justify;line-height:normal'><span style='font-size:12.0pt;font-family:";
                strHTML.Html = strHTML.Html + "Times New Roman";
                strHTML.Html = strHTML.Html + ",serif;";
                strHTML.Html = strHTML.Html + " color:black'>";
                // The pupil is the picker's selected item (its source is a copy sorted by name).
                strHTML.Html = strHTML.Html + "Usuário: <b>" + TextoHtml(((Transportado)lstAluno.SelectedItem).NOME_ALUNO) + "</b>";
                strHTML.Html = strHTML.Html + "</span></p>";
            }

            // The guardian's name comes from LstResponsavelEscolhido at the picker's index, so the
            // collection and the picker must stay in the same order.
            if (lstResponsavel.SelectedIndex >= 0)
            {
                strHTML.Html = strHTML.Html + "<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:";
                strHTML.Html = strHTML.Html + "justify;line-height:normal'><span style='font-size:12.0pt;font-family:";
                strHTML.Html = strHTML.Html + "Times New Roman";
                strHTML.Html = strHTML.Html + ",serif;";
                strHTML.Html = strHTML.Html + " color:black'>";
                strHTML.Html = strHTML.Html + "Contratante: <b>" + TextoHtml(LstResponsavelEscolhido[lstResponsavel.SelectedIndex].NomeResponsavel) + "</b>";
                strHTML.Html = strHTML.Html + "</span></p>";
            }
            // responsavelPorCodigo holds the guardian chosen in lstResponsavel, and entry 0 is
            // the one used.
            if (responsavelPorCodigo != null)
            {
                strHTML.Html = strHTML.Html + "<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:";
                strHTML.Html = strHTML.Html + "justify;line-height:normal'><span style='font-size:12.0pt;font-family:";
                strHTML.Html = strHTML.Html + "Times New Roman";
                strHTML.Html = strHTML.Html + ",serif;";
                strHTML.Html = strHTML.Html + " color:black'>";
                strHTML.Html = strHTML.Html + "Telefone: <b>" + TextoHtml(responsavelPorCodigo[0].TELEFONE_CELULAR_RESPONSAVEL?.ToString()) + "</b>";
                strHTML.Html = strHTML.Html + "</span></p>";
            }
            if (responsavelPorCodigo != null)
            {
                strHTML.Html = strHTML.Html + "<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:";
                strHTML.Html = strHTML.Html + "justify;line-height:normal'><span style='font-size:12.0pt;font-family:";
                strHTML.Html = strHTML.Html + "Times New Roman";
                strHTML.Html = strHTML.Html + ",serif;";
                strHTML.Html = strHTML.Html + " color:black'>";
                strHTML.Html = strHTML.Html + "CPF: <b>" + TextoHtml(responsavelPorCodigo[0].CPF_FORMATADO_RESPONSAVEL?.ToString()) + "</b>";
                strHTML.Html = strHTML.Html + "</span></p>";
            }
            if (responsavelPorCodigo != null)
            {
                strHTML.Html = strHTML.Html + "<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:";
                strHTML.Html = strHTML.Html + "justify;line-height:normal'><span style='font-size:12.0pt;font-family:";
                strHTML.Html = strHTML.Html + "Times New Roman";
                strHTML.Html = strHTML.Html + ",serif;";
                strHTML.Html = strHTML.Html + " color:black'>";
                strHTML.Html = strHTML.Html + "Identidade: <b>" + TextoHtml(responsavelPorCodigo[0].IDENTIDADE_RESPONSAVEL?.ToString()) + "</b>";
                strHTML.Html = strHTML.Html + "</span></p>";
            }
            if (responsavelPorCodigo != null)
            {
                strHTML.Html = strHTML.Html + "<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:";
                strHTML.Html = strHTML.Html + "justify;line-height:normal'><span style='font-size:12.0pt;font-family:";
                strHTML.Html = strHTML.Html + "Times New Roman";
                strHTML.Html = strHTML.Html + ",serif;";
                strHTML.Html = strHTML.Html + " color:black'>";
                strHTML.Html = strHTML.Html + "Endereço: <b>" + TextoHtml(responsavelPorCodigo[0].ENDERECO_RESPONSAVEL?.ToString()) + "</b>";
                strHTML.Html = strHTML.Html + "</span></p>";
            }

            // Administrator name and CPF come from the profile loaded in CarregarDadosAdinistrador
            // and are skipped while it is still null.
            if (lstadministrador != null)
            {
                strHTML.Html = strHTML.Html + "<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:";
                strHTML.Html = strHTML.Html + "justify;line-height:normal'><span style='font-size:12.0pt;font-family:";
                strHTML.Html = strHTML.Html + "Times New Roman";
                strHTML.Html = strHTML.Html + ",serif;";
                strHTML.Html = strHTML.Html + " color:black'>";
                strHTML.Html = strHTML.Html + "Contratado: <b>" + TextoHtml(lstadministrador.NOME_ADMINISTRADOR?.ToString()) + "</b>";
                strHTML.Html = strHTML.Html + "</span></p>";
            }
            // These lines need only the signature row object, which is non-null once
            // CarregarDadosAdinistrador has run, even when no signature exists.
            if (tab_administrador_assinatura != null)
            {
                strHTML.Html = strHTML.Html + "<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:";
                strHTML.Html = strHTML.Html + "justify;line-height:normal'><span style='font-size:12.0pt;font-family:";
                strHTML.Html = strHTML.Html + "Times New Roman";
                strHTML.Html = strHTML.Html + ",serif;";
                strHTML.Html = strHTML.Html + " color:black'>";
                strHTML.Html = strHTML.Html + "Nº Prefeitura <b>" + TextoHtml(tab_administrador_assinatura.REGISTRO_PREFEITURA.ToString()) + "</b>";
                strHTML.Html = strHTML.Html + "</span></p>";
            }
            if (tab_administrador_assinatura != null)
            {
                strHTML.Html = strHTML.Html + "<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:";
                strHTML.Html = strHTML.Html + "justify;line-height:normal'><span style='font-size:12.0pt;font-family:";
                strHTML.Html = strHTML.Html + "Times New Roman";
                strHTML.Html = strHTML.Html + ",serif;";
                strHTML.Html = strHTML.Html + " color:black'>";
                strHTML.Html = strHTML.Html + "Nº Identidade <b>" + TextoHtml(tab_administrador_assinatura.IDENTIDADE?.ToString()) + "</b>";
                strHTML.Html = strHTML.Html + "</span></p>";
            }
            if (lstadministrador != null)
            {
                strHTML.Html = strHTML.Html + "<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:";
                strHTML.Html = strHTML.Html + "justify;line-height:normal'><span style='font-size:12.0pt;font-family:";
                strHTML.Html = strHTML.Html + "Times New Roman";
                strHTML.Html = strHTML.Html + ",serif;";
                strHTML.Html = strHTML.Html + " color:black'>";
                strHTML.Html = strHTML.Html + "Nº CPF <b>" + TextoHtml(lstadministrador.CPF_FORMATADO?.ToString()) + "</b>";
                strHTML.Html = strHTML.Html + "</span></p>";
            }
            if (tab_administrador_assinatura != null)
            {
                strHTML.Html = strHTML.Html + "<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:";
                strHTML.Html = strHTML.Html + "justify;line-height:normal'><span style='font-size:12.0pt;font-family:";
                strHTML.Html = strHTML.Html + "Times New Roman";
                strHTML.Html = strHTML.Html + ",serif;";
                strHTML.Html = strHTML.Html + " color:black'>";
                strHTML.Html = strHTML.Html + "Endereço <b>" + TextoHtml(tab_administrador_assinatura.ENDERECO?.ToString()) + "</b>";
                strHTML.Html = strHTML.Html + "</span></p>";
            }
            strHTML.Html = strHTML.Html + "<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:";
            strHTML.Html = strHTML.Html + "justify;line-height:normal'><span style='font-size:12.0pt;font-family:";
            strHTML.Html = strHTML.Html + "Times New Roman";
            strHTML.Html = strHTML.Html + ",serif;";
            strHTML.Html = strHTML.Html + " color:black'>1) O presente contrato firmado entre TRANSPORTADOR E O CONTRATANTE compreende em transportar o usuário ";
            strHTML.Html = strHTML.Html + "de um local pré-determinado ao destino diariamente entre os meses de fevereiro a dezembro do ano corrente ou até  ";
            strHTML.Html = strHTML.Html + "o término do ano letivo, mediante pagamento de anuidade parcelada em meses; </span></p>";

            strHTML.Html = strHTML.Html + "<p class=MsoNormal style='text-align:justify;line-height:normal'><span";
            strHTML.Html = strHTML.Html + "style='font-size:12.0pt;font-family:";
            strHTML.Html = strHTML.Html + "Times New Roman";

            // The instalment amount is the value without "R$" divided by the count. For example
            // "R$ 1.200,00" over "12" gives 100, shown as R$ 100,00. The whole clause is left out
            // while the value box is empty.
            if (txValor.Text != "")
            {
                double nValorParcela = Convert.ToDouble(txValor.Text.Replace("R$", "")) / Convert.ToInt32(txParcela.Text); // Configura o valor total da emenalidade
                strHTML.Html = strHTML.Html + "<p class=MsoNormal style='text-align:justify;line-height:normal'><span";
                strHTML.Html = strHTML.Html + "style='font-size:12.0pt;font-family:";
                strHTML.Html = strHTML.Html + "Times New Roman";
                strHTML.Html = strHTML.Html + ",serif;color:black'>2) O valor da anuidade é de <b>" + TextoHtml(txValor.Text) + "</b> ";
                strHTML.Html = strHTML.Html + "divididos em <b>" + TextoHtml(txParcela.Text) + "</b> ";
                strHTML.Html = strHTML.Html + "pagamentos de <b>" + string.Format("{0}", nValorParcela.ToString("C")) + "</b>;";
            }

            strHTML.Html = strHTML.Html + "        <p class=MsoNormal style='text-align:justify;line-height:normal'><span";
            strHTML.Html = strHTML.Html + "        style='font-size:12.0pt;font-family:";
            strHTML.Html = strHTML.Html + "        Times New Roman,serif;color:black'>3) O pagamento das parcelas e feito antecipadamente e se inicia na data de vencimento da primeira parcela e tem ";
            strHTML.Html = strHTML.Html + "        seu térmíno no vencimento da última parcela. Caso o contrato seja firmado após o início do ano letivo, este iniciará no mês da lavratura do contrato;</span></p>";

            strHTML.Html = strHTML.Html + "         <p class=MsoNormal style='text-align:justify;line-height:normal'><span";
            strHTML.Html = strHTML.Html + "         style='font-size:12.0pt;font-family:Times New Roman,serif;color:black'>4) O vencimento das parcelas é por padrão até o dia cinco de cada mês, podendo em casos excepcionais, ser ";
            strHTML.Html = strHTML.Html + "          combinado entre as partes;</span></p>";

            strHTML.Html = strHTML.Html + "         <p class=MsoNormal style='text-align:justify;line-height:normal'><span";
            strHTML.Html = strHTML.Html + "         style='font-size:12.0pt;font-family:Times New Roman,serif;color:black'>5) O Valor do contrato poderá sofrer reajuste baseado em índice oficial ";
            strHTML.Html = strHTML.Html + "         do governo ou alinhamento de preços de mercado tais como:";
            strHTML.Html = strHTML.Html + "         peças de reposição, mão-de-obra mecânica ou itens concernentes à manutenção do veículo utilizado no transporte escolar;</span></p>";

            strHTML.Html = strHTML.Html + "         <p class=MsoNormal style='text-align:justify;line-height:normal'><span";
            strHTML.Html = strHTML.Html + "         style='font-size:12.0pt;font-family:";
            strHTML.Html = strHTML.Html + "          Times New Roman ,serif;color:black'>6) O reajuste supracitado deverá ser comunicado com antecedência ao contratante;</span></p>";

            strHTML.Html = strHTML.Html + "          <p class=MsoNormal style='text-align:justify;line-height:normal'><span";
            strHTML.Html = strHTML.Html + "          style='font-size:12.0pt;font-family: Times New Roman,serif;color:black'>7) Em caso de inadimplemento por parte de contratante quanto ao pagamento do serviço prestado ";
            strHTML.Html = strHTML.Html + "          poderá incidir sobre o valor aqui compactuado,  multa pecuniária de 2% e juros de mora de 1% conforme ";
            strHTML.Html = strHTML.Html + "          informação fornecidas nos dados do contrato; </span></p> ";

            strHTML.Html = strHTML.Html + "          <p class=MsoNormal style='text-align:justify;line-height:normal'><span";
            strHTML.Html = strHTML.Html + "          style='font-size:12.0pt;font-family:";
            strHTML.Html = strHTML.Html + "          Times New Roman serif;color:black'>8) Em caso de cobrança judicial, devem ser acrescidas custas processuais ";
            strHTML.Html = strHTML.Html + "          e 20% de honorários advocatícios;</span></p>";

            strHTML.Html = strHTML.Html + "           <p class=MsoNormal style='text-align:justify;line-height:normal'><span";
            strHTML.Html = strHTML.Html + "          style='font-size:12.0pt;font-family: Times New Roman";
            strHTML.Html = strHTML.Html + "          ,serif;color:black'>9) As parcelas referentes os meses de fevereiro, julho e dezembro ";
            strHTML.Html = strHTML.Html + "          deverão ser pagas de forma integral mesmo não havendo aula durante a totalidade do mês;</span></p>";

            strHTML.Html = strHTML.Html + "          <p class=MsoNormal style='text-align:justify;line-height:normal'><span";
            strHTML.Html = strHTML.Html + "          style='font-size:12.0pt;font-family:";
            strHTML.Html = strHTML.Html + "          Times New Roman";
            strHTML.Html = strHTML.Html + "          ,serif;color:black'>10) Em caso de suspensão das aulas por quaisquer motivos ";
            strHTML.Html = strHTML.Html + "          estes dias não impactarão em descontos ou abatimentos nas parcelas mensais;</span></p>";

            strHTML.Html = strHTML.Html + "          <p class=MsoNormal style='text-align:justify;line-height:normal'><span";
            strHTML.Html = strHTML.Html + "          style='font-size:12.0pt;font-family:";
            strHTML.Html = strHTML.Html + "          Times New Roman,serif;color:black'>11) Ainda em referência ao item anterior, se este evento resultar ";
            strHTML.Html = strHTML.Html + "          na falta de segurança para os transportados e ou dano ao veículo, o transporte escolar será ";
            strHTML.Html = strHTML.Html + "          suspenso sem causar descontos ou abatimentos nas parcelas mensais;</span></p>";

            strHTML.Html = strHTML.Html + "          <p class=MsoNormal style='text-align:justify;line-height:normal'><span";
            strHTML.Html = strHTML.Html + "          style='font-size:12.0pt;font-family:";
            strHTML.Html = strHTML.Html + "          Times New Roman,serif;color:black'>12) O contratado não se responsabiliza pelo uso indevido do transporte ";
            strHTML.Html = strHTML.Html + "          escolar, faltas e não utilização do transporte escolar não podem ser utilizados  para ";
            strHTML.Html = strHTML.Html + "          requerer descontos ou abatimentos nas parcelas mensais;</span></p>";

            strHTML.Html = strHTML.Html + "          <p class=MsoNormal style='text-align:justify;line-height:normal'><span";
            strHTML.Html = strHTML.Html + "          style='font-size:12.0pt;font-family:";
            strHTML.Html = strHTML.Html + "          Times New Roman,serif;color:black'>13) Em caso de força maior, como quebra do veículo transportador, ";
            strHTML.Html = strHTML.Html + "          congestionamento de trânsito ou qualquer outro evento que impeça o transportador de cumprir o contratado ";
            strHTML.Html = strHTML.Html + "          este não será responsabilizado pela falta e deverá comunicar-se imediatamente o contratante ";
            strHTML.Html = strHTML.Html + "          utilizando-se de todos os meios disponíveis no momento da ocorrência; </span></p>";

            strHTML.Html = strHTML.Html + "          <p class=MsoNormal style='text-align:justify;line-height:normal'><span";
            strHTML.Html = strHTML.Html + "          style='font-size:12.0pt;font-family:Times New Roman,serif;color:black'>14) Caso fique comprovado que a falta do contratado se deu por negligência ";
            strHTML.Html = strHTML.Html + "          o desconto na parcela correspondente e ou ressarcimento  de eventuais despesas assumidas por parte ";
            strHTML.Html = strHTML.Html + "          do contratante para suprir a falta deverá ser ressarcida pelo contratado; </span></p>";

            strHTML.Html = strHTML.Html + "          <p class=MsoNormal style='text-align:justify;line-height:normal'><span";
            strHTML.Html = strHTML.Html + "          style='font-size:12.0pt;font-family:Times New Roman,serif;color:black'>15) Será de responsabilidade do contratante ressarcir qualquer dano causado ";
            strHTML.Html = strHTML.Html + "          pelo transportado de forma deliberada ao veículo de transporte escolar; </span></p>";

            strHTML.Html = strHTML.Html + "           <p class=MsoNormal style='text-align:justify;line-height:normal'><span";
            strHTML.Html = strHTML.Html + "           style='font-size:12.0pt;font-family:Times New Roman,serif;color:black'>16) Será de responsabilidade do usuário aguardar o veículo no local e horário  ";
            strHTML.Html = strHTML.Html + "           pré-determinado, desobrigando o contratado a esperar pelo embarque;</span></p>";

            strHTML.Html = strHTML.Html + "            <p class=MsoNormal style='text-align:justify;line-height:normal'><span";
            strHTML.Html = strHTML.Html + "            style='font-size:12.0pt;font-family:Times New Roman,serif;color:black'>17) Caso o contratante rompa o contrato, este deverá pagar multa rescisória referente ao valor de uma ";
            strHTML.Html = strHTML.Html + "            parcela se o mês do rompimento for antes do mês de outubro ou de duas parcelas a partir de outubro;</span></p>";


            strHTML.Html = strHTML.Html + "            <p class=MsoNormal style='text-align:justify;line-height:normal'><span";
            strHTML.Html = strHTML.Html + "            style='font-size:12.0pt;font-family:Times New Roman,serif;color:black'>18) Quando no rompimento contratual por parte do contratado, este deverá  ";
            strHTML.Html = strHTML.Html + "            providenciar  ao transportado sua substituição por outro transportador com iguais condições de trabalho";
            strHTML.Html = strHTML.Html + "            garantindo as mesmas bases estabelecidas neste contrato; </span></p>";

            strHTML.Html = strHTML.Html + "            <p class=MsoNormal style='text-align:justify;line-height:normal'><span";
            strHTML.Html = strHTML.Html + "            style='font-size:12.0pt;font-family:";
            strHTML.Html = strHTML.Html + "            Times New Roman,serif;color:black'>19) Para dirimir quaisquer controvérsias oriundas destes contrato  ";
            strHTML.Html = strHTML.Html + "            as partes elegem o foro da cidade onde o contratado reside. </span></p>";

            // Adds the signing place and date: a GPS fix at the requested 50 accuracy is reverse
            // geocoded, and the first placemark's SubAdminArea is written with the date of
            // pckDataFirmado. With no placemark the line is left out.
            try
            {
                var locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 50;
                var position = await locator.GetPositionAsync();
                double lat = position.Latitude;
                double lng = position.Longitude;
                //Get place
                ObterEnderecoPorLatLng _enderecolatlong = new ObterEnderecoPorLatLng();

                string _endereco_proximo = string.Empty;
                var placemarks = await Geocoding.GetPlacemarksAsync(lat, lng);
                var placemark = placemarks?.FirstOrDefault();
                if (placemark != null)
                {
                    var geocodeAddress =
                        $"SubAdminArea:    {placemark.SubAdminArea}\n";
                    strHTML.Html = strHTML.Html + " <p> <b> " + TextoHtml(placemark.SubAdminArea) + ",  " + pckDataFirmado.Date.ToString(formato_so_data) + " </b> </p>";
                }
            }
            catch
            {
                // Location failures restore the e-mail button, which BtnEmail_Clicked puts into
                // its waiting state before awaiting this method. The document is still finished,
                // without the place line.
                BtnEemail.IsEnabled = true;
                BtnEemail.Text = "Enviar e-Mail";
                BtnEemail.BackgroundColor = Color.Gray;
                await DisplayAlert("Atenção", "Por favor, ligue o GPS do celular.", "Continuar");
            }

            // Both signatures are embedded as PNG data URIs. When base64VarMemory or base64VarAdm
            // is empty the URI carries no image and the viewer shows the "Sem Assinatura" alt
            // text.
            strHTML.Html = strHTML.Html + " <p> ASSINATURA DO CONTRATANTE </p>";
            string strimage = "<img    src='data:image/png;base64," + TextoHtml(base64VarMemory) + "'alt=";
            strimage = strimage + "'Sem Assinatura' width = '90pt' height = '90pt'/>";
            strHTML.Html = strHTML.Html + "<p>" + strimage + "</p>";

            strHTML.Html = strHTML.Html + " <p> ASSINATURA DO  CONTRATADO</p>";

            strimage = "<img    src='data:image/png;base64," + TextoHtml(base64VarAdm) + "'alt=";
            strimage = strimage + "'Sem Assinatura' width = '90pt' height = '90pt'/>";
            strHTML.Html = strHTML.Html + "<p>" + strimage + "</p>";

            strHTML.Html = strHTML.Html + "</div>";
            strHTML.Html = strHTML.Html + "</body>";
            strHTML.Html = strHTML.Html + "</html>";

            webViewMensagem.Source = strHTML;
        }

        /// <summary>
        /// Sends the contract by e-mail. The guardian's address must match the pattern, which
        /// allows word characters, dots and hyphens before @, then a domain and one or more dot
        /// suffixes of two or three characters, so a final four-letter suffix fails. With no
        /// guardian loaded, responsavelPorCodigo is null and the catch shows the generic error.
        /// </summary>
        async void BtnEmail_Clicked(object sender, EventArgs e)
        {
            try
            {
                var regex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$");
                var match = regex.Match(responsavelPorCodigo[0].E_MAIL_RESPONSAVEL);
                if (!match.Success)
                {
                    await DisplayAlert("ATENÇÃO", "E-mail do responsável : " + responsavelPorCodigo[0].TX_RESPONSAVEL + ", é inválido. Edite o cadastro de responsável e faça o ajuste.", "Retornar");
                }
                else
                {
                    // The pad is read before validating, so a fresh drawing counts as the client's
                    // signature; with nothing drawn the stored one, if any, stays in
                    // base64VarMemory.
                    await GerarAssinatura();
                    if (await CriticaInformacaoTela())
                    {
                        if (base64VarMemory == string.Empty)
                        {
                            await DisplayAlert("Administrador", "Solicite ao cliente que assine o contrato.", "Retornar");
                        }
                        else
                        {
                            await GerarAssinatura();
                            // The button is disabled and turned red while the HTML is rebuilt and
                            // sent, and it is restored afterwards on success, failure or
                            // exception.
                            BtnEemail.IsEnabled = false;
                            BtnEemail.Text = "Aguarde...";
                            BtnEemail.TextColor = Color.Black;
                            BtnEemail.BackgroundColor = Color.Red;
                            string stremailAdmCliente = lstadministrador.EMAIL_ADMINISTRADOR;
                            await htmlMensagem();
                            // Sent from the administrator's address to the guardian's, with the
                            // rebuilt HTML and the attachment name "Contrato.Html".
                            if (await enviaremailcontrato.EnviandoEmailContrato(stremailAdmCliente, responsavelPorCodigo[0].E_MAIL_RESPONSAVEL, strHTML, "Contrato.Html"))
                            {
                                await DisplayAlert("Sucesso", "E-mail enviado.", "Retornar");
                            }
                            else
                            {
                                await DisplayAlert("Erro", "Não foi possível enviar e-mail.", "Retornar");
                            }
                            BtnEemail.IsEnabled = true;
                            BtnEemail.Text = "Enviar e-Mail";
                            BtnEemail.TextColor = Color.White;
                            BtnEemail.BackgroundColor = Color.Gray;
                        }
                    }
                }
            }
            catch (Exception)
            {
                BtnEemail.IsEnabled = true;
                BtnEemail.Text = "Enviar e-Mail";
                BtnEemail.TextColor = Color.White;
                BtnEemail.BackgroundColor = Color.Gray;
                await DisplayAlert("Atenção", "Erro ao enviar e-mail. Por favor, tente novamente.", "Retornar");
            }
        }
        /// <summary>
        /// Resets the contract inputs and sets blnAlterar to false, so the next save inserts.
        /// Turning switches off runs their Toggled handlers, which also clear and disable the
        /// dependent fields. The guardian, contract and instalment pickers are emptied only when
        /// blnlimpalista is set.
        /// </summary>
        public void LimparDadosTela()
        {
            try
            {
                if (blnlimpalista)
                {
                    lstResponsavel.ItemsSource = null;
                    lstResponsavel.SelectedIndex = -1;
                    lstContrato.ItemsSource = null;
                    lstContrato.SelectedIndex = -1;
                    lvParcela.ItemsSource = null;
                    blnlimpalista = true;
                }
                blnAlterar = false;
                txParcela.Text = string.Empty;
                txValor.Text = string.Empty;
                swEnviaCobranca.IsToggled = false;
                txDiasPrazoEnvio.Text = string.Empty;
                txDiasPrazoReenvio.Text = string.Empty;
                swAlertaVencimento.IsToggled = false;
                txDiasAposVencimento.Text = string.Empty;
                swReajuste.IsToggled = false;
                swReajuste.IsToggled = false;
                txPercentualReajuste.Text = string.Empty;
                txValorReajuste.Text = string.Empty;
                swMultaAtraso.IsToggled = false;
                swMultaAtraso.IsToggled = false;
                swJurosAtraso.IsToggled = false;
                swJurosAtraso.IsToggled = false;
                swSuspensao.IsToggled = false;
                TxDataUtimoEnvio.Text = "";
            }

            catch
            {
            }

        }
        /// <summary>
        /// Collects every problem into one message and shows a single alert. It returns false when
        /// any problem was found or when a conversion throws, for example on a non-numeric
        /// instalment count. For example, no guardian and an empty value give two lines: "Informe o
        /// responsável." and "Informe o valor do contrato.".
        /// </summary>
        public async Task<bool> CriticaInformacaoTela()
        {
            string strMensagem = string.Empty;
            try
            {
                if (lstResponsavel.SelectedIndex == -1)
                {
                    strMensagem = "Informe o responsável.\n";
                }
                if (lstAluno.SelectedIndex == -1)
                {
                    strMensagem = strMensagem + "Informe o aluno.\n";
                }
                if (txValor.Text == null || txValor.Text == "")
                {
                    strMensagem = strMensagem + "Informe o valor do contrato.\n";
                }
                else if (Convert.ToDouble(txValor.Text.Replace("R$", "")) == 0)
                {
                    strMensagem = strMensagem + "Informe o valor do contrato.\n";
                }
                if (txParcela.Text == null || txParcela.Text == "")
                {
                    strMensagem = strMensagem + "Informe o número de parcelas.\n";
                }
                if (txParcela.Text != "")
                {
                    if (Convert.ToDouble(txParcela.Text) == 0)
                    {
                        strMensagem = strMensagem + "Informe o número de parcelas.\n";
                    }
                }
                if (swReajuste.IsToggled)
                {
                    if (txPercentualReajuste.Text == null && txValorReajuste.Text == null)
                    {
                        strMensagem = strMensagem + "Informe o percentual ou valor do reajuste.\n";
                    }
                }
                if (strMensagem != string.Empty)
                {
                    await DisplayAlert("Dados Inválidos", strMensagem, "Corrigir.");
                    return false;
                }
                return true;
            }

            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Reads the pad as a PNG and, when it returns a stream, stores its base64 text in
        /// base64VarMemory and shows it as the stored-signature image. When no stream comes back
        /// the previous value stays, which may be the signature loaded with the contract.
        /// </summary>
        private async Task GerarAssinatura()
        {
            try
            {
                var image = await Pad.GetImageStreamAsync(SignatureImageFormat.Png);
                if (image != null)
                {
                    MemoryStream mStream = (MemoryStream)image;
                    Byte[] data = mStream.ToArray();
                    string base64Val = Convert.ToBase64String(data);
                    base64VarMemory = base64Val; // This is the string needed
                    imgesignature.Source = ImageSource.FromStream(() => { return mStream; });
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Saves the contract. It checks that a closed contract is not reactivated beside an active
        /// one, that an edit has a previewed schedule, that a reajuste amount exists, the screen
        /// data and, when required, a signature. After confirmation it inserts or updates the
        /// contract, rewrites the instalments and stores the signature, then resets the page
        /// whether or not the user confirmed.
        /// </summary>
        async void BtnGravar_Clicked(object sender, EventArgs e)
        {
            try
            {
                BtnGravarContrato.IsEnabled = false;

                // A closed contract with the suspension switch turned off would become active
                // again, which is refused while the pupil has another active contract.
                if (blnEncerrado && blnExisteAtivo && swSuspensao.IsToggled == false)
                {
                       await DisplayAlert("EXISTE CONTRATO ATIVO", "Não pode haver dois contratos ativos para o mesmo aluno.", "Continuar");
                       BtnGravarContrato.IsEnabled = true;
                }
                else
                {
                    /* O pagamento será dividido após a condição ser aceita, salvado os dados do contrato*/
                    if (blnAlterar)
                    {
                        // For an edit the previewed rows are what get written, so an empty preview
                        // (dropped by changing value, count or first due date) has to be rebuilt
                        // with Visualizar first.
                        if (lstcontrato_parcela.Count == 0)
                        {
                            await DisplayAlert("ATENÇÃO", "Clique em visualizar parcelas, e confira os dados antes de confirmar.", "Retornar");
                            BtnGravarContrato.IsEnabled = true;
                            return;
                        }
                    }

                    if (swReajuste.IsToggled)
                    {
                        if (Convert.ToDouble(txPercentualReajuste.Text) == 0 && Convert.ToDouble(txValorReajuste.Text.Replace("R$", "")) == 0)
                        {
                            await DisplayAlert("ATENÇÃO", "Informe valor ou percentual do reajuste ou desmarque o indicador de reajuste.", "Retornar");
                            BtnGravarContrato.IsEnabled = true;
                            return;
                        }
                    }
                    if (await CriticaInformacaoTela())
                    {
                        await GerarAssinatura();
                        // With the signing switch on, a signature is mandatory; with it off the
                        // save goes on and only warns when none exists.
                        if (swContrato.IsToggled)
                        {
                            if (base64VarMemory == string.Empty)
                            {
                                await DisplayAlert("ATENÇÃO", "Assinatura Obrigatória.", "Assinar");
                                Pad.IsVisible = true;
                                Pad.Focus();
                                BtnGravarContrato.IsEnabled = true;
                                return;
                            }
                        }
                        else
                        {
                            if (base64VarMemory == string.Empty)
                            {
                                await DisplayAlert("ATENÇÃO", "Cliente ainda não assinou o contrato.", "Continuar");
                            }
                        }
                        BtnGravar.IsEnabled = false;
                        bool resp;
                        resp = await DisplayAlert("Confirmação", "Confirma a gravação do contrato ?", "Sim", "Não");
                        if (resp)
                        {
                            // An edit reuses the loaded contract's ID, and a new contract keeps
                            // intidcontrato as it stands.
                            if (blnAlterar)
                            {
                                if (transportado_responsavel.ID_CONTRATO > 0)
                                {
                                    intidcontrato = transportado_responsavel.ID_CONTRATO;
                                }
                            }
                            Contrato novoContrato = new Contrato
                            {

                                ID_CONTRATO = intidcontrato,
                                ID_RESPONSAVEL = intCodigoResponsavel,
                                ID_TRANSPORTADO = intCodigoAluno,
                                DATA_FIRMADO = this.pckDataFirmado.Date.ToString(formato_so_data),
                                QUANTIDADE_PARCELA = Convert.ToInt32(this.txParcela.Text),
                                VALOR_CONTRATO = Convert.ToDouble(this.txValor.Text.Replace("R$", "")),
                                DATA_PRIMEIRO_VENCIMENTO = this.pckDataPrimeroVencimento.Date.ToString(formato_so_data),
                                DATA_SUSPENSAO = swSuspensao.IsToggled ? pckDataSuspensao.Date.ToString(formato_so_data) : null,
                                ENVIA_COBRACA_SN = swEnviaCobranca.IsToggled ? Convert.ToInt32(swEnviaCobranca.IsToggled) : 0,
                                DIAS_PRAZO_ENVIO_COBRANCA = (this.txDiasPrazoEnvio.Text == string.Empty) ? 0 : Convert.ToInt32(this.txDiasPrazoEnvio.Text),
                                REENVIO_APOS_DIAS = (this.txDiasPrazoReenvio.Text == string.Empty) ? 0 : Convert.ToInt32(this.txDiasPrazoReenvio.Text),
                                DATA_ULTIMO_ENVIO_COBRANCA = null,
                                ENVIAR_ALERTA_VENCIMENTO_SN = swAlertaVencimento.IsToggled ? Convert.ToInt32(swAlertaVencimento.IsToggled) : 0,
                                ALERTA_DIAS_ANTES_VENCIMENTO = (this.txDiasAposVencimento.Text == string.Empty) ? 0 : Convert.ToInt32(this.txDiasAposVencimento.Text),
                                REAJUSTE_SN = swReajuste.IsToggled ? Convert.ToInt32(swReajuste.IsToggled) : 0,
                                REAJUSTE_PARTIR_DE = swReajuste.IsToggled ? this.pckDataReajuste.Date.ToString(formato_so_data) : null,
                                REJUSTE_PERCENTUAL = (txPercentualReajuste.Text == string.Empty) ? 0 : Convert.ToDouble(txPercentualReajuste.Text),
                                REAJUSTE_VALOR = (this.txValorReajuste.Text == string.Empty) ? 0 : Convert.ToDouble(this.txValorReajuste.Text.Replace("R$", "")),
                                MULTA_PG_ATRASO_SN = swMultaAtraso.IsToggled ? Convert.ToInt32(swMultaAtraso.IsToggled) : 0,
                                PERCENTUAL_MULTA_DIARIA = (swMultaAtraso.IsToggled) ? 2 : 0,
                                JUROS_PG_ATRASO_SN = (swJurosAtraso.IsToggled) ? Convert.ToInt32(swJurosAtraso.IsToggled) : 0,
                                PERCENTUAL_JUROS_DIARIO = (swJurosAtraso.IsToggled) ? 1 : 0
                            };

                            ContratoFoto novoContratoFoto = new ContratoFoto
                            {
                                ID_CONTRATO = intidcontrato,
                                FOTO = base64VarMemory
                            };
                            if (blnAlterar == false)
                            {
                                await dadoscontrato.AddContratoAsync(novoContrato);

                                // The new contract's ID is obtained by reading the contract back
                                // by pupil and guardian. An ID of 0 means it was not found, and
                                // the save stops before any instalment is written.
                                transportado_responsavel = await dadoscontrato.GetContratoAlunoResponsavel(intCodigoAluno, intCodigoResponsavel);
                                if (transportado_responsavel.ID_CONTRATO == 0)
                                {
                                    await DisplayAlert("ATENÇÃO", "Dados do contrato não gravados. Tente novamente.", "Continuar");
                                    return;
                                }
                                // The schedule is regenerated with the real contract ID, replacing
                                // the preview rows, which carried ID 0.
                                await GerarParcelas(Convert.ToDouble(this.txValor.Text.Replace("R$", "")), Convert.ToInt32(this.txParcela.Text), transportado_responsavel.ID_CONTRATO);
                                await dadoscontratoparcela.AddContratoParcelasAsync(lstcontrato_parcela);
                                novoContratoFoto.ID_CONTRATO = transportado_responsavel.ID_CONTRATO;
                            }
                            else
                            {
                                await dadoscontrato.UpdateContratoAsync(novoContrato);
                                // Without payments the stored instalments are deleted and
                                // regenerated from the current terms. With payments they are
                                // deleted and the previewed rows from AtualizarParcelasEmAberto
                                // are written back, which keep the paid dates and amounts.
                                if (blnExistePagamento == false)
                                {
                                    Contrato_Parcela apagarContratoParcela = new Contrato_Parcela
                                    {
                                        ID_CONTRATO = transportado_responsavel.ID_CONTRATO
                                    };

                                    await dadoscontratoparcela.DeletarParcelasContratoAsync(apagarContratoParcela);
                                    await GerarParcelas(Convert.ToDouble(this.txValor.Text.Replace("R$", "")), Convert.ToInt32(this.txParcela.Text), transportado_responsavel.ID_CONTRATO);
                                    await dadoscontratoparcela.AddContratoParcelasAsync(lstcontrato_parcela);
                                }
                                else
                                {
                                    Contrato_Parcela apagarContratoParcela = new Contrato_Parcela
                                    {
                                        ID_CONTRATO = transportado_responsavel.ID_CONTRATO
                                    };
                                    await dadoscontratoparcela.DeletarParcelasContratoAsync(apagarContratoParcela);
                                    await dadoscontratoparcela.AddContratoParcelasAsync(lstcontrato_parcela);
                                }
                            }

                            // A signature row is written only when a signature is present, drawn
                            // now or loaded with the contract.
                            if (base64VarMemory != string.Empty)
                            {
                                // A new contract inserts its signature. On an edit the label text
                                // decides: it reads "Alterar Assinatura ?" only when a stored
                                // signature was loaded, so any other text means no row exists yet.
                                if (blnAlterar && lblContratoStatus.Text == "Alterar Assinatura ?")
                                {
                                    await dadoscontratofoto.UpdateContratoFotoAsync(novoContratoFoto);
                                }
                                else
                                {
                                    await dadoscontratofoto.AddContratoAssinaturaAsync(novoContratoFoto);
                                }
                            }

                            lstcontrato_parcela.Clear();
                            lvParcela.ItemsSource = null;
                            lblsomatorio.IsVisible = false;
                            lbldescriaco.IsVisible = false;
                            await DisplayAlert("Contrato", "Dados gravados.", "Continuar");
                        }
                        else
                        {
                            await DisplayAlert("Contrato", "Gravação cancelada.", "Continuar");
                        }

                        // The reset runs whether the user confirmed or cancelled. It clears both
                        // signatures, the pickers and the inputs, rebuilds the HTML without
                        // selection and returns to the first tab.
                        blnlimpalista = true;
                        imgesignature.Source = null;
                        imgesignature.IsVisible = false;
                        Pad.IsEnabled = false;
                        Pad.IsVisible = true;
                        Pad.Clear();
                        base64VarMemory = string.Empty;
                        base64VarAdm = string.Empty;
                        lblContratoStatus.Text = "Assinar";
                        LimparDadosTela();
                        lstAluno.SelectedIndex = -1;
                        BtnGravar.IsEnabled = true;
                        BtnGravarContrato.IsEnabled = true;
                        await htmlMensagem();
                        lstAluno.Focus();
                        CurrentPage = Children[0];
                    }
                    else
                    {
                        await DisplayAlert("Atenção", "Verifique as informações do contrato.", "Retornar");
                        BtnGravar.IsEnabled = true;
                        BtnGravarContrato.IsEnabled = true;
                    }
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Erro ao gravar dados do contrato. Por favor, tente novamente.", "Retornar");
                BtnGravar.IsEnabled = true;
                BtnGravarContrato.IsEnabled = true;
                CurrentPage = Children[0];
            }
        }
        /// <summary>
        /// Loads the pupils for the login and binds a copy sorted by name. A guardian login also
        /// takes the administrator from the first pupil. When exactly one pupil exists it is
        /// selected, which starts the load through lstaluno_SelectedIndexChanged; otherwise the
        /// picker gets focus.
        /// </summary>
        private async void ConsultarTransportados(int id_usuario_administrador, int id_usuario_responsavel)
        {
            try
            {
                if (id_usuario_administrador > 0)
                {
                    transportado = await dadostransportado.GetTransportadoAsync(0, id_usuario_administrador);
                    lstAluno.ItemsSource = transportado.OrderBy(item => item.NOME_ALUNO).ToList();
                }
                else
                {
                    transportado = await dadostransportado.GetTransportadoResponsavel(id_usuario_responsavel);
                    lstAluno.ItemsSource = transportado.OrderBy(item => item.NOME_ALUNO).ToList();
                    if (transportado.Count > 0)
                    {
                        blnLoginResponsavel = true;
                        intcodigoadministrador = transportado[0].ID_USUARIO_ADMINISTRADOR;
                    }
                }
                if (transportado.Count == 1)
                {
                    lstAluno.SelectedIndex = 0;
                }
                else
                {
                    lstAluno.Focus();
                }
            }
            catch
            {
                await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
            }
        }
        /// <summary>
        /// Reads the contract's instalments and binds the service's list as is, with none of the
        /// date reformatting and totals CarregarParcelas does; the returned list becomes
        /// lstcontrato_parcela itself.
        /// </summary>
        public async Task LerParcelas()
        {
            try
            {
                lvParcela.ItemsSource = null;
                lstcontrato_parcela.Clear();
                lstcontrato_parcela = await dadoscontratoparcela.GetContratoIdParcela(
                       transportado_responsavel.ID_CONTRATO);
                lvParcela.ItemsSource = lstcontrato_parcela;
            }
            catch
            {

            }
        }
        /// <summary>
        /// Recomputes the preview of a loaded contract from lercontratoparcela. Each row starts at
        /// value divided by count. Unpaid rows due on or after the reajuste date get the reajuste
        /// value added, or the percentage of the base when the value is zero or empty. For example
        /// 1200 over 12 gives 100, a 10% reajuste gives 110, and a reajuste value of 15 gives 115.
        /// IDs, payment dates and paid amounts come from the stored rows.
        /// </summary>
        public async Task AtualizarParcelasEmAberto()
        {
            double dblTotalContrato = Convert.ToDouble(txValor.Text.Replace("R$", ""));
            int inTotalParcela = Convert.ToInt32(txParcela.Text);
            double dblValorReajuste = 0;
            double dblTotal = 0;

            double dblPercentualReajuste = 0;
            double dblValorPercent = 0;
            string dtPagamento;
            try
            {
                // The value and count are converted before the try, so non-numeric text throws
                // straight to the caller, whose catch reports the error.
                double nValorParcela = dblTotalContrato / inTotalParcela;
                lstcontrato_parcela.Clear();
                lvParcela.ItemsSource = null;
                /*Caso o numero de parcelas alterado, recarregar, pois o número de registro é diferente*/
                if (lercontratoparcela.Count != inTotalParcela)
                {
                    await GerarParcelas(Convert.ToDouble(this.txValor.Text.Replace("R$", "")), Convert.ToInt32(this.txParcela.Text), 0);
                    return;
                }
                /*Caso o numero de parcelas for igual, atualizar e enviar para tela*/
                foreach (Contrato_Parcela dados in lercontratoparcela)
                {
                    dblTotal = nValorParcela;
                    bool blnParcelapaga;
                    // Paid instalments keep their payment date and amount but are listed at the
                    // recomputed base value, without reajuste.
                    if (dados.DATA_PAGAMENTO != "")
                    {
                        blnParcelapaga = true;
                        dtPagamento = Convert.ToDateTime(dados.DATA_PAGAMENTO).ToString(formato_so_data);

                    }
                    else
                    {
                        dtPagamento = null;
                        blnParcelapaga = false;
                        // This ignores the reajuste switch and compares with the picker's date as
                        // it stands; with reajuste off both texts are empty, so no surcharge is
                        // added.
                        if (Convert.ToDateTime(dados.DATA_VENCIMENTO) >= pckDataReajuste.Date)
                        {
                            /* Para o cálculo de vencimentos pegamos a data de reajuste e validamos o valor a partir desta data*/

                            if (txValorReajuste.Text != string.Empty)
                            {
                                if (Convert.ToDouble(txValorReajuste.Text.Replace("R$", "")) > 0)
                                {
                                    dblValorReajuste = Convert.ToDouble(txValorReajuste.Text.Replace("R$", ""));
                                }
                            }
                            if (dblValorReajuste > 0)
                            {
                                dblTotal = nValorParcela + dblValorReajuste;

                            }
                            else
                            {
                                if (txPercentualReajuste.Text != string.Empty)
                                {
                                    if (Convert.ToDouble(txPercentualReajuste.Text.Replace("%", "")) > 0)
                                    {
                                        dblPercentualReajuste = Convert.ToDouble(txPercentualReajuste.Text.Replace("%", ""));
                                        dblValorPercent = ((nValorParcela / 100) * dblPercentualReajuste);
                                        dblTotal = nValorParcela + dblValorPercent;
                                    }
                                }
                            }
                        }
                    }

                    lstcontrato_parcela.Add(new Contrato_Parcela
                    {
                        ID_CONTRATO_PARCELA = dados.ID_CONTRATO_PARCELA,
                        ID_CONTRATO = dados.ID_CONTRATO,
                        NUMERO_PARCELA = dados.NUMERO_PARCELA,
                        ID_RESPONSAVEL = dados.ID_RESPONSAVEL,
                        ID_TRANSPORTADO = dados.ID_TRANSPORTADO,
                        VALOR_PARCELA = Convert.ToDouble(dblTotal.ToString("F")),
                        JUROS_ATRASO = dados.JUROS_ATRASO,
                        MULTA_ATRASO = dados.MULTA_ATRASO,
                        DATA_VENCIMENTO = Convert.ToDateTime(dados.DATA_VENCIMENTO).ToString(formato_so_data),
                        DATA_PAGAMENTO = dtPagamento,
                        VALOR_PAGO = dados.VALOR_PAGO,
                        ID_MODALIDADE_PAGAMENTO = dados.ID_MODALIDADE_PAGAMENTO,
                        BLNPAGAMENTO = blnParcelapaga
                    });
                }
                lvParcela.ItemsSource = lstcontrato_parcela;

            }
            catch
            {
                // A part of the schedule is not kept, since a save would write it in place of all
                // the instalments; the caller reports the error.
                lstcontrato_parcela.Clear();
                throw;
            }

        }

        /// <summary>
        /// Builds a schedule of _nNumeroParcela rows for contract _idcontrato, from the first due
        /// date with one month added per row. Reajuste applies from the second row on, to rows due
        /// on or after the reajuste date, the fixed value first and otherwise the percentage. For
        /// example 1200 in 12 rows with a value of 20 from the seventh due date gives six rows of
        /// 100 and six of 120, and a total of R$ 1.320,00. Errors are swallowed, leaving whatever
        /// list was built.
        /// </summary>
        public async Task GerarParcelas(double _valor_contrato, int _nNumeroParcela, int _idcontrato)
        {
            try
            {
                #region "Variáveis"
                double nValorParcela = 0;
                // Double division: 1000 over 3 gives 333.333... per row. Each row is stored
                // rounded to 333.33, while the total label sums the unrounded amounts and shows R$
                // 1.000,00. A count of 0 does not throw and simply creates no rows.
                nValorParcela = _valor_contrato / _nNumeroParcela; // Configura o valor total da emenalidade
                double dblTotal = 0;
                double dblPercentualReajuste = 0;
                double dblValorPercent = 0;
                double dblValorReajuste = 0;
                string dtPronta = string.Empty;
                double dblTotalParcela = 0;
                string dtVencimento_fevereiro = string.Empty;
                string month_str = string.Empty;
                #endregion

                lstcontrato_parcela.Clear();
                lvParcela.ItemsSource = null;

                DateTime dtVencimento = System.DateTime.Now;

                for (int i = 1; i <= _nNumeroParcela; ++i)
                {
                    dblTotal = nValorParcela;
                    // Configura a data base do vencimento
                    if (i == 1)
                    {
                        dtVencimento = pckDataPrimeroVencimento.Date;

                    }
                    else
                    {
                        // Configura a data de vencimento de cada mês nas demais parcelas após a primeira
                        dtVencimento = dtVencimento.AddMonths(1);

                        if (swReajuste.IsToggled && (dtVencimento >= pckDataReajuste.Date))
                        {
                            /* Para  o cálculo de vencimentos pegamos a data de reajuste e validamos o valor a partir desta data*/
                            if (txValorReajuste.Text != string.Empty)
                            {
                                // A reajuste value that does not parse throws here and the
                                // schedule stops at the rows built so far.
                                dblValorReajuste = Convert.ToDouble(txValorReajuste.Text.Replace("R$", ""));
                            }

                            if (dblValorReajuste > 0)
                            {
                                dblTotal = nValorParcela + dblValorReajuste;

                            }
                            else
                            {
                                if (Convert.ToDouble(txPercentualReajuste.Text) > 0)
                                {
                                    dblPercentualReajuste = Convert.ToDouble(txPercentualReajuste.Text);
                                    dblValorPercent = ((nValorParcela / 100) * dblPercentualReajuste);
                                    dblTotal = nValorParcela + dblValorPercent;
                                }
                            }
                        }
                    }
                    // The running total uses the unrounded amount, before the "F" rounding below.
                    dblTotalParcela += dblTotal;

                    lstcontrato_parcela.Add(new Contrato_Parcela
                    {
                        ID_CONTRATO = _idcontrato,
                        NUMERO_PARCELA = i,
                        ID_RESPONSAVEL = intCodigoResponsavel,
                        ID_TRANSPORTADO = intCodigoAluno,
                        VALOR_PARCELA = Convert.ToDouble(dblTotal.ToString("F")),
                        JUROS_ATRASO = 0,
                        MULTA_ATRASO = 0,
                        DATA_VENCIMENTO = dtVencimento.ToString(formato_so_data),
                        DATA_PAGAMENTO = null,
                        VALOR_PAGO = 0,
                        ID_MODALIDADE_PAGAMENTO = 0,
                        BLNPAGAMENTO = false
                    });
                }

                lvParcela.ItemsSource = lstcontrato_parcela;
                lblsomatorio.IsVisible = true;
                lbldescriaco.IsVisible = true;
                lblsomatorio.Text = dblTotalParcela.ToString("C");
                if (swReajuste.IsToggled)
                {
                    lbldescriaco.Text = "Contrato + Reajuste";
                }
                else
                {
                    lbldescriaco.Text = "Valor Contrato";
                }
                await Task.Delay(0);
            }

            catch
            {

            }
        }
        /// <summary>
        /// Loads the pupil's contracts and decides what to open. A single open contract is
        /// selected. A single closed one prompts to view or reactivate it, or to start a new one.
        /// Several contracts select the first with no suspension date, or prompt to create one when
        /// none is open. With no contracts an administrator gets a guardian list for a new one, and
        /// a guardian is told there is none.
        /// </summary>
        public async Task GerarListaContratos(int _id_transportado)
        {
            // Reset before the lookup, so a previous pupil's active contract cannot block this
            // pupil's save.
            blnExisteAtivo = false;
            try
            {
                pckDataFirmado.IsVisible = true;
                pckDataPrimeroVencimento.IsVisible = true;
                BtnGravar.IsEnabled = true;
                BtnVisualizar.IsEnabled = true;
                blnCriaNovo = false;
                lstContatosAluno = await dadoscontrato.GetContratosAlunos(
                        _id_transportado);
                if (lstContatosAluno.Count > 0)
                {
                    lstContrato.ItemsSource = lstContatosAluno;
                    if (lstContatosAluno.Count == 1)
                    {
                        // An empty DATA_SUSPENSAO marks an open contract. Selecting it fires
                        // lstContrato_SelectedIndexChanged, which loads contract, instalments and
                        // guardians.
                        if (lstContatosAluno[0].DATA_SUSPENSAO == "")
                        {
                            // Seleciona primeiro item do array
                            lstContrato.SelectedIndex = 0;
                            await GerarListaResponsavelTransportado(_id_transportado, lstContatosAluno[0].ID_RESPONSAVEL);
                        }
                        else
                        {
                            //Mostrar Alerta
                            bool resp = await DisplayAlert("ATENÇÃO", "O contrato está ENCERRADO, responda (Sim) para acessá-lo ou (Não) para criar um NOVO contrato ATIVO", "Sim", "Não");
                            if (resp)
                            {
                                await DisplayAlert("REATIVAR", "Para REATIVAR o contrato, retire a data de ENCERRAMENTO e clique em GRAVAR CONTRATO.", "Continuar");
                                lstContrato.SelectedIndex = 0;
                                blnCriaNovo = false;
                            }
                            else
                            {
                                // Choosing a new contract marks blnCriaNovo so DsabilitarTodos
                                // keeps value, count and dates editable. The guardian list comes
                                // with nothing preselected.
                                blnCriaNovo = true;
                                txParcela.IsEnabled = true;
                                txValor.IsEnabled = true;
                                pckDataPrimeroVencimento.IsEnabled = true;

                                await GerarListaResponsavelTransportado(_id_transportado, 0);
                                DesabilitarHabilitarCamposContrato(false, false);
                            }
                        }
                    }
                    else
                    {
                        /* Verifico se existe contrato ativo caso não exista alerto*/
                        foreach (Contrato dadoscontrato in lstContatosAluno)
                        {
                            if (dadoscontrato.DATA_SUSPENSAO == "")
                            {
                                blnExisteAtivo = true;
                                break;
                            }
                        }

                        if (!blnExisteAtivo)
                        {
                            bool resp = await DisplayAlert("ATENÇÃO", "Não existe contrato ATIVO para o aluno. Deseja criar contrato NOVO ?", "Sim", "Não");
                            if (!resp)
                            {
                                lstContrato.Focus();
                            }
                            else
                            {
                                blnCriaNovo = true;
                                txParcela.IsEnabled = true;
                                txValor.IsEnabled = true;
                                pckDataPrimeroVencimento.IsEnabled = true;
                                await GerarListaResponsavelTransportado(_id_transportado, 0);
                                DesabilitarHabilitarCamposContrato(false, false);
                            }
                        }
                        else
                        {
                            // The first open contract in list order is selected, which starts its
                            // load through the contract picker's handler.
                            int idx = 0;
                            foreach (Contrato dados in lstContatosAluno)
                            {
                                if (dados.DATA_SUSPENSAO == "")
                                {
                                    lstContrato.SelectedIndex = idx;
                                    break;
                                }
                                idx++;
                            }
                        }


                    }
                }
                else
                {
                    if (intcodigoadministrador > 0)
                    {
                        await GerarListaResponsavelTransportado(_id_transportado, 0);
                    }
                    else
                    {
                        pckDataFirmado.IsVisible = true;
                        pckDataPrimeroVencimento.IsVisible = true;
                        BtnGravar.IsEnabled = true;
                        BtnVisualizar.IsEnabled = true;
                        await DisplayAlert("Desculpe", "Este aluno ainda não possui contrato cadastrado.", "Continuar");
                        // A guardian without a contract cannot create one: dates are hidden, the
                        // buttons disabled, and with more than one pupil the picker is cleared so
                        // another can be chosen.
                        if (intResponsavelLogado > 0)
                        {
                            pckDataFirmado.IsVisible = false;
                            pckDataPrimeroVencimento.IsVisible = false;
                            BtnGravar.IsEnabled = false;
                            BtnVisualizar.IsEnabled = false;
                            if (transportado.Count > 1)
                            {
                                lstAluno.SelectedIndex = -1;
                                lstAluno.Focus();
                            }
                        }
                    }
                }
            }
            catch
            {

            }

        }
        /// <summary>
        /// Rebuilds the guardian list for a pupil. An administrator gets one entry per linked
        /// guardian, named from a lookup of that guardian. A guardian login gets a single entry
        /// with the first link's code and the name looked up for _id_responavel. When
        /// _id_responavel is positive its position among the links is selected; otherwise the
        /// picker gets focus.
        /// </summary>
        public async Task GerarListaResponsavelTransportado(int _id_transportado, int _id_responavel)
        {
            bool blncarregado = false;
            LstResponsavelEscolhido.Clear();

            try
            {

                transportadoresponsavel = await dadostransportadoresponsavel.GetTransportadosResponsaveisIdTransportado(_id_transportado);

                if (transportadoresponsavel.Count > 0)
                {
                    int idx = 0;
                    int cont = 0;
                    // cont counts every link, so idx is the matching guardian's position in the
                    // link list, which is the picker position when one entry is added per link.
                    foreach (TransportadoResponsavel dados in transportadoresponsavel)
                    {
                        if (intcodigoadministrador > 0)
                        {
                            // The lookup runs once per linked guardian, for the names in the list;
                            // choosing one reloads that guardian's data.
                            responsavelPorCodigo = await dadosresponsavel.GetResponsavelIdAsync(dados.ID_RESPONSAVEL, intcodigoadministrador);
                        }
                        else
                        {
                            responsavelId = await dadosresponsavel.GetResponsavelCodigoResponsavelAsync(_id_responavel);
                        }
                        if (intcodigoadministrador > 0)
                        {
                            LstResponsavelEscolhido.Add(new ApresentarResponsavelTransportado
                            {
                                CodigoResponsavel = dados.ID_RESPONSAVEL,
                                NomeResponsavel = responsavelPorCodigo[0].TX_RESPONSAVEL,
                            });
                        }
                        else
                        {
                            if (blncarregado == false)
                            {
                                LstResponsavelEscolhido.Add(new ApresentarResponsavelTransportado
                                {
                                    CodigoResponsavel = dados.ID_RESPONSAVEL,
                                    NomeResponsavel = responsavelId.TX_RESPONSAVEL
                                });
                                blncarregado = true;
                            }
                        }
                        if (_id_responavel > 0)
                        {
                            if (_id_responavel == dados.ID_RESPONSAVEL)
                            {
                                idx = cont;
                            }
                        }
                        cont++;
                    }
                    lstResponsavel.ItemsSource = LstResponsavelEscolhido;
                    // Setting the index fires lstResponsavel_SelectedIndexChanged, which reloads
                    // responsavelPorCodigo for the chosen guardian and rebuilds the HTML.
                    if (_id_responavel > 0)
                    {
                        lstResponsavel.SelectedIndex = idx;
                    }
                    else
                    {
                        lstResponsavel.Focus();
                    }
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Desculpe", "Infelizmente ocorreu um problema ao preencher a lista dos responsáveis. Tente novamente.", "Continuar");
            }
        }
        /// <summary>
        /// Regex checks for dates written with slashes. The patterns are not anchored, so they
        /// match anywhere inside the text. DataCompleta needs two-digit groups, a four-digit year
        /// and hours:minutes. DataPura needs only the date, so anything DataCompleta accepts
        /// DataPura accepts too. Dates in the dash format used by formato_so_data match neither.
        /// </summary>
        public static class ValidarData
        {
            public static bool DataCompleta(string data)
            {
                var regex = new Regex(@"(\d{2}\/\d{2}\/\d{4} \d{2}:\d{2})");
                var matches = regex.Match(data);
                return matches.Success;
            }
            public static bool DataPura(string data)
            {
                var regex = new Regex(@"(\d{2}\/\d{2}\/\d{4})");
                var matches = regex.Match(data);
                return matches.Success;
            }
        }

        /// <summary>
        /// Rereads the instalments each time the page appears, so after returning to it the list
        /// and total reflect what is stored. The call is not awaited and has its own catch; before
        /// any contract is loaded, transportado_responsavel is null and the read fails inside that
        /// catch.
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                CarregarParcelas();

            }
            catch
            {

            }
        }

    }
}
