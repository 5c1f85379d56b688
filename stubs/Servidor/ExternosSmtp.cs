// Replacement of smtp.transporte.example:587 (STARTTLS, AUTH LOGIN/PLAIN with the login src uses) on the
// SmtpServer package: each mail is written as an .eml file into VELNOZA_EMAILS (default /tmp/velnoza-emails),
// beside a .txt with its headers, text and attachments decoded (MimeKit) for a reader.
using System.Buffers;
using System.Net;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Protocol;
using SmtpServer.Storage;

public static partial class Externos
{
    /// <summary>
    /// Listens on loopback port 587 until the app begins stopping, and accepts a message only after
    /// the one login checked below. Each message's .txt shares its .eml's name (local time to the
    /// millisecond, then eight GUID characters), holds the text body or else the HTML body, and
    /// decodes attachments as UTF-8.
    /// </summary>
    public static readonly string PastaEmails = Environment.GetEnvironmentVariable("VELNOZA_EMAILS") ?? "/tmp/velnoza-emails";

    static void IniciarSmtp(WebApplication app)
    {
        var opcoes = new SmtpServerOptionsBuilder()
            .ServerName("smtp.transporte.example")
            .Endpoint(e => e.Endpoint(new IPEndPoint(IPAddress.Loopback, 587)).Certificate(Certificado)
                .AuthenticationRequired().AllowUnsecureAuthentication(false))
            .Build();
        var servicos = new SmtpServer.ComponentModel.ServiceProvider();
        servicos.Add(new CaixaEmails());
        servicos.Add(new DelegatingUserAuthenticator((usuario, senha) =>
            usuario == "contato@transporte.example" && senha == "SMTP_PASSWORD_PLACEHOLDER"));
        _ = new SmtpServer.SmtpServer(opcoes, servicos).StartAsync(app.Lifetime.ApplicationStopping);
    }

    class CaixaEmails : MessageStore
    {
        public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction,
            ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            Directory.CreateDirectory(PastaEmails);
            var nome = $"{DateTime.Now:yyyyMMdd-HHmmss-fff}-{Guid.NewGuid().ToString()[..8]}.eml";
            await File.WriteAllBytesAsync(Path.Combine(PastaEmails, nome), buffer.ToArray(), cancellationToken);
            var mensagem = MimeKit.MimeMessage.Load(new MemoryStream(buffer.ToArray()));
            var texto = $"De: {mensagem.From}\nPara: {mensagem.To}\nCc: {mensagem.Cc}\nAssunto: {mensagem.Subject}\n\n{mensagem.TextBody ?? mensagem.HtmlBody}\n";
            foreach (var anexo in mensagem.Attachments.OfType<MimeKit.MimePart>())
            {
                var conteudo = new MemoryStream();
                anexo.Content.DecodeTo(conteudo);
                texto += $"\n--- anexo {anexo.FileName} ---\n{System.Text.Encoding.UTF8.GetString(conteudo.ToArray())}\n";
            }
            await File.WriteAllTextAsync(Path.Combine(PastaEmails, Path.ChangeExtension(nome, ".txt")), texto, cancellationToken);
            return SmtpResponse.Ok;
        }
    }
}
