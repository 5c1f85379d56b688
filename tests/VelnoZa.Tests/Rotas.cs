/*
 * Drives the route screens end to end through the Aparelho base: Fazer sends scripted UI commands,
 * Tela holds the screen text that the asserts read, and the server is checked through the
 * project's Dados* client classes. Each test first builds fresh data with Preparar, which fills
 * adm and escola for the helpers that follow. Hand-built routes are covered through NovaRota, and
 * automatic generation through Gerar, which can run a second time over the same data.
 */
using VelnoZa.Models;
using VelnoZa.Service;

namespace VelnoZa.Tests
{
    public class Rotas : Aparelho
    {
        /// <summary>
        /// Id of the administrator and of the school from the last Preparar run; Alunos,
        /// RotasGravadas and Paradas depend on them, so Preparar must run first.
        /// </summary>
        int adm, escola;

        /// <summary>Adds pupils of the school in region 2 (Sul), going both ways on Mondays.</summary>
        void Alunos(int turno, params (string Nome, string Lat, string Lng)[] alunos)
        {
            // Each insert is waited on before the next one, so pupils reach the server in the
            // order given.
            foreach (var (nome, lat, lng) in alunos)
                new DadosTransportado().AddTransportadoAsync(new Transportado { NOME_ALUNO = nome, ID_INSTITUICAO = escola, ID_REGIAO = 2, ID_TURNO = turno, IN_SEGUNDA_IDA_VOLTA = 1,
                    LATITUDE_ENDERECO_TRANSPORTE = lat, LONGITUDE_ENDERECO_TRANSPORTE = lng, ID_USUARIO_ADMINISTRADOR = adm }).Wait();
        }

        /// <summary>An administrator at the menu with a driver, a vehicle, a school on Avenida Paulista and the pupils
        /// Ana and Bruno (shift 1) and Carla (shift 2 unless told), all made through the project's client classes.</summary>
        void Preparar(int turnoCarla = 2)
        {
            var (usuario, senha, email) = CriarAdministrador();
            App.Token_Seguranca_Jwt = "teste";
            // CriarAdministrador gives back only the credentials, so the administrator id is
            // looked up by email.
            adm = new DadosAdministrador().GetAdministradorEmailAsync(email).Result.ID_USUARIO_ADMINISTRADOR;
            // The "c" prefix keeps the driver's email apart from the administrator's.
            new DadosCondutor().AddCondutorAsync(new CondutorCL { TX_CONDUTOR = "Carlos Motorista", EMAIL_CONDUTOR = "c" + email, ID_USUARIO_ADMINISTRADOR = adm }).Wait();
            new DadosVeiculo().AddVeiculoAsync(new VeiculoCL { TX_VEICULO = "Van Azul", TX_PLACA_VEICULO = "ABC1D23", ID_USUARIO_ADMINISTRADOR = adm }).Wait();
            new DadosInstituicao().AddInstituicaoAsync(new InstituicaoCL { TX_DESCRICAO = "Escola Paulista", LATITUDE_ENDERECO = "-23,5614", LONGITUDE_ENDERECO = "-46,6559", ID_USUARIO_ADMINISTRADOR = adm }).Wait();
            // Only one school was added for this administrator, so index 0 is taken as it.
            escola = new DadosInstituicao().GetInstituicoesAsync(adm, true).Result[0].ID_INSTITUICAO;
            Alunos(1, ("Ana Souza", "-23,5534", "-46,6537"), ("Bruno Lima", "-23,5625", "-46,67"));
            Alunos(turnoCarla, ("Carla Dias", "-23,5471", "-46,6456"));
            // Logs in only after all data exists, so the screens load the complete set.
            Entrar(usuario, senha);
            Fazer("answer Continuar");
        }

        /// <summary>Rotas Editar, a new route with description, Monday and the vehicle; the driver only when asked.</summary>
        void NovaRota(string descricao, bool condutor = true)
        {
            Preparar();
            // Menu entry 5 is followed by a notice, which "answer Continuar" closes before tapping
            // Nova.
            Fazer("menu", "select lstMenu 5", "answer Continuar", "tap Nova", "pick lstDiaSemana 0", "type txDescricao " + descricao, "pick lstVeiculo 0");
            if (condutor) Fazer("pick lstCondutor 0");
            Fazer("tab 1");
        }

        [Fact]
        public void RotaMontadaAManoVoltaNaConsultaComParadasEmOrdemEEditadaEExcluida()
        {
            NovaRota("Rota Manha");
            // Rows 0, 1 and 3 are Ana, Bruno and the school, so Carla at row 2 stays out; the
            // consultation list then shows three stops in the order they were picked.
            Fazer("select LstTransportadoRota 0", "select LstTransportadoRota 1", "select LstTransportadoRota 3", "tab 0", "tap Gravar");
            Assert.Contains("Todos os dados da rota foram gravados.", Tela);
            Fazer("answer Continuar", "select LstListaRota 0");
            Assert.Contains("LstTransportadoConsulta: 3 linhas\n  [0] Ana Souza\n  [1] Bruno Lima\n  [2] Escola Paulista", Tela);
            Fazer("tap Editar");
            Assert.Contains("LstTransportadoRota: 4 linhas", Tela);
            // Removing row 0 of the stops in the route (Ana, after confirming) should leave Bruno
            // and the school after the description is changed and saved.
            Fazer("select LstTransportadoNaRota 0", "answer Sim", "tab 0", "type txDescricao Rota Tarde", "tap Gravar", "answer Continuar", "select LstListaRota 0");
            Assert.Contains("txDescricao = \"Rota Tarde\"", Tela);
            Assert.Contains("LstTransportadoConsulta: 2 linhas\n  [0] Bruno Lima\n  [1] Escola Paulista", Tela);
            Fazer("tap Editar", "tab 0", "tap Excluir", "answer Sim");
            Assert.Contains("Todos os dados removidos.", Tela);
            // After deletion the server holds no route for this administrator.
            Assert.Empty(new DadosRota().GetRotasAdministrador(adm, true).Result);
        }

        [Fact]
        public void GravarRecusaRotaSemCondutorEEscolaSemAluno()
        {
            NovaRota("Rota Sem", false);
            // Only the school is chosen, so both checks can fail; the driver check comes first and
            // the missing-pupil check only after a driver is picked.
            Fazer("select LstTransportadoRota 3", "tab 0", "tap Gravar");
            Assert.Contains("\"Atenção\": Escolha o condutor", Tela);
            Fazer("answer Continuar", "pick lstCondutor 0", "tap Gravar");
            Assert.Contains("\"ERROS NA MONTAGEM\": Escola Paulista - NÃO possui aluno.", Tela);
        }

        [Fact]
        public void SequenciaImparEntraEntreParadasParRecusadaERetiradaRenumera()
        {
            NovaRota("Rota Seq");
            // Stops get even sequence numbers. Typing the odd 3 before picking Bruno puts him
            // between Ana (2) and the school (4), and the list is renumbered to 2, 4, 6.
            Fazer("select LstTransportadoRota 0", "select LstTransportadoRota 3", "type EntInformada 3", "select LstTransportadoRota 1");
            Assert.Contains("[0] Ana Souza | 2\n  [1] Bruno Lima | 4\n  [2] Escola Paulista | 6", Tela);
            // An even value is refused and the field is cleared.
            Assert.Contains("EntInformada = \"\"", Fazer("type EntInformada 4"));
            // After 9 the field shows 8, the next even number after the last stop (6).
            Assert.Contains("EntInformada = \"8\"", Fazer("type EntInformada 9"));
            // With Ana removed, the stops become 2 and 4, and the field offers 6.
            Fazer("select LstTransportadoNaRota 0", "answer Sim");
            Assert.Contains("[0] Bruno Lima | 2\n  [1] Escola Paulista | 4", Tela);
            Assert.Contains("EntInformada = \"6\"", Tela);
        }

        [Fact]
        public void SegundoEmbarqueNaoPassaParaARotaSeguinte()
        {
            NovaRota("Rota Um");
            // Rota Um gets Ana and the school, Rota Dois gets Bruno and the school, both saved
            // with the boarding-order switch on.
            Fazer("switch swOrdemEmbarque on", "select LstTransportadoRota 0", "select LstTransportadoRota 3", "tab 0", "tap Gravar", "answer Continuar",
                "tab 0", "tap Nova", "pick lstDiaSemana 0", "type txDescricao Rota Dois", "pick lstVeiculo 0", "pick lstCondutor 0", "tab 1",
                "select LstTransportadoRota 1", "select LstTransportadoRota 3", "tab 0", "tap Gravar", "answer Continuar");
            var rotas = new DadosRota().GetRotasAdministrador(adm, true).Result.ToDictionary(r => r.TX_ROTA, r => r.ID_ROTA);
            // The school entry is filtered out by requiring a positive ID_TRANSPORTADO; Single
            // fails unless exactly one pupil remains.
            int Ordem(string rota) => new DadosTransportadoRota().GetTransportadoDaRotaAsync(rotas[rota], true).Result.Single(t => t.ID_TRANSPORTADO > 0).ORDEM_EMBARQUE;
            // The second route starts its boarding order again at 1 instead of going on from Rota
            // Um.
            Assert.Equal((2, 1), (Ordem("Rota Um"), Ordem("Rota Dois")));
        }

        /// <summary>Generates the three Monday routes of region Sul from Avenida Paulista (for a new administrator, unless again).</summary>
        void Gerar(bool novamente = false, int turnoCarla = 2)
        {
            if (!novamente) Preparar(turnoCarla);
            Fazer("menu", "select lstMenu 6", "answer Continuar");
            // Only the first visit for a new administrator shows this extra notice.
            if (!novamente) Fazer("answer Continuar");
            // Region row 1 is Sul, the region used by Alunos.
            Fazer("type txtResidencia Avenida Paulista, São Paulo", "pick lstDiaSemana 0", "pick lstCondutor 0", "pick lstVeiculo 0", "pick lstRegiao 1",
                "tap Nova", "tap Gerar Rotas", "answer Continuar", "answer Sim");
        }

        [Fact]
        public void RotasAutomaticasGeradasPorDistanciaMostramMapaListaESaoGravadas()
        {
            Gerar();
            // Coordinates saved with commas come back with dots, and each stop shows its position
            // number.
            Assert.Contains("Escola Paulista (-23.5614,-46.6559) 1, Ana Souza (-23.5534,-46.6537) 2, Bruno Lima (-23.5625,-46.67) 3, Escola Paulista (-23.5614,-46.6559) 5, Carla Dias (-23.5471,-46.6456) 4", Fazer("tab 3"));
            Assert.Contains("Ana Souza (-23.5534,-46.6537) 1, Bruno Lima (-23.5625,-46.67) 2", Fazer("tab 2"));
            Fazer("tap mapa");
            Assert.Contains("[0] 1 | Ana Souza | Ida/Volta\n  [1] 2 | Bruno Lima | Ida/Volta\n  [2] 3 | Escola Paulista", Tela);
            // Names follow "2.N Segunda Sul Rota N".
            Assert.Equal(new[] { "2.1 Segunda Sul Rota 1", "2.2 Segunda Sul Rota 2", "2.3 Segunda Sul Rota 3" }, RotasGravadas());
        }

        /// <summary>The names of the administrator's routes on the server, in order.</summary>
        IEnumerable<string> RotasGravadas() => new DadosRota().GetRotasAdministrador(adm, true).Result.Select(r => r.TX_ROTA).OrderBy(n => n);

        [Fact]
        public void RotasAutomaticasComTodosNoTurno1GravamTambemARota3SemParadas()
        {
            Gerar(turnoCarla: 1);
            Assert.DoesNotContain("Falha ao gerar a rota", Tela);
            // With nobody on shift 2 the third route is still listed and saved, with no stops.
            Assert.Contains("[4]* Rota 3", Fazer("tab 4"));
            Assert.Equal(new[] { "2.1 Segunda Sul Rota 1", "2.2 Segunda Sul Rota 2", "2.3 Segunda Sul Rota 3" }, RotasGravadas());
        }

        /// <summary>
        /// Looks the route up by its saved name, then counts its pupil and school entries.
        /// </summary>
        int Paradas(string rota) => new DadosTransportadoRota().GetTransportadoRotaIdRotaAlunosEscola(new DadosRota().GetRotarDescricaoAsync(rota, adm).Result.ID_ROTA).Result.Count;

        [Fact]
        public void RegerarComNovosAlunosDoTurno1MantemARota3QueNaoMudou()
        {
            Gerar();
            // Seven more shift-1 pupils near the others, with latitudes "-23,551" to "-23,557".
            Alunos(1, Enumerable.Range(1, 7).Select(i => ("Aluno " + i, "-23,55" + i, "-46,66" + i)).ToArray());
            Gerar(true);
            // 10 = Ana, Bruno and the seven new pupils plus the school.
            Assert.Equal(10, Paradas("2.1 Segunda Sul Rota 1"));
            // Route 3 keeps Carla and the school, since no shift-2 pupil was added.
            Assert.Equal(2, Paradas("2.3 Segunda Sul Rota 3"));
        }
    }
}
