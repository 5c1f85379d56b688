/*
 * xUnit tests that drive the app with text commands passed to Fazer and check the screen text in
 * Tela. They cover first access for administrators, drivers and guardians, refused logins, an
 * overdue or inactive monthly fee, password recovery and change, and the Pagamentos,
 * Administrador, Sobre, Manual and Contas pages. Drivers, guardians, contracts and instalments are
 * created directly through the Dados* client classes, while accounts come from CriarAdministrador
 * and first access on screen. Most tests start from a fresh administrator and unique e-mails, so
 * they do not depend on each other's records.
 */
using System.Text.RegularExpressions;
using VelnoZa.Models;
using VelnoZa.Service;

namespace VelnoZa.Tests
{
    public class Conta : Aparelho
    {
        static string NovoEmail(string tipo) => tipo + Guid.NewGuid().ToString("N")[..10] + "@exemplo.com.br";

        static async Task<Administrador> Administrador(string email)
        {
            // Set before the call because the Dados* clients read this token for their Bearer
            // header; DadosVeiculo, for one, does so on every request.
            App.Token_Seguranca_Jwt = "teste";
            return await new DadosAdministrador().GetAdministradorEmailAsync(email);
        }

        (string Usuario, string Senha, string Email) EntrarAdministrador()
        {
            // Returns the account so callers can log in again or check its e-mail; the "answer
            // Continuar" closes the dialog shown after login.
            var conta = CriarAdministrador();
            Entrar(conta.Usuario, conta.Senha);
            Fazer("answer Continuar");
            return conta;
        }

        /// <summary>Opens a MainMenu entry by its title.</summary>
        string Abrir(string item)
        {
            Fazer("menu");
            // Opens the menu and finds the line "[n] item" at a line end in Tela, then selects n;
            // e.g. "[3] Sair" gives "select lstMenu 3". The item goes into the pattern unescaped,
            // so a title must hold no regex metacharacters. If no line matches, the index is
            // empty. Returns Fazer's result, which ManualAbreNoNavegador checks.
            return Fazer("select lstMenu " + Regex.Match(Tela, @"\[(\d+)\] " + item + "$", RegexOptions.Multiline).Groups[1].Value);
        }

        /// <summary>First access of a driver (tipo 1) or a guardian (tipo 2) whose record the administrator made.</summary>
        void PrimeiroAcesso(int tipo, string email)
        {
            Fazer("gps -23.5613 -46.6565", "tap Primeiro acesso");
            Esperar(2500);
            // lstTipoUsuario index 1 is a driver and 2 a guardian;
            // CodigoDeSegurancaErradoNaoCriaAcesso picks 0 for a new administrator.
            Fazer("tap Retornar", "pick lstTipoUsuario " + tipo, "type txEmail " + email, "tap Gerar Acesso");
            // The driver or guardian record must already exist under an administrator for this
            // message to appear.
            Assert.Contains("enviada para e-mail", Tela);
            Fazer("answer Próximo", "tap Sair");
        }

        [Fact]
        public void AdministradorCriadoNoPrimeiroAcessoEntraNoMenu()
        {
            var (usuario, senha, _) = CriarAdministrador();
            // Tela is passed as the message so that a failure shows the whole screen.
            Assert.True(!Tela.Contains("AdministradorInformacao"), Tela);
            Entrar(usuario, senha);
            Fazer("answer Continuar");
            Assert.True(Tela.Contains("MainMenu"), Tela);
        }

        [Fact]
        public void CodigoDeSegurancaErradoNaoCriaAcesso()
        {
            var email = NovoEmail("adm");
            Fazer("gps -23.5613 -46.6565", "tap Primeiro acesso");
            Esperar(2500);
            Fazer("tap Retornar", "pick lstTipoUsuario 0", "type txEmail " + email, "type TxNome Maria da Silva",
                "type TxTelCelular 11987654321", "type TxCpf " + NovoCpf(), "tap Gerar Acesso", "answer Continuar");
            // The confirmation code is read from the message sent to the new address.
            var codigo = Regex.Match(Email(email), @"Código de segurança :(\d+)").Groups[1].Value;
            // Changes only the last digit, adding one with 9 wrapping to 0, so the typed code
            // always differs: "48213" becomes "48214" and "48219" becomes "48210".
            Fazer("type TxCodConfirma " + codigo[..^1] + (codigo[^1] == '9' ? '0' : (char)(codigo[^1] + 1)));
            Assert.Contains("Código inválido", Tela);
            // .Result blocks on the helper; null means no administrator was stored for the e-mail.
            Assert.Null(Administrador(email).Result);
        }

        [Fact]
        public void PrimeiroAcessoSemEmailOuSemTipoPedeOQueFaltaEGravaNada()
        {
            Fazer("gps -23.5613 -46.6565", "tap Primeiro acesso");
            Esperar(2500);
            // The first attempt leaves the e-mail empty and the second leaves the type unpicked,
            // so each check is reached on its own.
            Fazer("tap Retornar", "pick lstTipoUsuario 2", "tap Gerar Acesso");
            Assert.Contains("Este e-mail não é válido.", Tela);
            Fazer("answer Retornar", "tap Sair", "tap Primeiro acesso");
            Esperar(2500);
            var email = NovoEmail("resp");
            Fazer("tap Retornar", "type txEmail " + email, "tap Gerar Acesso");
            Assert.Contains("\"Dados inválidos\": Tipo usuário", Tela);
            // Exists is checked first so that a missing folder counts as no e-mail sent; otherwise
            // no stored message may mention the address.
            Assert.False(Directory.Exists(PastaEmails) && Directory.GetFiles(PastaEmails).Any(f => File.ReadAllText(f).Contains(email)));
        }

        /// <summary>A driver of a new administrator gets its first access and logs in; gives both user names.</summary>
        async Task<(string Administrador, string Condutor)> EntrarCondutorNovo()
        {
            var conta = CriarAdministrador();
            var administrador = await Administrador(conta.Email);
            var email = NovoEmail("cond");
            // The driver record is made under the new administrator before first access with type
            // 1 can find it by e-mail.
            await new DadosCondutor().AddCondutorAsync(new CondutorCL { TX_CONDUTOR = "José Souza", EMAIL_CONDUTOR = email, ID_USUARIO_ADMINISTRADOR = administrador.ID_USUARIO_ADMINISTRADOR });
            PrimeiroAcesso(1, email);
            var (usuario, senha, _) = Credenciais(email);
            Entrar(usuario, senha);
            // Returns the administrator's and the driver's user names;
            // SenhaAlteracaoRecusaNomeDeOutraContaEAceitaOProprio needs both.
            return (conta.Usuario, usuario);
        }

        [Fact]
        public async Task CondutorCriadoNoPrimeiroAcessoEntraNoMenuDoCondutor()
        {
            await EntrarCondutorNovo();
            Fazer("menu");
            // a driver also carries its administrator's id: the driver's menu, not the administrator's
            Assert.Matches(@"\[0\] Rota\s+\[1\] Atualizar Senhas\s+\[2\] Sobre\s+\[3\] Sair", Tela);
        }

        [Fact]
        public async Task PrimeiroAcessoDeEmailComDoisCondutoresLigaUmAcessoACadaUm()
        {
            var administrador = (await Administrador(CriarAdministrador().Email)).ID_USUARIO_ADMINISTRADOR;
            var email = NovoEmail("cond");
            // Two drivers of one administrator share a single e-mail.
            foreach (var nome in new[] { "José Souza", "João Souza" })
                await new DadosCondutor().AddCondutorAsync(new CondutorCL { TX_CONDUTOR = nome, EMAIL_CONDUTOR = email, ID_USUARIO_ADMINISTRADOR = administrador });
            PrimeiroAcesso(1, email);
            var acessos = (await new DadosCondutor().GetCondutorAsync(administrador)).Select(c => c.ID_MOTORISTA_ACESSO);
            // Each driver must get its own positive access id after one first access. Unlinked
            // drivers show 0 and are filtered out, so a missing link or a shared id drops the
            // count below 2.
            Assert.Equal(2, acessos.Where(a => a > 0).Distinct().Count());
        }

        [Fact]
        public async Task ResponsavelCriadoNoPrimeiroAcessoEntraNoMenuDoResponsavel()
        {
            var administrador = await Administrador(CriarAdministrador().Email);
            var email = NovoEmail("resp");
            // The guardian needs a valid CPF, from NovoCpf, and a parentage id before first access
            // with type 2.
            await new DadosResponsavel().AddResponsavelAsync(new ResponsavelCL { TX_RESPONSAVEL = "Ana Lima", E_MAIL_RESPONSAVEL = email, CPF_RESPONSAVEL = NovoCpf(), ID_PARENTESCO = 1, ID_USUARIO_ADMINISTRADOR = administrador.ID_USUARIO_ADMINISTRADOR });
            PrimeiroAcesso(2, email);
            var (usuario, senha, _) = Credenciais(email);
            Entrar(usuario, senha);
            Fazer("menu");
            Assert.Matches(@"\[0\] Acompanhar\s+\[1\] Ausência/Restrição\s+\[2\] Contrato\s+\[3\] Atualizar Senhas", Tela);
        }

        [Fact]
        public void UsuarioDesconhecidoNaoEntra()
        {
            // No account is created, so this name and password match nothing.
            Entrar("NINGUEM", "975310");
            Assert.Contains("ACESSO NÃO AUTORIZADO.", Tela);
            Assert.DoesNotContain("MainMenu", Tela);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task TaxaMensalVencidaOuInativoDeixaSoPagamentosESairEmCadaLogin(bool vencida)
        {
            var conta = CriarAdministrador();
            var administrador = await Administrador(conta.Email);
            // Dates go to the server as dd-MM-yyyy strings. Yesterday makes the fee overdue, and
            // the other case sets the active flag to 0 instead.
            if (vencida) administrador.DATA_VALIDA_ATE_ADMINISTRADOR = DateTime.Today.AddDays(-1).ToString("dd-MM-yyyy");
            else administrador.IN_ATIVO_ADMINISTRADOR = 0;
            await new DadosAdministrador().UpdateAdministradorAsync(administrador);
            // Runs two logins to show the restriction returns on each one and is not dropped after
            // the first. Index 1 of the two-line menu is Sair, which logs out before the next
            // round.
            for (int vez = 0; vez < 2; vez++)
            {
                Entrar(conta.Usuario, conta.Senha);
                Assert.Contains("regularize a taxa mensal", Tela);
                Fazer("answer Continuar", "tap Retornar", "menu");
                Assert.Matches(@"lstMenu: 2 linhas\s+\[0\] Pagamentos\s+\[1\] Sair", Tela);
                Fazer("select lstMenu 1");
            }
        }

        [Fact]
        public async Task LoginLembraResponsavelDeParcelaVencida()
        {
            var conta = CriarAdministrador();
            var administrador = (await Administrador(conta.Email)).ID_USUARIO_ADMINISTRADOR;
            var email = NovoEmail("resp");
            var aluno = "Pedro " + Guid.NewGuid().ToString("N")[..8];
            await new DadosResponsavel().AddResponsavelAsync(new ResponsavelCL { TX_RESPONSAVEL = "Ana Lima", E_MAIL_RESPONSAVEL = email, CPF_RESPONSAVEL = NovoCpf(), ID_PARENTESCO = 1, ID_USUARIO_ADMINISTRADOR = administrador });
            var responsavel = (await new DadosResponsavel().GetResponsavelEmailAsync(email)).ID_RESPONSAVEL;
            await new DadosTransportado().AddTransportadoAsync(new Transportado { NOME_ALUNO = aluno, ID_USUARIO_ADMINISTRADOR = administrador });
            var transportado = (await new DadosTransportado().GetTransportadoNomeAsync(aluno)).ID_TRANSPORTADO;
            // The contract has billing on with DATA_ULTIMO_ENVIO_COBRANCA null, and its single 350
            // instalment was due yesterday. The reminder checked below must show 350,00 and 1 day
            // late.
            await new DadosContrato().AddContratoAsync(new Contrato { ID_RESPONSAVEL = responsavel, ID_TRANSPORTADO = transportado, ENVIA_COBRACA_SN = 1, REENVIO_APOS_DIAS = 5, DATA_ULTIMO_ENVIO_COBRANCA = null });
            var contrato = (await new DadosContrato().GetContratoAlunoResponsavel(transportado, responsavel)).ID_CONTRATO;
            await new DadosContratoParcela().AddContratoParcelasAsync(new List<Contrato_Parcela> { new Contrato_Parcela { ID_CONTRATO = contrato, ID_RESPONSAVEL = responsavel, ID_TRANSPORTADO = transportado, NUMERO_PARCELA = 1, VALOR_PARCELA = 350, DATA_VENCIMENTO = DateTime.Today.AddDays(-1).ToString("dd-MM-yyyy") } });
            Entrar(conta.Usuario, conta.Senha);
            Fazer("answer Continuar");
            Assert.Contains("MainMenu", Tela);
            Assert.Matches(@"mensalidade\(s\) vencida\(s\)[\s\S]*350,00  Dias Atraso 1", Email(email));
        }

        [Fact]
        public void RecuperacaoDeSenhaEnviaLoginPorEmail()
        {
            var (usuario, senha, email) = CriarAdministrador();
            Fazer("tap Esqueci a senha", "type TxEmail " + email, "tap Enviar");
            Assert.Contains("Usuário e senha enviados para", Tela);
            // The name, password and e-mail found after recovery must match the account as
            // created.
            Assert.Equal((usuario, senha, email), Credenciais(email));
        }

        [Fact]
        public void SenhaAlteradaValeNoProximoLogin()
        {
            EntrarAdministrador();
            // Random.Next's upper bound is exclusive, so the name is NOVO plus six digits from
            // 100000 to 999998.
            var novo = "NOVO" + Random.Shared.Next(100000, 999999);
            Abrir("Atualizar Senhas");
            Fazer("type txtUsuario " + novo, "type txtSenha 583920", "tap Gravar", "answer Sim", "answer Continuar");
            // Logs out so the next Entrar uses the new name and password.
            Abrir("Sair");
            Entrar(novo, "583920");
            Assert.Contains("MainMenu", Tela);
        }

        [Fact]
        public async Task SenhaAlteracaoRecusaNomeDeOutraContaEAceitaOProprio()
        {
            var (administrador, condutor) = await EntrarCondutorNovo();
            Abrir("Atualizar Senhas");
            // the administrator's name, held by another account, is refused; the driver's own name is kept
            Fazer("type txtUsuario " + administrador, "type txtSenha 583920", "tap Gravar");
            Assert.Contains("Nome de usuário escolhido já está em uso", Tela);
            Fazer("answer Continuar", "type txtUsuario " + condutor, "tap Gravar");
            Assert.Contains("Os dados para acesso são", Tela);
        }

        [Fact]
        public void PagamentoAntecipadoFicaRegistrado()
        {
            EntrarAdministrador();
            Abrir("Pagamentos");
            // A random control number keeps this payment apart from others in the list checked
            // below.
            Fazer("tap Retornar", "type TxControle DEP" + Random.Shared.Next(100000, 999999), "tap Atualizar");
            Assert.Contains("Periodo extendido até", Tela);
            Fazer("answer Continuar", "tab 1");
            Assert.Matches(@"LstConsultaPagamentos: 1 linhas\s+\[0\] Nº Controle:  \| DEP\d+ \|", Tela);
        }

        [Fact]
        public void AdministradorSoGravaDadosComAssinatura()
        {
            EntrarAdministrador();
            Abrir("Administrador");
            // Saving without a signature must fail; after "sign" the same fields save.
            Fazer("type txResidencia Rua Augusta, 100", "type txIdentidade 123456789", "type txPrefeitura 4567", "tap Gravar", "answer Sim");
            Assert.Contains("Falha ao gravar os dados.", Tela);
            Fazer("answer Retornar", "sign", "tap Gravar", "answer Sim");
            Assert.Contains("Todos os dados foram gravados.", Tela);
            Fazer("answer Retornar");
            // After a successful save the page offers to change the signature and keeps the typed
            // address.
            Assert.Contains("Alterar Assinatura", Tela);
            Assert.Contains("txResidencia = \"Rua Augusta, 100\"", Tela);
        }

        [Fact]
        public void SobreAbreEmailSitePrivacidadeELigacao()
        {
            EntrarAdministrador();
            Abrir("Sobre");
            // Selects each of the four listAbout rows and joins the screens, so the pattern checks
            // the e-mail, site, privacy page and call actions in that order.
            var telas = string.Concat(Enumerable.Range(0, 4).Select(linha => Fazer("select listAbout " + linha)));
            Assert.Matches(@"\[email\] contato@transporte.example[\s\S]*\[url\] http://www.transporte.example/[\s\S]*\[url\] http://www.transporte.example/privacidade/SitePrivacidade.html[\s\S]*\[chamada\] \+5511555501234", telas);
        }

        [Fact]
        public void ManualAbreNoNavegador()
        {
            EntrarAdministrador();
            Assert.Contains("[url] http://docs.example/manual/SiteManualProprietario.html", Abrir("Manual"));
        }

        [Fact]
        public void ContasListaEMostraDetalhe()
        {
            EntrarAdministrador();
            // The Contas list must hold a Transportado row at index 1, which is then opened.
            Assert.Contains("[1] Transportado", Abrir("Contas"));
            Fazer("select lvContas 1");
            Assert.Matches(@"ContaDetalhesPage[\s\S]*Label: 2\s+Label: Nome\s+Label: Transportado", Tela);
        }
    }
}
