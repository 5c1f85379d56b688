// Replacements of the outside services: viacep, IBGE, Google Maps web APIs, FCM, SMTP, google.com:80.
// Listeners on loopback: 9644 (REST API over TLS), 80 (viacep, IBGE, google.com), 443 (maps and
// fcm.googleapis.com); both TLS ports use the certificate made by stubs/setup; 587 (SMTP, see ExternosSmtp.cs).
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

public static partial class Externos
{
    const string PastaTls = "/var/lib/velnoza-tls";
    static X509Certificate2 Certificado;

    public record Logradouro(string cep, string logradouro, string complemento, string bairro, string localidade,
        string uf, string ibge, string ddd, double lat, double lng);
    public record Estado(int id, string sigla, string nome);
    public record Municipio(int id, string nome);
    public record DadosIbge(List<Estado> estados, Dictionary<string, List<Municipio>> municipios);

    static List<Logradouro> Logradouros;
    static DadosIbge Ibge;
    static readonly ConcurrentDictionary<string, ConcurrentQueue<string>> Mensagens = new();

    public static void Configurar(WebApplicationBuilder builder)
    {
        var dados = Path.Combine(AppContext.BaseDirectory, "dados");
        var opcoes = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        Logradouros = JsonSerializer.Deserialize<List<Logradouro>>(File.ReadAllText(Path.Combine(dados, "ceps.json")), opcoes);
        Ibge = JsonSerializer.Deserialize<DadosIbge>(File.ReadAllText(Path.Combine(dados, "ibge.json")), opcoes);
        Certificado = X509Certificate2.CreateFromPemFile(Path.Combine(PastaTls, "server.crt"), Path.Combine(PastaTls, "server.key"));
        builder.WebHost.ConfigureKestrel(o =>
        {
            o.Listen(IPAddress.Loopback, 9644, l => l.UseHttps(Certificado));
            o.Listen(IPAddress.Loopback, 80);
            o.Listen(IPAddress.Loopback, 443, l => l.UseHttps(Certificado));
        });
    }

    public static void Mapear(WebApplication app)
    {
        // InternetDisponivel: google.com:80 and https://servidor.transporte.example:9644/ must answer.
        app.MapGet("/", () => "ok");
        MapearCep(app);
        MapearIbge(app);
        MapearFcm(app);
        MapearMapas(app);
        IniciarSmtp(app);
    }

    // viacep.com.br
    static void MapearCep(WebApplication app)
    {
        app.MapGet("/ws/{cep}/json", (string cep) =>
        {
            if (cep.Length != 8 || !cep.All(char.IsAsciiDigit)) return Results.BadRequest();
            var l = Logradouros.FirstOrDefault(x => x.cep == cep);
            return l == null ? Results.Json(new { erro = true }) : Results.Json(ViaCep(l));
        }).RequireHost("viacep.com.br");

        app.MapGet("/ws/{uf}/{cidade}/{rua}/json", (string uf, string cidade, string rua) =>
        {
            if (uf.Length != 2 || cidade.Length < 3 || rua.Length < 3) return Results.BadRequest();
            return Results.Json(Logradouros
                .Where(l => l.uf.Equals(uf, StringComparison.OrdinalIgnoreCase) && Normalizar(l.localidade) == Normalizar(cidade)
                    && Palavras(rua).All(p => Palavras(l.logradouro).Any(q => q.StartsWith(p))))
                .Take(50).Select(ViaCep));
        }).RequireHost("viacep.com.br");
    }

    /// <summary>
    /// In this stub gia and siafi are always empty strings, whereas viacep fills siafi with the
    /// municipality's code.
    /// </summary>
    static object ViaCep(Logradouro l) => new
    {
        cep = l.cep[..5] + "-" + l.cep[5..], l.logradouro, l.complemento, l.bairro, l.localidade, l.uf,
        l.ibge, gia = "", l.ddd, siafi = ""
    };

    // servicodados.ibge.gov.br
    static void MapearIbge(WebApplication app)
    {
        app.MapGet("/api/v1/localidades/estados", (string orderBy) =>
            orderBy == "nome" ? Ibge.estados.OrderBy(e => e.nome, StringComparer.Create(new CultureInfo("pt-BR"), false)) : Ibge.estados.AsEnumerable())
            .RequireHost("servicodados.ibge.gov.br");

        app.MapGet("/api/v1/localidades/estados/{uf}/municipios", (string uf, string orderBy) =>
        {
            var estado = Ibge.estados.FirstOrDefault(e => e.sigla.Equals(uf, StringComparison.OrdinalIgnoreCase) || e.id.ToString() == uf);
            var lista = estado != null && Ibge.municipios.TryGetValue(estado.sigla, out var m) ? m : new List<Municipio>();
            return orderBy == "nome" ? lista.OrderBy(c => c.nome, StringComparer.Create(new CultureInfo("pt-BR"), false)) : lista.AsEnumerable();
        }).RequireHost("servicodados.ibge.gov.br");
    }

    // fcm.googleapis.com: legacy send; registrar and mensagens serve the phone's push plugin stand-in.
    static void MapearFcm(WebApplication app)
    {
        var fcm = app.MapGroup("/fcm").RequireHost("fcm.googleapis.com");
        fcm.MapPost("/send", async (HttpRequest r) =>
        {
            // Only the "key=" prefix is checked, so any server key is accepted here, whereas FCM
            // answers 401 for a key it does not know.
            if (!r.Headers.Authorization.ToString().StartsWith("key=")) return Results.Unauthorized();
            var corpo = await new StreamReader(r.Body).ReadToEndAsync();
            string para;
            try { para = (string)JsonNode.Parse(corpo)?["to"]; }
            catch (Exception) { return Results.BadRequest(); }
            if (string.IsNullOrEmpty(para)) return Results.BadRequest();
            Mensagens.GetOrAdd(para, _ => new()).Enqueue(corpo);
            var id = RandomNumberGenerator.GetInt32(int.MaxValue);
            // This stub reports success=1 for any non-empty "to", even a token never given out by
            // /registrar, whereas FCM's legacy send reports a failure with an error such as
            // NotRegistered for unknown tokens.
            return Results.Json(new { multicast_id = id, success = 1, failure = 0, canonical_ids = 0, results = new[] { new { message_id = "0:" + id } } });
        });
        fcm.MapPost("/registrar", () =>
        {
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            Mensagens.TryAdd(token, new());
            return Results.Json(token);
        });
        fcm.MapGet("/mensagens/{token}", (string token) =>
        {
            var lista = new List<string>();
            if (Mensagens.TryGetValue(token, out var fila))
                while (fila.TryDequeue(out var m)) lista.Add(m);
            return Results.Text("[" + string.Join(",", lista) + "]", "application/json");
        });
    }

    static string Normalizar(string texto)
    {
        var sb = new StringBuilder();
        foreach (var c in texto.Normalize(NormalizationForm.FormD))
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark) sb.Append(char.ToLowerInvariant(c));
        return sb.ToString().Trim();
    }

    static string[] Palavras(string texto) =>
        Normalizar(texto).Split(new[] { ' ', '.', ',', '-', '/' }, StringSplitOptions.RemoveEmptyEntries);
}
