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
            Tela = Celular.Ligar(typeof(VelnoZa.Droid.MainActivity).Assembly);
        }

        public void Dispose() => Celular.Desligar();

        /// <summary>Runs screen commands in order and keeps the last screen.</summary>
        protected string Fazer(params string[] comandos)
        {
            foreach (var comando in comandos) Tela = Telefone.Tela.Executar(comando);
            return Tela;
        }

        /// <summary>The text of the newest mail sent to the address since the given time.</summary>
        protected static string Email(string para, DateTime desde)
        {
            for (int i = 0; i < 50; i++)
            {
                var arquivo = Directory.Exists(PastaEmails) ? new DirectoryInfo(PastaEmails).GetFiles()
                    .Where(f => f.LastWriteTimeUtc >= desde.ToUniversalTime().AddSeconds(-1))
                    .OrderByDescending(f => f.LastWriteTimeUtc).Select(f => File.ReadAllText(f.FullName))
                    .FirstOrDefault(t => t.Contains(para, StringComparison.OrdinalIgnoreCase)) : null;
                if (arquivo != null) return arquivo;
                Thread.Sleep(100);
            }
            throw new Xunit.Sdk.XunitException("nenhum e-mail para " + para);
        }
    }
}
