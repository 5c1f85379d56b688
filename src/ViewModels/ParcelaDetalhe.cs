/*
 * Popup that shows one contract installment and records a payment or a cancellation for it. The
 * constructor fills the labels from values passed in by the caller. For an unpaid installment it
 * starts CalcularMultaJuros, which fetches the server date and recomputes late fee, daily interest
 * and total each time the payment date changes. The picker handler caches the chosen payment type.
 * OnButtonProcessar then saves the updated installment, emails the administrator a notice and the
 * responsible party a statement of every installment, and closes the modal; most failures are
 * swallowed or shown as an alert.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using VelnoZa.Models;
using VelnoZa.Service;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelnoZa.ViewModels {
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParcelaDetalhe : PopupPage, INotifyPropertyChanged {
        
        private int intadministrador;
        private int id_contrato;
        private int id_contrato_parcela;
        private int id_responsavel;
        private int id_transportado;
        /// <summary>
        /// Id of the selected payment type, set by lstTipoPagamento_SelectedIndexChanged;
        /// OnButtonProcessar treats the value 4 as cancellation.
        /// </summary>
        private int intTipoId;
        private EnviarEmail enviaremail;
        private string strparcela;
        private string strvalor;
        private string strvencimento;
        private string strstatus;
        private double dblmulta;
        private double dbljuros;
        /// <summary>
        /// Amount sent as VALOR_PAGO: the stored paid value for a paid installment, the recomputed
        /// total otherwise, and 0 for a cancellation.
        /// </summary>
        private double dblTotalPagar;
        private bool blnmulta;
        private bool blnjuros;
        private Color cortexto;
        /// <summary>
        /// Server date/time from the last successful obterDataBd call; it keeps its previous value
        /// when a fetch fails.
        /// </summary>
        private DatHoraBD datahorabd;
        private DadosAdministrador dadosAdministrador;
        private DadosTipoPagamento DadosTipoPagamento;
        private DadosContratoParcela dadoscontratoparcela;
        private DadosContrato dadoscontrato;
        private DadosResponsavel dadosresponsavel;
        private ObservableCollection<TipoPagamento> _tipopagamento;
        private Contrato_Parcela lercontratoparcela;
        private Contrato lstcontrato;
        private List<Contrato_Parcela> lstparcelasatualizadas;
        private Administrador lstdadosadministrador;
        private ResponsavelCL lstresponsavel;
        /// <summary>
        /// Interest pro-rated by days late; CalcularMultaJuros copies it back into dbljuros so the
        /// saved interest is the pro-rated one.
        /// </summary>
        private double dbJurosldia = 0;
        /// <summary>
        /// Description of the selected payment type, quoted in the administrator's notice.
        /// </summary>
        private string strtipopg = string.Empty;
        
        public ParcelaDetalhe(int _intaddministrador, string _parcela, string _valor, string _vencimento, string _status, int _id_pagamento, bool _blnmulta, bool _blnjuros, Color _cor, double _multa_atraso, double _juros_atraso, double _valor_pago, string _data_pagamento, int _id_contrato, int _id_contrato_parcela, int _id_responsavel, int _id_transportado) {
            InitializeComponent();
            datahorabd = new DatHoraBD();
            dadosAdministrador = new DadosAdministrador();
            DadosTipoPagamento = new DadosTipoPagamento();
            dadoscontratoparcela = new DadosContratoParcela();
            dadosresponsavel = new DadosResponsavel();
            dadoscontrato = new DadosContrato();
            enviaremail = new EnviarEmail();
            id_contrato = _id_contrato;
            id_contrato_parcela = _id_contrato_parcela;
            id_responsavel = _id_responsavel;
            id_transportado = _id_transportado;
            cortexto = _cor;
            intadministrador = _intaddministrador;
            strparcela = _parcela;
            strvalor = _valor;
            strvencimento = _vencimento;
            strstatus = _status;
            blnmulta = _blnmulta;
            blnjuros = _blnjuros;
            dblmulta = _multa_atraso;
            dbljuros = _juros_atraso;
            lblVencimento.Text = "Vencimento: " + strvencimento;
            lblStaus.Text = strstatus;
            lblStaus.TextColor = cortexto;
            lblSeq.Text = "Parcela: " + strparcela;
            lblValor.Text = "Valor: " + Convert.ToDouble(strvalor).ToString("C");
            _tipopagamento = DadosTipoPagamento.GetTipoPagamento();
            lstTipoPagamento.ItemsSource = _tipopagamento;
            // Unpaid installments get fees recomputed against the picker's date; paid ones only
            // show the stored fee, interest, total and payment date.
            if (_status != "Paga") {
                // CalcularMultaJuros is async void, so the constructor returns before the server
                // date arrives and the labels are recomputed.
                CalcularMultaJuros();
            } else {
                lblMulta.Text = "Multa: " + _multa_atraso.ToString("C");
                lblJuro.Text = "Juros: " + _juros_atraso.ToString("C");
                dblTotalPagar = _valor_pago;
                lblTotal.Text = "Valor Total: " + _valor_pago.ToString("C");
                // Selects the list position equal to the stored payment type id, which relies on
                // the list order matching those ids.
                lstTipoPagamento.SelectedIndex = _id_pagamento;
                lblDataPagto.Text = "Data Pagamento:";
                pckDataPagamento.IsEnabled = true;
                pckDataPagamento.Date = Convert.ToDateTime(_data_pagamento);
                pckDataPagamento.Focus();
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Exceptions thrown by subscribers are swallowed.
        /// </summary>
        public void RaisePropertyChanged(string name) {
            try {
                if (PropertyChanged != null) {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            } catch {
            }
        }
        
        /// <summary>
        /// Reports failure as false instead of throwing, so callers can choose whether to alert; on
        /// failure datahorabd is left unchanged.
        /// </summary>
        private async Task<bool> obterDataBd() {
            try {
                datahorabd = await dadosAdministrador.GetDataHoraBdAsync();
                return true;
            } catch {
                return false;
            }
        }
        
        /// <summary>
        /// Fee is 2% of the value; interest is 1% per 30 days, pro-rated by days late. Example:
        /// value 300 paid 10 days late with both flags set gives fee 6.00, interest 3 / 30 * 10 =
        /// 1.00, total 307.00. Exceptions are swallowed.
        /// </summary>
        private async void CalcularMultaJuros() {
            try {
                if (await obterDataBd()) {
                    // The server date, not the device clock, is the upper bound; the reset,
                    // however, uses the device's DateTime.Now.
                    if (pckDataPagamento.Date > Convert.ToDateTime(datahorabd.DATA_ATUAL)) {
                        await DisplayAlert("Atenção", "Data não pode ser maior que a data do dia.", "Continuar");
                        pckDataPagamento.Date = DateTime.Now;
                    } else {
                        // Positive means late; zero or negative means paid on or before the due
                        // date.
                        double diaspassados = (pckDataPagamento.Date - Convert.ToDateTime(strvencimento)).TotalDays;
                        if (diaspassados > 0) {
                            // Weekend grace: a Sunday due date paid by Monday, or a Saturday due
                            // date paid by Monday, counts as on time.
                            int intdiaSemana = (int)Convert.ToDateTime(strvencimento).DayOfWeek;
                            if (intdiaSemana == (int)DayOfWeek.Sunday && diaspassados <= 1) {
                                diaspassados = 0;
                            }
                            if (intdiaSemana == (int)DayOfWeek.Saturday && diaspassados <= 2) {
                                diaspassados = 0;
                            }
                            // Checked again because the weekend grace may have zeroed the count.
                            if (diaspassados > 0) {
                                lblStaus.IsVisible = true;
                                lblStaus.Text = "Vencida a " + diaspassados.ToString() + " Dias.";
                            }
                        } else {
                            lblStaus.IsVisible = false;
                        }
                        
                        // The fee applies only if the caller enabled it and the installment is
                        // still late after the grace.
                        if (blnmulta && diaspassados > 0) {
                            dblmulta = Convert.ToDouble(strvalor) / 100 * 2;
                            lblMulta.Text = "Multa: " + dblmulta.ToString("C");
                        } else {
                            lblMulta.Text = "Multa: R$ 0,00";
                            dblmulta = 0;
                        }
                        
                        if (blnjuros && diaspassados > 0) {
                            dbljuros = Convert.ToDouble(strvalor) / 100 * 1;
                            dbJurosldia = dbljuros / 30 * diaspassados;
                            lblJuro.Text = "Juros: " + dbJurosldia.ToString("C");
                            dbljuros = dbJurosldia;
                        } else {
                            lblJuro.Text = "Juros:  R$ 0,00";
                            dbljuros = 0;
                        }
                        
                        // Total = value + pro-rated interest + fee, where each extra is 0 when its
                        // flag is off or nothing is late.
                        dblTotalPagar = Convert.ToDouble(strvalor) + dbljuros + dblmulta;
                        lblTotal.Text = "Valor Total: " + dblTotalPagar.ToString("C");
                    }
                } else {
                    // Reached when the server date could not be fetched; no amounts are
                    // recalculated.
                    await DisplayAlert("Atenção", "Erro, verifique a conexão com internet.", "Continuar");
                }
            } catch {
            }
        }
        
        /// <summary>
        /// SelectedIndex is -1 when nothing is selected, so the cached id and description keep
        /// their prior values.
        /// </summary>
        private void lstTipoPagamento_SelectedIndexChanged(object sender, EventArgs e) {
            try {
                if (lstTipoPagamento.SelectedIndex >= 0) {
                    TipoPagamento tipoSelecionado = lstTipoPagamento.SelectedItem as TipoPagamento;
                    intTipoId = tipoSelecionado.IdTipo;
                    strtipopg = tipoSelecionado.Descricao;
                }
            } catch {
                DisplayAlert("Atenção", "Erro, verifique a conexão com internet.", "Continuar");
            }
        }
        
        private void OnDateSelected_pckDataPagamento(object sender, DateChangedEventArgs e) {
            try {
                // Only unpaid installments recalculate; a paid one must be cancelled and entered
                // again to change its date.
                if (strstatus != "Paga") {
                    pckDataPagamento.IsEnabled = true;
                    CalcularMultaJuros();
                } else {
                    pckDataPagamento.IsEnabled = false;
                    DisplayAlert("Parcela Paga", "Para alterar a data de pagamento, selecione excluir operação, confirme e refaça a baixa com a data correta.", "Continuar");
                    pckDataPagamento.IsEnabled = true;
                }
            } catch {
            }
        }
        
        /// <summary>
        /// Besides a successful process, this is the only way out, since the hardware back button
        /// is consumed.
        /// </summary>
        private async void OnButtonSair(object sender, EventArgs args) {
            await Navigation.PopModalAsync();
        }
        
        /// <summary>
        /// The steps run in order. The save must finish before the contract and responsible party
        /// are loaded, and lstresponsavel must be set before EnviarExtratoResponsavel reads it.
        /// Both email helpers swallow their own errors, so a failed email still reports success.
        /// </summary>
        private async void OnButtonProcessar(object sender, EventArgs args) {
            string msg_adm = string.Empty;
            string dtPagamento;
            try {
                if (lstTipoPagamento.SelectedIndex == -1) {
                    await DisplayAlert("Atenção", "Escolha o tipo de operação.", "Retornar");
                    return;
                }
                // Type 4 is cancellation, allowed only on paid installments.
                if (intTipoId == 4 && strstatus != "Paga") {
                    await DisplayAlert("Atenção", "Operação de cancelamento é somente para parcelas pagas.", "Retornar");
                    return;
                }
                // Cancellation clears every amount and sends a null payment date.
                if (intTipoId == 4) {
                    dbljuros = 0;
                    dblmulta = 0;
                    dblTotalPagar = 0;
                    dtPagamento = null;
                } else {
                    dtPagamento = pckDataPagamento.Date.ToString();
                }
                
                // Disabled across the awaits to stop repeated submissions; it is re-enabled on
                // success and in the catch.
                BtnProcessar.IsEnabled = false;
                Contrato_Parcela alterarContratoParcela = new Contrato_Parcela {
                    ID_CONTRATO_PARCELA = id_contrato_parcela,
                    ID_CONTRATO = id_contrato,
                    ID_RESPONSAVEL = id_responsavel,
                    ID_TRANSPORTADO = id_transportado,
                    NUMERO_PARCELA = Convert.ToInt32(strparcela),
                    VALOR_PARCELA = Convert.ToDouble(strvalor),
                    JUROS_ATRASO = dbljuros,
                    MULTA_ATRASO = dblmulta,
                    DATA_VENCIMENTO = strvencimento,
                    DATA_PAGAMENTO = dtPagamento,
                    VALOR_PAGO = dblTotalPagar,
                    ID_MODALIDADE_PAGAMENTO = intTipoId
                };
                // Refreshes the timestamp quoted in the notice; the result is ignored, so a failed
                // fetch leaves the earlier date in place.
                await obterDataBd();
                await dadoscontratoparcela.UpdateContratoParcelaAsync(alterarContratoParcela);
                lstcontrato = await dadoscontrato.GetContratoId(id_contrato);
                lstresponsavel = await dadosresponsavel.GetResponsavelCodigoResponsavelAsync(lstcontrato.ID_RESPONSAVEL);
                msg_adm = "Aviso de recebimento.\n";
                msg_adm += "O responsável " + lstresponsavel.TX_RESPONSAVEL + "\n";
                msg_adm += "comunicou " + strtipopg;
                // lblTotal.Text already begins with "Valor Total: ", so the notice embeds that
                // whole label text.
                msg_adm += " da parcela " + strparcela + " no " + lblTotal.Text + " em " + datahorabd.DATA_ATUAL;
                await ComunicarPagamentoAdministrador(msg_adm, lstresponsavel.ID_USUARIO_ADMINISTRADOR);
                await EnviarExtratoResponsavel(id_contrato);
                await DisplayAlert("Sucesso", "Os dados de pagamento foram atualizados.", "Retornar");
                BtnProcessar.IsEnabled = true;
                pckDataPagamento.IsEnabled = true;
                await Navigation.PopModalAsync();
            } catch {
                BtnProcessar.IsEnabled = true;
                await DisplayAlert("Atenção", "Não foi possivel processar o pagamento. Por favor, verifique a conexão com internet.", "Retornar");
            }
        }
        
        /// <summary>
        /// Emails the responsible party a plain-text list of all installments of the contract as
        /// they stand after the update. The header reads lstresponsavel outside the try, so a null
        /// there throws to the caller; errors while loading or sending are swallowed.
        /// </summary>
        private async Task EnviarExtratoResponsavel(int _id_contrato) {
            string strtextoemail = string.Empty;
            string strtextoemail_cabecalho = "Extrato Contrato Transporte Escolar\n";
            strtextoemail_cabecalho += "Sr(a) " + lstresponsavel.TX_RESPONSAVEL + "\n\n";
            try {
                lstparcelasatualizadas = await dadoscontratoparcela.GetContratoIdParcela(id_contrato);
                foreach (Contrato_Parcela dados in lstparcelasatualizadas) {
                    strtextoemail += "Parcela        : " + dados.NUMERO_PARCELA.ToString() + "\n";
                    strtextoemail += "Vencimento     : " + Convert.ToDateTime(dados.DATA_FORMATADA).ToString("dd-MM-yyyy") + "\n";
                    strtextoemail += "Valor Parcela  : " + dados.VALOR_PARCELA_FORMATADO + "\n";
                    strtextoemail += "Valor Pago     : " + dados.VALOR_PAGO_FORMATADO + "\n";
                    // A payment date is printed only for installments with a positive paid amount;
                    // the others get an empty field.
                    if (dados.VALOR_PAGO > 0) {
                        strtextoemail += "Data Pagamento : " + Convert.ToDateTime(dados.DATA_PAGAMENTO_FORMATADA).ToString("dd-MM-yyyy") + "\n";
                    } else {
                        strtextoemail += "Data Pagamento : \n";
                    }
                }
                await enviaremail.EnviandoEmail(lstresponsavel.E_MAIL_RESPONSAVEL, strtextoemail_cabecalho + strtextoemail);
            } catch {
            }
        }
        
        /// <summary>
        /// Loads the administrator by id and emails the notice; lookup and send errors are
        /// swallowed.
        /// </summary>
        private async Task ComunicarPagamentoAdministrador(string msg_enviar, int _id_administrador) {
            try {
                lstdadosadministrador = await dadosAdministrador.GetUsuarioCodigoAdministradorAsync(_id_administrador);
                await enviaremail.EnviandoEmail(lstdadosadministrador.EMAIL_ADMINISTRADOR, msg_enviar);
            } catch {
            }
        }
        
        /// <summary>
        /// Returning true consumes the hardware back button, so the popup stays open.
        /// </summary>
        protected override bool OnBackButtonPressed() {
            return true;
        }
    }
}
