/*
 * Plays a driver's route day on the phone and checks the map texts, the monitor row the guardian
 * reads, the e-mail and the push messages. PrepararRota builds an administrator, a driver login, a
 * vehicle, a school, two pupils with one guardian and a route for today's weekday, and keeps the
 * ids and guardian details in fields. IniciarRota logs in and starts the route. Processar then
 * moves the GPS to a stop and taps Processar. Ate and Monitor poll the screen or the database,
 * because timers update both after a delay.
 */
using System.Globalization;
using VelnoZa.Models;
using VelnoZa.Service;

namespace VelnoZa.Tests
{
    /// <summary>The driver's route day: SelecionaCondutorRota, MapaVeiculo (timers, GPS, Processar), the option popup,
    /// the legend and the two undo pages.</summary>
    public class RotaCondutor : Aparelho
    {
        // Homes and school from stubs/Servidor/dados/ceps.json (Av. Paulista, R. Augusta; school at R. Oscar Freire).
        static readonly (double Lat, double Lng)[] Pontos = { (-23.5614, -46.6559), (-23.5534, -46.6537), (-23.5625, -46.67) };

        /// <summary>
        /// The driver's login created in PrepararRota, plus the guardian's e-mail and push token
        /// that Email and Pushes read.
        /// </summary>
        string usuario, senha, tokenResponsavel, emailResponsavel;
        int rota, escola;
        /// <summary>
        /// Pupil ids in stop order: Pedro at stop 1, Lucas at stop 2.
        /// </summary>
        readonly List<int> alunos = new List<int>();

        static T R<T>(Task<T> t) => t.GetAwaiter().GetResult();
        static void R(Task t) => t.GetAwaiter().GetResult();
        /// <summary>
        /// Comma-decimal text for stored coordinates. Processar writes its gps commands with
        /// invariant dots instead.
        /// </summary>
        static string C(double v) => v.ToString(new CultureInfo("pt-BR"));

        /// <summary>Admin, driver with login, vehicle, school, two pupils with one guardian, and today's route
        /// (pupil 1, pupil 2, school), made through the project's client classes.</summary>
        void PrepararRota()
        {
            var adm = CriarAdministrador();
            App.Token_Seguranca_Jwt = "teste";
            int idAdm = R(new DadosAdministrador().GetAdministradorEmailAsync(adm.Email)).ID_USUARIO_ADMINISTRADOR;
            string marca = Guid.NewGuid().ToString("N")[..8];
            string emailCondutor = "cond" + marca + "@exemplo.com.br";
            R(new DadosCondutor().AddCondutorAsync(new CondutorCL { TX_CONDUTOR = "Jose Motorista", ENDERECO_CONDUTOR = "Rua A", TELEFONE_FIXO_CONDUTOR = "1133334444",
                TELEFONE_CELULAR_CONDUTOR = "11988887777", TX_HABILITACAO_CONDUTOR = "123", EMAIL_CONDUTOR = emailCondutor, ID_USUARIO_ADMINISTRADOR = idAdm }));
            int condutor = R(new DadosCondutor().GetCondutorEmailAsync(emailCondutor)).ID_CONDUTOR;
            // Username "MOT" plus the upper-cased tag. The password text matches
            // NR_MOTORISTA_SENHA 4321 stored below.
            usuario = "MOT" + marca.ToUpper(); senha = "4321";
            R(new DadosMotoristaAcesso().AddMotoristaAcessoAsync(new MotoristaAcesso { ID_CONDUTOR = condutor, TX_MOTORISTA_ACESSO = usuario, NR_MOTORISTA_SENHA = 4321, IN_ATIVO = 1 }));
            R(new DadosVeiculo().AddVeiculoAsync(new VeiculoCL { TX_VEICULO = "Van " + marca, TX_PLACA_VEICULO = "ABC1234", ID_USUARIO_ADMINISTRADOR = idAdm }));
            int veiculo = R(new DadosVeiculo().GetVeiculoAsync(0, idAdm))[0].ID_VEICULO;
            R(new DadosInstituicao().AddInstituicaoAsync(new InstituicaoCL { TX_DESCRICAO = "Escola " + marca, TX_ENDERECO = "Rua Oscar Freire", LATITUDE_ENDERECO = C(Pontos[2].Lat),
                LONGITUDE_ENDERECO = C(Pontos[2].Lng), ID_USUARIO_ADMINISTRADOR = idAdm }));
            escola = R(new DadosInstituicao().GetInstituicoesAsync(idAdm, true))[0].ID_INSTITUICAO;
            emailResponsavel = "resp" + marca + "@exemplo.com.br";
            tokenResponsavel = "token" + marca;
            R(new DadosResponsavel().AddResponsavelAsync(new ResponsavelCL { TX_RESPONSAVEL = "Ana Responsavel", E_MAIL_RESPONSAVEL = emailResponsavel, CPF_RESPONSAVEL = NovoCpf(),
                TELEFONE_CELULAR_RESPONSAVEL = "11977776666", ID_PARENTESCO = 2, ID_USUARIO_ADMINISTRADOR = idAdm, TOKEN = tokenResponsavel }));
            int responsavel = R(new DadosResponsavel().GetResponsavelEmailAsync(emailResponsavel)).ID_RESPONSAVEL;
            // DayOfWeek as an int, Sunday 0 through Saturday 6, stored as the route's weekday.
            var dia = (int)DateTime.Today.DayOfWeek;
            R(new DadosRota().AddRotaAsync(new RotaCL { TX_ROTA = "Rota " + marca, ID_DIA_SEMANA = dia, ID_VEICULO = veiculo, ID_CONDUTOR = condutor, ID_USUARIO_ADMINISTRADOR = idAdm }));
            rota = R(new DadosRota().GetRotarDescricaoAsync("Rota " + marca, idAdm)).ID_ROTA;
            for (int i = 0; i < 2; i++)
            {
                string nome = (i == 0 ? "Pedro " : "Lucas ") + marca;
                // Pedro lives at Pontos[0] and Lucas at Pontos[1]; both are linked to the one
                // guardian.
                R(new DadosTransportado().AddTransportadoAsync(new Transportado { NOME_ALUNO = nome, ENDERECO_PARA_TRANSPORTE = "Casa", LATITUDE_ENDERECO_TRANSPORTE = C(Pontos[i].Lat),
                    LONGITUDE_ENDERECO_TRANSPORTE = C(Pontos[i].Lng), ID_INSTITUICAO = escola, ID_TURNO = 1, ID_REGIAO = 1, ID_USUARIO_ADMINISTRADOR = idAdm }));
                int aluno = R(new DadosTransportado().GetTransportadoNomeAsync(nome)).ID_TRANSPORTADO;
                alunos.Add(aluno);
                R(new DadosTransportadoResponsavel().AddTransportadoResponsavelAsync(new TransportadoResponsavel { ID_TRANSPORTADO = aluno, ID_RESPONSAVEL = responsavel }));
                R(new DadosTransportadoRota().AddTransportadoRotaAsync(new TransportadoRota { ID_ROTA = rota, ID_TRANSPORTADO = aluno, SEQUENCIA = i + 1, ORDEM_EMBARQUE = 1 }));
            }
            // The school is stop 3 and has no pupil.
            R(new DadosTransportadoRota().AddTransportadoRotaAsync(new TransportadoRota { ID_ROTA = rota, ID_INSTITUICAO = escola, SEQUENCIA = 3 }));
            Telefone.Tela.Gps = null; // the driver's phone has no position yet (first access set one)
        }

        /// <summary>Logs in as the driver, picks today's route and starts it at the first home (waits for the first target).</summary>
        void IniciarRota()
        {
            Entrar(usuario, senha);
            Fazer("pick lstRota 0");
            Esperar(6500);
            // A position is set before starting because PrepararRota cleared the GPS.
            Fazer("gps -23.5614 -46.6559", "tap Iniciar Serviço", "answer Sim");
            Ate("PRÓXIMO: 1 PEDRO");
        }

        /// <summary>Moves the GPS to a stop and taps Processar, answering the dialogs; then waits for the next-stop loop.</summary>
        string Processar(int ponto, params string[] respostas)
        {
            // Coordinates in invariant culture, so the command has dots, e.g. "gps -23.5614
            // -46.6559".
            Fazer($"gps {Pontos[ponto].Lat.ToString(CultureInfo.InvariantCulture)} {Pontos[ponto].Lng.ToString(CultureInfo.InvariantCulture)}", "tap Processar");
            // Each answer replies to one dialog in order. The school stops pass no answers.
            Fazer(respostas.Select(r => "answer " + r).ToArray());
            return Esperar(6000);
        }

        /// <summary>Polls the screen until it shows the text (timers refresh it), or gives up.</summary>
        string Ate(string texto, int ms = 35000)
        {
            // Checks every 2 s until the text shows up or the time runs out. It returns the screen
            // either way, so the caller's assertion reports what was there.
            for (var fim = DateTime.Now.AddMilliseconds(ms); !Tela.Contains(texto) && DateTime.Now < fim;) Esperar(2000);
            return Tela;
        }

        /// <summary>The latitude in the route's RotaMonitor row (what the guardian's map reads), once it is the expected one.</summary>
        string Monitor(string latitude)
        {
            // Today's opening of the route, found by date text and route id; it exists only after
            // Iniciar Serviço.
            int abertura = R(new DadosRotaAbertura().GetRotaAberturaDataIdRotaAsync(DateTime.Today.ToString("dd-MM-yyyy"), rota)).ID_ROTA_ABERTURA;
            string lida = null;
            // Up to 15 reads one second apart. The loop stops early on the expected latitude and
            // returns the last value read, which is null if no monitor row exists.
            for (int i = 0; i < 15 && lida != latitude; i++, Thread.Sleep(1000))
                lida = R(new DadosRotaMonitor().GetRotaMonitorIdRotaAberturaAsync(abertura))?.LATITUDE_ATUAL;
            return lida;
        }

        /// <summary>
        /// Returns the text of the push messages addressed to the guardian's token, fetched with a
        /// blocking GET.
        /// </summary>
        string Pushes() => new HttpClient().GetStringAsync("https://fcm.googleapis.com/fcm/mensagens/" + tokenResponsavel).Result;

        [Fact]
        public void CondutorFazARotaDoDiaDoEmbarqueAoFimEMonitorSegueGps()
        {
            PrepararRota();
            Entrar(usuario, senha);
            Fazer("pick lstRota 0");
            Esperar(6500);
            // With the GPS cleared, Consultar Mapa fails first. After a gps command it shows Pedro
            // waiting at home.
            Assert.Contains("Não foi possível localizar posição atual", Fazer("tap Consultar Mapa"));
            Fazer("answer Continuar", "gps -23.5614 -46.6559", "tap Consultar Mapa");
            Assert.Contains("Pedro", Esperar(2000));
            Assert.Contains("Aguardando Embarque/Residência cor #FFFF0000", Tela);
            Fazer("tab 0", "tap Iniciar Serviço", "answer Sim");
            Assert.Contains("[3] Legenda", Ate("PRÓXIMO: 1 PEDRO"));
            // The monitor row gets the starting position in comma form.
            Assert.Equal("-23,5614", Monitor("-23,5614"));
            Assert.Contains("PRÓXIMO: 2 LUCAS", Processar(0, "Sim"));
            Assert.Contains("PRÓXIMO: 3 ESCOLA", Processar(1, "Sim"));
            // The school stop is processed twice: first the drop-off, then the pick-up at the
            // school, after which the loop goes back to Pedro.
            Assert.Contains("Desembarque/Instituição cor #FFFFDEAD", Processar(2));
            Assert.Contains("Embarque/Instituição cor #FF9400D3", Processar(2));
            Assert.Contains("PRÓXIMO: 1 PEDRO", Tela);
            // The monitor now holds the school's latitude, the last GPS point.
            Assert.Equal("-23,5625", Monitor("-23,5625"));
            Assert.Matches(@"Pedro \S+ \([^)]+\) Desembarque/Fim Rota cor #FF006400", Processar(0));
            Assert.Contains("PRÓXIMO: 2 LUCAS", Tela);
            Processar(1);
            // After the last drop-off, the end-of-route check asks about sleeping children.
            // VERIFICAR then SIM closes it and e-mails the guardian.
            Assert.Contains("CRIANÇA(S) DORMINDO", Ate("DORMINDO", 10000));
            Fazer("answer VERIFICAR", "answer SIM");
            Assert.Contains("VAZIO ao fim da rota", Email(emailResponsavel));
            var avisos = Pushes();
            // One push per step of the day, from the start to Lucas's drop-off at home.
            foreach (var aviso in new[] { "Inicio da rota", "Pedro embarcou na residência", "Lucas desembarque na escola", "Pedro embarque na escola", "Lucas desembarcou na residência" })
                Assert.Contains(aviso, avisos);
        }

        [Fact]
        public void ParadaProcessadaDesfeitaNoMapaDeCancelamentoENaInstituicao()
        {
            PrepararRota();
            IniciarRota();
            Assert.Contains("PRÓXIMO: 2 LUCAS", Processar(0, "Sim"));
            // Row 0 of the cancel tab offers to undo Pedro's boarding. After Sim, Pedro is the
            // next stop again.
            Fazer("tab 2", "select LstListaTranspRota 0");
            Assert.Contains("CANCELAMENTO de embarque na residência de Pedro", Tela);
            Fazer("answer Sim", "tab 1");
            Assert.Contains("PRÓXIMO: 1 PEDRO", Esperar(6000));
            Processar(0, "Sim");
            Processar(1, "Sim");
            Assert.Contains("Desembarque/Instituição", Processar(2));
            Fazer("tab 2", "tap Instituições");
            // Both pupils were dropped at the school, so the school list offers to cancel two
            // drop-offs.
            Assert.Contains("Desembarque(Cancelar) = 2", Esperar(1000));
            Fazer("select LstListaEscola 0", "answer Sim");
            Assert.Contains("LstListaEscola: 0 linhas", Esperar(2000));
            Fazer("back", "tab 1");
            // After the undo, the school drop-off pin is gone and the pupils show as boarded at
            // home.
            Assert.DoesNotContain("Desembarque/Instituição", Ate("Embarcado/Residência cor #FFFFFF00"));
        }

        [Fact]
        public void ProximaParadaPulaAusenteECorDoPinoSegueAusencia()
        {
            PrepararRota();
            var ausencia = new DadosTransportadoRetiradoRota();
            R(ausencia.AddTransportadoRetiradoRotaAsync(new TransportadoRetiradoRota { ID_TRANSPORTADO = alunos[0], ID_INSTITUICAO = escola, ID_STATUS_AUSENCIA = 1,
                DATA_SUSPENSAO = DateTime.Today.ToString("dd-MM-yyyy"), ORIGEM = 1, NOME_ALUNO = "", TX_STATUS = "" }));
            Entrar(usuario, senha);
            Assert.Contains("AUSENTE ROTA DO DIA", Fazer("pick lstRota 0"));
            Fazer("answer Continuar");
            // Lucas's return absence is added only after the route list was shown; selecting a row
            // still reports it.
            R(ausencia.AddTransportadoRetiradoRotaAsync(new TransportadoRetiradoRota { ID_TRANSPORTADO = alunos[1], ID_INSTITUICAO = escola, ID_STATUS_AUSENCIA = 3,
                DATA_SUSPENSAO = DateTime.Today.ToString("dd-MM-yyyy"), ORIGEM = 1, NOME_ALUNO = "", TX_STATUS = "" }));
            Assert.Contains("AUSENTE RETORNO", Fazer("select LstListaTranspRota 0"));
            Assert.Contains("LstListaTranspRota: 2 linhas", Fazer("answer Continuar"));
            Esperar(6500);
            Fazer("gps -23.5614 -46.6559", "tap Iniciar Serviço", "answer Sim");
            Ate("PRÓXIMO: 2 LUCAS");
            // Stop 1 is skipped because Pedro is absent all day, while Lucas, absent only on
            // return, is still the next pick-up.
            Assert.DoesNotContain("PRÓXIMO: 1", Tela);
            Assert.Matches(@"Pedro \S+ \([^)]+\) AUSENTE ROTA DO DIA cor #FF008B8B", Tela);
            Assert.Matches(@"Lucas \S+ \([^)]+\) AUSENTE RETORNO cor #FFFF0000", Tela);
        }

        [Fact]
        public void RetornoPedidoDeNovoPeloResponsavelAvisaOResponsavel()
        {
            PrepararRota();
            R(new DadosTransportadoRetiradoRota().AddTransportadoRetiradoRotaAsync(new TransportadoRetiradoRota { ID_TRANSPORTADO = alunos[1], ID_INSTITUICAO = escola, ID_STATUS_AUSENCIA = 3,
                DATA_SUSPENSAO = DateTime.Today.ToString("dd-MM-yyyy"), ORIGEM = 1, NOME_ALUNO = "", TX_STATUS = "" }));
            Entrar(usuario, senha);
            Assert.Contains("AUSENTE RETORNO", Fazer("pick lstRota 0"));
            Fazer("answer Continuar");
            Esperar(6500);
            Fazer("gps -23.5614 -46.6559", "tap Iniciar Serviço", "answer Sim");
            Ate("PRÓXIMO: 1 PEDRO");
            // On the cancel tab, row 1 offers to undo the no-return request. After Sim, the
            // guardian is told that the return boarding was requested.
            Assert.Contains("solicitação de não retorno", Fazer("tab 2", "select LstListaTranspRota 1"));
            Fazer("answer Sim");
            Assert.Contains("Lucas solicitou o embarque de retorno", Pushes());
        }

        [Fact]
        public void OpcoesDoMapaAvisamResponsavelELegendaMostraPinos()
        {
            PrepararRota();
            IniciarRota();
            Pushes();
            // A long tap on the map opens the options. Each option is chosen, and after a wait the
            // push text is read.
            string Aviso(string opcao) { Fazer("tap mapa longo", "tap " + opcao); Esperar(3000); return Pushes(); }
            Assert.Contains("ESTAMOS ATRASADOS", Aviso("Atrasado"));
            Assert.Contains("PROBLEMAS MECÂNICOS", Aviso("Veículo quebrado"));
            Assert.Contains("SITUAÇÃO DA ROTA NORMALIZADA", Aviso("Rota normalizada"));
            // The GPS toggle shows a message rather than sending a push.
            Assert.Contains("Atualização do GPS desativada.", Fazer("tap mapa longo", "tap GPS (ativar/desativar)"));
            // A tap on the map shows the guardian's name.
            Assert.Contains("Ana Responsavel", Fazer("tap mapa"));
            Fazer("tap Sair");
            // The legend lists nine pin states, including the out-of-route state.
            Assert.Contains("listLegenda: 9 linhas", Fazer("tab 3"));
            Assert.Contains("Fora Rota do Dia", Tela);
        }
    }
}
