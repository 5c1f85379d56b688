/*
 * Runs one school-transport route on a map page. It merges the route's students and institutions
 * into one stop list ordered by sequence and colours a pin for each student by today's movement.
 * Three repeating timers redraw the pins, write the vehicle's GPS fix to the route monitor row,
 * and pick the next stop and draw directions to it. The Processar button records that stop: home
 * boarding, drop-off and cancellations for a student (movement types 1 and 4, absence statuses 1
 * to 3), or drop-offs (type 2) and return boardings (type 3) at an institution. A stop counts as
 * done once a processed-sequence row exists for the route opening and its sequence. Most lists and
 * service clients are page fields that the async methods overwrite in turn.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Android.Widget;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using LatLng = Android.Gms.Maps.Model.LatLng;
using MapType = Xamarin.Forms.GoogleMaps.MapType;
using Polyline = Xamarin.Forms.GoogleMaps.Polyline;
using VelnoZa.Service;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapaVeiculo : ContentPage
    {
        /// <summary>
        /// Holds distinct institution ids, as strings, gathered while MarcarPontoMapa draws student
        /// pins. It is cleared at the start of every redraw, so it only reflects the latest pin
        /// pass.
        /// </summary>
        List<string> ArrayCodigosSelecionados = new List<string>();
        /// <summary>
        /// Holds origin/destination coordinate pairs, stored as text together with the stop's
        /// sequence and ids. They are appended by GerarListaLatLongAntes, and the constructor
        /// replaces the collection with an empty one.
        /// </summary>
        public ObservableCollection<Models.LatitudeLongitudeAntes> lstlatitudelongitudeantes;

        /// <summary>
        /// These are the clients for the remote data calls. The constructor creates each of them
        /// again, so these initialisers only matter before it runs. dadostransportadorota is a
        /// suspension client, used both for the pin list and for today's restriction rows.
        /// dadostransportadorota_alunos, dadostransportadosnarota and
        /// dadostransportadorota_com_escola are three separate instances of the route-student
        /// client.
        /// </summary>
        VelnoZa.Service.DadosTransportadoDataSuspensao dadostransportadorota = new VelnoZa.Service.DadosTransportadoDataSuspensao();
        VelnoZa.Service.DadosTransportadoResponsavel dadostransportadoresponsavel = new VelnoZa.Service.DadosTransportadoResponsavel();
        VelnoZa.Service.DadosTransportadoRota dadostransportadorota_alunos = new VelnoZa.Service.DadosTransportadoRota();
        VelnoZa.Service.DadosAdministrador dadosadministrador = new VelnoZa.Service.DadosAdministrador();
        VelnoZa.Service.DadosInstituicao dadosinstituicao = new VelnoZa.Service.DadosInstituicao();
        VelnoZa.Service.DadosRotaMovimento dadosrotamovimento = new VelnoZa.Service.DadosRotaMovimento();
        VelnoZa.Service.DadosResponsavel dadosResponsavel = new VelnoZa.Service.DadosResponsavel();
        VelnoZa.Service.DadosTransportado dadostransportado = new VelnoZa.Service.DadosTransportado();
        VelnoZa.Service.DadosRotaMonitor dadosrotamonitor = new VelnoZa.Service.DadosRotaMonitor();
        VelnoZa.Service.DadosRotaGpsMotorista dadosrotagpsmotorista = new VelnoZa.Service.DadosRotaGpsMotorista();
        VelnoZa.Models.DadosRotaGpsMotoristaBK dadosrotagpsmotoristabk = new VelnoZa.Models.DadosRotaGpsMotoristaBK();
        VelnoZa.Service.DadosTransportadosResponsavelSMS dadostransportadosresponsavelsms = new VelnoZa.Service.DadosTransportadosResponsavelSMS();
        VelnoZa.Service.DadosTransportadoRetiradoRota dadostransportadoretiradorota = new VelnoZa.Service.DadosTransportadoRetiradoRota();
        VelnoZa.Service.DadosTransportadoRota dadostransportadosnarota = new VelnoZa.Service.DadosTransportadoRota();
        VelnoZa.Service.DadosRotaAbertura dadosrotaabertura = new VelnoZa.Service.DadosRotaAbertura();
        VelnoZa.Service.DadosRotaPolylinha dadosrotapolylinha = new VelnoZa.Service.DadosRotaPolylinha();
        VelnoZa.Service.DadosTransportadoRota dadostransportadorota_com_escola = new VelnoZa.Service.DadosTransportadoRota();
        VelnoZa.Service.DadosSequenciaProcessada dadossequenciaprocessada = new VelnoZa.Service.DadosSequenciaProcessada();
        VelnoZa.Service.DadosRestricaoDataEscolaRotaQuantidadeAlunoEscola dadosrestricaodataescolarotaquantidadealunoescola = new VelnoZa.Service.DadosRestricaoDataEscolaRotaQuantidadeAlunoEscola();
        VelnoZa.Service.DadosTransportadoDataSuspensao dadostransportadodatasuspensao = new VelnoZa.Service.DadosTransportadoDataSuspensao();

        /// <summary>
        /// The lists below are scratch buffers. Each one is overwritten by whichever method queried
        /// it last, and several methods share the same field (for example lstdadosrotamovimento and
        /// Lstsequenciaprocessada). Timer callbacks and button handlers interleave at every await,
        /// so a value read before an await may belong to another caller's query after it.
        /// </summary>
        VelnoZa.Models.Rota_Abertura lstrotaabertura = new Models.Rota_Abertura();
        List<Models.RestricaoDataEscolaRotaQuantidadeAlunoEscola> lstrestricaodataescolarotaquantidadealunoescola = new List<Models.RestricaoDataEscolaRotaQuantidadeAlunoEscola>();
        List<Models.RotaPolyLinhas> lstrotapolylinhas = new List<Models.RotaPolyLinhas>();
        List<Models.RotaPolyLinhas> lstrotapolylinhasTracarRota = new List<Models.RotaPolyLinhas>();
        /// <summary>
        /// Holds the responsible links of one student. EnviarEmailNaoEmbarque reads it to look up
        /// the e-mail addresses of the people to notify.
        /// </summary>
        List<Models.TransportadoResponsavel> transportadoresponsavel = new List<Models.TransportadoResponsavel>();
        List<Models.TransportadoResponsavelSMS> transportadoresponsavelSMS = new List<Models.TransportadoResponsavelSMS>();
        /// <summary>
        /// Filled by CarregarListaTransportadosRota with the responsible rows of the whole route.
        /// It supplies the administrator id and, matched by ID_TRANSPORTADO, the device tokens
        /// every push notice on this page is sent to.
        /// </summary>
        List<Models.TransportadoResponsavelSMS> transportadoresponsavelicms = new List<Models.TransportadoResponsavelSMS>();
        /// <summary>
        /// Holds the route students together with today's absence status and address. This is the
        /// source of the student pins drawn by MarcarPontoMapa.
        /// </summary>
        List<Models.TransportadoDataSuspensao> transportadorota = new List<Models.TransportadoDataSuspensao>();
        List<Models.TransportadoRetiradoRota> lsttransportadorota_removido_tempo_distancia = new List<Models.TransportadoRetiradoRota>();
        List<Models.TransportadoRetiradoRota> lsttransportado_fora_rota_verificar = new List<Models.TransportadoRetiradoRota>();
        /// <summary>
        /// Holds type-3 movements (boarding at an institution) for the current opening and one
        /// institution today. A non-empty result is how the code detects that the second boarding
        /// at that institution has started.
        /// </summary>
        List<Models.RotaMovimento> lstDadosPrimeiroEmbarque = new List<Models.RotaMovimento>();
        List<Models.RotaMovimento> lstdadosrotamovimento = new List<Models.RotaMovimento>();
        List<Models.RotaMovimento> lstdadosrotamovimento_distancia_ponto = new List<Models.RotaMovimento>();
        List<Models.RotaMovimento> lstdadosrotamovimento_tempo_distancia = new List<Models.RotaMovimento>();
        List<Models.RotaMovimento> lstdadosrotamovimento_desembarque = new List<Models.RotaMovimento>();
        List<Models.RotaMovimento> lstdadosrotamovimento_conferir = new List<Models.RotaMovimento>();
        List<Models.RotaMovimento> lstdadosrotamovimento_aluno = new List<Models.RotaMovimento>();
        List<Models.RotaMovimento> lstdadosrotamovimentodia = new List<Models.RotaMovimento>();
        List<Models.RotaMovimento> lstdadosrotamovimentodia_Conferir = new List<Models.RotaMovimento>();
        List<Models.RotaMovimento> lstdadosrotamovimentoVerificaProcesso = new List<Models.RotaMovimento>();
        List<Models.RotaMovimento> lstDadosDesembarque = new List<Models.RotaMovimento>();
        List<Models.RotaMovimento> lstDadosDesembarqueVerificaRestricao = new List<Models.RotaMovimento>();
        List<Models.RotaMovimentoAgrupaTipoMovimento> lstDadosApresentarMovimento = new List<Models.RotaMovimentoAgrupaTipoMovimento>();
        List<Models.TransportadoRetiradoRota> lsttransportadoretiradorota = new List<Models.TransportadoRetiradoRota>();
        List<Models.RetiradoRotaStatusAusencia> lsttransportadoretiradorotastatusausencia = new List<Models.RetiradoRotaStatusAusencia>();
        List<Models.TransportadoRetiradoRota> lsttransportadoretiradorota_Mensagem = new List<Models.TransportadoRetiradoRota>();
        List<Models.TransportadoRetiradoRota> lsttransportadoretiradorota_foradia = new List<Models.TransportadoRetiradoRota>();
        /// <summary>
        /// Holds the students of the route as returned by GetTransportadoDaRotaAsync(route, true).
        /// It is reloaded by many methods before they scan for one student's sequence or address.
        /// </summary>
        List<Models.TransportadoRota> lstdadostransportadosnarota = new List<Models.TransportadoRota>();
        /// <summary>
        /// Holds the single route row of one student, or null when that student is not on the
        /// route. Several decisions depend on its ORDEM_EMBARQUE.
        /// </summary>
        Models.TransportadoRota lstdadostransportadosalunorota = new Models.TransportadoRota();
        List<Models.TransportadoRota> lstdadostransportadosrotaescola = new List<Models.TransportadoRota>();
        List<Models.TransportadoRota> lstdadostransportadosnarotaSegundoEmabrque = new List<Models.TransportadoRota>();
        List<Models.TransportadoRetiradoRota> lstretiradorotapordata = new List<Models.TransportadoRetiradoRota>();
        List<Models.Transportado> lstdadostransportado = new List<Models.Transportado>();
        List<Models.Transportado> lstdadostranspotadoinstituicao = new List<Models.Transportado>();
        List<Models.ResponsavelCL> lstresponsavel = new List<Models.ResponsavelCL>();
        Models.RotaMonitor lstdadosrotamonitor = new Models.RotaMonitor();
        Models.InstituicaoCL instituicaocl = new Models.InstituicaoCL();
        /// <summary>
        /// After ConsultarTransportadosNaRota runs, this holds the result of its second query
        /// (passing false), whose rows carry ID_INSTITUICAO. GravarMovimentoRotaAluno scans it
        /// later to find the sequence of an institution stop.
        /// </summary>
        List<Models.TransportadoRota> transportadorotaComEscola = new List<Models.TransportadoRota>();
        List<Models.TransportadoRota> transportadorotaComEscola_Conferir = new List<Models.TransportadoRota>();
        /// <summary>
        /// The stop list built by ConsultarTransportadosNaRota. It has one entry per student
        /// (Id_Instituicao 0) and one per institution (Id_Transportado 0), both keyed by route
        /// Sequencia. For institution entries Nome_Aluno holds the institution description, and
        /// some methods find an institution stop by comparing that text.
        /// </summary>
        public ObservableCollection<Models.RotaOrdemEmbarque> rotaordemembarque = new ObservableCollection<Models.RotaOrdemEmbarque>();
        Models.InstituicaoCL instituicaoCodigo = new Models.InstituicaoCL();
        /// <summary>
        /// Holds the processed-sequence rows for one opening and sequence. A non-empty result is
        /// what marks a stop as done everywhere on this page; writing such a row closes a stop, and
        /// deleting it reopens the stop.
        /// </summary>
        List<Models.RotaSequenciaProcessada> Lstsequenciaprocessada = new List<Models.RotaSequenciaProcessada>();
        List<Models.RotaSequenciaProcessada> Lstsequenciaprocessada_verificar = new List<Models.RotaSequenciaProcessada>();
        List<Models.TempoDistanciaRota> lstdadostempodistanciarota = new List<Models.TempoDistanciaRota>();
        VelnoZa.Service.DadosTempoDistanciaRota dadostempodistanciarota = new VelnoZa.Service.DadosTempoDistanciaRota();

        /// <summary>
        /// Holds directions responses. lstdistanciapontosparadaLegs keeps the latest one, whose
        /// routes[0].legs[0] is read both for drawing the next leg and for the distance check in
        /// EnviarEmailNaoEmbarque.
        /// </summary>
        Models.TempoDistanciaPontosParada.RootObject lstdistanciapontosparada = new Models.TempoDistanciaPontosParada.RootObject();
        Models.TempoDistanciaPontosParada.RootObject lstdistanciapontosparadaLegs = new Models.TempoDistanciaPontosParada.RootObject();
        Models.TempoDistanciaPontosParada.RootObject lsttempodistanciawaypoints = new Models.TempoDistanciaPontosParada.RootObject();

        VelnoZa.Service.DadosTempoDistanciaPontosParada dadosdistanciapontosparada = new VelnoZa.Service.DadosTempoDistanciaPontosParada();

        List<Models.TransportadoRota> lstAlunosEscolas = new List<Models.TransportadoRota>();
        Models.RotaMonitor lstrotamonitor = new Models.RotaMonitor();

        List<Models.TransportadoRota> lstdadostransportadosnarota_excluir = new List<Models.TransportadoRota>();

        EnviarEmail enviaremail = new EnviarEmail();

        Valida_Email valida_email = new Valida_Email();

        List<Models.RotaGpsMotorista> lstrotagpsmotorista = new List<Models.RotaGpsMotorista>();
        public ObservableCollection<Models.DadosRotaGpsMotoristaBK> Lstrotagpsmotoristabk { get; }
        public ObservableCollection<Models.RotaPolylinhaAcumula> Lstapolylinhas { get; }

        Models.Administrador lstadministrador = new Models.Administrador();
        /// <summary>
        /// The last GPS fix, written by ApontarPosicaoAtual. Both values stay 0 until the first fix
        /// arrives, and readers treat a latitude of 0 as "no fix yet".
        /// </summary>
        double _latitude;
        double _longitude;
        /// <summary>
        /// The map is created in the constructor and placed above the button. Every pin and
        /// polyline on the page goes onto it.
        /// </summary>
        Map Mapa;
        /// <summary>
        /// intCodigoRota is the route passed to the constructor. intRotaAbertura is the opening of
        /// that route and is written as ID_ROTA_ABERTURA on every row this page records.
        /// intCodAdministrador is set by CarregarListaTransportadosRota.
        /// </summary>
        int intCodigoRota = 0;
        int intRotaAbertura = 0;
        int intCodAdministrador = 0;
        string stremailadministrador = string.Empty;
        /// <summary>
        /// Checked at the start of GravarMovimentoEmbarqueInstituicao, which shows an error and
        /// stops while it is true. The recording methods and their error handlers clear it again.
        /// </summary>
        bool blnPinoClicado = false;
        /// <summary>
        /// Re-entrancy flag of GravarMovimentoRotaAluno. That method sets it on entry and clears it
        /// on its exit paths; a call that finds it already set only clears it and returns.
        /// </summary>
        bool blnPinoAlunoClicado = false;
        bool blnJaMostrado = false;
        /// <summary>
        /// Date formats used both for stored timestamps and for the date strings sent as query
        /// filters. Every date query on this page therefore sends day-month-year separated by
        /// dashes.
        /// </summary>
        string formato_data_hora = "dd-MM-yyyy HH:mm:ss";
        string formato_so_data = "dd-MM-yyyy";
        /// <summary>
        /// Review mode, passed to the constructor. When it is true the Processar button is hidden,
        /// the timers record nothing, and the GPS tick only centres the camera once.
        /// </summary>
        bool _blnConfere;
        string dDataHoraUltimoMovimento = string.Empty;
        /// <summary>
        /// Captured when the page is built. MarcarPontoMapa filters movements by this date, so pin
        /// colours keep using the day the page was opened.
        /// </summary>
        System.DateTime dHoje = System.DateTime.Now;
        bool bolRodar = true;
        /// <summary>
        /// Set once the end-of-route vehicle check has been started, so later ProximoNovo ticks do
        /// not start it again.
        /// </summary>
        bool blnverificar = false;
        bool blnMensJaApresentadaInternet = false;
        bool blnMensJaApresentadaGPS = false;
        bool blnFimOperacao = false;
        bool blnUltimaAtualizacao = true;
        /// <summary>
        /// The sequence whose directions polyline is currently drawn. TracarRotaAtualProximo
        /// redraws only when the next stop differs from it, and a failed draw resets it to 0 so the
        /// next tick tries again.
        /// </summary>
        int intSequenciaTracada = 0;

        /// <summary>
        /// Bounds of the GPS trace segment. ConfEmbarque and GravarMovimentoEmbarqueInstituicao
        /// move the start (sequencia_inicial, codigoInicial) to the stop just processed and keep
        /// the previous start in intsequenciagpsaluno. ProximoNovo sets the end (sequencia_final,
        /// codigoFinal) to the next stop, and GravarMovimentoGpsAsync queries GPS records between
        /// these bounds.
        /// </summary>
        string latitude_inicial_gps = string.Empty;
        string longitude_inicial_gps = string.Empty;
        int sequencia_inicial = 0;
        int intsequenciagpsaluno = 0;
        int sequencia_final = 0;
        int codigoInicial = 0;
        int codigoFinal = 0;
        string latitude_final_gps = string.Empty;
        string longitude_final_gps = string.Empty;
        string strDescricaoProcessado = string.Empty;
        /// <summary>
        /// strposition, intproximosequencia and strDescricaoProcessado describe the next stop
        /// chosen by ProximoNovo. Processar reads them when the button is pressed. The position
        /// stays (0, 0) until a stop has been chosen.
        /// </summary>
        Xamarin.Forms.GoogleMaps.Position strposition = new Xamarin.Forms.GoogleMaps.Position(0, 0);
        int intproximosequencia = 0;
        double velocidade_total = 0;
        string tipo_registro = "A";
        /// <summary>
        /// lines_polylinhas holds the points of one decoded directions step.
        /// lines_polylinhas_acumulada joins all steps of the current leg and is cleared before each
        /// redraw.
        /// </summary>
        List<LatLng> lines_polylinhas;
        List<LatLng> lines_polylinhas_acumulada = new List<LatLng>();
        /// <summary>
        /// Server date and time returned by GetDataHoraBdAsync. Its DATA_ATUAL is parsed as "today"
        /// wherever the server clock decides the date.
        /// </summary>
        VelnoZa.Models.DatHoraBD datahorabd = new Models.DatHoraBD();

        /// <summary>
        /// The sequence of the stop being driven to. It is set when its directions are drawn and
        /// sent as SEQUENCIA_ATUAL in the monitor row.
        /// </summary>
        int intSequenciaAtual = 0;
        int intSequenciaEscola_ant = 0;
        string aux_NomeAtual = string.Empty;
        /// <summary>
        /// The root layout: the map on top and the Processar button below it. A spacing of 0 keeps
        /// the two flush.
        /// </summary>
        StackLayout stack_inicio = new StackLayout { Spacing = 0 };

        /* Serveidor notição o usuário*/
        const string FCM_ENDERECO = "https://fcm.googleapis.com/fcm/";
        /// <summary>
        /// EnviarPush sends this value, prefixed with "key=", in the Authorization header of each
        /// POST to FCM_ENDERECO plus "send".
        /// </summary>
        const string FCM_SERVER_KEY = "YOUR_FCM_SERVER_KEY";

        /// <summary>
        /// True when the next stop is a student and false when it is an institution. Processar uses
        /// it to choose between ConfEmbarque and GravarMovimentoEmbarqueInstituicao.
        /// </summary>
        bool blnProximoAluno = false;
        bool blnLendoLstaLatitudeAntes = false;
        int SeqProximoAlunoDistancia;
        Xamarin.Forms.Button btn;
        /// <summary>
        /// Set by ProximoNovo when the route is finished. Every timer callback returns false once
        /// it is set, and returning false is what stops a Device.StartTimer loop.
        /// </summary>
        bool blnFimRota = false;
        /// <summary>
        /// True while a button press is being handled. AtivaProcessar does not re-enable the button
        /// while it is set, so a second press cannot start during a recording.
        /// </summary>
        bool blnPocessando = false;

        /// <summary>
        /// _codigo_rota selects the route, blnConfere turns on review mode, and intCodigoAbertura
        /// is the route opening written into every record. Any exception during setup is swallowed
        /// and leaves a partly built page.
        /// </summary>
        public MapaVeiculo(int _codigo_rota, bool blnConfere, int intCodigoAbertura)
        {
            try
            {
                // InitializeComponent must run first, because it creates the page's named
                // controls, including BtnProcessar, which is placed into the layout below.
                InitializeComponent();
                SeqProximoAlunoDistancia = 0;
                blnLendoLstaLatitudeAntes = false;
                Lstapolylinhas = new ObservableCollection<Models.RotaPolylinhaAcumula>();
                lines_polylinhas_acumulada = new List<LatLng>();
                intCodigoRota = _codigo_rota;
                intSequenciaTracada = 0;
                intRotaAbertura = intCodigoAbertura;
                _blnConfere = blnConfere;
                datahorabd = new VelnoZa.Models.DatHoraBD();
                ArrayCodigosSelecionados = new List<string>();
                // The page starts with fresh service clients and empty buffers, so nothing carries
                // over from an earlier instance.
                dadostransportadoresponsavel = new VelnoZa.Service.DadosTransportadoResponsavel();
                dadosadministrador = new VelnoZa.Service.DadosAdministrador();
                dadostransportadorota = new VelnoZa.Service.DadosTransportadoDataSuspensao();
                dadosinstituicao = new VelnoZa.Service.DadosInstituicao();
                dadosrotamovimento = new VelnoZa.Service.DadosRotaMovimento();
                dadostransportado = new VelnoZa.Service.DadosTransportado();
                dadosrotamonitor = new VelnoZa.Service.DadosRotaMonitor();
                dadosrotagpsmotorista = new VelnoZa.Service.DadosRotaGpsMotorista();
                dadosrotagpsmotoristabk = new VelnoZa.Models.DadosRotaGpsMotoristaBK();
                dadostransportadosresponsavelsms = new VelnoZa.Service.DadosTransportadosResponsavelSMS();
                dadostransportadoretiradorota = new VelnoZa.Service.DadosTransportadoRetiradoRota();
                dadostransportadosnarota = new VelnoZa.Service.DadosTransportadoRota();
                dadosrotaabertura = new VelnoZa.Service.DadosRotaAbertura();
                dadostransportadorota_com_escola = new VelnoZa.Service.DadosTransportadoRota();
                dadossequenciaprocessada = new VelnoZa.Service.DadosSequenciaProcessada();
                dadosResponsavel = new VelnoZa.Service.DadosResponsavel();
                dadosrestricaodataescolarotaquantidadealunoescola = new VelnoZa.Service.DadosRestricaoDataEscolaRotaQuantidadeAlunoEscola();
                dadostempodistanciarota = new VelnoZa.Service.DadosTempoDistanciaRota();
                dadosdistanciapontosparada = new VelnoZa.Service.DadosTempoDistanciaPontosParada();
                dadostransportadorota_alunos = new VelnoZa.Service.DadosTransportadoRota();
                dadosrotapolylinha = new VelnoZa.Service.DadosRotaPolylinha();
                dadostransportadodatasuspensao = new VelnoZa.Service.DadosTransportadoDataSuspensao();
                lstlatitudelongitudeantes = new ObservableCollection<Models.LatitudeLongitudeAntes>();

                Lstrotagpsmotoristabk = new ObservableCollection<Models.DadosRotaGpsMotoristaBK>();

                // Creates a street map that shows the device's own location dot. The map is the
                // only place pins and the route line are drawn.
                Mapa = new Map() { MapType = MapType.Street, MyLocationEnabled = true };

                // Setting Content replaces the page layout with the map stacked above the button.
                // In review mode the button is then hidden.
                stack_inicio.Children.Add(Mapa);

                stack_inicio.Children.Add(BtnProcessar);
                this.Content = stack_inicio;
                if (_blnConfere)
                {
                    BtnProcessar.IsVisible = false;
                }

                Mapa.UiSettings.MyLocationButtonEnabled = true;

                // Outside review mode, a long press opens the route options popup and a plain tap
                // opens the phone-contact popup for the administrator.
                Mapa.MapLongClicked += MyMap_MapLongClicked;
                Mapa.MapClicked += MyMap_Click;

                // The initial region is followed at once by a camera move to a fixed position at
                // zoom 18. Later GPS ticks can then move the camera to the real fix.
                Mapa.MoveToRegion(MapSpan.FromCenterAndRadius(
                    new Xamarin.Forms.GoogleMaps.Position(-13.700247, -69.7198484), Distance.FromMeters(200)).WithZoom(0));

                var pinVr = new Pin()
                {
                    Label = "Vr",
                    Type = PinType.Place,
                    Position = new Xamarin.Forms.GoogleMaps.Position(-22.5215472, -44.1198776),

                };

                Mapa.MoveCamera(CameraUpdateFactory.NewCameraPosition(new CameraPosition(pinVr.Position, 18, 0, 0)));

                // ExecutarConsulta is async void and returns at its first await. AtivarServico
                // therefore starts the timers while the stop list and pins are still loading, and
                // the first ticks can find rotaordemembarque empty.
                ExecutarConsulta();
                AtivarServico();

            }
            catch (Exception Ex)
            {

            }
        }

        /// <summary>
        /// Device.StartTimer calls each callback again for as long as it returns true. The
        /// intervals are 30 s for the pin redraw, 10 s for the GPS fix and 5 s for choosing the
        /// next stop. The callbacks start async work without awaiting it, so a run that takes
        /// longer than its interval overlaps the next tick.
        /// </summary>
        private void AtivarServico()
        {
            try
            {
                Device.StartTimer(new TimeSpan(0, 0, 0, 30), CallAtualizarDadosMapa);
                Device.StartTimer(new TimeSpan(0, 0, 0, 10), CallGPSAsync);
                Device.StartTimer(new TimeSpan(0, 0, 0, 5), callProximoAluno);

                Toast.MakeText(Android.App.Application.Context, "Ativando serviços.", ToastLength.Long).Show();

            }
            catch
            {

            }
        }

        /// <summary>
        /// The order matters. CarregarListaTransportadosRota sets intCodAdministrador and the
        /// responsible list used for notices. ConsultarTransportadosNaRota builds
        /// rotaordemembarque, and MarcarPontoMapa then draws the pins, including institution pins
        /// taken from that list. ConsultarTransportadosNaRota returns true even after an error, so
        /// the pins are drawn in any case.
        /// </summary>
        public async void ExecutarConsulta()
        {
            try
            {
                await CarregarListaTransportadosRota(intCodigoRota);
                if (await ConsultarTransportadosNaRota(intCodigoRota))
                {
                    await MarcarPontoMapa(intCodigoRota, _blnConfere);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Re-records boardings made under another opening of the same route so they count for this
        /// one. For each route student it reads today's movements. When none of them belongs to the
        /// opening found for today's date and this route, it writes a type-1 row if a type-1 was
        /// seen under another opening, and a type-2 row if a type-2 was seen. Both rows use
        /// intRotaAbertura and the student's route sequence. Example: a student with a type-1 under
        /// another opening and nothing under today's gets one new type-1 row.
        /// </summary>
        private async void verificarEmbarqueCasaDesemabarqueEscola(int _codigo_rota)
        {
            bool blnMesmarota = false;
            bool blnEmarqueEmCasa = false;
            bool blnEmarqueInstituicao = false;

            try
            {
                // The opening compared below comes from a lookup by date and route, while the rows
                // written use intRotaAbertura from the constructor.
                lstrotaabertura = await dadosrotaabertura.GetRotaAberturaDataIdRotaAsync(System.DateTime.Now.ToString(formato_so_data), _codigo_rota);
                lstdadostransportadosnarota = await dadostransportadosnarota.GetTransportadoDaRotaAsync(_codigo_rota, true);

                if (lstdadostransportadosnarota.Count > 0)
                {
                    foreach (var itemlido in lstdadostransportadosnarota)
                    {
                        lstdadostransportado = await dadostransportado.GetTransportadoCodigoAsync(itemlido.ID_TRANSPORTADO);
                        lstdadosrotamovimentodia = await dadosrotamovimento.GetRotaMovimentoIdDataAsync(itemlido.ID_TRANSPORTADO, System.DateTime.Now.ToString(formato_so_data));
                        if (lstdadosrotamovimentodia.Count > 0)
                        {
                            foreach (var itemmovimento in lstdadosrotamovimentodia)
                            {
                                if (itemmovimento.ID_ROTA_ABERTURA == lstrotaabertura.ID_ROTA_ABERTURA)
                                {
                                    blnMesmarota = true;
                                }
                                else
                                {
                                    if (itemmovimento.ID_TIPO_MOVIMENTO == 1)
                                    {
                                        blnEmarqueEmCasa = true;
                                    }
                                    if (itemmovimento.ID_TIPO_MOVIMENTO == 2)
                                    {
                                        blnEmarqueInstituicao = true;
                                    }
                                }
                            }
                        }

                        if (!blnMesmarota)
                        {
                            // idxgravar runs 1 then 2 and is also the movement type written, so
                            // type 1 is always written before type 2.
                            for (int idxgravar = 1; idxgravar < 3; idxgravar++)
                            {
                                if (blnEmarqueEmCasa && idxgravar == 1)
                                {
                                    VelnoZa.Models.RotaMovimento novoRota_Movimento = new VelnoZa.Models.RotaMovimento
                                    {
                                        ID_ROTA_ABERTURA = intRotaAbertura,
                                        DATA_HORA_MOVIMENTO = System.DateTime.Now.ToString(formato_data_hora),
                                        ID_TIPO_MOVIMENTO = idxgravar,
                                        ID_TRANSPORTADO = itemlido.ID_TRANSPORTADO,
                                        SEQUENCIA = itemlido.SEQUENCIA
                                    };
                                    await dadosrotamovimento.AddRotaMovimentoAsync(novoRota_Movimento);
                                }
                                else
                                {
                                    if ((blnEmarqueInstituicao) && (idxgravar == 2))
                                    {
                                        VelnoZa.Models.RotaMovimento novoRota_Movimento = new VelnoZa.Models.RotaMovimento
                                        {
                                            ID_ROTA_ABERTURA = intRotaAbertura,
                                            DATA_HORA_MOVIMENTO = System.DateTime.Now.ToString(formato_data_hora),
                                            ID_TIPO_MOVIMENTO = idxgravar,
                                            ID_TRANSPORTADO = itemlido.ID_TRANSPORTADO,
                                            SEQUENCIA = itemlido.SEQUENCIA
                                        };
                                        await dadosrotamovimento.AddRotaMovimentoAsync(novoRota_Movimento);
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception Ex)
            {
                // Any failure ends in one alert. Rows already written before the failure stay in
                // place.
                await DisplayAlert("Atenção", "Erro ao atualizar a rota.", "Continuar");
                blnPinoClicado = false;
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so the driver cannot leave the page
        /// that way during a route.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                return true;
            }
            catch (Exception Ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the app-wide flags every time the page becomes visible. The one-millisecond delay
        /// only gives the async method something to await.
        /// </summary>
        protected async override void OnAppearing()
        {
            try
            {
                App.AtivarProximoAluno = true;
                App.BlnAtivaMonitoramentoGps = true;
                await Task.Delay(1);
            }
            catch (Exception Ex)
            {

            }
        }

        /// <summary>
        /// The 5-second tick. It stops the timer once the route is finished, or when App.AtivaTread
        /// is off (and then writes false to it). In review mode it keeps ticking but does nothing.
        /// ProximoNovo is started without awaiting, so a run longer than 5 s overlaps the next one.
        /// </summary>
        private bool callProximoAluno()
        {
            try
            {
                if (blnFimRota)
                {
                    return false;
                }
                if (!_blnConfere)
                {
                    if (App.AtivaTread)
                    {
                        ProximoNovo();
                        return true;
                    }
                    else
                    {
                        App.AtivaTread = false;
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// The 10-second tick. ApontarPosicaoAtual is started without awaiting. In review mode the
        /// tick returns false after that first call, so the camera is centred once and the timer
        /// stops.
        /// </summary>
        private bool CallGPSAsync()
        {
            try
            {
                if (blnFimRota)
                {
                    return false;
                }

                ApontarPosicaoAtual();
                if (!_blnConfere)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Checks the GPS trace recorded between the segment bounds. It first aligns
        /// intsequenciagpsaluno with the current segment start and reads the server date. Only when
        /// the first record of the segment is dated before the server's today does it inspect the
        /// records; a segment that fails the check is deleted. It returns false only when the
        /// segment is kept or on error, and true otherwise.
        /// </summary>
        private async Task<bool> GravarMovimentoGpsAsync()
        {
            try
            {
                datahorabd = await dadosadministrador.GetDataHoraBdAsync();
                if (sequencia_inicial != intsequenciagpsaluno)
                {
                    intsequenciagpsaluno = sequencia_inicial;
                }
                // Reads the GPS records of this route between the start and end sequences and the
                // start and end stop ids set by the route walk.
                lstrotagpsmotorista = await dadosrotagpsmotorista.GetRotaGpsMotoristaaAsync(intCodigoRota, intsequenciagpsaluno,
                    sequencia_final, codigoInicial, codigoFinal);

                bool blnValidaA = false;
                bool blnValidaF = false;
                bool blnTempoIntervaloInvalido = false;
                // Without a server date nothing is inspected, and the method returns true.
                if (datahorabd.DATA_ATUAL != null)
                {
                    System.DateTime strDataHoje = System.DateTime.Parse(datahorabd.DATA_ATUAL);
                    if (lstrotagpsmotorista.Count > 0)
                    {
                        // Realizar este validação apenas uma vez para cada seequïencia
                        if (strDataHoje.ToString(formato_so_data) != System.DateTime.Parse(lstrotagpsmotorista[0].DATA_HORA_MOVIMENTO).ToString(formato_so_data))
                        {
                            // Each record is compared with the one before it. The first pass
                            // compares record 0 with itself, giving 0 s. Example: records at
                            // 10:00:00, 10:00:20 and 10:00:45 give gaps of 0, 20 and 25 s and
                            // pass. A jump from 10:00:45 to 10:01:30 (45 s) marks the segment
                            // invalid and stops the scan before that record's type is checked.
                            string dtDataSegundos_inicial = System.DateTime.Parse(lstrotagpsmotorista[0].DATA_HORA_MOVIMENTO).ToString(formato_data_hora);
                            foreach (var listaVerificando in lstrotagpsmotorista)
                            {
                                string dtDataSegundos_Testar = System.DateTime.Parse(listaVerificando.DATA_HORA_MOVIMENTO).ToString(formato_data_hora);
                                System.DateTime horaInicio = DateTime.Parse(dtDataSegundos_inicial);
                                System.DateTime horaFim = DateTime.Parse(dtDataSegundos_Testar);
                                TimeSpan tempoPercorrido = horaFim.Subtract(horaInicio);
                                if (tempoPercorrido.TotalSeconds > 30)
                                {
                                    blnTempoIntervaloInvalido = true;
                                    break;
                                }

                                if (listaVerificando.TIPO_REGISTRO == "A")
                                {
                                    blnValidaA = true;
                                }
                                if (listaVerificando.TIPO_REGISTRO == "F")
                                {
                                    blnValidaF = true;
                                }
                                dtDataSegundos_inicial = System.DateTime.Parse(listaVerificando.DATA_HORA_MOVIMENTO).ToString(formato_data_hora);
                            }
                            // Segunda validaçap para o registro da mesma sequenca aberto + finalizado
                            if (blnValidaF & blnValidaA & !blnTempoIntervaloInvalido)
                            {
                                // A segment that holds both an "A" record and an "F" record, with
                                // no gap over 30 s, is kept and false is returned. Any other
                                // outcome leads to the delete below.
                                return false;
                            }
                            await dadosrotagpsmotorista.DeletarRotaGpsMotoristaAsync(intCodigoRota, intsequenciagpsaluno,
                                sequencia_final);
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
        /// A timer-style callback that writes the last fix to the monitor row outside review mode.
        /// It stops once the route is finished and keeps going after errors.
        /// </summary>
        private bool CallPosicaoVeiculoAtual()
        {
            try
            {
                if (blnFimRota)
                {
                    return false;
                }
                if (!_blnConfere)
                {
                    AtualizarPosicaoVeiculo(intRotaAbertura);
                }
                return true;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// The 30-second tick that redraws all pins outside review mode. MarcarPontoMapa is started
        /// without awaiting, and the tick only stops once the route is finished.
        /// </summary>
        private bool CallAtualizarDadosMapa()
        {
            try
            {
                if (blnFimRota)
                {
                    return false;
                }
                if (!_blnConfere)
                {
                    MarcarPontoMapa(intCodigoRota, _blnConfere);
                }
                return true;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Shows the next-stop text as an upper-case toast and sets App.AtivarProximoAluno. An
        /// empty string shows nothing.
        /// </summary>
        public void VisualizarProximoAlunoEmbarqueCasa(String strnome_aluno_embarcar)
        {
            App.AtivarProximoAluno = true;
            // Próximo a embarcar... Não retira da rota
            try
            {
                if (strnome_aluno_embarcar != string.Empty)
                {
                    Toast.MakeText(Android.App.Application.Context, strnome_aluno_embarcar.ToUpper(), ToastLength.Long).Show();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gets a fix and acts on it. It returns false when geolocation is off, when the internet
        /// check fails (the button is then shown as waiting), or on any exception. Otherwise it
        /// stores the fix in _latitude/_longitude and, outside review mode, writes it to the
        /// monitor row. In review mode it only centres the camera.
        /// </summary>
        private async Task<bool> ApontarPosicaoAtual()
        {
            InternetDisponivel internetAcesso = new InternetDisponivel();
            try
            {
                if (!CrossGeolocator.Current.IsGeolocationEnabled)
                {
                    return false;
                }

                if (!await internetAcesso.ChecarInternetDisponivel())
                {
                    Toast.MakeText(Android.App.Application.Context, "ÁREA SEM COBERTURA DE INTERNET. APLICAÇÃO FORA DE OPERAÇÃO.", ToastLength.Long).Show();
                    // The button state follows connectivity on every tick. AtivaProcessar waits
                    // two seconds before changing the button, and this method awaits that wait.
                    await AtivaProcessar(false);
                    return false;
                }
                else
                {
                    await AtivaProcessar(true);
                }

                var locator = CrossGeolocator.Current;
                // DesiredAccuracy is the accuracy the geolocator plugin aims for, in metres.
                locator.DesiredAccuracy = 50;

                var position = await locator.GetPositionAsync(null);

                if (position != null)
                {
                    double _latitudeAjuste = position.Latitude;
                    double _longitudeAjuste = position.Longitude;

                    _latitude = position.Latitude;
                    _longitude = position.Longitude;

                    // Only the Position of this pin is used, as the camera target; the pin itself
                    // is never added to the map.
                    var pinVr = new Pin()
                    {
                        Label = "Vr",
                        Type = PinType.Place,
                        Position = new Xamarin.Forms.GoogleMaps.Position(Convert.ToDouble(_latitudeAjuste), Convert.ToDouble(_longitudeAjuste)),

                    };

                    Mapa.MyLocationEnabled = true;
                    // When App.blnMovimentaVeiculo is set, the camera follows the vehicle at zoom
                    // 18 with bearing 180.
                    if (App.blnMovimentaVeiculo)
                    {
                        if (!_blnConfere)
                        {
                            await Mapa.MoveCamera(CameraUpdateFactory.NewCameraPosition(new CameraPosition(pinVr.Position, 18, 180, 0)));
                        }
                    }
                    
                    // Outside review mode the fix goes to the monitor row. In review mode the
                    // camera instead centres on the fix at zoom 14.
                    if (!_blnConfere)
                    {
                        await AtualizarPosicaoVeiculo(intRotaAbertura);
                    }
                    else
                    {
                        await Mapa.MoveCamera(CameraUpdateFactory.NewCameraPosition(new CameraPosition(pinVr.Position, 14, 180, 0)));
                    }
                }
                return true;
            }
            catch
            {
                // Any exception while reading the position ends in a toast asking the user to
                // reopen the app, and the method returns false.
                Toast.MakeText(Android.App.Application.Context, "ATENÇÃO: Abra novamente o aplicativo para permitir o monitoramento da rota.", ToastLength.Long).Show();
                return false;

            }
        }

        /// <summary>
        /// Upserts the monitor row of an opening with the last fix, the current sequence and
        /// App.intStatusRota. It writes nothing when the opening id is not positive or no fix
        /// exists, and connectivity is checked again before each remote step. Errors are swallowed.
        /// </summary>
        public async Task AtualizarPosicaoVeiculo(int id_rota_abertura)
        {

            string formatodatahora = "dd-MM-yyyy HH:mm:ss";
            InternetDisponivel internetAcesso = new InternetDisponivel();
            try
            {
                if (!await internetAcesso.ChecarInternetDisponivel())
                {
                    Toast.MakeText(Android.App.Application.Context, "ÁREA SEM COBERTURA DE INTERNET. APLICAÇÃO FORA DE OPERAÇÃO.", ToastLength.Long).Show();
                    await AtivaProcessar(false);
                }
                else
                {
                    await AtivaProcessar(true);
                    // A latitude of 0 (no fix yet) prints as "0" and fails the length check, so
                    // nothing is written until a fix has been stored.
                    if ((id_rota_abertura > 0) && (_latitude.ToString().Length > 1))
                    {
                        if (!await internetAcesso.ChecarInternetDisponivel())
                        {
                            await AtivaProcessar(false);
                        }
                        else
                        {
                            lstdadosrotamonitor = await dadosrotamonitor.GetRotaMonitorIdRotaAberturaAsync(id_rota_abertura);
                            // An existing row for the opening is updated in place, keyed by its
                            // ID_ROTA_MONITOR.
                            if (lstdadosrotamonitor != null)
                            {
                                VelnoZa.Models.RotaMonitor AtualizarRotaMonitor = new VelnoZa.Models.RotaMonitor
                                {
                                    ID_ROTA_MONITOR = lstdadosrotamonitor.ID_ROTA_MONITOR,
                                    DATA_HORA_MOVIMENTO = System.DateTime.Now.ToString(formatodatahora),
                                    LATITUDE_ATUAL = _latitude.ToString(),
                                    LONGUTUDE_ATUAL = _longitude.ToString(),
                                    SEQUENCIA_ATUAL = intSequenciaAtual,
                                    STATUS = Convert.ToInt32(App.intStatusRota)
                                };
                                await dadosrotamonitor.UpdateRotaMonitorAsync(AtualizarRotaMonitor);
                            }
                            else
                            {
                                if (!await internetAcesso.ChecarInternetDisponivel())
                                {
                                    await AtivaProcessar(false);
                                }
                                else
                                {
                                    // The row is read again before inserting, and a new row is
                                    // added only when it is still missing. This keeps a row
                                    // created by an overlapping tick from being added twice.
                                    lstdadosrotamonitor = await dadosrotamonitor.GetRotaMonitorIdRotaAberturaAsync(id_rota_abertura);
                                    if (lstdadosrotamonitor == null)
                                    {
                                        VelnoZa.Models.RotaMonitor novaRotaMonitor = new VelnoZa.Models.RotaMonitor
                                        {
                                            ID_ROTA_ABERTURA = id_rota_abertura,
                                            ID_ROTA = intCodigoRota,
                                            DATA_HORA_MOVIMENTO = System.DateTime.Now.ToString(formatodatahora),
                                            LATITUDE_ATUAL = _latitude.ToString(),
                                            LONGUTUDE_ATUAL = _longitude.ToString(),
                                            SEQUENCIA_ATUAL = intSequenciaAtual,
                                            STATUS = Convert.ToInt32(App.intStatusRota)
                                        };
                                        await dadosrotamonitor.AddRotaMonitorAsync(novaRotaMonitor);
                                    }
                                }
                            }                            
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
            }
        }
        /// <summary>
        /// Chooses the next stop. It walks the stop list in sequence order and asks
        /// VerificaSequencia whether each stop is done. The first stop that is not done and
        /// qualifies below becomes the next stop: its data is published to the page fields, a toast
        /// shows it, and directions to it are drawn. When the walk finds none, it reports the end
        /// of the operation and may finish the route.
        /// </summary>
        public async Task ProximoNovo()
        {
            string strInfoEmarque = string.Empty;
            InternetDisponivel internetAcesso = new InternetDisponivel();
            bool blnTodosProcessados = false;
            try
            {
                if (!await internetAcesso.ChecarInternetDisponivel())
                {
                    Toast.MakeText(Android.App.Application.Context, "ÁREA SEM COBERTURA DE INTERNET. APLICAÇÃO FORA DE OPERAÇÃO.", ToastLength.Long).Show();
                    await AtivaProcessar(false);
                    return;
                }
                else
                {
                    await AtivaProcessar(true);
                }

                // The ToList copy lets the walk continue even if ConsultarTransportadosNaRota
                // replaces the collection meanwhile.
                foreach (var proximorota in rotaordemembarque.OrderBy(item => item.Sequencia).ToList())
                {
                    int intInstituicao = 0;
                    int intIdTransportado = 0;

                    if (proximorota.Id_Instituicao > 0)
                    {
                        intInstituicao = proximorota.Id_Instituicao;
                    }
                    if (proximorota.Id_Transportado > 0)
                    {
                        intIdTransportado = proximorota.Id_Transportado;
                    }

                    // Verifica a sequência para validar o próximo
                    if (await VerificaSequencia(intRotaAbertura, proximorota.Sequencia, intInstituicao, intIdTransportado))
                    {
                        strInfoEmarque = string.Empty;
                        blnTodosProcessados = true;
                    }
                    else
                    {
                        blnTodosProcessados = false;
                        // VerificaSequencia says this stop still needs attention. It becomes the
                        // next stop when it has no processed row yet, or when the student's first
                        // movement today is type 3 (boarded at the institution and still to be
                        // dropped at home). Because || stops at the first true, the movement list
                        // is indexed only when a processed row exists; an empty list there throws
                        // into the catch below.
                        Lstsequenciaprocessada_verificar = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(intRotaAbertura, proximorota.Sequencia);
                        lstdadosrotamovimento = await dadosrotamovimento.GetRotaMovimentoIdDataAsync(intIdTransportado,
                            Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data));
                        // Gravar para fora
                        if (Lstsequenciaprocessada_verificar.Count == 0 || (lstdadosrotamovimento[0].ID_TIPO_MOVIMENTO == 3))
                        {
                            // Publishes the chosen stop for Processar, for the app-wide name and
                            // sequence, and as the end of the GPS segment. Example: stop 6 for a
                            // student sets blnProximoAluno to true, codigoFinal to the student id
                            // and the toast to "Próximo: 6" followed by the name.
                            sequencia_final = proximorota.Sequencia;
                            if (proximorota.Id_Transportado > 0) { blnProximoAluno = true; codigoFinal = proximorota.Id_Transportado; App.appProximoNome = proximorota.Nome_Aluno; }
                            else { blnProximoAluno = false; codigoFinal = proximorota.Id_Instituicao; App.appProximoNome = proximorota.Nome_Aluno; }
                            latitude_final_gps = proximorota.latitude;
                            longitude_final_gps = proximorota.longitude;
                            strposition = new Xamarin.Forms.GoogleMaps.Position(Convert.ToDouble(proximorota.latitude), Convert.ToDouble(proximorota.longitude));
                            intproximosequencia = proximorota.Sequencia;
                            App.appSequenciaRotaProcessada = intproximosequencia;
                            strDescricaoProcessado = proximorota.Nome_Aluno;
                            SeqProximoAlunoDistancia = proximorota.Sequencia;
                            strInfoEmarque = "Próximo: " + proximorota.Sequencia.ToString() + " " + proximorota.Nome_Aluno;
                            await TracarRotaAtualProximo(proximorota.Id_Transportado, proximorota.Id_Instituicao, proximorota.Sequencia);
                            break;
                        }
                    }
                }

                if (strInfoEmarque != string.Empty)
                {
                    VisualizarProximoAlunoEmbarqueCasa(strInfoEmarque);
                }
                else
                {
                    // blnTodosProcessados holds the result for the last stop examined. When no
                    // next stop was found and that stop was done, blnFimRota stops all timers
                    // after this tick.
                    if (blnTodosProcessados)
                    {
                        blnFimRota = true;
                    }
                    Toast.MakeText(Android.App.Application.Context, "FIM DA OPERAÇÃO.", ToastLength.Long).Show();
                    App.appProximoNome = "FIM DA OPERAÇÃO.";
                }
                // At the end of the route the button is hidden, App.BlnConsultarRestricao is
                // cleared and the vehicle check runs once. If the driver does not confirm the
                // first time, the check is asked once more.
                if (blnTodosProcessados)
                {
                    Toast.MakeText(Android.App.Application.Context, "FIM DA OPERAÇÃO.", ToastLength.Long).Show();
                    // fim da operação
                    BtnProcessar.IsVisible = false;
                    App.BlnConsultarRestricao = false;
                    if (!blnverificar)
                    {
                        blnverificar = true;
                        if (await VerificarTransporte())
                        {
                            blnverificar = true;
                        }
                        else
                        {
                            await VerificarTransporte();
                            blnverificar = true;
                        }
                    }
                }
                else
                {
                    BtnProcessar.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                try
                {
                    internetAcesso = new InternetDisponivel();
                    if (!await internetAcesso.ChecarInternetDisponivel())
                    {
                        Toast.MakeText(Android.App.Application.Context, "ÁREA SEM COBERTURA DE INTERNET. APLICAÇÃO FORA DE OPERAÇÃO.", ToastLength.Long).Show();
                        return;
                    }
                    blnPinoClicado = false;


                }
                catch
                {
                    blnPinoClicado = false;
                }
            }
        }

        /// <summary>
        /// Asks the driver to check the vehicle for children, then asks whether the check was done.
        /// It returns true only when the driver answers yes and the e-mails to the responsibles are
        /// reported as sent. Otherwise it clears blnverificar and returns false.
        /// </summary>
        public async Task<bool> VerificarTransporte()
        {
            try
            {
                await DisplayAlert("ATENÇÃO ALTO RISCO", "VERIFIQUE SE HÁ CRIANÇA(S) DORMINDO NO TRANSPORTE ESCOLAR.", "VERIFICAR");
                var resp = await DisplayAlert("ATENÇÃO", "OS RESPONSÁVEIS RECEBERÃO O AVISO POR E-MAIL DE SUA VERIFICAÇÃO. VERIFICADO ?", "SIM", "NÃO");

                if (resp == true)
                {
                    if (await EnviarEmailResponsavelVanCheck())
                    {
                        blnverificar = true;
                        return true;
                    }
                }
                blnverificar = false;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Shows a long toast. The one-millisecond delay only gives the async method something to
        /// await, so callers can await it in sequence.
        /// </summary>
        public async Task Ativarmensagem(string _mensagem)
        {
            try
            {
                Toast.MakeText(Android.App.Application.Context, _mensagem, ToastLength.Long).Show();
                await Task.Delay(1);
            }
            catch
            {

            }
        }

        /// <summary>
        /// E-mails every responsible of the route that the vehicle was checked and found empty,
        /// with the current date and time. Null or empty addresses are skipped, and the waiting
        /// toast repeats for every row. It returns true even when the route has no responsibles;
        /// false means an exception.
        /// </summary>
        public async Task<bool> EnviarEmailResponsavelVanCheck()
        {
            enviaremail = new EnviarEmail();
            string strmensagem = "O responsável pelo transporte escolar fez a verificação de SEGURANÇA no interior do veículo, ";
            strmensagem += "e atesta que mesmo se encontra VAZIO ao fim da rota. ";
            strmensagem += "\n";
            strmensagem += "Data e hora da verificação: " + System.DateTime.Now.ToString(formato_data_hora);

            try
            {
                transportadoresponsavelSMS = await dadostransportadosresponsavelsms.GetTransportadoResponsavelCodigoRotaSMSAsync(intCodigoRota);
                if (transportadoresponsavelSMS.Count > 0)
                {
                    foreach (var leitura_email in transportadoresponsavelSMS)
                    {
                        await Ativarmensagem("ATENÇÃO!! AGUARDE O ENVIO DOS E-MAILS PARA OS RESPONSÁVEIS.");
                        if (leitura_email.E_MAIL_RESPONSAVEL != null)
                        {
                            if (leitura_email.E_MAIL_RESPONSAVEL != "")
                            {
                                await enviaremail.EnviandoEmail(leitura_email.E_MAIL_RESPONSAVEL, strmensagem);
                            }
                        }
                    }
                    await Ativarmensagem("PROCESSO FINALIZADO.");
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Draws the directions from the current fix to the next stop as one black line, 5 pixels
        /// wide, replacing any earlier route line. It does nothing until a fix exists, or when the
        /// stop is the one already drawn, and it returns true in both of those cases. The sequence
        /// is recorded only after the drawing succeeds.
        /// </summary>
        public async Task<bool> TracarRotaAtualProximo(int _id_transportado, int _id_instituicao, int _sequencia)
        {
            string latitude_destino = string.Empty;
            string longitude_destino = string.Empty;
            try
            {
                if (_latitude.ToString() != string.Empty && _latitude != 0)
                {
                    if (intSequenciaTracada != _sequencia)
                    {
                        // The destination is the student's transport address, or the institution's
                        // address for an institution stop (where _id_transportado is 0).
                        if (_id_transportado > 0)
                        {
                            lstdadostransportado = await dadostransportado.GetTransportadoAsync(_id_transportado, 0);
                            if (lstdadostransportado != null)
                            {
                                latitude_destino = lstdadostransportado[0].LATITUDE_ENDERECO_TRANSPORTE;
                                longitude_destino = lstdadostransportado[0].LONGITUDE_ENDERECO_TRANSPORTE;
                            }
                        }
                        else
                        {
                            instituicaocl = await dadosinstituicao.GetInstituicaoCodigoAsync(_id_instituicao);
                            if (instituicaocl != null)
                            {
                                latitude_destino = instituicaocl.LATITUDE_ENDERECO;
                                longitude_destino = instituicaocl.LONGITUDE_ENDERECO;
                            }
                        }

                        // Only the first route's first leg of the directions response is used.
                        lstdistanciapontosparadaLegs = await dadosdistanciapontosparada.GetTempoDistanciaPontosParadaLegsAsync(
                            Convert.ToDouble(_latitude), Convert.ToDouble(_longitude), Convert.ToDouble(latitude_destino),
                            Convert.ToDouble(longitude_destino));

                        int intpassos = lstdistanciapontosparadaLegs.routes[0].legs[0].steps.Count;

                        // Both the point buffer and the map's polylines are cleared, so only the
                        // leg to the next stop is shown.
                        lines_polylinhas_acumulada.Clear();

                        Mapa.Polylines.Clear();

                        // Each step carries its own encoded polyline. They are decoded and
                        // appended in step order so the joined list traces the whole leg.
                        for (int intcontar = 0; intcontar < intpassos; intcontar++)
                        {
                            string restpontos = lstdistanciapontosparadaLegs.routes[0].legs[0].steps[intcontar].polyline.points;

                            lines_polylinhas = await DecodePolyline(restpontos);

                            foreach (var pontoscodigo in lines_polylinhas)
                            {
                                lines_polylinhas_acumulada.Add(pontoscodigo);
                            }
                        }

                        Xamarin.Forms.GoogleMaps.Polyline polyline1;
                        polyline1 = new Xamarin.Forms.GoogleMaps.Polyline();
                        polyline1.StrokeWidth = 5;
                        polyline1.StrokeColor = Color.Black;
                        foreach (var line in lines_polylinhas_acumulada)
                        {
                            polyline1.Positions.Add(new Position(line.Latitude, line.Longitude));
                        }
                        Mapa.Polylines.Add(polyline1);

                        // Recording the sequence here stops the 5-second tick from redrawing the
                        // same leg. intSequenciaAtual also feeds the monitor row.
                        intSequenciaTracada = _sequencia;
                        intSequenciaAtual = _sequencia;
                    }
                }
                return true;
            }
            catch
            {
                // The reset to 0 makes the next tick try the drawing again, even for the same
                // stop.
                intSequenciaTracada = 0;
                return false;
            }
        }

        /// <summary>
        /// Sets the Processar button from connectivity after a fixed two-second wait, and every
        /// caller awaits that wait. Online, the button gets white text reading "Processar" and
        /// turns green and enabled, unless a press is being handled. Offline, it turns orange with
        /// black text, disabled, and shows the waiting message.
        /// </summary>
        public async Task AtivaProcessar(bool blnReativaBotao)
        {
            try
            {
                await Task.Delay(2000);
                BtnProcessar.TextColor = Color.White;
                if (blnReativaBotao)
                {
                    if (!blnPocessando)
                    {
                        BtnProcessar.IsEnabled = true;
                        BtnProcessar.BackgroundColor = Color.Green;
                    }
                    BtnProcessar.Text = "Processar";
                }
                else
                {
                    BtnProcessar.TextColor = Color.Black;
                    BtnProcessar.IsEnabled = false;
                    BtnProcessar.BackgroundColor = Color.Orange;
                    BtnProcessar.Text = "Aguardando conexão com internet.";
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Decides whether ProximoNovo may pass a stop: true means done, false means the vehicle
        /// must still go there. An existing processed row is trusted first. Otherwise the answer
        /// comes from today's restrictions (status 1 off route for the day, 2 no home boarding, 3
        /// no return boarding) and movements, and the method writes the processed row itself when
        /// it concludes the stop is done. Student stops pass _instituicao 0; institution stops pass
        /// _intidtransportado 0.
        /// </summary>
        public async Task<bool> VerificaSequencia(int _idrotaabertura, int _intsequencia, int _instituicao, int _intidtransportado)
        {
            bool blnForaRotaDia = false;
            bool blnForaEmbarqueCasa = false;
            bool blnForaEmbarqueRetorno = false;
            bool blnProcessaEscola = true;
            bool blnNaEscola = false;

            try
            {
                Lstsequenciaprocessada = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(_idrotaabertura, _intsequencia);
                if (Lstsequenciaprocessada.Count > 0)
                {
                    if (_intidtransportado > 0)
                    {
                        lstdadosrotamovimento = await dadosrotamovimento.GetRotaMovimentoIdDataAsync(_intidtransportado,
                            Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data));
                        if (lstdadosrotamovimento.Count > 0)
                        {
                            // A type-1 or type-4 first movement pushes the GPS segment start
                            // forward, never back. Example: with sequencia_inicial 3, stop 5
                            // raises it to 5, while stop 2 leaves it at 3.
                            if (lstdadosrotamovimento[0].ID_TIPO_MOVIMENTO == 1 || lstdadosrotamovimento[0].ID_TIPO_MOVIMENTO == 4)
                            {
                                if (sequencia_inicial <= _intsequencia)
                                {
                                    sequencia_inicial = _intsequencia;
                                }
                            }
                            // A student picked up at the institution (type 3) must still be
                            // dropped at home, so the home stop is pending again even though its
                            // processed row exists.
                            if (lstdadosrotamovimento[0].ID_TIPO_MOVIMENTO == 3)
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                }
                else
                {
                    if (_instituicao == 0)
                    {
                        blnForaRotaDia = false;
                        blnForaEmbarqueCasa = false;
                        blnForaEmbarqueRetorno = false;
                        // Off route for the day (status 1): the stop is marked processed, once,
                        // and the flag is remembered for the final decision.
                        lsttransportadoretiradorota_Mensagem = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data),
                            _intidtransportado, 0, 1, 0);
                        if (lsttransportadoretiradorota_Mensagem.Count > 0)
                        {
                            VelnoZa.Models.RotaSequenciaProcessada novaSequenciaProcessada_escola = new VelnoZa.Models.RotaSequenciaProcessada
                            {
                                ID_ROTA_ABERTURA = intRotaAbertura,
                                ROTA_SEQUENCIA = _intsequencia
                            };
                            Lstsequenciaprocessada = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(intRotaAbertura, _intsequencia);
                            if (Lstsequenciaprocessada.Count == 0)
                            {
                                await dadossequenciaprocessada.AddRotaSequenciaProcessadaAsync(novaSequenciaProcessada_escola);
                            }
                            blnForaRotaDia = true;
                        }

                        // No return boarding (status 3). With no movement today the home stop is
                        // still pending. When any type-2 drop-off exists, the row is written but
                        // false is still returned, so the stop is reported done on the next call
                        // through the first branch.
                        lsttransportadoretiradorota_Mensagem = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data),
                            _intidtransportado, 0, 3, 0);
                        if (lsttransportadoretiradorota_Mensagem.Count > 0)
                        {
                            blnForaEmbarqueRetorno = true;

                            lstdadosrotamovimento = await dadosrotamovimento.GetRotaMovimentoIdDataAsync(_intidtransportado, Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data));

                            if (lstdadosrotamovimento.Count == 0)
                            {
                                return false;
                            }

                            foreach (var movimento_rota in lstdadosrotamovimento)
                            {
                                if (movimento_rota.ID_TIPO_MOVIMENTO == 2)
                                {
                                    VelnoZa.Models.RotaSequenciaProcessada novaSequenciaProcessada_escola = new VelnoZa.Models.RotaSequenciaProcessada
                                    {
                                        ID_ROTA_ABERTURA = intRotaAbertura,
                                        ROTA_SEQUENCIA = _intsequencia
                                    };
                                    Lstsequenciaprocessada = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(intRotaAbertura, _intsequencia);
                                    if (Lstsequenciaprocessada.Count == 0)
                                    {
                                        await dadossequenciaprocessada.AddRotaSequenciaProcessadaAsync(novaSequenciaProcessada_escola);
                                    }
                                    return false;
                                }
                            }
                        }

                        // No home boarding (status 2). With no movement today the stop is closed
                        // at once.
                        lsttransportadoretiradorota_Mensagem = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data),
                            _intidtransportado, 0, 2, 0);
                        if (lsttransportadoretiradorota_Mensagem.Count > 0)
                        {
                            blnForaEmbarqueCasa = true;

                            lstdadosrotamovimento = await dadosrotamovimento.GetRotaMovimentoIdDataAsync(_intidtransportado, Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data));

                            if (lstdadosrotamovimento.Count == 0)
                            {
                                // Gravar o movimento desembarcado em casa
                                VelnoZa.Models.RotaSequenciaProcessada novaSequenciaProcessada_escola = new VelnoZa.Models.RotaSequenciaProcessada
                                {
                                    ID_ROTA_ABERTURA = intRotaAbertura,
                                    ROTA_SEQUENCIA = _intsequencia
                                };
                                await dadossequenciaprocessada.AddRotaSequenciaProcessadaAsync(novaSequenciaProcessada_escola);

                                return true;
                            }

                            foreach (var movimento_rota in lstdadosrotamovimento)
                            {
                                if (movimento_rota.ID_TIPO_MOVIMENTO == 2 || movimento_rota.ID_TIPO_MOVIMENTO == 4)
                                {
                                    // && binds tighter than ||, so this reads as (status-3 flag
                                    // and type 2) or type 4. Either one closes the stop only when
                                    // the movement belongs to this opening.
                                    if ((blnForaEmbarqueRetorno) && (movimento_rota.ID_TIPO_MOVIMENTO == 2) || (movimento_rota.ID_TIPO_MOVIMENTO == 4))
                                    {
                                        if (movimento_rota.ID_ROTA_ABERTURA == intRotaAbertura)
                                        {
                                            VelnoZa.Models.RotaSequenciaProcessada novaSequenciaProcessada_escola = new VelnoZa.Models.RotaSequenciaProcessada
                                            {
                                                ID_ROTA_ABERTURA = intRotaAbertura,
                                                ROTA_SEQUENCIA = _intsequencia
                                            };
                                            await dadossequenciaprocessada.AddRotaSequenciaProcessadaAsync(novaSequenciaProcessada_escola);
                                            return true;
                                        }
                                    }
                                }
                                if (movimento_rota.ID_TIPO_MOVIMENTO == 3)
                                {
                                    blnForaEmbarqueCasa = false;
                                    return false;
                                }
                            }
                        }


                        // This second status-3 pass only adjusts flags; it writes nothing.
                        lsttransportadoretiradorota_Mensagem = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data),
                            _intidtransportado, 0, 3, 0);
                        if (lsttransportadoretiradorota_Mensagem.Count > 0)
                        {
                            // Se retirado retorno então deve avancar a sequencia e procurar próximo a embarcar
                            lstdadosrotamovimento = await dadosrotamovimento.GetRotaMovimentoIdDataAsync(_intidtransportado, Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data));
                            foreach (var movimento_rota in lstdadosrotamovimento)
                            {
                                if (movimento_rota.ID_TIPO_MOVIMENTO == 2 || movimento_rota.ID_TIPO_MOVIMENTO == 4)
                                {
                                    blnForaEmbarqueRetorno = true;
                                    break;
                                }
                                else
                                {
                                    if (movimento_rota.ID_TIPO_MOVIMENTO == 3)
                                    {
                                        blnForaEmbarqueCasa = false;
                                        break;
                                    }
                                }
                            }
                        }

                        // The first type-2 or type-3 movement decides blnNaEscola (true for 2) and
                        // clears the no-home-boarding flag.
                        lstdadosrotamovimento = await dadosrotamovimento.GetRotaMovimentoIdDataAsync(_intidtransportado, Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data));
                        foreach (var movimento_rota in lstdadosrotamovimento)
                        {
                            if (movimento_rota.ID_TIPO_MOVIMENTO == 3 || movimento_rota.ID_TIPO_MOVIMENTO == 2)
                            {
                                if (movimento_rota.ID_TIPO_MOVIMENTO == 2)
                                {
                                    blnNaEscola = true;
                                }
                                else
                                {
                                    blnNaEscola = false;
                                }
                                blnForaEmbarqueCasa = false;
                                break;

                            }
                        }

                        // Any restriction flag closes the stop when no row exists yet. When a row
                        // already exists, the result falls through to blnNaEscola.
                        if ((blnForaRotaDia) | (blnForaEmbarqueCasa) | (blnForaEmbarqueRetorno))
                        {
                            Lstsequenciaprocessada = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(_idrotaabertura, _intsequencia);
                            if (Lstsequenciaprocessada.Count == 0)
                            {
                                VelnoZa.Models.RotaSequenciaProcessada novaSequenciaProcessada_escola = new VelnoZa.Models.RotaSequenciaProcessada
                                {
                                    ID_ROTA_ABERTURA = intRotaAbertura,
                                    ROTA_SEQUENCIA = _intsequencia
                                };
                                await dadossequenciaprocessada.AddRotaSequenciaProcessadaAsync(novaSequenciaProcessada_escola);
                                return true;
                            }
                        }
                    }
                    else
                    {
                        // Institution stop: each student of this institution on the route is
                        // examined in turn. blnProcessaEscola ends with the value set for the last
                        // student examined, or for the student where the scan broke off.
                        lstAlunosEscolas = await dadostransportadorota_alunos.GetTransportadoRotaEscolaAsync(intCodigoRota, _instituicao);
                        blnProcessaEscola = true;
                        foreach (var aluno_escola_rota in lstAlunosEscolas)
                        {
                            lstdadosrotamovimentodia_Conferir = await dadosrotamovimento.GetRotaMovimentoIdDataAsync(aluno_escola_rota.ID_TRANSPORTADO,
                                Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data));
                            if (lstdadosrotamovimentodia_Conferir.Count > 0)
                            {
                                if (lstdadosrotamovimentodia_Conferir[0].ID_TIPO_MOVIMENTO <= 2)
                                {
                                    // A student who boarded at home (type 1) has not been dropped
                                    // here yet, so the institution stays pending.
                                    if (lstdadosrotamovimentodia_Conferir[0].ID_TIPO_MOVIMENTO == 1)
                                    {
                                        return false;
                                    }

                                    // A student off route for the day does not hold the
                                    // institution open.
                                    lsttransportadoretiradorota_Mensagem = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data),
                                        aluno_escola_rota.ID_TRANSPORTADO, 0, 1, 0);
                                    if (lsttransportadoretiradorota_Mensagem.Count > 0)
                                    {
                                        blnProcessaEscola = false;
                                    }
                                    else
                                    {
                                        blnProcessaEscola = true;
                                        lstdadostransportadosalunorota = await dadostransportadosnarota.GetTransportadoIdRotaIdTransportadoAsync(aluno_escola_rota.ID_TRANSPORTADO, intCodigoRota, true);
                                        if (lstdadostransportadosalunorota != null)
                                        {
                                            if (lstdadosrotamovimentodia_Conferir.Count > 0)
                                            {
                                                if (lstdadosrotamovimentodia_Conferir[0].ID_TIPO_MOVIMENTO == 2)
                                                {
                                                    // se desembarcou na escola verificar se há movimento 3
                                                    lsttransportadoretiradorota_Mensagem = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data),
                                                        aluno_escola_rota.ID_TRANSPORTADO, 0, 3, 0);
                                                    if (lsttransportadoretiradorota_Mensagem.Count == 0)
                                                    {
                                                        // A second-boarding student (order 2) holds the stop
                                                        // only once a type-3 boarding exists for this
                                                        // opening and institution. The break ends the scan
                                                        // at this student whatever the order.
                                                        if (aluno_escola_rota.ORDEM_EMBARQUE == 2)
                                                        {
                                                            // Antes de desembarcar verifica se 
                                                            // Está na hora de liberar o segundo embrque
                                                            lstDadosPrimeiroEmbarque = await dadosrotamovimento.GetRotaTipoMovimentoData(intRotaAbertura, 3,
                                                                Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data), _instituicao);
                                                            if (lstDadosPrimeiroEmbarque.Count > 0)
                                                            {
                                                                blnProcessaEscola = true;
                                                            }
                                                            else
                                                            {
                                                                blnProcessaEscola = false;
                                                            }
                                                        }
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        blnProcessaEscola = false;
                                                    }
                                                }
                                                else
                                                {
                                                    if (lstdadosrotamovimentodia_Conferir[0].ID_TIPO_MOVIMENTO == 1)
                                                    {
                                                        blnProcessaEscola = true;
                                                        break;
                                                    }
                                                    blnProcessaEscola = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            blnProcessaEscola = false;
                                        }
                                    }

                                    // This re-check only matters for students whose value was not
                                    // decided above: a type-2 drop-off combined with a status-3
                                    // restriction releases the stop.
                                    if (blnProcessaEscola)
                                    {
                                        lsttransportadoretiradorota_Mensagem = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data),
                                            aluno_escola_rota.ID_TRANSPORTADO, 0, 3, 0);
                                        if (lsttransportadoretiradorota_Mensagem.Count > 0)
                                        {
                                            if (lstdadosrotamovimentodia_Conferir.Count > 0)
                                            {
                                                if (lstdadosrotamovimentodia_Conferir[0].ID_TIPO_MOVIMENTO == 2)
                                                {
                                                    blnProcessaEscola = false;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            blnProcessaEscola = true;
                                        }
                                    }
                                }
                                else
                                {
                                    // Já desembarcou na escola ultimo passo para a sequencia
                                    blnProcessaEscola = false;
                                }
                            }
                            else
                            {
                                // A student with no movement today does not hold the stop open.
                                blnProcessaEscola = false;
                            }
                        }

                        // When the scan released the stop, the institution's processed row is
                        // written here.
                        if (!blnProcessaEscola)
                        {
                            // Desembarcando todos da instituição
                            // Gravar o registro de conferencia desembarque instituição
                            VelnoZa.Models.RotaSequenciaProcessada novaSequenciaProcessada_escola = new VelnoZa.Models.RotaSequenciaProcessada
                            {
                                ID_ROTA_ABERTURA = intRotaAbertura,
                                ROTA_SEQUENCIA = _intsequencia
                            };
                            await dadossequenciaprocessada.AddRotaSequenciaProcessadaAsync(novaSequenciaProcessada_escola);
                        }
                        // With blnNumeros false, ApresentarNumeros returns empty text unless it
                        // fails ("ERRO"), so this branch always returns false. The stop is
                        // reported done on a later call, through the first branch, once its
                        // processed row exists. ApresentarNumeros can also write type-2 rows for
                        // status-2 students when nobody from this school rides or waits there.
                        string strMontarMensagem = await ApresentarNumeros(_instituicao, intCodigoRota, _intsequencia, false);
                        if (strMontarMensagem == string.Empty)
                        {
                            return false;
                        }
                        else
                        {
                            if (strMontarMensagem != "ERRO")
                            {
                                return true;
                            }
                            return false;
                        }
                    }
                }
                // Reached only from the student branch without an earlier return. True only when
                // the first type-2 or type-3 movement found was a type 2.
                if (blnNaEscola)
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
        /// Loads the responsible rows of the route with their device tokens, and takes the
        /// administrator id from the first row. Errors leave both values unchanged.
        /// </summary>
        public async Task CarregarListaTransportadosRota(int _int_id_rota)
        {
            try
            {
                transportadoresponsavelicms = await dadostransportadosresponsavelsms.GetTransportadoResponsavelCodigoRotaSMSAsync(_int_id_rota);
                if (transportadoresponsavelicms.Count > 0)
                {
                    intCodAdministrador = transportadoresponsavelicms[0].ID_USUARIO_ADMINISTRADOR;
                }

            }
            catch
            {

            }
        }

        /// <summary>
        /// Moves the GPS segment start to this stop (keeping the previous start), then records the
        /// stop through GravarMovimentoRotaAluno. Example: with start 3 and stop 5,
        /// intsequenciagpsaluno becomes 3 and sequencia_inicial becomes 5; on the first call, with
        /// start 0, both become 5.
        /// </summary>
        public async Task ConfEmbarque(int _codigoTransportado, string _nomeEmbarcado, Xamarin.Forms.GoogleMaps.Position _latlng, int _sequencia)
        {
            try
            {
                latitude_inicial_gps = Convert.ToString(_latlng.Latitude);
                longitude_inicial_gps = Convert.ToString(_latlng.Longitude);
                intsequenciagpsaluno = this.sequencia_inicial;
                sequencia_inicial = _sequencia;
                codigoInicial = _codigoTransportado;

                if (intsequenciagpsaluno == 0)
                {
                    intsequenciagpsaluno = sequencia_inicial;
                }
                await GravarMovimentoRotaAluno(_codigoTransportado, _nomeEmbarcado);

                blnPinoAlunoClicado = false;
            }
            catch
            {

            }
        }
        /// <summary>
        /// Adds a blue pin for each institution entry in the stop list, labelled with the
        /// institution's description, so an institution at two sequences gets two pins. It is async
        /// void and is not awaited by MarcarPontoMapa, so these pins arrive after that method
        /// returns.
        /// </summary>
        public async void MarcarPontoInstituicao(bool blnConfere)
        {
            try
            {
                foreach (var rota_instituicao in rotaordemembarque)
                {
                    if (rota_instituicao.Id_Instituicao > 0)
                    {
                        instituicaocl = await dadosinstituicao.GetInstituicaoCodigoAsync(rota_instituicao.Id_Instituicao);
                        if (instituicaocl != null)
                        {
                            var position = new Xamarin.Forms.GoogleMaps.Position(Convert.ToDouble(instituicaocl.LATITUDE_ENDERECO), Convert.ToDouble(instituicaocl.LONGITUDE_ENDERECO));
                            var pin = new Pin()
                            {
                                Icon = BitmapDescriptorFactory.DefaultMarker(Color.Blue),
                                Type = PinType.Place,
                                Position = position,
                                Label = instituicaocl.TX_DESCRICAO.ToString()
                            };
                            Mapa.Pins.Add(pin);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Returns a copy of a polyline with every point offset by the given amounts, the same
        /// width and a new colour; it returns null on error. Example: a shiftLat of 0.0001 moves
        /// every point 0.0001 degrees north.
        /// </summary>
        private Polyline CreateShiftedPolyline(Polyline polyline, double shiftLat, double shiftLon, Color color)
        {
            try
            {
                Polyline line = new Polyline();
                line.StrokeWidth = polyline.StrokeWidth;
                line.StrokeColor = color;

                foreach (var position in polyline.Positions)
                {
                    line.Positions.Add(new Position(position.Latitude + shiftLat, position.Longitude + shiftLon));
                }

                return line;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Appends one origin/destination pair, with the stop's sequence, student id and
        /// institution id, to lstlatitudelongitudeantes. Coordinates are stored as text in the
        /// current culture.
        /// </summary>
        public void GerarListaLatLongAntes(double _latorigem, double _lngorigem, double _latdestino, double _lngdestino, int _seq_rota, int _id_Tranportado, int _id_instituicao)
        {
            try
            {

                lstlatitudelongitudeantes.Add(new Models.LatitudeLongitudeAntes
                {
                    LatitudeOrigem = _latorigem.ToString(),
                    LongitudeOrigem = _lngorigem.ToString(),
                    LatitudeDestino = _latdestino.ToString(),
                    LongitudeDestino = _lngdestino.ToString(),
                    Sequencia = _seq_rota,
                    Id_Transportado = _id_Tranportado,
                    Id_instituicao = _id_instituicao

                });
            }
            catch (Exception)
            {
                return;
            }
        }


        /// <summary>
        /// Redraws the student pins. Colour and label come first from the absence status, then the
        /// first movement of the day (for the date the page opened) overrides them. Institution
        /// pins are added afterwards from the stop list. Offline, only the button state changes.
        /// </summary>
        public async Task MarcarPontoMapa(int _codigoRota, bool blnConfere)
        {
            string formatoData = "dd-MM-yyyy";
            string strTipoMocvimento = "";
            bool blnRetiradoEmbarqueRetorno = false;

            float flOpacidade = 0.1f;

            InternetDisponivel internetAcesso = new InternetDisponivel();
            try
            {
                ArrayCodigosSelecionados.Clear();
                if (!await internetAcesso.ChecarInternetDisponivel())
                {
                    Toast.MakeText(Android.App.Application.Context, "ÁREA SEM COBERTURA DE INTERNET. APLICAÇÃO FORA DE OPERAÇÃO.", ToastLength.Long).Show();
                    await AtivaProcessar(false);
                }
                else
                {
                    await AtivaProcessar(true);

                    System.GC.SuppressFinalize(this);

                    transportadorota = await dadostransportadorota.GetTransportadoDataSuspensaoRotaAsync(_codigoRota);
                    if (transportadorota.Count > 0)
                    {
                        // Pins are cleared only when the list is not empty. Otherwise the existing
                        // pins stay, and MarcarPontoInstituicao still adds its pins.
                        Mapa.Pins.Clear();
                        // Rows are ordered by the concatenated text of the id and the status, not
                        // by number. Example: id 9 with status 1 ("91") comes before id 12 with
                        // status 0 ("120"), because "9" sorts after "1".
                        foreach (var itemretorno in transportadorota.OrderByDescending(item => item.ID_TRANSPORTADO.ToString()
                        + item.ID_STATUS_AUSENCIA.ToString()).ToList())
                        {
                            if (itemretorno.ID_STATUS_AUSENCIA >= 0)
                            {
                                lstdadosrotamovimento = await dadosrotamovimento.GetRotaMovimentoIdDataAsync(itemretorno.ID_TRANSPORTADO, dHoje.ToString(formatoData));
                                blnRetiradoEmbarqueRetorno = false;
                                Color cor = Color.Red;
                                // Base colour by status: red for status 2 and 3, dark cyan for
                                // status 1. The status text becomes the pin label unless a
                                // movement replaces it.
                                if (itemretorno.ID_STATUS_AUSENCIA == 2)
                                {
                                    // desembarque em casa
                                    strTipoMocvimento = itemretorno.TX_STATUS;
                                    cor = Color.Red;
                                    flOpacidade = 0.50f;
                                }
                                if (itemretorno.ID_STATUS_AUSENCIA == 1)
                                {
                                    // Fora da rota
                                    strTipoMocvimento = itemretorno.TX_STATUS;
                                    cor = Color.DarkCyan;
                                    flOpacidade = 0.10f;
                                }
                                if (itemretorno.ID_STATUS_AUSENCIA == 3)
                                {
                                    // Fora da rota embarque retorno
                                    strTipoMocvimento = itemretorno.TX_STATUS;
                                    cor = Color.Red;
                                    blnRetiradoEmbarqueRetorno = true;
                                    flOpacidade = 0.10f;

                                }

                                // The first movement of the day overrides the colour: 1 yellow, 2
                                // navajo white (dark green when the student has no return
                                // boarding), 3 dark violet, 4 dark green. A status text survives
                                // only a type 1.
                                if (lstdadosrotamovimento.Count > 0)
                                {
                                    switch (lstdadosrotamovimento[0].ID_TIPO_MOVIMENTO)
                                    {
                                        case 1:
                                            flOpacidade = 0.10f;
                                            cor = Color.Yellow;
                                            if (strTipoMocvimento == "")
                                            {
                                                strTipoMocvimento = "Embarcado/Residência";
                                            }
                                            break;
                                        case 2:
                                            if (blnRetiradoEmbarqueRetorno)
                                            {
                                                flOpacidade = 0.10f;
                                                cor = Color.DarkGreen;
                                                strTipoMocvimento = "Retirado Retorno Fim Rota";
                                            }
                                            else
                                            {
                                                flOpacidade = 0.10f;
                                                cor = Color.NavajoWhite;
                                                strTipoMocvimento = "Desembarque/Instituição";
                                            }
                                            break;
                                        case 3:
                                            flOpacidade = 0.10f;
                                            cor = Color.DarkViolet;
                                            strTipoMocvimento = "Embarque/Instituição";
                                            break;
                                        case 4:
                                            flOpacidade = 0.10f;
                                            cor = Color.DarkGreen;
                                            strTipoMocvimento = "Desembarque/Fim Rota";
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else
                                {
                                    if (strTipoMocvimento == "")
                                    {
                                        flOpacidade = 0.10f;
                                        strTipoMocvimento = "Aguardando Embarque/Residência";
                                    }
                                }

                                // Addresses are stored as text and converted with the current
                                // culture.
                                var position = new Xamarin.Forms.GoogleMaps.Position(Convert.ToDouble(itemretorno.LATITUDE_ENDERECO_TRANSPORTE), Convert.ToDouble(itemretorno.LONGITUDE_ENDERECO_TRANSPORTE));
                                var pin = new Pin()
                                {
                                    Icon = BitmapDescriptorFactory.DefaultMarker(cor),
                                    Type = PinType.Place,
                                    Transparency = flOpacidade,
                                    Position = position,
                                    Label = itemretorno.NOME_ALUNO.ToString(),
                                    Address = strTipoMocvimento,
                                };
                                Mapa.Pins.Add(pin);
                                strTipoMocvimento = "";

                                // Records each institution id once, whatever the number of its
                                // students.
                                bool jaCarregado = false;
                                foreach (var carregado in ArrayCodigosSelecionados)
                                {
                                    if (carregado == itemretorno.ID_INSTITUICAO.ToString())
                                    {
                                        jaCarregado = true;
                                        break;
                                    }
                                }
                                if (!jaCarregado)
                                {
                                    ArrayCodigosSelecionados.Add(itemretorno.ID_INSTITUICAO.ToString());
                                }
                            }
                        }
                    }
                    MarcarPontoInstituicao(blnConfere);
                }
            }
            catch
            { }
        }
        /// <summary>
        /// Offline, only the button state changes. Online, blnPocessando is true while Processar
        /// runs, so the timer ticks cannot re-enable the button during the recording.
        /// </summary>
        private async void BtnProcessar_Clicked(object sender, EventArgs e)
        {
            InternetDisponivel internetAcesso = new InternetDisponivel();
            try
            {
                if (!await internetAcesso.ChecarInternetDisponivel())
                {
                    Toast.MakeText(Android.App.Application.Context, "ÁREA SEM COBERTURA DE INTERNET. APLICAÇÃO FORA DE OPERAÇÃO.", ToastLength.Long).Show();
                    await AtivaProcessar(false);
                }
                else
                {
                    blnPocessando = true;
                    await Processar();
                    blnPocessando = false;
                }

            }
            catch
            {
                blnPocessando = true;
            }
        }

        /// <summary>
        /// Turns the button red and disables it, then records the stop chosen by ProximoNovo:
        /// ConfEmbarque for a student, or the institution boarding/drop-off for an institution.
        /// Before any stop has been chosen, codigoFinal is 0 and blnProximoAluno is false, so the
        /// institution path runs with id 0. The button is enabled again by a later AtivaProcessar
        /// once blnPocessando is false.
        /// </summary>
        private async Task<bool> Processar()
        {
            try
            {
                BtnProcessar.BackgroundColor = Color.Red;
                BtnProcessar.IsEnabled = false;
                aux_NomeAtual = strDescricaoProcessado;
                if (blnProximoAluno)
                {
                    await ConfEmbarque(codigoFinal, strDescricaoProcessado, strposition, intproximosequencia);
                }
                else
                {
                    await GravarMovimentoEmbarqueInstituicao(codigoFinal, strDescricaoProcessado, strposition);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes type-2 drop-offs at an institution in two passes. The first pass covers students
        /// without home boarding (status 2) who belong to this institution and come before it on
        /// the route. The second covers every student of the institution with a type-1 boarding
        /// today and no type-2 yet, and notifies their responsibles. It ends by redrawing the pins
        /// and returns true; failures show the no-internet alert.
        /// </summary>
        public async Task<bool> GravarMovimentoDesembarqueInstituicao(int _codigo, string _nomeInstituicao, int _intsequencia)
        {
            bool blnFeitoAntes = true;
            string formatoData = "dd-MM-yyyy";
            System.DateTime dHojeGravar = System.DateTime.Now;
            bool blnExiste = false;

            try
            {
                lstdadostransportadosnarota = await dadostransportadosnarota.GetTransportadoDaRotaAsync(intCodigoRota, true);
                if (lstdadostransportadosnarota.Count > 0)
                {
                    // gravar o desembarque de quem foi retirado da rota para instituicao
                    foreach (var LstTransportadoRestricaoGravarEmebarque in lstdadostransportadosnarota)
                    {
                        lsttransportadoretiradorota = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data),
                               LstTransportadoRestricaoGravarEmebarque.ID_TRANSPORTADO, 0, 2, 0);
                        if (lsttransportadoretiradorota.Count > 0)
                        {
                            lstdadostransportado = await dadostransportado.GetTransportadoAsync(LstTransportadoRestricaoGravarEmebarque.ID_TRANSPORTADO, 0);
                            if (lstdadostransportado != null)
                            {
                                if (lstdadostransportado[0].ID_INSTITUICAO == _codigo)
                                {
                                    // Reads today's type-2 rows for this institution (opening
                                    // argument 0). A student already among them is not written
                                    // again.
                                    lstDadosDesembarqueVerificaRestricao = await dadosrotamovimento.GetRotaTipoMovimentoData(0, 2, dHojeGravar.ToString(formatoData), _codigo);

                                    blnExiste = false;
                                    foreach (var ExisteCodigoDesembarque in lstDadosDesembarqueVerificaRestricao)
                                    {
                                        if (ExisteCodigoDesembarque.ID_TIPO_MOVIMENTO == 2 && ExisteCodigoDesembarque.ID_TRANSPORTADO == LstTransportadoRestricaoGravarEmebarque.ID_TRANSPORTADO)
                                        {
                                            blnExiste = true;
                                            blnFeitoAntes = true;
                                            break;
                                        }
                                    }

                                    if (!blnExiste)
                                    {
                                        // Only students whose home stop comes earlier in the route
                                        // get the drop-off, written at the institution's sequence.
                                        if (LstTransportadoRestricaoGravarEmebarque.SEQUENCIA < _intsequencia)
                                        {
                                            VelnoZa.Models.RotaMovimento novoRota_Movimento = new VelnoZa.Models.RotaMovimento
                                            {
                                                ID_ROTA_ABERTURA = intRotaAbertura,
                                                DATA_HORA_MOVIMENTO = dHojeGravar.ToString(formato_data_hora),
                                                ID_TIPO_MOVIMENTO = 2,
                                                ID_TRANSPORTADO = LstTransportadoRestricaoGravarEmebarque.ID_TRANSPORTADO,
                                                SEQUENCIA = _intsequencia
                                            };

                                            await dadosrotamovimento.AddRotaMovimentoAsync(novoRota_Movimento);
                                            blnFeitoAntes = false;
                                        }
                                    }

                                }
                            }
                        }
                    }
                }


                // Reads today's type-1 boardings for this institution (opening argument 0). A
                // student with any type-2 movement today is skipped.
                lstDadosDesembarque = await dadosrotamovimento.GetRotaTipoMovimentoData(0, 1, dHojeGravar.ToString(formatoData), _codigo);
                if (lstDadosDesembarque.Count > 0)
                {
                    for (int idx = 0; idx < lstDadosDesembarque.Count; idx++)
                    {
                        bool blngravar = true;

                        lstdadosrotamovimento = await dadosrotamovimento.GetRotaMovimentoIdDataAsync(lstDadosDesembarque[idx].ID_TRANSPORTADO, dHojeGravar.ToString(formatoData));
                        for (int i = 0; i < lstdadosrotamovimento.Count; i++)
                        {
                            if (lstdadosrotamovimento[i].ID_TIPO_MOVIMENTO == 2)
                            {
                                blngravar = false;
                                break;
                            }
                        }
                        if (blngravar)
                        {
                            VelnoZa.Models.RotaMovimento novoRota_Movimento = new VelnoZa.Models.RotaMovimento
                            {
                                ID_ROTA_ABERTURA = intRotaAbertura,
                                DATA_HORA_MOVIMENTO = dHojeGravar.ToString(formato_data_hora),
                                ID_TIPO_MOVIMENTO = 2,
                                ID_TRANSPORTADO = lstDadosDesembarque[idx].ID_TRANSPORTADO,
                                SEQUENCIA = _intsequencia
                            };

                            await dadosrotamovimento.AddRotaMovimentoAsync(novoRota_Movimento);
                            blnFeitoAntes = false;

                            // The notice uses the first name: a space is appended so IndexOf
                            // always finds one. Example: "Ana Maria" gives "Ana", and "Joao" gives
                            // "Joao" from "Joao ". Only entries with a non-empty token get a push.
                            foreach (var varDesembarqueEscola in transportadoresponsavelicms)
                            {
                                if (varDesembarqueEscola.ID_TRANSPORTADO == novoRota_Movimento.ID_TRANSPORTADO)
                                {
                                    string strNomeEspaco = varDesembarqueEscola.NOME_ALUNO + " ";
                                    string strmensagem = "eBraraLia-Line : " + strNomeEspaco.Substring(0, strNomeEspaco.IndexOf(" ")) + " desembarque na escola. ";
                                    strmensagem += dHojeGravar.ToString(formato_data_hora);

                                    if (varDesembarqueEscola.TOKEN != null && varDesembarqueEscola.TOKEN.Length > 0)
                                    {
                                        await EnviarPush(strmensagem, varDesembarqueEscola.TOKEN);
                                    }

                                }
                            }
                        }
                    }
                }
                //marca as cores dos pins normais
                await MarcarPontoMapa(intCodigoRota, _blnConfere);
                return true;
            }
            catch (Exception Ex)
            {
                blnPinoClicado = false;
                await DisplayAlert("ATENÇÃO", "ÁREA SEM COBERTURA DE INTERNET. APLICAÇÃO FORA DE OPERAÇÃO.", "Continuar");
                return false;
            }
        }
        /// <summary>
        /// Handles an institution stop. It refuses when the stop is already processed. It then
        /// gives a type-3 boarding to each student dropped there today who qualifies, notifying the
        /// responsibles, and finally writes the drop-offs through
        /// GravarMovimentoDesembarqueInstituicao. It returns false when it refuses or fails, true
        /// otherwise.
        /// </summary>
        private async Task<bool> GravarMovimentoEmbarqueInstituicao(int _codigo, string _nomeInstituicao, Xamarin.Forms.GoogleMaps.Position _latlng)
        {

            string formatoData = "dd-MM-yyyy";
            bool blnGravarEmbarque = false;
            bool blnprimeiroembarque = false;
            bool blnForaEmbarqueCasa = false;
            bool blnTemRestricaoRetorno = false;
            bool blnTemRestricaoRotaDia = false;
            bool blnLiberarSegundoEmbarque = false;
            bool blnTodosSegundoEmbarque = false;
            bool blnLiberarSegundoEmbarque_Todos = false;
            bool blnGravarSequencia = false;
            System.DateTime dHojeGravar = System.DateTime.Now;
            int intSequnciaEscola = 0;
            int intOrdemEambarque = 0;
            bool blnJaProcessada = false;
            InternetDisponivel internetAcesso = new InternetDisponivel();
            try
            {
                BtnProcessar.FontAttributes = FontAttributes.Bold;

                // A set flag means an earlier selection did not finish, so the driver is asked to
                // try again.
                if (blnPinoClicado)
                {
                    await DisplayAlert("ATENÇÃO", "Erro ao selecionar escola. Clique novamente.", "Retornar");
                    blnPinoClicado = false;
                    return false;
                }

                // The institution's sequence is found by matching its description against
                // Nome_Aluno. The loop stops at the first matching entry without a processed row,
                // so blnJaProcessada is true only when every matching entry is processed.
                foreach (var encontraOrdem in rotaordemembarque)
                {
                    if (encontraOrdem.Nome_Aluno == _nomeInstituicao)
                    {
                        intSequnciaEscola = encontraOrdem.Sequencia;
                        Lstsequenciaprocessada = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(intRotaAbertura, intSequnciaEscola);
                        if (Lstsequenciaprocessada.Count > 0)
                        {
                            blnJaProcessada = true;
                        }
                        else
                        {
                            blnJaProcessada = false;
                            break;
                        }
                    }
                }

                // Se já foi processada
                if (blnJaProcessada)
                {
                    await DisplayAlert("ATENÇÃO", "Esta instituição já foi processada.", "OK");
                    await MarcarPontoMapa(intCodigoRota, _blnConfere);
                    blnPinoClicado = false;
                    return false;
                }

                // The GPS segment start moves to this institution stop, and the previous start is
                // kept.
                intsequenciagpsaluno = this.sequencia_inicial;
                sequencia_inicial = intSequnciaEscola;

                latitude_inicial_gps = Convert.ToString(_latlng.Latitude);
                longitude_inicial_gps = Convert.ToString(_latlng.Longitude);
                intSequenciaEscola_ant = Convert.ToInt32(intSequnciaEscola);

                Toast.MakeText(Android.App.Application.Context, "Aguarde, processando solicitação.", ToastLength.Short).Show();

                // Verifica se tem aluno para o segundo embarque na escola a liberar

                lstDadosPrimeiroEmbarque = await dadosrotamovimento.GetRotaTipoMovimentoData(intRotaAbertura, 3,
                    dHojeGravar.ToString(formatoData), _codigo);
                // Any type-3 row for this opening and institution today means the second boarding
                // has already started.
                if (lstDadosPrimeiroEmbarque.Count > 0)
                {
                    blnLiberarSegundoEmbarque = true;
                }
                else
                {
                    blnLiberarSegundoEmbarque = false;
                }


                lstdadostransportadosnarotaSegundoEmabrque = await dadostransportadosnarota.GetTransportadoDaRotaAsync(intCodigoRota,
                    true);
                // The scan stops at the first student of this institution with order 1.
                // intOrdemEambarque is therefore 1 when such a student exists, 2 when all are
                // second-boarding students, and 0 when the route has none for this institution.
                foreach (var listaalunosdarota in lstdadostransportadosnarotaSegundoEmabrque)
                {
                    lstdadostransportado = await dadostransportado.GetTransportadoAsync(
                        listaalunosdarota.ID_TRANSPORTADO, 0);
                    if (lstdadostransportado[0].ID_INSTITUICAO == _codigo)
                    {
                        intOrdemEambarque = listaalunosdarota.ORDEM_EMBARQUE;
                        if (listaalunosdarota.ORDEM_EMBARQUE == 1)
                        {
                            blnLiberarSegundoEmbarque_Todos = false;
                            break;
                        }
                        else
                        {
                            blnLiberarSegundoEmbarque_Todos = true;
                        }
                    }
                }

                // Candidates for boarding are today's type-2 drop-offs at this institution
                // (opening argument 0). Each one is judged by the rules below, and later rules
                // override earlier ones.
                lstDadosDesembarque = await dadosrotamovimento.GetRotaTipoMovimentoData(0, 2,
                    dHojeGravar.ToString(formatoData), _codigo);
                if (lstDadosDesembarque.Count > 0)
                {
                    foreach (var listadesembarque in lstDadosDesembarque)
                    {
                        blnGravarEmbarque = false;
                        blnprimeiroembarque = false;
                        bool blnEmbarqueEfetuado = false;
                        bool blnSequenciaProcessada = false;
                        bool blnAlunoDarota = false;
                        bool blnDesembarcadoNestaRota = false;

                        // Verificar se desembarque na instituição é da mesma rota
                        lstretiradorotapordata = await dadostransportadorota.GetRetiradoRotaDataDataAsync(dHojeGravar.ToString(formatoData));

                        // A student whose first movement today is type 3 or higher has already
                        // boarded here or reached home.
                        if (await VerificarEmbarque(listadesembarque.ID_TRANSPORTADO, dHojeGravar.ToString(formatoData)))
                        {
                            blnEmbarqueEfetuado = true;
                        }
                        else
                        {
                            blnEmbarqueEfetuado = false;
                        }

                        // já passou pela sequencia
                        foreach (var encontraOrdem in rotaordemembarque)
                        {
                            if (encontraOrdem.Id_Instituicao.ToString() == _codigo.ToString())
                            {
                                Lstsequenciaprocessada = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(intRotaAbertura, intSequnciaEscola);
                                if (Lstsequenciaprocessada.Count > 0)
                                {
                                    blnSequenciaProcessada = true;
                                }
                                else
                                {
                                    blnSequenciaProcessada = false;
                                    break;
                                }
                            }
                        }

                        //Se está na rota retirar restrições
                        int _int_aluno = 0;
                        int _aluno_sequencia = 0;

                        // A null row means the student is not on this route.
                        lstdadostransportadosalunorota = await dadostransportadosnarota.GetTransportadoIdRotaIdTransportadoAsync(listadesembarque.ID_TRANSPORTADO, intCodigoRota, true);
                        if (lstdadostransportadosalunorota == null)
                        {
                            blnAlunoDarota = false;
                        }
                        else
                        {
                            blnAlunoDarota = true;
                            _int_aluno = lstdadostransportadosalunorota.ID_TRANSPORTADO;
                            _aluno_sequencia = lstdadostransportadosalunorota.SEQUENCIA;
                        }

                        blnTemRestricaoRetorno = false;
                        blnForaEmbarqueCasa = false;

                        // Among today's restrictions for this student, status 1 or 3 ends the scan
                        // and blocks boarding, while status 2 marks the student as having no home
                        // boarding.
                        foreach (var itemretornoSuspensao in lstretiradorotapordata)
                        {
                            if (itemretornoSuspensao.ID_TRANSPORTADO == listadesembarque.ID_TRANSPORTADO)
                            {
                                if ((itemretornoSuspensao.ID_STATUS_AUSENCIA == 3) || (itemretornoSuspensao.ID_STATUS_AUSENCIA == 1))
                                {
                                    blnTemRestricaoRetorno = true;
                                    break;
                                }
                                else
                                {
                                    // Se for 2, verifica a sequencia para carregar embarque em casa
                                    blnTemRestricaoRetorno = false;

                                    if (itemretornoSuspensao.ID_STATUS_AUSENCIA == 2)
                                    {
                                        // Desembarcou em casa;
                                        blnForaEmbarqueCasa = true;
                                    }
                                    else
                                    {
                                        blnForaEmbarqueCasa = false;
                                    }
                                }
                            }
                        }

                        // A student without home boarding who was dropped during this same opening
                        // is not boarded again.
                        if (blnForaEmbarqueCasa)
                        {
                            if (intRotaAbertura == listadesembarque.ID_ROTA_ABERTURA)
                            {
                                // Fora da embarque em casa e já, desembarcou
                                blnDesembarcadoNestaRota = true;
                            }
                            else
                            {
                                blnDesembarcadoNestaRota = false;
                            }
                        }


                        // processar embarque diferente de desembarque
                        if ((!blnEmbarqueEfetuado) && (!blnSequenciaProcessada) && (blnAlunoDarota) && (!blnDesembarcadoNestaRota))
                        {
                            // Base rule: not yet boarded, the institution stop not processed, on
                            // this route and not already dropped in this opening. Example: a route
                            // student whose home stop 4 is not processed, with no restriction,
                            // order 1 and no type-3 yet, is switched off by the rule below, then
                            // switched on again by the home-stop and first-boarding rules, and
                            // boarded.
                            blnGravarEmbarque = true;
                        }

                        // Na primeira rota do dia
                        if (!blnLiberarSegundoEmbarque)
                        {
                            // Before the second boarding has started, the base rule is switched
                            // off; later rules can switch it on again.
                            blnGravarEmbarque = false;
                        }

                        if (blnprimeiroembarque)
                        {
                            blnGravarEmbarque = true;
                        }

                        // For a route student the result now depends only on the home stop: a
                        // processed home-stop row blocks the boarding, a missing one allows it.
                        if (_int_aluno > 0)
                        {
                            Lstsequenciaprocessada = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(intRotaAbertura, _aluno_sequencia);
                            if (Lstsequenciaprocessada.Count > 0)
                            {
                                blnGravarEmbarque = false;
                            }
                            else
                            {
                                blnGravarEmbarque = true;
                            }
                        }
                        // No home boarding: dropped in this opening means no boarding, dropped
                        // under another opening means boarding.
                        if (blnDesembarcadoNestaRota & blnForaEmbarqueCasa)
                        {
                            blnGravarEmbarque = false;
                        }
                        if ((!blnDesembarcadoNestaRota) & blnForaEmbarqueCasa)
                        {
                            blnGravarEmbarque = true;
                        }

                        // Before the second boarding has started, order-2 students wait, while
                        // order-1 students not yet boarded are boarded.
                        if (!blnLiberarSegundoEmbarque)
                        {
                            if (lstdadostransportadosalunorota != null)
                            {
                                if (lstdadostransportadosalunorota.ORDEM_EMBARQUE == 2)
                                {
                                    blnGravarEmbarque = false;
                                }
                                else
                                {
                                    if (!blnEmbarqueEfetuado)
                                    {
                                        blnGravarEmbarque = true;
                                    }
                                }
                            }
                        }

                        // A status-1 or status-3 restriction always blocks boarding here.
                        if ((blnTemRestricaoRetorno) | (blnTemRestricaoRotaDia))
                        {
                            blnGravarEmbarque = false;
                        }

                        // With no type-3 yet, an institution whose scan above ended on order 2
                        // boards nobody.
                        if (lstDadosPrimeiroEmbarque.Count == 0)
                        {
                            if (intOrdemEambarque == 2)
                            {
                                blnGravarEmbarque = false;
                            }
                        }

                        // The boarding is written as type 3 at the institution's sequence, then a
                        // push goes to each matching responsible with a token.
                        if (blnGravarEmbarque)
                        {
                            if (!blnDesembarcadoNestaRota)
                            {
                                BtnProcessar.BackgroundColor = Color.Red;
                                BtnProcessar.Text = "Processar";

                                VelnoZa.Models.RotaMovimento novoRota_Movimento = new VelnoZa.Models.RotaMovimento
                                {
                                    ID_ROTA_ABERTURA = intRotaAbertura,
                                    DATA_HORA_MOVIMENTO = dHojeGravar.ToString(formato_data_hora),
                                    ID_TIPO_MOVIMENTO = 3,
                                    ID_TRANSPORTADO = listadesembarque.ID_TRANSPORTADO,
                                    SEQUENCIA = intSequnciaEscola
                                };

                                await dadosrotamovimento.AddRotaMovimentoAsync(novoRota_Movimento);

                                foreach (var varEmbarqueEscola in transportadoresponsavelicms)
                                {
                                    if (varEmbarqueEscola.ID_TRANSPORTADO == listadesembarque.ID_TRANSPORTADO)
                                    {
                                        string strNomeEspaco = varEmbarqueEscola.NOME_ALUNO + " ";
                                        string strmensagem = "eBraraLia-Line : " + strNomeEspaco.Substring(0, strNomeEspaco.IndexOf(" ")) + " embarque na escola. ";
                                        strmensagem += dHojeGravar.ToString(formato_data_hora);

                                        if (varEmbarqueEscola.TOKEN != null && varEmbarqueEscola.TOKEN.Length > 0)
                                        {
                                            await EnviarPush(strmensagem, varEmbarqueEscola.TOKEN);
                                        }
                                    }
                                }
                            }
                        }

                    }
                }

                // The drop-off pass below runs after the boarding pass. lstDadosDesembarque was
                // read before it, so students dropped during this press are not boarded again
                // within it.
                blnGravarSequencia = false;
                foreach (var encontraOrdem in rotaordemembarque)
                {
                    if (encontraOrdem.Nome_Aluno == _nomeInstituicao)
                    {
                        Lstsequenciaprocessada = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(intRotaAbertura, intSequnciaEscola);
                        if (Lstsequenciaprocessada.Count == 0)
                        {
                            blnGravarSequencia = true;
                            break;
                        }
                    }
                }

                // Desembarque na escola
                await GravarMovimentoDesembarqueInstituicao(_codigo, _nomeInstituicao, intSequnciaEscola);

                // The selection flag is cleared and true is returned once both passes have
                // finished.
                blnPinoClicado = false;
                return true;
            }
            catch
            {
                blnPinoClicado = false;
                await DisplayAlert("ATENÇÃO", "ÁREA SEM COBERTURA DE INTERNET. APLICAÇÃO FORA DE OPERAÇÃO.", "Continuar");
                return false;
            }
        }

        /// <summary>
        /// Reopens a student's home stop by deleting every processed row of the student's route
        /// sequence, so VerificaSequencia treats the stop as pending again.
        /// </summary>
        private async Task DeletarRegistroSequencia(int _idTransportado)
        {
            int intSequenciaNaRota = 0;
            try
            {
                // Verifica se é aluno de escola e recupera a sequencia para apagar a sequencia processada
                lstdadostransportadosnarota = await dadostransportadosnarota.GetTransportadoDaRotaAsync(intCodigoRota, true);
                // When the student appears more than once, the last matching row's sequence is
                // used.
                foreach (var ExisteAlunoEscola in lstdadostransportadosnarota)
                {
                    if (ExisteAlunoEscola.ID_TRANSPORTADO == _idTransportado)
                    {
                        intSequenciaNaRota = ExisteAlunoEscola.SEQUENCIA;
                    }
                }

                if (intSequenciaNaRota > 0)
                {
                    Lstsequenciaprocessada = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(intRotaAbertura, intSequenciaNaRota);
                }

                if (Lstsequenciaprocessada.Count > 0)
                {
                    foreach (var ExisteApagar in Lstsequenciaprocessada)
                    {
                        VelnoZa.Models.RotaSequenciaProcessada apagarSequenciaProcessada = new VelnoZa.Models.RotaSequenciaProcessada
                        {
                            ID_SEQUENCIA_PROCESSADA = ExisteApagar.ID_SEQUENCIA_PROCESSADA,
                            ID_ROTA_ABERTURA = intRotaAbertura,
                            ROTA_SEQUENCIA = intSequenciaNaRota
                        };

                        await dadossequenciaprocessada.DeletarRotaSequenciaProcessadaAsync(apagarSequenciaProcessada);
                    }

                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Records what a press on a student's home stop means, chosen by the first movement of the
        /// day. A type 1 can be cancelled. A type 2 can register or withdraw "no return boarding".
        /// A type 3 becomes a home drop-off (type 4). A type 4 can be cancelled. With no movement,
        /// an existing status 1 or 2 can be cancelled; otherwise the driver confirms the boarding
        /// or registers a restriction. Responsibles get a push for each change.
        /// </summary>
        private async Task GravarMovimentoRotaAluno(int intCodigoTranportado, string _nomeEmbarcado)
        {
            System.DateTime dHojeHoras = System.DateTime.Now;
            string strmensagem = string.Empty;
            string formatoData = "dd-MM-yyyy";
            string _lat_endereco = string.Empty;
            string _lng_endereco = string.Empty;
            int intSequenciaNaRota = 0;
            InternetDisponivel internetAcesso = new InternetDisponivel();
            bool blnDesembarcadoResidencia = false;
            try
            {
                // A call that finds the flag set clears it and returns without recording, so a
                // second press during a running one ends the guard instead of queueing.
                if (blnPinoAlunoClicado)
                {
                    blnPinoAlunoClicado = false;
                    return;
                }
                blnPinoAlunoClicado = true;

                // The responsible list is reloaded so the push notices below use current tokens.
                await CarregarListaTransportadosRota(intCodigoRota);
                lstdadostransportadosnarota = await dadostransportadosnarota.GetTransportadoDaRotaAsync(intCodigoRota, true);
                foreach (var ExisteAlunoEscola in lstdadostransportadosnarota)
                {
                    if (ExisteAlunoEscola.ID_TRANSPORTADO == intCodigoTranportado)
                    {
                        intSequenciaNaRota = ExisteAlunoEscola.SEQUENCIA;
                        _lat_endereco = ExisteAlunoEscola.LATITUDE_ENDERECO_TRANSPORTE;
                        _lng_endereco = ExisteAlunoEscola.LONGITUDE_ENDERECO_TRANSPORTE;
                    }
                }

                // This template row, at the student's route sequence, is later given type 1 or
                // type 4 before it is written.
                VelnoZa.Models.RotaMovimento novoRota_Movimento = new VelnoZa.Models.RotaMovimento();
                novoRota_Movimento = new VelnoZa.Models.RotaMovimento
                {
                    ID_ROTA_ABERTURA = intRotaAbertura,
                    DATA_HORA_MOVIMENTO = dHojeHoras.ToString(formato_data_hora),
                    ID_TIPO_MOVIMENTO = 0,
                    ID_TRANSPORTADO = intCodigoTranportado,
                    SEQUENCIA = intSequenciaNaRota
                };

                // Se já estiver com a data já existe, desembarque
                lstdadosrotamovimento_desembarque = await dadosrotamovimento.GetRotaMovimentoIdDataAsync(intCodigoTranportado,
                    dHojeHoras.ToString(formatoData));
                if (lstdadosrotamovimento_desembarque.Count > 0)
                {
                    if (lstdadosrotamovimento_desembarque[0].ID_TIPO_MOVIMENTO == 1)
                    {
                        var resp = await DisplayAlert("Cancelamento", "Confirma o cancelamento do embarque de " + _nomeEmbarcado, "Sim", "Não");
                        if (resp)
                        {
                            // The template takes the existing row's id so that the delete targets
                            // the boarding just found.
                            novoRota_Movimento.ID_ROTA_MOVIMENTO = lstdadosrotamovimento_desembarque[0].ID_ROTA_MOVIMENTO;
                            await dadosrotamovimento.DeletarRotaMovimentoAsync(novoRota_Movimento);
                            await DeletarRegistroSequencia(intCodigoTranportado);
                            Toast.MakeText(Android.App.Application.Context, "Cancelamento do embarque confirmado.", ToastLength.Short).Show();

                            foreach (var varEWmbarqueResidCanc in transportadoresponsavelicms)
                            {
                                if (varEWmbarqueResidCanc.ID_TRANSPORTADO == lstdadosrotamovimento_desembarque[0].ID_TRANSPORTADO)
                                {
                                    string strNomeEspaco = _nomeEmbarcado + " ";
                                    strmensagem = "VelnoZa : " + strNomeEspaco.Substring(0, strNomeEspaco.IndexOf(" ")) + ", embarque residência CANCELADO.";
                                    strmensagem += dHojeHoras.ToString(formato_data_hora);

                                    if (varEWmbarqueResidCanc.TOKEN != null && varEWmbarqueResidCanc.TOKEN.Length > 0)
                                    {
                                        await EnviarPush(strmensagem, varEWmbarqueResidCanc.TOKEN);
                                    }
                                }
                            }

                            await MarcarPontoMapa(intCodigoRota, _blnConfere);
                            blnPinoAlunoClicado = false;
                            return;

                        }
                        else
                        {
                            blnPinoAlunoClicado = false;
                            return;
                        }

                    }

                    // Already dropped at the institution (type 2): the home stop now concerns the
                    // return trip.
                    if (lstdadosrotamovimento_desembarque[0].ID_TIPO_MOVIMENTO == 2)
                    {
                        lsttransportadoretiradorota = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(
                        Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data), lstdadosrotamovimento_desembarque[0].ID_TRANSPORTADO,
                        0, 3, 0);
                        // No status-3 restriction yet: the driver may register that the student
                        // will not return on this vehicle.
                        if (lsttransportadoretiradorota.Count == 0)
                        {
                            var resp_con = await DisplayAlert("Operação Especial", _nomeEmbarcado + " solicitou cancelamento do embarque de retorno?  ", "Sim", "Não");
                            if (resp_con)
                            {
                                foreach (var dadosListaCancelarEmbarqueRet in transportadoresponsavelicms)
                                {
                                    if (dadosListaCancelarEmbarqueRet.ID_TRANSPORTADO == lstdadosrotamovimento_desembarque[0].ID_TRANSPORTADO)
                                    {
                                        string strNomeEspaco = _nomeEmbarcado + " ";
                                        string strsms = "VelnoZa : " + strNomeEspaco.Substring(0,strNomeEspaco.IndexOf(" ")) + " solicitou cancelamento embarque retorno.";
                                        strsms += dHojeHoras.ToString(formato_data_hora);

                                        if (dadosListaCancelarEmbarqueRet.TOKEN != null && dadosListaCancelarEmbarqueRet.TOKEN.Length > 0)
                                        {
                                            await EnviarPush(strsms, dadosListaCancelarEmbarqueRet.TOKEN);
                                        }

                                        // This runs inside the loop over responsible rows, so a
                                        // restriction row is written for each matching entry, and
                                        // none when no entry matches.
                                        if (await GravarRestricaoEmbarque(intCodigoTranportado, 3))
                                        {
                                            Toast.MakeText(Android.App.Application.Context, "Cancelamento do embarque confirmado.", ToastLength.Short).Show();
                                            await MarcarPontoMapa(intCodigoRota, _blnConfere);
                                        }
                                    }
                                }

                            }
                        }
                        else
                        {
                            // A status-3 restriction already exists: the driver may withdraw it.
                            var resp_exc = await DisplayAlert("ATENÇÃO", "Este transportado já registrou solicitação de não retorno. Deseja retirar ? ", "Sim", "Não");
                            if (resp_exc)
                            {
                                if (await internetAcesso.ChecarInternetDisponivel())
                                {
                                    Toast.MakeText(Android.App.Application.Context, "Aguarde, processando solicitação.", ToastLength.Short).Show();

                                    VelnoZa.Models.TransportadoRetiradoRota apagarRetiradoRota = new VelnoZa.Models.TransportadoRetiradoRota
                                    {
                                        ID_TRANSPORTADO_RETIRADO_ROTA = lsttransportadoretiradorota[0].ID_TRANSPORTADO_RETIRADO_ROTA
                                    };

                                    await dadostransportadoretiradorota.DeletarTransporadoRetiradoRotaAsync(apagarRetiradoRota);

                                    if (dadostransportadoretiradorota != null)
                                    {
                                        App.appblnMudouRestricao = true;
                                        // Carregar Escola para descobrir se processou todos e apagar a sequencia anterior
                                        lstrotaabertura = await dadosrotaabertura.GetRotaAberturaCodigoAsync(intRotaAbertura);
                                        // Processed rows of the student's institution stops are
                                        // deleted, so VerificaSequencia evaluates those stops
                                        // again for the return boarding.
                                        lstdadostransportadosnarota_excluir = await dadostransportadosnarota.GetTransportadoDaRotaAsync(lstrotaabertura.ID_ROTA, false);
                                        foreach (var ExisteEscolaRota in lstdadostransportadosnarota_excluir)
                                        {
                                            if (ExisteEscolaRota.ID_INSTITUICAO == lsttransportadoretiradorota[0].ID_INSTITUICAO)
                                            {
                                                await DeletarRegistroSequencia(0, 0, intRotaAbertura, ExisteEscolaRota.SEQUENCIA);

                                            }
                                        }

                                        foreach (var varEmbarqueRetorno in transportadoresponsavelicms)
                                        {
                                            if (varEmbarqueRetorno.ID_TRANSPORTADO == lstdadosrotamovimento_desembarque[0].ID_TRANSPORTADO)
                                            {
                                                string strNomeEspaco = _nomeEmbarcado + " ";
                                                string strsms = "eBraraLia-Line : " + strNomeEspaco.Substring(0, strNomeEspaco.IndexOf(" ")) + " solicitou o embarque de retorno";
                                                strsms += dHojeHoras.ToString(formato_data_hora);

                                                if (varEmbarqueRetorno.TOKEN != null && varEmbarqueRetorno.TOKEN.Length > 0)
                                                {
                                                    await EnviarPush(strsms, varEmbarqueRetorno.TOKEN);
                                                }
                                            }
                                        }

                                    }
                                }
                                else
                                {
                                    await DisplayAlert("ATENÇÃO", "SEM ACESSO A INTERNET. FAÇA O PROCEDIMENTO DE CANCELAMENTO NOVAMENTE. ", "Retornar");
                                    blnPinoAlunoClicado = false;
                                    return;
                                }
                            }
                        }

                        // The pins are redrawn after any outcome of the type-2 branch.
                        await MarcarPontoMapa(intCodigoRota, _blnConfere);
                    }

                    // Voltando do desembarque na instituição para registrar chegada na residência
                    if (lstdadosrotamovimento_desembarque.Count > 0)
                    {
                        // A student boarded at the institution (type 3) is now dropped at home: a
                        // type-4 row is written, and the home stop gets a processed row at the
                        // sequence found by name in the stop list (0 when not found).
                        if (lstdadosrotamovimento_desembarque[0].ID_TIPO_MOVIMENTO == 3)
                        {
                            blnDesembarcadoResidencia = true;
                            blnPinoAlunoClicado = false;

                            if (lstdadosrotamovimento_desembarque[0].ID_TIPO_MOVIMENTO == 3)
                            {
                                Toast.MakeText(Android.App.Application.Context, "Aguarde, processando solicitação.", ToastLength.Short).Show();
                                novoRota_Movimento.ID_TIPO_MOVIMENTO = 4;
                                novoRota_Movimento.SEQUENCIA = intSequenciaNaRota;
                                await dadosrotamovimento.AddRotaMovimentoAsync(novoRota_Movimento);

                                int intSequnciaAluno = 0;
                                foreach (var encontraOrdem in rotaordemembarque)
                                {
                                    if (encontraOrdem.Nome_Aluno == _nomeEmbarcado)
                                    {
                                        intSequnciaAluno = encontraOrdem.Sequencia;
                                        break;
                                    }
                                }
                                if (lstdadosrotamovimento_desembarque[0].SEQUENCIA == 0)
                                {
                                    novoRota_Movimento.SEQUENCIA = intSequnciaAluno;
                                }


                                VelnoZa.Models.RotaSequenciaProcessada novaSequenciaProcessada = new VelnoZa.Models.RotaSequenciaProcessada
                                {
                                    ID_ROTA_ABERTURA = intRotaAbertura,
                                    ROTA_SEQUENCIA = intSequnciaAluno
                                };
                                await dadossequenciaprocessada.AddRotaSequenciaProcessadaAsync(novaSequenciaProcessada);

                                foreach (var varDesembarcouCasa in transportadoresponsavelicms)
                                {
                                    if (varDesembarcouCasa.ID_TRANSPORTADO == lstdadosrotamovimento_desembarque[0].ID_TRANSPORTADO)
                                    {
                                        string strNomeEspaco = _nomeEmbarcado + " ";
                                        strmensagem = "eBraraLia-Line : " + strNomeEspaco.Substring(0, strNomeEspaco.IndexOf(" ")) + " desembarcou na residência. ";
                                        strmensagem += dHojeHoras.ToString(formato_data_hora);

                                        if (varDesembarcouCasa.TOKEN != null && varDesembarcouCasa.TOKEN.Length > 0)
                                        {
                                            await EnviarPush(strmensagem, varDesembarcouCasa.TOKEN);
                                        }

                                    }
                                }
                                await MarcarPontoMapa(intCodigoRota, _blnConfere);
                                blnPinoAlunoClicado = false;
                                return;
                            }
                        }
                    }
                    if (lstdadosrotamovimento_desembarque.Count > 0)
                    {
                        // A home drop-off (type 4) that was not just written can be cancelled: the
                        // movement and the stop's processed rows are deleted.
                        if (lstdadosrotamovimento_desembarque[0].ID_TIPO_MOVIMENTO == 4 && !blnDesembarcadoResidencia)
                        {
                            // Desembarque em casa.
                            var resp = await DisplayAlert("ATENÇÃO", "A rota já foi finalizada para este transportado.\nConfirma o cancelamento do desembarque de " + _nomeEmbarcado + " ?", "Sim", "Não");
                            if (resp)
                            {
                                Toast.MakeText(Android.App.Application.Context, "Aguarde, processando solicitação.", ToastLength.Short).Show();
                                VelnoZa.Models.RotaMovimento Apagar_Rota_Movimento = new VelnoZa.Models.RotaMovimento
                                {
                                    ID_ROTA_MOVIMENTO = lstdadosrotamovimento_desembarque[0].ID_ROTA_MOVIMENTO
                                };
                                await dadosrotamovimento.DeletarRotaMovimentoAsync(Apagar_Rota_Movimento);

                                await DeletarRegistroSequencia(lstdadosrotamovimento_desembarque[0].ID_TRANSPORTADO);

                                foreach (var varDesembarqueResiCan in transportadoresponsavelicms)
                                {
                                    if (varDesembarqueResiCan.ID_TRANSPORTADO == novoRota_Movimento.ID_TRANSPORTADO)
                                    {
                                        string strNomeEspaco = _nomeEmbarcado + " ";
                                        strmensagem = "eBus On-Line : " + strNomeEspaco.Substring(0, strNomeEspaco.IndexOf(" ")) + " desembarque Residência CANCELADO. ";
                                        strmensagem += dHojeHoras.ToString(formato_data_hora);

                                        if (varDesembarqueResiCan.TOKEN != null && varDesembarqueResiCan.TOKEN.Length > 0)
                                        {
                                            await EnviarPush(strmensagem, varDesembarqueResiCan.TOKEN);
                                        }

                                    }
                                }
                            }

                            blnPinoAlunoClicado = false;
                            return;
                        }
                    }
                }
                else
                {
                    // No movement today. A status-2 restriction (no home boarding) may be
                    // cancelled here.
                    lsttransportadoretiradorota = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(
                        Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data), intCodigoTranportado, 0, 2, 0);
                    if (lsttransportadoretiradorota.Count > 0)
                    {
                        var respRetirar = await DisplayAlert("Atenção", "Confirma o CANCELAMENTO de embarque na residência de " + _nomeEmbarcado + " ?", "Sim", "Não");
                        if (respRetirar)
                        {
                            if (await internetAcesso.ChecarInternetDisponivel())
                            {
                                Toast.MakeText(Android.App.Application.Context, "Aguarde, processando solicitação.", ToastLength.Short).Show();

                                int intIdenInstituicao = lsttransportadoretiradorota[0].ID_INSTITUICAO;
                                bool blnEscolaProcessada = false;
                                int sequenciaAluno = 0;
                                // The student's route sequence is taken from a fresh query of the
                                // route students.
                                transportadorotaComEscola_Conferir = await dadostransportadorota_com_escola.GetTransportadoDaRotaAsync(intCodigoRota, true);
                                foreach (var itemretorno in transportadorotaComEscola_Conferir)
                                {
                                    if (itemretorno.ID_TRANSPORTADO == lsttransportadoretiradorota[0].ID_TRANSPORTADO)
                                    {
                                        sequenciaAluno = itemretorno.SEQUENCIA;
                                        break;
                                    }
                                }

                                //Originou verificar se processou todos da instituição
                                foreach (var itemescola in transportadorotaComEscola)
                                {
                                    // blnEscolaProcessada ends with the value for the last entry
                                    // of this institution in the list.
                                    if (itemescola.ID_INSTITUICAO == intIdenInstituicao)
                                    {

                                        Lstsequenciaprocessada_verificar = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(
                                            intRotaAbertura, itemescola.SEQUENCIA);
                                        if (Lstsequenciaprocessada_verificar.Count > 0)
                                        {
                                            blnEscolaProcessada = true;
                                        }
                                        else
                                        {
                                            blnEscolaProcessada = false;
                                        }
                                    }
                                }

                                // When the institution was already processed, the student is
                                // recorded as dropped at school (type 2) at their own sequence.
                                if (blnEscolaProcessada)
                                {
                                    VelnoZa.Models.RotaSequenciaProcessada novaSequenciaProcessada = new VelnoZa.Models.RotaSequenciaProcessada
                                    {
                                        ID_ROTA_ABERTURA = intRotaAbertura,
                                        ROTA_SEQUENCIA = sequenciaAluno
                                    };
                                    VelnoZa.Models.RotaMovimento novoRegistro = new VelnoZa.Models.RotaMovimento
                                    {
                                        ID_ROTA_ABERTURA = intRotaAbertura,
                                        DATA_HORA_MOVIMENTO = dHojeHoras.ToString(formato_data_hora),
                                        ID_TIPO_MOVIMENTO = 2,
                                        ID_TRANSPORTADO = intCodigoTranportado,
                                        SEQUENCIA = sequenciaAluno
                                    };
                                    await dadosrotamovimento.AddRotaMovimentoAsync(novoRegistro);
                                }
                                /*
                                * Se a instituição foi processada Inserir como embarque escola e instituição processada para
                                * permitir que o sistema processe fim de rota nos próximos registros
                                * Se a instituição não foi processada o registro de fora rota casa deve ser apagado nos próximos
                                * registros e o aluno processado em rota normal
                                */

                                VelnoZa.Models.TransportadoRetiradoRota apagarRetiradoRota = new VelnoZa.Models.TransportadoRetiradoRota
                                {
                                    ID_TRANSPORTADO_RETIRADO_ROTA = lsttransportadoretiradorota[0].ID_TRANSPORTADO_RETIRADO_ROTA
                                };

                                // The restriction row is deleted in both cases, keyed only by its
                                // id.
                                await dadostransportadoretiradorota.DeletarTransporadoRetiradoRotaAsync(apagarRetiradoRota);

                                if (dadostransportadoretiradorota != null)
                                {
                                    App.appblnMudouRestricao = true;
                                    if (!blnEscolaProcessada)
                                    {
                                        await DeletarRegistroSequencia(intCodigoTranportado);
                                        await MarcarPontoMapa(intCodigoRota, _blnConfere);
                                    }
                                }
                            }
                            else
                            {
                                await DisplayAlert("ATENÇÃO", "SEM ACESSO A INTERNET. FAÇA O CANCELAMENTO NOVAMENTE ", "Retornar");
                                blnPinoAlunoClicado = false;
                                return;
                            }
                        }
                    }
                    else
                    {
                        // A status-1 restriction (off route for the day) may be cancelled the same
                        // way. Here the pins are not redrawn; the next 30-second tick does that.
                        lsttransportadoretiradorota = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(
                            Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data), intCodigoTranportado,
                            0, 1, 0);
                        if (lsttransportadoretiradorota.Count > 0)
                        {
                            var respRetirar = await DisplayAlert("Atenção", "Confirma o CANCELAMENTO da retirada da ROTA DO DIA para " + _nomeEmbarcado + " ?", "Sim", "Não");
                            if (respRetirar)
                            {
                                Toast.MakeText(Android.App.Application.Context, "Aguarde, processando solicitação.", ToastLength.Short).Show();

                                int intIdenInstituicao = lsttransportadoretiradorota[0].ID_INSTITUICAO;
                                bool blnEscolaProcessada = false;
                                int sequenciaAluno = 0;
                                transportadorotaComEscola_Conferir = await dadostransportadorota_com_escola.GetTransportadoDaRotaAsync(intCodigoRota, true);
                                foreach (var itemretorno in transportadorotaComEscola_Conferir)
                                {
                                    if (itemretorno.ID_TRANSPORTADO == lsttransportadoretiradorota[0].ID_TRANSPORTADO)
                                    {
                                        sequenciaAluno = itemretorno.SEQUENCIA;
                                        break;
                                    }
                                }

                                //Originou verificar se processou todos da instituição
                                foreach (var itemescola in transportadorotaComEscola)
                                {
                                    if (itemescola.ID_INSTITUICAO == intIdenInstituicao)
                                    {

                                        Lstsequenciaprocessada_verificar = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(
                                            intRotaAbertura, itemescola.SEQUENCIA);
                                        if (Lstsequenciaprocessada_verificar.Count > 0)
                                        {
                                            blnEscolaProcessada = true;
                                        }
                                        else
                                        {
                                            blnEscolaProcessada = false;
                                        }
                                    }
                                }

                                if (blnEscolaProcessada)
                                {
                                    VelnoZa.Models.RotaSequenciaProcessada novaSequenciaProcessada = new VelnoZa.Models.RotaSequenciaProcessada
                                    {
                                        ID_ROTA_ABERTURA = intRotaAbertura,
                                        ROTA_SEQUENCIA = sequenciaAluno
                                    };

                                    VelnoZa.Models.RotaMovimento novoRegistro = new VelnoZa.Models.RotaMovimento
                                    {
                                        ID_ROTA_ABERTURA = intRotaAbertura,
                                        DATA_HORA_MOVIMENTO = dHojeHoras.ToString(formato_data_hora),
                                        ID_TIPO_MOVIMENTO = 2,
                                        ID_TRANSPORTADO = intCodigoTranportado,
                                        SEQUENCIA = sequenciaAluno
                                    };
                                    await dadosrotamovimento.AddRotaMovimentoAsync(novoRegistro);

                                    /*
                                    * Se a instituição foi processada Inserir como embarque escola e instituição processada para
                                    * permitir que o sistema processe fim de rota nos próximos registros
                                    * Se a instituição não foi processada o registro de fora rota casa deve ser apagado nos próximos
                                    * registros e o aluno processado em rota normal
                                    */
                                }

                                VelnoZa.Models.TransportadoRetiradoRota apagarRetiradoRota = new VelnoZa.Models.TransportadoRetiradoRota
                                {
                                    ID_TRANSPORTADO_RETIRADO_ROTA = lsttransportadoretiradorota[0].ID_TRANSPORTADO_RETIRADO_ROTA
                                };

                                await dadostransportadoretiradorota.DeletarTransporadoRetiradoRotaAsync(apagarRetiradoRota);

                                if (dadostransportadoretiradorota != null)
                                {
                                    App.appblnMudouRestricao = true;
                                    if (!blnEscolaProcessada)
                                    {
                                        await DeletarRegistroSequencia(intCodigoTranportado);
                                    }
                                }
                                blnPinoAlunoClicado = false;
                            }
                        }
                        else
                        {
                            // No restriction and no movement: the driver confirms the home
                            // boarding or declines it.
                            var resp = await DisplayAlert("Atenção", "Confirma embarque de " + _nomeEmbarcado + " ?", "Sim", "Não");
                            if (resp)
                            {
                                Toast.MakeText(Android.App.Application.Context, "Aguarde, processando solicitação.", ToastLength.Short).Show();

                                try
                                {
                                    // The GPS segment keeps the previous start before this
                                    // boarding is recorded.
                                    intsequenciagpsaluno = this.sequencia_inicial;

                                    novoRota_Movimento.ID_TIPO_MOVIMENTO = 1;
                                    await dadosrotamovimento.AddRotaMovimentoAsync(novoRota_Movimento);
                                    // ConfirmarGravacaoMovimento re-reads the movements and writes
                                    // the processed row only if the type-1 row is really there.
                                    await ConfirmarGravacaoMovimento(1, intSequenciaNaRota, intRotaAbertura, intCodigoTranportado);

                                    await MarcarPontoMapa(intCodigoRota, _blnConfere);

                                    foreach (var varEmabarqueResid in transportadoresponsavelicms)
                                    {
                                        if (varEmabarqueResid.ID_TRANSPORTADO == novoRota_Movimento.ID_TRANSPORTADO)
                                        {
                                            string strNomeEspaco = _nomeEmbarcado + " ";
                                            strmensagem = "eBraraLia-Line : " + strNomeEspaco.Substring(0, strNomeEspaco.IndexOf(" ")) + " embarcou na residência. ";
                                            strmensagem += dHojeHoras.ToString(formato_data_hora);

                                            if (varEmabarqueResid.TOKEN != null && varEmabarqueResid.TOKEN.Length > 0)
                                            {
                                                await EnviarPush(strmensagem, varEmabarqueResid.TOKEN);
                                            }
                                        }
                                    }
                                    blnPinoAlunoClicado = false;
                                    blnPinoAlunoClicado = false;
                                }
                                catch (Exception ex)
                                {
                                    blnPinoAlunoClicado = false;
                                }
                            }
                            else
                            {
                                // When the driver declines, the "no home boarding" option is
                                // offered only if no status-3 restriction exists; otherwise its
                                // slot is null.
                                lsttransportadoretiradorota = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(
                                    Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data), intCodigoTranportado,
                                    0, 3, 0);

                                string strOptForaRet = null;
                                if (lsttransportadoretiradorota.Count == 0)
                                {
                                    strOptForaRet = "Fora Embarque Residência";
                                }
                                // "Cancelar" is the sheet's cancel button text, so this comparison
                                // catches the cancel choice.
                                var action = await DisplayActionSheet("Tipo de operação", "Cancelar", null, new string[] { "Fora Rota Dia", strOptForaRet });
                                if (action == "Cancelar")
                                {
                                    blnPinoAlunoClicado = false;
                                    return;
                                }

                                Toast.MakeText(Android.App.Application.Context, "Aguarde, processando solicitação.", ToastLength.Short).Show();
                                // "Fora Rota Dia" writes status 1. Any other result writes status
                                // 2, unless a type-2 drop-off already exists today for this
                                // opening.
                                if (action == "Fora Rota Dia")
                                {
                                    await GravarRestricaoEmbarque(novoRota_Movimento.ID_TRANSPORTADO, 1);
                                    blnPinoAlunoClicado = false;
                                }
                                else
                                {
                                    // pode ter feito o desembarque na escola com sucesso
                                    bool blnDesembarqueJaFeito = false;
                                    if (await VerificarDesembarqueInstituicao(intRotaAbertura,
                                        dHojeHoras.ToString(formatoData)))
                                    {
                                        blnDesembarqueJaFeito = true;
                                    }

                                    if (!blnDesembarqueJaFeito)
                                    {
                                        await GravarRestricaoEmbarque(novoRota_Movimento.ID_TRANSPORTADO, 2);
                                    }
                                }
                                // The no-boarding e-mail is sent in both cases, using the
                                // student's address from the route row.
                                await EnviarEmailNaoEmbarque(_lat_endereco, _lng_endereco, novoRota_Movimento.ID_TRANSPORTADO);
                                blnPinoAlunoClicado = false;
                            }
                        }
                    }
                }
                blnPinoAlunoClicado = false;
            }
            catch (Exception Ex)
            {
                // The error message tells apart no internet, an unreachable data server, and any
                // other failure, then clears the guard.
                try
                {
                    if (!await internetAcesso.ChecarInternetDisponivel())
                    {
                        await DisplayAlert("ATENÇÃO", "ÁREA SEM COBERTURA DE INTERNET. APLICAÇÃO FORA DE OPERAÇÃO.", "Continuar");
                    }
                    else
                    {
                        if (!await internetAcesso.ChecarServidorDisponivel())
                        {
                            await DisplayAlert("ATENÇÃO", "SERVIDOR DE DADOS INACESSÍVEL. APLICAÇÃO FORA DE OPERAÇÃO.", "Continuar");
                        }
                        else
                        {
                            await DisplayAlert("ATENÇÃO", "Procedimento não executado. Por favor, faça novamente.", "Continuar");
                        }
                    }

                    blnPinoAlunoClicado = false;
                }
                catch
                {
                    blnPinoAlunoClicado = false;
                }

            }
        }
        /// <summary>
        /// E-mails the student's responsibles and the administrator that the vehicle was near the
        /// student's address and nobody boarded. It goes through the directions distance and a
        /// reverse-geocoded address; all failures are silent.
        /// </summary>
        private async Task EnviarEmailNaoEmbarque(string _lat_transporte, string _lng_transporte, int _id_transportado)
        {
            string str_corpo_email = string.Empty;
            string str_email = string.Empty;
            valida_email = new Valida_Email();

            try
            {
                //Calcular distância que o veículo estava do embarque e enviar email de tentativa de embarque para responsáveis pela rota

                //Calcular o tempo e distância origen do gps e o ponto atual (não embarcado) e informar como aviso
                lstdistanciapontosparadaLegs = await dadosdistanciapontosparada.GetTempoDistanciaPontosParadaLegsAsync(
                        Convert.ToDouble(_latitude), Convert.ToDouble(_longitude), Convert.ToDouble(_lat_transporte),
                        Convert.ToDouble(_lng_transporte));

                if (lstdistanciapontosparadaLegs != null)
                {
                    // The leg distance value is divided by 1000 to get kilometres.
                    double dbl_km = lstdistanciapontosparadaLegs.routes[0].legs[0].distance.value / 1000;

                    // No e-mail is sent when the current fix is more than 300 km from the address.
                    if (dbl_km <= 300)
                    {
                        // Pegar json endereço localização
                        ObterEnderecoPorLatLng _enderecolatlong = new ObterEnderecoPorLatLng();
                        string _endereco_proximo = string.Empty;
                        // An empty address from reverse geocoding means no e-mail.
                        _endereco_proximo = await _enderecolatlong.EnderecoLatLong(Convert.ToDouble(_lat_transporte), Convert.ToDouble(_lng_transporte));
                        if (_endereco_proximo != string.Empty)
                        {
                            str_corpo_email = "O veículo escolar esteve próximo ao endereço :\n";
                            str_corpo_email = str_corpo_email + _endereco_proximo + "\n";
                            str_corpo_email = str_corpo_email + "Nesta data e horário : " + Convert.ToDateTime(System.DateTime.Now).ToString(formato_data_hora) + "\n";
                            str_corpo_email += "e não havia passageiro para o embarque.";

                            enviaremail = new EnviarEmail();
                            transportadoresponsavel = await dadostransportadoresponsavel.GetTransportadosResponsaveisIdTransportado(_id_transportado);
                            if (transportadoresponsavel.Count > 0)
                            {
                                foreach (var strresponsavel in transportadoresponsavel)
                                {
                                    lstresponsavel = await dadosResponsavel.GetResponsavelIdAsync(strresponsavel.ID_RESPONSAVEL, intCodAdministrador);
                                    if (lstresponsavel.Count > 0)
                                    {
                                        foreach (var lerresponsavel in lstresponsavel)
                                        {
                                            // A comma is added before every entry after the first,
                                            // and only addresses that pass ValidarEmail are
                                            // appended.
                                            if (str_email != string.Empty)
                                            {
                                                str_email += ",";
                                            }
                                            if (valida_email.ValidarEmail(lerresponsavel.E_MAIL_RESPONSAVEL))
                                            {
                                                str_email += lerresponsavel.E_MAIL_RESPONSAVEL;
                                            }

                                        }
                                    }
                                }
                                if (str_email != string.Empty)
                                {
                                    // Email do responsável pela rota
                                    lstadministrador = await dadosadministrador.GetUsuarioCodigoAdministradorAsync(intCodAdministrador);
                                    // The administrator's address is appended only when at least
                                    // one responsible address was collected.
                                    if (lstadministrador != null)
                                    {
                                        str_email = str_email + "," + lstadministrador.EMAIL_ADMINISTRADOR;
                                    }

                                    await enviaremail.EnviandoEmail(str_email, str_corpo_email);
                                }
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
        /// Writes the processed row for a sequence only after reading back today's movements and
        /// finding one of the given type. An existing row is not duplicated, and errors are
        /// swallowed.
        /// </summary>
        private async Task ConfirmarGravacaoMovimento(int _codmovimento, int _intsequencia, int _intRotaAbertura, int _idtransportado)
        {
            // Verificar se gravou na sequencia de codigo, se gravouTipo1 grava na sequencia processada
            bool blnMovimentoGravado = false;
            try
            {
                lstdadosrotamovimentodia_Conferir = await dadosrotamovimento.
                    GetRotaMovimentoIdDataAsync(_idtransportado, Convert.ToDateTime(System.DateTime.Now).
                    ToString(formato_so_data));
                foreach (var encontarcodigo in lstdadosrotamovimentodia_Conferir)
                {
                    if (encontarcodigo.ID_TIPO_MOVIMENTO == _codmovimento)
                    {
                        blnMovimentoGravado = true;
                        break;
                    }
                }
                if (blnMovimentoGravado)
                {
                    Lstsequenciaprocessada = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(_intRotaAbertura, _intsequencia);
                    if (Lstsequenciaprocessada.Count == 0)
                    {
                        VelnoZa.Models.RotaSequenciaProcessada novaSequenciaProcessada = new VelnoZa.Models.RotaSequenciaProcessada
                        {
                            ID_ROTA_ABERTURA = intRotaAbertura,
                            ROTA_SEQUENCIA = _intsequencia
                        };
                        await dadossequenciaprocessada.AddRotaSequenciaProcessadaAsync(novaSequenciaProcessada);
                    }
                }
            }
            catch (Exception Ex)
            {
                // Não foi possível gravar sequencia processada
            }

        }

        /// <summary>
        /// Deletes the first processed row returned for the given opening and sequence. Only its
        /// ID_SEQUENCIA_PROCESSADA comes from the query.
        /// </summary>
        private async Task DeletarRegistroSequencia(int _idTransportado, int _intCodigoRota, int _intRotaAbertura, int _intSequencia)
        {
            int intSequenciaNaRota = 0;
            try
            {
                if (_intSequencia > 0)
                {
                    Lstsequenciaprocessada = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(_intRotaAbertura, _intSequencia);
                }

                if (Lstsequenciaprocessada.Count > 0)
                {
                    VelnoZa.Models.RotaSequenciaProcessada apagarSequenciaProcessada = new VelnoZa.Models.RotaSequenciaProcessada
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

        /// <summary>
        /// Compares an institution's absence totals with its students' movements today. The first
        /// branch writes the institution's processed row when the return-absence count equals the
        /// school drop-offs and nobody was dropped at home. It returns true when it writes that row
        /// or when no test applies, and false on every other path and on error.
        /// </summary>
        private async Task<bool> SaltaOuNaoInstituicao(int _codigoRota, int _codigoinstituicao, int _sequenciainstituicao)
        {
            try
            {
                int intausenterotadia = 0;
                int intausenteida = 0;
                int intausenteretorno = 0;
                int intnumalunosinstituicao = 0;
                int intTotalEmbarqueCasa = 0;
                int intTotalDesembarqueInstituicao = 0;
                int intTotalEmbarqueInstituicao = 0;
                int intTotalDesembarqueCasa = 0;

                // When several rows have a positive student count, the last one wins.
                lstrestricaodataescolarotaquantidadealunoescola = await dadosrestricaodataescolarotaquantidadealunoescola.
                   GetRestricaoDataEscolaRotaQuantidadeAlunoEscolaAsync(Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data), _codigoinstituicao,
                   intRotaAbertura, intCodigoRota);

                foreach (var numerosescola in lstrestricaodataescolarotaquantidadealunoescola)
                {
                    if (numerosescola.NUMALUNOSINSTITUICAO > 0)
                    {
                        intnumalunosinstituicao = numerosescola.NUMALUNOSINSTITUICAO;
                    }
                }

                // Absence totals per status for this institution today (opening argument 0).
                lsttransportadoretiradorotastatusausencia = await dadostransportadoretiradorota.GetRetiradoRotaStatusAusenciaAsync(0,
                        Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data), _codigoinstituicao);

                foreach (var numerosescola in lsttransportadoretiradorotastatusausencia)
                {
                    if (numerosescola.ID_STATUS_AUSENCIA == 1)
                    {
                        intausenterotadia = numerosescola.TOTAL_STATUS_AUSENCIA;
                    }
                    if (numerosescola.ID_STATUS_AUSENCIA == 2)
                    {
                        intausenteida = numerosescola.TOTAL_STATUS_AUSENCIA;
                    }
                    if (numerosescola.ID_STATUS_AUSENCIA == 3)
                    {
                        intausenteretorno = numerosescola.TOTAL_STATUS_AUSENCIA;
                    }
                }

                // Every movement is counted, so a student with two movements today counts once in
                // each type.
                lstdadostransportadosrotaescola = await dadostransportadosnarota.GetTransportadoRotaEscolaAsync(intCodigoRota, _codigoinstituicao);
                foreach (var alunodesembarqueescola in lstdadostransportadosrotaescola)
                {
                    lstdadosrotamovimento_aluno = await dadosrotamovimento.GetRotaMovimentoIdDataAsync(alunodesembarqueescola.ID_TRANSPORTADO,
                System.DateTime.Now.ToString(formato_so_data));
                    if (lstdadosrotamovimento_aluno.Count > 0)
                    {
                        // Leitura do tipo de mocvimento de cada aluno para marcar a cor de acordo com o movimento
                        foreach (var movimento_aluno_escola in lstdadosrotamovimento_aluno)
                        {
                            if (movimento_aluno_escola.ID_TIPO_MOVIMENTO == 1)
                            {
                                // Embarque em casa
                                intTotalEmbarqueCasa += 1;
                            }
                            if (movimento_aluno_escola.ID_TIPO_MOVIMENTO == 2)
                            {
                                // Desembarque na instituição
                                intTotalDesembarqueInstituicao += 1;
                            }
                            if (movimento_aluno_escola.ID_TIPO_MOVIMENTO == 3)
                            {
                                // Embarque na instituição
                                intTotalEmbarqueInstituicao += 1;
                            }
                            if (movimento_aluno_escola.ID_TIPO_MOVIMENTO == 4)
                            {
                                // Desembarque em casa
                                intTotalDesembarqueCasa += 1;
                            }
                        }
                    }
                }
                // Example: with no status-3 students and nobody dropped at school, 0 equals 0 and
                // this branch is taken. It writes the row only when nobody was dropped at home and
                // no row exists; otherwise it returns false.
                if (intausenteretorno == intTotalDesembarqueInstituicao)
                {
                    if (intTotalDesembarqueCasa == 0)
                    {
                        VelnoZa.Models.RotaSequenciaProcessada novaSequenciaProcessada_escola = new VelnoZa.Models.RotaSequenciaProcessada
                        {
                            ID_ROTA_ABERTURA = intRotaAbertura,
                            ROTA_SEQUENCIA = _sequenciainstituicao
                        };
                        Lstsequenciaprocessada = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(intRotaAbertura, _sequenciainstituicao);
                        if (Lstsequenciaprocessada.Count == 0)
                        {
                            await dadossequenciaprocessada.AddRotaSequenciaProcessadaAsync(novaSequenciaProcessada_escola);
                            return true;
                        }

                    }
                    return false; // Já processado
                }
                else
                {
                    // Some students lack home boarding and nobody has boarded at home or been
                    // dropped at school: false.
                    if ((intausenteida > 0) && (intTotalEmbarqueCasa == 0) && (intTotalDesembarqueInstituicao == 0))
                    {
                        Lstsequenciaprocessada = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(intRotaAbertura, _sequenciainstituicao);
                        if (Lstsequenciaprocessada.Count == 0)
                        {
                            VelnoZa.Models.RotaSequenciaProcessada novaSequenciaProcessada_escola = new VelnoZa.Models.RotaSequenciaProcessada
                            {
                                ID_ROTA_ABERTURA = intRotaAbertura,
                                ROTA_SEQUENCIA = _sequenciainstituicao
                            };
                        }
                        return false;
                    }
                    else
                    {
                        // Every student is off route for the day: false.
                        if (intnumalunosinstituicao == intausenterotadia)
                        {
                            Lstsequenciaprocessada = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(intRotaAbertura, _sequenciainstituicao);
                            if (Lstsequenciaprocessada.Count == 0)
                            {
                                VelnoZa.Models.RotaSequenciaProcessada novaSequenciaProcessada_escola = new VelnoZa.Models.RotaSequenciaProcessada
                                {
                                    ID_ROTA_ABERTURA = intRotaAbertura,
                                    ROTA_SEQUENCIA = _sequenciainstituicao
                                };
                            }
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Decides from absence counts and today's movements whether an institution stop can be
        /// closed. It returns true after writing the processed row in the first nested test, or
        /// when the status-1 count equals the student count, in which case it writes the row if
        /// missing. When every student lacks home boarding and not all were dropped at school, it
        /// writes type-2 rows and returns false. Every other path, including errors, returns false.
        /// </summary>
        private async Task<bool> TodosInstituicaoAusenteRetornoRotaDia(
            int _codigoRota, int _codigoinstituicao, int _sequenciainstituicao)
        {
            try
            {
                int intausenterotadia = 0;
                int intausenteida = 0;
                int intausenteretorno = 0;
                int intausenterotadia_rota = 0;
                int intausenteida_rota = 0;
                int intausenteretorno_rota = 0;
                int intnumalunosinstituicao = 0;
                int intTotalEmbarqueCasa = 0;
                int intTotalDesembarqueInstituicao = 0;
                int intTotalEmbarqueInstituicao = 0;
                int intTotalDesembarqueCasa = 0;

                // The *_rota counts come from the quantity service for this opening and route, and
                // the plain counts from the status totals for the institution. The first nested
                // test below compares the two.
                lstrestricaodataescolarotaquantidadealunoescola = await dadosrestricaodataescolarotaquantidadealunoescola.
                   GetRestricaoDataEscolaRotaQuantidadeAlunoEscolaAsync(Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data), _codigoinstituicao,
                   intRotaAbertura, intCodigoRota);

                foreach (var numerosescola in lstrestricaodataescolarotaquantidadealunoescola)
                {
                    if (numerosescola.AUSENTEROTADIA > 0)
                    {
                        intausenterotadia_rota = numerosescola.AUSENTEROTADIA;
                    }
                    if (numerosescola.AUSENTEIDA > 0)
                    {
                        intausenteida_rota = numerosescola.AUSENTEIDA;
                    }
                    if (numerosescola.AUSENTERETORNO > 0)
                    {
                        intausenteretorno_rota = numerosescola.AUSENTERETORNO;
                    }
                    if (numerosescola.NUMALUNOSINSTITUICAO > 0)
                    {
                        intnumalunosinstituicao = numerosescola.NUMALUNOSINSTITUICAO;
                    }
                }

                lsttransportadoretiradorotastatusausencia = await dadostransportadoretiradorota.GetRetiradoRotaStatusAusenciaAsync(0,
                        Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data), _codigoinstituicao);

                foreach (var numerosescola in lsttransportadoretiradorotastatusausencia)
                {
                    if (numerosescola.ID_STATUS_AUSENCIA == 1)
                    {
                        intausenterotadia = numerosescola.TOTAL_STATUS_AUSENCIA;
                    }
                    if (numerosescola.ID_STATUS_AUSENCIA == 2)
                    {
                        intausenteida = numerosescola.TOTAL_STATUS_AUSENCIA;
                    }
                    if (numerosescola.ID_STATUS_AUSENCIA == 3)
                    {
                        intausenteretorno = numerosescola.TOTAL_STATUS_AUSENCIA;
                    }
                }


                // The counters are reset before the movement scan.
                intTotalEmbarqueCasa = 0;
                intTotalDesembarqueInstituicao = 0;
                intTotalEmbarqueInstituicao = 0;
                intTotalDesembarqueCasa = 0;
                lstdadostransportadosrotaescola = await dadostransportadosnarota.GetTransportadoRotaEscolaAsync(intCodigoRota, _codigoinstituicao);
                foreach (var alunodesembarqueescola in lstdadostransportadosrotaescola)
                {
                    lstdadosrotamovimento_aluno = await dadosrotamovimento.GetRotaMovimentoIdDataAsync(alunodesembarqueescola.ID_TRANSPORTADO,
                System.DateTime.Now.ToString(formato_so_data));
                    if (lstdadosrotamovimento_aluno.Count > 0)
                    {
                        // Leitura do tipo de mocvimento de cada aluno para marcar a cor de acordo com o movimento
                        foreach (var movimento_aluno_escola in lstdadosrotamovimento_aluno)
                        {
                            if (movimento_aluno_escola.ID_TIPO_MOVIMENTO == 1)
                            {
                                // Embarque em casa
                                intTotalEmbarqueCasa += 1;
                            }
                            if (movimento_aluno_escola.ID_TIPO_MOVIMENTO == 2)
                            {
                                // Desembarque na instituição
                                intTotalDesembarqueInstituicao += 1;
                            }
                            if (movimento_aluno_escola.ID_TIPO_MOVIMENTO == 3)
                            {
                                // Embarque na instituição
                                intTotalEmbarqueInstituicao += 1;
                            }
                            if (movimento_aluno_escola.ID_TIPO_MOVIMENTO == 4)
                            {
                                // Desembarque em casa
                                intTotalDesembarqueCasa += 1;
                            }
                        }
                    }
                }

                // Any one of these cases lets the stop be considered for closing. Example: 3
                // students, 2 with no return boarding, 2 dropped at school and 2 dropped at home
                // satisfy the case requiring return-absences and school drop-offs to match and
                // home drop-offs to reach them. The checks on lstdadosrotamovimento_aluno use the
                // list of the last student read above.
                if ((intausenteretorno == intTotalDesembarqueCasa
                     && intTotalEmbarqueCasa == 0 && intausenteretorno > 0)
                     || (intausenterotadia == intnumalunosinstituicao && intausenterotadia > 0)
                     || ((intausenteida > 0) && (intTotalEmbarqueCasa == 0) &&
                     (intTotalDesembarqueInstituicao == intausenteida)
                     && (intTotalDesembarqueInstituicao == 0))
                     || ((intausenteretorno > 0) && (intTotalDesembarqueInstituicao > 0) && (intTotalDesembarqueInstituicao == intausenteretorno) && (intTotalDesembarqueCasa >= intausenteretorno))
                     || (intausenteida + intausenteretorno >= intnumalunosinstituicao)
                     || ((intausenterotadia > 0) && (lstdadosrotamovimento_aluno.Count == 0) && (intTotalEmbarqueCasa == 0))
                     || ((intausenteida > 0) && (lstdadosrotamovimento_aluno.Count == 0) && (intTotalDesembarqueInstituicao == 0) && (intnumalunosinstituicao == intausenteida))
                     || ((intausenteretorno == intTotalDesembarqueInstituicao) && (intnumalunosinstituicao == intausenteretorno) && (intausenteretorno > 0)) || (intausenteida + intausenterotadia == intnumalunosinstituicao && intausenteida + intausenterotadia > 0 && intTotalDesembarqueInstituicao == 0)
               || ((intausenterotadia > 0) && (intausenteretorno > 0) && (intausenterotadia + intausenteretorno == intnumalunosinstituicao) &&
               (intTotalDesembarqueInstituicao == intausenteretorno)))
                {
                    VelnoZa.Models.RotaSequenciaProcessada novaSequenciaProcessada_escola = new VelnoZa.Models.RotaSequenciaProcessada
                    {
                        ID_ROTA_ABERTURA = intRotaAbertura,
                        ROTA_SEQUENCIA = _sequenciainstituicao
                    };
                    // These narrower cases allow writing the row: all students absent on return
                    // and all dropped at home, or dropped at school with none at home; or some
                    // students off route for the day and nobody boarded at home or dropped at
                    // school; or all students off route for the day.
                    if (((intausenteretorno > 0) && (intausenteretorno == intnumalunosinstituicao) && (intTotalDesembarqueCasa >= intausenteretorno))
                        || ((intausenteretorno > 0) && (intausenteretorno == intnumalunosinstituicao)
                                && (intTotalDesembarqueCasa == 0) && (intTotalDesembarqueInstituicao == intausenteretorno))
                        || ((intausenterotadia > 0) && (intTotalEmbarqueCasa + intTotalDesembarqueInstituicao == 0))
                        || ((intausenterotadia > 0) && (intausenterotadia == intnumalunosinstituicao)))
                    {
                        Lstsequenciaprocessada = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(intRotaAbertura, _sequenciainstituicao);
                        if (Lstsequenciaprocessada.Count == 0)
                        {
                            // The row is written only when at least one absence total matches the
                            // count reported for this opening and route.
                            if ((intausenteretorno == intausenteretorno_rota && intausenteretorno > 0)
                                || (intausenteida == intausenteida_rota && intausenteida > 0)
                                || (intausenterotadia == intausenterotadia_rota && intausenterotadia > 0))
                            {
                                await dadossequenciaprocessada.AddRotaSequenciaProcessadaAsync(novaSequenciaProcessada_escola);
                                return true;
                            }
                        }
                    }
                    if (((intausenterotadia > 0) && (intausenterotadia == intnumalunosinstituicao))
                        || ((intausenterotadia > 0) && (intausenterotadia == intausenterotadia_rota) && (intnumalunosinstituicao == intausenterotadia_rota)))
                    {
                        Lstsequenciaprocessada = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(intRotaAbertura, _sequenciainstituicao);
                        if (Lstsequenciaprocessada.Count == 0)
                        {
                            await dadossequenciaprocessada.AddRotaSequenciaProcessadaAsync(novaSequenciaProcessada_escola);
                        }
                        return true;
                    }
                    // Every student lacks home boarding and not all were dropped at school:
                    // drop-offs are written for the students concerned, and false keeps the route
                    // going.
                    if (intausenteida > 0)
                    {
                        if (intnumalunosinstituicao == intausenteida)
                        {
                            if (intTotalDesembarqueInstituicao != intnumalunosinstituicao)
                            {
                                lstdadostransportadosrotaescola = await dadostransportadosnarota.GetTransportadoRotaEscolaAsync(_codigoRota, _codigoinstituicao);

                                // Verificar se aluno retirado da rota não for desembarcado na escola acima
                                // de um retirado verificar a sequencia na rota e inserir o desembarque a cada passo
                                foreach (var alunosescolarota in lstdadostransportadosrotaescola)
                                {
                                    // Only students with a status-2 restriction and a route
                                    // sequence before the institution get a drop-off, written at
                                    // the institution's sequence.
                                    lsttransportadoretiradorota = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data),
                                        alunosescolarota.ID_TRANSPORTADO, 0, 2, 0);
                                    if (lsttransportadoretiradorota.Count > 0)
                                    {
                                        // Desembarque
                                        lstdadosrotamovimentoVerificaProcesso = await dadosrotamovimento.GetRotaTipoMovimentoData(intRotaAbertura, 2,
                                            Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data), _codigoinstituicao);
                                        if (lstdadosrotamovimentoVerificaProcesso.Count == 0)
                                        {
                                            if (alunosescolarota.SEQUENCIA < _sequenciainstituicao)
                                            {
                                                VelnoZa.Models.RotaMovimento novoRota_Movimento = new VelnoZa.Models.RotaMovimento
                                                {
                                                    ID_ROTA_ABERTURA = intRotaAbertura,
                                                    DATA_HORA_MOVIMENTO = Convert.ToDateTime(System.DateTime.Now).ToString(formato_data_hora),
                                                    ID_TIPO_MOVIMENTO = 2,
                                                    ID_TRANSPORTADO = alunosescolarota.ID_TRANSPORTADO,
                                                    SEQUENCIA = _sequenciainstituicao
                                                };
                                                await dadosrotamovimento.AddRotaMovimentoAsync(novoRota_Movimento);
                                            }
                                        }
                                        else
                                        {
                                            foreach (var aluno_verificar in lstdadosrotamovimentoVerificaProcesso)
                                            {
                                                if (aluno_verificar.ID_TRANSPORTADO == alunosescolarota.ID_TRANSPORTADO)
                                                {
                                                    if (alunosescolarota.SEQUENCIA < _sequenciainstituicao)
                                                    {
                                                        VelnoZa.Models.RotaMovimento novoRota_Movimento = new VelnoZa.Models.RotaMovimento
                                                        {
                                                            ID_ROTA_ABERTURA = intRotaAbertura,
                                                            DATA_HORA_MOVIMENTO = Convert.ToDateTime(System.DateTime.Now).ToString(formato_data_hora),
                                                            ID_TIPO_MOVIMENTO = 2,
                                                            ID_TRANSPORTADO = alunosescolarota.ID_TRANSPORTADO,
                                                            SEQUENCIA = _sequenciainstituicao
                                                        };
                                                        await dadosrotamovimento.AddRotaMovimentoAsync(novoRota_Movimento);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                return false; //Continua a rota, quem não desembarcar será processado
                            }
                        }
                    }
                    return false;//Instituição não processada
                }
                else
                {
                    return false; //Próximo aluno ou instituição
                }
            }
            catch (Exception ex)
            {
                return false; //Próximo aluno ou instituição
            }
        }

        /// <summary>
        /// Writes type-2 drop-offs at their own sequence for students of the institution who have a
        /// status-2 restriction and no status-1 restriction. This happens when the absences cover
        /// every student, or when the home drop-offs equal a non-zero return-absence count and
        /// nobody boarded at home or was dropped at school. It returns nothing, and errors are
        /// swallowed.
        /// </summary>
        private async Task TodosInstituicaoAusenteIdaRotaDia(
            int _codigoRota, int _codigoinstituicao, int _sequenciainstituicao, bool _bln_embarque_casa)
        {
            int intTotalDesembarqueCasa = 0;
            int intTotalDesembarqueEscola = 0;
            int intTotalEmbarqueCasa = 0;
            try
            {
                int intausenterotadia = 0;
                int intausenteida = 0;
                int intausenteretorno = 0;
                int intnumalunosinstituicao = 0;
                intTotalDesembarqueCasa = 0;
                intTotalDesembarqueEscola = 0;
                intTotalEmbarqueCasa = 0;
                // When several rows have positive values, the last one wins for each count.
                lstrestricaodataescolarotaquantidadealunoescola = await dadosrestricaodataescolarotaquantidadealunoescola.
                    GetRestricaoDataEscolaRotaQuantidadeAlunoEscolaAsync(Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data), _codigoinstituicao,
                    intRotaAbertura, intCodigoRota);

                foreach (var numerosescola in lstrestricaodataescolarotaquantidadealunoescola)
                {
                    if (numerosescola.AUSENTEROTADIA > 0)
                    {
                        intausenterotadia = numerosescola.AUSENTEROTADIA;
                    }
                    if (numerosescola.AUSENTEIDA > 0)
                    {
                        intausenteida = numerosescola.AUSENTEIDA;
                    }
                    if (numerosescola.AUSENTERETORNO > 0)
                    {
                        intausenteretorno = numerosescola.AUSENTERETORNO;
                    }
                    if (numerosescola.NUMALUNOSINSTITUICAO > 0)
                    {
                        intnumalunosinstituicao = numerosescola.NUMALUNOSINSTITUICAO;
                    }
                }

                lstdadostransportadosrotaescola = await dadostransportadosnarota.GetTransportadoRotaEscolaAsync(intCodigoRota, _codigoinstituicao);
                // Verificar se todos desembarcaram na instituição
                foreach (var alunodesembarqueescola in lstdadostransportadosrotaescola)
                {
                    lstdadosrotamovimento_aluno = await dadosrotamovimento.GetRotaMovimentoIdDataAsync(alunodesembarqueescola.ID_TRANSPORTADO,
                System.DateTime.Now.ToString(formato_so_data));
                    if (lstdadosrotamovimento_aluno.Count > 0)
                    {
                        // Leitura do tipo de mocvimento de cada aluno para marcar a cor de acordo com o movimento
                        foreach (var movimento_aluno_escola in lstdadosrotamovimento_aluno)
                        {
                            if (movimento_aluno_escola.ID_TIPO_MOVIMENTO == 1)
                            {
                                intTotalEmbarqueCasa += 1;
                            }
                            if (movimento_aluno_escola.ID_TIPO_MOVIMENTO == 2)
                            {
                                // Desembarque na instituição
                                intTotalDesembarqueEscola += 1;

                            }
                            if (movimento_aluno_escola.ID_TIPO_MOVIMENTO == 4)
                            {
                                // Desembarque em casa
                                intTotalDesembarqueCasa += 1;
                            }
                        }
                    }
                }
                // Example: 4 students with 1 off route for the day, 2 without home boarding and 1
                // without return boarding give 4 absences, which reaches 4 students and takes this
                // branch.
                if ((intausenterotadia + intausenteida + intausenteretorno) >= (intnumalunosinstituicao) ||
                    (intTotalDesembarqueCasa == intausenteretorno &&
                    intTotalEmbarqueCasa + intTotalDesembarqueEscola == 0 &&
                    intausenteretorno > 0))
                {
                    VelnoZa.Models.RotaSequenciaProcessada novaSequenciaProcessada_escola = new VelnoZa.Models.RotaSequenciaProcessada
                    {
                        ID_ROTA_ABERTURA = intRotaAbertura,
                        ROTA_SEQUENCIA = _sequenciainstituicao
                    };

                    // Mandar a sequencia do aluno o do código da instituição
                    lstdadostransportadosrotaescola = await dadostransportadosnarota.GetTransportadoRotaEscolaAsync(_codigoRota, _codigoinstituicao);

                    foreach (var alunosescolarota in lstdadostransportadosrotaescola)
                    {
                        lsttransportadoretiradorota_foradia = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data),
                            alunosescolarota.ID_TRANSPORTADO, 0, 1, 0);
                        if (lsttransportadoretiradorota_foradia.Count == 0)
                        {
                            lsttransportadoretiradorota_foradia = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data),
                                alunosescolarota.ID_TRANSPORTADO, 0, 2, 0);
                            if (lsttransportadoretiradorota_foradia.Count > 0)
                            {
                                VelnoZa.Models.RotaMovimento novoRota_Movimento = new VelnoZa.Models.RotaMovimento
                                {
                                    ID_ROTA_ABERTURA = intRotaAbertura,
                                    DATA_HORA_MOVIMENTO = Convert.ToDateTime(System.DateTime.Now).ToString(formato_data_hora),
                                    ID_TIPO_MOVIMENTO = 2,
                                    ID_TRANSPORTADO = alunosescolarota.ID_TRANSPORTADO,
                                    SEQUENCIA = alunosescolarota.SEQUENCIA
                                };
                                await dadosrotamovimento.AddRotaMovimentoAsync(novoRota_Movimento);
                            }
                        }
                    }
                }
                else
                {
                    if ((intTotalDesembarqueEscola + intTotalEmbarqueCasa == 0))
                    {
                        if (intTotalEmbarqueCasa == 0)
                        {
                            VelnoZa.Models.RotaSequenciaProcessada novaSequenciaProcessada_escola = new VelnoZa.Models.RotaSequenciaProcessada
                            {
                                ID_ROTA_ABERTURA = intRotaAbertura,
                                ROTA_SEQUENCIA = _sequenciainstituicao
                            };
                        }

                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Sends a push notice to one device token through the FCM legacy endpoint. An empty token
        /// sends nothing. A rejected request shows a toast, and an exception shows an alert instead
        /// of propagating.
        /// </summary>
        private async Task EnviarPush(String _strmensagem, string _strtoken)
        {
            try
            {
                // Each call builds its own client with a JSON Accept header and the server-key
                // Authorization header, added without validation.
                System.Net.Http.HttpClient cliente = new System.Net.Http.HttpClient();
                cliente.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                cliente.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "key=" + FCM_SERVER_KEY);

                cliente.BaseAddress = new Uri(FCM_ENDERECO);

                var response = String.Empty;

                if (_strtoken != "")
                {
                    // The payload is a data-only message to one token, carrying the sender label,
                    // the text and a nameSpace value.
                    var data = new
                    {
                        to = _strtoken,
                        data = new
                        {
                            from = "Sr(a) Responsável",
                            message = _strmensagem,
                            nameSpace = "andamentorota"
                        }
                    };
                    var json = Newtonsoft.Json.JsonConvert.SerializeObject(data);

                    var content = new StringContent(json, Encoding.UTF8, "application/json");
                    // The relative path "send" is resolved against FCM_ENDERECO, whose trailing
                    // slash keeps the "fcm/" segment in the final address.
                    var result = await cliente.PostAsync("send", content);

                    if (!result.IsSuccessStatusCode)
                    {
                        Toast.MakeText(Android.App.Application.Context, "Falha ao enviar notificação. ", ToastLength.Long).Show();
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Atenção", "Ocorreu um problema ao enviar notificação para os responsáveis.", "Continuar");
            }
        }

        /// <summary>
        /// Writes a dated restriction row for today with the given absence status and the student's
        /// institution, then sets App.appblnMudouRestricao. A missing student record throws, which
        /// shows an alert and returns false.
        /// </summary>
        private async Task<bool> GravarRestricaoEmbarque(int _idTranportado, int _codigoRestricao)
        {
            try
            {
                lstdadostransportado = await dadostransportado.GetTransportadoAsync(_idTranportado, 0);
                VelnoZa.Models.TransportadoRetiradoRota novotransportadoRetiradoRota = new VelnoZa.Models.TransportadoRetiradoRota
                {
                    ID_TRANSPORTADO = _idTranportado,
                    ID_INSTITUICAO = lstdadostransportado[0].ID_INSTITUICAO,
                    DATA_SUSPENSAO = Convert.ToDateTime(System.DateTime.Now).ToString(formato_data_hora),
                    ID_STATUS_AUSENCIA = _codigoRestricao,
                    NOME_ALUNO = string.Empty,
                    TX_STATUS = string.Empty,
                    ORIGEM = 2
                };

                await dadostransportadoretiradorota.AddTransportadoRetiradoRotaAsync(novotransportadoRetiradoRota);
                App.appblnMudouRestricao = true;
                return true;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Atenção", "Ocorreu um problema ao atualizar a restrição embarque. Por favor, repita o processo.", "Continuar");
                return false;
            }
        }

        /// <summary>
        /// True when the first movement returned for the student and date has type 3 or higher
        /// (boarded at the institution or dropped at home). An empty list or an error gives false.
        /// </summary>
        private async Task<bool> VerificarEmbarque(int _id_transportado, string _data_operacao)
        {
            try
            {
                // Verificar embarque com rota movimento, verificando data
                lstdadosrotamovimentoVerificaProcesso = await dadosrotamovimento.GetRotaMovimentoIdDataAsync(
                    _id_transportado, _data_operacao);
                if (lstdadosrotamovimentoVerificaProcesso.Count > 0)
                {
                    if (lstdadosrotamovimentoVerificaProcesso[0].ID_TIPO_MOVIMENTO >= 3)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// True when any type-2 drop-off exists on the date for the given opening (institution
        /// argument 0). Callers pass intRotaAbertura as the first argument.
        /// </summary>
        private async Task<bool> VerificarDesembarqueInstituicao(int _id_Rota, string _data_operacao)
        {
            try
            {
                lstdadosrotamovimentoVerificaProcesso = await dadosrotamovimento.GetRotaTipoMovimentoData(_id_Rota, 2, _data_operacao, 0);
                if (lstdadosrotamovimentoVerificaProcesso.Count > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Outside review mode, a long press opens the route options popup for this route.
        /// </summary>
        private async void MyMap_MapLongClicked(object sender, MapLongClickedEventArgs e)
        {
            try
            {
                if (!_blnConfere)
                {
                    await Navigation.PushPopupAsync(new MapaVeiculoOpcoes(intCodigoRota));
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Outside review mode, a tap on the map opens the responsible-phone popup for the
        /// administrator.
        /// </summary>
        private async void MyMap_Click(object sender, MapClickedEventArgs e)
        {
            try
            {
                if (!_blnConfere)
                {
                    await Navigation.PushPopupAsync(new ResponsavelTelefone(intCodAdministrador));
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Shows an alert only when no alert of the same type is open, so repeated ticks do not
        /// stack dialogs. Types 1 and 2 each have their own flag, and any other type shows nothing.
        /// </summary>
        private async void MostarMensagem(string strDetalhe, string strMensagem, int intTipoMensagem)
        {
            try
            {
                if ((!blnMensJaApresentadaInternet) && (intTipoMensagem == 1))
                {
                    blnMensJaApresentadaInternet = true;
                    await DisplayAlert(strDetalhe, strMensagem, "Continuar");
                    blnMensJaApresentadaInternet = false;
                }
                if ((!blnMensJaApresentadaGPS) && (intTipoMensagem == 2))
                {
                    blnMensJaApresentadaGPS = true;
                    await DisplayAlert(strDetalhe, strMensagem, "Continuar");
                    blnMensJaApresentadaGPS = false;
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Counts, for an institution's students not off route today, those whose first movement is
        /// a home boarding (still to be dropped here) and those dropped here (still to be picked
        /// up). When both counts are zero it writes drop-offs for students without home boarding
        /// and returns empty text. Otherwise it returns the two-line count text when blnNumeros is
        /// set, and empty text when it is not. Any error returns "ERRO".
        /// </summary>
        private async Task<string> ApresentarNumeros(int _intCodigoInstituicao, int _intCodigoRota, int _sequencia, bool blnNumeros)
        {
            string strMensagem = string.Empty;

            bool blnSegundoEmbarqueLiberado = false;
            bool blnSomar = true;
            try
            {
                int intTotalEmbarcadoCasa = 0;
                int intTotalDesembarcadoEscola = 0;

                datahorabd = await dadosadministrador.GetDataHoraBdAsync();

                // "Today" is the server date; a missing date makes Parse throw, which returns
                // "ERRO".
                System.DateTime strDataHoje = System.DateTime.Parse(datahorabd.DATA_ATUAL);

                // Any type-3 row for this opening and institution today releases the second
                // boarding.
                lstDadosPrimeiroEmbarque = await dadosrotamovimento.GetRotaTipoMovimentoData(intRotaAbertura, 3,
                    strDataHoje.ToString(formato_so_data), _intCodigoInstituicao);
                if (lstDadosPrimeiroEmbarque.Count > 0)
                {
                    blnSegundoEmbarqueLiberado = true;
                }
                else
                {
                    blnSegundoEmbarqueLiberado = false;
                }

                // alunos desta escola
                lstdadostransportadosrotaescola = await dadostransportadosnarota.GetTransportadoRotaEscolaAsync(_intCodigoRota, _intCodigoInstituicao);
                foreach (var alunosEscolaRota in lstdadostransportadosrotaescola)
                {
                    blnSomar = true;
                    // Verificar se o aluno foi desembarcado fora do dia e não contabilizar na escola
                    lsttransportadoretiradorota_Mensagem = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(strDataHoje.ToString(formato_so_data),
                        alunosEscolaRota.ID_TRANSPORTADO, 0, 1, 0);

                    if (lsttransportadoretiradorota_Mensagem.Count == 0) // este aluno não foi desembarcado fora de rota no dia
                    {
                        // Só quem embarcou primeiro será computado por último nesta seção
                        lstdadostransportadosalunorota = await dadostransportadosnarota.GetTransportadoIdRotaIdTransportadoAsync(alunosEscolaRota.ID_TRANSPORTADO, intCodigoRota, true);
                        // Verificar se foi embarcado
                        lstdadosrotamovimentoVerificaProcesso = await dadosrotamovimento.GetRotaMovimentoIdDataAsync(alunosEscolaRota.ID_TRANSPORTADO,
                            strDataHoje.ToString(formato_so_data));
                        if (lstdadosrotamovimentoVerificaProcesso.Count > 0)
                        {
                            // A first movement of type 1 counts as still on board from home.
                            if (lstdadosrotamovimentoVerificaProcesso[0].ID_TIPO_MOVIMENTO == 1)
                            {
                                intTotalEmbarcadoCasa += 1;
                            }
                            if (lstdadosrotamovimentoVerificaProcesso[0].ID_TIPO_MOVIMENTO == 2)
                            {
                                lsttransportadoretiradorota_Mensagem = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(strDataHoje.ToString(formato_so_data),
                                    alunosEscolaRota.ID_TRANSPORTADO, 0, 3, 0);
                                if (lsttransportadoretiradorota_Mensagem.Count == 0)
                                {/// espera embarque em casa
                                    // A second-boarding student (order 2) dropped here is not
                                    // counted until the second boarding has started. Students with
                                    // a status-3 restriction skip this test and are counted.
                                    if ((lstdadostransportadosalunorota.ORDEM_EMBARQUE == 2) && (!blnSegundoEmbarqueLiberado))
                                    {
                                        blnSomar = false;
                                    }
                                }
                                if (blnSomar)
                                {
                                    intTotalDesembarcadoEscola += 1;
                                }
                            }
                        }
                    }
                }

                // Nobody rides or waits for this school: each student with a status-2 restriction
                // gets a type-2 row at their own sequence. Example: two such students give two
                // rows.
                if (intTotalEmbarcadoCasa + intTotalDesembarcadoEscola == 0)
                {
                    /*
                     * Verificar se todos não estão em rota e, se sim, gravar aluno em rota para fora
                     * do dia, fora do embarque em casa (se tiver), e desembarque na escola
                     */
                    VelnoZa.Models.RotaSequenciaProcessada novaSequenciaProcessada_escola = new VelnoZa.Models.RotaSequenciaProcessada
                    {
                        ID_ROTA_ABERTURA = intRotaAbertura,
                        ROTA_SEQUENCIA = _sequencia
                    };
                    foreach (var foraEmbarqueCasa in lstdadostransportadosrotaescola)
                    {
                        lsttransportadoretiradorota_foradia = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(Convert.ToDateTime(System.DateTime.Now).ToString(formato_so_data),
                            foraEmbarqueCasa.ID_TRANSPORTADO, 0, 2, 0);
                        if (lsttransportadoretiradorota_foradia.Count > 0)
                        {
                            VelnoZa.Models.RotaMovimento novoRota_Movimento = new VelnoZa.Models.RotaMovimento
                            {
                                ID_ROTA_ABERTURA = intRotaAbertura,
                                DATA_HORA_MOVIMENTO = Convert.ToDateTime(System.DateTime.Now).ToString(formato_data_hora),
                                ID_TIPO_MOVIMENTO = 2,
                                ID_TRANSPORTADO = foraEmbarqueCasa.ID_TRANSPORTADO,
                                SEQUENCIA = foraEmbarqueCasa.SEQUENCIA
                            };
                            await dadosrotamovimento.AddRotaMovimentoAsync(novoRota_Movimento);
                        }
                    }
                    return string.Empty;
                }

                // Example: 3 students still on board from home and 2 waiting at school give "A
                // Desembarcar = 3" and, on the next line, "A Embarcar = 2".
                if (blnNumeros)
                {
                    strMensagem = "A Desembarcar    = " + intTotalEmbarcadoCasa.ToString();
                    strMensagem = strMensagem + "\nA Embarcar           = " + intTotalDesembarcadoEscola.ToString();
                }
                return strMensagem;
            }
            catch (Exception ex)
            {
                return "ERRO";
            }

        }

        /// <summary>
        /// Rebuilds the stop list in a new collection: first each student row, with the name from a
        /// separate student lookup, then each institution row, with the institution's description
        /// and id. ProximoNovo sorts by Sequencia, so the order of adding does not matter. It
        /// returns true even after an error, possibly with a partly filled list.
        /// </summary>
        private async Task<bool> ConsultarTransportadosNaRota(int intcodigorota)
        {
            try
            {
                // Passing true returns the route's student rows; rows without a student id are
                // skipped.
                transportadorotaComEscola = await dadostransportadorota_com_escola.GetTransportadoDaRotaAsync(intcodigorota, true);
                rotaordemembarque = new ObservableCollection<Models.RotaOrdemEmbarque>();

                foreach (var itemretorno in transportadorotaComEscola)
                {
                    if (itemretorno.ID_TRANSPORTADO > 0)
                    {
                        lstdadostransportado = await dadostransportado.GetTransportadoAsync(itemretorno.ID_TRANSPORTADO, 0);
                        rotaordemembarque.Add(new Models.RotaOrdemEmbarque
                        {
                            Id_TransportadoRota = itemretorno.ID_TRANSPORTADO_ROTA,
                            Id_Transportado = lstdadostransportado[0].ID_TRANSPORTADO,
                            Nome_Aluno = lstdadostransportado[0].NOME_ALUNO,
                            Sequencia = itemretorno.SEQUENCIA,
                            Id_Instituicao = 0,
                            latitude = itemretorno.LATITUDE_ENDERECO_TRANSPORTE,
                            longitude = itemretorno.LONGITUDE_ENDERECO_TRANSPORTE
                        });
                    }
                }

                // Passing false returns rows carrying ID_INSTITUICAO, with the institution address
                // in LATITUDE_ENDERECO/LONGITUDE_ENDERECO. This result also stays in
                // transportadorotaComEscola.
                transportadorotaComEscola = await dadostransportadorota_com_escola.GetTransportadoDaRotaAsync(intcodigorota, false);
                foreach (var itemretorno in transportadorotaComEscola)
                {
                    if (itemretorno.ID_INSTITUICAO > 0)
                    {
                        instituicaoCodigo = await dadosinstituicao.GetInstituicaoCodigoAsync(itemretorno.ID_INSTITUICAO);
                        rotaordemembarque.Add(new Models.RotaOrdemEmbarque
                        {
                            Id_TransportadoRota = itemretorno.ID_TRANSPORTADO_ROTA,
                            Id_Transportado = 0,
                            Nome_Aluno = instituicaoCodigo.TX_DESCRICAO,
                            Sequencia = itemretorno.SEQUENCIA,
                            Id_Instituicao = instituicaoCodigo.ID_INSTITUICAO,
                            latitude = itemretorno.LATITUDE_ENDERECO,
                            longitude = itemretorno.LONGITUDE_ENDERECO
                        });
                    }
                }
                return true;
            }
            catch
            {
                return true;
            }
        }
        /// <summary>
        /// Decodes a string in the standard encoded polyline format into points with 1e-5 degree
        /// precision. It returns null for empty or blank input and on any error.
        /// </summary>
        private async Task<List<LatLng>> DecodePolyline(string encodedPoints)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(encodedPoints))
                {
                    return null;
                }

                int index = 0;
                var polylineChars = encodedPoints.ToCharArray();
                var poly = new List<LatLng>();
                int currentLat = 0;
                int currentLng = 0;

                // Each point is a latitude delta followed by a longitude delta, both added to
                // running totals.
                while (index < polylineChars.Length)
                {
                    // calculate next latitude 
                    int sum = 0;
                    int shifter = 0;
                    int next5Bits;

                    // Each character minus 63 gives 6 bits. The low 5 bits are data, placed 5 bits
                    // higher on each round, and a value of 32 or more means another chunk follows.
                    do
                    {
                        next5Bits = polylineChars[index++] - 63;
                        sum |= (next5Bits & 31) << shifter;
                        shifter += 5;
                    } while (next5Bits >= 32 && index < polylineChars.Length);

                    // When the latitude used up the last character, the decode stops without
                    // adding a point.
                    if (index >= polylineChars.Length)
                        break;


                    // A set low bit marks a negative value, stored as the complement. Example: 'A'
                    // (65) gives 2, which is even, so the delta is +1 (0.00001°); '@' (64) gives
                    // 1, which is odd, so the delta is ~0 = -1.
                    currentLat += (sum & 1) == 1 ? ~(sum >> 1) : sum >> 1;

                    //calculate next longitude
                    sum = 0;
                    shifter = 0;
                    do
                    {
                        next5Bits = polylineChars[index++] - 63;
                        sum |= (next5Bits & 31) << shifter;
                        shifter += 5;
                    }
                    while (next5Bits >= 32 && index < polylineChars.Length);

                    // The decode also stops when the input ends while a longitude chunk still asks
                    // for more.
                    if (index >= polylineChars.Length && next5Bits >= 32)
                    {
                        break;
                    }

                    currentLng += (sum & 1) == 1 ? ~(sum >> 1) : sum >> 1;

                    // The running totals are divided by 1e5 to give degrees. Example: a total of
                    // 1234567 becomes 12.34567.
                    var mLatLng = new LatLng(Convert.ToDouble(currentLat) / 1E5, Convert.ToDouble(currentLng) / 1E5);
                    poly.Add(mLatLng);

                }
                return poly;
            }
            catch
            {
                return null;
            }
        }
    }
}
