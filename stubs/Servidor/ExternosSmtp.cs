// Replacement of smtp.transporte.example:587 (STARTTLS, AUTH LOGIN/PLAIN with the login src uses) on the
// SmtpServer package: each mail is written as an .eml file into VELNOZA_EMAILS (default /tmp/velnoza-emails).
using System.Buffers;
using System.Net;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Protocol;
using SmtpServer.Storage;

public static partial class Externos
{
    public static readonly string PastaEmails = Environment.GetEnvironmentVariable("VELNOZA_EMAILS") ?? "/tmp/velnoza-emails";

    static void IniciarSmtp(WebApplication app)
    {
        Directory.CreateDirectory(PastaEmails);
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
            var nome = $"{DateTime.Now:yyyyMMdd-HHmmss-fff}-{Guid.NewGuid().ToString()[..8]}.eml";
            await File.WriteAllBytesAsync(Path.Combine(PastaEmails, nome), buffer.ToArray(), cancellationToken);
            return SmtpResponse.Ok;
        }
    }
}
