// Shared by the stand-ins of Xamarin.Forms.Maps and Xamarin.Forms.GoogleMaps (this file is compiled into
// both): a pin list that refuses what the map refuses, numbers as text, and the Google Geocoding web API
// (answered on loopback by the geocoding replacement).
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text.Json;

namespace Xamarin
{
    /// <summary>A map's list (pins, polylines): adding an item that the map cannot show throws ArgumentException.</summary>
    internal sealed class ListaVerificada<T> : Collection<T>
    {
        readonly Func<T, bool> aceita;
        readonly string erro;

        internal ListaVerificada(Func<T, bool> aceita, string erro)
        {
            this.aceita = aceita;
            this.erro = erro;
        }

        protected override void InsertItem(int index, T item)
        {
            if (!aceita(item))
                throw new ArgumentException(erro);
            base.InsertItem(index, item);
        }
    }

    internal static class MapaComum
    {
        static readonly HttpClient Cliente = new HttpClient();

        /// <summary>Metres of the largest radius a map shows: half the Equator.</summary>
        internal const double RaioMundo = 20037508;

        internal static string Numero(double valor) => valor.ToString("0.######", CultureInfo.InvariantCulture);

        /// <summary>Text of a region: "região lat,lng raio Nkm".</summary>
        internal static string Regiao(double latitude, double longitude, double raioMetros) =>
            $"região {Numero(latitude)},{Numero(longitude)} raio {(raioMetros / 1000).ToString("0.###", CultureInfo.InvariantCulture)}km";

        /// <summary>Asks the Geocoding API (consulta is "latlng=LAT,LNG" or "address=TEXT") and returns its results[].</summary>
        internal static async Task<List<JsonElement>> Geocodificar(string consulta)
        {
            string resposta = await Cliente.GetStringAsync("https://maps.googleapis.com/maps/api/geocode/json?" + consulta).ConfigureAwait(false);
            return JsonDocument.Parse(resposta).RootElement.GetProperty("results").EnumerateArray().ToList();
        }
    }
}
