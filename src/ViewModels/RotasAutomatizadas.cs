/*
 * Code-behind for a tabbed page that builds three automatic daily routes for an administrator. It
 * loads the students and schools for the chosen weekday and region into one flat list. It then
 * orders each route's stops by repeatedly taking the nearest eligible stop from the current
 * position, stores the routes and their stops through the data services, and adds a map tab for
 * each route. Control runs from BtnNovaRota_Clicked (yearly limit, geocoding,
 * CarregarAlunosEscolas, CompararAlunosEscolasGravadas) to BtnVerMapa_Clicked (totals, sequencing,
 * saving, maps). All steps share escola_Alunos_lista, the moving position in
 * strLatitude/strLongituide, and the eligibility lists aluno_escola_rota and
 * escola_sequencia_numalunos.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using VelnoZa.Models;
using VelnoZa.Service;
using Xamarin.Forms;
using WebApiAplication.Models;
using System.ComponentModel;
using Xamarin.Forms.GoogleMaps;
using VelnoZa.Views;
using VelnoZa.Telas;
using VelnoZa.Services;
using System.Globalization;

namespace VelnoZa.ViewModels
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class RotasAutomatizadas : TabbedPage, INotifyPropertyChanged
    {
         /// <summary>
         /// Data-service objects created in the constructor; the route, student, school, region and
         /// distance reads and writes on this page go through them, so they must exist before the
         /// loaders are started.
         /// </summary>
         DadosRota_Automatica_Dados dadosrota_automatica_dados;
        DadosVeiculo dadosveiculo;
        DadosCondutor dadoscondutor;
        DadosRota dadosrota;
        DadosTransportado dadostransportado;
        DadosTransportadoRota dadostransportadorota;
        DadosInstituicao dadosinstituicao;
        DadosTurno dadosturno;
        DadosRegiao dadosregiao;
        /// <summary>
        /// Server date and time, refreshed in BtnNovaRota_Clicked; the year of DATA_ATUAL is
        /// compared with a stored route's ANO to decide whether the yearly generation counter
        /// continues or restarts at 1.
        /// </summary>
        DatHoraBD datahorabd;
        DadosAdministrador dadosAdministrador;
        /// <summary>
        /// Holds the last directions response; the sequencing methods overwrite it for each
        /// candidate and read only routes[0].legs[0] (steps, distance.value, duration.value).
        /// </summary>
        VelnoZa.Models.TempoDistanciaPontosParada.RootObject lstdistanciapontosparadaLegs;
        DadosTempoDistanciaPontosParada dadosdistanciapontosparada;
        Xamarin.Forms.GoogleMaps.Geocoder geoCoder;
        Administrador lstdadosadministrador;
        bool blnAlterar = false;
        string _textoerro;
        /// <summary>
        /// Shared by the loaders called from the constructor, so the connection alert appears at
        /// most once even though those loaders run at the same time.
        /// </summary>
        bool bolMensApresentada = false;
        List<VelnoZa.Models.Turno> turno;
        List<RotaCL> rotacl;
        /// <summary>
        /// Last stored route found by description; BtnNovaRota_Clicked,
        /// CompararAlunosEscolasGravadas and Gravar_Cabecalho_Alunos_Escolas_Rota all overwrite it,
        /// so its value depends on which of them ran last.
        /// </summary>
        RotaCL descricaorota;
        List<VeiculoCL> veiculocl;
        List<CondutorCL> condutorcl;
        CondutorCL condutorConsulta;
        List<Transportado> transportado;
        List<TransportadoRota> transportadorota;
        List<Regiao> regiao;
        List<WebApiAplication.Models.Rota_Automatica_Dados> rotaautomatica;
        TransportadoRota registrotransportadorota;
        List<InstituicaoCL> instituicao;
       InstituicaoCL instituicaoCodigo;
        public ObservableCollection<TransportadoInstituicao> lsttransportadoinstituicao { get; }
        /// <summary>
        /// Id of the stored route whose stops are being written in
        /// Gravar_Cabecalho_Alunos_Escolas_Rota; it is set from each route header row, and for a
        /// newly inserted route it is obtained by reading that route back by description.
        /// </summary>
        int intCodigoRota = 0;
        /// <summary>
        /// Next stop number for a stored route, computed by ConsultarTransportadosNaRota as two
        /// above the last even number it counted; LimparDados resets it to 0.
        /// </summary>
        int intpRroximaSequencia = 0;
        /// <summary>
        /// Per-route counters used by LstTransportadoRota_ItemSelected: each tap on a header or
        /// school row of route N increments counter N and writes the new value into that row's
        /// ID_TRANSPORTADO. Reloading the list does not reset them.
        /// </summary>
        int intSequencia_rota1 = 0;
        int intSequencia_rota2 = 0;
        int intSequencia_rota3 = 0;
        int intSequencia = 0;
        int intcodveiculo = 0;
        int intcodcondutor = 0;
        int intdiasemana = 0;
        int intturno = 0;
        int intregiao = 0;
        string strDiaSemana = String.Empty;
        /// <summary>
        /// Upper bound for LblPosicao in OnImageButtonSomar; OnTapAjustar sets it to the row count
        /// of escola_Alunos_lista.
        /// </summary>
        int intMaximo = 0;
        ObservableCollection<DiaSemana> _diassemana;
        /// <summary>
        /// Text of the label tapped in OnTapAjustar; AjustarNumeracaoLista finds the row to move by
        /// comparing ID_TRANSPORTADO with it.
        /// </summary>
        string lbl_list_clicado = String.Empty;
        /// <summary>
        /// School blocks of the route being sequenced: the index of the school row, the school id
        /// and the number of student rows below it. GerarTotalizadorEscolaSequenciaAlunos rebuilds
        /// the list before each route, and HabilitarEscolaDesembarque reads it.
        /// </summary>
        List<Escola_Sequencia_NumAlunos> escola_sequencia_numalunos;
        /// <summary>
        /// Students whose school stop has already been placed, filled by Gerar_Aluno_Escola_Rota;
        /// in routes 2 and 3 a student of a flag-1 block becomes eligible only once listed here.
        /// Only CarregarAlunosEscolas clears it, so entries made while route 2 runs are still
        /// present when route 3 runs.
        /// </summary>
        List<Aluno_Escola_Rota> aluno_escola_rota;
        /// <summary>
        /// The flat list shown in LstTransportadoRota, with four kinds of row. Route headers and
        /// empty separators come first in kind; then school rows (ID_INSTITUICAO above 0, empty
        /// ID_TRANSPORTADO) and student rows (non-empty ID_TRANSPORTADO). Sequencing writes
        /// SEQUENCIA and SEQUENCIA_PAR_ROTA straight into these rows by index.
        /// </summary>
        ObservableCollection<Rota_Automatica_Dados> escola_Alunos_lista = new ObservableCollection<Rota_Automatica_Dados>() { };
        /// <summary>
        /// Copies of rows numbered by LstTransportadoRota_ItemSelected, appended in tap order; this
        /// page only appends to it.
        /// </summary>
        public List<WebApiAplication.Models.Rota_Automatica_Dados> escola_alunos_parametro = new List<WebApiAplication.Models.Rota_Automatica_Dados> { };
        int intIdUsuario;
        InternetDisponivel internetAcesso;
        /// <summary>
        /// Set by the two address-finder taps before the modal page opens; OnAppearing copies the
        /// chosen address into txtResidencia only when it is true.
        /// </summary>
        bool blnOrigem;
        /// <summary>
        /// Creates the services and lists, then starts the loaders. ConsultarVeiculos and the
        /// others are async void and not awaited, so the constructor returns before the server
        /// answers and each picker fills in whenever its own call completes.
        /// </summary>
        public RotasAutomatizadas(int _id_usuario_administrador)
        {
            InitializeComponent();
            geoCoder = new Xamarin.Forms.GoogleMaps.Geocoder();
            datahorabd = new DatHoraBD();
            dadosAdministrador = new DadosAdministrador();
            imgeEnderecoOri.Source = ImageSource.FromFile("ImgCep_tap.png");
            dadosdistanciapontosparada = new DadosTempoDistanciaPontosParada();
            escola_Alunos_lista = new ObservableCollection<Rota_Automatica_Dados>();
            escola_alunos_parametro = new List<WebApiAplication.Models.Rota_Automatica_Dados>();
            escola_sequencia_numalunos = new List<Escola_Sequencia_NumAlunos>();
            aluno_escola_rota = new List<Aluno_Escola_Rota>();
            lsttransportadoinstituicao = new ObservableCollection<TransportadoInstituicao>();
            // The selected weekday's Id becomes intdiasemana; MontarNome maps Ids 1 to 6 to the
            // weekday text in route names.
            _diassemana = DiaSemanaService.GetDiasSemana();
            lstDiaSemana.ItemsSource = _diassemana;
            intIdUsuario = _id_usuario_administrador;
            dadosveiculo = new DadosVeiculo();
            dadoscondutor = new DadosCondutor();
            dadosrota = new DadosRota();
            dadostransportado = new DadosTransportado();
            dadostransportadorota = new DadosTransportadoRota();
            dadosinstituicao = new DadosInstituicao();
            dadosturno = new DadosTurno();
            dadosregiao = new DadosRegiao();
            dadosrota_automatica_dados = new DadosRota_Automatica_Dados();

            ConsultarVeiculos(intIdUsuario);
            ConsultarCondutores(intIdUsuario);
            ConsultarRotas(intIdUsuario);
            ConsultarTransportados(intIdUsuario);
            ConsultarRegioes();
            internetAcesso = new InternetDisponivel();
            // Setting the pickers to -1 raises their change handlers, which ignore a negative
            // index.
            LimparDados();
            // BtnVerMapa_Clicked later appends the three map tabs after the tabs left here, and
            // when it finds five children it removes the three starting at index 2.
            if (this.Children.Count > 2)
            {
                this.Children.RemoveAt(1);
            }
            string strlista = String.Empty;
            // All routes start flagged; CompararAlunosEscolasGravadas recomputes the flags after
            // every load.
            blnGeraRota1 = true; blnGeraRota2 = true; blnGeraRota3 = true;
            strlista = "As três rotas diárias automáticas somente poderão ser geradas GRATUÍTAMENTE DUAS vezes a cada ano. Confira os dados antes de gerar.\n";
            strlista = strlista + "\nMesmo que aluno não tenha contrato de ida ou de retorno ele e sua respectiva escola serão apresentados na rota para possibilitar embarque não programado.\n";
            // The alert is started but not awaited, so construction continues; it states the
            // twice-a-year limit that BtnNovaRota_Clicked enforces through GERADO_ANO.
            DisplayAlert("Roteiro Automatizado Google", strlista, "Continuar").ConfigureAwait(false);
        }
        /// <summary>
        /// Returning true consumes the hardware back button, so the page cannot be left that way.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        private void txDescricao_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 40)
                {

                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Each picker handler keeps the id of the selected item in a field. A -1 index, as set by
        /// LimparDados, skips the cast and leaves the previous id in place.
        /// </summary>
        private void lstVeiculo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstVeiculo.SelectedIndex >= 0)
            {
                var g = lstVeiculo.SelectedItem as VeiculoCL;
                intcodveiculo = g.ID_VEICULO;
            }
        }
        /// <summary>
        /// intregiao is sent to GetDados_Rota_Automatica_Async in CarregarAlunosEscolas; MontarNome
        /// reads the region text from the picker itself.
        /// </summary>
        private void lstRegiao_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstRegiao.SelectedIndex >= 0)
            {
                var g = lstRegiao.SelectedItem as VelnoZa.Models.Regiao;
                intregiao = g.ID_REGIAO;
            }
        }
        private void lstCondutor_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstCondutor.SelectedIndex >= 0)
            {
                var g = lstCondutor.SelectedItem as CondutorCL;
                intcodcondutor = g.ID_CONDUTOR;
            }
        }
        /// <summary>
        /// intdiasemana is the weekday sent to the server and stored on each saved route as
        /// ID_DIA_SEMANA.
        /// </summary>
        private void lstDiaSemana_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstDiaSemana.SelectedIndex >= 0)
            {
                var g = lstDiaSemana.SelectedItem as DiaSemana;
                intdiasemana = g.Id;
            }
        }
        /// <summary>
        /// The position cannot go below 1.
        /// </summary>
        private void OnImageButtonSubtrair(object sender, EventArgs e)
        {
            if (Convert.ToInt32(LblPosicao.Text) > 1)
            {
                LblPosicao.Text = Convert.ToString(Convert.ToInt32(LblPosicao.Text) - 1);
            }
        }
        /// <summary>
        /// The position can grow up to intMaximo, the row count set by OnTapAjustar.
        /// </summary>
        private void OnImageButtonSomar(object sender, EventArgs e)
        {
            if (intMaximo > Convert.ToInt32(LblPosicao.Text))
            {
                LblPosicao.Text = Convert.ToString(Convert.ToInt32(LblPosicao.Text) + 1);
            }
        }
        /// <summary>
        /// Closes the reposition panel without renumbering.
        /// </summary>
        private void BtnRetornar_Clicked(object sender, EventArgs e)
        {
            stkAjustar.IsVisible = false;
        }
        /// <summary>
        /// Closes the panel and renumbers with the position now shown in LblPosicao.
        /// </summary>
        private void OnButtonProcessar(object sender, EventArgs e)
        {
            stkAjustar.IsVisible = false;
            AjustarNumeracaoLista();
        }
        /// <summary>
        /// Runs generation for the flagged routes in a fixed order: route 1, then 2, then 3, each
        /// first rebuilding escola_sequencia_numalunos and then sequencing. The results are then
        /// saved and three map tabs are added. The sequencing methods index escola_Alunos_lista
        /// with positions taken in the list they receive, so each gets a leading part of it (== 1,
        /// &lt;= 2, &lt;= 3).
        /// </summary>
        private async void BtnVerMapa_Clicked(object sender, EventArgs e)
        {
            string msg = String.Empty;

            msg = msg + "Caso detecte a falta alguma escola, aluno ou tenha dúvida sobre o contrato, responda NÃO, acesse a opção do menu (Transportado)  \n";
            msg = msg + "e verifique: \nO aluno está atrelado à escola correta ?\nPertence a região escolhida ? \nAgenda do contrato está marcada corretamente ?.\n";

            await DisplayAlert("ATENÇÃO", msg, "Continuar");
            var resp = await DisplayAlert("GERAÇÃO AUTOMÁTICA ÚNICA", "Confirma a geração das rotas ?", "Sim", "Não");
            if (resp == false) return;
            // This method re-enables the button on no path; it becomes enabled again only through
            // a new load in CarregarAlunosEscolas.
            BtnVerMapa.IsEnabled = false;
            try
            {
                // Route 1 sees only its own rows, and index 0 of that list is the route 1 header,
                // the same row as index 0 of escola_Alunos_lista.
                if (blnGeraRota1)
                {
                    await GerarTotalizadorEscolaSequenciaAlunos(escola_Alunos_lista.Where(P => P.NUMERO_ROTA == 1).ToList(), 1);
                    await GerarSequenciaAlunosEscola_Rota1(escola_Alunos_lista.Where(P => P.NUMERO_ROTA == 1).ToList(), 1);
                }
                if (blnGeraRota2)
                {
                    // Route 2 receives the rows of routes 1 and 2 so its indexes match
                    // escola_Alunos_lista; route 1 rows are skipped inside by NUMERO_ROTA but
                    // still counted in the index.
                    await GerarTotalizadorEscolaSequenciaAlunos(escola_Alunos_lista.Where(P => P.NUMERO_ROTA <= 2).ToList(), 2);
                    await GerarSequenciaAlunosEscola_Rota2(escola_Alunos_lista.Where(P => P.NUMERO_ROTA <= 2).ToList(), 2);
                }
                // Route 3 sequencing receives every row, so its indexes are those of
                // escola_Alunos_lista directly.
                if (blnGeraRota3)
                {
                    await GerarTotalizadorEscolaSequenciaAlunos(escola_Alunos_lista.Where(P => P.NUMERO_ROTA <= 2).ToList(), 3);
                    await GerarSequenciaAlunosEscola_Rota3(escola_Alunos_lista.Where(P => P.NUMERO_ROTA <= 3).ToList(), 3);
                }
            }
            catch
            {
                // A sequencing method rethrows after hiding its gauge, and the exception ends
                // here. Nothing has been saved yet, but SEQUENCIA values already written stay in
                // the rows.
                await DisplayAlert("Atenção", "Falha ao gerar a rota, tente novamente.", "OK");
                return;
            }
            // Saving walks every row of all routes. Which routes are written depends on the
            // blnGeraRota flags and on whether a route with the same description already exists.
            var retorno = await Gravar_Cabecalho_Alunos_Escolas_Rota(escola_Alunos_lista.ToList());
            if (retorno == false)
            {
                await DisplayAlert("Atenção", "Falha ao gravar as rotas, tente novamente.", "OK");
                return;
            }
           
            // Five children means the map tabs of an earlier run are still present; removing index
            // 2 three times drops all three, because each removal shifts the next tab down to
            // index 2.
            if (this.Children.Count == 5)
            {
                this.Children.RemoveAt(2);
                this.Children.RemoveAt(2);
                this.Children.RemoveAt(2);
            }
            // Each map tab gets only the rows of its route with a positive SEQUENCIA (a null
            // SEQUENCIA converts to 0) plus the fixed start coordinates. Selecting the newest tab
            // inside the loop leaves the route 3 map selected at the end.
            for (int seqnumrota = 1; seqnumrota <= 3; seqnumrota++)
            {
                this.Children.Add(new MapaRotaAutomatica(escola_Alunos_lista.Where(P => P.NUMERO_ROTA == seqnumrota && Convert.ToInt32(P.SEQUENCIA) > 0).ToList(), strLatitude_gps, strLongituide_gps, seqnumrota));
                base.SelectedItem = base.Children[this.Children.Count() - 1];
            }
        }
        /// <summary>
        /// Walks the rows in list order and keeps state across them. A route header row decides
        /// whether the rows after it are written and under which route id. Every school or student
        /// row that follows uses that decision until the next header. Returns false on any
        /// exception.
        /// </summary>
        private async Task<bool> Gravar_Cabecalho_Alunos_Escolas_Rota(List<Rota_Automatica_Dados> lista_aluno_escola_codigoRota)
        {
            String str_descicao_rota = string.Empty;
            int intvezescriada = 0;
            bool blnupdate = false;
            bool blnProcessa = false;
            try
            {
                foreach (var rotaTransportados in lista_aluno_escola_codigoRota)
                {
                    // Separator rows have an empty NOME_ALUNO and school rows a non-zero
                    // ID_INSTITUICAO, so only route headers enter here; the header text is the
                    // name built by MontarNome and serves as the lookup key of the stored route.
                    if (rotaTransportados.ID_INSTITUICAO == 0 && rotaTransportados.ID_TRANSPORTADO == "" && rotaTransportados.NOME_ALUNO != "")
                    {
                        str_descicao_rota = rotaTransportados.NOME_ALUNO.Trim();
                        // Reset per header so a route not selected for rewriting does not inherit
                        // the decision or count of the route before it.
                        intvezescriada = 0; blnupdate = false; blnProcessa = false;
                        descricaorota = await dadosrota.GetRotarDescricaoAsync(str_descicao_rota.Trim(), intIdUsuario);
                        // An existing route is rewritten only if the header's route number has its
                        // blnGeraRota flag set. GERADO_ANO counts generations in the current
                        // server year. A route stored this year with GERADO_ANO 1 gets 2. A route
                        // last generated in an earlier year restarts at 1.
                        if (descricaorota != null)
                        {
                            blnupdate = true;
                            intCodigoRota = descricaorota.ID_ROTA;
                            if (blnGeraRota1)
                            {
                                if (rotaTransportados.NUMERO_ROTA == 1)
                                {
                                    blnProcessa = true;
                                    if (descricaorota.ANO == DateTime.Parse(datahorabd.DATA_ATUAL).Year)
                                    {
                                        intvezescriada = descricaorota.GERADO_ANO + 1;
                                    }
                                    else
                                    {
                                        intvezescriada = 1;
                                    }
                                }
                            }
                            if (blnGeraRota2)
                            {
                                if (rotaTransportados.NUMERO_ROTA == 2)
                                {
                                    blnProcessa = true;
                                    if (descricaorota.ANO == DateTime.Parse(datahorabd.DATA_ATUAL).Year)
                                    {
                                        intvezescriada = descricaorota.GERADO_ANO + 1;
                                    }
                                    else
                                    {
                                        intvezescriada = 1;
                                    }
                                }
                            }
                            if (blnGeraRota3)
                            {
                                if (rotaTransportados.NUMERO_ROTA == 3)
                                {
                                    blnProcessa = true;
                                    if (descricaorota.ANO == DateTime.Parse(datahorabd.DATA_ATUAL).Year)
                                    {
                                        intvezescriada = descricaorota.GERADO_ANO + 1;
                                    }
                                    else
                                    {
                                        intvezescriada = 1;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A route not stored yet is always written, with intvezescriada left
                            // at 0.
                            blnProcessa = true;
                        }
                        if (blnProcessa == true)
                        {
                            // IN_AUTOMATICA 1 marks the route as generated here; ANO is the server
                            // year that later limit checks compare against.
                            var novoRotaCL = new RotaCL
                            {
                                ID_ROTA = intCodigoRota,
                                ID_DIA_SEMANA = intdiasemana,
                                TX_ROTA = str_descicao_rota,
                                ID_VEICULO = intcodveiculo,
                                ID_CONDUTOR = intcodcondutor,
                                ID_USUARIO_ADMINISTRADOR = intIdUsuario,
                                IN_AUTOMATICA = 1,
                                GERADO_ANO = intvezescriada,
                                ANO = DateTime.Parse(datahorabd.DATA_ATUAL).Year
                            };
                            // For an existing route the old stop links are deleted after the
                            // update, so the rows below replace them instead of adding to them.
                            if (blnupdate == true)
                            {
                                await dadosrota.UpdateRotaAsync(novoRotaCL);
                                await dadostransportadorota.DeletarTransportadoCodigoRotaoAsync(descricaorota.ID_ROTA);
                            }
                            else
                            {
                                // The new route's id is obtained by reading the route back by its
                                // description right after the insert.
                                await dadosrota.AddRotaAsync(novoRotaCL);
                                descricaorota = await dadosrota.GetRotarDescricaoAsync(str_descicao_rota.Trim(), intIdUsuario);
                                if (descricaorota != null)
                                {
                                    intCodigoRota = descricaorota.ID_ROTA;
                                }
                            }
                        }
                    }
                    else
                    {
                        // blnProcessa still holds the decision of the last header, so rows of a
                        // route that was not selected are not written.
                        if (blnProcessa == true)
                        {
                            // Only school and student rows with a SEQUENCIA become stops. The
                            // stored SEQUENCIA is the even SEQUENCIA_PAR_ROTA value (2, 4, 6 …),
                            // and a school stop stores ID_TRANSPORTADO 0.
                            if ((rotaTransportados.ID_INSTITUICAO > 0 || rotaTransportados.ID_TRANSPORTADO != "") && rotaTransportados.SEQUENCIA != null)
                            {
                                var novoTransportadoRota = new TransportadoRota
                                {
                                    ID_ROTA = intCodigoRota,
                                    ID_TRANSPORTADO = rotaTransportados.ID_TRANSPORTADO == ""? 0:Convert.ToInt32(rotaTransportados.ID_TRANSPORTADO),
                                    SEQUENCIA = Convert.ToInt32(rotaTransportados.SEQUENCIA_PAR_ROTA),
                                    ID_INSTITUICAO = Convert.ToInt32(rotaTransportados.ID_INSTITUICAO),
                                    ORDEM_EMBARQUE = 0

                                };
                                await dadostransportadorota.AddTransportadoRotaAsync(novoTransportadoRota);
                            }
                            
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
        /// Registers in aluno_escola_rota the students listed under a school's row of a route,
        /// starting only at a row of that school with ROTA2_REF_ROTA1 1. Returns true when the
        /// school was already registered for that route or at least one student was added.
        /// Otherwise, or on an exception, it returns false.
        /// </summary>
        public async Task<bool> Gerar_Aluno_Escola_Rota(int _id_escola, List<Rota_Automatica_Dados> lista_aluno_escola_codigoRota, int _id_rota)
        {
            bool blnFound = false;
            bool bln_iniciocarga = false;
            try
            {
                // The lambda contains no await, so Task.Run just moves the scan off the calling
                // thread.
                await Task.Run(async () =>
                {
                    // A school already registered for this route is not scanned again, so the
                    // repeated calls after each placed stop add no duplicates.
                    if (aluno_escola_rota.Count > 0)
                    {
                        var int_idescola = aluno_escola_rota.Find(a => a.ID_INSTITUICAO == _id_escola && a.ID_ROTA == _id_rota);
                        if (int_idescola != null)
                        {
                            blnFound = true;
                        }
                    }
                    if (blnFound == false)
                    {
                        foreach (var rotaTransportados in lista_aluno_escola_codigoRota)
                        {
                            // This test comes before the school match, so the school's own row is
                            // not added; from the following row on, each row with a student id is
                            // added.
                            if (bln_iniciocarga)
                            {
                                if (rotaTransportados.ID_TRANSPORTADO != "")
                                {
                                    aluno_escola_rota.Add(new Aluno_Escola_Rota
                                    {
                                        ID_INSTITUICAO = _id_escola,
                                        ID_ROTA = _id_rota,
                                        ID_ALUNO = Convert.ToInt32(rotaTransportados.ID_TRANSPORTADO)
                                    });
                                    blnFound = true;
                                }
                            }
                            // Example: rows [School 7 with flag 1, student 21, student 22,
                            // separator, School 9]. The match at School 7 starts the load and
                            // students 21 and 22 are added. The separator (institution 0) is
                            // passed over, and School 9 ends the scan.
                            if (Convert.ToUInt32(rotaTransportados.ID_INSTITUICAO) == _id_escola && rotaTransportados.NUMERO_ROTA == _id_rota && rotaTransportados.ROTA2_REF_ROTA1 == 1)
                            {
                                bln_iniciocarga = true;
                            }
                            else
                            {
                                if (Convert.ToUInt32(rotaTransportados.ID_INSTITUICAO) != 0 && bln_iniciocarga == true)
                                {
                                    break;
                                }
                            }
                        }
                    }

                });
                return blnFound;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Splits the rows into school blocks and records, for each block, the index of the school
        /// row and how many student rows follow it before the next school row. Example: [0 header,
        /// 1 School 7, 2 student, 3 student, 4 separator, 5 School 9, 6 student] gives {7,
        /// SEQUENCIA 1, 2 students} at index 5, then {9, SEQUENCIA 5, 1 student} after the loop.
        /// Exceptions are swallowed.
        /// </summary>
        private async Task GerarTotalizadorEscolaSequenciaAlunos(List<Rota_Automatica_Dados> lista_aluno_escola_codigoRota, int _num_rota)
        {
            int id_escola = 0;
            int index_Lista = -1; int numAunos = 0;
            int idx_escola = 0;
            try
            {
                await Task.Run((Action)(() =>
               {
                   // Cleared on each call, so only the blocks of the route currently being
                   // sequenced are kept.
                   escola_sequencia_numalunos.Clear();

                   foreach (var rotaTransportados in lista_aluno_escola_codigoRota)
                   {
                       index_Lista++;
                       if (rotaTransportados.ID_INSTITUICAO > 0)
                       {
                           // idx_escola 0 means no school seen yet; this works because index 0
                           // holds the route 1 header, not a school row.
                           if (idx_escola == 0)
                           {
                               id_escola = rotaTransportados.ID_INSTITUICAO;
                               idx_escola = index_Lista;
                           }
                       }
                       // Headers and separators have an empty ID_TRANSPORTADO, so only student
                       // rows raise the count.
                       if (rotaTransportados.ID_TRANSPORTADO != String.Empty)
                       {
                           numAunos++;
                       }
                       // Every later school row closes the block before it, also when it is the same school again (route 2 lists a school once per turn).
                       if (id_escola > 0 && idx_escola != index_Lista && rotaTransportados.ID_INSTITUICAO > 0)
                       {
                           escola_sequencia_numalunos.Add(new Escola_Sequencia_NumAlunos
                           {
                               ID_INSTITUICAO = id_escola,
                               SEQUENCIA = idx_escola,
                               ID_ROTA = _num_rota,
                               TOTAL_ALUNOS = numAunos
                           });
                           id_escola = rotaTransportados.ID_INSTITUICAO;
                           numAunos = 0;
                           idx_escola = index_Lista;
                       }
                   }
                   // The last block is closed here only when it has at least one student.
                   if (numAunos > 0)
                   {
                       escola_sequencia_numalunos.Add(new Escola_Sequencia_NumAlunos
                       {
                           ID_INSTITUICAO = id_escola,
                           SEQUENCIA = idx_escola,
                           TOTAL_ALUNOS = numAunos
                       });
                   }
               }));
            }
            catch
            {

            }
        }
        /// <summary>
        /// Orders route 1 greedily. Each pass measures the leg from the current position to every
        /// eligible pending row, keeps the shortest, numbers it and moves the current position
        /// there. Pending student rows are eligible at once. A school row becomes eligible only
        /// when HabilitarEscolaDesembarque reports all of its students placed, so each school
        /// follows its students.
        /// </summary>
        private async Task GerarSequenciaAlunosEscola_Rota1(List<Rota_Automatica_Dados> lista_aluno_escola_codigoRota, int _numero_rota)
        {
            int intSequenciaMenorDistancia = 0;
            double dblDistanciaMenorKm = 0;
            double dblMinutosDistanciaMenor = 0;
            double dblMinutosAcumulados = 0;
            double dblDistanciaAcumulada = 0;
            int intSequencialLopp = -1;
            int intSequenciaRota = 0;
            int intSequenciaGravacao = 0;
            int intIdx = -1;
            bool blnProcessarLoop = true;
            bool blnEscolaForaRota = false;
            bool bln_escola_rota1_habilitar = false; bool bln_aluno_rota1_habilitado = false;
            bool bln_escola_ref1 = false;
            bool blnDesembarque = false; int id_escola = 0;
            int id_aluno = 0;
            // The gauge stays visible for the run; the catch below hides it before rethrowing to
            // BtnVerMapa_Clicked.
            stkGauge.IsVisible = true;
            try
            {
                intSequenciaMenorDistancia = 0;
                blnEscolaForaRota = false;
                intIdx = -1;
                // slider.Maximum is the number of passes expected, at least 1 because the Slider
                // refuses a Maximum not above its Minimum (0) and a route may have no stops. The
                // loop keeps running while fewer stops than this have been sequenced.
                slider.Maximum = Math.Max(1d, Convert.ToUInt16(lista_aluno_escola_codigoRota.Where(P => P.LATITUDE_ENDERECO != null || P.LATITUDE_ENDERECO_TRANSPORTE != null && P.NUMERO_ROTA == 1).Count()));
                while (blnProcessarLoop == true)
                {
                    blnProcessarLoop = false;
                    intIdx = -1;
                    intSequenciaMenorDistancia = 0;
                    dblDistanciaMenorKm = 0;
                    foreach (var rotaTransportados in lista_aluno_escola_codigoRota)
                    {
                        bln_aluno_rota1_habilitado = false; bln_escola_rota1_habilitar = false;
                        intIdx++;
                        if (rotaTransportados.NUMERO_ROTA == 1)
                        {
                            // A null SEQUENCIA converts to 0, so rows never numbered count as
                            // pending, and rows without transport coordinates (headers,
                            // separators) are skipped. School rows carry their address in
                            // LATITUDE_ENDERECO_TRANSPORTE as well, set when the list is built.
                            if (Convert.ToUInt16(rotaTransportados.SEQUENCIA) == 0 && rotaTransportados.LATITUDE_ENDERECO_TRANSPORTE != null)
                            {
                                if (rotaTransportados.ROTA2_REF_ROTA1 == 0)
                                {
                                    if (rotaTransportados.ID_INSTITUICAO > 0)
                                    {
                                        // intIdx is this row's index in the list, the same key
                                        // GerarTotalizadorEscolaSequenciaAlunos stored as
                                        // SEQUENCIA for the school's block.
                                        if (await HabilitarEscolaDesembarque(rotaTransportados.ID_INSTITUICAO, intIdx, lista_aluno_escola_codigoRota))
                                        {
                                            bln_escola_rota1_habilitar = true;
                                            blnProcessarLoop = false;
                                        }
                                        else
                                        {
                                            bln_escola_rota1_habilitar = false;
                                            blnProcessarLoop = true;
                                        }
                                    }
                                    if (rotaTransportados.ID_TRANSPORTADO != "")
                                    {
                                        bln_aluno_rota1_habilitado = true;
                                    }
                                }
                                if (bln_aluno_rota1_habilitado == true | bln_escola_rota1_habilitar == true)
                                {
                                    // The leg is measured from strLatitude/strLongituide, which
                                    // starts at the geocoded address and then follows each chosen
                                    // stop.
                                    lstdistanciapontosparadaLegs = await dadosdistanciapontosparada.GetTempoDistanciaPontosParadaLegsAsync(Convert.ToDouble(strLatitude), Convert.ToDouble(strLongituide), Convert.ToDouble(rotaTransportados.LATITUDE_ENDERECO_TRANSPORTE), Convert.ToDouble(rotaTransportados.LONGITUDE_ENDERECO_TRANSPORTE));
                                    // Only the first route and leg are read; a response without
                                    // routes throws and leaves through the catch below, and a leg
                                    // with no steps is not a candidate.
                                    if (lstdistanciapontosparadaLegs.routes[0].legs[0].steps.Count > 0)
                                    {
                                        // A best distance of 0 means nothing chosen yet in this
                                        // pass, and ties go to the later row because of <=.
                                        // Example: distances 800, 500 and 500 choose the third
                                        // row.
                                        if (lstdistanciapontosparadaLegs.routes[0].legs[0].distance.value <= dblDistanciaMenorKm || dblDistanciaMenorKm == 0)
                                        {
                                            dblDistanciaMenorKm = lstdistanciapontosparadaLegs.routes[0].legs[0].distance.value;
                                            dblMinutosDistanciaMenor = lstdistanciapontosparadaLegs.routes[0].legs[0].duration.value;
                                            intSequenciaMenorDistancia = intIdx;
                                            id_escola = rotaTransportados.ID_INSTITUICAO;
                                            if (rotaTransportados.ID_TRANSPORTADO != "")
                                            {
                                                id_aluno = Convert.ToInt32(rotaTransportados.ID_TRANSPORTADO);
                                            }
                                            else
                                            {
                                                id_aluno = 0;
                                            }
                                        }
                                        else
                                        {
                                            blnProcessarLoop = true;
                                        }

                                    }
                                }
                            }

                        }
                    }
                    // The route 1 header at index 0 is never a candidate, so 0 doubles as nothing
                    // chosen. The chosen row gets the next number in SEQUENCIA (1, 2, 3 …) and
                    // twice that in SEQUENCIA_PAR_ROTA (2, 4, 6 …), the value later saved as the
                    // stop order.
                    if (intSequenciaMenorDistancia > 0)
                    {
                        dblDistanciaAcumulada = dblDistanciaAcumulada + dblDistanciaMenorKm;
                        dblMinutosAcumulados = dblMinutosAcumulados + dblMinutosDistanciaMenor;
                        dblDistanciaMenorKm = 0;
                        intSequenciaRota++;
                        escola_Alunos_lista[intSequenciaMenorDistancia].SEQUENCIA = Convert.ToString(intSequenciaRota);
                        intSequenciaGravacao = intSequenciaGravacao + 2;
                        escola_Alunos_lista[intSequenciaMenorDistancia].SEQUENCIA_PAR_ROTA = intSequenciaGravacao;
                        // The chosen stop becomes the origin of the next pass.
                        strLatitude = escola_Alunos_lista[intSequenciaMenorDistancia].LATITUDE_ENDERECO_TRANSPORTE;
                        strLongituide = escola_Alunos_lista[intSequenciaMenorDistancia].LONGITUDE_ENDERECO_TRANSPORTE;
                        slider.Value = Convert.ToDouble(intSequenciaRota);
                    }
                    // Forces another pass while fewer stops than slider.Maximum have been
                    // sequenced. A pass with no candidate ends the loop, since the next pass
                    // would find the same rows.
                    if (slider.Maximum > intSequenciaRota)
                    {
                        if (blnProcessarLoop == false)
                        {
                            blnProcessarLoop = true;
                        }
                    }
                    if (intSequenciaMenorDistancia == 0)
                    {
                        blnProcessarLoop = false;
                    }
                }
                // ItemsSource is cleared first so the ListView rebinds and shows the numbers
                // written into the existing row objects.
                LstTransportadoRota.ItemsSource = null;
                LstTransportadoRota.ItemsSource = escola_Alunos_lista;
                stkGauge.IsVisible = false;
            }
            catch
            {
                stkGauge.IsVisible = false;
                throw;
            }
        }
        /// <summary>
        /// Orders route 2, whose rows form two blocks: the turn 1 rows again with ROTA2_REF_ROTA1
        /// 1, then the turn 2 rows with flag 0. It first places the flag-1 school nearest to the
        /// fixed start and registers its students. It then runs passes like
        /// GerarSequenciaAlunosEscola_Rota1, with eligibility rules that differ per block.
        /// </summary>
        private async Task GerarSequenciaAlunosEscola_Rota2(List<Rota_Automatica_Dados> lista_aluno_escola_codigoRota, int _numero_rota)
        {
            int intSequenciaMenorDistancia = 0;
            double dblDistanciaMenorKm = 0;
            double dblMinutosDistanciaMenor = 0;
            double dblMinutosAcumulados = 0;
            double dblDistanciaAcumulada = 0;
            int intSequencialLopp = -1;
            int intSequenciaRota = 0;
            int intSequenciaGravacao = 0;
            int intIdx = -1;
            bool blnProcessarLoop = true;
            bool blnEscolaForaRota = false;
            bool bln_escola_rota2_habilitar = false; bool bln_aluno_rota2_habilitado = false;
            bool bln_escola_ref1 = false; bool blnDesembarque = false; int id_escola = 0;
            int id_aluno = 0;
            stkGauge.IsVisible = true;
            try
            {
                intSequenciaMenorDistancia = 0;
                blnEscolaForaRota = false;
                intIdx = -1;
                slider.Maximum = Math.Max(1d, Convert.ToUInt16(lista_aluno_escola_codigoRota.Where(P => P.LATITUDE_ENDERECO != null || P.LATITUDE_ENDERECO_TRANSPORTE != null && P.NUMERO_ROTA == 2).Count()));
                // Seed pass. Route 1 rows are skipped but counted in intIdx. Only school rows of
                // the flag-1 block are measured, from the fixed start in strLatitude_gps. The
                // first flag-0 row of route 2 ends the scan. strLatitude follows every better
                // school, so afterwards it holds the nearest.
                foreach (var rotaTransportados in lista_aluno_escola_codigoRota)
                {
                    intIdx++;
                    if (rotaTransportados.NUMERO_ROTA == 2)
                    {
                        if (rotaTransportados.ROTA2_REF_ROTA1 == 1)
                        {
                            if (rotaTransportados.ID_INSTITUICAO > 0)
                            {
                                lstdistanciapontosparadaLegs = await dadosdistanciapontosparada.GetTempoDistanciaPontosParadaLegsAsync(Convert.ToDouble(strLatitude_gps), Convert.ToDouble(strLongituide_gps), Convert.ToDouble(rotaTransportados.LATITUDE_ENDERECO_TRANSPORTE), Convert.ToDouble(rotaTransportados.LONGITUDE_ENDERECO_TRANSPORTE));
                                if (lstdistanciapontosparadaLegs.routes[0].legs[0].steps.Count > 0)
                                {
                                    if (lstdistanciapontosparadaLegs.routes[0].legs[0].distance.value <= dblDistanciaMenorKm || dblDistanciaMenorKm == 0)
                                    {
                                        dblDistanciaMenorKm = lstdistanciapontosparadaLegs.routes[0].legs[0].distance.value;
                                        dblMinutosDistanciaMenor = lstdistanciapontosparadaLegs.routes[0].legs[0].duration.value;
                                        intSequenciaMenorDistancia = intIdx;
                                        strLatitude = rotaTransportados.LATITUDE_ENDERECO_TRANSPORTE;
                                        strLongituide = rotaTransportados.LONGITUDE_ENDERECO_TRANSPORTE;
                                        id_escola = rotaTransportados.ID_INSTITUICAO;
                                    }
                                }
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                // The nearest school becomes stop 1, and registering its students makes them
                // eligible in the passes below.
                if (intSequenciaMenorDistancia > 0)
                {
                    dblDistanciaAcumulada = dblDistanciaAcumulada + dblDistanciaMenorKm;
                    dblMinutosAcumulados = dblMinutosAcumulados + dblMinutosDistanciaMenor;
                    dblDistanciaMenorKm = 0;
                    intSequenciaRota++;
                    escola_Alunos_lista[intSequenciaMenorDistancia].SEQUENCIA = Convert.ToString(intSequenciaRota);
                    intSequenciaGravacao = intSequenciaGravacao + 2;
                    escola_Alunos_lista[intSequenciaMenorDistancia].SEQUENCIA_PAR_ROTA = intSequenciaGravacao;
                    await Gerar_Aluno_Escola_Rota(id_escola, lista_aluno_escola_codigoRota, 2);
                    slider.Value = Convert.ToDouble(intSequenciaRota);
                }
                while (blnProcessarLoop == true)
                {
                    blnProcessarLoop = false;
                    intIdx = -1;
                    intSequenciaMenorDistancia = 0;
                    dblDistanciaMenorKm = 0;
                    foreach (var rotaTransportados in lista_aluno_escola_codigoRota)
                    {
                        bln_aluno_rota2_habilitado = false; bln_escola_rota2_habilitar = false;
                        intIdx++;
                        if (rotaTransportados.NUMERO_ROTA == 2)
                        {
                            if (Convert.ToUInt16(rotaTransportados.SEQUENCIA) == 0 && rotaTransportados.LATITUDE_ENDERECO_TRANSPORTE != null)
                            {
                                // Flag-1 block: any pending row here sets bln_escola_ref1, which
                                // then stays true for the rest of the run. A student is eligible
                                // only once registered in aluno_escola_rota, which happens when
                                // their school is placed. A school row is eligible at once.
                                if (rotaTransportados.ROTA2_REF_ROTA1 == 1)
                                {
                                    bln_escola_ref1 = true;
                                    if (rotaTransportados.ID_TRANSPORTADO != "")
                                    {
                                        id_aluno = Convert.ToInt32(rotaTransportados.ID_TRANSPORTADO);
                                        // Matched by student id only, whichever school or route
                                        // registered it.
                                        var strencontrou = aluno_escola_rota.Find(a => a.ID_ALUNO == Convert.ToUInt32(rotaTransportados.ID_TRANSPORTADO));
                                        if (strencontrou != null)
                                        {
                                            bln_aluno_rota2_habilitado = true;
                                        }
                                        else
                                        {
                                            blnProcessarLoop = true;
                                        }
                                    }
                                    else
                                    {
                                        id_aluno = 0;
                                        if (Convert.ToUInt16(rotaTransportados.ID_INSTITUICAO) > 0)
                                        {
                                            bln_escola_rota2_habilitar = true;
                                        }
                                    }
                                }
                                // Flag-0 block: a school waits for all of its students, as in
                                // route 1.
                                if (rotaTransportados.ROTA2_REF_ROTA1 == 0)
                                {
                                    if (rotaTransportados.ID_INSTITUICAO > 0)
                                    {
                                        if (await HabilitarEscolaDesembarque(rotaTransportados.ID_INSTITUICAO, intIdx, lista_aluno_escola_codigoRota))
                                        {
                                            bln_escola_rota2_habilitar = true;
                                            blnProcessarLoop = false;
                                        }
                                        else
                                        {
                                            bln_escola_rota2_habilitar = false;
                                            blnProcessarLoop = true;
                                        }
                                    }
                                    if (rotaTransportados.ID_TRANSPORTADO != "")
                                    {
                                        if (rotaTransportados.ROTA2_REF_ROTA1 == 0 && rotaTransportados.NUMERO_ROTA == 2)
                                        {
                                            // A student of the flag-0 block is eligible at once
                                            // when no pending flag-1 student with coordinates
                                            // remains. Otherwise it waits until
                                            // Rota2EmbarqueIdaVerificarHorario reports that the
                                            // accumulated travel time has passed its cutoff.
                                            var strencontrou = lista_aluno_escola_codigoRota.Find(a => a.ROTA2_REF_ROTA1 == 1 && Convert.ToInt32(a.SEQUENCIA) == 0 && a.NUMERO_ROTA == 2 && a.LATITUDE_ENDERECO_TRANSPORTE != null && a.ID_TRANSPORTADO != "");
                                            if (strencontrou == null)
                                            {
                                                bln_aluno_rota2_habilitado = true;
                                            }
                                            else
                                            {
                                                // dblMinutosAcumulados is the sum of the duration
                                                // values of the legs chosen so far and is passed as
                                                // seconds.
                                                if (Rota2EmbarqueIdaVerificarHorario(dblMinutosAcumulados) == true)
                                                {
                                                    bln_aluno_rota2_habilitado = true;
                                                }
                                                else
                                                {
                                                    bln_aluno_rota2_habilitado = false;
                                                }
                                            }
                                        }
                                    }
                                }
                                if (bln_aluno_rota2_habilitado == true | bln_escola_rota2_habilitar == true)
                                {
                                    lstdistanciapontosparadaLegs = await dadosdistanciapontosparada.GetTempoDistanciaPontosParadaLegsAsync(Convert.ToDouble(strLatitude), Convert.ToDouble(strLongituide), Convert.ToDouble(rotaTransportados.LATITUDE_ENDERECO_TRANSPORTE), Convert.ToDouble(rotaTransportados.LONGITUDE_ENDERECO_TRANSPORTE));
                                    if (lstdistanciapontosparadaLegs.routes[0].legs[0].steps.Count > 0)
                                    {
                                        if (lstdistanciapontosparadaLegs.routes[0].legs[0].distance.value <= dblDistanciaMenorKm || dblDistanciaMenorKm == 0)
                                        {
                                            dblDistanciaMenorKm = lstdistanciapontosparadaLegs.routes[0].legs[0].distance.value;
                                            dblMinutosDistanciaMenor = lstdistanciapontosparadaLegs.routes[0].legs[0].duration.value;
                                            intSequenciaMenorDistancia = intIdx;
                                            id_escola = rotaTransportados.ID_INSTITUICAO;
                                            if (rotaTransportados.ID_TRANSPORTADO != "")
                                            {
                                                id_aluno = Convert.ToInt32(rotaTransportados.ID_TRANSPORTADO);
                                            }
                                            else
                                            {
                                                id_aluno = 0;
                                            }
                                        }
                                        else
                                        {
                                            blnProcessarLoop = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (intSequenciaMenorDistancia > 0)
                    {
                        dblDistanciaAcumulada = dblDistanciaAcumulada + dblDistanciaMenorKm;
                        dblMinutosAcumulados = dblMinutosAcumulados + dblMinutosDistanciaMenor;
                        dblDistanciaMenorKm = 0;
                        intSequenciaRota++;
                        escola_Alunos_lista[intSequenciaMenorDistancia].SEQUENCIA = Convert.ToString(intSequenciaRota);
                        intSequenciaGravacao = intSequenciaGravacao + 2;
                        escola_Alunos_lista[intSequenciaMenorDistancia].SEQUENCIA_PAR_ROTA = intSequenciaGravacao;
                        strLatitude = escola_Alunos_lista[intSequenciaMenorDistancia].LATITUDE_ENDERECO_TRANSPORTE;
                        strLongituide = escola_Alunos_lista[intSequenciaMenorDistancia].LONGITUDE_ENDERECO_TRANSPORTE;
                        slider.Value = Convert.ToDouble(intSequenciaRota);
                        // Only a chosen school triggers registration, since id_escola is the row's
                        // ID_INSTITUICAO and student rows keep 0 there.
                        if (id_escola > 0 && bln_escola_ref1 == true)
                        {
                            await Gerar_Aluno_Escola_Rota(id_escola, lista_aluno_escola_codigoRota, 2);
                        }
                    }
                    if (slider.Maximum > intSequenciaRota)
                    {
                        if (blnProcessarLoop == false)
                        {
                            blnProcessarLoop = true;
                        }
                    }
                    if (intSequenciaMenorDistancia == 0)
                    {
                        blnProcessarLoop = false;
                    }
                }
                LstTransportadoRota.ItemsSource = null;
                LstTransportadoRota.ItemsSource = escola_Alunos_lista;
                stkGauge.IsVisible = false;
            }
            catch
            {
                stkGauge.IsVisible = false;
                throw;
            }
        }
        /// <summary>
        /// Takes the accumulated travel seconds, adds them as whole minutes to today's 11:20 and
        /// returns true when the result is later than 12:20. The date is rebuilt from the pt-BR
        /// short date, so the times are measured from local midnight. Any exception returns false.
        /// </summary>
        bool Rota2EmbarqueIdaVerificarHorario(double _segundos_somar)
        {
            try
            {
                TimeSpan interval = TimeSpan.FromSeconds(_segundos_somar);
                // The cast drops partial minutes: 3659 seconds count as 60 minutes.
                int totalMinutos = (int)interval.TotalMinutes;
                var _hoje = DateTime.Now;
                var dataHoraString = _hoje.ToString("d", new CultureInfo("pt-BR"));
                _hoje = Convert.ToDateTime(dataHoraString);
                _hoje = _hoje.AddHours(11);
                // Example: 4200 seconds are 70 minutes, and 11:20 plus 70 minutes is 12:30, later
                // than 12:20, so true. 3600 seconds give exactly 12:20 and return false.
                DateTime hoje = _hoje.AddMinutes(20 + totalMinutos);
                _hoje = Convert.ToDateTime(dataHoraString);
                _hoje = _hoje.AddHours(12);
                DateTime final = _hoje.AddMinutes(20);
                if (hoje > final)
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
        /// Orders route 3, whose rows are the turn 2 rows with ROTA2_REF_ROTA1 1. It starts at the
        /// school nearest to the fixed start point. In the passes that follow, schools are eligible
        /// at once, and a student only after their school's stop has registered them. The list
        /// passed in holds all three routes, so indexes match escola_Alunos_lista directly.
        /// </summary>
        private async Task GerarSequenciaAlunosEscola_Rota3(List<Rota_Automatica_Dados> lista_aluno_escola_codigoRota, int _numero_rota)
        {
            int intSequenciaMenorDistancia = 0;
            double dblDistanciaMenorKm = 0;
            double dblMinutosDistanciaMenor = 0;
            double dblMinutosAcumulados = 0;
            double dblDistanciaAcumulada = 0;
            int intSequencialLopp = -1;
            int intSequenciaRota = 0;
            int intSequenciaGravacao = 0;
            int intIdx = -1;
            bool blnProcessarLoop = true;
            bool blnEscolaForaRota = false;
            bool bln_escola_rota3_habilitar = false; bool bln_aluno_rota3_habilitado = false;
            bool bln_escola_ref1 = false;
            bool blnDesembarque = false; int id_escola = 0;
            int id_aluno = 0;
            stkGauge.IsVisible = true;
            try
            {
                intSequenciaMenorDistancia = 0;
                blnEscolaForaRota = false;
                intIdx = -1;
                slider.Maximum = Math.Max(1d, Convert.ToUInt16(lista_aluno_escola_codigoRota.Where(P => P.LATITUDE_ENDERECO != null || P.LATITUDE_ENDERECO_TRANSPORTE != null && P.NUMERO_ROTA == 3).Count()));
                // Unlike route 2, the seed considers every route 3 school row, with no flag test
                // and no early stop.
                foreach (var rotaTransportados in lista_aluno_escola_codigoRota)
                {
                    intIdx++;
                    if (rotaTransportados.NUMERO_ROTA == 3)
                    {
                        if (rotaTransportados.ID_INSTITUICAO > 0)
                        {
                            lstdistanciapontosparadaLegs = await dadosdistanciapontosparada.GetTempoDistanciaPontosParadaLegsAsync(Convert.ToDouble(strLatitude_gps), Convert.ToDouble(strLongituide_gps), Convert.ToDouble(rotaTransportados.LATITUDE_ENDERECO_TRANSPORTE), Convert.ToDouble(rotaTransportados.LONGITUDE_ENDERECO_TRANSPORTE));
                            if (lstdistanciapontosparadaLegs.routes[0].legs[0].steps.Count > 0)
                            {
                                if (lstdistanciapontosparadaLegs.routes[0].legs[0].distance.value <= dblDistanciaMenorKm || dblDistanciaMenorKm == 0)
                                {
                                    dblDistanciaMenorKm = lstdistanciapontosparadaLegs.routes[0].legs[0].distance.value;
                                    dblMinutosDistanciaMenor = lstdistanciapontosparadaLegs.routes[0].legs[0].duration.value;
                                    intSequenciaMenorDistancia = intIdx;
                                    strLatitude = rotaTransportados.LATITUDE_ENDERECO_TRANSPORTE;
                                    strLongituide = rotaTransportados.LONGITUDE_ENDERECO_TRANSPORTE;
                                    id_escola = rotaTransportados.ID_INSTITUICAO;
                                }
                            }
                        }
                    }
                }
                if (intSequenciaMenorDistancia > 0)
                {
                    dblDistanciaAcumulada = dblDistanciaAcumulada + dblDistanciaMenorKm;
                    dblMinutosAcumulados = dblMinutosAcumulados + dblMinutosDistanciaMenor;
                    dblDistanciaMenorKm = 0;
                    intSequenciaRota++;
                    escola_Alunos_lista[intSequenciaMenorDistancia].SEQUENCIA = Convert.ToString(intSequenciaRota);
                    intSequenciaGravacao = intSequenciaGravacao + 2;
                    escola_Alunos_lista[intSequenciaMenorDistancia].SEQUENCIA_PAR_ROTA = intSequenciaGravacao;
                    await Gerar_Aluno_Escola_Rota(id_escola, lista_aluno_escola_codigoRota, 3);
                    slider.Value = Convert.ToDouble(intSequenciaRota);
                }
                while (blnProcessarLoop == true)
                {
                    blnProcessarLoop = false;
                    intIdx = -1;
                    intSequenciaMenorDistancia = 0;
                    dblDistanciaMenorKm = 0;
                    foreach (var rotaTransportados in lista_aluno_escola_codigoRota)
                    {
                        bln_aluno_rota3_habilitado = false; bln_escola_rota3_habilitar = false;
                        intIdx++;
                        if (rotaTransportados.NUMERO_ROTA == 3)
                        {
                            if (Convert.ToUInt16(rotaTransportados.SEQUENCIA) == 0 && rotaTransportados.LATITUDE_ENDERECO_TRANSPORTE != null)
                            {
                                // Every pending student here needs an entry in aluno_escola_rota.
                                // That entry may also come from the route 2 run, since the list is
                                // not cleared between routes.
                                if (rotaTransportados.ID_TRANSPORTADO != "")
                                {
                                    id_aluno = Convert.ToInt32(rotaTransportados.ID_TRANSPORTADO);
                                    var strencontrou = aluno_escola_rota.Find(a => a.ID_ALUNO == Convert.ToUInt32(rotaTransportados.ID_TRANSPORTADO));
                                    if (strencontrou != null)
                                    {
                                        bln_aluno_rota3_habilitado = true;
                                    }
                                    else
                                    {
                                        blnProcessarLoop = true;
                                    }
                                }
                                else
                                {
                                    // A pending row with coordinates and no student id is a school
                                    // row and is eligible at once.
                                    if (Convert.ToUInt16(rotaTransportados.ID_INSTITUICAO) > 0)
                                    {
                                        bln_escola_rota3_habilitar = true;
                                    }
                                    else
                                    {
                                        bln_escola_rota3_habilitar = false;
                                    }
                                }
                                if (bln_aluno_rota3_habilitado == true | bln_escola_rota3_habilitar == true)
                                {
                                    lstdistanciapontosparadaLegs = await dadosdistanciapontosparada.GetTempoDistanciaPontosParadaLegsAsync(Convert.ToDouble(strLatitude), Convert.ToDouble(strLongituide), Convert.ToDouble(rotaTransportados.LATITUDE_ENDERECO_TRANSPORTE), Convert.ToDouble(rotaTransportados.LONGITUDE_ENDERECO_TRANSPORTE));
                                    if (lstdistanciapontosparadaLegs.routes[0].legs[0].steps.Count > 0)
                                    {
                                        if (lstdistanciapontosparadaLegs.routes[0].legs[0].distance.value <= dblDistanciaMenorKm || dblDistanciaMenorKm == 0)
                                        {
                                            dblDistanciaMenorKm = lstdistanciapontosparadaLegs.routes[0].legs[0].distance.value;
                                            dblMinutosDistanciaMenor = lstdistanciapontosparadaLegs.routes[0].legs[0].duration.value;
                                            intSequenciaMenorDistancia = intIdx;
                                            id_escola = rotaTransportados.ID_INSTITUICAO;
                                            if (rotaTransportados.ID_TRANSPORTADO != "")
                                            {
                                                id_aluno = Convert.ToInt32(rotaTransportados.ID_TRANSPORTADO);
                                            }
                                            else
                                            {
                                                id_aluno = 0;
                                            }
                                        }
                                        else
                                        {
                                            blnProcessarLoop = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (intSequenciaMenorDistancia > 0)
                    {
                        dblDistanciaAcumulada = dblDistanciaAcumulada + dblDistanciaMenorKm;
                        dblMinutosAcumulados = dblMinutosAcumulados + dblMinutosDistanciaMenor;
                        dblDistanciaMenorKm = 0;
                        intSequenciaRota++;
                        escola_Alunos_lista[intSequenciaMenorDistancia].SEQUENCIA = Convert.ToString(intSequenciaRota);
                        intSequenciaGravacao = intSequenciaGravacao + 2;
                        escola_Alunos_lista[intSequenciaMenorDistancia].SEQUENCIA_PAR_ROTA = intSequenciaGravacao;
                        strLatitude = escola_Alunos_lista[intSequenciaMenorDistancia].LATITUDE_ENDERECO_TRANSPORTE;
                        strLongituide = escola_Alunos_lista[intSequenciaMenorDistancia].LONGITUDE_ENDERECO_TRANSPORTE;
                        slider.Value = Convert.ToDouble(intSequenciaRota);
                        // Every placed school registers its students; Gerar_Aluno_Escola_Rota
                        // looks for that school's flag-1 row of route 3.
                        if (id_escola > 0)
                        {
                            await Gerar_Aluno_Escola_Rota(id_escola, lista_aluno_escola_codigoRota, 3);
                        }
                    }
                    if (slider.Maximum > intSequenciaRota)
                    {
                        if (blnProcessarLoop == false)
                        {
                            blnProcessarLoop = true;
                        }
                    }
                    if (intSequenciaMenorDistancia == 0)
                    {
                        blnProcessarLoop = false;
                    }
                }
                LstTransportadoRota.ItemsSource = null;
                LstTransportadoRota.ItemsSource = escola_Alunos_lista;
                stkGauge.IsVisible = false;
            }
            catch
            {
                stkGauge.IsVisible = false;
                throw;
            }
        }
        /// <summary>
        /// Decides whether a school row may be placed. It finds the block recorded for this school
        /// at this row index and counts the rows after it, up to the next row of another school,
        /// whose SEQUENCIA is not null. Equal to TOTAL_ALUNOS gives true; a missing block or an
        /// exception gives false. Example: School 7 at index 1 with 2 students yields true once
        /// rows 2 and 3 are numbered.
        /// </summary>
        async Task<bool> HabilitarEscolaDesembarque(int _id_escola, int _id_sequencia, List<Rota_Automatica_Dados> _lista_aluno_escola_rota)
        {
            try
            {
                bool blnRetorno = true;
                int idxEscola = -1;
                int intContarAluno = 0;
                await Task.Run(() =>
                {
                    var l_escola = escola_sequencia_numalunos.Find(
                        a => Convert.ToInt32(a.SEQUENCIA) == Convert.ToInt32(_id_sequencia) &&
                             Convert.ToInt32(a.ID_INSTITUICAO) == Convert.ToInt32(_id_escola));
                    if (l_escola != null)
                    {
                        foreach (var rotaTransportados in _lista_aluno_escola_rota)
                        {
                            idxEscola++;
                            // _id_sequencia is an index in the same list the totaliser received,
                            // so both methods must be given lists with the same leading rows.
                            if (idxEscola > _id_sequencia)
                            {
                                // Only a row of another school ends the count; separators and
                                // headers have institution 0 and do not.
                                if (rotaTransportados.ID_INSTITUICAO > 0 && rotaTransportados.ID_INSTITUICAO != _id_escola)
                                {
                                    break;
                                }
                                if (rotaTransportados.SEQUENCIA != null)
                                {
                                    intContarAluno++;
                                }
                            }
                        }
                        if (intContarAluno == l_escola.TOTAL_ALUNOS)
                        {
                            blnRetorno = true;
                        }
                        else
                        {
                            blnRetorno = false;
                        }
                    }
                    else
                    {
                        blnRetorno = false;
                    }

                });
                return blnRetorno;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Builds the route description that is the lookup key for stored routes: weekday number,
        /// route number, weekday name, region description and route number. Example: weekday Id 2,
        /// route 3, region ' Norte ' gives '3.3 Terça Norte Rota 3'. Returns an empty string when
        /// the weekday or region is not selected, or on an exception.
        /// </summary>
        private string MontarNome(int _numerorota)
        {
            string nomerota = string.Empty;
            try
            {
                if (lstDiaSemana.SelectedIndex >= 0)
                {
                    var g = lstDiaSemana.SelectedItem as DiaSemana;
                    // Ids 1 to 6 map to Segunda through Sábado; any other Id matches no case and
                    // strDiaSemana keeps the text of an earlier call.
                    switch (g.Id)
                    {
                        case 1:
                            strDiaSemana = "2." + Convert.ToString(_numerorota) + " Segunda ";
                            break;
                        case 2:
                            strDiaSemana = "3."+ Convert.ToString(_numerorota) + " Terça ";
                            break;
                        case 3:
                            strDiaSemana = "4."+ Convert.ToString(_numerorota) + " Quarta ";
                            break;
                        case 4:
                            strDiaSemana = "5."+ Convert.ToString(_numerorota) + " Quinta ";
                            break;
                        case 5:
                            strDiaSemana = "6."+ Convert.ToString(_numerorota) + " Sexta ";
                            break;
                        case 6:
                            strDiaSemana = "7."+ Convert.ToString(_numerorota) + " Sábado ";
                            break;
                    }
                    nomerota = strDiaSemana;
                }
                else
                {
                    return string.Empty;
                }
                if (lstRegiao.SelectedIndex >= 0)
                {
                    var g = lstRegiao.SelectedItem as VelnoZa.Models.Regiao; ;
                    nomerota = nomerota + g.REGIAO_DESCRICAO.Trim() + " Rota " + Convert.ToString(_numerorota);
                }
                else
                {
                    return string.Empty;
                }
                return nomerota;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Clears the pickers and the route numbering. The -1 index raises the pickers' change
        /// handlers, which ignore it, so intcodveiculo, intcodcondutor and intdiasemana keep their
        /// last values.
        /// </summary>
        private void LimparDados()
        {
            intCodigoRota = 0;
            lstDiaSemana.SelectedIndex = -1;
            lstCondutor.SelectedIndex = -1;
            lstVeiculo.SelectedIndex = -1;
            blnAlterar = false;
            intpRroximaSequencia = 0;
        }

        private void HabilitarCampos()
        {
            lstDiaSemana.IsEnabled = true;
            lstCondutor.IsEnabled = true;
            lstVeiculo.IsEnabled = true;
            BtnNovaRota.IsEnabled = true;
        }

        /// <summary>
        /// Only the pickers are disabled; BtnNovaRota stays enabled here as in HabilitarCampos.
        /// </summary>
        private void DesabilitarCampos()
        {
            lstDiaSemana.IsEnabled = false;
            lstCondutor.IsEnabled = false;
            lstVeiculo.IsEnabled = false;
            BtnNovaRota.IsEnabled = true;
        }

        /// <summary>
        /// Collects one message line per missing selection in _textoerro and returns true only when
        /// weekday, driver and vehicle are all chosen; the region is not checked.
        /// </summary>
        private bool ValidarDadosDigitados()
        {
            bool blnErro = false;

            _textoerro = "";

            if (lstDiaSemana.SelectedIndex == -1)
            {
                _textoerro = _textoerro + "Escolha o dia da semana " + "\n";
                blnErro = true;
            }

            if (lstCondutor.SelectedIndex == -1)
            {
                _textoerro = _textoerro + "Escolha o condutor " + "\n";
                blnErro = true;
            }

            if (lstVeiculo.SelectedIndex == -1)
            {
                _textoerro = _textoerro + "Escolha o veículo " + "\n";
                blnErro = true;
            }

            if (blnErro == true)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Like the other constructor loaders, this async void method runs unawaited. A failure is
        /// caught here and leads to the single shared connection alert controlled by
        /// bolMensApresentada.
        /// </summary>
        private async void ConsultarVeiculos(int id_usuario_administrador)
        {
            try
            {
                veiculocl = await dadosveiculo.GetVeiculoAsync(0, id_usuario_administrador);
                // Vehicles are listed by TX_VEICULO; the picker handler reads ID_VEICULO from the
                // selected item.
                lstVeiculo.ItemsSource = veiculocl.OrderBy(item => item.TX_VEICULO).ToList();
            }
            catch
            {
                if (bolMensApresentada == false)
                {
                    bolMensApresentada = true;
                    await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
                }
            }
        }
        private async void ConsultarRegioes()
        {
            try
            {
                regiao = await dadosregiao.getRegiao();
                // Regions are listed in id order.
                lstRegiao.ItemsSource = regiao.OrderBy(item => item.ID_REGIAO).ToList();
            }
            catch
            {
                if (bolMensApresentada == false)
                {
                    bolMensApresentada = true;
                    await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
                }
            }
        }
        private async void ConsultarCondutores(int id_usuario_administrador)
        {
            try
            {
                condutorcl = await dadoscondutor.GetCondutorAsync(id_usuario_administrador);
                lstCondutor.ItemsSource = condutorcl.OrderBy(item => item.TX_CONDUTOR).ToList();
            }
            catch
            {
                if (bolMensApresentada == false)
                {
                    bolMensApresentada = true;
                    await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
                }
            }
        }

        private async void ConsultarRotas(int id_usuario_administrador)
        {
            try
            {
                // Only the empty result is acted on, with an alert that no routes exist yet for
                // this administrator.
                rotacl = await dadosrota.GetRotasAdministrador(id_usuario_administrador,true);
                if (rotacl.Count > 0)
                {
                }
                else
                {
                    await DisplayAlert("Atenção", "Ainda não há rotas cadastradas para este administrador.", "Continuar");
                }
            }
            catch
            {
                if (bolMensApresentada == false)
                {
                    bolMensApresentada = true;
                    await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
                }
            }
        }
        /// <summary>
        /// Builds one mixed list: students first with id_instituicao 0, then institutions with
        /// id_transportado 0, so the zero tells which kind an entry is.
        /// </summary>
        private async void ConsultarTransportados(int id_usuario_administrador)
        {
            try
            {
                transportado = await dadostransportado.GetTransportadoAsync(0, id_usuario_administrador);
                foreach (var lertransportado in transportado)
                {
                    lsttransportadoinstituicao.Add(new TransportadoInstituicao() { id_instituicao = 0, id_transportado = lertransportado.ID_TRANSPORTADO, tx_descricao = lertransportado.NOME_ALUNO });
                }
                instituicao = await dadosinstituicao.GetInstituicoesAsync(intIdUsuario, true);
                foreach (var lerintituicao in instituicao)
                {
                    lsttransportadoinstituicao.Add(new TransportadoInstituicao() { id_instituicao = lerintituicao.ID_INSTITUICAO, id_transportado = 0, tx_descricao = lerintituicao.TX_DESCRICAO });
                }
            }
            catch
            {
                if (bolMensApresentada == false)
                {
                    bolMensApresentada = true;
                    await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
                }
            }
        }
        /// <summary>
        /// Reads a stored route's stops with the flag true and then false, advancing intSEQ by 2
        /// for each entry of both reads. intpRroximaSequencia ends two above the total; 3 entries
        /// then 2 entries give intSEQ 10 and 12 as the next value. The per-entry reads overwrite
        /// the transportado and instituicaoCodigo fields.
        /// </summary>
        private async void ConsultarTransportadosNaRota(int intcodigorota)
        {
            try
            {
                transportadorota = await dadostransportadorota.GetTransportadoDaRotaAsync(intcodigorota, true);
                int intSEQ = 0;
                foreach (var itemretorno in transportadorota)
                {
                    intSEQ = intSEQ + 2;
                    if (itemretorno.ID_TRANSPORTADO > 0)
                    {
                        transportado = await dadostransportado.GetTransportadoAsync(itemretorno.ID_TRANSPORTADO, intIdUsuario);
                    }
                }
                transportadorota = await dadostransportadorota.GetTransportadoDaRotaAsync(intcodigorota, false);
                foreach (var itemretorno in transportadorota)
                {
                    instituicaoCodigo = await dadosinstituicao.GetInstituicaoCodigoAsync(itemretorno.ID_INSTITUICAO);

                    intSEQ = intSEQ + 2;
                }
                intpRroximaSequencia = intSEQ + 2;
            }
            catch
            {
                // Unlike the constructor loaders, this alert is not limited by bolMensApresentada.
                await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
            }
        }

        void OnTapZerar(object sender, EventArgs e)
        {
            try
            {

            }
            catch
            {

            }
        }
        /// <summary>
        /// Opens the reposition panel for a tapped row. The label's text is the row's current
        /// number; it is kept in lbl_list_clicado and shown in LblPosicao, and intMaximo becomes
        /// the row count. An empty label leaves the panel closed; a sender that is not a Label
        /// throws into the empty catch.
        /// </summary>
        private async void OnTapAjustar(object sender, EventArgs e)
        {
            try
            {
                var lbl = (Label)sender;
                var strValLbl = lbl.Text;
                lbl_list_clicado = lbl.Text;
                if (lbl_list_clicado == "") return;
                LstTransportadoRota.ItemsSource = null;
                LstTransportadoRota.ItemsSource = escola_Alunos_lista;
                stkAjustar.IsVisible = true;
                LblPosicao.Text = strValLbl;
                intMaximo = escola_Alunos_lista.Count();
            }
            catch
            {

            }
        }
        /// <summary>
        /// Moves the tapped number to the position in LblPosicao by rewriting ID_TRANSPORTADO. The
        /// tapped row takes the new position, and every other numbered row at or above it moves up
        /// by one. Example: tapping '3' and choosing 1 turns rows '1' and '2' into '2' and '3' and
        /// the tapped row into '1'. A non-numeric value throws and stops the renumbering at that
        /// row.
        /// </summary>
        void AjustarNumeracaoLista()
        {
            try
            {
                foreach (var lerlista in escola_Alunos_lista)
                {
                    if (lerlista.ID_TRANSPORTADO != "")
                    {
                        if (lerlista.ID_TRANSPORTADO == lbl_list_clicado)
                        {
                            lerlista.ID_TRANSPORTADO = LblPosicao.Text;
                        }
                        else
                        {
                            if (Convert.ToInt32(lerlista.ID_TRANSPORTADO) >= Convert.ToInt32(LblPosicao.Text))
                            {
                                lerlista.ID_TRANSPORTADO = Convert.ToString(Convert.ToInt32(lerlista.ID_TRANSPORTADO) + 1);
                            }
                        }

                    }
                }
                LstTransportadoRota.ItemsSource = null;
                LstTransportadoRota.ItemsSource = escola_Alunos_lista;
            }
            catch
            {

            }
        }
       /// <summary>
       /// Numbers a tapped header or school row within its route. Rows with a student id or an
       /// empty name (separators) are ignored, and the route's counter is increased and written
       /// into ID_TRANSPORTADO. A deselection delivers a null item, which throws into the empty
       /// catch.
       /// </summary>
       private void LstTransportadoRota_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var selecionaritem = e.SelectedItem as Rota_Automatica_Dados;
                if (selecionaritem.NOME_ALUNO == String.Empty || selecionaritem.ID_TRANSPORTADO != "") return;
                var strNome = selecionaritem.NOME_ALUNO;
                var strOperacao = selecionaritem.OPERACAO;
                switch (selecionaritem.NUMERO_ROTA)
                {
                    case 1:
                        intSequencia_rota1++;
                        intSequencia = intSequencia_rota1; break;
                    case 2:
                        intSequencia_rota2++;
                        intSequencia = intSequencia_rota2; break;
                    case 3:
                        intSequencia_rota3++;
                        intSequencia = intSequencia_rota3; break;
                }
                // The original object is changed as well, before it is removed from the list.
                selecionaritem.ID_TRANSPORTADO = Convert.ToString(intSequencia);
                var idindex = Convert.ToInt32(e.SelectedItemIndex);
                // RemoveAt, Add and Move put a new object at the old index so the collection
                // reports the change; the replacement carries only the number, name, coordinates,
                // operation and route number.
                escola_Alunos_lista.RemoveAt(idindex);
                escola_Alunos_lista.Add(new Rota_Automatica_Dados() { ID_TRANSPORTADO = Convert.ToString(intSequencia), NOME_ALUNO = strNome, LATITUDE_ENDERECO_TRANSPORTE = selecionaritem.LATITUDE_ENDERECO_TRANSPORTE, LONGITUDE_ENDERECO_TRANSPORTE = selecionaritem.LONGITUDE_ENDERECO_TRANSPORTE, OPERACAO = strOperacao, NUMERO_ROTA = selecionaritem.NUMERO_ROTA }); ;
                escola_Alunos_lista.Move(escola_Alunos_lista.Count() - 1, (Convert.ToInt32(idindex)));
                LstTransportadoRota.ItemsSource = escola_Alunos_lista;
                // The copy comes from the first row whose NOME_ALUNO or TX_DESCRICAO equals the
                // tapped name, and takes the route number of the tapped row.
                foreach (var esc in escola_Alunos_lista)
                {
                    if (esc.NOME_ALUNO == strNome)
                    {
                        escola_alunos_parametro.Add(new Rota_Automatica_Dados { ID_TRANSPORTADO = Convert.ToString(intSequencia), NOME_ALUNO = strNome, LATITUDE_ENDERECO_TRANSPORTE = esc.LATITUDE_ENDERECO_TRANSPORTE, LONGITUDE_ENDERECO_TRANSPORTE = esc.LONGITUDE_ENDERECO_TRANSPORTE, OPERACAO = strOperacao, NUMERO_ROTA = selecionaritem.NUMERO_ROTA });
                        break;
                    }
                    else
                    {
                        if (esc.TX_DESCRICAO == strNome)
                        {
                            escola_alunos_parametro.Add(new Rota_Automatica_Dados { ID_TRANSPORTADO = Convert.ToString(intSequencia), NOME_ALUNO = strNome, LATITUDE_ENDERECO_TRANSPORTE = esc.LATITUDE_ENDERECO_TRANSPORTE, LONGITUDE_ENDERECO_TRANSPORTE = esc.LONGITUDE_ENDERECO_TRANSPORTE, NUMERO_ROTA = selecionaritem.NUMERO_ROTA });
                            break;
                        }
                    }

                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Starts a new generation: refreshes the server date, checks the yearly limit, geocodes
        /// the start address and loads the rows. The limit blocks only when route 1 of the chosen
        /// weekday and region was stored this year with GERADO_ANO equal to 2; a route from an
        /// earlier year, or one not stored yet, lets generation go on.
        /// </summary>
        private async void BtnNovaRota_Clicked(object sender, EventArgs e)
        {
            bool blnGerar = true;
            try
            {
                datahorabd = await dadosAdministrador.GetDataHoraBdAsync();
                escola_Alunos_lista.Clear();
                // Only the name of route 1 is used for the limit check.
                var d = MontarNome(1);
                descricaorota = await dadosrota.GetRotarDescricaoAsync(d.Trim(), intIdUsuario);
            }
            catch
            {
                await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
                return;
            }
            if (descricaorota != null)
            {
                if (descricaorota.ANO == DateTime.Parse(datahorabd.DATA_ATUAL).Year)
                {
                    if (descricaorota.GERADO_ANO == 2)
                    {
                        blnGerar = false;
                        await DisplayAlert("ATENÇÃO - ESGOTADO", "Rotas automáticas para as opções escolhidas já foram geradas 2 vezes NESTE ANO. Para ajustá-las, acesse ROTAS EDITAR no MENU.", "Continuar");
                    }

                }
            }
            if (blnGerar)
            {
                if (await EncontarLatLng())
                {
                    // The button stays disabled while the list is being rebuilt and is enabled
                    // again once the load returns.
                    BtnNovaRota.IsEnabled = false;
                    await CarregarAlunosEscolas();
                    BtnNovaRota.IsEnabled = true;
                    // Selecting tab 0 and then tab 1 makes a tab change happen even when tab 1 was
                    // already selected.
                    this.SelectedItem = this.Children[0];
                    this.SelectedItem = this.Children[1];
                }
            }
        }
        /// <summary>
        /// Decide which routes BtnVerMapa_Clicked sequences and which stored routes
        /// Gravar_Cabecalho_Alunos_Escolas_Rota may rewrite; set true in the constructor and
        /// recomputed by CompararAlunosEscolasGravadas.
        /// </summary>
        bool blnGeraRota1 = false; bool blnGeraRota2 = false; bool blnGeraRota3 = false;
        /// <summary>
        /// Builds escola_Alunos_lista from the server rows for the selected region and weekday. The
        /// body runs four times because the loop variable is stepped back once. The passes are turn
        /// 1 as route 1 (flag 0), turn 1 again as the top of route 2 (flag 1), turn 2 as the rest
        /// of route 2 (flag 0), and the same turn 2 rows as route 3 (flag 1).
        /// </summary>
        async Task CarregarAlunosEscolas()
        {
            string d = string.Empty;
            int intTopoRota2 = 0;
            try
            {
                LstTransportadoRota.ItemsSource = null;
                escola_Alunos_lista.Clear();
                aluno_escola_rota.Clear();
                bool blnLidaRota1 = false;
                for (int TurnoLoop = 1; TurnoLoop <= 3; TurnoLoop++)
                {
                    // Second visit to TurnoLoop 2, after the step back: fetches turn 2 for the
                    // lower block of route 2 with flag 0.
                    if (TurnoLoop == 2 && blnLidaRota1 == true)
                    {
                        intTopoRota2 = 0;
                        rotaautomatica = await dadosrota_automatica_dados.GetDados_Rota_Automatica_Async(TurnoLoop, intregiao, intdiasemana,intIdUsuario);
                    }
                    else
                    {
                        if (blnLidaRota1 == false)
                        {
                            // First visit to TurnoLoop 2: fetches turn 1 again, and its rows are
                            // marked with ROTA2_REF_ROTA1 1.
                            if (TurnoLoop == 2 && blnLidaRota1 == false)
                            {
                                intTopoRota2 = 1;
                                rotaautomatica = await dadosrota_automatica_dados.GetDados_Rota_Automatica_Async(1, intregiao, intdiasemana, intIdUsuario);
                            }
                            else
                            {
                                intTopoRota2 = 0;
                                rotaautomatica = await dadosrota_automatica_dados.GetDados_Rota_Automatica_Async(TurnoLoop, intregiao, intdiasemana, intIdUsuario);
                            }
                        }
                        // TurnoLoop 3 makes no fetch and reuses the turn 2 rows still held in
                        // rotaautomatica, marked with flag 1.
                        if (TurnoLoop == 3)
                        {
                            intTopoRota2 = 1;
                        }
                    }
                    if (rotaautomatica != null)
                    {
                        var strnomerota = MontarNome(TurnoLoop);
                        // A header is added only when the name changes. Both visits of TurnoLoop 2
                        // produce the same name, so route 2 gets one header. A separator goes
                        // before each header except the first, which keeps the route 1 header at
                        // index 0.
                        if (d != strnomerota)
                        {
                            if (escola_Alunos_lista.Count > 0)
                            {
                                escola_Alunos_lista.Add(new Rota_Automatica_Dados() { ID_TRANSPORTADO = string.Empty, NOME_ALUNO = string.Empty, NUMERO_ROTA = TurnoLoop, ROTA2_REF_ROTA1 = intTopoRota2 });
                            }
                            escola_Alunos_lista.Add(new Rota_Automatica_Dados() { ID_TRANSPORTADO = string.Empty, NOME_ALUNO = strnomerota, COR_ROTA_ESCOLA = "SteelBlue", NUMERO_ROTA = TurnoLoop, ROTA2_REF_ROTA1 = intTopoRota2 });
                            d = strnomerota;
                        }
                    }

                    string strVarEscola = string.Empty;
                    string strIdaVolta = string.Empty;
                    string strcor = string.Empty;
                    foreach (var itemretorno in rotaautomatica)
                    {
                        strIdaVolta = string.Empty;
                        strcor = "Black";
                        // Operation label and colour. No contract flag at all gives 'Fora Dia';
                        // IN_SO_VOLTA 1 gives 'Fora Ida'; IN_SO_IDA 1 gives 'Fora Volta'.
                        // Otherwise it is 'Ida/Volta', or 'Volta' when intturno is 2 on route 1.
                        if (itemretorno.IN_SO_VOLTA == 0 && itemretorno.IN_SO_IDA == 0 && itemretorno.IN_IDA_VOLTA == 0)
                        {
                            strcor = "DarkCyan";
                            strIdaVolta = "Fora Dia";
                        }
                        else
                        {
                            if (intturno == 2 && TurnoLoop == 1)
                            {
                                strIdaVolta = "Volta";
                                if (itemretorno.IN_SO_VOLTA == 1)
                                {
                                    strcor = "LightSalmon";
                                    strIdaVolta = "Fora Ida";
                                }
                                else
                                {
                                    if (itemretorno.IN_SO_IDA == 1)
                                    {
                                        strcor = "LightSalmon";
                                        strIdaVolta = "Fora Volta";
                                    }
                                }
                            }
                            else
                            {
                                strIdaVolta = "Ida/Volta";
                                if (itemretorno.IN_SO_VOLTA == 1)
                                {
                                    strcor = "LightSalmon";
                                    strIdaVolta = "Fora Ida";
                                }
                                else
                                {
                                    if (itemretorno.IN_SO_IDA == 1)
                                    {
                                        strcor = "LightSalmon";
                                        strIdaVolta = "Fora Volta";
                                    }
                                }
                            }

                        }
                        // A new school name opens a block with a separator, then a school row and
                        // the student row. The school row carries the school's coordinates in
                        // LATITUDE_ENDERECO_TRANSPORTE and its ID_INSTITUICAO. strVarEscola starts
                        // empty in each pass, so a school gets its own block in every route
                        // section, and a school whose rows are not consecutive gets one block per
                        // run.
                        if (strVarEscola != itemretorno.TX_DESCRICAO)
                        {
                            strVarEscola = itemretorno.TX_DESCRICAO;
                            if (escola_Alunos_lista.Count() > 0)
                            {
                                escola_Alunos_lista.Add(new Rota_Automatica_Dados() { ID_TRANSPORTADO = string.Empty, NOME_ALUNO = string.Empty, NUMERO_ROTA = TurnoLoop, ROTA2_REF_ROTA1 = intTopoRota2 });
                            }
                            escola_Alunos_lista.Add(new Rota_Automatica_Dados() { ID_TRANSPORTADO = String.Empty, NOME_ALUNO = itemretorno.TX_DESCRICAO, COR_ROTA_ESCOLA = "Blue", LATITUDE_ENDERECO_TRANSPORTE = itemretorno.LATITUDE_ENDERECO, LONGITUDE_ENDERECO_TRANSPORTE = itemretorno.LONGITUDE_ENDERECO, NUMERO_ROTA = TurnoLoop, ID_INSTITUICAO = itemretorno.ID_INSTITUICAO, ROTA2_REF_ROTA1 = intTopoRota2 }); ;
                            escola_Alunos_lista.Add(new Rota_Automatica_Dados() { ID_TRANSPORTADO = itemretorno.ID_TRANSPORTADO, NOME_ALUNO = itemretorno.NOME_ALUNO, OPERACAO = strIdaVolta, COR_OPERACAO = strcor, LATITUDE_ENDERECO_TRANSPORTE = itemretorno.LATITUDE_ENDERECO_TRANSPORTE, LONGITUDE_ENDERECO_TRANSPORTE = itemretorno.LONGITUDE_ENDERECO_TRANSPORTE, NUMERO_ROTA = TurnoLoop, ROTA2_REF_ROTA1 = intTopoRota2 }); ;
                        }
                        else
                        {
                            escola_Alunos_lista.Add(new Rota_Automatica_Dados() { ID_TRANSPORTADO = itemretorno.ID_TRANSPORTADO, NOME_ALUNO = itemretorno.NOME_ALUNO, OPERACAO = strIdaVolta, COR_OPERACAO = strcor, LATITUDE_ENDERECO_TRANSPORTE = itemretorno.LATITUDE_ENDERECO_TRANSPORTE, LONGITUDE_ENDERECO_TRANSPORTE = itemretorno.LONGITUDE_ENDERECO_TRANSPORTE, NUMERO_ROTA = TurnoLoop, ROTA2_REF_ROTA1 = intTopoRota2 }); ;
                            strVarEscola = itemretorno.TX_DESCRICAO;
                        }
                    }
                    // Steps TurnoLoop back to 1 once, so the increment brings it to 2 again for
                    // the turn 2 fetch.
                    if (TurnoLoop == 2 && blnLidaRota1 == false)
                    {
                        blnLidaRota1 = true;
                        TurnoLoop = TurnoLoop - 1;
                    }
                }
                LstTransportadoRota.ItemsSource = escola_Alunos_lista;
                // The comparison also recomputes the blnGeraRota flags.
                var blnRetorno = await CompararAlunosEscolasGravadas(escola_Alunos_lista.ToList());
                if (blnRetorno == true)
                {
                    BtnVerMapa.IsEnabled = true;
                }
                else
                {
                    BtnVerMapa.IsEnabled = false;
                }
            }
            catch
            {
                await DisplayAlert("Atenção", "Falha ao carregar dados da rota, tente novamente.", "OK");
                return;
            }
        }
        /// <summary>
        /// Compares each route's loaded rows with the stops stored for the route of the same name
        /// and lists each missing student or school under its route name. Returns true when more
        /// than six are missing, or when nothing is missing and no route is stored. One to six
        /// missing, or none missing on stored routes, shows an alert and returns false. Example: 4
        /// missing gives false, 7 gives true.
        /// </summary>
        async Task<bool> CompararAlunosEscolasGravadas(List<Rota_Automatica_Dados> escola_Alunos_lista)
        {
            bool blnRrtorno = true;
            string strFalta = String.Empty;
            int intquant = 0;
            int intaluno = 0;
            int intescola = 0;
            bool blnNomeAprsentado = false;
            bool blnFindRota = false;
            blnGeraRota1 = false; blnGeraRota2 = false; blnGeraRota3 = false;
            try
            {
                for(int numNomeLoop = 1; numNomeLoop <= 3; numNomeLoop++)
                {
                    blnNomeAprsentado = false;
                    var strnomerota = MontarNome(numNomeLoop);
                    descricaorota = await dadosrota.GetRotarDescricaoAsync(strnomerota.Trim(), intIdUsuario);
                    // A route not stored yet is flagged for generation without adding to the
                    // missing count.
                    if(descricaorota != null)
                    {
                        blnFindRota = true;
                        transportadorota = await dadostransportadorota.GetTransportadoRotaIdRotaAlunosEscola(descricaorota.ID_ROTA);
                        foreach(var aluno_escola in escola_Alunos_lista.Where(P => P.NUMERO_ROTA == numNomeLoop))
                        {
                            if (aluno_escola.ID_TRANSPORTADO != String.Empty)
                            {
                                // Student rows are matched by student id and school rows by
                                // institution id; headers and separators have neither and are
                                // ignored.
                                var strencontrou = transportadorota.Find(P => P.ID_TRANSPORTADO == Convert.ToInt32(aluno_escola.ID_TRANSPORTADO));
                                if (strencontrou == null)
                                {
                                    intaluno++;
                                    switch (numNomeLoop)
                                    {
                                        case 1: blnGeraRota1 = true; break;
                                        case 2: blnGeraRota2 = true; break;
                                        case 3: blnGeraRota3 = true; break;
                                    }
                                    if (blnNomeAprsentado == false)
                                    {
                                        blnNomeAprsentado = true;
                                        strFalta = strFalta + "\n" + strnomerota + "\n\n";
                                    }
                                    strFalta = strFalta + aluno_escola.NOME_ALUNO + "\n";
                                }
                            }
                            else
                            {
                                if (aluno_escola.ID_INSTITUICAO > 0)
                                {
                                    var strencontrou = transportadorota.Find(P => P.ID_INSTITUICAO == Convert.ToInt32(aluno_escola.ID_INSTITUICAO));
                                    if (strencontrou == null)
                                    {
                                        intescola++;
                                        switch (numNomeLoop)
                                        {
                                            case 1: blnGeraRota1 = true; break;
                                            case 2: blnGeraRota2 = true; break;
                                            case 3: blnGeraRota3 = true; break;
                                        }
                                        if (blnNomeAprsentado == false)
                                        {
                                            blnNomeAprsentado = true;
                                            strFalta = strFalta + "\n" + strnomerota + "\n\n";
                                        }
                                        strFalta = strFalta + aluno_escola.NOME_ALUNO + "\n";
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        switch (numNomeLoop)
                        {
                            case 1: blnGeraRota1 = true; break;
                            case 2: blnGeraRota2 = true; break;
                            case 3: blnGeraRota3 = true; break;
                        }
                    }
                }
                intquant = intaluno + intescola;
                if (intquant > 0)
                {
                    if (intquant <= 6)
                    {
                        await DisplayAlert("A Serem Incluídos: ", strFalta, "Continuar");
                        await DisplayAlert("Atenção", "Existe(m) somente " + intquant.ToString() + " novos pontos na(s) rota(s).\nUtilize a opção do menu Editar Rotas para incluí-los.", "Retornar");
                        blnRrtorno = false;
                    }
                    else
                    {
                        blnRrtorno = true;
                    }
                }
                else
                {
                    // With nothing missing, the result is false only when at least one of the
                    // three routes is stored; otherwise the initial true stands.
                    if (blnFindRota == true)
                    {
                        var diasemana = lstDiaSemana.SelectedItem as DiaSemana;
                        await DisplayAlert("Atençao", "Não existe(m) novos alunos/escolas para as rotas de " + diasemana.Descricao, "Retornar");
                        blnRrtorno = false;
                    }
                }
                return blnRrtorno;
            }
            catch
            {
                return false;
            }
        }
        string strLatitude = String.Empty; string strLongituide = String.Empty;
        string strLatitude_gps = String.Empty; string strLongituide_gps = String.Empty;
        /// <summary>
        /// Geocodes the start address in txtResidencia and stores the result in two pairs.
        /// strLatitude/strLongituide are the moving origin for the sequencing; the _gps pair keeps
        /// the fixed start for the route 2 and 3 seeds and the map tabs. With several matches the
        /// last one wins; no match or an exception shows the same alert and returns false.
        /// </summary>
        async Task<bool> EncontarLatLng()
        {
            strLatitude = string.Empty; strLongituide = string.Empty;
            strLatitude_gps = string.Empty; strLongituide_gps = string.Empty;
            try
            {
                var address = txtResidencia.Text;
                var approximateLocations = await geoCoder.GetPositionsForAddressAsync(address);
                foreach (var position in approximateLocations)
                {
                    strLatitude = Convert.ToString(position.Latitude);
                    strLongituide = Convert.ToString(position.Longitude);
                    strLatitude_gps = Convert.ToString(position.Latitude);
                    strLongituide_gps = Convert.ToString(position.Longitude);
                }
                if (strLatitude != String.Empty)
                {
                    return true;
                }
                else
                {
                    await DisplayAlert("Atenção", "Não foi possível localizar no mapa o endereço de parrtida informado.\nClique no icone CEP, escolha estado, cidade, digite parte do logradouro e número. Clique em consultar e esolha o endereços na lista apresentada. \nEncontre rapidamente o endereço digitando número do imóvel e CEP.", "Continuar");
                    return false;
                }
            }
            catch
            {

                await DisplayAlert("Atenção", "Não foi possível localizar no mapa o endereço de parrtida informado.\nClique no icone CEP, escolha estado, cidade, digite parte do logradouro e número. Clique em consultar e esolha o endereços na lista apresentada. \nEncontre rapidamente o endereço digitando número do imóvel e CEP.", "Continuar");
                return false;
            }
        }
        /// <summary>
        /// Checks the connection. With one, blnErro is still false, so the success message is shown
        /// and the fields are cleared. The route list is then reloaded without awaiting and tab 1
        /// is selected. Without a connection, an alert asks the user to save again.
        /// </summary>
        private async void GravarTransportados(int _idcodrota)
        {

            bool blnErro = false;

            try
            {
       
                   if(await  internetAcesso.ChecarInternetDisponivel())
                    {

                        if (blnErro == false)
                        {
                            BtnNovaRota.Text = "Nova";
                            LimparDados();
                            await DisplayAlert("Informação", "Todos os dados da rota foram gravados.", "Continuar");
                            ConsultarRotas(intIdUsuario);
                            this.SelectedItem = this.Children[1];

                        }
                    }
                    else
                    {
                        await DisplayAlert("Atenção", "Internet indisponível, verifique a conexão e clique em novamente em gravar.", "Continuar");
                    }
              
            }
            catch
            {
                await DisplayAlert("Atenção", "Os transportados não foram associados à rota. Por favor, Clique novamente em gravar.", "Continuar");
                blnErro = true;
            }
        }
        /// <summary>
        /// blnOrigem is set before the modal opens, so OnAppearing, which runs when the modal
        /// closes, knows whether to fill the start address.
        /// </summary>
        private async void OnTapEncontreOrig(object sender, EventArgs e)
        {
            blnOrigem = true;
            await Navigation.PushModalAsync(new EncontrarEndereco());
        }
        /// <summary>
        /// Clearing blnOrigem keeps OnAppearing from writing the chosen address into the start
        /// field.
        /// </summary>
        private async void OnTapEncontreTransp(object sender, EventArgs e)
        {
            blnOrigem = false;
            await Navigation.PushModalAsync(new EncontrarEndereco());
        }
        private void txtTransporte_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 120)
                {

                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Limits the start address to 120 characters; setting Text raises this handler again with
        /// exactly 120, which ends the cut.
        /// </summary>
        private void txtResidencia_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 120)
                {
                    txtResidencia.Text = txtResidencia.Text.Remove(120);
                }
            }
            catch
            {

            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies handlers of this class's PropertyChanged event with the given property name; an
        /// exception thrown by a handler is swallowed.
        /// </summary>
        public void RaisePropertyChanged(string name)
        {
            try
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on first display and again when the address-finder modal closes. App.appEnderecoCep
        /// is copied into txtResidencia only after the start-address tap, and focus then moves to
        /// the weekday picker.
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                if (App.appEnderecoCep != string.Empty)
                {
                    if (blnOrigem == true)
                    {
                        txtResidencia.Text = App.appEnderecoCep;
                        lstDiaSemana.Focus();
                    }
                }

            }
            catch
            {
                DisplayAlert("Internet indisponível", "True.", "Continuar");
            }
        }

    }
}
