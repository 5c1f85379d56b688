using System.Text.RegularExpressions;
using Telefone;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelnoZa.Tests
{
    /// <summary>
    /// Each test starts the app on the stand-in phone as the launcher does (MainApplication, SplashActivity,
    /// MainActivity) and drives it through the screen's commands; the replacement server runs beside it.
    /// </summary>
    public abstract class Aparelho : IDisposable
    {
        public static readonly string PastaEmails = Environment.GetEnvironmentVariable("VELNOZA_EMAILS") ?? "/tmp/velnoza-emails";

        protected string Tela { get; private set; }

        protected Aparelho()
        {
            // A new process on the phone would start with the login it keeps in memory empty.
            App.aux_usuario = App.aux_senha = string.Empty;
            Tela = Celular.Ligar(typeof(VelnoZa.Droid.MainActivity).Assembly);
        }

        public void Dispose() => Celular.Desligar();

        /// <summary>Runs screen commands in order and keeps the last screen.</summary>
        protected string Fazer(params string[] comandos)
        {
            foreach (var comando in comandos) Tela = Telefone.Tela.Executar(comando);
            return Tela;
        }

        /// <summary>Waits for a timer of the app (the screen's quiet wait leaves timers out), then prints the screen.</summary>
        protected string Esperar(int milissegundos)
        {
            Thread.Sleep(milissegundos);
            return Fazer("show");
        }

        /// <summary>A new administrator through the app's first access (security code read from the mailed file);
        /// returns its login, mailed at the end.</summary>
        protected (string Usuario, string Senha, string Email) CriarAdministrador(string nome = "Maria da Silva")
        {
            var email = $"adm{Guid.NewGuid():N}"[..12] + "@exemplo.com.br";
            Fazer("gps -23.5613 -46.6565", "tap Primeiro acesso");
            Esperar(2500);
            Fazer("tap Retornar", "pick lstTipoUsuario 0", "type txEmail " + email, "type TxNome " + nome,
                "type TxTelCelular 11987654321", "type TxCpf " + NovoCpf(), "tap Gerar Acesso", "answer Continuar");
            var codigo = Regex.Match(Email(email), @"Código de segurança :(\d+)").Groups[1].Value;
            Fazer("type TxCodConfirma " + codigo, "answer Continuar");
            return Credenciais(email);
        }

        /// <summary>The login (user and password) in the next mail to the address.</summary>
        protected static (string Usuario, string Senha, string Email) Credenciais(string email)
        {
            var texto = Email(email);
            return (Regex.Match(texto, @"Usuário: (\S+)").Groups[1].Value, Regex.Match(texto, @"Senha: (\d+)").Groups[1].Value, email);
        }

        /// <summary>Logs in from the Login page.</summary>
        protected string Entrar(string usuario, string senha) => Fazer("type txtUsuario " + usuario, "type txtSenha " + senha, "tap ENTRAR");

        static readonly HashSet<string> lidos = new HashSet<string>();

        /// <summary>The text of the oldest mail to the address not read yet (waits for it to arrive).</summary>
        protected static string Email(string para)
        {
            for (int i = 0; i < 100; i++)
            {
                var arquivo = Directory.Exists(PastaEmails) ? new DirectoryInfo(PastaEmails).GetFiles("*.txt").OrderBy(f => f.Name)
                    .FirstOrDefault(f => !lidos.Contains(f.Name) && File.ReadAllText(f.FullName).Contains(para, StringComparison.OrdinalIgnoreCase)) : null;
                if (arquivo != null)
                {
                    lidos.Add(arquivo.Name);
                    return File.ReadAllText(arquivo.FullName);
                }
                Thread.Sleep(100);
            }
            throw new Xunit.Sdk.XunitException("nenhum e-mail para " + para);
        }

        /// <summary>A valid CPF not used before in this run.</summary>
        protected static string NovoCpf()
        {
            var digitos = Random.Shared.Next(100000000, 999999999).ToString().Select(c => c - '0').ToList();
            for (int n = 9; n < 11; n++)
            {
                int soma = 0;
                for (int i = 0; i < n; i++) soma += digitos[i] * (n + 1 - i);
                digitos.Add(soma * 10 % 11 % 10);
            }
            return string.Concat(digitos);
        }
    }
}
