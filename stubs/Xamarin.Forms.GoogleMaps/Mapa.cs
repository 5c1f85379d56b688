// Stand-in for Xamarin.Forms.GoogleMaps: the map view (pins, polylines, region, camera), marker icons and the
// Geocoder, with the members src calls. The map is not drawn: the phone's text screen prints it
// (Telefone.IDescricaoTela).
namespace Xamarin
{
    public static class FormsGoogleMaps
    {
        /// <summary>Called by MainActivity; a map needs no setup on the stand-in phone.</summary>
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) { }
    }
}

namespace Xamarin.Forms.GoogleMaps
{
    public enum MapType { Street }

    public enum PinType { Place, Generic }

    public enum AnimationStatus { Canceled, Finished }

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

        public static Distance FromMeters(double meters) => new Distance(meters);
        public static Distance FromMiles(double miles) => new Distance(miles * 1609.344);
    }

    public class MapSpan
    {
        internal MapSpan(Position center, double raioMetros)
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

    public sealed class CameraPosition
    {
        public CameraPosition(Position target, double zoom, double bearing, double tilt)
        {
            Target = target;
            Zoom = zoom;
        }

        public Position Target { get; }
        public double Zoom { get; }
    }

    public sealed class CameraUpdate
    {
        internal CameraUpdate(CameraPosition posicao) => Posicao = posicao;

        internal CameraPosition Posicao { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition) => new CameraUpdate(cameraPosition);
    }

    /// <summary>A marker icon: the default marker tinted with a colour.</summary>
    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(Color cor) => Cor = cor;

        internal Color Cor { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor DefaultMarker(Color color) => new BitmapDescriptor(color);
    }

    public class Pin
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
        public BitmapDescriptor Icon { get; set; }
        public float Transparency { get; set; }
    }

    public sealed class Polyline
    {
        public float StrokeWidth { get; set; }
        public Color StrokeColor { get; set; }
        public IList<Position> Positions { get; } = new List<Position>();
    }

    public sealed class UiSettings
    {
        public bool MyLocationButtonEnabled { get; set; }
    }

    public class MapClickedEventArgs : EventArgs { }

    public class MapLongClickedEventArgs : EventArgs { }

    public class Map : View, Telefone.IDescricaoTela, Telefone.IToqueTela
    {
        MapSpan regiao;

        public MapType MapType { get; set; }

        /// <summary>Shows the phone's position (the screen's last "gps") on the map.</summary>
        public bool MyLocationEnabled { get; set; }

        public UiSettings UiSettings { get; } = new UiSettings();

        /// <summary>The pins shown; a pin without Label is refused, as on the device.</summary>
        public IList<Pin> Pins { get; } = new ListaVerificada<Pin>(pino => pino.Label != null, "Pin must have a Label to be added to a map");

        /// <summary>The lines shown; a line needs 2 positions at least, as on the device.</summary>
        public IList<Polyline> Polylines { get; } = new ListaVerificada<Polyline>(linha => linha.Positions.Count >= 2, "Polyline must have 2 positions to be added to a map");

        public event EventHandler<MapClickedEventArgs> MapClicked;

        public event EventHandler<MapLongClickedEventArgs> MapLongClicked;

        public void MoveToRegion(MapSpan mapSpan, bool animate = true) => regiao = mapSpan;

        /// <summary>Centres the map on the camera target; the zoom level gives the radius (each level halves it).</summary>
        public Task<AnimationStatus> MoveCamera(CameraUpdate cameraUpdate)
        {
            CameraPosition camera = cameraUpdate.Posicao;
            regiao = new MapSpan(camera.Target, MapaComum.RaioMundo / Math.Pow(2, camera.Zoom));
            return Task.FromResult(AnimationStatus.Finished);
        }

        public string DescricaoTela()
        {
            var pinos = Pins.Select(pino => $"{pino.Label} ({MapaComum.Numero(pino.Position.Latitude)},{MapaComum.Numero(pino.Position.Longitude)})"
                + (string.IsNullOrEmpty(pino.Address) ? "" : " " + pino.Address)
                + (pino.Icon == null ? "" : " cor " + pino.Icon.Cor.ToHex())
                + (pino.Transparency == 0 ? "" : " transparência " + MapaComum.Numero(pino.Transparency)));
            string texto = "mapa: " + (regiao == null ? "sem região" : MapaComum.Regiao(regiao.Center.Latitude, regiao.Center.Longitude, regiao.Radius.Meters))
                + "; pins: [" + string.Join(", ", pinos) + "]"
                + $"; linhas: {Polylines.Count} polylines ({Polylines.Sum(linha => linha.Positions.Count)} pontos)";
            if (MyLocationEnabled && Telefone.Tela.Gps is (double latitude, double longitude))
                texto += $"; eu: {MapaComum.Numero(latitude)},{MapaComum.Numero(longitude)}";
            return texto;
        }

        /// <summary>A tap from the screen: "mapa" taps the map, "mapa longo" long-presses it. False for anything else.</summary>
        public bool Tocar(string alvo)
        {
            if (alvo == "mapa")
                MapClicked?.Invoke(this, new MapClickedEventArgs());
            else if (alvo == "mapa longo")
                MapLongClicked?.Invoke(this, new MapLongClickedEventArgs());
            else
                return false;
            return true;
        }
    }

    public class Geocoder
    {
        /// <summary>The positions of an address, as the Google Geocoding API finds them (best first).</summary>
        public async Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
        {
            var resultados = await MapaComum.Geocodificar("address=" + Uri.EscapeDataString(address)).ConfigureAwait(false);
            return resultados.Select(resultado => resultado.GetProperty("geometry").GetProperty("location"))
                .Select(local => new Position(local.GetProperty("lat").GetDouble(), local.GetProperty("lng").GetDouble())).ToList();
        }
    }
}
