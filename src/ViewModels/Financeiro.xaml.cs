/*
 * Runs a tabbed finance page for one administrator ID. One tab edits rubric records, each with a
 * description and three 0/1 flags (credit or debit, odometer, litres). Another tab records dated
 * entries against a rubric and optionally a vehicle. The last builds Microcharts summaries for a
 * chosen vehicle and date range. Loaders fill lists and pickers from the Dados service objects;
 * picking a list row copies it into its form and sets blnAlterar or blnAlterar_Lancamento, which
 * the save handlers read to choose add or update before reloading and clearing. Handlers share
 * page fields such as intCodigoRubrica, intCodigoVeiculo, dblValor_aux and
 * Lancamento_utimo_odometro, so event order matters. Most data work runs in async void methods
 * that callers do not await, and failures end in an alert or are ignored.
 */
using VelnoZa.Models;
using VelnoZa.Service;
using PushNotification.Plugin;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microcharts;
using SkiaSharp;
using System.Net.NetworkInformation;

using EntryMicro = Microcharts.Entry;

using System.Globalization;
using Android.Widget;



namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    
        public partial class Financeiro : TabbedPage
    {
        //DADOS GERAIS
        bool blnAlterar = false;
        /// <summary>
        /// False makes the entry save add a new record and true makes it update intCodLancamento.
        /// lvLancamento_ItemSelected sets it and the clear and cancel paths reset it. It also
        /// chooses which odometer rules run in BtnGravaLancamento_Clicked, and whether
        /// lstVeiculo_SelectedIndexChanged prefills the odometer.
        /// </summary>
        bool blnAlterar_Lancamento = false;
        /// <summary>
        /// ValidarRubrica and ValidarDadosDigitados rebuild this text on each call, with messages
        /// separated by newlines. The save handlers show it only when the validator returns false.
        /// </summary>
        string texto_erro = string.Empty;
        /// <summary>
        /// Set once by the constructor and passed to every service query and popup, so all data on
        /// the page belongs to this administrator.
        /// </summary>
        int intCodigoAdministrador;
        DadosRubrica dadosrubrica;
        DadosLancamento dadosLancamento;
        DadosAdministrador dadosadministrador;
        DadosContrato dadoscontrato;
        /// <summary>
        /// The number actually saved as LANCAMENTO_VALOR and divided by the litre quantity. It is
        /// kept apart from txValor.Text because the text may hold currency formatting, which a
        /// plain numeric parse rejects. The value handlers and the entry selection keep it in step
        /// with the field, and clearing resets it to 0.
        /// </summary>
        double dblValor_aux = 0;
        NumberFormatInfo nfi = new CultureInfo("pt-BR", false).NumberFormat;
        /// <summary>
        /// formato_hora begins with a space, so a date written with formato_data plus a time
        /// written with formato_hora gives the same pattern as formato_data_hora.
        /// BtnGravaLancamento_Clicked joins the picked date and the server time this way.
        /// </summary>
        string formato_data_hora = "dd-MM-yyyy HH:mm:ss";
        string formato_data = "dd-MM-yyyy";
        string formato_hora = " HH:mm:ss";
        /// <summary>
        /// Server time with a leading space, set by ObterDataBanco. It stays empty until the first
        /// server call finishes.
        /// </summary>
        string dt_somente_hora = string.Empty;
        string dt_data_registro = string.Empty;
        /// <summary>
        /// Odometer of the entry last loaded by selection. The save handler puts it back into
        /// txOdometro when an odometer is rejected. LimparDadosAbaLancamento empties it.
        /// </summary>
        string str_odometro_memoria = string.Empty;

        #region DADOS RUBRICA
        /// <summary>
        /// Latest rubric list from ConsultarRubrica. Both the rubric list view and the entry picker
        /// are built from it.
        /// </summary>
        List<Rubrica> rubrica;
        Lancamento lancamento_rubrica;
        #endregion

        #region DADOS LANCAMENTO
        /// <summary>
        /// Entries for the administrator, shown newest first by ConsultarLancamentos.
        /// </summary>
        List<Lancamento> lancamento;
        /// <summary>
        /// Rows read by the fuel analysis in CriarGrafico to sum fuel spend, distance and km per
        /// litre.
        /// </summary>
        List<Lancamento> lancamento_km_combustivel;
        /// <summary>
        /// Total rows for the chosen range and vehicle. Their DESCRICAO and TIPO decide which chart
        /// and which total each row feeds.
        /// </summary>
        List<Lancamento_Credito_Debito> lancamento_credito_debito;
        #endregion

        #region VEICULO

        /// <summary>
        /// Overwritten by ConsultarVeiculo and twice by lvLancamento_ItemSelected: first with a
        /// single-vehicle lookup, then with the full list.
        /// </summary>
        public List<VeiculoCL> veiculo;

        #endregion
        #region CONTRATO

        /// <summary>
        /// Rows with ATIVO and INATIVO counts that fill the contract count labels in CriarGrafico.
        /// </summary>
        public List<Contrato_Contar> lstcontrato_contar;

        #endregion
        #region DADOS LANCAMENTO ENVIAR PUSH
        /// <summary>
        /// History for the selected vehicle. Only its last element is read, as the latest recorded
        /// odometer. It starts empty and LimparDadosAbaLancamento empties it again, and while empty
        /// every odometer comparison in the save is skipped.
        /// </summary>
        List<Lancamento_Envio_Push> Lancamento_utimo_odometro = new List<Lancamento_Envio_Push>();
        #endregion

        #region VARIAVEIS FORMULARIO
        /// <summary>
        /// Shared by both tabs. The rubric list selection sets it as the rubric's own ID, and
        /// LimparDados sets it to 0 so the next save adds. The entry picker sets it as the entry's
        /// ID_RUBRICA. Picking in one tab therefore changes the value that the other tab's save or
        /// delete uses.
        /// </summary>
        int intCodigoRubrica;
        /// <summary>
        /// Set by the entry vehicle picker, the chart vehicle picker and entry selection, and
        /// cleared by both clear methods. The entry save writes it as ID_VEICULO, and
        /// BtnProcessar_Clicked refuses to run while it is 0.
        /// </summary>
        int intCodigoVeiculo;
        string strVeiculoDescricao;
        /// <summary>
        /// ID of the entry loaded by selection. It is used only by update and delete.
        /// </summary>
        int intCodLancamento;
        /// <summary>
        /// 1 when the Despesa switch is on, else 0. It is written to RUBRICA_CREDITO_DEBITO and
        /// read back on selection.
        /// </summary>
        int rubrica_credito_debito;
        int rubrica_odometro;
        int rubrica_litragem;

        
        
        /// <summary>
        /// Server date and time. DATA_ATUAL_HORA supplies the time part, and DATA_ATUAL is the day
        /// the save handler compares against. The constructor creates an empty instance, which
        /// ObterDataBanco replaces when its call completes.
        /// </summary>
        DatHoraBD datahorabd;
        DadosVeiculo dadosveiculo;

        string dHoje;
        

        #endregion

        /// <summary>
        /// Builds the service objects, stores the administrator ID, starts the initial loads and
        /// sets the chart date range.
        /// </summary>
        public Financeiro(int _codigoadministrador)
        {
            // Creates the XAML controls, so it must run before any code below that touches pickers
            // or labels.
            InitializeComponent();

            App.BlnConsultarRestricao = false;

            dadosadministrador = new DadosAdministrador();
            dadosLancamento = new DadosLancamento();
            dadosveiculo = new DadosVeiculo();
            datahorabd = new DatHoraBD();
            dadosrubrica = new DadosRubrica();
            dadoscontrato = new DadosContrato();

            intCodigoAdministrador = _codigoadministrador;

            // These four calls are async void and not awaited. Each returns at its first await, so
            // the loads overlap and the constructor goes on before any data arrives.
            ObterDataBanco();
            ConsultarRubrica();
            ConsultarLancamentos();
            ConsultarVeiculo(intCodigoAdministrador);

            // The default range runs from month 2, day 1 of the current year to month 1, day 30 of
            // the next year, both at 23:00.
            pckData_inicial.Date = new DateTime(DateTime.Now.Year, 2, 1, 23, 00, 00);
            pckData_final.Date = new DateTime((DateTime.Now.Year +1), 1, 30, 23, 00, 00);


            // Summary labels stay hidden until a chart run calls MostrarLabel.
            OcultarLabel();
        }
        /// <summary>
        /// Fetches contract counts, per-description totals and fuel rows for the chosen range and
        /// vehicle. It fills the donut chart with debits, one line chart with contract receipts,
        /// debits and future credits, and the other line chart with km per litre points. It also
        /// writes money and percentage labels. Every failure lands in the single catch, which shows
        /// an alert.
        /// </summary>
        private async void CriarGrafico()
        {
            double dblCredto = 0;
            double dblDebito = 0;
            double dblOutroCredito = 0;
            long lngKmPercorrido = 0;
            double dblGastoCombustivel = 0;
            Int64 lngOdometroPrimeiro = 0;
            Int64 lngOdometro_Ultimo = 0;
            double lnhMedValoKM = 0;
            double dblKmLiro = 0;
            double dblKmLiro_mostrar = 0;

            double dblTotalDebitoContrato = 0;
            double dblTotalRecebimentoContrato = 0;
            double dblTotalVencerContrato = 0;
            double dblGeral = 0;
            
            bool blnCompletou = false;
            Int64 lngOdometroCompletou = 0;
            string formato = "dd-MM-yyyy";
            string formato1 = "dd-MM";

            nfi.PercentDecimalDigits = 2; // Caso queira usar apenas 2 digitos

            // Labels are shown before any query runs, so after a failed query they stay visible
            // with whatever text they held before.
            MostrarLabel();

            // Both dates use dd-MM-yyyy. The totals and fuel calls receive them wrapped in single
            // quotes, while the contract count call receives them bare.
            string Data_Ini = pckData_inicial.Date.ToString(formato);
            string Data_Fim = pckData_final.Date.ToString(formato);

            try
            {

                // Supplies a random colour for each chart entry.
                Random random = new Random();

                List<EntryMicro> entries1 = new List<EntryMicro>();
                List<EntryMicro> entries2 = new List<EntryMicro>();
                List<EntryMicro> entries3 = new List<EntryMicro>();

                // Assigning charts built on the new empty lists replaces the previous run's charts
                // at once. The donut and the contract line chart are rebuilt with styling after
                // the loop.
                Grafico2.Chart = new DonutChart { Entries = entries1 };
                Grafico4.Chart = new LineChart { Entries = entries3 };
                Grafico3.Chart = new LineChart { Entries = entries2, LineMode = LineMode.Straight };

                lstcontrato_contar = await dadoscontrato.GetContarContratoAtivoSuspenso(Data_Ini.ToString(), Data_Fim.ToString(), intCodigoAdministrador);



                lancamento_credito_debito = await dadosLancamento.GetTotaisIdUsuarioAdmDataInicioDataFim(intCodigoAdministrador, "'" + Data_Ini + "'", "'" + Data_Fim + "'", intCodigoVeiculo);

                // With no total rows, none of the charts or totals below are filled and the else
                // branch only shows an alert.
                if (lancamento_credito_debito.Count > 0)
                {
                    ///            CRIANDO GRAFICO RECEITA DESPESA

                    

                    foreach (var dados in lancamento_credito_debito)
                    {
                        // These three sums depend only on DESCRICAO, not TIPO. Contract debits add
                        // VALOR_PARCELA, while receipts and other credits add VALOR.
                        if (dados.DESCRICAO == "DEBITOS CONTRATO")
                        {
                            dblTotalDebitoContrato = dblTotalDebitoContrato + dados.VALOR_PARCELA;
                        }
                        if (dados.DESCRICAO == "RECEBIMENTO CONTRATO")
                        {
                            dblTotalRecebimentoContrato = dblTotalRecebimentoContrato + dados.VALOR;
                        }
                        if (dados.DESCRICAO == "OUTROS CREDITOS")
                        {
                            dblOutroCredito = dblOutroCredito + dados.VALOR;
                        }
                        // TIPO 0 rows are credits. Every one adds VALOR to dblCredto, but only
                        // contract descriptions are plotted.
                        if (dados.TIPO == 0)
                        {
                        
                            dblCredto = dblCredto + dados.VALOR;
                            // random.Next(0x1000000) returns 0 to 0xFFFFFF, and X6 pads it to six
                            // hex digits. For example 0x00FF10 becomes "#00FF10", which
                            // SKColor.Parse accepts.
                            string color = string.Format("#{0:X6}", random.Next(0x1000000));
                            string str1valor = string.Empty;

                                // VALOR is plotted when positive, otherwise VALOR_PARCELA. For
                                // example, VALOR 0 with VALOR_PARCELA 350 plots 350.
                                if (dados.VALOR > 0)
                            {
                                str1valor = dados.VALOR.ToString();
                            }
                            else
                            {
                                str1valor = dados.VALOR_PARCELA.ToString();
                            }

                            //GRAFICO DOS RECEBIMENTOS
                            if (dados.DESCRICAO == "RECEBIMENTO CONTRATO")
                            {
                                // Receipts are plotted only when VALOR is positive. The label is
                                // the month, and the value label is the currency amount plus the
                                // year.
                                if(dados.VALOR > 0)
                                {
                                    color = string.Format("#{0:X6}", random.Next(0x1000000));
                                    entries3.Add(new EntryMicro(float.Parse(str1valor))

                                    {
                                        Label = dados.MES.ToString(),
                                        ValueLabel = dados.VALOR.ToString("C") + "  CRÉDITO " + dados.ANO.ToString(),
                                        Color = SKColor.Parse(color)
                                    });
                                }
                                
                            }

                            //GRAFICO DOS FUTUROS
                            string lblIdentifica = string.Empty;
                            // CREDITO CONTRATO rows add their instalment to the to-come total and
                            // get the FUTURO tag.
                            if (dados.DESCRICAO == "CREDITO CONTRATO")
                            {
                                dblTotalVencerContrato = dblTotalVencerContrato + dados.VALOR_PARCELA;
                                lblIdentifica = "  FUTURO";
                            }
                            if(dados.DESCRICAO == "DEBITOS CONTRATO")
                            {    
                                lblIdentifica = "  DÉBITO";
                            }

                            // Contract debits and future credits go onto the same line chart as
                            // receipts, told apart by the tag appended to the value label.
                            if (dados.DESCRICAO == "DEBITOS CONTRATO" || dados.DESCRICAO == "CREDITO CONTRATO")
                            {
                                color = string.Format("#{0:X6}", random.Next(0x1000000));
                                entries3.Add(new EntryMicro(float.Parse(str1valor))
                                {
                                    Label = dados.MES.ToString(),
                                    ValueLabel = dados.VALOR_PARCELA.ToString("C") + lblIdentifica,
                                    Color = SKColor.Parse(color)
                                });
                            }                      
                        }

                        // TIPO 1 rows are debits. Each adds VALOR to dblDebito and becomes a donut
                        // slice labelled by its description.
                        if (dados.TIPO == 1)
                        {
                            
                            dblDebito = dblDebito + dados.VALOR;
                            string color = string.Format("#{0:X6}", random.Next(0x1000000));
                            string str1valor = dados.VALOR.ToString();

                            entries1.Add(new EntryMicro(float.Parse(str1valor))
                            {
                                Label = dados.DESCRICAO,
                                ValueLabel = dados.VALOR.ToString("C"),

                                Color = SKColor.Parse(color)
                            });
                        }

                        // Recomputed on every pass, so after the loop it equals the sum of
                        // contract debits, receipts and to-come credits.
                        dblGeral = dblTotalDebitoContrato + dblTotalRecebimentoContrato + dblTotalVencerContrato;
                    }

                    double dblPertCredito = 0;
                    double dblPercentDebito = 0;
                    double dblPercentVencer = 0;

                    // Each share is its contract total over dblGeral, rounded to two places. With
                    // receipts 600, debits 300 and to-come 100, dblGeral is 1000, giving 60, 30
                    // and 10 %.
                    dblPertCredito = Math.Round((dblTotalRecebimentoContrato / dblGeral) * 100, 2);
                    dblPercentDebito = Math.Round((dblTotalDebitoContrato / dblGeral) * 100, 2);
                    dblPercentVencer = Math.Round((dblTotalVencerContrato / dblGeral) * 100, 2);

                    TxPercentRebido.Text = dblPertCredito.ToString() + " %";
                    TxPerentDevedor.Text = dblPercentDebito.ToString() + " %";
                    TxPercentAVencer.Text = dblPercentVencer.ToString() + " %";

                    TxValRebido.Text = dblTotalRecebimentoContrato.ToString("C");
                    TxValDevedor.Text = dblTotalDebitoContrato.ToString("C");
                    TxValAVencer.Text = dblTotalVencerContrato.ToString("C");

                    TxTotalEmContrato.Text = dblGeral.ToString("C");

                    // Each row overwrites a label. A row with ATIVO above 0 sets the active count;
                    // any other row sets the suspended count from INATIVO.
                    foreach (var dadoscontar in lstcontrato_contar)
                    {
                        if (dadoscontar.ATIVO > 0)
                        {
                            TxTotaContratoAtivo.Text = dadoscontar.ATIVO.ToString();
                        }
                        else
                        {
                            TxTotaContratoSusp.Text = dadoscontar.INATIVO.ToString();
                        }
                    }

                    // The receipt and contract line chart is rebuilt with square points, straight
                    // lines and larger labels.
                    Grafico4.Chart = new LineChart { Entries = entries3, PointMode = PointMode.Square, LineMode = LineMode.Straight, LabelTextSize = 30 };

                    Grafico2.Chart = new DonutChart { Entries = entries1 };
                    Grafico2.Chart.LabelTextSize = 25;
                    
                    // Net total is credits minus debits, for example 1500 - 400 = 1100.
                    TxTotalLiquido.Text = (dblCredto - dblDebito).ToString("C");

                    /////        ANALISE DE CONSUMO DE COMBUSTIVEL
                    lancamento_km_combustivel = await dadosLancamento.GetLancamentoTodosIdUsuarioAdmDataInicioDataFim(intCodigoAdministrador, 1, "'" + Data_Ini + "'", "'" + Data_Fim + "'", intCodigoVeiculo);

                    // The fuel analysis runs only inside the branch that found total rows. Its own
                    // query uses the same range and vehicle with a fixed argument of 1.
                    if (lancamento_km_combustivel.Count > 0)
                    {
                        foreach (var dados in lancamento_km_combustivel)
                        {
                            // Every row's value counts as fuel spend.
                            dblGastoCombustivel = dblGastoCombustivel + dados.LANCAMENTO_VALOR;
                            // The first row with a nonzero odometer becomes the starting reading.
                            // Each later row overwrites the last reading.
                            if (lngOdometroPrimeiro == 0)
                            {
                                lngOdometroPrimeiro = dados.LANCAMENTO_ODOMETRO;
                            }
                            else
                            {
                                lngOdometro_Ultimo = dados.LANCAMENTO_ODOMETRO;
                            }

                            // Consecutive rows with LANCAMENTO_COMPLETOU 1 form a chain. The first
                            // sets the reference reading, and each next one divides the reference
                            // minus its own odometer by its litres. For example, reference 12000,
                            // row odometer 11500 and 50 litres give 10.00. The reference then
                            // moves to 11500.
                            if (dados.LANCAMENTO_COMPLETOU == 1)
                            {
                                if (blnCompletou == false)
                                {
                                    blnCompletou = true;
                                    lngOdometroCompletou = dados.LANCAMENTO_ODOMETRO;
                                }
                                else
                                {
                                    // CALCULO KM/LITRO
                                    dblKmLiro = (lngOdometroCompletou - dados.LANCAMENTO_ODOMETRO) / dados.LANCAMENTO_LITROS;

                                    // Only the first value computed in the run is kept for
                                    // lblKmLitro; later values only become chart points.
                                    if (dblKmLiro_mostrar == 0)
                                    {
                                        dblKmLiro_mostrar = dblKmLiro;
                                    }

                                    lngOdometroCompletou = dados.LANCAMENTO_ODOMETRO;

                                    string color = string.Format("#{0:X6}", random.Next(0x1000000));
                                    string str1valor = dblKmLiro.ToString("N2");

                                    entries2.Add(new EntryMicro(float.Parse(str1valor))
                                    {
                                        Label = Convert.ToDateTime(dados.LANCAMENTO_DATA).ToString(formato1),
                                        ValueLabel = dblKmLiro.ToString("N2"),
                                        Color = SKColor.Parse(color)
                                    });
                                }
                            }
                            else
                            {
                                // A row without COMPLETOU 1 breaks the chain, so the next
                                // COMPLETOU row only sets a new reference.
                                blnCompletou = false;
                                lngOdometroCompletou = 0;
                            }
                        }
                    }

                    // Distance is the first nonzero odometer minus the last one read, e.g. 12000 -
                    // 10000 = 2000 km. With a single row, the last odometer stays 0 and the
                    // distance is 0.
                    lngKmPercorrido = lngOdometro_Ultimo > 0 ? lngOdometroPrimeiro - lngOdometro_Ultimo : 0;

                    // Spend per km is computed only when both are positive, for example 400 over
                    // 2000 km gives 0.20. Otherwise it stays 0.
                    if (dblGastoCombustivel > 0 && lngKmPercorrido > 0)
                    {
                        lnhMedValoKM = dblGastoCombustivel / lngKmPercorrido;
                    }

                        // Contract credits are all credits minus other credits, for example 1500 -
                        // 200 = 1300.
                        TxTotalCreditoContrato.Text = (dblCredto - dblOutroCredito).ToString("C");
                        TxTotalOutroCredito.Text = dblOutroCredito.ToString("C");
                        TxTotaCredito.Text = dblCredto.ToString("C");
                        TxTotalDebito.Text = dblDebito.ToString("C");
                    TxTotalCombustivel.Text = dblGastoCombustivel.ToString("C");

                        TxTotalKm.Text = lngKmPercorrido.ToString();
                        TxMedia.Text = lnhMedValoKM.ToString("C");

                    // The km per litre chart is rebuilt with styling only when there are at least
                    // two points.
                    if (entries2.Count > 1)
                    {
                        Grafico3.Chart = new LineChart { Entries = entries2, LineMode = LineMode.Straight };
                        Grafico3.Chart.LabelTextSize = 20;
                    }

                        // Shows the first km per litre value found, or 0,00 style text when no
                        // chain produced one.
                        lblKmLitro.Text = "Km/L - Km/M³      = " + dblKmLiro_mostrar.ToString("N2");
                }
                else
                {
                    await DisplayAlert("ATENÇÃO", "Não existem lançamentos para os dados informados.", "Continuar"); 
                }
            }
            catch
            {
                await DisplayAlert("ATENÇÃO", "Não foi possível montar os gráficos. Processe novamente.", "Continuar");
            }
        }

        /// <summary>
        /// Loads the server date and time into datahorabd and derives the full date string and the
        /// time-only string. Errors are swallowed, so the fields keep their previous values.
        /// </summary>
        private async void ObterDataBanco()
        {
            try
            {
                datahorabd = await dadosadministrador.GetDataHoraBdAsync();
                dHoje = DateTime.Parse(datahorabd.DATA_ATUAL_HORA).ToString();
                dt_somente_hora = DateTime.Parse(datahorabd.DATA_ATUAL_HORA).ToString(formato_hora);

            }
            catch
            {

            }
           
        }

        /// <summary>
        /// Cuts the description to 40 characters. Setting Text raises this handler again with 40
        /// characters, which then passes. A null new value throws inside the try and is ignored.
        /// </summary>
        private void txDescricao_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 40)
                {
                    txDescricao.Text = txDescricao.Text.Remove(40);
                }
            }
            catch
            {

            }
           
        }

        /// <summary>
        /// On means Despesa in red, off means Receita in green. The label text also tells
        /// ValidarRubrica that a type was chosen, since any toggle replaces "Tipo".
        /// </summary>
        void OnOffDespesaReceita(object sender, ToggledEventArgs e)
        {
            bool switchOnOff = e.Value;
            if (switchOnOff)
            {
                lblDespesaReceita.Text = "Despesa";
                lblDespesaReceita.TextColor = Color.Red;
            }
            else
            {
                lblDespesaReceita.Text = "Receita";
                lblDespesaReceita.TextColor = Color.Green;
            }
        }

        /// <summary>
        /// The repeat inputs are enabled only while repeat is on. Turning it off empties them, so
        /// the save stores 0 km and 0 days.
        /// </summary>
        void OnOffRepetir(object sender, ToggledEventArgs e)
        {
            bool switchOnOff = e.Value;
            if (switchOnOff)
            {
                lblKM.IsEnabled = true;
                lblDias.IsEnabled = true;
                txKM.IsEnabled = true;
                txDias.IsEnabled = true;
            }
            else
            {
                lblKM.IsEnabled = false;
                lblDias.IsEnabled = false;
                txKM.IsEnabled = false;
                txDias.IsEnabled = false;

                txKM.Text = string.Empty;
                txDias.Text = string.Empty;
            }
        }
        void OnOffOdometroSimNao(object sender, ToggledEventArgs e)
        {
            bool switchOnOff = e.Value;
            if (switchOnOff)
            {
            }
            else
            {
            }
        }
        void OnOffLitragemSimNao(object sender, ToggledEventArgs e)
        {
            bool switchOnOff = e.Value;
            if (switchOnOff)
            {
            }
            else
            {
            }
        }
        /// <summary>
        /// Acts on the entry tab: clears the entry form, reloads entries and switches to the third
        /// tab.
        /// </summary>
        private void BtnCancelarRubrica_Clicked(object sender, EventArgs e)
        {
            LimparDadosAbaLancamento();
            ConsultarLancamentos();
            this.SelectedItem = Children[2];
            BtnCancelarRubrica.IsVisible = false;
            BtnExcluirLancamento.IsEnabled = false;
        }
        /// <summary>
        /// Resets the rubric form to add mode, hides this button, disables delete and switches to
        /// the third tab.
        /// </summary>
        private void BtnCancela_Clicked(object sender, EventArgs e)
        {
            LimparDados();
            BtnCancela.IsVisible = false;
            
            BtnExcluirRubrica.IsEnabled = false;
            this.SelectedItem = Children[2];
        }

        /// <summary>
        /// Deletes the rubric in intCodigoRubrica only when no entry references it and the user
        /// confirms.
        /// </summary>
        private async void BtnRemoverRubrica_Clicked(object sender, EventArgs e)
        {
            try
            {
                lancamento_rubrica = await dadosLancamento.GetLancamentoIdRubrica(intCodigoRubrica);

                // A positive ID_RUBRICA in the returned entry means some entry already uses this
                // rubric, so deletion is refused.
                if (lancamento_rubrica.ID_RUBRICA > 0)
                {
                    await DisplayAlert("NÃO AUTORIZADO", "Este tipo de lançamento já foi utilizado.", "Continuar");
                }
                else
                {
                    bool resp = await DisplayAlert("Confirmação", "Confirma a exclusão da rubrica?", "Sim", "Não");

                    if (resp)
                    {
                        Rubrica apagarRubrica = new Rubrica
                        {
                            ID_RUBRICA = intCodigoRubrica
                        };

                        await dadosrubrica.DeletarRubricaAsync(apagarRubrica);
                        BtnCancela.IsVisible = false;


                        await DisplayAlert("Rubrica", "Dados excluídos.", "Continuar");

                    }

                }

                // Runs after the refusal, the confirmed delete and the declined prompt alike, so
                // the form always returns to add mode with a fresh list.
                BtnExcluirRubrica.IsEnabled = false;
                ConsultarRubrica();
                LimparDados();
                BtnCancela.IsVisible = false;
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Erro no exclusão da rubrica. Por favor, faça novamente.", "Continuar");
            }
        }

        /// <summary>
        /// Validates the form, asks for confirmation, maps the three switches to 0/1 flags and adds
        /// or updates the rubric depending on blnAlterar.
        /// </summary>
        private async void BtnGravarRubrica_Clicked(object sender, EventArgs e)
        {
            try
            {
                // On failure the alert shows texto_erro and focus returns to the description.
                if(ValidarRubrica() == false)
                {
                    await DisplayAlert("Atenção", texto_erro, "Continuar");
                    BtnGravaRubrica.IsEnabled = true;
                    txDescricao.Focus();                    
                    return;
                }

                bool resp = await DisplayAlert("Confirmação", "Confirma a gravação da rubrica?", "Sim", "Não");

                if (resp)
                {
                    if (swDespesaReceita.IsToggled == true)
                    {
                        rubrica_credito_debito = 1;
                    }
                    else
                    {
                        rubrica_credito_debito = 0;
                    }

                    if (swOdometroSimNao.IsToggled == true)
                    {
                        rubrica_odometro = 1;
                    }
                    else
                    {
                        rubrica_odometro = 0;
                    }

                    if (swLitragemSimNao.IsToggled == true)
                    {
                        rubrica_litragem = 1;
                    }
                    else
                    {
                        rubrica_litragem = 0;
                    }

                    

                    // ID_RUBRICA is 0 for a new rubric and the selected ID in update mode. The
                    // description is trimmed and upper-cased, so " gas " is saved as "GAS".
                    Rubrica novoRubrica = new Rubrica
                    {
                        ID_RUBRICA = intCodigoRubrica,
                        ID_USUARIO_ADMINISTRADOR = intCodigoAdministrador,
                        RUBRICA_DESCRICAO = txDescricao.Text.Trim().ToUpper(),
                        RUBRICA_CREDITO_DEBITO = rubrica_credito_debito,
                        RUBRICA_ODOMETRO = rubrica_odometro,
                        RUBRICA_LITRAGEM = rubrica_litragem,                        

                    };

                    if (blnAlterar == false)
                    {
                        await dadosrubrica.AddRubricaAsync(novoRubrica);
                    }
                    else
                    {
                        await dadosrubrica.UpdateRubricaAsync(novoRubrica);
                    }

                    BtnExcluirRubrica.IsEnabled = false;
                    ConsultarRubrica();
                    LimparDados();
                    BtnCancela.IsVisible = false;
                }

                // Clears again even when the user declines, which also leaves update mode.
                LimparDados();
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Erro no gravação. Por favor, faça novamente.", "Continuar");
            }
        }

        private void lstVeiculo_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as VeiculoCL;
            if (item == null)
                return;
        }
        /// <summary>
        /// Copies the tapped entry into the entry form, selects its rubric and vehicle in the
        /// pickers, switches to update mode and moves to the second tab.
        /// </summary>
        private async void lvLancamento_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                BtnCancelarRubrica.IsVisible = true;
                var lancamento = e.SelectedItem as Lancamento;
                if (lancamento == null)
                    return;

                // Each SelectedIndex assignment raises lstLancamento_SelectedIndexChanged, which
                // updates field visibility and intCodigoRubrica. The loop stops on the matching
                // description; without a match it ends on the last item.
                for (int i = 0; i < lstLancamento.Items.Count; i++)
                {
                    lstLancamento.SelectedIndex = i;
                    if (lstLancamento.Items[i].ToString() == lancamento.RUBRICA_DESCRICAO)
                    {
                        break;
                    }
                }

                intCodLancamento = lancamento.ID_LANCAMENTO;
                intCodigoVeiculo = lancamento.ID_VEICULO;

                // An entry with no vehicle clears the picker selection, and no vehicle is then
                // matched in the picker below.
                if (intCodigoVeiculo > 0)
                {
                    // The vehicle is looked up by ID only to read its description, which is then
                    // matched against the picker items below.
                    veiculo = await dadosveiculo.GetVeiculoAsync(intCodigoVeiculo, intCodigoAdministrador);
                    strVeiculoDescricao = veiculo[0].TX_VEICULO;
                }
                else
                {
                    strVeiculoDescricao = string.Empty;
                    lstVeiculo.SelectedIndex = -1;
                }

                // Reloads the full vehicle list, the same call ConsultarVeiculo uses to fill the
                // pickers. Each SelectedIndex assignment in the loop raises
                // lstVeiculo_SelectedIndexChanged for that vehicle.
                veiculo = await dadosveiculo.GetVeiculoAsync(0, intCodigoAdministrador);
                for (int i = 0; intCodigoVeiculo > 0 && i < lstVeiculo.Items.Count; i++)
                {
                    lstVeiculo.SelectedIndex = i;
                    if (lstVeiculo.Items[i].ToString() == strVeiculoDescricao)
                    {
                        break;
                    }
                }
                dt_data_registro = Convert.ToDateTime(lancamento.LANCAMENTO_DATA).ToString(formato_data_hora);
                // The picker shows the stored date. On save, the time part is rebuilt from the
                // server clock or dropped, depending on whether that date is today.
                pckData.Date = Convert.ToDateTime(lancamento.LANCAMENTO_DATA);
                // dblValor_aux must carry the stored value, because the text field receives a
                // currency-formatted copy that is not parsed back on save.
                dblValor_aux = lancamento.LANCAMENTO_VALOR;
                txValor.Text = string.Format("{0}", lancamento.LANCAMENTO_VALOR.ToString("C"));
                txOdometro.Text = lancamento.LANCAMENTO_ODOMETRO.ToString();
                // Remembered so a rejected odometer edit can restore it.
                str_odometro_memoria=lancamento.LANCAMENTO_ODOMETRO.ToString();


                // Any positive stored flag turns its switch on.
                if (lancamento.LANCAMENTO_COMPLETOU > 0)
                {
                    swcompletou.IsToggled = true;
                }
                else
                {
                    swcompletou.IsToggled = false;
                }

                txqtdlt.Text = lancamento.LANCAMENTO_LITROS.ToString();
                txValLt.Text = lancamento.LANCAMENTO_VALOR_LITRO.ToString();

                if (lancamento.LANCAMENTO_REPETIR > 0)
                {
                    swRepetir.IsToggled = true;
                }
                else
                {
                    swRepetir.IsToggled = false;
                }

                if (lancamento.LANCAMENO_REPETIR_KM > 0)
                {
                    txKM.Text = lancamento.LANCAMENO_REPETIR_KM.ToString();
                }
                else
                {
                    txKM.Text = string.Empty;
                }

                if (lancamento.LANCAMENO_REPETIR_DIA > 0)
                {
                    txDias.Text = lancamento.LANCAMENO_REPETIR_DIA.ToString();
                }
                else
                {
                    txDias.Text = string.Empty;
                }

                // Enables save and delete and marks update mode, so the next save updates
                // intCodLancamento.
                BtnGravaLancamento.IsEnabled = true;
                BtnExcluirLancamento.IsEnabled = true;
                blnAlterar_Lancamento = true;
                // The page ends on the second tab, which holds the entry form.
                this.SelectedItem = Children[2];
                this.SelectedItem = Children[1];
                // Clearing the highlight lets the same row be tapped again. The resulting null
                // selection returns early above.
                lvLancamento.SelectedItem = null;
            }
            catch
            {
                await DisplayAlert("Atenção", "Ocorreu um problema ao selecionar as informações.", "Continuar");
            }
        }

        /// <summary>
        /// Loads the tapped rubric into the rubric form and switches it to update mode.
        /// </summary>
        private void lvRubrica_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var rubrica = e.SelectedItem as Rubrica;
            if (rubrica == null)
                return;

            intCodigoRubrica = rubrica.ID_RUBRICA;
            txDescricao.Text = rubrica.RUBRICA_DESCRICAO;
            rubrica_credito_debito = rubrica.RUBRICA_CREDITO_DEBITO;
            rubrica_odometro = rubrica.RUBRICA_ODOMETRO;
            rubrica_litragem = rubrica.RUBRICA_LITRAGEM;

            // Toggling the switch also raises OnOffDespesaReceita, which sets the same label text
            // and colour.
            if (rubrica_credito_debito == 1)
            {
                lblDespesaReceita.Text = "Despesa";
                lblDespesaReceita.TextColor = Color.Red;
                swDespesaReceita.IsToggled = true;
            }
            else
            {
                lblDespesaReceita.Text = "Receita";
                lblDespesaReceita.TextColor = Color.Green;
                swDespesaReceita.IsToggled = false;
            }


            if (rubrica_odometro == 0)
            {
                swOdometroSimNao.IsToggled = false;
            }
            else
            {
                swOdometroSimNao.IsToggled = true;
            }

            if (rubrica_litragem == 0)
            {
                swLitragemSimNao.IsToggled = false;
            }
            else
            {
                swLitragemSimNao.IsToggled = true;
            }

            // Clearing the highlight allows the same rubric to be picked again. The null event it
            // raises returns at the null check.
            lvRubrica.SelectedItem = null;
            BtnExcluirRubrica.IsEnabled = true;
            BtnCancela.IsVisible = true;
            // Update mode: the next rubric save calls UpdateRubricaAsync with intCodigoRubrica.
            blnAlterar = true;
        }

        /// <summary>
        /// Fills the rubric list view and the entry rubric picker with the same rubrics sorted by
        /// description, each with its own list copy.
        /// </summary>
        private async void ConsultarRubrica()
        {
            try
            {
                rubrica = await dadosrubrica.GetRubricaIdAdministrador(intCodigoAdministrador);
                lvRubrica.ItemsSource = rubrica.OrderBy(item => item.RUBRICA_DESCRICAO).ToList();
                lstLancamento.ItemsSource = rubrica.OrderBy(item => item.RUBRICA_DESCRICAO).ToList();

            }
            catch
            {
                await DisplayAlert("Atenção", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
            }
        }

        /// <summary>
        /// Loads every entry for the administrator, with 0 as the second argument, and shows them
        /// newest first. An empty result clears the list view.
        /// </summary>
        private async void ConsultarLancamentos()
        {
            try
            {
                lancamento = await dadosLancamento.GetLancamentoUsuarioAdm(intCodigoAdministrador, 0);

                if (lancamento.Count > 0)
                {
                    // Dates are stored as text, so they are parsed with Convert.ToDateTime before
                    // sorting.
                    lvLancamento.ItemsSource = lancamento.OrderByDescending(item => Convert.ToDateTime(item.LANCAMENTO_DATA)).ToList();
                }
                else
                {
                    lvLancamento.ItemsSource = null;
                }

            }
            catch
            {
                await DisplayAlert("Atenção", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
            }
        }

        /// <summary>
        /// Fills both vehicle pickers, the entry one and the chart one, with the vehicles sorted by
        /// TX_VEICULO.
        /// </summary>
        private async void ConsultarVeiculo(int id_usuario_administrador)
        {
            try
            {
                veiculo = await dadosveiculo.GetVeiculoAsync(0, id_usuario_administrador);
                lstVeiculo.ItemsSource = veiculo.OrderBy(item => item.TX_VEICULO).ToList();
                lstVeiculoGrafico.ItemsSource = veiculo.OrderBy(item => item.TX_VEICULO).ToList();

            }
            catch
            {
                await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
            }
        }

        /// <summary>
        /// Returns the rubric form to add mode: ID 0, empty description, switches off and the label
        /// back to "Tipo", which ValidarRubrica treats as no type chosen.
        /// </summary>
        private void LimparDados()
        {
            intCodigoRubrica = 0;
            intCodigoVeiculo = 0;
            txDescricao.Text = string.Empty;
            swOdometroSimNao.IsToggled = false;
            swOdometroSimNao.IsToggled = false;
            swDespesaReceita.IsToggled = false;
            swLitragemSimNao.IsToggled = false;
            lblDespesaReceita.Text = "Tipo";
            lblDespesaReceita.TextColor = Color.Black;
            blnAlterar = false;
            txDescricao.Focus();
        }

        

        /// <summary>
        /// Returns the entry form to insert mode and empties every input and the odometer history.
        /// </summary>
        private void LimparDadosAbaLancamento()
        {
            lstLancamento.SelectedItem = -1;
            lstVeiculo.SelectedItem = -1;
            intCodigoVeiculo = 0;
            // With the history empty, the odometer checks in the save are skipped until a vehicle
            // is picked again.
            Lancamento_utimo_odometro.Clear();

            swDespesaReceita.IsToggled = false;
            swOdometroSimNao.IsToggled = false;
            swLitragemSimNao.IsToggled = false;
            swcompletou.IsToggled = false;
            lvRubrica.SelectedItem = null;

            txValor.Text = string.Empty;
            txOdometro.Text = string.Empty;
            str_odometro_memoria= string.Empty;
            swRepetir.IsToggled = false;
            txKM.Text = string.Empty;
            txDias.Text = string.Empty;
            txqtdlt.Text = string.Empty;
            txValLt.Text = string.Empty;
            // Insert mode and a zero value, so the next save adds a new entry.
            blnAlterar_Lancamento = false;
            dblValor_aux = 0;
        }
        /// <summary>
        /// On a vehicle pick, stores its ID and loads its history. In insert mode it prefills the
        /// odometer with the latest recorded reading. Errors are ignored.
        /// </summary>
        private async void lstVeiculo_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
               if (lstVeiculo.SelectedIndex >= 0)
               {
                        VeiculoCL veiculo = (VeiculoCL)lstVeiculo.SelectedItem;
                        intCodigoVeiculo = veiculo.ID_VEICULO;

                        Lancamento_utimo_odometro = await dadosLancamento.GetLancamentoEnviarPush(intCodigoAdministrador, false, intCodigoVeiculo);

                        // The prefill happens only when the history is non-empty and the form is
                        // not editing an existing entry.
                        if (Lancamento_utimo_odometro.Count > 0 && blnAlterar_Lancamento == false)
                        {                        
                            txOdometro.Text = Lancamento_utimo_odometro[Lancamento_utimo_odometro.Count - 1].LANCAMENTO_ODOMETRO.ToString();

                            // A long Android toast reminds the user to change the prefilled
                            // reading. It is shown only when the odometer field is visible for the
                            // chosen rubric.
                            if (txOdometro.IsVisible == true)
                            {
                                Android.Widget.Toast.MakeText(Android.App.Application.Context, "ÚLTIMO ODÔMETRO REGISTRADO CARREGADO. ALTERE-O ANTES DE GRAVAR.", Android.Widget.ToastLength.Long).Show();
                            }
                        }
                    }

            }
            catch
            {

            }
                
        }

        /// <summary>
        /// Writes the same intCodigoVeiculo field as the entry picker, so choosing a chart vehicle
        /// also changes the vehicle an entry save would use.
        /// </summary>
        private async void lstVeiculo_grafico_SelectedIndexChanged(object sender, EventArgs e)
        {

            if (lstVeiculoGrafico.SelectedIndex >= 0)
            {
                VeiculoCL veiculo = (VeiculoCL)lstVeiculoGrafico.SelectedItem;
                intCodigoVeiculo = veiculo.ID_VEICULO;
            }



        }

        /// <summary>
        /// Shows or hides the odometer and litre inputs from the chosen rubric's flags, and stores
        /// its ID for the entry save.
        /// </summary>
        private void lstLancamento_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstLancamento.SelectedIndex >= 0)
            {
                
                Rubrica rubrica = (Rubrica)lstLancamento.SelectedItem;
                intCodigoRubrica = rubrica.ID_RUBRICA;

                // Odometer visibility matters elsewhere: ValidarDadosDigitados and the save's
                // odometer checks run only while the field is visible.
                if (rubrica.RUBRICA_ODOMETRO == 0)
                {
                    txOdometro.IsVisible = false;
                    lblOdometro.IsVisible = false;
                }
                else
                {
                    txOdometro.IsVisible = true;
                    lblOdometro.IsVisible = true;
                }

                // Hiding the litre inputs also empties the quantity and turns completou off, so a
                // non-litre entry saves 0 litres and no full tank.
                if (rubrica.RUBRICA_LITRAGEM == 0)
                {
                    swcompletou.IsVisible = false;
                    txqtdlt.IsVisible = false;
                    txqtdlt.Text = string.Empty;
                    txValLt.IsVisible = false;
                    lbLCompletou.IsVisible = false;
                    lblLT.IsVisible = false;
                    lblKmlit.IsVisible = false;
                    swcompletou.IsToggled = false;
                }
                else
                {
                    swcompletou.IsVisible = true;
                    txqtdlt.IsVisible = true;
                    txValLt.IsVisible = true;
                    lbLCompletou.IsVisible = true;
                    lblLT.IsVisible = true;
                    lblKmlit.IsVisible = true;
                }
            }
        }
        void OnDateSelected(object sender, DateChangedEventArgs e)
        {
            try
            {


            }
            catch
            {

            }
        }
        void OnDateSelected_inicio(object sender, DateChangedEventArgs e)
        {
            try
            {
                
            }
            catch
            {

            }
        }
        void OnDateSelected_fim(object sender, DateChangedEventArgs e)
        {
            try
            {
                
            }
            catch
            {

            }
        }

        /// <summary>
        /// Limits repeat km to 7 digits. Setting Text re-raises the handler, which then passes.
        /// </summary>
        private void txKM_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 7)
                {
                    txKM.Text = txKM.Text.Remove(7);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Limits repeat days to 4 digits, so the value always fits the Convert.ToInt16 in the
        /// save, whose maximum is 32767.
        /// </summary>
        private void txDias_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 4)
                {
                    txDias.Text = txDias.Text.Remove(4);
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Removes characters outside the allowed set, reverts a second comma, and when a litre
        /// quantity is present refreshes dblValor_aux and the price per litre.
        /// </summary>
        private void txValor_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string strValor = "0123456789,R$";
                for (int i = 0; i < e.NewTextValue.Length; i++)
                {
                    if (!strValor.Contains(e.NewTextValue.Substring(i, 1)))
                    {
                        // Setting Text re-raises this handler on the shortened text, which is
                        // scanned again.
                        txValor.Text = txValor.Text.Remove(i, 1);
                    }
                    // More than one comma restores the previous text, for example "12,5," reverts
                    // to "12,5".
                    if (txValor.Text.Count(f => f == ',') > 1)
                    {
                        txValor.Text = e.OldTextValue;
                    }
                }

                // Runs only when a whole-number quantity above 0 is present and the value parses
                // above 0.
                if(string.IsNullOrEmpty(txqtdlt.Text) == false)
                {
                    if(Convert.ToInt32(txqtdlt.Text)>0)
                    {
                        string str_qtd_lt = txqtdlt.Text;

                        if (Convert.ToDouble(txValor.Text) > 0)
                        {
                            dblValor_aux = Convert.ToDouble(txValor.Text);

                            // Adding and then trimming a space changes txqtdlt.Text twice. This
                            // reruns txqtdlt_OnTextChanged, which recomputes the price per litre
                            // from the new dblValor_aux.
                            txqtdlt.Text = str_qtd_lt + " ";
                            txqtdlt.Text = txqtdlt.Text.Trim();
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// On leaving the field, the typed number is stored in dblValor_aux and shown as currency,
        /// for example "150,5" becomes 150.5 in currency format. Unparsable text is left as typed.
        /// </summary>
        private void txtValor_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                dblValor_aux = Convert.ToDouble(txValor.Text);
                txValor.Text = string.Format("{0}", dblValor_aux.ToString("C"));

            }
            catch
            {

            }
        }

        /// <summary>
        /// On entering the field, selects its text. A positive value is replaced by dblValor_aux in
        /// plain two-decimal format; otherwise the field is emptied.
        /// </summary>
        private void txValor_OnFocus(object sender, FocusEventArgs e)
        {
            try
            {
                if (txValor.Text.Length > 0)
                {
                    txValor.CursorPosition = 0;
                    txValor.SelectionLength = txValor.Text.Length;
                }
                if (Convert.ToDouble(txValor.Text) > 0)
                {
                    txValor.Text = string.Format("{0}", dblValor_aux.ToString("F"));
                    dblValor_aux = Convert.ToDouble(txValor.Text);
                }
                else
                {
                    txValor.Text = string.Empty;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Limits the odometer to 9 digits, up to 999999999, well inside Int64.
        /// </summary>
        private void txOdometro_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 9)
                {
                    txOdometro.Text = txOdometro.Text.Remove(9);
                }
            }
            catch
            {

            }
        }
        private void OnOffCompletou(object sender, ToggledEventArgs e)
        {
            try
            {
                bool switchOnOff = e.Value;
            if (switchOnOff)
            {
            }
            else
            {
            }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Caps the quantity at 7 characters, filters it like the value field, and writes
        /// dblValor_aux divided by the quantity into the price per litre.
        /// </summary>
        private void txqtdlt_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The cut re-raises this handler on the shorter text, which does the filtering, so
                // this call returns at once.
                if(e.NewTextValue.Length>7)
                {
                    txqtdlt.Text = txqtdlt.Text.Remove(7);
                    return;
                }

                string strValor = "0123456789,R$";
                for (int i = 0; i < e.NewTextValue.Length; i++)
                {
                    if (!strValor.Contains(e.NewTextValue.Substring(i, 1)))
                    {
                        txqtdlt.Text = txqtdlt.Text.Remove(i, 1);
                    }
                    if (txqtdlt.Text.Count(f => f == ',') > 1)
                    {
                        txqtdlt.Text = e.OldTextValue;
                    }
                }

                if (txqtdlt.Text != string.Empty)
                {
                    if (Convert.ToDouble(txqtdlt.Text) > 0)
                    {
                        // Price per litre is rounded to three places, for example 250 / 40 = 6.25
                        // and 100 / 3 = 33.333. A zero or empty quantity empties the price.
                        double dblDividir = Math.Round(dblValor_aux / Convert.ToDouble(txqtdlt.Text), 3);
                        txValLt.Text = dblDividir.ToString();
                    }
                    else
                    {
                        txValLt.Text = string.Empty;
                    }
                }
                else
                {
                    txValLt.Text = string.Empty;
                }
            }
            catch
            {

            }

        }
        /// <summary>
        /// Filters the price per litre with the same allowed characters and the single-comma rule
        /// as the value field.
        /// </summary>
        private void txValLt_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string strValor = "0123456789,R$";
                for (int i = 0; i < e.NewTextValue.Length; i++)
                {
                    if (!strValor.Contains(e.NewTextValue.Substring(i, 1)))
                    {
                        txValLt.Text = txValLt.Text.Remove(i, 1);
                    }
                    if (txValLt.Text.Count(f => f == ',') > 1)
                    {
                        txValLt.Text = e.OldTextValue;
                    }
                }
            }
            catch
            {

            }
           

        }

        /// <summary>
        /// Requires a chart vehicle and an initial date not after the final date before building
        /// the charts.
        /// </summary>
        private async void BtnProcessar_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (intCodigoVeiculo == 0)
                {
                    await DisplayAlert("Atenção", "Escolha o veículo para a apuração dos dados.", "Retornar");
                    return;
                }

                if (pckData_inicial.Date > pckData_final.Date)
                {
                    await DisplayAlert("Atenção", "Data inicial não deve ser maior que data final.", "Retornar");
                    return;
                }
                // CriarGrafico is async void, so this returns at once and its errors are handled
                // inside it.
                CriarGrafico();
            }
            catch
            {

            }
           
        }

        /// <summary>
        /// Maps the switches and numeric inputs, applies the odometer rules, confirms, validates,
        /// builds the entry date, then adds or updates and resets the form.
        /// </summary>
        private async void BtnGravaLancamento_Clicked(object sender, EventArgs e)
        {
            try
            {
                int intRepetir;
                int intCompletou;

                if (swRepetir.IsToggled == true)
                {
                    intRepetir = 1;
                }
                else
                {
                    intRepetir = 0;
                }

                if (swcompletou.IsToggled == true)
                {
                    intCompletou = 1;

                }
                else
                {
                    intCompletou = 0;
                }

                string dt_data_com_hora = string.Empty;
                                

                BtnCancelarRubrica.IsVisible = false;

                long intkm;
                int intdias;

                // Empty repeat inputs are stored as 0.
                if (txKM.Text != string.Empty)
                {
                    intkm = Convert.ToInt64(txKM.Text);
                }
                else
                {
                    intkm = 0;
                }

                if (txDias.Text != string.Empty)
                {
                    intdias = Convert.ToInt16(txDias.Text);
                }
                else
                {
                    intdias = 0;
                }

                // The order of these two defaults matters. Setting the quantity to "0" raises
                // txqtdlt_OnTextChanged, which empties the price per litre, and the next check
                // then sets that price to "0".
                if (txqtdlt.Text == string.Empty)
                {
                    txqtdlt.Text = "0";
                }

                if (txValLt.Text == string.Empty)
                {
                    txValLt.Text = "0";
                }
                // Not awaited, so the time and date used below come from whichever ObterDataBanco
                // call last completed.
                ObterDataBanco();
                //VALIDA ODOMETRO NO INSERT. POIS SE E NO UPDATE O MESMO DEVE SER ALTERADO SE FOR DIGITADO CORRETO
                // SE FOR UPDATE NÃO PEGO ESSE CÓDIGO.

                if (txOdometro.IsVisible == true && blnAlterar_Lancamento == false)
                {
                    // Insert-mode checks against the latest recorded reading. Equal is refused.
                    // Lower is accepted only if the user confirms the odometer rolled over;
                    // otherwise the field is restored and the save stops.
                    if (Lancamento_utimo_odometro.Count > 0)
                    {                        
                        long intodometro_digitado = Convert.ToInt64(txOdometro.Text);
                        long intcomparar = Convert.ToInt64(Lancamento_utimo_odometro[Lancamento_utimo_odometro.Count - 1].LANCAMENTO_ODOMETRO);

                            if (intodometro_digitado == intcomparar)
                        {
                            if (txOdometro.IsVisible == true)
                            {
                                await DisplayAlert("Odômetro já registrado", "Ajuste o número do odômetro.", "Ajustar");
                                txOdometro.Focus();
                                return;
                            }
                        }

                        if (intodometro_digitado < intcomparar)
                        {
                            if (txOdometro.IsVisible == true)
                            {  
                                bool resposta= await DisplayAlert("Atenção", "Numeração menor que a anterior. Odômetro virou?", "Sim", "Não");
                                if (resposta == false)
                                {
                                    txOdometro.Text = str_odometro_memoria;
                                    txOdometro.Focus();
                                    return;
                                }
                            }
                        }
                    }
                }

               

                // Edit rule: a reading above the latest recorded one is refused when the entry's
                // date is before the server's current date. With a latest reading of 50000,
                // editing a past entry to 50100 is refused, while the same edit on an entry dated
                // today passes.
                if (Lancamento_utimo_odometro.Count > 0)
                {
                    //verifica se esta alterando e se a data e passada. Caso seja na data do dia aceita.
                    if (Convert.ToInt64(txOdometro.Text) > Convert.ToInt64(Lancamento_utimo_odometro[Lancamento_utimo_odometro.Count - 1].LANCAMENTO_ODOMETRO ) && (pckData.Date < Convert.ToDateTime(datahorabd.DATA_ATUAL)) && blnAlterar_Lancamento==true)
                    {
                        string msg = "O valor do odômetro informado nesta alteração NÃO pode maior  que o último já registrado em uma data posterior.\n";
                        msg = msg + "Último registrado : " + Lancamento_utimo_odometro[Lancamento_utimo_odometro.Count - 1].LANCAMENTO_ODOMETRO.ToString();
                        await DisplayAlert("ERRO ODÔMTRO", msg, "Ajustar Novamente");
                        txOdometro.Text = str_odometro_memoria;
                        txOdometro.Focus();
                        return;
                    }
                }


                    bool resp = await DisplayAlert("Confirmação", "Confirma a gravação do lançamento?", "Sim", "Não");

                if (resp)
                {
                    // Save stays disabled while the rest runs, so another tap cannot start a
                    // second save. Each exit path below enables it again.
                    BtnGravaLancamento.IsEnabled = false;

                    if (ValidarDadosDigitados() == false)
                    {
                        await DisplayAlert("Atenção", texto_erro, "Continuar");
                        BtnGravaLancamento.IsEnabled = true;
                        return;
                    }
                    
                    // Commas are stripped before the Int64 parse, so "12,345" is saved as 12345.
                    // An empty field becomes 0.
                    if (txOdometro.Text != string.Empty && txOdometro.Text != null)
                    {
                        txOdometro.Text = txOdometro.Text.Replace(",", "");
                    }


                    if (txOdometro.Text == string.Empty)
                    {
                        txOdometro.Text = "0";
                    }

                    // New entries get the picked date plus the server time. Edits keep a time only
                    // when the picked date is the server's today; otherwise the date alone parses
                    // to midnight.
                    if (!blnAlterar_Lancamento)
                        dt_data_com_hora = pckData.Date.ToString(formato_data) + dt_somente_hora;
                    else
                    {
                        if (pckData.Date.ToString(formato_data) == Convert.ToDateTime(datahorabd.DATA_ATUAL).ToString(formato_data))
                            dt_data_com_hora = pckData.Date.ToString(formato_data) + dt_somente_hora;
                        else
                            dt_data_com_hora = pckData.Date.ToString(formato_data);
                    }

                    // The value comes from dblValor_aux, not from txValor.Text. Litres and price
                    // per litre are parsed from their fields, which hold at least "0" by now.
                    Lancamento novoLancamento = new Lancamento
                    {
                        ID_RUBRICA = intCodigoRubrica,
                        ID_VEICULO = intCodigoVeiculo,
                        LANCAMENTO_DATA = Convert.ToDateTime(dt_data_com_hora).ToString(formato_data_hora),
                        LANCAMENTO_VALOR = dblValor_aux,
                        LANCAMENTO_ODOMETRO = Convert.ToInt64(txOdometro.Text),
                        LANCAMENTO_COMPLETOU = intCompletou,
                        LANCAMENTO_LITROS = Convert.ToDouble(txqtdlt.Text),
                        LANCAMENTO_VALOR_LITRO = Convert.ToDouble(txValLt.Text),
                        LANCAMENTO_REPETIR = intRepetir,
                        LANCAMENO_REPETIR_KM = intkm,
                        LANCAMENO_REPETIR_DIA = intdias

                    };

                    // Add mode leaves ID_LANCAMENTO unset. Update mode sets it from
                    // intCodLancamento.
                    if (blnAlterar_Lancamento == false)
                    {
                        await dadosLancamento.AddLancamentoAsync(novoLancamento);
                    }
                    else
                    {
                        novoLancamento.ID_LANCAMENTO = intCodLancamento;
                        await dadosLancamento.UpdateLancamentoAsync(novoLancamento);
                    }

                    BtnExcluirLancamento.IsEnabled = false;
                    // The reload is not awaited, so the form is cleared and the alert shown while
                    // the list refreshes.
                    ConsultarLancamentos();
                    LimparDadosAbaLancamento();

                    BtnGravaLancamento.IsEnabled = true;
                    BtnExcluirLancamento.IsEnabled = false;

                    await DisplayAlert("Lançamento", "Dados gravados.", "Continuar");

                }
                else
                {
                    // Declining clears the form, leaves update mode and switches to the third tab.
                    LimparDadosAbaLancamento();
                    BtnExcluirLancamento.IsEnabled = false;
                    BtnGravaLancamento.IsEnabled = true;
                    blnAlterar_Lancamento = false;
                    this.SelectedItem = Children[2];
                }
            }
            catch
            {
                // Any exception, including a failed number parse, ends here and re-enables save.
                await DisplayAlert("Atenção", "Erro na gravação do lançamento. Por favor, faça novamente.", "Continuar");
                BtnGravaLancamento.IsEnabled = true;
            }
        }

        /// <summary>
        /// Hides the summary labels and values until a chart run. It toggles the same set of
        /// controls that MostrarLabel shows.
        /// </summary>
        void OcultarLabel()
        {
            lblDebito.IsVisible = false;
            lblContrato.IsVisible = false;
            lblTotaCredito.IsVisible = false;
            lblTotalDebito.IsVisible = false;
            lblTotalLiquido.IsVisible = false;
            lblTotalCombustivel.IsVisible = false;
            lblTotalKm.IsVisible = false;
            lblMedia.IsVisible = false;
            lblTotalConsumo.IsVisible = false;
            lblKmLitro.IsVisible = false;

            lblPercentRebido.IsVisible = false;
            lblPerentDevedor.IsVisible = false;
            lblPercentAVencer.IsVisible = false;
            lblValRebido.IsVisible = false;
            lblValDevedor.IsVisible = false;
            lblValAVencer.IsVisible = false;

            lblTotalEmContrato.IsVisible = false;
            lblTotaContratoAtivo.IsVisible = false;
            lblTotaContratoSusp.IsVisible = false;

            TxPercentRebido.IsVisible = false;
            TxPerentDevedor.IsVisible = false;
            TxPercentAVencer.IsVisible = false;
            TxValRebido.IsVisible = false;
            TxValDevedor.IsVisible = false;
            TxValAVencer.IsVisible = false;

            TxTotalEmContrato.IsVisible = false;
            TxTotaContratoAtivo.IsVisible = false;
            TxTotaContratoSusp.IsVisible = false;

            lblTotalCreditoContrato.IsVisible = false;
            lblTotalOutroCredito.IsVisible = false;
        }
        /// <summary>
        /// Shows the summary labels and values that OcultarLabel hides.
        /// </summary>
        void MostrarLabel()
        {
            lblDebito.IsVisible = true;
            lblContrato.IsVisible = true;
            lblTotaCredito.IsVisible = true;
            lblTotalDebito.IsVisible = true;
            lblTotalLiquido.IsVisible = true;
            lblTotalCombustivel.IsVisible = true;
            lblTotalKm.IsVisible = true;
            lblMedia.IsVisible = true;
            lblTotalConsumo.IsVisible = true;
            lblKmLitro.IsVisible = true;

            lblPercentRebido.IsVisible = true;
            lblPerentDevedor.IsVisible = true;
            lblPercentAVencer.IsVisible =true;
            lblValRebido.IsVisible = true;
            lblValDevedor.IsVisible = true;
            lblValAVencer.IsVisible = true;

            lblTotalEmContrato.IsVisible = true;
            lblTotaContratoAtivo.IsVisible = true;
            lblTotaContratoSusp.IsVisible = true;

            TxPercentRebido.IsVisible = true;
            TxPerentDevedor.IsVisible = true;
            TxPercentAVencer.IsVisible = true;
            TxValRebido.IsVisible = true;
            TxValDevedor.IsVisible = true;
            TxValAVencer.IsVisible = true;

            TxTotalEmContrato.IsVisible = true;
            TxTotaContratoAtivo.IsVisible = true;
            TxTotaContratoSusp.IsVisible = true;

            lblTotalCreditoContrato.IsVisible = true;
            lblTotalOutroCredito.IsVisible = true;
        }

        /// <summary>
        /// Returns true only when the description is filled and a type was chosen. Messages gather
        /// in texto_erro.
        /// </summary>
        private bool ValidarRubrica()
        {
            try
            {
                texto_erro = string.Empty;

                if (txDescricao.Text == string.Empty || txDescricao.Text == null)
                {
                    texto_erro = "Informe a descrição";
                    texto_erro += "\n";
                }

                // "Tipo" appears only after LimparDados and before any toggle of the Despesa
                // switch.
                if (lblDespesaReceita.Text == "Tipo")
                {
                    texto_erro += "Escolha o tipo (Receita ou Despesa)";
                }

                if (texto_erro != string.Empty)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks the entry form and gathers newline-separated messages in texto_erro. Returns true
        /// only when none were added. Any exception during the checks returns false.
        /// </summary>
        private bool ValidarDadosDigitados()
        {
            try
            {
                texto_erro = string.Empty;

                // An unselected rubric picker is reported first.
                if (lstLancamento.SelectedIndex == -1)
                {
                    texto_erro = "Escolha descrição";
                }


                if (txOdometro.IsVisible == true)
                {
                    if (Convert.ToInt64(txOdometro.Text) == 0 || txOdometro.Text == string.Empty)
                    {
                        if (texto_erro != string.Empty)
                        {
                            texto_erro += "\n";
                        }
                        texto_erro += "Informe Odômtero";
                    }
                }

                if (swLitragemSimNao.IsToggled == true)
                {
                    if (texto_erro != string.Empty)
                    {
                        texto_erro += "\n";
                    }

                    if (txValor.Text == string.Empty)
                    {
                        texto_erro += "Informe valor pago";
                    }
                }

                if ((txValor.IsVisible == true && txValor.Text == String.Empty) || (txValor.IsVisible == true && txValor.Text == null))
                {
                    if (texto_erro != string.Empty)
                    {
                        texto_erro += "\n";
                    }
                    texto_erro += "Informe valor pago";
                }

                // With repeat on, at least one of km or days must be filled.
                if (swRepetir.IsToggled == true)
                {
                    if ((txKM.Text == string.Empty && txDias.Text == string.Empty) || (txKM.Text == null && txDias.Text == null))
                    {
                        if (texto_erro != string.Empty)
                        {
                            texto_erro += "\n";
                        }
                        texto_erro += "Informe KM ou DIAS.";
                    }
                }

                if (texto_erro == string.Empty)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the ParcelaAberta popup with the administrator ID, the initial date text and the
        /// debit amount text currently shown.
        /// </summary>
        private async void OnTapDevedor(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushPopupAsync(new ParcelaAberta(intCodigoAdministrador, pckData_inicial.Date.ToString(), TxValDevedor.Text), true);
            }
            catch
            {

            }
        }

        private async void OnTapRecebido(object sender, EventArgs e)
        {
            try
            {
                // Opens Pagas_Analitica for the chart range with true, the receipts tap.
                // OnTapVencer opens the same popup with false.
                await Navigation.PushPopupAsync(new Pagas_Analitica(intCodigoAdministrador, pckData_inicial.Date.ToString(), pckData_final.Date.ToString(), true), true);
            }
            catch
            {

            }
        }

        private async void OnTapVencer(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushPopupAsync(new Pagas_Analitica(intCodigoAdministrador, pckData_inicial.Date.ToString(), pckData_final.Date.ToString(), false), true);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Asks for confirmation and deletes the entry in intCodLancamento. Declining resets the
        /// form and switches to the third tab.
        /// </summary>
        private async void BtnExcluirLancamento_Clicked(object sender, EventArgs e)
        {
            bool resp = await DisplayAlert("Confirmação", "Confirma a exclusão do lançamento?", "Sim", "Não");

            if (resp)
            {
                try
                {
                    BtnExcluirLancamento.IsEnabled = false;

                    Lancamento apagarLancamento = new Lancamento
                    {
                        ID_LANCAMENTO = intCodLancamento
                    };

                    // Only the ID is set on the object passed to the delete.
                    await dadosLancamento.DeletarLancamentoaAsync(apagarLancamento);
                    LimparDadosAbaLancamento();
                    ConsultarLancamentos();
                    BtnGravaLancamento.IsEnabled = true;

                    await DisplayAlert("Lançamento", "Dados excluídos.", "Continuar");
                }
                catch
                {
                    await DisplayAlert("Atenção", "Erro no exclusão do lançamento. Por favor,faça novamente.", "Continuar");
                }
            }
            else
            {
                LimparDadosAbaLancamento();
                BtnExcluirLancamento.IsEnabled = false;
                blnAlterar_Lancamento = false;
                this.SelectedItem = Children[2];
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so this page is not popped by it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

    }
}
