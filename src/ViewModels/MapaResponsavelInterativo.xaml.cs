/*
 * Shows a guardian, on an Android map page, where the school vehicle carrying their students is.
 * Every five seconds CallWebService starts one pass of ConsultarTransportadoResponsavel, which
 * walks the guardian's students and finds today's open route containing each one. The pass then
 * reads the vehicle's live row and the student's latest movement, queues pins through
 * GerarListaPinos and draws them with MarcarPontos, while MensagemProximo toasts approach notices.
 * Every sixty seconds ObterMinitos counts down the arrival estimate those methods fetch. Fields
 * carry state between passes, and App.AtivaTread set to false ends both timers; the nested
 * CustomMapRenderer picks marker icons from each pin's Address text.
 */
using VelnoZa.Models;
using VelnoZa.Service;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Android.App;
using Android.OS;
using Android.Util;
using System.ComponentModel;
using Plugin.Messaging;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Essentials;
using Android.Gms.Maps;
using Xamarin.Forms.Xaml;
using VelnoZa.Droid;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapaResponsavelInterativo : ContentPage, INotifyPropertyChanged
    {
        #region Inicialização        
        //Inicialização lista de dados do banco de dados
        private List<TransportadoResponsavel> lsttransportadoresponsavel;
        /// <summary>
        /// The Dados* service objects are created once in the constructor and reused by every
        /// polling pass. The List and model fields beside them hold whatever the last query
        /// returned, and the next pass overwrites them.
        /// </summary>
        private DadosTabStatusAusencia dadostabstatusausencia;
        private List<StatusAusencia> lstststusausencia;
        private List<Transportado> transportado;
        private List<Transportado> lsttransportado;
        private DadosTransportado dadostransportado;
        private InstituicaoCL instituicaocl;
        private DadosInstituicao dadosinstituicao;
        private DadosTransportadoRota dadostransportadorota;
        private List<TransportadoRota> lstNovatransportadorota;
        private List<RotaSequenciaProcessada> Lstsequenciaprocessada_verificar;
        private DadosSequenciaProcessada dadossequenciaprocessada;
        private DadosRotaMonitor dadosrotamonitor;
        /// <summary>
        /// Live vehicle row for the current route opening, with position, STATUS and
        /// SEQUENCIA_ATUAL. MensagemProximo reads its coordinates, so a pass must load it before
        /// calling that method.
        /// </summary>
        private RotaMonitor lstrotamonitor;
        private DadosRotaMovimento dadosrotamovimento;
        /// <summary>
        /// Shared by ConsultarTransportadoResponsavel and VerificaMovimentacaoInstituicao;
        /// whichever of them ran last leaves its rows here.
        /// </summary>
        private List<RotaMovimento> lstrotamovimento;
        private DadosTempoDistancia dadosdistancia;
        private DadosRotaAbertura dadosrotaabertura;
        private List<Rota_Abertura> rota_abertura;
        /// <summary>
        /// Guardian and administrator codes from the constructor; every return to MainMenu passes
        /// them back unchanged.
        /// </summary>
        private int intCodigoResponsavel = 0;
        private int intadministrador = 0;
        private DadosTransportadoRetiradoRota dadostransportadoretiradorota;
        private List<TransportadoRetiradoRota> lsttransportadoretiradorota;
        private List<TransportadoRota> lstdadostransportadosnarota;
        private List<TransportadoRota> lstdadostransportadosnarotaEscolas;
        private List<TransportadoRota> lstAlunosEscolas;
        private RotaCL lstrotalc;
        private DadosRota dadosrota;
        private DadosTempoDistanciaRota dadostempodistanciarota;
        private List<TempoDistanciaRota> lstdadostempodistanciarota;
        private DadosTransportadoResponsavel dadostransportadosresponsavel;
        /// <summary>
        /// Driver of the current route, loaded from the route's ID_CONDUTOR; the vehicle pin's
        /// click handler in MarcarPontos reads its name and phone when tapped.
        /// </summary>
        private CondutorCL lstcondutorcl;
        private DadosCondutor dadoscondutor;
        /// <summary>
        /// Marker queue for the map: GerarListaPinos appends to it during a pass, CallWebService
        /// clears it before each pass, and MarcarPontos turns its contents into pins.
        /// </summary>
        public ObservableCollection<MarcadoresMapa> lstmarcadoresmapa;
        public ObservableCollection<LatitudeLongitudeAntes> lstlatitudelongitudeantes;
        /// <summary>
        /// Last route leg fetched from the vehicle to a stop. The school branch of the polling pass
        /// and MensagemProximo both write it, and later reads reuse whichever fetch came last.
        /// </summary>
        private TempoDistanciaPontosParada.RootObject lstdistanciapontosparadaLegs;
        private DadosTempoDistanciaPontosParada dadosdistanciapontosparada;
        private string strMontarMensagem;
        /// <summary>
        /// Kept as a field, so it survives between passes and between students. Later steps compare
        /// it with the exact strings "Embarcado Escola" and "Aguardando Residência", so those
        /// literals must stay in step with the switch that sets them.
        /// </summary>
        private string strTipoMocvimento = string.Empty;
        /// <summary>
        /// Side list of students for the screen; each pass that finds students clears it, and
        /// GerarListaTraportadoResponsavel adds entries.
        /// </summary>
        public ObservableCollection<ApresentarMonitoramento> Lstapresentamonitoramento { get; }
        public bool IsLoading { get; private set; }
        /// <summary>
        /// Today's absence code for the student being processed: 0 when there is no record,
        /// otherwise ID_STATUS_AUSENCIA. The pass branches on the values 1, 2 and 3.
        /// </summary>
        private int statusausencia = 0;
        /// <summary>
        /// This default instance is replaced in the constructor by the configured map, and only the
        /// replacement is placed on screen.
        /// </summary>
        CustomMap customMap = new CustomMap();
        private string _strVelocidadeMedia = string.Empty;
        //Data atual
        DateTime dHoje = DateTime.Now;
        /// <summary>
        /// dHoje and formatoData are fixed when the page is built, and
        /// VerificaMovimentacaoInstituicao reads them. ConsultarTransportadoResponsavel declares
        /// its own copies, so each pass filters by the current date.
        /// </summary>
        string formatoData = "dd-MM-yyyy";
        /// <summary>
        /// Id of today's route opening that contains the student. It is set when the pass finds the
        /// student in an open route, and the monitor row and processed-sequence lookups use it.
        /// </summary>
        int itnIdRotaabertura = 0;
        /// <summary>
        /// The aux_ fields keep values from the last student processed. aux_cod_operacao is
        /// compared with the next movement reading to detect that a new leg began.
        /// </summary>
        int aux_idrota = 0;
        int aux_id_transportado = 0;
        int aux_int_sequencia_atual = 0;
        int aux_int_seqaluno = 0;
        int aux_int_sequescola = 0;
        int aux_cod_operacao = 0;
        DateTime dDataHoraAbertura = DateTime.Now;
        /// <summary>
        /// Stop positions of the student and of the student's school within the route. They are
        /// compared with the monitor's SEQUENCIA_ATUAL to tell whether the vehicle is heading to
        /// that stop.
        /// </summary>
        int intSequenciaAluno = 0;
        int intSequenciaEscola = 0;
        bool blnApresentar = true;
        bool blnVerificado = false;
        /// <summary>
        /// Set when an absence code should trigger the out-of-route alerts. With more than one
        /// student the alerts clear it instead of leaving the page.
        /// </summary>
        bool blnValidarMensagem = false;
        /// <summary>
        /// Each blnMsg* flag guards a single alert, so that alert is shown at most once per page
        /// instance even though the query repeats every five seconds.
        /// </summary>
        bool blnMsgForaDia = false;
        bool blnMsgForaIda = false;
        bool blnMsgForaRet = false;
        bool blnMsgFimRota = false;
        bool blnMsgVerNet = false;
        /// <summary>
        /// One-shot guard for the constructor's failure alert.
        /// </summary>
        bool blnNaoAbrMont = false;
        bool blnMsgSemNet = false;
        bool blnMsgRotaNaoIni = false;
        bool blnMsgAluNaoAsso = false;
        bool blnMsgSemAlu = false;        
        /// <summary>
        /// True once an arrival estimate has been fetched for the current leg. It is cleared when
        /// the movement type changes, when the monitor status returns to 0, or when the countdown
        /// hits 0, and any of these makes the next pass fetch again.
        /// </summary>
        bool blnDistancia = false;
        /// <summary>
        /// Duration value of the fetched route leg. ObterMinitos divides it by 60 and subtracts the
        /// minutes counted since.
        /// </summary>
        double dblTempoChegada = 0;
        /// <summary> Contagem em minutos </summary>
        public int intMinutosContar = 0;
        /// <summary>
        /// Remaining minutes worked out by ObterMinitos; only values above 0 feed the countdown
        /// messages.
        /// </summary>
        double dblMinitos = 0;
        /// <summary>
        /// Enables the minute counter. It is set when an estimate is fetched and cleared on
        /// arrival, on final drop-off, when the vehicle is not at the school stop, and when the
        /// student's stop was already processed.
        /// </summary>
        bool blnContarTempo = false;
        /// <summary>
        /// Set once the vehicle is within the arrival distance, so the single distance refresh is
        /// skipped for the rest of this leg.
        /// </summary>
        bool blnChegada = false;
        /// <summary>
        /// -1 means no distance has been measured yet for this leg. The school arrival test
        /// requires a value from 0 to 250, so -1 never counts as arrived there.
        /// </summary>
        int dbldistancia = -1;
        /// <summary>
        /// Last monitor STATUS seen, so a change can be detected from one pass to the next.
        /// </summary>
        int intSatusAntes = 0;
        /// <summary>
        /// Index of the student whose pass draws the map when the guardian follows several
        /// students; see the test before MarcarPontos.
        /// </summary>
        int intIdxMonitor = 0;
        /// <summary>
        /// Set after the one distance refresh made when the countdown gets close. It is reset with
        /// the other arrival state when the movement type changes.
        /// </summary>
        bool blnAjustou = false;
        /// <summary>
        /// Becomes 1 once movement type 1, boarded at home, has been seen by this page; a later
        /// type 2 then stops polling.
        /// </summary>
        int intMovantes = 0;
        /// <summary>
        /// True while a query started by CallWebService is still running.
        /// </summary>
        bool blnConsultando = false;

        #endregion

        #region Construtor        
        /// <summary>
        /// Builds the page for one guardian. The XAML visual tree is swapped for a stack holding
        /// only the map, the services are created, and the timers start; nothing is queried until
        /// the first five-second tick.
        /// </summary>
        public MapaResponsavelInterativo(int _codigoresponsavel, int _int_administrador)
        {
            try
            {
                InitializeComponent();

                // Must be true before the timers start, because each timer callback returns false,
                // and so stops its timer, as soon as it reads false.
                App.AtivaTread = true;
                customMap = new CustomMap
                {
                    MapType = MapType.Street,
                    HeightRequest = 390,
                    WidthRequest = 960,
                };
                // The page is its own BindingContext and implements INotifyPropertyChanged, so
                // bindings read its public members such as Lstapresentamonitoramento.
                this.BindingContext = this;
                StackLayout stack = new StackLayout { Spacing = 0 };
                stack.Children.Add(customMap);
                // Assigning Content discards whatever InitializeComponent built from the XAML;
                // only the map stack remains on screen.
                this.Content = stack;

                // Initial camera over a fixed point at zoom 0. MarcarPontos moves it to the
                // vehicle or a stop once pins exist.
                customMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                new Xamarin.Forms.Maps.Position(-13.700247, -69.7198484), Distance.FromMiles(1)).WithZoom(0));

                //App local
                intCodigoResponsavel = _codigoresponsavel;
                intadministrador = _int_administrador;
                dadostabstatusausencia = new DadosTabStatusAusencia();
                dadostransportado = new DadosTransportado();
                dadosinstituicao = new DadosInstituicao();
                dadostransportadorota = new DadosTransportadoRota();
                dadosrotamonitor = new DadosRotaMonitor();
                dadosrotamovimento = new DadosRotaMovimento();
                dadostempodistanciarota = new DadosTempoDistanciaRota();
                dadosdistancia = new DadosTempoDistancia();
                dadosrotaabertura = new DadosRotaAbertura();
                dadostransportadoretiradorota = new DadosTransportadoRetiradoRota();
                dadosrota = new DadosRota();
                dadoscondutor = new DadosCondutor();
                dadostransportadosresponsavel = new DadosTransportadoResponsavel();
                dadossequenciaprocessada = new DadosSequenciaProcessada();
                lstlatitudelongitudeantes = new ObservableCollection<LatitudeLongitudeAntes>();
                Lstapresentamonitoramento = new ObservableCollection<ApresentarMonitoramento>();
                dadosdistanciapontosparada = new DadosTempoDistanciaPontosParada();


                lstmarcadoresmapa = new ObservableCollection<MarcadoresMapa>();
                // Both timers keep running only while their callbacks return true. Setting
                // App.AtivaTread to false stops both at their next tick. CallWebService does not
                // await the query it starts; a tick that finds a query still running is skipped.
                Device.StartTimer(TimeSpan.FromSeconds(5), CallWebService);
                Device.StartTimer(TimeSpan.FromSeconds(60), ObterMinitos);
            }
            catch (Exception)
            {
                // A failure while building the page shows the alert once and returns to MainMenu.
                // Neither call is awaited, because a constructor cannot await.
                if (!blnNaoAbrMont)
                {
                    blnNaoAbrMont = true;
                    DisplayAlert("Desculpe", "Não foi possivel abrir o monitoramento de rota. Por favor, tente novamente.", "Continuar");
                    Navigation.PushModalAsync(new MainMenu(intCodigoResponsavel, intadministrador, 0, true, null, 0, 0));
                }
            }
        }
        #endregion

        #region Driven

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// BindingContext refresh
        /// </summary>
        public void RaisePropertyChanged(string name)
        {
            // With no subscribers attached the event is null and the call does nothing.
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Returning true consumes the hardware back button. The page is left only through the
        /// MainMenu pages the code pushes.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        #endregion

        #region Sobreposição

        /// <summary>
        /// Left empty: loading starts from the timers set up in the constructor, not from the page
        /// appearing.
        /// </summary>
        protected override void OnAppearing()
        {
            /*
             Sobreposição do metodo OnAppearing
             */
        }

        #endregion

        #region Preenche listview            
        private void lvAluno_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            /*
            Método de selecionar o item da lista
            */
        }
        #endregion

        #region CallWebService        
        /// <summary>
        /// Five-second timer callback. It starts one query pass at a time and keeps the timer alive
        /// until App.AtivaTread turns false or an exception is thrown here.
        /// </summary>
        private bool CallWebService()
        {                          
            try
            {
                if (App.AtivaTread)
                {
                    // Reentrancy guard: a tick that finds the previous pass still running returns
                    // true, which keeps the timer alive without starting a second pass.
                    if (blnConsultando)
                    {
                        return true;
                    }
                    // Set before the pass starts; the continuation below resets it on every
                    // outcome, including a faulted task.
                    blnConsultando = true;
                    // Consulta transportado pelo códgo do responsavel e mostra tela inical se passar                 
                    lstmarcadoresmapa.Clear();
                    // The timer keeps firing no matter how the query ends. The query stops the
                    // polling only by setting App.AtivaTread or by navigating away.
                    ConsultarTransportadoResponsavel(intCodigoResponsavel).ContinueWith(t => blnConsultando = false);
                    // Returning true schedules the next tick in five seconds.
                    return true;
                }
                else
                {
                    // Returning false ends this timer for good; a new page instance is needed to
                    // poll again.
                    return false;
                }               
            }
            catch
            {               
                return false;
            }
        }

        /// <summary>
        /// Inicia conta os minutos da aproximação do veiculo
        /// </summary>
        private bool ObterMinitos()
        {
            // Sixty-second timer callback. Each tick adds one minute while blnContarTempo is set,
            // and dblMinitos becomes the estimate in minutes minus the minutes counted. Example:
            // dblTempoChegada 900 gives 900/60 = 15, so after 1 tick the result is 14 and after 15
            // ticks it is 0.
            try
            {
                // Polling ended: clear the count and stop this timer too.
                if (App.AtivaTread == false)
                {
                    intMinutosContar = 0;
                    return false;
                }
                if (blnContarTempo)
                {
                    intMinutosContar += 1;
                    if (dblTempoChegada > 0)
                    {
                        if (intMinutosContar > 0)
                        {
                            // Math.Round rounds halves to the even number. Example: 630/60 = 10.5,
                            // minus 1 tick gives 9.5, which rounds to 10.
                            dblMinitos = Math.Round((dblTempoChegada / 60) - intMinutosContar);
                        }
                        // Only an exact 0 resets the count and the estimate flag. Once counting
                        // passes the estimate the value turns negative, and callers, which test
                        // dblMinitos > 0, stop showing minutes.
                        if (dblMinitos == 0)
                        {
                            blnDistancia = false;
                            intMinutosContar = 0;
                        }
                        return true;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    // Counter idle: keep it at 0 so the next estimate starts counting from zero.
                    intMinutosContar = 0;
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Aguarda o monitoramento enquanto não há conexão com internet
        /// </summary>
        public async Task<bool> AguardaConexao(bool blnAguarda)
        {
            // Polls the connection check in a tight loop. With blnAguarda false it gives up after
            // three failed checks: fail, fail, fail gives intAviso 1, 2, 3 and returns false. With
            // true, the count only grows and the loop ends only when the check reports access.
            try
            {
                var internetAcesso = new InternetDisponivel();
                int intAviso = 0;
                while (!await internetAcesso.ChecarInternetDisponivel())
                {
                    intAviso++;
                    if (intAviso==3)
                    {
                        if (blnAguarda == false)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Metodo que consulta os transportados e as rotas para apresentar o monitoramento
        /// </summary>
        private async Task<bool> ConsultarTransportadoResponsavel(int intResponsavel)
        {
            // One full pass for the guardian. For each student it reads absence, institution, the
            // open route containing them and their stop positions, then the live monitor and
            // latest movement, and from those queues pins and shows toasts or alerts. It returns
            // false whenever it leaves the page or finds no students; CallWebService does not read
            // the returned bool.
            DateTime dHoje = DateTime.Now;
            string formatoData = "dd-MM-yyyy";
            string txStatusAusencia = string.Empty;
            //Resgatar sequencia
            int intIdRota = 0;
            string strLatitudeAbertura = string.Empty;
            string strLongitudeAbertura = string.Empty;
            string escola_latitude = string.Empty;
            string escola_longitude = string.Empty;
            //Resgatar sequencia aluno
            int intidtransportado = 0;
            int intTranspInstituicao = 0;
            bool blnMostrarVeiculo = false;
            string strParadas = string.Empty;
            string strAlunoEscolaSequencia = string.Empty;
            bool blnJaRotaAberta = false;
            int intRotaAbertaLida = 0;
            int intOperacao = 0;
            // Texts for monitor STATUS 1 to 3, read as strArrayStatus[STATUS - 1].
            string[] strArrayStatus = { "Rota em normalidade.",
                                        "Estamos Atrasados.",
                                        "Veículo Quebrado.",
                                      };

            string aux_nome = string.Empty;
            bool blnDesmbarcadoEscola = false;
            try
            {
                // With false the wait gives up after three failed checks. The guardian is then
                // sent back to MainMenu once, and later passes return false without alerting.
                bool respostaInternet = await AguardaConexao(false);
                if (respostaInternet == false)
                {
                    if (!blnMsgSemNet)
                    {
                        blnMsgSemNet = true;
                        await DisplayAlert("SEM INTERNET", "Por favor, verifique conexão com internet.", "Retornar");
                        await Navigation.PushModalAsync(new MainMenu(intCodigoResponsavel, intadministrador, 0, true, null, 0, 0));
                    }
                    return false;
                }

                //Consulta transportados do responsável
                lsttransportadoresponsavel = await dadostransportadosresponsavel.GetTransportadoOuResponsavelAsync(intResponsavel, false);

                //Verifica se o responsável possui transportados
                if (lsttransportadoresponsavel.Count > 0)
                {
                    Lstapresentamonitoramento.Clear();
                    for (int idx = 0; idx < lsttransportadoresponsavel.Count; idx++)
                    {
                        // Every later wait in the pass passes true, so a lost connection holds the
                        // pass at that point until access returns.
                        await AguardaConexao(true);
                        // transportado[0] is read without a count check; an empty result throws
                        // and ends the pass in the catch at the bottom.
                        transportado = await dadostransportado.GetTransportadoAsync(lsttransportadoresponsavel[idx].ID_TRANSPORTADO, 0);
                        //Verificar Ausência dos transportados
                        if (transportado[0].ID_TRANSPORTADO > 0)
                        {
                            await AguardaConexao(true);
                            // Today's absence record for this student, with the date passed as
                            // text in dd-MM-yyyy.
                            lsttransportadoretiradorota = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(dHoje.ToString(formatoData), lsttransportadoresponsavel[idx].ID_TRANSPORTADO, 0, 0, 0);
                            if (lsttransportadoretiradorota.Count > 0)
                            {
                                //Verifica se o transportado está ausente
                                if (lsttransportadoretiradorota[0].ID_STATUS_AUSENCIA == 1)
                                {
                                    // Code 1 hides the vehicle. With a single student the page
                                    // alerts once and leaves; with several it goes on to the
                                    // remaining checks.
                                    blnMostrarVeiculo = false;
                                    blnApresentar = false;
                                    if (!blnMsgForaDia)
                                    {
                                        if (lsttransportadoresponsavel.Count == 1)
                                        {
                                            blnMsgForaDia = true;
                                            await DisplayAlert("Atenção", "Aluno fora da rota do dia. Monitoramento cancelado nesta rota.", "Continuar");
                                            await Navigation.PushModalAsync(new MainMenu(intCodigoResponsavel, intadministrador, 0, true, null, 0, 0));
                                            return false;
                                        }
                                        else
                                        {
                                            blnValidarMensagem = false;
                                        }
                                    }
                                }
                                //Verifica se o transportado retia se o monitor já havia retirado
                                if (lsttransportadoretiradorota[0].ID_STATUS_AUSENCIA == 2)
                                {
                                    // Code 2 hides the vehicle and arms blnValidarMensagem, which
                                    // the code 2 alert later uses if the student also has no
                                    // movement today.
                                    retirar();
                                    blnMostrarVeiculo = false;
                                    blnApresentar = false;
                                    blnValidarMensagem = true;
                                }
                                else
                                {
                                    blnValidarMensagem = false;
                                }

                                //Obtem status da presença do aluno na rota
                                statusausencia = lsttransportadoretiradorota[0].ID_STATUS_AUSENCIA;
                                // The status table is read on every pass and scanned for the
                                // matching code; if none matches, txStatusAusencia keeps the text
                                // it already had.
                                await AguardaConexao(true);
                                lstststusausencia = await dadostabstatusausencia.GetStatusAusenciaAsync();
                                for (int idx2 = 0; idx2 < lstststusausencia.Count; idx2++)
                                {
                                    if (lstststusausencia[idx2].ID_STATUS_AUSENCIA == statusausencia)
                                    {
                                        txStatusAusencia = lstststusausencia[idx2].TX_STATUS;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                txStatusAusencia = string.Empty;
                                statusausencia = 0; // sem aviso hoje: o status do aluno anterior não vale para este
                            }

                            //Obtem a instituição do transportado
                            await AguardaConexao(true);
                            // The institution gives the administrator whose route openings are
                            // searched next, and later supplies the school pin's coordinates and
                            // name.
                            instituicaocl = await dadosinstituicao.GetInstituicaoCodigoAsync(transportado[0].ID_INSTITUICAO);

                            //Consulta a lista de transportados da rota
                            await AguardaConexao(true);
                            // All route entries of this student across routes. The sequence lookup
                            // below picks the entry for the open route from this list.
                            lstNovatransportadorota = await dadostransportadorota.GetTransportadoRotaCodigoTransportadoAsync(transportado[0].ID_TRANSPORTADO);

                            //Busca rota em andamento
                            await AguardaConexao(true);
                            // Route openings by that administrator for today; each one is checked
                            // for this student.
                            rota_abertura = await dadosrotaabertura.GetTabRota_AdministradorAberturaData(instituicaocl.ID_USUARIO_ADMINISTRADOR, dHoje.ToString(formatoData));
                            // Reset for each student, so one student's match does not carry over
                            // to the next.
                            blnJaRotaAberta = false;
                            if (rota_abertura.Count > 0)
                            {
                                foreach (Rota_Abertura rotasabertas in rota_abertura)
                                {
                                    intRotaAbertaLida = rotasabertas.ID_ROTA;

                                    //Consulta a lista de transportados da rota
                                    await AguardaConexao(true);
                                    // Called with true here and with false below. This pass scans
                                    // the first result for the student and the second for the
                                    // school stop by ID_INSTITUICAO.
                                    lstdadostransportadosnarota = await dadostransportadorota.GetTransportadoDaRotaAsync(intRotaAbertaLida, true);

                                    foreach (TransportadoRota rotaTransportados in lstdadostransportadosnarota)
                                    {
                                        if (rotaTransportados.ID_TRANSPORTADO == transportado[0].ID_TRANSPORTADO)
                                        {
                                            // Match found: remember the opening id, route id,
                                            // opening time and start coordinates for the
                                            // monitoring steps below.
                                            blnJaRotaAberta = true;
                                            itnIdRotaabertura = rotasabertas.ID_ROTA_ABERTURA;
                                            intIdRota = rotasabertas.ID_ROTA;
                                            dDataHoraAbertura = Convert.ToDateTime(rotasabertas.DATA_HORA_ABERTURA);
                                            strLatitudeAbertura = rotasabertas.LATITUDE_ABERTURA;
                                            strLongitudeAbertura = rotasabertas.LONGITUDE_ABERTURA;
                                            intidtransportado = rotaTransportados.ID_TRANSPORTADO;

                                            // Pega instituição do transportado                          
                                            await AguardaConexao(true);
                                            // The student is reloaded by id to get the institution
                                            // used to find the school stop.
                                            transportado = await dadostransportado.GetTransportadoAsync(intidtransportado, 0);
                                            if (transportado[0].ID_INSTITUICAO > 0)
                                            {
                                                intTranspInstituicao = transportado[0].ID_INSTITUICAO;
                                            }
                                            else
                                            {
                                                // No institution on the student: hide the vehicle,
                                                // and for a single student alert once and leave.
                                                blnMostrarVeiculo = false;
                                                blnApresentar = false;
                                                if (!blnMsgAluNaoAsso)
                                                {
                                                    if (lsttransportadoresponsavel.Count == 1)
                                                    {
                                                        blnMsgAluNaoAsso = true;
                                                        await DisplayAlert("Atenção", "O aluno não está associado à rota em andamento.", "Continuar");
                                                        blnValidarMensagem = false;
                                                        if (lsttransportadoresponsavel.Count == 1)
                                                        {
                                                            await Navigation.PushModalAsync(new MainMenu(intCodigoResponsavel, intadministrador, 0, true, null, 0, 0));
                                                            return false;
                                                        }
                                                    }
                                                }
                                            }

                                            //Resgatar sequencia
                                            foreach (TransportadoRota obtersequencia in lstNovatransportadorota)
                                            {
                                                // The student's entry for the open route; its
                                                // SEQUENCIA is the student's stop position.
                                                if (obtersequencia.ID_ROTA == intIdRota)
                                                {
                                                    aux_nome = lsttransportadoresponsavel[idx].TX_TRANSPORTADO;
                                                    intSequenciaAluno = obtersequencia.SEQUENCIA;

                                                    //Pesquisa as escolas na rota em andamento
                                                    await AguardaConexao(true);
                                                    lstdadostransportadosnarotaEscolas = await dadostransportadorota.GetTransportadoDaRotaAsync(intIdRota, false);

                                                    foreach (TransportadoRota obtersequenciaEscola in lstdadostransportadosnarotaEscolas)
                                                    {
                                                        // The first route entry with the student's
                                                        // institution gives the school stop's sequence and
                                                        // coordinates. If none matches, escola_latitude and
                                                        // escola_longitude stay empty strings.
                                                        if (obtersequenciaEscola.ID_INSTITUICAO == intTranspInstituicao)
                                                        {
                                                            intSequenciaEscola = obtersequenciaEscola.SEQUENCIA;
                                                            escola_latitude = obtersequenciaEscola.LATITUDE_ENDERECO;
                                                            escola_longitude = obtersequenciaEscola.LONGITUDE_ENDERECO;
                                                            break;
                                                        }
                                                    }
                                                    // Only the first entry for this route is used.
                                                    break;
                                                }
                                            }
                                        }                                        
                                        if (blnJaRotaAberta)
                                        {
                                            // Stops scanning this route's student list once the
                                            // student has been found.
                                            break;
                                        }
                                    }
                                }                                
                            }

                            // No open route includes the student. A single-student guardian is
                            // told once and sent back; with several students the pass moves on.
                            if (blnJaRotaAberta==false)
                            {
                                if (!blnMsgRotaNaoIni)
                                {
                                    if (lsttransportadoresponsavel.Count == 1)
                                    {
                                        blnMsgRotaNaoIni = true;
                                        await DisplayAlert("Atenção", "Rota ainda não iniciada. Aguarde o recebimento da mensagem de início.", "Continuar");
                                        await Navigation.PushModalAsync(new MainMenu(intCodigoResponsavel, intadministrador, 0, true, null, 0, 0));
                                        return false;
                                    }
                                }
                            }

                            //Consulta os dados para monitoramento inicial
                            if (intIdRota > 0)
                            {
                                // The route record gives the driver id, and the driver is loaded
                                // for the vehicle pin's info.
                                lstrotalc = await dadosrota.GetRotaCodigoAsync(intIdRota);
                                if (lstrotalc != null)
                                {
                                    await AguardaConexao(true);
                                    lstcondutorcl = await dadoscondutor.GetCondutorCodigoAsync(lstrotalc.ID_CONDUTOR);
                                }

                                //Monitoramento em tempo real
                                await AguardaConexao(true);
                                // Live row for the route opening, with current coordinates, STATUS
                                // and SEQUENCIA_ATUAL.
                                lstrotamonitor = await dadosrotamonitor.GetRotaMonitorIdRotaAberturaAsync(itnIdRotaabertura);
                                if (lstrotamonitor != null)
                                {
                                    // On a status change, a return to 0 clears blnDistancia, so
                                    // the next estimate is fetched from the current position.
                                    if (intSatusAntes != lstrotamonitor.STATUS)
                                    {
                                        intSatusAntes = lstrotamonitor.STATUS;
                                        if (lstrotamonitor.STATUS == 0)
                                        {
                                            blnDistancia = false;
                                        }
                                    }
                                    // 0 - Nenhum, 1-Rota Normal, 2 - Atrasado, 3 - Quebrado 
                                    if (lstrotamonitor.STATUS > 0 && lstrotamonitor.STATUS <= strArrayStatus.Length)
                                    {
                                        // Example: STATUS 2 shows strArrayStatus[1], "Estamos
                                        // Atrasados.". The toast repeats on every pass while the
                                        // status stays between 1 and 3; 0 or anything above 3
                                        // shows nothing.
                                        Android.Widget.Toast.MakeText(Android.App.Application.Context, strArrayStatus[lstrotamonitor.STATUS - 1], Android.Widget.ToastLength.Long).Show();
                                        intSatusAntes = lstrotamonitor.STATUS;
                                    }

                                    // Endereço da rota
                                    ObterEnderecoPorLatLng _enderecolatlong = new ObterEnderecoPorLatLng();
                                    // Address text returned for the vehicle's position; its
                                    // ToString() becomes the vehicle pin's label.
                                    var _endereco_proximo = await _enderecolatlong.EnderecoLatLong(Convert.ToDouble(lstrotamonitor.LATITUDE_ATUAL), Convert.ToDouble(lstrotamonitor.LONGUTUDE_ATUAL));

                                    await AguardaConexao(true);
                                    //Log de operação de rota                
                                    lstrotamovimento = await dadosrotamovimento.GetRotaMovimentoIdDataAsync(intidtransportado, dHoje.ToString(formatoData));
                                    // Movements of this student today; only the first row is read.
                                    if (lstrotamovimento.Count > 0)
                                    {

                                        intOperacao = lstrotamovimento[0].ID_TIPO_MOVIMENTO;
                                        // A movement type different from the last pass starts a
                                        // new leg, so arrival flags, distance and countdown are
                                        // reset. Example: type 1 on the last pass and type 2 now
                                        // resets everything, so the school estimate is fetched
                                        // fresh.
                                        if (intOperacao != aux_cod_operacao)
                                        {
                                            blnChegada = false;
                                            blnAjustou = false;
                                            dbldistancia = -1;
                                            blnDistancia = false;
                                            intMinutosContar = 0;
                                            dblMinitos = 0;
                                        }
                                        switch (lstrotamovimento[0].ID_TIPO_MOVIMENTO)
                                        {
                                            case 1:
                                                strTipoMocvimento = "Embarcado Residência";
                                                blnMostrarVeiculo = true;
                                                // Records that boarding at home was seen by this
                                                // page; see case 2.
                                                intMovantes = 1;
                                                break;
                                            case 2:
                                                strTipoMocvimento = "Desembarcado Escola";
                                                blnDesmbarcadoEscola = true;
                                                //Para então para não mostrar aviso de próximo                                                
                                                if (intMovantes == 1)
                                                {
                                                    // Boarding at home was seen earlier, so the rest of
                                                    // this pass still runs but both timers stop on their
                                                    // next tick.
                                                    App.AtivaTread = false;
                                                }
                                                else
                                                {
                                                    blnMostrarVeiculo = true;
                                                }
                                                // The vehicle's current stop is the school, so the
                                                // school arrival is computed and counted down.
                                                if (intSequenciaEscola == lstrotamonitor.SEQUENCIA_ATUAL)
                                                {
                                                    if (blnDistancia == false)
                                                    {
                                                        lstdistanciapontosparadaLegs = await dadosdistanciapontosparada.GetTempoDistanciaPontosParadaLegsAsync(Convert.ToDouble(lstrotamonitor.LATITUDE_ATUAL), Convert.ToDouble(lstrotamonitor.LONGUTUDE_ATUAL), Convert.ToDouble(escola_latitude), Convert.ToDouble(escola_longitude));
                                                        blnDistancia = true;
                                                        dblTempoChegada = lstdistanciapontosparadaLegs.routes[0].legs[0].duration.value;
                                                        blnContarTempo = true;
                                                    }
                                                    if (dblMinitos > 0)
                                                    {
                                                        // Within 4 minutes, one distance refresh, guarded by
                                                        // blnAjustou, decides arrival. Example: a distance
                                                        // of 180 passes the 0 to 250 test and shows the
                                                        // arrival toast, while 400 fails and the estimate
                                                        // text is kept.
                                                        if (dblMinitos <= 4)
                                                        {
                                                            if (blnChegada == false)
                                                            {
                                                                if (blnAjustou == false)
                                                                {
                                                                    lstdistanciapontosparadaLegs = await dadosdistanciapontosparada.GetTempoDistanciaPontosParadaLegsAsync(Convert.ToDouble(lstrotamonitor.LATITUDE_ATUAL), Convert.ToDouble(lstrotamonitor.LONGUTUDE_ATUAL), Convert.ToDouble(escola_latitude), Convert.ToDouble(escola_longitude));
                                                                    dbldistancia = lstdistanciapontosparadaLegs.routes[0].legs[0].distance.value;
                                                                    blnAjustou = true;
                                                                }
                                                            }
                                                            //Configura distância
                                                            if (Convert.ToInt32(dbldistancia) >= 0 && Convert.ToInt32(dbldistancia) <= 250)
                                                            {
                                                                //Para alarme e limpa variável e envia mensagem que o ônibus chegou na escola                                                                                                                            
                                                                blnChegada = true;
                                                                string strMenssagem = "Cheguei no ponto " + instituicaocl.TX_DESCRICAO + "estou a " + lstdistanciapontosparadaLegs.routes[0].legs[0].distance.text;
                                                                // Toasts and estimate texts in this branch appear
                                                                // only while the monitor STATUS is 0.
                                                                if (lstrotamonitor.STATUS == 0) Android.Widget.Toast.MakeText(Android.App.Application.Context, strMenssagem, Android.Widget.ToastLength.Long).Show();
                                                                blnContarTempo = false;
                                                            }
                                                        }
                                                        if (blnChegada == false)
                                                        {
                                                            // Replaces the movement label with an estimate:
                                                            // dblMinitos 3 gives "... chegada estimada em 3
                                                            // Minutos.".
                                                            if (lstrotamonitor.STATUS == 0) strTipoMocvimento = " ATENÇÃO! Veículo Indo para " + instituicaocl.TX_DESCRICAO + " ,chegada estimada em " + dblMinitos + " Minutos.";
                                                        }
                                                    }
                                                    blnMostrarVeiculo = true;
                                                }
                                                else
                                                {
                                                    // Vehicle not at the school stop: arm the absence
                                                    // alerts and stop the minute counter.
                                                    blnApresentar = false;
                                                    blnValidarMensagem = true;
                                                    blnContarTempo = false;
                                                }
                                                break;
                                            case 3:
                                                strTipoMocvimento = "Embarcado Escola";
                                                blnMostrarVeiculo = true;
                                                break;
                                            case 4:
                                                strTipoMocvimento = "Desembarcado Residência";
                                                // Final drop-off at home: hide the vehicle and stop
                                                // counting; the assignment below ends both timers.
                                                blnMostrarVeiculo = false;
                                                blnContarTempo = false;
                                                //Para então para não mostrar aviso de próximo
                                                App.AtivaTread = false;
                                                break;
                                        }

                                        // After school boarding the next stop is the student's
                                        // home. The home coordinates are passed only when the
                                        // vehicle's current stop is the student's, so only then
                                        // can MensagemProximo fetch an estimate.
                                        if (strTipoMocvimento == "Embarcado Escola")
                                        {
                                            if (intSequenciaAluno == lstrotamonitor.SEQUENCIA_ATUAL)
                                            {
                                                if (lstrotamonitor.STATUS == 0) await MensagemProximo(itnIdRotaabertura, intSequenciaAluno, "desembarcar", aux_nome + ", " + strTipoMocvimento, transportado[0].LATITUDE_ENDERECO_TRANSPORTE, transportado[0].LONGITUDE_ENDERECO_TRANSPORTE);
                                            }
                                            else
                                            {
                                                if (lstrotamonitor.STATUS == 0) await MensagemProximo(itnIdRotaabertura, intSequenciaAluno, "desembarcar", aux_nome + ", " + strTipoMocvimento, null, null);
                                            }
                                        }
                                        else
                                        {
                                            // Any other movement label goes out as the default
                                            // message, with no coordinates and an empty operation
                                            // word.
                                            if (lstrotamonitor.STATUS == 0) await MensagemProximo(itnIdRotaabertura, intSequenciaAluno, "", aux_nome + ", " + strTipoMocvimento, null, null);
                                        }
                                    }
                                    else
                                    {
                                        // No movement today. With absence code 2 no label is set;
                                        // otherwise the student is waiting at home, and the
                                        // vehicle shows unless the code is 1 or 2.
                                        if (statusausencia == 2)
                                        {
                                            strTipoMocvimento = string.Empty;
                                        }
                                        else
                                        {
                                            strTipoMocvimento = "Aguardando Residência";
                                            if (statusausencia > 0 && statusausencia <= 2)
                                            {
                                                blnMostrarVeiculo = false;
                                            }
                                            else
                                            {
                                                blnMostrarVeiculo = true;
                                            }
                                        }

                                    }
                                    // Vehicle pin: its status text is the one CustomMapRenderer
                                    // maps to the bus icon.
                                    if (blnMostrarVeiculo)
                                    {
                                        GerarListaPinos(Convert.ToDouble(lstrotamonitor.LATITUDE_ATUAL), Convert.ToDouble(lstrotamonitor.LONGUTUDE_ATUAL), _endereco_proximo.ToString(), "Clique para maiores informações", false, true, false);
                                    }

                                    //Verificar Ausência dos transportados
                                    if (blnMostrarVeiculo == false && statusausencia == 2 && intOperacao == 0)
                                    {
                                        // Code 2 with no movement: alert once for a single student
                                        // and leave; with several students only the flag is
                                        // cleared.
                                        if (blnValidarMensagem)
                                        {
                                            if (!blnMsgForaIda)
                                            {
                                                if (lsttransportadoresponsavel.Count == 1)
                                                {
                                                    blnMsgForaIda = true;
                                                    await DisplayAlert("Atenção", "Aluno fora do embarque na residência. Monitoramento cancelado nesta rota.", "Continuar");
                                                    await Navigation.PushModalAsync(new MainMenu(intCodigoResponsavel, intadministrador, 0, true, null, 0, 0));
                                                    return false;
                                                }
                                                else
                                                {
                                                    blnValidarMensagem = false;
                                                }
                                            }
                                        }
                                    }
                                    // Code 3 works the same way for the return trip, without the
                                    // movement check.
                                    if (blnMostrarVeiculo == false && statusausencia == 3)
                                    {
                                        if (blnValidarMensagem)
                                        {
                                            if (!blnMsgForaRet)
                                            {
                                                if (lsttransportadoresponsavel.Count == 1)
                                                {
                                                    blnMsgForaRet = true;
                                                    await Navigation.PushModalAsync(new MainMenu(intCodigoResponsavel, intadministrador, 0, true, null, 0, 0));
                                                    await DisplayAlert("Atenção", "Aluno fora do retorno da escola. Monitoramento cancelado nesta rota.", "Continuar");
                                                    return false;
                                                }
                                                else
                                                {
                                                    blnValidarMensagem = false;
                                                }
                                            }
                                        }
                                    }
                                    // While the student waits at home, the residence is pinned
                                    // too; its "Residência" status picks the home icon.
                                    if (blnMostrarVeiculo && strTipoMocvimento == "Aguardando Residência")
                                    {
                                        GerarListaPinos(Convert.ToDouble(transportado[0].LATITUDE_ENDERECO_TRANSPORTE), Convert.ToDouble(transportado[0].LONGITUDE_ENDERECO_TRANSPORTE), transportado[0].NOME_ALUNO, "Residência", true, false, false);
                                    }
                                    // Movement types 1 and 2 add the school pin; types 3 and 4 add
                                    // the residence pin.
                                    if (lstrotamovimento.Count > 0 && lstrotamovimento[0].ID_TIPO_MOVIMENTO == 1)
                                    {
                                        GerarListaPinos(Convert.ToDouble(instituicaocl.LATITUDE_ENDERECO), Convert.ToDouble(instituicaocl.LONGITUDE_ENDERECO), instituicaocl.TX_DESCRICAO, "Escola", false, false, true);
                                    }
                                    if (lstrotamovimento.Count > 0 && lstrotamovimento[0].ID_TIPO_MOVIMENTO == 2)
                                    {
                                        GerarListaPinos(Convert.ToDouble(instituicaocl.LATITUDE_ENDERECO), Convert.ToDouble(instituicaocl.LONGITUDE_ENDERECO), instituicaocl.TX_DESCRICAO, "Escola", false, false, true);
                                        // Records the time of the school drop-off.
                                        strMontarMensagem = "Data e horário : " + lstrotamovimento[0].DATA_HORA_MOVIMENTO;
                                    }
                                    if (lstrotamovimento.Count > 0 && lstrotamovimento[0].ID_TIPO_MOVIMENTO == 3)
                                    {
                                        GerarListaPinos(Convert.ToDouble(transportado[0].LATITUDE_ENDERECO_TRANSPORTE), Convert.ToDouble(transportado[0].LONGITUDE_ENDERECO_TRANSPORTE), transportado[0].NOME_ALUNO, "Residência", true, false, false);
                                    }
                                    if (lstrotamovimento.Count > 0 && lstrotamovimento[0].ID_TIPO_MOVIMENTO == 4)
                                    {
                                        GerarListaPinos(Convert.ToDouble(transportado[0].LATITUDE_ENDERECO_TRANSPORTE), Convert.ToDouble(transportado[0].LONGITUDE_ENDERECO_TRANSPORTE), transportado[0].NOME_ALUNO, "Residência", true, false, false);
                                        // The end-of-route text is built only once per page
                                        // instance.
                                        if (!blnMsgFimRota)
                                        {
                                            blnMsgFimRota = true;
                                            strMontarMensagem = "Fim de rota. Data e horário : " + lstrotamovimento[0].DATA_HORA_MOVIMENTO;
                                        }
                                    }
                                    // Waiting at home: the approach message is about boarding, and
                                    // uses the home coordinates for the estimate.
                                    if (strTipoMocvimento == "Aguardando Residência")
                                    {
                                        if (lstrotamonitor.STATUS == 0) if (lstrotamonitor.STATUS == 0) await MensagemProximo(itnIdRotaabertura, intSequenciaAluno, "embarcar.", strTipoMocvimento, transportado[0].LATITUDE_ENDERECO_TRANSPORTE, transportado[0].LONGITUDE_ENDERECO_TRANSPORTE);
                                    }
                                }
                                //Monitoramento em tempo real
                                if (lsttransportadoresponsavel.Count > 1)
                                {
                                    // With several students only one index draws. Example with two
                                    // students: on the first pass idx 0 draws, then idx 1 finds
                                    // intIdxMonitor 0, takes it and draws. On later passes idx 0
                                    // is skipped and idx 1 draws, and the markers queued for both
                                    // students are on the list by then.
                                    if (intIdxMonitor == 0 || intIdxMonitor == idx)
                                    {
                                        intIdxMonitor = idx;
                                        MarcarPontos();
                                    }
                                }
                                else
                                {
                                    MarcarPontos();
                                }
                                // This student's values are kept for the next pass;
                                // aux_cod_operacao feeds the movement-change test above.
                                aux_idrota = intIdRota;
                                aux_id_transportado = intidtransportado;
                                // A missing monitor row keeps the previous value.
                                if (lstrotamonitor != null) aux_int_sequencia_atual = lstrotamonitor.SEQUENCIA_ATUAL;
                                aux_int_seqaluno = intSequenciaAluno;
                                aux_int_sequescola = intSequenciaEscola;
                                aux_cod_operacao = intOperacao;
                            }
                        }
                    }
                    if (intIdRota == 0 && lsttransportadoresponsavel.Count == 0)
                    {
                        await DisplayAlert("Atenção", "Rota ainda não iniciada. Aguarde o recebimento da mensagem de início.", "Continuar");
                        await Navigation.PushModalAsync(new MainMenu(intCodigoResponsavel, intadministrador, 0, true, null, 0, 0));
                        return false;
                    }
                }
                else
                {
                    // No students linked to the guardian: alert once and leave; later passes
                    // return false without alerting.
                    blnMostrarVeiculo = false;
                    blnApresentar = false;
                    if (!blnMsgSemAlu)
                    {
                        blnMsgSemAlu = true;
                        await DisplayAlert("Atenção", "Você não possui alunos para serem monitorados. Solicite ao administrador do aplicativo que atualize seu cadastro.", "Continuar");
                        await Navigation.PushModalAsync(new MainMenu(intCodigoResponsavel, intadministrador, 0, true, null, 0, 0));
                    }
                    return false;
                }
                // Reached only when the pass went through all students without leaving the page.
                return true;
            }
            catch (Exception)
            {
                // Any exception, from a query, an index read or a Convert call, ends the pass
                // here. The alert and the return to MainMenu happen only once.
                blnMostrarVeiculo = false;
                blnApresentar = false;
                if (!blnMsgVerNet)
                {
                    blnMsgVerNet = true;
                    await DisplayAlert("Desculpe", "Verifique se você está conectado a internet e abra o monitoramento novamente.", "Continuar");
                    await Navigation.PushModalAsync(new MainMenu(intCodigoResponsavel, intadministrador, 0, true, null, 0, 0));
                }
                return false;
            }
        }
        #endregion
                
        #region Customizando Pin com Imagem

        /// <summary>
        /// Map subclass that carries the pin list used by CustomMapRenderer; RouteCoordinates
        /// starts as an empty list.
        /// </summary>
        public class CustomMap : Xamarin.Forms.Maps.Map
        {
            /// <summary>
            /// MarcarPontos replaces this list for each pin it adds, so after drawing it holds only
            /// the last pin.
            /// </summary>
            public List<CustomPin> CustomPins { get; set; }
            public List<Position> RouteCoordinates { get; set; }
            public CustomMap()
            {
                try
                {
                    RouteCoordinates = new List<Position>();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// In_Veiculo is copied from MarcadoresMapa.Pinoveiculo in MarcarPontos; Id and Url are not
        /// set there.
        /// </summary>
        public class CustomPin : Pin
        {
            public string Id { get; set; }
            public string Url { get; set; }
            public bool In_Veiculo { get; set; }
        } 

        /// <summary>
        /// Android renderer that builds its own markers and serves as the info window adapter. Both
        /// adapter methods return null, which lets Google Maps draw its default window with title
        /// and snippet.
        /// </summary>
        [System.Obsolete]
        public class CustomMapRenderer :
                             Xamarin.Forms.Maps.Android.MapRenderer,
                             Android.Gms.Maps.GoogleMap.IInfoWindowAdapter
        {
            List<CustomPin> customPins;
            public Android.Views.View GetInfoContents(Android.Gms.Maps.Model.Marker marker)
            {
                return null;
            }

            public Android.Views.View GetInfoWindow(Android.Gms.Maps.Model.Marker marker)
            {
                return null;
            }
            //Cria o stream...
            protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
            {
                // The click handler is removed from the old native map before a new element is
                // attached. GetMapAsync then calls OnMapReady on this renderer once the native map
                // is ready.
                try
                {
                    base.OnElementChanged(e);
                    if (e.OldElement != null)
                    {
                        NativeMap.InfoWindowClick -= OnInfoWindowClick;
                    }
                    if (e.NewElement != null)
                    {
                        // The cast requires the element to be a CustomMap; any other Map throws,
                        // and the catch below swallows it.
                        var formsMap = (CustomMap)e.NewElement;
                        // Holds the list object present when the element attached.
                        customPins = formsMap.CustomPins;
                        Control.GetMapAsync(this);
                    }
                }
                catch (Exception)
                {                    
                }
            }

            protected override void OnMapReady(Android.Gms.Maps.GoogleMap map)
            {
                try
                {
                    base.OnMapReady(map);
                    // The handler and adapter are attached only after the native map exists.
                    NativeMap.InfoWindowClick += OnInfoWindowClick;
                    NativeMap.SetInfoWindowAdapter(this);
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Empty, so taps on the info window do nothing; vehicle details come from the pin's
            /// Clicked handler in MarcarPontos.
            /// </summary>
            void OnInfoWindowClick(object sender, Android.Gms.Maps.GoogleMap.InfoWindowClickEventArgs e)
            {
            }
                        
            protected override Android.Gms.Maps.Model.MarkerOptions CreateMarker(Pin pin)
            {
                try
                {
                    var marker = new Android.Gms.Maps.Model.MarkerOptions();
                    marker.SetPosition(new Android.Gms.Maps.Model.LatLng(pin.Position.Latitude, pin.Position.Longitude));
                    marker.SetTitle(pin.Label);
                    marker.SetSnippet(pin.Address);

                    // The icon is chosen by the exact Address text that GerarListaPinos received
                    // as _status; any other text keeps the default marker. Changing the wording on
                    // one side breaks the match.
                    switch (pin.Address)
                    {
                        case "Clique para maiores informações":
                            {
                                marker.SetIcon(Android.Gms.Maps.Model.BitmapDescriptorFactory.FromResource(Resource.Drawable.busb));
                                break;
                            }
                        case "Escola":
                            {
                                marker.SetIcon(Android.Gms.Maps.Model.BitmapDescriptorFactory.FromResource(Resource.Drawable.escola2));                                
                                break;
                            }
                        case "Residência":
                            {
                                marker.SetIcon(Android.Gms.Maps.Model.BitmapDescriptorFactory.FromResource(Resource.Drawable.home));                                
                                break;
                            }
                    }
                    return marker;
                }
                catch (Exception)
                {
                    // On failure this pin gets no MarkerOptions.
                    return null;
                }
            }
        }

        #endregion

        /// <summary>
        /// Marca os pinos no mapa da aplicação do monitoramento
        /// </summary>        
        public void MarcarPontos()
        {
            // Records that a vehicle pin has been placed in this call; after that, other pins no
            // longer move the camera.
            bool blnVaiVoltaNaoPintada = false;
            try
            {
                // Pins are rebuilt from scratch from lstmarcadoresmapa, which holds every marker
                // queued since CallWebService last cleared it.
                this.customMap.Pins.Clear();
                foreach (MarcadoresMapa pontosmapa in lstmarcadoresmapa)
                {
                    CustomPin pinmarcador = new CustomPin()
                    {
                        In_Veiculo = pontosmapa.Pinoveiculo,                        
                        Type = PinType.Place,
                        Position = new Position(pontosmapa.Latitude, pontosmapa.Longitude),
                        Label = pontosmapa.Posicao,                        
                        Address = pontosmapa.Status,                                               
                    };
                    this.customMap.CustomPins = new List<CustomPin> { pinmarcador };
                    customMap.Pins.Add(pinmarcador);
                    //Clique no ponto do após posicionar
                    if (pontosmapa.Pinoveiculo == true)
                    {
                        blnVaiVoltaNaoPintada = true;
                        // The handler captures this marker's data and reads lstcondutorcl and
                        // _strVelocidadeMedia when tapped, so it shows the values those fields
                        // hold at that moment. The alert is not awaited.
                        pinmarcador.Clicked += (sender, e) => {
                            var pin = sender as Pin;
                            string strMensagemVeiculo = string.Empty;
                            strMensagemVeiculo = "Posição Veículo :" + pontosmapa.Posicao + "\n";
                            strMensagemVeiculo = strMensagemVeiculo + "Condutor :" + lstcondutorcl.TX_CONDUTOR + "\n";
                            strMensagemVeiculo = strMensagemVeiculo + "Telefone :" + lstcondutorcl.TELEFONE_CELULAR_CONDUTOR + "\n";
                            strMensagemVeiculo = strMensagemVeiculo + _strVelocidadeMedia;
                            DisplayAlert("Informações", strMensagemVeiculo, "Continuar");                            
                        };

                        // Camera example: with a vehicle pin followed by a school pin, the view
                        // centres on the vehicle and stays there; with only school and home pins,
                        // it ends on the last one.
                        this.customMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                        new Xamarin.Forms.Maps.Position(pontosmapa.Latitude, pontosmapa.Longitude), Distance.FromMiles(1)).WithZoom(10));
                    }
                    else
                    {
                        if (blnVaiVoltaNaoPintada == false)
                        {
                            this.customMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                            new Xamarin.Forms.Maps.Position(pontosmapa.Latitude, pontosmapa.Longitude), Distance.FromMiles(1)).WithZoom(10));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Checa se existem operações de ida rota ou retorno de rota
        /// </summary>
        public async Task<bool> VerificaMovimentacaoInstituicao(int _idrota, int idinstituicao)
        {
            // Returns true when any student of the institution has a movement today under the
            // current route opening. Every student is still queried after a match, the date is the
            // one fixed at page construction, and on an exception the method returns what it had
            // found so far.
            bool blComMovimento = false;
            try
            {
                //Consulta de operação dos alunos da instituição
                await AguardaConexao(true);
                // Overwrites the shared lsttransportado, and each movement query below overwrites
                // the lstrotamovimento field that the polling pass also uses.
                lsttransportado = await dadostransportado.GetTransportadoInstituicaoAsync(idinstituicao);

                foreach (Transportado alunosdainstituicao in lsttransportado)
                {
                    await AguardaConexao(true);
                    lstrotamovimento = await dadosrotamovimento.GetRotaMovimentoIdDataAsync(alunosdainstituicao.ID_TRANSPORTADO, dHoje.ToString(formatoData));
                    if (lstrotamovimento.Count > 0)
                    {
                        //Apurar se é outra rota
                        foreach (RotaMovimento obteridentrota in lstrotamovimento)
                        {
                            // Movements of other route openings on the same day are ignored.
                            if (obteridentrota.ID_ROTA_ABERTURA == itnIdRotaabertura)
                            {
                                blComMovimento = true;
                                break;
                            }
                        }
                    }
                }
                return blComMovimento;
            }
            catch
            {
                return blComMovimento;
            }
        }        

        /// <summary>
        /// Gera e chama a lista de pinos dinamicamente
        /// </summary>
        public void GerarListaPinos(double _Latitude, double _Longitude, string _posicao, string _status, bool _pinaluno, bool _pinoveiculo, bool _pinescola)
        {
            try
            {
                // Only queues the marker; nothing shows on the map until MarcarPontos reads the
                // list.
                lstmarcadoresmapa.Add(new MarcadoresMapa
                {
                    Latitude = _Latitude,
                    Longitude = _Longitude,
                    Posicao = _posicao,
                    Status = _status,
                    Pinaluno = _pinaluno,
                    Pinescola = _pinescola,
                    Pinoveiculo = _pinoveiculo,
                });
            }
            catch (Exception)
            {                
            }
        }

        /// <summary>
        /// Gera o caminho dos pontos para que um seja pintado após a chega no outro
        /// </summary>
        public void GerarListaLatLongAntes(double _latorigem, double _lngorigem, double _latdestino, double _lngdestino, int _seq_rota, int _id_Tranportado, int _id_instituicao)
        {
            try
            {
                // Coordinates are stored as text through double.ToString(), which uses the device
                // culture's decimal separator.
                lstlatitudelongitudeantes.Add(new LatitudeLongitudeAntes
                {
                    LatitudeOrigem = _latorigem.ToString(),
                    LongitudeOrigem = _lngorigem.ToString(),
                    LatitudeDestino = _latdestino.ToString(),
                    LongitudeDestino = _lngdestino.ToString(),
                    Sequencia = _seq_rota,
                    Id_Transportado = _id_Tranportado,
                    Id_instituicao = _id_instituicao,
                });
            }
            catch (Exception)
            {                
            }
        }

        /// <summary>
        /// Gera a lista de transportados para monitoramento do responsável lateral
        /// do visual.
        /// </summary>
        public void GerarListaTraportadoResponsavel(string _aluno, string _status, string _restricao, string _distancia)
        {
            try
            {
                // Adds a row to the side list, which each polling pass clears before refilling.
                Lstapresentamonitoramento.Add(new ApresentarMonitoramento
                {
                    NomeAluno = _aluno,
                    StatusTransporte = _status,
                    RestricaoDia = _restricao,
                    DistanciaTempo = _distancia,
                });
            }
            catch (Exception)
            {                
            }
        }

        /// <summary>
        /// IsLoading has a private setter, and this method and retirar are its only writers here;
        /// the polling pass calls retirar when absence code 2 is found.
        /// </summary>
        public void mostrar()
        {
            this.IsLoading = true;
        }

        public void retirar()
        {
            this.IsLoading = false;
        }

        /// <summary>
        /// Gera a mensagem do próximo operação de rota
        /// </summary>
        public async Task MensagemProximo(int _id_Rota, int int_sequencialAluno, string _str_operacao, string _msgPadrao, string _latitude, string _longitude)
        {
            // Decides which approach toast to show for the student's stop. It first checks whether
            // that stop was already processed, then whether the stop two places earlier was; only
            // then does it fetch or count down an estimate.
            string strMenssagem = string.Empty;
            try
            {
                await AguardaConexao(true);
                //Verifica se o aluno já fez o desembarque na escola               
                Lstsequenciaprocessada_verificar = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(_id_Rota, int_sequencialAluno);
                // No processed record for the student's own stop yet, so the vehicle has not
                // served it and may be close.
                if (Lstsequenciaprocessada_verificar.Count == 0)
                {
                    //Verifica se o anterior já foi
                    int intSequenciaAlunoPesquisar = int_sequencialAluno;
                    // Example: sequence 5 checks stop 3. Sequences 1 and 2 check themselves, which
                    // was just found unprocessed, so they fall to the default message.
                    if (intSequenciaAlunoPesquisar > 2)
                    {
                        intSequenciaAlunoPesquisar -= 2;
                    }
                    await AguardaConexao(true);
                    Lstsequenciaprocessada_verificar = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(_id_Rota, intSequenciaAlunoPesquisar);
                    // The stop two places earlier was processed, so the student is treated as next
                    // and an estimate is shown; otherwise only the default message appears.
                    if (Lstsequenciaprocessada_verificar.Count > 0)
                    {
                        if (blnDistancia == false)
                        {
                            // Without coordinates no estimate is fetched, and the branches below
                            // use the last leg fetched by an earlier call.
                            if (_latitude != null)
                            {
                                lstdistanciapontosparadaLegs = await dadosdistanciapontosparada.GetTempoDistanciaPontosParadaLegsAsync(Convert.ToDouble(lstrotamonitor.LATITUDE_ATUAL), Convert.ToDouble(lstrotamonitor.LONGUTUDE_ATUAL), Convert.ToDouble(_latitude), Convert.ToDouble(_longitude));
                                blnDistancia = true;
                                dblTempoChegada = lstdistanciapontosparadaLegs.routes[0].legs[0].duration.value;
                                blnContarTempo = true;
                            }
                        }
                        if (dblMinitos > 0)
                        {
                            // Within 3 minutes, one refresh of distance and duration decides
                            // arrival. Example: distance 350 with duration 180 still counts as
                            // arrived, because 180 is at most 200.
                            if (dblMinitos <= 3)
                            {
                                if (blnChegada == false)
                                {
                                    if (blnAjustou == false)
                                    {
                                        lstdistanciapontosparadaLegs = await dadosdistanciapontosparada.GetTempoDistanciaPontosParadaLegsAsync(Convert.ToDouble(lstrotamonitor.LATITUDE_ATUAL), Convert.ToDouble(lstrotamonitor.LONGUTUDE_ATUAL), Convert.ToDouble(_latitude), Convert.ToDouble(_longitude));
                                        dbldistancia = lstdistanciapontosparadaLegs.routes[0].legs[0].distance.value;
                                        dblTempoChegada = lstdistanciapontosparadaLegs.routes[0].legs[0].duration.value;
                                        blnAjustou = true;
                                    }
                                }
                                if (Convert.ToInt32(dbldistancia) <= 300 || lstdistanciapontosparadaLegs.routes[0].legs[0].duration.value <= 200)
                                {
                                    blnChegada = true;
                                    strMenssagem = "ATENÇÃO! Alerta de aproximação do veículo. ";
                                    Android.Widget.Toast.MakeText(Android.App.Application.Context, strMenssagem, Android.Widget.ToastLength.Long).Show();
                                    blnContarTempo = false;
                                }
                                else
                                {
                                    //Envia mensagem informando que está próximo do ônibus
                                    strMenssagem = "Você é o próximo a " + _str_operacao.Trim() + " Chegada estimada em " + dblMinitos + " Minutos.";
                                    Android.Widget.Toast.MakeText(Android.App.Application.Context, strMenssagem, Android.Widget.ToastLength.Long).Show();
                                }
                            }
                            else
                            {
                                //Envia mensagem informando que está próximo do ônibus
                                strMenssagem = "Você é o próximo a " + _str_operacao.Trim() + " Chegada estimada em " + dblMinitos + " Minutos.";
                                Android.Widget.Toast.MakeText(Android.App.Application.Context, strMenssagem, Android.Widget.ToastLength.Long).Show();
                            }
                        }
                        else
                        {
                            // dblMinitos not yet positive, because counting has just begun or has
                            // run past the estimate: the toast uses the leg's duration text, or a
                            // bare "next" notice when its value is 0.
                            if (lstdistanciapontosparadaLegs.routes[0].legs[0].duration.value > 0)
                            {
                                strMenssagem = "Você é o próximo a " + _str_operacao.Trim() + " Chegada estimada em " + lstdistanciapontosparadaLegs.routes[0].legs[0].duration.text;
                            }
                            else
                            {
                                strMenssagem = "Você é o próximo a " + _str_operacao.Trim();
                            }

                            Android.Widget.Toast.MakeText(Android.App.Application.Context, strMenssagem, Android.Widget.ToastLength.Long).Show();
                        }
                    }
                    else
                    {
                        // The stop two places earlier is not processed yet, so only the default
                        // message is shown.
                        Android.Widget.Toast.MakeText(Android.App.Application.Context, _msgPadrao, Android.Widget.ToastLength.Long).Show();
                    }
                }
                else
                {
                    // The student's own stop was already processed: show the default message and
                    // stop the minute counter.
                    Android.Widget.Toast.MakeText(Android.App.Application.Context, _msgPadrao, Android.Widget.ToastLength.Long).Show();
                    blnContarTempo = false;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
