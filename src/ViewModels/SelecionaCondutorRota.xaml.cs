/*
 * Lets a driver pick one of their routes, watch today's absence restrictions for the route's
 * passengers, and start the route. The constructor loads the driver's name and routes. Picking a
 * route loads today's restriction rows, snapshots them, and starts a 30-second timer that reloads
 * and diffs them against the snapshot, alerting on changes. Starting the service checks GPS and
 * asks for confirmation. If the route has no opening record today, it saves one with the current
 * position, writes restrictions derived from the weekly calendar, and notifies guardians; it then
 * adds the map, cancel and legend tabs. The page shares state through static App flags
 * (BlnConsultarRestricao drives the timer), through _intcodrota, and through the current and
 * snapshot restriction lists.
 */
using VelnoZa.Models;
using VelnoZa.Service;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System.Text;
using Newtonsoft.Json;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelecionaCondutorRota : TabbedPage
    {
        /// <summary>
        /// Data-access objects are created once in the constructor and reused for every server call
        /// this page makes.
        /// </summary>
        private DadosCondutor dadoscondutor;
        private DadosRotaAbertura dadosrotaabertura;
        private Rota_Abertura rota_abertura;
        private CondutorCL condutorcl_lista;
        private DadosTransportado dadostransportado;
        private List<Transportado> transportado;
        private DadosRota dadosrota;
        private List<RotaCL> rotacl;
        private DadosTransportadoRota dadostransportadorota;

        private List<TransportadoRota> transportadorota;
        private DadosTransportadosResponsavelSMS dadostransportadosresponsavelsms;
        private List<TransportadoResponsavelSMS> transportadoresponsavelSMS;
        private DadosTransportadoDataSuspensao dadostransportadorotasuspensao;
        private ContaNumeroRegistros contanumeroregistros;
        private DadosTransportadoRetiradoRota dadostransportadoretiradorota;
        private List<TransportadoRetiradoRota> lsttransportadoretiradorota;
        private List<RestricaoCopia> lstrestricaocopia;

        /// <summary>
        /// Route chosen in lstRota. It is 0 until a route is picked, and while it is 0
        /// CallAtualizarLista keeps its timer alive without querying.
        /// </summary>
        private int _intcodrota;
        /// <summary>
        /// Set the first time one of the load or map catch blocks handles an error. Once it is
        /// true, those blocks stay silent for the rest of the page's life, so a single connection
        /// alert covers them all.
        /// </summary>
        private bool bolMensApresentada = false;
        /// <summary>
        /// Passed to MapaVeiculo. It is true when the map is opened for review through
        /// BtnConsultarMapa and false when it is opened by starting the service.
        /// </summary>
        private bool blnConferencia = false;
        /// <summary>
        /// Period flags set by MarcarPeriodo from the hour of day.
        /// </summary>
        private bool blnMatutino = false;
        private bool blnVespertino = false;
        private bool blnNoturno = false;

        /// <summary>
        /// Start at 0 in the constructor and are the values GravarAberturaRota sends as the
        /// IN_*_ENVIADO fields.
        /// </summary>
        private int in_matutino;
        private int in_vespertino;
        private int in_noturno;
        private bool blnAlterar = false;
        /// <summary>
        /// Id of today's opening record for the route, read by RegistrarRotaDia. Until a route is
        /// started on this page it is 0, so a review map gets 0, and GravarAberturaRota also sends
        /// it as ID_ROTA_ABERTURA.
        /// </summary>
        private int intCodigoRotaAbertura;

        /// <summary>
        /// Driver id from the constructor. When it is 0, route selection never enables
        /// BtnIniciarServico and never starts the refresh timer.
        /// </summary>
        private int intcodigoCondutor;
        private int intIdAdministrdor;

        public SelecionaCondutorRota(int _id_condutor)
        {
            InitializeComponent();

            // AtivaTread is cleared while the page loads; BtnIniciarServico_Clicked sets it again
            // once a route starts.
            App.AtivaTread = false;

            App.blnMovimentaVeiculo = true;

            intcodigoCondutor = _id_condutor;
            in_matutino = 0;
            in_vespertino = 0;
            in_noturno = 0;
            intCodigoRotaAbertura = 0;

            dadoscondutor = new DadosCondutor();
            dadosrota = new DadosRota();
            dadostransportadorota = new DadosTransportadoRota();
            dadostransportadorotasuspensao = new DadosTransportadoDataSuspensao();
            dadosrotaabertura = new DadosRotaAbertura();
            dadostransportadosresponsavelsms = new DadosTransportadosResponsavelSMS();
            dadostransportadoretiradorota = new DadosTransportadoRetiradoRota();
            dadostransportado = new DadosTransportado();
            lstrestricaocopia = new List<RestricaoCopia>();

            // Both loaders are async void, so they run concurrently, the constructor returns
            // before either finishes, and their errors are handled only inside them.
            ConsultarCondutores(_id_condutor);
            ConsultarRotas(_id_condutor);

            // Both buttons stay off until lstRota_SelectedIndexChanged handles a route choice.
            BtnIniciarServico.IsEnabled = false;
            BtnConsultarMapa.IsEnabled = false;
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so this page cannot be left that way.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Handles a route choice. It pauses GPS monitoring, next-student logic and restriction
        /// polling, drops the old snapshot and removes the tabs of a started route. It then loads
        /// the new route's restrictions. For a known driver it also restarts polling, starts the
        /// 30-second timer and enables the start button after 6 seconds. Every exception is
        /// swallowed.
        /// </summary>
        private async void lstRota_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                App.BlnAtivaMonitoramentoGps = false;
                App.AtivarProximoAluno = false;
                App.BlnConsultarRestricao = false;

                // With an empty snapshot, GerarListaRestricaoCopia takes its first-load branch,
                // which announces every ORIGEM 1 row instead of only the differences.
                lstrestricaocopia.Clear();

                // With four children, the last three are the map, cancel and legend tabs appended
                // by RegistrarRotaDia; removing them leaves only the pages that existed before the
                // route was started.
                if (Children.Count == 4)
                {
                    Children.RemoveAt(Children.Count() - 1);
                    Children.RemoveAt(Children.Count() - 1);
                    Children.RemoveAt(Children.Count() - 1);

                    // Toasts go straight to the Android API, which ties this path to Android.
                    Android.Widget.Toast.MakeText(Android.App.Application.Context, $"Parando serviços.", Android.Widget.ToastLength.Long).Show();
                }
                else {
                    // For any other tab count, restriction polling is turned back on before the
                    // load.
                    App.BlnConsultarRestricao = true;
                    Android.Widget.Toast.MakeText(Android.App.Application.Context, $"Preparando ambiente.", Android.Widget.ToastLength.Long).Show();
                }

                // SelectedIndex is -1 when nothing is selected, so the load only runs for a real
                // choice.
                if (lstRota.SelectedIndex >= 0)
                 {
                       RotaCL rota = lstRota.SelectedItem as RotaCL;
                       _intcodrota = rota.ID_ROTA;

                        // Awaited so the snapshot and the first alert are done before the buttons
                        // and timer change.
                        await ConsultarTransportados(_intcodrota);

                        BtnConsultarMapa.IsEnabled = true;
                        // A driver id of 0 allows browsing a route's list and map, but not
                        // starting it or polling.
                        if (intcodigoCondutor == 0)
                        {
                            BtnIniciarServico.IsEnabled = false;
                            App.BlnConsultarRestricao = false;
                        }
                    else
                    {
                        App.BlnConsultarRestricao = true; 
                        BtnIniciarServico.IsEnabled = false;
                        // Device.StartTimer calls CallAtualizarLista every 30 seconds until it
                        // returns false. Each route selection registers another timer, and all of
                        // them stop at the first tick that sees BlnConsultarRestricao false.
                        Device.StartTimer(new TimeSpan(0, 0, 30), CallAtualizarLista);

                        await Task.Delay(6000);
                        BtnIniciarServico.IsEnabled = true;
                    }
                 }
            }
            catch
            {
            }
        }

        //METODO ABRIR CONDUTOR
        private async void ConsultarCondutores(int _id_condutor)
        {
            try
            {
                App.BlnAtivaMonitoramentoGps = false;

                // A non-positive id skips the lookup and leaves lblNome untouched.
                if (_id_condutor > 0)
                    {
                        condutorcl_lista = await dadoscondutor.GetCondutorCodigoAsync(_id_condutor);
                        // A null result shows an alert and returns before the label and
                        // administrator id are set.
                        if (condutorcl_lista == null)
                        {
                            await DisplayAlert("Atenção", "Condutor escolhido não possui rotas para o dia.", "Continuar");
                            return;
                        }

                        lblNome.Text = condutorcl_lista.TX_CONDUTOR;
                        intIdAdministrdor = condutorcl_lista.ID_USUARIO_ADMINISTRADOR;
                    }

            }
            catch
            {
                // Only the first failure on the page alerts, because the flag is shared with the
                // other load methods.
                if (!bolMensApresentada)
                {
                    bolMensApresentada = true;
                    await DisplayAlert("Atenção", "Por favor, verifique a conexão com a internet.", "Continuar");
                }
            }
        }

        private async void ConsultarRotas(int _intcodcondutor)
        {
            try
            {
                // With no positive driver id, lstRota keeps no items, so a route can never be
                // chosen.
                if (_intcodcondutor > 0)
                {
                    rotacl = await dadosrota.GetRotarCondutorAsync(_intcodcondutor);

                    if (rotacl.Count == 0)
                    {
                        await DisplayAlert("Atenção", "Condutor escolhido não possui rotas cadastradas.", "Continuar");
                        return;
                    }

                    // Routes are bound sorted by TX_ROTA, so list order does not follow the
                    // service's order.
                    lstRota.ItemsSource = rotacl.OrderBy(item => item.TX_ROTA).ToList();
                }
            }
            catch
            {
                if (!bolMensApresentada)
                {
                    bolMensApresentada = true;
                    await DisplayAlert("Verifique Conexão Internet", "Por favor, verifique a conexão com a internet.", "Continuar");
                }
            }
        }

        /// <summary>
        /// Fetches today's restriction rows for the route, with the date formatted as dd-MM-yyyy,
        /// and binds them sorted by ORIGEM_NOME_ALUNO. It then diffs them against the snapshot. It
        /// is called on route selection, on item taps and by the timer, and the timer's call is not
        /// awaited.
        /// </summary>
        public async Task ConsultarTransportados(int _codigCoRota)
        {
            DateTime dHoje = DateTime.Now;

            string formato_traco = "dd-MM-yyyy";

            try
            {
                lsttransportadoretiradorota = await dadostransportadoretiradorota.GetRetiradaPorDataRota(dHoje.ToString(formato_traco), _codigCoRota);

                LstListaTranspRota.ItemsSource = lsttransportadoretiradorota.OrderBy(item => item.ORIGEM_NOME_ALUNO).ToList();

                LstListaTranspRota.SelectedItem = -1;

                await GerarListaRestricaoCopia();

            }
            catch
            {
                // Failures here only set the shared flag, without an alert, which also silences
                // later connection alerts elsewhere on the page.
                if (!bolMensApresentada)
                {
                    bolMensApresentada = true;
                }
            }
        }

        /// <summary>
        /// Compares today's rows in lsttransportadoretiradorota with the snapshot in
        /// lstrestricaocopia, builds one alert text, replaces the snapshot with today's rows and
        /// shows the alert. With an empty snapshot and rows present, it instead fills the snapshot
        /// and announces every ORIGEM 1 row, without checking for removals.
        /// </summary>
        public async Task GerarListaRestricaoCopia()
        {
           // Indexed by ID_STATUS_AUSENCIA, where 1 to 3 are labels and index 0 is left null. For
           // a student X with status 2 the line reads "X - AUSENTE IDA"; with status 0 the null
           // prints as empty, so Trim leaves "X -".
           string[] tiporestricao = new string[4];
           tiporestricao[1] = "AUSENTE ROTA DO DIA";
           tiporestricao[2] = "AUSENTE IDA";
           tiporestricao[3] = "AUSENTE RETORNO";
           string strMensagem=string.Empty;
           bool blnEncontrado = false;

            try
            {

                if  ((lstrestricaocopia.Count == 0) && (lsttransportadoretiradorota.Count > 0))
                    {
                        foreach (TransportadoRetiradoRota dadoscopia in lsttransportadoretiradorota)
                        {
                            lstrestricaocopia.Add(new RestricaoCopia
                            {
                                ID_TRANSPORTADO = dadoscopia.ID_TRANSPORTADO,
                                NOME_ALUNO = dadoscopia.NOME_ALUNO,
                                ID_STATUS_AUSENCIA = dadoscopia.ID_STATUS_AUSENCIA,
                                ORIGEM = dadoscopia.ORIGEM
                            });

                            // Only ORIGEM 1 rows are announced. Rows that
                            // GravarRestricaoCalendario writes carry ORIGEM 2, so they enter the
                            // snapshot silently.
                            if (dadoscopia.ORIGEM == 1)
                            {
                                // Entries in the alert are separated by a blank line.
                                if (strMensagem != string.Empty)
                                {
                                    strMensagem += "\n\n";
                                }

                                strMensagem += $"{dadoscopia.NOME_ALUNO} - {tiporestricao[dadoscopia.ID_STATUS_AUSENCIA]}".Trim();
                            }
                        }

                        if (strMensagem != string.Empty)
                        {
                            await DisplayAlert("RESPONSÁVEL INFORMA", strMensagem, "Continuar");
                        }
                    // Returning here skips the diff and never sets appblnMudouRestricao, so a
                    // first load is never flagged as a change.
                    return;
                    }

                    // When both lists are empty the snapshot stays empty, so the next call again
                    // takes the first-load branch.
                    if ((lstrestricaocopia.Count == 0) && (lsttransportadoretiradorota.Count == 0))
                    {
                        return;
                    }

               // New or changed entries in today's list are announced, and only those with
               // ORIGEM 1. Snapshot entries missing from today's list are also announced as
               // removed, whatever their origin.
               // Example: snapshot {A:1}, today {A:2, C:3}. A and C are announced if they have
               // ORIGEM 1, and A:1 is called removed.
               if (lsttransportadoretiradorota.Count > 0)
                {
                    // A row counts as found only when some snapshot entry has both the same
                    // ID_TRANSPORTADO and the same status; the break keeps that match, while a
                    // mismatch leaves the flag false.
                    foreach (TransportadoRetiradoRota dadosconferir_bd in lsttransportadoretiradorota)
                    {
                        blnEncontrado = false;
                        foreach (RestricaoCopia dadosconferirCopia in lstrestricaocopia)
                        {
                            if (dadosconferir_bd.ID_TRANSPORTADO == dadosconferirCopia.ID_TRANSPORTADO)
                            {
                                if (dadosconferir_bd.ID_STATUS_AUSENCIA == dadosconferirCopia.ID_STATUS_AUSENCIA)
                                {
                                    blnEncontrado = true;
                                    break;
                                }
                                else
                                {
                                    blnEncontrado = false;
                                }
                            }
                            else {
                                blnEncontrado = false;
                            }
                        }
                       

                        if (!blnEncontrado)
                        {
                            if (dadosconferir_bd.ORIGEM == 1)
                            {
                                if (strMensagem != string.Empty)
                                {
                                    strMensagem += "\n\n";
                                }

                                strMensagem += $"{dadosconferir_bd.NOME_ALUNO} - {tiporestricao[dadosconferir_bd.ID_STATUS_AUSENCIA]}".Trim();
                            }
                        }
                    }
                }
                // A status change on one passenger yields two lines: the new status from the pass
                // above and the old status marked REMOVIDA here.
                if (lstrestricaocopia.Count > 0)
                {
                    foreach (RestricaoCopia dadosconferircopia in lstrestricaocopia)
                    {
                        blnEncontrado = false;
                        foreach (TransportadoRetiradoRota dadosconferir_bd in lsttransportadoretiradorota)
                        {
                            if (dadosconferircopia.ID_TRANSPORTADO == dadosconferir_bd.ID_TRANSPORTADO)
                            {
                                if (dadosconferircopia.ID_STATUS_AUSENCIA == dadosconferir_bd.ID_STATUS_AUSENCIA)
                                {
                                    blnEncontrado = true;
                                    break;
                                }
                                else
                                {
                                    blnEncontrado = false;
                                }
                            }
                            else
                            {
                                blnEncontrado = false;
                            }
                        }

                        if (!blnEncontrado)
                        {
                            if (strMensagem != string.Empty)
                            {
                                strMensagem += "\n\n";
                            }

                            strMensagem += $"{dadosconferircopia.NOME_ALUNO} - {tiporestricao[dadosconferircopia.ID_STATUS_AUSENCIA]}".Trim() + "\nRestrição REMOVIDA.";
                        }
                    }
                }

                // The snapshot is rebuilt from today's rows on every diff, so each change is
                // reported once and the next tick compares against this state.
                lstrestricaocopia.Clear();
                foreach (TransportadoRetiradoRota dadoscopia in lsttransportadoretiradorota)
                {
                    lstrestricaocopia.Add(new RestricaoCopia
                    {
                        ID_TRANSPORTADO = dadoscopia.ID_TRANSPORTADO,
                        NOME_ALUNO = dadoscopia.NOME_ALUNO,
                        ID_STATUS_AUSENCIA = dadoscopia.ID_STATUS_AUSENCIA,
                        ORIGEM = dadoscopia.ORIGEM
                    });
                }

                if (strMensagem != string.Empty)
                {
                    // This global flag is raised only when the diff produced text, and it is not
                    // cleared on this page.
                    App.appblnMudouRestricao  = true;
                    await DisplayAlert("RESPONSÁVEL INFORMA", strMensagem, "Continuar");
                }        
            }
            catch (Exception){
                
            }
        }

        /// <summary>
        /// Opens the route map in review mode without creating an opening record. GPS must be
        /// enabled, and on success the new map tab is selected.
        /// </summary>
        private async void BtnConsultarMapa_Clicked(object sender, EventArgs e)
        {
            try
            {
                blnConferencia = true;

                var locator = CrossGeolocator.Current;

                if (!locator.IsGeolocationEnabled)
                {
                    await DisplayAlert("Ligue o GPS", "Não foi possível localizar posição atual. \nMapa não apresentado.", "Continuar");
                    BtnConsultarMapa.IsEnabled = true;
                    BtnIniciarServico.IsEnabled = true;
                    return;
                }

                // With exactly two children the last one is removed before adding, so repeated
                // clicks replace that tab; with any other count the map is simply appended.
                if (Children.Count == 2)
                {
                    Children.RemoveAt(Children.Count() - 1);
                }

                // intCodigoRotaAbertura is 0 unless a route was started earlier on this page.
                Children.Add(new MapaVeiculo(_intcodrota, blnConferencia, intCodigoRotaAbertura));
                SelectedItem = Children[Children.Count() - 1];
            }
            catch
            {
                if (!bolMensApresentada)
                {
                    bolMensApresentada = true;
                    await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
                }
            }   
        }

        /// <summary>
        /// Starts the chosen route. Both buttons are disabled while it runs and are re-enabled when
        /// GPS is off, when the user answers "Não", or when an exception occurs. On "Sim" it counts
        /// today's opening records for the route. With none, it reads the position, saves the
        /// opening, writes calendar restrictions and notifies guardians, in that order; otherwise
        /// it reuses the existing opening. Finally it removes appended tabs and builds new ones.
        /// </summary>
        private async void BtnIniciarServico_Clicked(object sender, EventArgs e)
        {
            BtnIniciarServico.IsEnabled = false;
            BtnConsultarMapa.IsEnabled = false;

            try
            {
                App.AtivarProximoAluno = false;
                App.AtivaTread = false;
                blnConferencia = false;

                var locator = CrossGeolocator.Current;

                if (!locator.IsGeolocationEnabled)
                {
                    await DisplayAlert("Ligue o GPS", "Não foi possível localizar posição atual. \nMapa não apresentado.", "Continuar");
                    BtnConsultarMapa.IsEnabled = true;
                    BtnIniciarServico.IsEnabled = true;
                    return;
                }

                DateTime dHoje = DateTime.Now;
                string formato_traco = "dd-MM-yyyy";
                string formato_hora = "dd-MM-yyyy HH:mm:ss";
                string strTexto = "Confirma o operação para a rota ?";

                bool resp = await DisplayAlert("Atenção!", strTexto, "Sim", "Não");
                if (resp)
                {
                    App.blnMovimentaVeiculo = true;

                    // The count is per route and day, so a second start on the same day skips the
                    // insert, the calendar restrictions and the notifications.
                    contanumeroregistros = await dadosrotaabertura.GetRotaAberturaContaRegistrosAsync(dHoje.ToString(formato_traco), _intcodrota);

                    if (contanumeroregistros.QuantidadeRegistros == 0)
                    {
                        blnAlterar = false;

                        // DesiredAccuracy is in metres for Plugin.Geolocator.
                        locator.DesiredAccuracy = 50;
                        Position position = await locator.GetPositionAsync();

                        double _dblLatitude_atual = position.Latitude;
                        double _dbllongitude_atual = position.Longitude;

                        // Both calls catch their own errors and show alerts, so a failure in
                        // either still lets the tabs be built.
                        await GravarAberturaRota(dHoje.ToString(formato_hora), _dblLatitude_atual, _dbllongitude_atual);
                        await EnviarPushResponsaveis(_intcodrota);
                    }
                    else
                    {
                        blnAlterar = true;
                    }

                    // Removes a trailing review map (two children), or the last four children,
                    // which are a review map plus the three route tabs (five children), before
                    // RegistrarRotaDia appends fresh ones.
                    if (Children.Count == 2)
                    {
                        Children.RemoveAt(Children.Count() - 1);
                    }

                    if (Children.Count == 5)
                    {
                        Children.RemoveAt(Children.Count() - 1);
                        Children.RemoveAt(Children.Count() - 1);
                        Children.RemoveAt(Children.Count() - 1);
                        Children.RemoveAt(Children.Count() - 1);
                    }

                    // RegistrarRotaDia is async void and not awaited, so the flags below are set
                    // before the opening record is read and before the tabs exist.
                    RegistrarRotaDia();

                    App.AtivarProximoAluno = true;
                    App.blnThredRodando = true;
                    App.AtivaTread = true;
                    App.BlnConsultarRestricao = true;
                }
                else
                {
                    BtnIniciarServico.IsEnabled = true;
                    BtnConsultarMapa.IsEnabled = true;
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Ocorreu um problema ao iniciar a rota. Por favor, repita o procedimento.", "OK");
                BtnIniciarServico.IsEnabled = true;
                BtnConsultarMapa.IsEnabled = true;
            }
        }

        /// <summary>
        /// Reads today's opening record for the route to get its id and appends the map, cancel and
        /// legend tabs built with it. SelectedItem points at the child just before the three new
        /// tabs, then CurrentPage switches to Children[1]. If the read fails, no tabs are added.
        /// </summary>
        private async void RegistrarRotaDia()
        {
            DateTime dHojeSemHora = DateTime.Now;
            string formato = "dd-MM-yyyy";

            // MarcarPeriodo runs outside the try and swallows its own errors.
            MarcarPeriodo();

            try
            {
                rota_abertura = await dadosrotaabertura.GetRotaAberturaDataIdRotaAsync(dHojeSemHora.ToString(formato), _intcodrota);
                intCodigoRotaAbertura = rota_abertura.ID_ROTA_ABERTURA;

                Children.Add(new MapaVeiculo(_intcodrota, blnConferencia, intCodigoRotaAbertura));
                Children.Add(new CancelaMapaVeiculo(_intcodrota, intCodigoRotaAbertura));
                Children.Add(new LegendMapaVeiculo());

                SelectedItem = Children[Children.Count() - 4];
                CurrentPage = Children[1];
            }
            catch (Exception)
            {
                if (!bolMensApresentada)
                {
                    bolMensApresentada = true;
                    await DisplayAlert("Aviso", "Não foi possível abrir o mapa. Repita a operação.", "OK");
                }
            }
        }

        /// <summary>
        /// Sends one FCM notification, carrying the start time in dd/MM/yyyy HH:mm:ss, to each
        /// guardian of the route whose TOKEN is not empty. A failed HTTP status shows a toast
        /// naming the student, and the loop goes on. An exception ends the loop with a single
        /// alert, and an empty guardian list shows an alert instead.
        /// </summary>
        private async Task EnviarPushResponsaveis(int _intcodigorota)
        {
            DateTime dHoje = DateTime.Now;
            string formato_hora = "dd/MM/yyyy HH:mm:ss";
            string strJson = string.Empty;

            try
            {
                // One HttpClient is built per call and reused for every post in the loop.
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "key=<FCM_SERVER_KEY>");
                // The trailing slash makes the relative "send" resolve to the fcm/send path;
                // without it, the last segment would be replaced.
                client.BaseAddress = new Uri("https://fcm.googleapis.com/fcm/");

                transportadoresponsavelSMS = await dadostransportadosresponsavelsms.GetTransportadoResponsavelCodigoRotaSMSAsync(_intcodigorota);

                if (transportadoresponsavelSMS.Count > 0)
                {
                    foreach (TransportadoResponsavelSMS responsavel in transportadoresponsavelSMS)
                    {
                        string strTexto = "Inicio da rota : " + dHoje.ToString(formato_hora) + ". Se desejar, acompanhe a rota pelo aplicativo.";

                        if (responsavel.TOKEN != string.Empty)
                        {
                            var dadosPush = new
                            {
                                to = responsavel.TOKEN,
                                notification = new
                                {
                                    title = "Sr(a) Responsável",
                                    body = strTexto,
                                    click_action = "abrerota"
                                }
                            };

                            // The anonymous object serializes to a JSON body with "to" and a
                            // nested "notification" holding title, body and click_action.
                            strJson = JsonConvert.SerializeObject(dadosPush);
                            StringContent conteudo = new StringContent(strJson, Encoding.UTF8, "application/json");
                            HttpResponseMessage resposta = await client.PostAsync("send", conteudo);

                            if (!resposta.IsSuccessStatusCode)
                            {
                                Android.Widget.Toast.MakeText(Android.App.Application.Context, "Falha ao avisar o responsável por " + responsavel.NOME_ALUNO, Android.Widget.ToastLength.Long).Show();
                            }
                        }
                    }
                }
                else
                {
                    await DisplayAlert("Atenção", "Não existem responsáveis atrelados aos transportados desta rota.", "OK");
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Não foi possível avisar os responsáveis sobre abertura de rota.", "OK");
            }
        }

        /// <summary>
        /// Sets a period flag from the current hour: below 11 is morning, 11 to 18 inclusive is
        /// afternoon, and above 18 is night. For example, 18:59 gives hour 18, which is afternoon,
        /// and 19:00 is night. This method only ever sets flags to true, so repeated calls can
        /// leave more than one set.
        /// </summary>
        private void MarcarPeriodo()
        {
            try
            {
                string formato = "HH:mm:ss";
                DateTime dAgora = DateTime.Now;
                string strHora = dAgora.ToString(formato);
                // The hour is the text before the first colon, so "07:45:10" gives "07" and then
                // 7.
                string strSoHora = strHora.Substring(0, strHora.IndexOf(":"));
                double dblHora = Convert.ToInt32(strSoHora);

                if (dblHora < 11)
                {
                    blnMatutino = true;
                }

                if (dblHora >= 11 && dblHora <= 18)
                {
                    blnVespertino = true;
                }

                if (dblHora > 18)
                {
                    blnNoturno = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reloads the restriction list when a row is tapped, then clears AtivarProximoAluno and
        /// BlnConsultarRestricao. Clearing the latter makes the next timer tick return false and
        /// stop polling.
        /// </summary>
        private async void LstListaTranspRota_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // The list items are TransportadoRetiradoRota; a tapped row reloads the list.
                TransportadoRetiradoRota transportadoSelecionado = e.SelectedItem as TransportadoRetiradoRota;

                if (transportadoSelecionado != null)
                {
                    await ConsultarTransportados(_intcodrota);
                }

                // These flags are cleared even when the selected item is null and no reload
                // happened.
                App.AtivarProximoAluno = false;
                App.BlnConsultarRestricao = false;
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Erro ao abrir formulário. Por favor, tente novamente.", "OK");
            }
        }

        /// <summary>
        /// Inserts today's opening record with the start timestamp, the in_* flags and the position
        /// as text, then writes the calendar restrictions. If the insert throws, the calendar step
        /// is skipped and an alert is shown.
        /// </summary>
        public async Task GravarAberturaRota(string strDataHoje, double _latitude_abertura, double _longitude_abertura)
        {
            try
            {
                Rota_Abertura novoRota_Abertura = new Rota_Abertura
                {
                    ID_ROTA_ABERTURA = intCodigoRotaAbertura,
                    ID_ROTA = _intcodrota,
                    DATA_HORA_ABERTURA = strDataHoje,
                    IN_MATUTINO_ENVIADO = in_matutino,
                    IN_VESPERTINO_ENVIADO = in_vespertino,
                    IN_NOTURNO_ENVIADO = in_noturno,
                    LATITUDE_ABERTURA = _latitude_abertura.ToString(),
                    LONGITUDE_ABERTURA = _longitude_abertura.ToString()
                };

                await dadosrotaabertura.AddRotaAberturaAsync(novoRota_Abertura);
                await GravarRestricaoCalendario(strDataHoje, _intcodrota);
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Ocorreu um problema ao gravar a abertura da rota.", "OK");
            }
        }

        /// <summary>
        /// For each passenger returned for the route, derives today's absence status from the
        /// weekday flags. When that status is nonzero and no matching restriction exists for the
        /// day, it inserts one with ORIGEM 2 for the passenger's institution. One exception aborts
        /// the loop for the remaining passengers.
        /// </summary>
        public async Task GravarRestricaoCalendario(string strDataHoje, int id_rota)
        {
            string formato = "dd-MM-yyyy";

            try
            {
                transportadorota = await dadostransportadorota.GetTransportadoDaRotaAsync(id_rota, true);

                // strDataHoje is in dd-MM-yyyy HH:mm:ss and is parsed with the device culture.
                // DayOfWeek is 0 for Sunday through 6 for Saturday; Sunday has no case, so its
                // status stays 0.
                DateTime _hojeDate = DateTime.Parse(strDataHoje);
                int intdiaSemana = (int)_hojeDate.DayOfWeek;

                foreach (TransportadoRota leituralista in transportadorota)
                {
                    int intstatus_ausencia = 0;

                    // An IN_*_SO_IDA flag gives 3, the "AUSENTE RETORNO" index in
                    // GerarListaRestricaoCopia, and an IN_*_SO_VOLTA flag gives 2, "AUSENTE IDA".
                    // With both set, 2 wins because it is checked last; for example, Wednesday (3)
                    // with only IN_QUARTA_SO_IDA set gives 3.
                    switch (intdiaSemana)
                    {
                        case 1:
                            if (leituralista.IN_SEGUNDA_SO_IDA == 1)
                            {
                                intstatus_ausencia = 3;
                            }
                            if (leituralista.IN_SEGUNDA_SO_VOLTA == 1)
                            {
                                intstatus_ausencia = 2;
                            }
                            break;
                        case 2:
                            if (leituralista.IN_TERCA_SO_IDA == 1)
                            {
                                intstatus_ausencia = 3;
                            }
                            if (leituralista.IN_TERCA_SO_VOLTA == 1)
                            {
                                intstatus_ausencia = 2;
                            }
                            break;
                        case 3:
                            if (leituralista.IN_QUARTA_SO_IDA == 1)
                            {
                                intstatus_ausencia = 3;
                            }
                            if (leituralista.IN_QUARTA_SO_VOLTA == 1)
                            {
                                intstatus_ausencia = 2;
                            }
                            break;
                        case 4:
                            if (leituralista.IN_QUINTA_SO_IDA == 1)
                            {
                                intstatus_ausencia = 3;
                            }
                            if (leituralista.IN_QUINTA_SO_VOLTA == 1)
                            {
                                intstatus_ausencia = 2;
                            }
                            break;
                        case 5:
                            if (leituralista.IN_SEXTA_SO_IDA == 1)
                            {
                                intstatus_ausencia = 3;
                            }
                            if (leituralista.IN_SEXTA_SO_VOLTA == 1)
                            {
                                intstatus_ausencia = 2;
                            }
                            break;
                        case 6:
                            if (leituralista.IN_SABADO_SO_IDA == 1)
                            {
                                intstatus_ausencia = 3;
                            }
                            if (leituralista.IN_SABADO_SO_VOLTA == 1)
                            {
                                intstatus_ausencia = 2;
                            }
                            break;
                    }

                    // The existence check runs for every passenger, even with status 0, and passes
                    // responsible id 0. It also overwrites lsttransportadoretiradorota, the list
                    // GerarListaRestricaoCopia diffs, until the next ConsultarTransportados call.
                    if (!await ExisteRestricaoDiaTransportado(strDataHoje, leituralista.ID_TRANSPORTADO, 0, intstatus_ausencia))
                    {
                        if (intstatus_ausencia > 0)
                        {
                            // Only the first returned row supplies the institution; a passenger
                            // whose ID_INSTITUICAO is 0 or less gets an alert instead of an
                            // insert.
                            transportado = await dadostransportado.GetTransportadoAsync(leituralista.ID_TRANSPORTADO, 0);

                            if (transportado[0].ID_INSTITUICAO > 0)
                            {
                                // DATA_SUSPENSAO is reformatted to dd-MM-yyyy, which drops the
                                // time. ORIGEM 2 means these rows are announced only when they
                                // later disappear from the list.
                                TransportadoRetiradoRota novotransportadoRetiradoRota = new TransportadoRetiradoRota
                                {
                                    ID_TRANSPORTADO = leituralista.ID_TRANSPORTADO,
                                    DATA_SUSPENSAO = Convert.ToDateTime(strDataHoje).ToString(formato),
                                    ID_STATUS_AUSENCIA = intstatus_ausencia,
                                    NOME_ALUNO = string.Empty,
                                    TX_STATUS = string.Empty,
                                    ID_INSTITUICAO = transportado[0].ID_INSTITUICAO,
                                    ORIGEM = 2
                                };

                                await dadostransportadoretiradorota.AddTransportadoRetiradoRotaAsync(novotransportadoRetiradoRota);
                            }
                            else
                            {
                                await DisplayAlert("Atenção", "O aluno : " + transportado[0].NOME_ALUNO + " Não esta vinculado a nehuma escola.", "Retornar");
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Ocorreu um problema ao atualizar as restrições da rota.", "OK");
            }
        }

        private async void AlterarAberturaRota(string strDataHoje)
        {
            try
            {
                if (blnMatutino)
                {
                    in_matutino = 1;
                }

                if (blnVespertino)
                {
                    in_vespertino = 1;
                }

                if (blnNoturno)
                {
                    in_noturno = 1;
                }

                Rota_Abertura novoRota_Abertura = new Rota_Abertura
                {
                    ID_ROTA_ABERTURA = intCodigoRotaAbertura,
                    ID_ROTA = _intcodrota,
                    IN_MATUTINO_ENVIADO = in_matutino,
                    IN_VESPERTINO_ENVIADO = in_vespertino,
                    IN_NOTURNO_ENVIADO = in_noturno
                };

                await dadosrotaabertura.UpdateRotaAberturaAsync(novoRota_Abertura);
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Ocorreu um problema ao atualizar a abertura da rota.", "OK");
            }
        }

        /// <summary>
        /// Timer callback, where returning true keeps the 30-second timer and false stops it. With
        /// no route it keeps ticking without loading; with a route it reloads only while
        /// BlnConsultarRestricao is true. ConsultarTransportados is not awaited, so the callback
        /// returns before the load ends and the load's errors stay inside its task.
        /// </summary>
        private bool CallAtualizarLista()
        {
            try
            {
                if (_intcodrota > 0)
                {
                    if (App.BlnConsultarRestricao)
                    {
                        ConsultarTransportados(_intcodrota);
                    }
                    else
                    {
                        return false;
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
        /// Returns true when the service has any restriction row for that day, passenger,
        /// responsible id and status, with the last argument fixed at 0. Any exception returns
        /// false, which lets GravarRestricaoCalendario go on to insert.
        /// </summary>
        private async Task<bool> ExisteRestricaoDiaTransportado(string _data_dia, int _id_transportado, int _id_responsavel, int _id_codigo_operacao)
        {
            string formato = "dd-MM-yyyy";

            try
            {
                // The date is reduced to dd-MM-yyyy, so any time part is dropped before the query.
                DateTime dData = Convert.ToDateTime(_data_dia);

                lsttransportadoretiradorota = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(dData.ToString(formato), _id_transportado, _id_responsavel, _id_codigo_operacao, 0);

                if (lsttransportadoretiradorota.Count > 0)
                {
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Turns restriction polling back on each time the page appears. Timers that already
        /// returned false are not restarted; only those still registered resume loading.
        /// </summary>
        protected override void OnAppearing()
        {
            App.BlnConsultarRestricao = true;
        }
    }
}
