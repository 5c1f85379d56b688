/*
 * Drives the administrator's registry screens through UI commands and checks both the screen text
 * and the database. Abrir must run first: it creates and logs in a new administrator and stores
 * that administrator's id in adm. Escola and Responsavel then insert records straight through the
 * client classes under that id, so a test can start from data the UI never typed. Each test types
 * into fields, taps buttons and answers dialogs with Fazer, then asserts on Tela or reads the
 * records back through the same client classes.
 */
using Rg.Plugins.Popup.Extensions;
using VelnoZa.Models;
using VelnoZa.Service;
using VelnoZa.ViewModels;
using Xamarin.Forms;

namespace VelnoZa.Tests
{
    /// <summary>Registry jobs of an administrator: drivers, vehicles, schools, guardians, pupils, address finder.</summary>
    public class Cadastros : Aparelho
    {
        /// <summary>
        /// The address the CEP lookup for 01310100 is expected to fill, in
        /// street,number,district,city,state,CEP order; Escola stores it, and the CEP tests compare
        /// txEndereco and the list rows against it.
        /// </summary>
        const string Paulista = "Avenida Paulista,1000,Bela Vista,São Paulo,SP,01310-100";
        /// <summary>
        /// Six hex digits of a new GUID, added to names and e-mails so that records from different
        /// tests don't collide; the Single lookups by name rely on it.
        /// </summary>
        readonly string sufixo = Guid.NewGuid().ToString("N")[..6];
        /// <summary>
        /// Database id of the administrator created by Abrir. It stays 0 until Abrir runs, so
        /// Escola and Responsavel must be called after it.
        /// </summary>
        int adm;

        /// <summary>A new administrator logs in and opens the menu entry (0 Responsável, 1 Transportado, 2 Condutor, 3 Veículo, 4 Instituição).</summary>
        async Task Abrir(int item)
        {
            var (usuario, senha, email) = CriarAdministrador();
            Entrar(usuario, senha);
            Fazer("answer Continuar");
            // The id is found by the new administrator's e-mail after login; every direct insert
            // and database check in these tests filters by it.
            adm = (await new DadosAdministrador().GetAdministradorEmailAsync(email)).ID_USUARIO_ADMINISTRADOR;
            Fazer("menu", "select lstMenu " + item);
        }

        /// <summary>
        /// Inserts an institution with the Paulista address and pt-BR comma coordinates, then reads
        /// it back by name. Single throws if the name is missing or repeated among this
        /// administrator's institutions.
        /// </summary>
        async Task<int> Escola(string nome)
        {
            var dados = new DadosInstituicao();
            await dados.AddInstituicaoAsync(new InstituicaoCL { TX_DESCRICAO = nome, TX_ENDERECO = Paulista, LATITUDE_ENDERECO = "-23,5614", LONGITUDE_ENDERECO = "-46,6559", ID_USUARIO_ADMINISTRADOR = adm });
            return (await dados.GetInstituicoesAsync(adm, true)).Single(i => i.TX_DESCRICAO == nome).ID_INSTITUICAO;
        }

        /// <summary>
        /// Inserts a guardian and returns its id, found by name. The CPF may be empty, as the pupil
        /// tests pass "", so only the name has to be unique for the lookup.
        /// </summary>
        async Task<int> Responsavel(string nome, string email, string cpf)
        {
            var dados = new DadosResponsavel();
            await dados.AddResponsavelAsync(new ResponsavelCL { TX_RESPONSAVEL = nome, E_MAIL_RESPONSAVEL = email, CPF_RESPONSAVEL = cpf, ENDERECO_RESPONSAVEL = "Rua Augusta,5", IDENTIDADE_RESPONSAVEL = "", TELEFONE_FIXO_RESPONSAVEL = "", TELEFONE_CELULAR_RESPONSAVEL = "11987650000", ID_PARENTESCO = 1, ID_USUARIO_ADMINISTRADOR = adm, TOKEN = "" });
            return (await dados.GetResponsavelAsync(adm)).Single(r => r.TX_RESPONSAVEL == nome).ID_RESPONSAVEL;
        }

        /// <summary>
        /// Adds CPF punctuation to eleven digits: "12345678901" becomes "123.456.789-01".
        /// </summary>
        static string Formatado(string cpf) => $"{cpf[..3]}.{cpf[3..6]}.{cpf[6..9]}-{cpf[9..]}";

        [Fact]
        public async Task CondutorIncluidoAlteradoEExcluido()
        {
            await Abrir(2);
            // Saving the empty form must stop at the name check before anything is written.
            Fazer("tab 0", "tap Gravar");
            Assert.Contains("Informe o nome", Tela);
            Fazer("answer Continuar", "type txNomeCondutor João Motorista", "type txResidencia Rua A, 10", "type txTelFixo 1133334444",
                "type txCelular 11999998888", "type txHabilitacao 12345678900", "type txEmail joao" + sufixo + "@exemplo.com.br", "tap Gravar");
            Assert.Contains("Dados gravados.", Tela);
            // Editing goes through the list tab: row 0 is the only driver, and after renaming and
            // saving it, the row shows the new name with the mobile number.
            Fazer("answer Continuar", "tab 1", "select LstListaCondutor 0", "type txNomeCondutor João Silva", "tap Gravar", "answer Continuar", "tab 1");
            Assert.Contains("[0] João Silva | 11999998888", Tela);
            // Excluir asks for confirmation (Sim) and then shows a result dialog (Continuar)
            // before the list comes back empty.
            Fazer("select LstListaCondutor 0", "tap Excluir", "answer Sim", "answer Continuar", "tab 1");
            Assert.Contains("LstListaCondutor: 0 linhas", Tela);
        }

        [Fact]
        public async Task CondutorAlteradoNaoLevaOAcessoDoCondutorVistoAntes()
        {
            await Abrir(2);
            var dados = new DadosCondutor();
            // Two drivers are inserted directly, and only Ana gets a nonzero access id.
            foreach (var (nome, acesso) in new[] { ("Ana Acesso", 77), ("Bruno Sem Acesso", 0) })
                await dados.AddCondutorAsync(new CondutorCL { TX_CONDUTOR = nome, ENDERECO_CONDUTOR = "Rua B", TELEFONE_FIXO_CONDUTOR = "1133334444", TELEFONE_CELULAR_CONDUTOR = "11999998888",
                    TX_HABILITACAO_CONDUTOR = "1", EMAIL_CONDUTOR = nome[..3] + sufixo + "@exemplo.com.br", ID_MOTORISTA_ACESSO = acesso, ID_USUARIO_ADMINISTRADOR = adm });
            // One row is opened, then the list switches to the other row, which is saved
            // unchanged.
            Fazer("menu", "select lstMenu 2", "select LstListaCondutor 0", "tab 1", "select LstListaCondutor 1", "tap Gravar", "answer Continuar");
            // Bruno's access id must still be 0 after the save, not the value the form held for
            // the row opened first.
            Assert.Equal(0, (await dados.GetCondutorAsync(adm)).Single(c => c.TX_CONDUTOR == "Bruno Sem Acesso").ID_MOTORISTA_ACESSO);
        }

        [Fact]
        public async Task VeiculoIncluidoAlteradoEExcluido()
        {
            await Abrir(3);
            Fazer("tab 0", "type txVeiculo Van Escolar", "type txPlaca ABC1D23", "tap Gravar");
            Assert.Contains("Dados gravados.", Tela);
            Fazer("answer Continuar", "tab 1", "select LstListaVeiculo 0", "type txPlaca ABC1D24", "tap Gravar", "answer Continuar");
            // A new administrator has exactly one vehicle, so Single also shows that the edit
            // updated that record instead of adding a second one.
            Assert.Equal("ABC1D24", (await new DadosVeiculo().GetVeiculoAsync(0, adm)).Single().TX_PLACA_VEICULO);
            Fazer("tab 1", "select LstListaVeiculo 0", "tap Excluir", "answer Sim", "answer Continuar", "tab 1");
            Assert.Contains("LstListaVeiculo: 0 linhas", Tela);
        }

        [Fact]
        public async Task InstituicaoComEnderecoPorCepConfirmadoNoMapa()
        {
            await Abrir(4);
            // The CEP dialog fills street, district, city, state and CEP, and the typed number
            // 1000 goes after the street, which gives the Paulista string.
            Fazer("tab 0", "type txEscola Escola Modelo", "tap imgeEnderecoOri", "type entNumero 1000", "type entCep 01310100");
            Assert.Contains("txEndereco = \"" + Paulista + "\"", Tela);
            Fazer("tap Confirmar endereço");
            // The pin shows dot-decimal coordinates, while the stored LATITUDE_ENDERECO checked
            // below keeps the comma form.
            Assert.Contains("pins: [Instituição : Escola Modelo (-23.5614,-46.6559)", Tela);
            Fazer("tab 0", "tap Gravar", "answer Continuar", "tab 1");
            Assert.Contains("Escola Modelo | " + Paulista, Tela);
            Assert.Equal("-23,5614", (await new DadosInstituicao().GetInstituicoesAsync(adm, true)).Single(i => i.ID_USUARIO_ADMINISTRADOR == adm).LATITUDE_ENDERECO);
        }

        [Fact]
        public async Task InstituicaoComEnderecoMudadoDepoisDoMapaPedeNovaConfirmacao()
        {
            await Abrir(4);
            // Changing txEndereco after Confirmar endereço undoes the confirmation, so Gravar must
            // refuse to save.
            Fazer("tab 0", "type txEscola Escola Modelo", "type txEndereco " + Paulista, "tap Confirmar endereço", "tab 0", "type txEndereco Rua Augusta,5", "tap Gravar");
            Assert.Contains("Antes de gravar, clique no botão CONFIRMAR ENDEREÇO", Tela);
        }

        [Fact]
        public async Task EnderecoPorEstadoCidadeERuaOuCepInexistente()
        {
            await Abrir(4);
            // An unknown CEP only shows a message. The number 900 typed before it is kept for the
            // street search that follows.
            Fazer("tab 0", "tap imgeEnderecoOri", "type entNumero 900", "type entCep 99999999");
            Assert.Contains("CEP INEXISTENTE.", Tela);
            // State and city are chosen by picker position and the street by name. Pesquisar
            // builds the address with the earlier number 900.
            Fazer("answer Continuar", "pick entEstado 24", "pick entCidade 3", "type entRua Paulista", "tap Pesquisar");
            Assert.Contains("txEndereco = \"Avenida Paulista,900,Bela Vista,São Paulo,SP,01310-100\"", Tela);
        }

        [Fact]
        public async Task ResponsavelComCpfEParentesco()
        {
            await Abrir(0);
            Fazer("tab 0", "tap Gravar");
            Assert.Contains("Informe o nome", Tela);
            Fazer("answer Continuar", "type txNomeResponsavel Ana Souza", "pick lstParentesco 1", "tap imgeEnderecoOri", "type entNumero 50", "type entCep 01305000",
                "type txEmail ana" + sufixo + "@exemplo.com.br", "type txCpf 123.456.789-00", "type txCelular 11987650000", "tap Gravar");
            // The fixed CPF is rejected. NovoCpf then supplies one the form accepts, punctuated by
            // Formatado.
            Assert.Contains("CPF inválido", Tela);
            Fazer("answer Continuar", "type txCpf " + Formatado(NovoCpf()), "tap Gravar");
            Assert.Contains("Dados gravados.", Tela);
            Fazer("answer Continuar", "tab 1");
            Assert.Contains("[0] Ana Souza | ana" + sufixo, Tela);
            Fazer("select LstListaResponsavel 0");
            // Reopening the guardian shows the residence built from CEP 01305000 and number 50,
            // and the kinship picker back at position 1.
            Assert.Contains("txResidencia = \"Rua Augusta,50,Consolação,São Paulo,SP,01305-000\"", Tela);
            Assert.Contains("8 - OUTRO -> 1", Tela);
        }

        [Fact]
        public async Task ResponsavelComEmailOuCpfDeOutroRecusado()
        {
            await Abrir(0);
            string email = "bia" + sufixo + "@exemplo.com.br", cpf = NovoCpf();
            await Responsavel("Bia Lima", email, cpf);
            // Viewing and saving Bia first: her e-mail must not stay allowed for the next new guardian.
            Fazer("menu", "select lstMenu 0", "select LstListaResponsavel 0", "tap Gravar", "answer Continuar", "tab 0", "type txNomeResponsavel Caio Lima",
                "pick lstParentesco 0", "type txResidencia Rua Augusta,5", "type txCelular 11987650001", "type txEmail " + email, "tap Gravar");
            // The e-mail already belongs to Bia, so the save stops with the duplicate-e-mail
            // message.
            Assert.Contains("E-mail já informado para um responsável", Tela);
            Fazer("answer Continuar", "type txCpf " + Formatado(cpf), "tap Gravar");
            // With Bia's CPF typed as well, the expected message is the duplicate-CPF one naming
            // Bia, not the e-mail one.
            Assert.Contains("Este CPF já está sendo utilizado por outro responsável: \nBia Lima", Tela);
        }

        [Fact]
        public async Task TransportadoLigadoAoResponsavel()
        {
            await Abrir(1);
            // The guardian has an empty CPF. Two schools give lstDestino more than one choice.
            int escola = await Escola("Escola Um " + sufixo), responsavel = await Responsavel("Ana Souza", "ana" + sufixo + "@exemplo.com.br", "");
            await Escola("Escola Dois " + sufixo);
            string nome = "Pedro " + sufixo;
            // After Sim, Copiar endereço copies the home address into the transport address. The
            // pickers are set by position.
            Fazer("menu", "select lstMenu 1", "tab 0", "type txtNomeTransportado " + nome, "tap imgeEnderecoOri", "type entNumero 50", "type entCep 01305000",
                "tap Copiar endereço", "answer Sim", "pick lstDestino 1", "type txtAno 5", "type txtSala B", "pick lstTurno 1", "pick lstRegiao 2",
                "switch swSegundaIdaVolta on", "tap Confirmar endereço");
            // The origin pin comes from CEP 01305000 and the destination pin is the school picked
            // in lstDestino.
            Assert.Contains($"pins: [Origem : {nome} (-23.5534,-46.6537), Destino : Escola Um {sufixo} (-23.5614,-46.6559)", Tela);
            // Confirmar links the selected guardian before Gravar; the next test shows that a save
            // with no linked guardian is refused.
            Fazer("tab 1", "select LstResponsavel 0", "tap Confirmar", "tap Gravar");
            Assert.Contains("Dados gravados.", Tela);
            Fazer("answer Continuar", "tab 2");
            Assert.Contains("[0] " + nome, Tela);
            var aluno = (await new DadosTransportado().GetTransportadoAsync(0, adm)).Single();
            // Here each stored id is one above its picker position: lstTurno 1 gives ID_TURNO 2
            // and lstRegiao 2 gives ID_REGIAO 3. The switch stores 1.
            Assert.Equal((escola, 2, 3, 1), (aluno.ID_INSTITUICAO, aluno.ID_TURNO, aluno.ID_REGIAO, aluno.IN_SEGUNDA_IDA_VOLTA));
            Assert.Equal(responsavel, (await new DadosTransportadoResponsavel().GetTransportadosResponsaveisIdTransportado(aluno.ID_TRANSPORTADO)).Single().ID_RESPONSAVEL);
        }

        [Fact]
        public async Task TransportadoCarregadoPeloCodigoDoTextoDoSeletorAlteradoEExcluido()
        {
            await Abrir(1);
            // Escola Dois is created before Escola Um, the reverse of the previous test.
            await Escola("Escola Dois " + sufixo);
            int escola = await Escola("Escola Um " + sufixo), responsavel = await Responsavel("Ana Souza", "ana" + sufixo + "@exemplo.com.br", "");
            var dados = new DadosTransportado();
            foreach (var nome in new[] { "Pedro " + sufixo, "Rui " + sufixo })
                await dados.AddTransportadoAsync(new Transportado { NOME_ALUNO = nome, ENDERECO_RESIDENCIAL_TRANSPORTADO = "Rua Augusta,5", ENDERECO_PARA_TRANSPORTE = "Rua Augusta,5", LATITUDE_ENDERECO_TRANSPORTE = "-23,5534",
                    LONGITUDE_ENDERECO_TRANSPORTE = "-46,6537", ID_INSTITUICAO = escola, ANO_TRANSPORTADO = "5", SALA_TRANSPORTADO = "B", ID_TURNO = 3, ID_REGIAO = 2, IN_TERCA_SO_IDA = 1, ID_USUARIO_ADMINISTRADOR = adm });
            var id = (await dados.GetTransportadoNomeAsync("Pedro " + sufixo)).ID_TRANSPORTADO;
            var ligacoes = new DadosTransportadoResponsavel();
            await ligacoes.AddTransportadoResponsavelAsync(new TransportadoResponsavel { ID_RESPONSAVEL = responsavel, ID_TRANSPORTADO = id });
            Fazer("menu", "select lstMenu 1", "select LstListaTransportados 0");
            // The reloaded school picker must land on the entry whose text starts with the stored
            // school id, here Escola Um at position 1; ID_TURNO 3 shows as 3 - NOTURNO at position
            // 2.
            Assert.Contains($"{escola} - Escola Um {sufixo} -> 1", Tela);
            Assert.Contains("3 - NOTURNO -> 2", Tela);
            Fazer("type txtSala C", "tap Gravar", "answer Continuar");
            // Only the class was changed, so school, shift and region must come back as inserted.
            var aluno = (await dados.GetTransportadoAsync(id, 0)).Single();
            Assert.Equal((escola, 3, 2, "C"), (aluno.ID_INSTITUICAO, aluno.ID_TURNO, aluno.ID_REGIAO, aluno.SALA_TRANSPORTADO));
            // After the save the form is a new pupil's: Limpar must not drop Pedro's guardian, and Rui (no guardian) must not take Pedro's.
            Fazer("tab 1", "tap Limpar", "answer Sim", "tab 2", "select LstListaTransportados 0", "tab 2", "select LstListaTransportados 1", "tap Gravar");
            // Rui was inserted without a guardian, so saving him is refused.
            Assert.Contains("É necessário associar pelo menos um responsável", Tela);
            // Pedro still has exactly one guardian link after Limpar.
            Assert.Single(await ligacoes.GetTransportadosResponsaveisIdTransportado(id));
            // Deleting Pedro takes two confirmations before the result dialog, which leaves Rui as
            // the only row.
            Fazer("answer Retornar", "tab 2", "select LstListaTransportados 0", "tap Excluir", "answer Sim", "answer Sim", "answer Retornar", "tab 2");
            Assert.Contains("LstListaTransportados: 1 linhas\n  [0] Rui", Tela);
        }

        [Fact]
        public async Task TelefonesDosResponsaveisEToqueLiga()
        {
            await Abrir(1);
            int responsavel = await Responsavel("Ana Souza", "ana" + sufixo + "@exemplo.com.br", "");
            var dados = new DadosTransportado();
            // A pupil with only a name and an administrator is enough, as long as it is linked to
            // the guardian below.
            await dados.AddTransportadoAsync(new Transportado { NOME_ALUNO = "Pedro " + sufixo, ID_USUARIO_ADMINISTRADOR = adm });
            await new DadosTransportadoResponsavel().AddTransportadoResponsavelAsync(new TransportadoResponsavel { ID_RESPONSAVEL = responsavel, ID_TRANSPORTADO = (await dados.GetTransportadoNomeAsync("Pedro " + sufixo)).ID_TRANSPORTADO });
            // Opened as MapaVeiculo opens it on a tap on the route map.
            Telefone.Laco.Post(() => Application.Current.MainPage.Navigation.PushPopupAsync(new ResponsavelTelefone(adm)));
            Fazer("show");
            Assert.Contains("Pedro " + sufixo, Tela);
            Fazer("select lvResponsaveis 0");
            // Tapping the guardian dials the mobile number with the country prefix: 11987650000
            // becomes +5511987650000.
            Assert.Contains("[chamada] +5511987650000", Tela);
        }
    }
}
