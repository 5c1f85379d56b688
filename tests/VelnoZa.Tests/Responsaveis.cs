/*
 * Tests the guardian's and administrator's side of a running route: following the vehicle,
 * absences and push messages. Preparar builds all data through the client classes and stores the
 * ids and credentials in fields that the tests read afterwards. It can also open today's route as
 * if a driver had started it, and it can create the guardian's login by first access. Mover then
 * changes the vehicle position in the monitor row, while Conduzir logs in a real driver instead.
 * Tests log in as guardian, administrator or driver and check the screen text with Ver.
 */
using System.Globalization;
using VelnoZa.Models;
using VelnoZa.Service;

namespace VelnoZa.Tests
{
    /// <summary>The guardian follows the vehicle and reports absences, the administrator lists them; push messages.</summary>
    public class Responsaveis : Aparelho
    {
        // Places of the CEP data: the vehicle's start and next position, the pupil's home, the school.
        static readonly double[] Veiculo = { -23.5786, -46.6869 }, Andou = { -23.5625, -46.67 }, Casa = { -23.5534, -46.6537 }, Escola = { -23.5471, -46.6456 };
        /// <summary>
        /// pt-BR formatting gives decimal commas: -23.5534 becomes "-23,5534", the form the
        /// coordinates are stored in, while the map text shows dots.
        /// </summary>
        static string G(double v) => v.ToString(new CultureInfo("pt-BR"));
        /// <summary>
        /// Waits synchronously on the client tasks because these tests are synchronous. GetResult
        /// rethrows the task's own exception rather than an AggregateException.
        /// </summary>
        static T R<T>(Task<T> t) => t.GetAwaiter().GetResult();
        static void R(Task t) => t.GetAwaiter().GetResult();
        /// <summary>
        /// Dates as dd-MM-yyyy: Data(0) is today and Data(1) is tomorrow. The date-picker commands
        /// take the same text with slashes.
        /// </summary>
        static string Data(int dias) => DateTime.Today.AddDays(dias).ToString("dd-MM-yyyy");

        (string Usuario, string Senha, string Email) adm, resp;
        /// <summary>
        /// abertura is the id of today's route opening. It stays 0 when Preparar doesn't open the
        /// route, so Mover works only after an opened Preparar.
        /// </summary>
        int admId, abertura;
        /// <summary>
        /// Names and ids of the guardian's pupils in stop order: index 0 is at stop 3, index 1 at
        /// stop 4.
        /// </summary>
        readonly List<string> nomes = new();
        /// <summary>
        /// outro is the pupil at stop 1, who has no link to the guardian. condutor is the driver's
        /// e-mail that Conduzir uses.
        /// </summary>
        string outro, condutor;
        readonly List<int> alunos = new();

        /// <summary>Administrator by first access; guardian, school, pupils (the guardian's at stops 3, 4…; another at stop 1),
        /// driver and route through the client classes; the route opened today with the vehicle at Veiculo, stop 1 done,
        /// and absences for today of the guardian's pupils; then the guardian's login by first access as Responsável.</summary>
        void Preparar(int[] ausenciasHoje, bool acessoResponsavel = true, bool aberta = true)
        {
            adm = CriarAdministrador();
            App.Token_Seguranca_Jwt = "teste";
            admId = R(new DadosAdministrador().GetAdministradorEmailAsync(adm.Email)).ID_USUARIO_ADMINISTRADOR;
            // Upper-case six-character tag shared by every name created here; the e-mails use it
            // in lower case.
            var id = Guid.NewGuid().ToString("N")[..6].ToUpper();
            var email = "resp" + id.ToLower() + "@exemplo.com.br";
            R(new DadosResponsavel().AddResponsavelAsync(new ResponsavelCL { TX_RESPONSAVEL = "Ana Souza " + id, E_MAIL_RESPONSAVEL = email, CPF_RESPONSAVEL = NovoCpf(), TELEFONE_CELULAR_RESPONSAVEL = "11.98765.4321", ID_PARENTESCO = 2, ID_USUARIO_ADMINISTRADOR = admId, TOKEN = "" }));
            int idResp = R(new DadosResponsavel().GetResponsavelEmailAsync(email)).ID_RESPONSAVEL;
            R(new DadosInstituicao().AddInstituicaoAsync(new InstituicaoCL { TX_DESCRICAO = "Escola " + id, TX_ENDERECO = "Rua da Consolação", LATITUDE_ENDERECO = G(Escola[0]), LONGITUDE_ENDERECO = G(Escola[1]), ID_USUARIO_ADMINISTRADOR = admId }));
            // [0] is this school, because the administrator is new and has no other.
            int escola = R(new DadosInstituicao().GetInstituicoesAsync(admId, true))[0].ID_INSTITUICAO;
            R(new DadosCondutor().AddCondutorAsync(new CondutorCL { TX_CONDUTOR = "Carlos " + id, EMAIL_CONDUTOR = condutor = "cond" + id.ToLower() + "@exemplo.com.br", TELEFONE_CELULAR_CONDUTOR = "11977776666", ID_USUARIO_ADMINISTRADOR = admId }));
            R(new DadosRota().AddRotaAsync(new RotaCL { TX_ROTA = "Manhã " + id, ID_CONDUTOR = R(new DadosCondutor().GetCondutorAsync(admId))[0].ID_CONDUTOR, ID_USUARIO_ADMINISTRADOR = admId }));
            int rota = R(new DadosRota().GetRotarDescricaoAsync("Manhã " + id, admId)).ID_ROTA;
            // The school comes after all pupils. With one status, the stops are 1 for the other
            // pupil, 3 for the guardian's pupil and 4 for the school; stop 2 holds no one.
            var paradas = new List<TransportadoRota> { new() { ID_ROTA = rota, ID_INSTITUICAO = escola, SEQUENCIA = ausenciasHoje.Length + 3 } };
            for (int i = 0; i <= ausenciasHoje.Length; i++)
            {
                // i = 0: the other pupil at stop 1; then the guardian's pupils
                var nome = (i == 0 ? "Bruno Lima " : "Pedro " + "ABCD"[i] + " Souza ") + id;
                var t = new Transportado { NOME_ALUNO = nome, ID_INSTITUICAO = escola, LATITUDE_ENDERECO_TRANSPORTE = G(Casa[0]), LONGITUDE_ENDERECO_TRANSPORTE = G(Casa[1]), ID_USUARIO_ADMINISTRADOR = admId, ID_TURNO = 1 };
                // Sets every property whose name ends in _IDA_VOLTA to 1 without naming them one
                // by one.
                foreach (var p in typeof(Transportado).GetProperties().Where(p => p.Name.EndsWith("_IDA_VOLTA"))) p.SetValue(t, 1);
                R(new DadosTransportado().AddTransportadoAsync(t));
                int aluno = R(new DadosTransportado().GetTransportadoNomeAsync(nome)).ID_TRANSPORTADO;
                paradas.Add(new TransportadoRota { ID_ROTA = rota, ID_TRANSPORTADO = aluno, ID_INSTITUICAO = escola, SEQUENCIA = i == 0 ? 1 : i + 2 });
                if (i == 0) { outro = nome; continue; }
                nomes.Add(nome); alunos.Add(aluno);
                R(new DadosTransportadoResponsavel().AddTransportadoResponsavelAsync(new TransportadoResponsavel { ID_RESPONSAVEL = idResp, ID_TRANSPORTADO = aluno }));
                // A status of 0 writes no absence row. Any positive value becomes today's absence
                // with that status and ORIGEM 2.
                if (ausenciasHoje[i - 1] > 0)
                    R(new DadosTransportadoRetiradoRota().AddTransportadoRetiradoRotaAsync(new TransportadoRetiradoRota { ID_TRANSPORTADO = aluno, ID_INSTITUICAO = escola, NOME_ALUNO = "", DATA_SUSPENSAO = Data(0), ID_STATUS_AUSENCIA = ausenciasHoje[i - 1], TX_STATUS = "", ORIGEM = 2 }));
            }
            foreach (var p in paradas) R(new DadosTransportadoRota().AddTransportadoRotaAsync(p));
            if (aberta)
            {
                // What the driver's "Iniciar Serviço" and first GPS fix leave behind
                R(new DadosRotaAbertura().AddRotaAberturaAsync(new Rota_Abertura { ID_ROTA = rota, DATA_HORA_ABERTURA = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"), LATITUDE_ABERTURA = G(Veiculo[0]), LONGITUDE_ABERTURA = G(Veiculo[1]) }));
                // The opening is read back by today's date and the route, and its id keys the
                // monitor and processed-sequence rows.
                abertura = R(new DadosRotaAbertura().GetRotaAberturaDataIdRotaAsync(Data(0), rota)).ID_ROTA_ABERTURA;
                // The monitor starts at Veiculo with SEQUENCIA_ATUAL 2, and stop 1 is marked
                // processed, so the guardian's first pupil at stop 3 is the next pupil to board.
                R(new DadosRotaMonitor().AddRotaMonitorAsync(new RotaMonitor { ID_ROTA_ABERTURA = abertura, ID_ROTA = rota, LATITUDE_ATUAL = G(Veiculo[0]), LONGUTUDE_ATUAL = G(Veiculo[1]), SEQUENCIA_ATUAL = 2 }));
                R(new DadosSequenciaProcessada().AddRotaSequenciaProcessadaAsync(new RotaSequenciaProcessada { ID_ROTA_ABERTURA = abertura, ROTA_SEQUENCIA = 1 }));
            }
            if (!acessoResponsavel) return;
            Fazer("tap Primeiro acesso");
            Esperar(2500);
            // First access as user type 2 generates credentials for the guardian's e-mail, and
            // Credenciais reads them back.
            Fazer("tap Retornar", "pick lstTipoUsuario 2", "type txEmail " + email, "tap Gerar Acesso", "answer Próximo", "tap Sair");
            resp = Credenciais(email);
        }

        /// <summary>The vehicle moves: the monitor row gets the driver's new position.</summary>
        void Mover(double[] posicao)
        {
            // Reads the single monitor row of the opening and rewrites only the coordinates, so
            // SEQUENCIA_ATUAL keeps the value Preparar gave it.
            var monitor = R(new DadosRotaMonitor().GetRotaMonitorIdRotaAberturaAsync(abertura));
            monitor.LATITUDE_ATUAL = G(posicao[0]); monitor.LONGUTUDE_ATUAL = G(posicao[1]);
            R(new DadosRotaMonitor().UpdateRotaMonitorAsync(monitor));
        }

        /// <summary>The driver's first access and login; the route started; its cancel tab (CancelaMapaVeiculo) shown.</summary>
        void Conduzir()
        {
            Fazer("tap Primeiro acesso");
            Esperar(2500);
            // The driver gets credentials the same way, as user type 1, then picks the first route
            // and starts it with a confirmation in between.
            Fazer("tap Retornar", "pick lstTipoUsuario 1", "type txEmail " + condutor, "tap Gerar Acesso", "answer Próximo", "tap Sair");
            var (usuario, senha, _) = Credenciais(condutor);
            Entrar(usuario, senha);
            Fazer("pick lstRota 0", "tap Iniciar Serviço");
            Esperar(3000);
            Fazer("answer Sim");
            Esperar(3000);
            Fazer("tab 2");
        }

        /// <summary>
        /// The failure message carries the whole screen, so a missing text can be compared with
        /// what was shown.
        /// </summary>
        void Ver(string texto) => Assert.True(Tela.Contains(texto), "sem " + texto + " em:\n" + Tela);

        /// <summary>
        /// Asks the directions client for the route from a point to the pupil's home and returns
        /// the first leg's duration text, the text the guardian's map is expected to show.
        /// </summary>
        static string Estimativa(double[] de) => R(new DadosTempoDistanciaPontosParada().GetTempoDistanciaPontosParadaLegsAsync(de[0], de[1], Casa[0], Casa[1])).routes[0].legs[0].duration.text;

        [Fact]
        public void ResponsavelAcompanhaVeiculoQueSeMoveComEstimativaDeChegada()
        {
            Preparar(new[] { 0 });
            Entrar(resp.Usuario, resp.Senha);
            Fazer("menu", "select lstMenu 0"); // Acompanhar
            Ver("MapaResponsavelInterativo");
            Esperar(6000);
            // The street name comes from the vehicle's position. After Mover it must change to the
            // street of the new point.
            Ver("Avenida Brigadeiro Faria Lima");
            Ver(nomes[0] + " (-23.5534,-46.6537) Residência");
            Ver("Você é o próximo a embarcar. Chegada estimada em " + Estimativa(Veiculo));
            Mover(Andou);
            Esperar(6000);
            Ver("Rua Oscar Freire");
            // After the move, the vehicle pin shows the new coordinates with dot decimals.
            Ver("(-23.5625,-46.67) Clique para maiores informações");
        }

        [Fact]
        public void AusenciaDeAmanhaInformadaPeloResponsavelApareceParaOAdministradorEECancelada()
        {
            Preparar(new[] { 0 });
            Entrar(resp.Usuario, resp.Senha);
            Fazer("menu", "select lstMenu 1", "answer Continuar", "pick lstRestricao 0", "date pckData " + Data(1).Replace('-', '/'), "tap Informar");
            // The confirmation names the pupil and the dashed date.
            Ver("para " + nomes[0] + " para a data " + Data(1));
            Fazer("answer Sim");
            Ver("A data foi programada com sucesso.");
            Fazer("answer Continuar", "menu", "select lstMenu 5");
            // Each menu entry chosen before Entrar here is followed by a new login as the other
            // user.
            Entrar(adm.Usuario, adm.Senha);
            Fazer("answer Continuar", "menu", "select lstMenu 7");
            Ver(nomes[0] + " | AUSENTE");
            Ver(Data(1));
            // No pupil picked (the administrator has two)
            Fazer("pick lstRestricao 0", "tap Informar");
            Ver("Favor escolher uma aluno na lista.");
            Fazer("answer Continuar", "menu", "select lstMenu 16");
            Entrar(resp.Usuario, resp.Senha);
            Fazer("menu", "select lstMenu 1", "select lvAluno 0", "answer Sim");
            Ver("Programação retirada com sucesso.");
            // Once the programmed absence is removed, tomorrow's date must be gone from the screen
            // shown after the dialog.
            Assert.DoesNotContain(Data(1), Fazer("answer Continuar"));
        }

        [Fact]
        public void PushDoCondutorAoResponsavelApareceNoProximoLogin()
        {
            // The route is left closed so that the driver opens it through Conduzir.
            Preparar(new[] { 0 }, aberta: false);
            Entrar(resp.Usuario, resp.Senha); // saves this phone's push token for the guardian
            Fazer("menu", "select lstMenu 5");
            Conduzir();
            Fazer("select LstListaTranspRota 1");
            Ver("Confirma embarque de " + nomes[0]);
            // The notification is looked for in the text of the answer plus the following wait,
            // since it may show up in either.
            Assert.Contains("[notificacao] Sr(a) Responsável: eBus On-Line : Pedro embarcou na residência.", Fazer("answer Sim") + Esperar(3000));
            Fazer("menu", "select lstMenu 3");
            // The same message then appears as an alert under menu entry 3.
            Ver("alerta \"Atenção\": eBus On-Line : Pedro embarcou na residência.");
        }

        [Fact]
        public void ListaDeOperacaoFechadaPeloCondutorNaoGravaRestricao()
        {
            // No guardian login and no opened route: only the driver acts.
            Preparar(new[] { 0 }, false, false);
            Conduzir();
            // Answering Não to the boarding confirmation marks the pupil as out of the home
            // pick-up.
            Fazer("select LstListaTranspRota 1", "answer Não");
            Ver("Fora Embarque Residência");
            Fazer("back");
            Assert.DoesNotContain("retirado(a) somente do embarque", Tela);
            // Leaving the list with back must not have written any absence for today for that
            // pupil.
            Assert.Empty(R(new DadosTransportadoRetiradoRota().GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(Data(0), alunos[0], 0, 0, 0)));
        }

        [Theory]
        [InlineData(1, "Aluno fora da rota do dia. Monitoramento cancelado nesta rota.")]
        [InlineData(2, "Aluno fora do embarque na residência. Monitoramento cancelado nesta rota.")]
        [InlineData(3, "Você é o próximo a embarcar.")] // no return only: the morning pick-up goes on
        public void AusenciaDeHojeDecideOMapaDoResponsavel(int ausencia, string texto)
        {
            // Only the guardian's first pupil gets the status, and the map message shown depends
            // on it.
            Preparar(new[] { ausencia });
            Entrar(resp.Usuario, resp.Senha);
            Fazer("menu", "select lstMenu 0"); // Acompanhar
            Esperar(6000);
            Ver(texto);
        }

        [Fact]
        public void StatusDeAusenciaNaoPassaParaOOutroAlunoDoResponsavel()
        {
            // Status 2 for the first pupil and none for the second: the second pupil's pin must
            // show the plain home state and the info prompt, not the first pupil's absence.
            Preparar(new[] { 2, 0 });
            Entrar(resp.Usuario, resp.Senha);
            Fazer("menu", "select lstMenu 0"); // Acompanhar
            Esperar(6000);
            Ver(nomes[1] + " (-23.5534,-46.6537) Residência");
            Ver("Clique para maiores informações");
        }

        [Fact]
        public void ContagemDeMinutosParteDaDuracaoDoDirections()
        {
            Preparar(new[] { 0 });
            Entrar(resp.Usuario, resp.Senha);
            Fazer("menu", "select lstMenu 0"); // Acompanhar
            // Expected count: the leg's duration in seconds divided by 60, minus one after the
            // wait of just over a minute, then rounded; 600 s gives 10 − 1 = 9 Minutos.
            var segundos = R(new DadosTempoDistanciaPontosParada().GetTempoDistanciaPontosParadaLegsAsync(Veiculo[0], Veiculo[1], Casa[0], Casa[1])).routes[0].legs[0].duration.value;
            Esperar(67000);
            Ver("Você é o próximo a embarcar. Chegada estimada em " + Math.Round(segundos / 60.0 - 1) + " Minutos.");
        }

        [Fact]
        public void AvisoGravadoParaOAlunoEscolhidoENaoParaOAvisoTocado()
        {
            Preparar(new[] { 0 }, false);
            // An absence two days ahead already exists for the guardian's pupil, so its row is in
            // lvAluno.
            R(new DadosTransportadoRetiradoRota().AddTransportadoRetiradoRotaAsync(new TransportadoRetiradoRota { ID_TRANSPORTADO = alunos[0], NOME_ALUNO = "", DATA_SUSPENSAO = Data(2), ID_STATUS_AUSENCIA = 1, TX_STATUS = "", ORIGEM = 1 }));
            Entrar(adm.Usuario, adm.Senha);
            // A pupil is chosen in lstAluno, then the existing row in lvAluno is tapped and
            // declined. The saved absence must belong to the pupil chosen in the picker.
            Fazer("answer Continuar", "menu", "select lstMenu 7", "pick lstAluno 0", "pick lstRestricao 0", "date pckData " + Data(1).Replace('-', '/'),
                "select lvAluno 0", "answer Não", "tap Informar", "answer Sim", "answer Continuar");
            Ver(outro + " | AUSENTE"); // a row of the list, not the picker
        }
    }
}
