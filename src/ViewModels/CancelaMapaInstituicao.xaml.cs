/*
 * Shows, for one route opening, how many boardings and drop-offs each institution has, and lets
 * the user delete an institution's movements. The constructor creates the data services and starts
 * a load, and a 30-second timer repeats that load while the page is visible. Loading walks the
 * service rows in the order returned, groups consecutive rows by description, and binds one sorted
 * summary row per group to LstListaEscola. Selecting a row asks for confirmation, removes
 * processed-sequence records for the institution's stops, deletes today's boarding and drop-off
 * movements, and then reloads the list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelnoZa.Models;
using VelnoZa.Service;
using System.Net.Http;
using System.Linq;


using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CancelaMapaInstituicao : ContentPage
    {
        #region Variaveis 

        /// <summary>
        /// Service that returns the movement rows to summarise; lstmovimentorotacancelar holds the
        /// result of the most recent load.
        /// </summary>
        VelnoZa.Service.DadosObterMovimentoRotaCancelar dadosmovimentorotacancelar = null;
        List<MovimentoRotaCancelar> lstmovimentorotacancelar = null;

        /// <summary>
        /// Working results of the delete flow. They are fields rather than locals, so each
        /// selection overwrites them.
        /// </summary>
        List<TransportadoRota> lstdadostransportadosnarota_excluir = null;
        TransportadoRota lstdadostransportadosalunorota_conferir = null;
        VelnoZa.Service.DadosRotaMovimento dadosrotamovimento = null;
        VelnoZa.Service.DadosTransportadoRota dadostransportadosnarota = null;
        VelnoZa.Service.DadosRotaAbertura dadosrotaabertura = null;
        VelnoZa.Service.DadosSequenciaProcessada dadossequenciaprocessada = null;
        VelnoZa.Service.DadosTransportado dadostransportado = null;

        /// <summary>
        /// Lstsequenciaprocessada is shared with DeletarRegistroSequencia, which reuses its last
        /// value when it is not given a positive sequence.
        /// </summary>
        List<RotaMovimento> lstdadosrotamovimento_aluno = null;
        List<RotaMovimento> lstdadosrotamovimento_excluir = null;
        Rota_Abertura lstrotaabertura = null;
        List<RotaSequenciaProcessada> Lstsequenciaprocessada = null;

        /// <summary>
        /// LstRemoverProcesso gets one entry per institution group. LstOperacaoExcluirRotaMovimento
        /// gets one entry per counted movement. Both are cleared at the start of every load.
        /// </summary>
        ObservableCollection<RemoverProcessoInstituicao> LstRemoverProcesso { get; }
        ObservableCollection<OperacaoExcluirRotaMovimento> LstOperacaoExcluirRotaMovimento { get; }



        /// <summary>
        /// Once set, the failure alert in CarregaCodigosMovimentacaoIntituicaoExcluir is not shown
        /// again for this page instance.
        /// </summary>
        bool bolMensApresentada = false;
        bool blnRodar = true;
        /// <summary>
        /// blnPaginaAtiva is kept by OnAppearing and OnDisappearing and checked on each timer tick.
        /// blnTimerAtivo stops a second timer from being started while one is still running.
        /// </summary>
        bool blnPaginaAtiva = true;
        bool blnTimerAtivo = false;

        /// <summary>
        /// Route opening this page was created for. Every reload and the movement filter in the
        /// delete flow use it.
        /// </summary>
        int intCodigoRotaAbertura = 0;

        /// <summary>
        /// Day-first date format used when querying today's movements for an institution.
        /// </summary>
        public string formato_so_data = "dd-MM-yyyy";
        public DateTime dHoje = DateTime.Now;

        #endregion

        #region CarregandoCarregaTela

        /// <summary>
        /// The load started here is async void and is not awaited, so the constructor returns
        /// before the list is filled.
        /// </summary>
        public CancelaMapaInstituicao(int _CodigoRotaAbertura)
        {
            InitializeComponent();

            intCodigoRotaAbertura = _CodigoRotaAbertura;
            dadosmovimentorotacancelar = new VelnoZa.Service.DadosObterMovimentoRotaCancelar();
            dadosrotamovimento = new VelnoZa.Service.DadosRotaMovimento();
            dadosrotaabertura = new VelnoZa.Service.DadosRotaAbertura();
            dadostransportadosnarota = new VelnoZa.Service.DadosTransportadoRota();
            dadossequenciaprocessada = new VelnoZa.Service.DadosSequenciaProcessada();
            dadostransportado = new VelnoZa.Service.DadosTransportado();
            LstRemoverProcesso = new ObservableCollection<RemoverProcessoInstituicao>();
            LstOperacaoExcluirRotaMovimento = new ObservableCollection<OperacaoExcluirRotaMovimento>();

            ConsultarRemoverLancamentoInstituicao(_CodigoRotaAbertura);

                // Reloads every 30 seconds while the page is shown and CallPosicaoAtualRota returns
                // true; the reload is async void, so its exceptions never reach the catch there and
                // the timer keeps running.
                IniciarTimer();
        }

        /// <summary>
        /// The constructor and OnAppearing both call this, so the guard keeps one timer instead of
        /// two on the first appearance.
        /// </summary>
        void IniciarTimer()
        {
            if (blnTimerAtivo)
                return;
            blnTimerAtivo = true;
            Device.StartTimer(new TimeSpan(0, 0, 30), () =>
            {
                // Returning false ends Device.StartTimer's callbacks. Clearing the flag first lets
                // the next OnAppearing start a new timer after the page was hidden.
                if (!blnPaginaAtiva || !CallPosicaoAtualRota())
                {
                    blnTimerAtivo = false;
                    return false;
                }
                return true;
            });
        }

        /// <summary>
        /// Restarts the periodic reload when the page comes back, because the timer stops itself
        /// while the page is hidden.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            blnPaginaAtiva = true;
            IniciarTimer();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            blnPaginaAtiva = false;
        }

        #endregion

        #region buscadados
        /// <summary>
        /// The timer callback uses the result to decide whether to keep ticking.
        /// </summary>
        bool CallPosicaoAtualRota()
        {
            try
            {
                    ConsultarRemoverLancamentoInstituicao(intCodigoRotaAbertura);
                    return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Builds one summary per run of consecutive rows with the same TX_DESCRICAO. Within a run,
        /// a row is counted only when its ID_TRANSPORTADO differs from the previous counted row's,
        /// as a drop-off for type 2 or a boarding for type 3. Example: rows A(t1,3), A(t1,2),
        /// A(t2,2), B(t3,3). The first row opens A with 1 boarding. The second row is skipped
        /// because it is the same person. The third adds 1 drop-off. The fourth flushes A(1
        /// boarding, 1 drop-off) and opens B, which is flushed after the loop.
        /// </summary>
        async void ConsultarRemoverLancamentoInstituicao(int _codigoabertura)
        {
            int inttotalembarque = 0;
            int inttotaldesembarque = 0;
            int intidinstituicao = 0;
            int intidtransportado = 0;
            int intidrotamovimento = 0;
            string strInstituicao = string.Empty;
            string strdatahoramovimento = string.Empty;
            bool blnNaoMostrar = false;

            try
            {
                // The list is cleared and rebound before the service call, so it shows empty while
                // the data loads.
                LstOperacaoExcluirRotaMovimento.Clear();
                LstRemoverProcesso.Clear();
                LstListaEscola.ItemsSource = LstRemoverProcesso;
                lstmovimentorotacancelar = await dadosmovimentorotacancelar.GetMovimentoRotaCancelarAsync(_codigoabertura);

                foreach (MovimentoRotaCancelar dadoslista in lstmovimentorotacancelar)
                {
                    // Only the previous row's description is compared, so an institution whose
                    // rows are not adjacent produces more than one summary entry.
                    if (strInstituicao == dadoslista.TX_DESCRICAO)
                    {
                        if (dadoslista.ID_TIPO_MOVIMENTO == 4)
                        {
                            blnNaoMostrar = false;
                        }

                        if (!blnNaoMostrar)
                        {
                            if (dadoslista.ID_TRANSPORTADO != intidtransportado)
                            {
                                intidtransportado = dadoslista.ID_TRANSPORTADO;
                                if (dadoslista.ID_TIPO_MOVIMENTO == 2)
                                {
                                    inttotaldesembarque = inttotaldesembarque + 1;
                                    strdatahoramovimento = dadoslista.DATA_HORA_MOVIMENTO;
                                    intidrotamovimento = dadoslista.ID_ROTA_MOVIMENTO;
                                    CarregaCodigosMovimentacaoIntituicaoExcluir(dadoslista.ID_INSTITUICAO, dadoslista.ID_ROTA_MOVIMENTO, false);
                                }
                                if (dadoslista.ID_TIPO_MOVIMENTO == 3)
                                {
                                    inttotalembarque = inttotalembarque + 1;
                                    strdatahoramovimento = dadoslista.DATA_HORA_MOVIMENTO;
                                    intidrotamovimento = dadoslista.ID_ROTA_MOVIMENTO;
                                    CarregaCodigosMovimentacaoIntituicaoExcluir(dadoslista.ID_INSTITUICAO, dadoslista.ID_ROTA_MOVIMENTO, false);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A description change closes the previous group. It becomes a summary
                        // only if it counted at least one boarding or drop-off, so groups with
                        // only other movement types are dropped.
                        if ((inttotaldesembarque + inttotalembarque) > 0 && blnNaoMostrar == false)
                        {
                            CarregarLista(strdatahoramovimento, intidinstituicao, inttotaldesembarque, inttotalembarque, strInstituicao, _codigoabertura,intidrotamovimento);
                        }

                        if (dadoslista.ID_TIPO_MOVIMENTO == 4)
                        {
                            blnNaoMostrar = false;
                        }
                        else
                        {
                            blnNaoMostrar = false;
                        }

                        // Counters restart for the new group, and this row itself is counted as
                        // the group's first movement when it is type 2 or 3.
                        inttotalembarque = 0;
                        inttotaldesembarque = 0;

                        if (dadoslista.ID_TIPO_MOVIMENTO == 2)
                        {
                            inttotaldesembarque = 1;
                            CarregaCodigosMovimentacaoIntituicaoExcluir(dadoslista.ID_INSTITUICAO, dadoslista.ID_ROTA_MOVIMENTO, false);
                        }

                        if (dadoslista.ID_TIPO_MOVIMENTO == 3)
                        {
                            inttotalembarque = 1;
                            CarregaCodigosMovimentacaoIntituicaoExcluir(dadoslista.ID_INSTITUICAO, dadoslista.ID_ROTA_MOVIMENTO, false);
                        }

                        // The row's date/time and movement id become the summary's values unless a
                        // later counted row in the same group replaces them.
                        strInstituicao = dadoslista.TX_DESCRICAO;
                        intidinstituicao = dadoslista.ID_INSTITUICAO;
                        intidtransportado = dadoslista.ID_TRANSPORTADO;
                        strdatahoramovimento = dadoslista.DATA_HORA_MOVIMENTO;
                        intidrotamovimento = dadoslista.ID_ROTA_MOVIMENTO;
                    }
                }

                // The loop only flushes on a description change, so the last group has to be
                // emitted here.
                if ((inttotaldesembarque + inttotalembarque) > 0 && blnNaoMostrar == false)
                {
                    CarregarLista(strdatahoramovimento, intidinstituicao, inttotaldesembarque, inttotalembarque, strInstituicao, _codigoabertura, intidrotamovimento);
                }

                // Binds a sorted copy built by ToList. Adding to LstRemoverProcesso after this
                // point does not change what the list shows until the next load.
                LstListaEscola.ItemsSource = LstRemoverProcesso.OrderBy(item => item.TX_INSTITUICAO).ToList();
            }
            catch
            {
                // A load failure leaves the list as it was and only sets the flag, so no alert is
                // shown from here.
                if (!bolMensApresentada)
                {
                    bolMensApresentada = true;
                }
            }
            
        }
        #endregion

        #region CarregaLista
        /// <summary>
        /// Records one institution/movement id pair for each counted movement. Every caller in this
        /// page passes false for the flag.
        /// </summary>
        void CarregaCodigosMovimentacaoIntituicaoExcluir(int _id_instittuicao,int _id_rota_movimento,bool _bln_pode_remover)
        {
            try
            {
                LstOperacaoExcluirRotaMovimento.Add(new OperacaoExcluirRotaMovimento
                {
                    ID_INSTITUICAO = _id_instittuicao,
                    ID_ROTA_MOVIMENTO = _id_rota_movimento,
                    BLN_NAO_REMOVER= _bln_pode_remover
                });
            }
            catch
            {
                // The alert is shown at most once per page. DisplayAlert is not awaited, so this
                // method does not wait for the user.
                if (!bolMensApresentada)
                {
                    bolMensApresentada = true;
                    DisplayAlert("Desculpe", "Falha ao carregar lista de instituições com a movimentação.", "Continuar");
                }
            }
         }

        //remover instituicao inteira - somente movimentos de embarque ou desembarque
        void CarregarLista(string _strdatahoramovimento, int _intidinstituicao,int _inttotaldesembarque,int _inttotalembarque, string _strInstituicao,int _idrotaabertura,int _intidrotamovimento)
        {
            try
            {
                // ID_ROTA_ABERTURA is stored on the row because the selection handler reads the
                // opening code from the selected item.
                LstRemoverProcesso.Add(new RemoverProcessoInstituicao
                {
                    DATA_HORA_MOVIMENTO=_strdatahoramovimento,
                    ID_INSTITUICAO = _intidinstituicao,
                    TOTALDESEMBARQUE = _inttotaldesembarque,
                    TOTALEMBARQUE = _inttotalembarque,
                    TX_INSTITUICAO = _strInstituicao,
                    ID_ROTA_ABERTURA=_idrotaabertura,
                    ID_ROTA_MOVIMENTO=_intidrotamovimento
                });
            }
            catch
            {
                if (!bolMensApresentada)
                {
                    bolMensApresentada = true;
                }
            }

        }
        #endregion

        #region Remover

        /// <summary>
        /// Handles a tap on a summary row. Deselection delivers a null item and is ignored by the
        /// type check.
        /// </summary>
        async void LstListaEscola_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!(e.SelectedItem is RemoverProcessoInstituicao removerProcesso))
                return;

            try
            {
                blnRodar = false;
                int intIdentificaInstituicao = removerProcesso.ID_INSTITUICAO;
                int intCodigorotaabertura = removerProcesso.ID_ROTA_ABERTURA;


                // Nothing is deleted unless the user answers "Sim".
                if (!await DisplayAlert(removerProcesso.TX_INSTITUICAO, "Atenção! Confirma a exclusão da operação ? ", "Sim", "Não"))
                {
                    return;
                }

                try
                {                    
                    //busca codigo da rota
                    lstrotaabertura = await dadosrotaabertura.GetRotaAberturaCodigoAsync(intCodigorotaabertura);
                    // Loads all transported entries for the route that this opening belongs to, so
                    // the institution's stop sequences can be found.
                    lstdadostransportadosnarota_excluir = await dadostransportadosnarota.GetTransportadoDaRotaAsync(lstrotaabertura.ID_ROTA, false);

                    int intSequenciaEncontrada = 0;
                    // Walks the institution's route entries in the order returned. It remembers
                    // the last sequence that has a processed record and stops at the first one
                    // that has none. Example: the institution is at sequences 4 and 7, and only 4
                    // was processed; the loop stops at 7, so 4 is removed. If 4 had no record, the
                    // loop would stop there and nothing would be removed.
                    foreach (TransportadoRota ExisteEscolaRota in lstdadostransportadosnarota_excluir)
                    {
                        if (ExisteEscolaRota.ID_INSTITUICAO == intIdentificaInstituicao)
                        {
                            Lstsequenciaprocessada  = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(intCodigorotaabertura, ExisteEscolaRota.SEQUENCIA);
                            if (Lstsequenciaprocessada.Count == 0)
                            {
                                break;
                            }
                            intSequenciaEncontrada = ExisteEscolaRota.SEQUENCIA;
                        }
                    }

                    if(intSequenciaEncontrada>0)
                    {
                        await DeletarRegistroSequencia(0, 0, intCodigorotaabertura, intSequenciaEncontrada);
                    }


                    //busca o primeiro movimento embarque ou desembarque para chamada com aluno
                    lstdadosrotamovimento_aluno = await dadosrotamovimento.GetRotaTipoMovimentoData(intCodigorotaabertura, 0, DateTime.Now.ToString(formato_so_data), intIdentificaInstituicao);

                    int inttransportado_deletar = 0;
                    foreach (RotaMovimento movimentorota in lstdadosrotamovimento_aluno)
                    {
                        // Keeps only movements of this page's opening that are drop-offs or
                        // boardings (types 2 and 3). Consecutive movements of the same transported
                        // person are handled once.
                        if (movimentorota.ID_ROTA_ABERTURA == intCodigoRotaAbertura)
                        {
                            //pegar rota movimento
                            if (movimentorota.ID_TIPO_MOVIMENTO> 1 && movimentorota.ID_TIPO_MOVIMENTO <= 3)
                            {

                                if (inttransportado_deletar != movimentorota.ID_TRANSPORTADO)
                                {
                                    inttransportado_deletar = movimentorota.ID_TRANSPORTADO;

                                    RotaMovimento apagarMovimento = new RotaMovimento
                                    {
                                        ID_ROTA_MOVIMENTO = movimentorota.ID_ROTA_MOVIMENTO
                                    };
                                    // Deletes the movement by id only; the other fields of the
                                    // object sent are left unset.
                                    await dadosrotamovimento.DeletarRotaMovimentoAsync(apagarMovimento);

                                    lstdadostransportadosnarota_excluir = await dadostransportadosnarota.GetTransportadoRotaEscolaAsync(lstrotaabertura.ID_ROTA, intIdentificaInstituicao);

                                    // For each transported entry of the institution on the route,
                                    // it re-reads today's movements. If the first one is a
                                    // drop-off or boarding, it looks up that movement's person on
                                    // the route and removes the processed record for that person's
                                    // sequence.
                                    foreach (TransportadoRota alunosapagarsequencia in lstdadostransportadosnarota_excluir)
                                    {
                                        lstdadosrotamovimento_excluir = await dadosrotamovimento.GetRotaTipoMovimentoData(intCodigorotaabertura, 0, DateTime.Now.ToString(formato_so_data), intIdentificaInstituicao);
                                        if (lstdadosrotamovimento_excluir.Count > 0)
                                        {
                                            //pegar rota movimento
                                            if (lstdadosrotamovimento_excluir[0].ID_TIPO_MOVIMENTO > 1 && lstdadosrotamovimento_excluir[0].ID_TIPO_MOVIMENTO <= 3)
                                            {
                                                lstdadostransportadosalunorota_conferir = await dadostransportadosnarota.GetTransportadoIdRotaIdTransportadoAsync(lstdadosrotamovimento_excluir[0].ID_TRANSPORTADO, lstrotaabertura.ID_ROTA, true);
                                               
                                                //remover processo
                                                if (lstdadostransportadosalunorota_conferir != null)
                                                {
                                                    await DeletarRegistroSequencia(0, 0, intCodigorotaabertura, lstdadostransportadosalunorota_conferir.SEQUENCIA);
                                                }
                                            }
                                        }
                                    }
                                }



                            }
                        }
                    }
                    // Reloads the summary without awaiting it, so the handler finishes before the
                    // list is refreshed.
                    ConsultarRemoverLancamentoInstituicao(intCodigoRotaAbertura);

                    blnRodar = true;
                }
                catch
                {
                    // Any failure partway through leaves the deletions already made in place and
                    // asks the user to run the operation again.
                    await DisplayAlert("Atenção", "Não foi possível remover a movimentação. Por favor, execute novamente.", "Continuar");
                    LstRemoverProcesso.Clear();
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Deletes the first processed-sequence record found for the opening and sequence. The
        /// first two parameters are not read.
        /// </summary>
        async Task DeletarRegistroSequencia(int _idTransportado, int _intCodigoRota, int _intRotaAbertura, int _intSequencia)
        {
            int intSequenciaNaRota = 0;
            try
            {
                // When the sequence is not positive, no query is made and the list left in the
                // shared field by the last query is used.
                if (_intSequencia > 0)
                {
                    //buscar movimento realizado na rota processada
                    Lstsequenciaprocessada = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(_intRotaAbertura, _intSequencia);
                }

                // An empty result means nothing was processed for that stop, so nothing is
                // deleted. Any exception, including a null list, is swallowed.
                if (Lstsequenciaprocessada.Count > 0)
                {
                    //remover processo
                    RotaSequenciaProcessada apagarSequenciaProcessada = new RotaSequenciaProcessada
                    {
                        ID_SEQUENCIA_PROCESSADA = Lstsequenciaprocessada[0].ID_SEQUENCIA_PROCESSADA,
                        ID_ROTA_ABERTURA = _intRotaAbertura,
                        ROTA_SEQUENCIA = intSequenciaNaRota
                    };

                    await dadossequenciaprocessada.DeletarRotaSequenciaProcessadaAsync(apagarSequenciaProcessada);

                }
            }
            catch
            {

            }
        }
        #endregion

        /// <summary>
        /// Manual refresh that starts the same load as the timer. It does not restart the timer.
        /// </summary>
        void OnButtonAtualizar(object sender, EventArgs args)
        {
            try
            {
                ConsultarRemoverLancamentoInstituicao(intCodigoRotaAbertura);
            }
            catch
            {
            }
        }

    }
}
