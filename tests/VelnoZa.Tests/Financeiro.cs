/*
 * Tests for the money features: ledger entries and their charts, contracts with instalments and
 * e-mailed signatures, paying an instalment with fine and interest, paid and overdue lists, and
 * the guardian's view of a contract. Preparar must run first. It logs in a new administrator and
 * fills a, adm and veiculo, sets the token and the culture, and the other helpers use these.
 * Aluno, Responsavel and Contrato create records through the Dados* clients, tagged with the
 * per-instance id; xUnit makes a new instance for each test. EntrarNoMenu then logs in and opens a
 * menu index to drive the screens.
 */
using System.Globalization;
using VelnoZa.Models;
using VelnoZa.Service;

namespace VelnoZa.Tests
{
    /// <summary>Ledger entries and charts, contracts with instalments, signatures and e-mail, payment of an instalment,
    /// paid and overdue instalments, the guardian's contract.</summary>
    public class Financeiro : Aparelho
    {
        /// <summary>
        /// Waits on the task synchronously; GetAwaiter().GetResult() rethrows the task's own
        /// exception rather than wrapping it in an AggregateException as .Result does.
        /// </summary>
        static T R<T>(Task<T> t) => t.GetAwaiter().GetResult();
        static void R(Task t) => t.GetAwaiter().GetResult();
        /// <summary>
        /// Date pickers take dd/MM/yyyy, while the records sent through the clients use dd-MM-yyyy.
        /// </summary>
        static string Dia(DateTime d) => d.ToString("dd/MM/yyyy");

        (string Usuario, string Senha, string Email) a;
        int adm, veiculo;
        /// <summary>
        /// Six hex digits appended to names and e-mails so that this test's pupils and guardians
        /// can be found by name without meeting another test's.
        /// </summary>
        readonly string id = Guid.NewGuid().ToString("N")[..6];

        /// <summary>Administrator by first access, then through the client classes its vehicle and (unless signed on the screen) signature.</summary>
        void Preparar(bool assinatura = true)
        {
            a = CriarAdministrador();
            App.Token_Seguranca_Jwt = "teste";
            // Sets pt-BR for the rest of the test, in which amounts are typed and compared with
            // comma decimals, such as 320,50.
            CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
            adm = R(new DadosAdministrador().GetAdministradorEmailAsync(a.Email)).ID_USUARIO_ADMINISTRADOR;
            R(new DadosVeiculo().AddVeiculoAsync(new VeiculoCL { TX_VEICULO = "VAN " + id, TX_PLACA_VEICULO = "ABC1D23", ID_USUARIO_ADMINISTRADOR = adm }));
            // Id 0 lists all of the administrator's vehicles, and a new administrator has only the
            // one just added, so index 0 is it.
            veiculo = R(new DadosVeiculo().GetVeiculoAsync(0, adm))[0].ID_VEICULO;
            // Skipped when the test signs the administrator page on screen itself.
            if (assinatura)
                R(new DadosAdministradorAssinatura().AddAdministradorAssinaturaAsync(new Tab_Administrador_Assinatura { ID_USUARIO_ADMINISTRADOR = adm, REGISTRO_PREFEITURA = 4455, IDENTIDADE = "123456789", ENDERECO = "Rua das Flores 100", ASSINATURA = "AAEC" }));
        }

        int Aluno(string nome)
        {
            R(new DadosTransportado().AddTransportadoAsync(new Transportado { NOME_ALUNO = nome + " " + id, ID_USUARIO_ADMINISTRADOR = adm }));
            // The new pupil's id is found again by its full name, which the id suffix makes
            // unique.
            return R(new DadosTransportado().GetTransportadoNomeAsync(nome + " " + id)).ID_TRANSPORTADO;
        }

        /// <summary>A guardian linked to the pupil.</summary>
        int Responsavel(string nome, string fone, int aluno)
        {
            // For "Joao" the address starts with "joao" plus id, which
            // ContratoGeraParcelasEChegaPorEmailComAsDuasAssinaturas looks for in the Cc line.
            var email = nome.ToLower() + id + "@exemplo.com.br";
            // The identity is "RG" plus the phone's last three digits, e.g. "11911112222" gives
            // "RG222".
            R(new DadosResponsavel().AddResponsavelAsync(new ResponsavelCL { TX_RESPONSAVEL = nome + " " + id, E_MAIL_RESPONSAVEL = email, CPF_RESPONSAVEL = NovoCpf(), IDENTIDADE_RESPONSAVEL = "RG" + fone[^3..], ENDERECO_RESPONSAVEL = "Rua " + nome, TELEFONE_CELULAR_RESPONSAVEL = fone, ID_PARENTESCO = 1, ID_USUARIO_ADMINISTRADOR = adm, TOKEN = "" }));
            int resp = R(new DadosResponsavel().GetResponsavelEmailAsync(email)).ID_RESPONSAVEL;
            R(new DadosTransportadoResponsavel().AddTransportadoResponsavelAsync(new TransportadoResponsavel { ID_RESPONSAVEL = resp, ID_TRANSPORTADO = aluno }));
            return resp;
        }

        /// <summary>A contract with fine and interest and the given instalments (due date, value); returns its id.</summary>
        int Contrato(int aluno, int resp, params (DateTime Vencimento, double Valor)[] parcelas)
        {
            // The count, total and first due date come from the instalments, so at least one must
            // be given. The fine is 2% and interest 1% per 30 days. For 300 paid 3 days late that
            // is 6,00 plus 300 × 1% / 30 × 3 = 0,30.
            R(new DadosContrato().AddContratoAsync(new Contrato { ID_RESPONSAVEL = resp, ID_TRANSPORTADO = aluno, DATA_FIRMADO = DateTime.Today.ToString("dd-MM-yyyy"), QUANTIDADE_PARCELA = parcelas.Length, VALOR_CONTRATO = parcelas.Sum(p => p.Valor), DATA_PRIMEIRO_VENCIMENTO = parcelas[0].Vencimento.ToString("dd-MM-yyyy"), MULTA_PG_ATRASO_SN = 1, PERCENTUAL_MULTA_DIARIA = 2, JUROS_PG_ATRASO_SN = 1, PERCENTUAL_JUROS_DIARIO = 1 }));
            int contrato = R(new DadosContrato().GetContratoAlunoResponsavel(aluno, resp)).ID_CONTRATO;
            // Instalments are numbered from 1 in the order given.
            R(new DadosContratoParcela().AddContratoParcelasAsync(parcelas.Select((p, i) => new Contrato_Parcela { ID_CONTRATO = contrato, NUMERO_PARCELA = i + 1, ID_RESPONSAVEL = resp, ID_TRANSPORTADO = aluno, VALOR_PARCELA = p.Valor, DATA_VENCIMENTO = p.Vencimento.ToString("dd-MM-yyyy") }).ToList()));
            return contrato;
        }

        void EntrarNoMenu(int item)
        {
            Entrar(a.Usuario, a.Senha);
            // The tests use index 8 for contracts, 9 for the ledger and 11 for the administrator
            // page.
            Fazer("answer Continuar", "menu", "select lstMenu " + item);
        }

        [Fact]
        public void LancamentosAparecemNaListaENosGraficos()
        {
            Preparar();
            EntrarNoMenu(9);
            // Manutencao is saved with the switch on, and the totals below show it as a debit.
            // Frete avulso has the switch turned on then off and ends up as a credit.
            Fazer("type txDescricao Manutencao", "switch swDespesaReceita on", "tap Gravar", "answer Sim",
                "type txDescricao Frete avulso", "switch swDespesaReceita on", "switch swDespesaReceita off", "tap Gravar", "answer Sim");
            // Saving an entry with no value must be refused with this message.
            Fazer("tab 1", "pick lstLancamento 1", "tap Gravar", "answer Sim");
            Assert.Contains("Informe valor pago", Tela);
            Fazer("answer Continuar", "pick lstVeiculo 0", "type txValor 150", "tap Gravar", "answer Sim", "answer Continuar",
                "pick lstVeiculo 0", "pick lstLancamento 0", "type txValor 320,50", "tap Gravar", "answer Sim", "answer Continuar", "tab 2");
            Assert.Contains("lvLancamento: 2 linhas", Tela);
            Assert.Contains("] MANUTENCAO |", Tela);
            Assert.Contains("] FRETE AVULSO |", Tela);
            Fazer("tab 3", "pick lstVeiculoGrafico 0", "tap Processar");
            Assert.Contains("DonutChart: MANUTENCAO=R$ 150,00", Tela);
            Assert.Contains("TxTotalOutroCredito: R$ 320,50", Tela);
            Assert.Contains("TxTotalDebito: R$ 150,00", Tela);
            // Net is credit minus debit: 320,50 − 150,00 = 170,50.
            Assert.Contains("TxTotalLiquido: R$ 170,50", Tela);
        }

        [Fact]
        public void LancamentoSemVeiculoNaoLevaOVeiculoDoAnterior()
        {
            Preparar();
            // One heading is made directly so that lstLancamento index 0 is always available.
            R(new DadosRubrica().AddRubricaAsync(new Rubrica { ID_USUARIO_ADMINISTRADOR = adm, RUBRICA_DESCRICAO = "PEDAGIO", RUBRICA_CREDITO_DEBITO = 1 }));
            EntrarNoMenu(9);
            foreach (var (valor, comVeiculo) in new[] { ("10", false), ("20", true), ("30", false) })
            {
                Fazer("tab 1", comVeiculo ? "pick lstVeiculo 0" : "show", "pick lstLancamento 0", "type txValor " + valor, "tap Gravar", "answer Sim");
                Assert.Contains("Dados gravados", Tela);
                Fazer("answer Continuar");
            }
            // Ordering by value gives the entries 10, 20, 30, whose vehicles must be 0, veiculo
            // and 0. The third entry must not keep the vehicle picked for the second.
            var veiculos = R(new DadosLancamento().GetLancamentoUsuarioAdm(adm, 0)).OrderBy(l => l.LANCAMENTO_VALOR).Select(l => l.ID_VEICULO);
            Assert.Equal(new[] { 0, veiculo, 0 }, veiculos);
        }

        [Fact]
        public void ContratoGeraParcelasEChegaPorEmailComAsDuasAssinaturas()
        {
            Preparar(assinatura: false);
            // Pedro is stored before Bia (the picker sorts them); Pedro's first guardian is Joao; Bia has a signed contract.
            int pedro = Aluno("Pedro"), bia = Aluno("Bia");
            Responsavel("Joao", "11911112222", pedro);
            int ana = Responsavel("Ana", "11933334444", pedro);
            R(new DadosTransportadoResponsavel().AddTransportadoResponsavelAsync(new TransportadoResponsavel { ID_RESPONSAVEL = ana, ID_TRANSPORTADO = bia }));
            // Bia's contract with Ana gets a stored signature before the screens are opened.
            R(new DadosContratoFoto().AddContratoAssinaturaAsync(new ContratoFoto { ID_CONTRATO = Contrato(bia, ana, (DateTime.Today, 100)), FOTO = "AAEC" }));
            EntrarNoMenu(11);
            // Preparar was called without a signature, so the administrator signs here before the
            // contract is made.
            Fazer("type txResidencia Rua das Flores 100", "type txIdentidade 123456789", "type txPrefeitura 4455", "sign", "tap Gravar", "answer Sim", "answer Retornar");
            Fazer("menu", "select lstMenu 8", "pick lstAluno 0", "pick lstAluno 1", "pick lstResponsavel 0", "type txParcela 4", "type txValor 1000",
                "date pckDataPrimeroVencimento " + Dia(DateTime.Today), "switch swMultaAtraso on", "switch swJurosAtraso on", "tap Visualizar Parcelas");
            Assert.Contains("lvParcela: 4 linhas", Tela);
            // 1000 over 4 instalments gives 250,00 each, and the fourth falls three months after
            // the first due date.
            Assert.Contains("[3] 4 | " + DateTime.Today.AddMonths(3).ToString("dd-MM-yyyy") + " | 250,00", Tela);
            Fazer("tab 2", "switch swContrato on", "sign", "tap Enviar e-Mail");
            Assert.Contains("E-mail enviado", Tela);
            var email = Email(a.Email);
            Assert.Contains("Cc: joao" + id, email);
            Assert.Contains("Usuário: <b>Pedro " + id, email);
            Assert.Contains("Telefone: <b>11911112222", email);
            // Split gives one more piece than there are matches, hence the minus one.
            Assert.Equal(2 * 2, email.Split("src='data:image/png;base64,iVBOR").Length - 1); // both signatures, in the body and the attachment
            Fazer("answer Retornar", "tap Gravar Contrato", "answer Sim");
            Assert.Contains("Dados gravados", Tela);
            int contrato = R(new DadosContrato().GetContratosAlunos(pedro))[0].ID_CONTRATO;
            // The saved contract must hold four instalments of 250 and the signature image.
            Assert.Equal(new[] { 250.0, 250, 250, 250 }, R(new DadosContratoParcela().GetContratoIdParcela(contrato)).Select(p => p.VALOR_PARCELA));
            Assert.StartsWith("iVBOR", R(new DadosContratoFoto().GetContratoFotoIdContrato(contrato)).FOTO);
        }

        [Fact]
        public void ParcelaPagaApareceNasPagasEAsOutrasNasAtrasadas()
        {
            Preparar();
            int pedro = Aluno("Pedro");
            // Three instalments are past due and one is a month ahead, so only the first three can
            // be late.
            Contrato(pedro, Responsavel("Joao", "11911112222", pedro), (DateTime.Today.AddMonths(-3), 300), (DateTime.Today.AddMonths(-2), 300), (DateTime.Today.AddMonths(-1), 300), (DateTime.Today.AddMonths(1), 300));
            EntrarNoMenu(8);
            Fazer("tab 1", "select lvParcela 0");
            // Days late for the first instalment, counted from its due date three months back.
            var dias = (DateTime.Today - DateTime.Today.AddMonths(-3)).Days;
            Assert.Contains("Vencida a " + dias + " Dias.", Tela);
            Fazer("pick lstTipoPagamento 3", "tap Processar", "answer Retornar");
            Fazer("select lvParcela 0", "tap Processar", "answer Retornar"); // the paid instalment processed again keeps its value
            // 300 with the 2% fine plus 0,10 a day of interest; at 92 days that is 306 + 9,20 = R$
            // 315,20.
            var pago = (300 * 1.02 + 3.0 / 30 * dias).ToString("C", new CultureInfo("pt-BR"));
            Assert.Contains("comunicou Pix da parcela 1 no Valor Total: " + pago, Email(a.Email));
            Fazer("menu", "select lstMenu 9", "tab 3", "date pckData_inicial " + Dia(DateTime.Today.AddYears(-1)), "pick lstVeiculoGrafico 0", "tap Processar");
            Assert.Contains("TxValRebido: " + pago, Tela);
            // Instalments 2 and 3 stay overdue at 300 each; the fourth is not yet due, so it is
            // not counted.
            Assert.Contains("TxValDevedor: R$ 600,00", Tela);
            Assert.Contains("TxTotaCredito: " + pago, Tela);
            Fazer("tap TxValRebido");
            Assert.Contains("lvParcelaPaga: 1 linhas", Esperar(100));
            Assert.Contains("Pedro " + id, Tela);
            Fazer("tap BtnSair", "tap TxValDevedor");
            Assert.Contains("lvParcelaAberta: 2 linhas", Tela);
            Fazer("switch lvParcelaAberta 0 on");
            // The message goes to the guardian's phone and lists instalments 2 and 3. Newlines
            // become spaces so that .* can span the text.
            Assert.Matches(@"whatsapp\] \+5511911112222: .*Parcela +2\s+Valor +R\$ 300,00.*Parcela +3", Tela.Replace("\n", " "));
        }

        [Fact]
        public void ResponsavelVeSeuContrato()
        {
            Preparar();
            int pedro = Aluno("Pedro"), joao = Responsavel("Joao", "11911112222", pedro);
            Contrato(pedro, joao, (DateTime.Today.AddMonths(1), 400), (DateTime.Today.AddMonths(2), 400));
            // The guardian's login is stored directly, with a numeric password.
            R(new DadosUsuario().AddUsuarioAsync(new Usuario { TX_USUARIO = "J" + id, NR_SENHA = 246810, ID_RESPONSAVEL = joao }));
            Entrar("J" + id, "246810");
            Fazer("menu", "select lstMenu 2");
            Assert.Contains("Clique em VISUALIZAR PARCELAS", Tela);
            Fazer("answer Continuar", "tab 1");
            // The asterisk marks the active tab, here Parcelas.
            Assert.Contains("abas: [0] Contrato | [1]* Parcelas\n", Tela);
            Assert.Contains("lvParcela: 2 linhas", Tela);
            Assert.Contains("[1] 2 | " + DateTime.Today.AddMonths(2).ToString("dd-MM-yyyy") + " | 400,00", Tela);
        }

        [Fact]
        public void ParcelasDivididasArredondadasEReajustadasAPartirDaData()
        {
            Preparar();
            int pedro = Aluno("Pedro");
            Responsavel("Joao", "11911112222", pedro);
            EntrarNoMenu(8);
            Fazer("pick lstResponsavel 0", "type txParcela 3", "type txValor 1000", "date pckDataPrimeroVencimento 31/01/2030",
                "switch swReajuste on", "date pckDataReajuste 01/03/2030", "type txValorReajuste 10", "tap Visualizar Parcelas");
            // 1000 / 3 rounds to 333,33, and monthly dates from 31/01/2030 become 28-02 and then
            // 28-03. The adjustment from 01/03/2030 adds 10 to the third instalment only, giving
            // 343,33. The sum label shows the contract plus the adjustment, 1.000 + 10 = 1.010,00,
            // not the sum of the rounded instalments, 1.009,99.
            Assert.Contains("[0] 1 | 31-01-2030 | 333,33", Tela);
            Assert.Contains("[1] 2 | 28-02-2030 | 333,33", Tela);
            Assert.Contains("[2] 3 | 28-03-2030 | 343,33", Tela);
            Assert.Contains("Contrato + Reajuste", Tela);
            Assert.Contains("lblsomatorio: R$ 1.010,00", Tela);
        }

        [Fact]
        public void AtrasoPerdoaFimDeSemanaECobraMultaEJurosPorDia()
        {
            Preparar();
            // Days back to the last Saturday are (DayOfWeek + 1) % 7, plus 7 more. For a Wednesday
            // (3) that is 4 + 7 = 11 days back, so the due date is a Saturday at least a week ago.
            var sabado = DateTime.Today.AddDays(-7 - ((int)DateTime.Today.DayOfWeek + 1) % 7);
            int pedro = Aluno("Pedro");
            Contrato(pedro, Responsavel("Joao", "11911112222", pedro), (sabado, 300));
            EntrarNoMenu(8);
            // Paying on the Monday after must carry no fine, since Saturday and Sunday are not
            // counted.
            Fazer("tab 1", "select lvParcela 0", "date pckDataPagamento " + Dia(sabado.AddDays(2)));
            Assert.Contains("Multa: R$ 0,00", Tela);
            Assert.Contains("Valor Total: R$ 300,00", Tela);
            Fazer("date pckDataPagamento " + Dia(sabado.AddDays(3)));
            Assert.Contains("Vencida a 3 Dias.", Tela);
            // On the Tuesday it is 3 days late: 2% of 300 is 6,00, interest is 300 × 1% / 30 × 3 =
            // 0,30, and the total is 306,30.
            Assert.Contains("Multa: R$ 6,00", Tela);
            Assert.Contains("Juros: R$ 0,30", Tela);
            Assert.Contains("Valor Total: R$ 306,30", Tela);
            Fazer("date pckDataPagamento " + Dia(DateTime.Today.AddDays(1)));
            Assert.Contains("Data não pode ser maior que a data do dia.", Tela);
        }

        [Fact]
        public void VisualizacaoComReajusteInvalidoNaoDeixaGravarParteDasParcelas()
        {
            Preparar();
            int pedro = Aluno("Pedro");
            int contrato = Contrato(pedro, Responsavel("Joao", "11911112222", pedro), (DateTime.Today.AddMonths(-1), 300), (DateTime.Today.AddMonths(1), 300));
            EntrarNoMenu(8);
            // The first instalment is paid, then an adjustment with "R$" as its value is previewed
            // and must fail.
            Fazer("tab 1", "select lvParcela 0", "pick lstTipoPagamento 3", "tap Processar", "answer Retornar", "tab 0", "switch swReajuste on",
                "date pckDataReajuste " + Dia(DateTime.Today), "type txPercentualReajuste 10", "type txValorReajuste R$", "tap Visualizar Parcelas");
            Assert.Contains("Erro ao gerar a visualização das parcelas", Tela);
            Fazer("answer Retornar", "type txValorReajuste 0", "tab 2", "tap Gravar Contrato");
            Assert.Contains("Clique em visualizar parcelas", Tela);
            // After the failed preview, saving without a new preview is refused, and the contract
            // keeps its two original instalments.
            Assert.Equal(2, R(new DadosContratoParcela().GetContratoIdParcela(contrato)).Count);
        }
    }
}
