// Replacement of the Google Maps web APIs on maps.googleapis.com (directions, distance matrix, geocoding)
// over the CEP data: straight-line legs (haversine) at a fixed urban speed, encoded as Google polylines.
using System.Globalization;
using System.Text;

public static partial class Externos
{
    const double MetrosPorSegundo = 30000.0 / 3600; // 30 km/h
    static readonly CultureInfo PtBr = new("pt-BR");

    static void MapearMapas(WebApplication app)
    {
        // No API key is read from the request, so keyless calls get full answers here, unlike
        // Google, which answers REQUEST_DENIED when the key is missing.
        var mapas = app.MapGroup("/maps/api").RequireHost("maps.googleapis.com");

        mapas.MapGet("/directions/json", (string origin, string destination) =>
        {
            var (a, b) = (Posicao(origin), Posicao(destination));
            if (a == null || b == null) return Results.Json(new { status = "NOT_FOUND", routes = Array.Empty<object>() });
            var (inicio, fim) = (a.Value, b.Value);
            var metros = Distancia(inicio, fim);
            var pontos = Polilinha(inicio, fim);
            object local((double lat, double lng) p) => new { p.lat, p.lng };
            var passo = new
            {
                distance = TextoDistancia(metros), duration = TextoDuracao(metros),
                start_location = local(inicio), end_location = local(fim),
                html_instructions = "Siga em direção a <b>" + (Proximo(fim).logradouro) + "</b>",
                polyline = new { points = pontos }, travel_mode = "DRIVING"
            };
            // Each route here holds one leg with a single step and a two-point polyline, whereas
            // Google splits a route into several steps, one for each manoeuvre along the roads.
            return Results.Json(new
            {
                status = "OK",
                routes = new[] { new {
                    bounds = new {
                        northeast = new { lat = Math.Max(inicio.lat, fim.lat), lng = Math.Max(inicio.lng, fim.lng) },
                        southwest = new { lat = Math.Min(inicio.lat, fim.lat), lng = Math.Min(inicio.lng, fim.lng) } },
                    copyrights = "", summary = Proximo(inicio).logradouro, warnings = Array.Empty<object>(),
                    waypoint_order = Array.Empty<int>(), overview_polyline = new { points = pontos },
                    legs = new[] { new {
                        passo.distance, passo.duration,
                        start_address = Endereco(Proximo(inicio)), end_address = Endereco(Proximo(fim)),
                        passo.start_location, passo.end_location, steps = new[] { passo },
                        traffic_speed_entry = Array.Empty<object>(), via_waypoint = Array.Empty<object>() } } } }
            });
        });

        mapas.MapGet("/distancematrix/json", (string origins, string destinations) =>
        {
            var origens = origins.Split('|').Select(Posicao).ToList();
            var destinos = destinations.Split('|').Select(Posicao).ToList();
            string endereco((double, double)? p) => p == null ? "" : Endereco(Proximo(p.Value));
            return Results.Json(new
            {
                status = "OK",
                origin_addresses = origens.Select(endereco), destination_addresses = destinos.Select(endereco),
                rows = origens.Select(o => new
                {
                    elements = destinos.Select(d => o == null || d == null ? (object)new { status = "NOT_FOUND" } : new
                    {
                        status = "OK",
                        distance = TextoDistancia(Distancia(o.Value, d.Value)), duration = TextoDuracao(Distancia(o.Value, d.Value))
                    })
                })
            });
        });

        mapas.MapGet("/geocode/json", (string latlng, string address) =>
        {
            List<object> resultados;
            if (latlng != null)
                resultados = Coordenadas(latlng) is { } p ? new() { Resultado(Proximo(p)) } : new();
            else if (address != null)
                resultados = Geocodificar(address).Select(r => r.resultado).ToList();
            else
                return Results.Json(new { status = "INVALID_REQUEST", results = Array.Empty<object>() });
            return Results.Json(new { status = resultados.Count > 0 ? "OK" : "ZERO_RESULTS", results = resultados });
        });
    }

    // "lat,lng", or an address geocoded over the CEP data (as Google accepts both).
    static (double lat, double lng)? Posicao(string texto) =>
        Coordenadas(texto) ?? Geocodificar(texto).Select(r => ((double, double)?)r.posicao).FirstOrDefault();

    static (double lat, double lng)? Coordenadas(string texto)
    {
        var partes = texto.Split(',');
        return partes.Length == 2
            && double.TryParse(partes[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
            && double.TryParse(partes[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lng)
            ? (lat, lng) : null;
    }

    // Best street by CEP, street and city named in the text; a city alone gives the city's centre.
    static List<(object resultado, (double lat, double lng) posicao)> Geocodificar(string texto)
    {
        var normal = " " + string.Join(" ", Palavras(texto)) + " ";
        var digitos = new string(texto.Where(char.IsAsciiDigit).ToArray());
        bool contem(string nome) => normal.Contains(" " + string.Join(" ", Palavras(nome)) + " ");
        var melhor = Logradouros
            .Select(l => (l, pontos: (digitos.Contains(l.cep) ? 4 : 0) + (contem(l.logradouro) ? 2 : 0) + (contem(l.localidade) ? 1 : 0)))
            .MaxBy(x => x.pontos);
        // At most one result is returned, whereas Google's geocoder can return several candidate
        // results for an ambiguous address.
        if (melhor.pontos >= 2) return new() { (Resultado(melhor.l), (melhor.l.lat, melhor.l.lng)) };
        if (melhor.pontos == 0) return new();
        var cidade = Logradouros.Where(l => l.localidade == melhor.l.localidade).ToList();
        var (lat, lng) = (cidade.Average(l => l.lat), cidade.Average(l => l.lng));
        return new()
        {
            (new
            {
                address_components = Componentes(melhor.l).Skip(2).SkipLast(1),
                formatted_address = $"{melhor.l.localidade} - {melhor.l.uf}, Brasil",
                geometry = new { location = new { lat, lng }, location_type = "APPROXIMATE" },
                place_id = "ibge-" + melhor.l.ibge, types = new[] { "administrative_area_level_2", "political" }
            }, (lat, lng))
        };
    }

    static object Resultado(Logradouro l) => new
    {
        address_components = Componentes(l), formatted_address = Endereco(l),
        geometry = new { location = new { l.lat, l.lng }, location_type = "GEOMETRIC_CENTER" },
        place_id = "cep-" + l.cep, types = new[] { "route" }
    };

    static object[] Componentes(Logradouro l)
    {
        object c(string longo, string curto, params string[] tipos) => new { long_name = longo, short_name = curto, types = tipos };
        return new[]
        {
            c(l.logradouro, l.logradouro, "route"),
            c(l.bairro, l.bairro, "political", "sublocality", "sublocality_level_1"),
            c(l.localidade, l.localidade, "administrative_area_level_2", "political"),
            c(Ibge.estados.FirstOrDefault(e => e.sigla == l.uf)?.nome ?? l.uf, l.uf, "administrative_area_level_1", "political"),
            c("Brasil", "BR", "country", "political"),
            c(l.cep[..5] + "-" + l.cep[5..], l.cep[..5] + "-" + l.cep[5..], "postal_code")
        };
    }

    static string Endereco(Logradouro l) => $"{l.logradouro} - {l.bairro}, {l.localidade} - {l.uf}, {l.cep[..5]}-{l.cep[5..]}, Brasil";

    static Logradouro Proximo((double lat, double lng) p) => Logradouros.MinBy(l => Distancia(p, (l.lat, l.lng)));

    static int Distancia((double lat, double lng) a, (double lat, double lng) b)
    {
        double rad(double g) => g * Math.PI / 180;
        var h = Math.Pow(Math.Sin(rad(b.lat - a.lat) / 2), 2)
            + Math.Cos(rad(a.lat)) * Math.Cos(rad(b.lat)) * Math.Pow(Math.Sin(rad(b.lng - a.lng) / 2), 2);
        return (int)Math.Round(2 * 6371000 * Math.Asin(Math.Sqrt(h)));
    }

    static object TextoDistancia(int metros) => new
    {
        text = metros < 1000 ? $"{metros} m" : (metros / 1000.0).ToString("0.#", PtBr) + " km", value = metros
    };

    static object TextoDuracao(int metros)
    {
        var segundos = (int)Math.Round(metros / MetrosPorSegundo);
        var minutos = Math.Max(1, (int)Math.Round(segundos / 60.0));
        var horas = minutos / 60;
        var texto = horas == 0 ? $"{minutos} min"
            : $"{horas} hora{(horas > 1 ? "s" : "")}" + (minutos % 60 > 0 ? $" {minutos % 60} min" : "");
        return new { text = texto, value = segundos };
    }

    // Google's encoded polyline format: 1e-5 degree deltas, zig-zag signed, 5-bit chunks + 63.
    static string Polilinha(params (double lat, double lng)[] pontos)
    {
        var sb = new StringBuilder();
        long latAnterior = 0, lngAnterior = 0;
        void codificar(long delta)
        {
            var v = delta < 0 ? ~(delta << 1) : delta << 1;
            for (; v >= 0x20; v >>= 5) sb.Append((char)((0x20 | (v & 0x1f)) + 63));
            sb.Append((char)(v + 63));
        }
        foreach (var (lat, lng) in pontos)
        {
            long y = (long)Math.Round(lat * 1e5), x = (long)Math.Round(lng * 1e5);
            codificar(y - latAnterior);
            codificar(x - lngAnterior);
            (latAnterior, lngAnterior) = (y, x);
        }
        return sb.ToString();
    }
}
