// Stand-in for Xamarin.Forms.Maps: the map view, its pins and region, and the Geocoder, with the members
// src calls. The map is not drawn: the phone's text screen prints it (Telefone.IDescricaoTela).
namespace Xamarin
{
    public static class FormsMaps
    {
        /// <summary>Called by MainActivity; a map needs no setup on the stand-in phone.</summary>
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) { }
    }
}

namespace Xamarin.Forms.Maps
{
    public enum MapType { Street }

    public enum PinType { Place }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        internal Distance(double metros) => Meters = metros;

        public double Meters { get; }

        public static Distance FromMiles(double miles) => new Distance(miles * 1609.344);
    }

    public class MapSpan
    {
        MapSpan(Position center, double raioMetros)
        {
            Center = center;
            Radius = new Distance(raioMetros);
        }

        public Position Center { get; }
        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius.Meters);

        /// <summary>Zooms in by the factor (the radius is divided by it); 0 or less shows the whole world.</summary>
        public MapSpan WithZoom(double zoomFactor) =>
            new MapSpan(Center, zoomFactor > 0 ? Math.Min(Radius.Meters / zoomFactor, MapaComum.RaioMundo) : MapaComum.RaioMundo);
    }

    public class Pin
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }

        public event EventHandler Clicked;

        internal void Tocar() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class MapClickedEventArgs : EventArgs { }

    public class Map : View, Telefone.IDescricaoTela, Telefone.IToqueTela
    {
        MapSpan regiao;

        public MapType MapType { get; set; }

        /// <summary>The pins shown; a pin without Label is refused, as on the device.</summary>
        public IList<Pin> Pins { get; } = new ListaVerificada<Pin>(pino => pino.Label != null, "Pin must have a Label to be added to a map");

        public event EventHandler<MapClickedEventArgs> MapClicked;

        public void MoveToRegion(MapSpan mapSpan) => regiao = mapSpan;

        public string DescricaoTela()
        {
            var pinos = Pins.Select(pino => $"{pino.Label} ({MapaComum.Numero(pino.Position.Latitude)},{MapaComum.Numero(pino.Position.Longitude)})"
                + (string.IsNullOrEmpty(pino.Address) ? "" : " " + pino.Address));
            return "mapa: " + (regiao == null ? "sem região" : MapaComum.Regiao(regiao.Center.Latitude, regiao.Center.Longitude, regiao.Radius.Meters))
                + "; pins: [" + string.Join(", ", pinos) + "]";
        }

        /// <summary>A tap from the screen: "mapa" taps the map, a pin's label taps that pin. False when nothing matches.</summary>
        public bool Tocar(string alvo)
        {
            if (alvo == "mapa")
            {
                MapClicked?.Invoke(this, new MapClickedEventArgs());
                return true;
            }
            Pin pino = Pins.FirstOrDefault(p => p.Label == alvo);
            pino?.Tocar();
            return pino != null;
        }
    }

    public class Geocoder
    {
        /// <summary>The addresses at a position, as the Google Geocoding API formats them (best first).</summary>
        public async Task<IEnumerable<string>> GetAddressesForPositionAsync(Position position)
        {
            var resultados = await MapaComum.Geocodificar($"latlng={MapaComum.Numero(position.Latitude)},{MapaComum.Numero(position.Longitude)}").ConfigureAwait(false);
            return resultados.Select(resultado => resultado.GetProperty("formatted_address").GetString()).ToList();
        }
    }
}
