// Stand-in for the Xamarin.Essentials members src calls: Browser (the stand-in phone's screen), FileSystem (the folder SpecialFolder.Personal gives, as on Android)
// and Geocoding (the Google Geocoding replacement).
using System.Globalization;
using Newtonsoft.Json.Linq;
using Telefone;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Tela.Registrar("url", new Uri(uri).AbsoluteUri);
            return Task.CompletedTask;
        }
    }

    public static class FileSystem
    {
        // As on Android, the app's files folder is the one SpecialFolder.Personal names (the phone makes it at start).
        public static string AppDataDirectory => Environment.GetFolderPath(Environment.SpecialFolder.Personal);
    }

    public class Placemark
    {
        public string SubAdminArea { get; set; }
    }

    public static class Geocoding
    {
        static readonly HttpClient cliente = new HttpClient();

        public static async Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
        {
            var url = string.Format(CultureInfo.InvariantCulture, "https://maps.googleapis.com/maps/api/geocode/json?latlng={0},{1}", latitude, longitude);
            var resposta = JObject.Parse(await cliente.GetStringAsync(url));
            // The county (city in Brazil) of each result; the locality when no county is given.
            return resposta["results"].Select(r => new Placemark
            {
                SubAdminArea = (string)(Componente(r, "administrative_area_level_2") ?? Componente(r, "locality"))?["long_name"]
            }).ToList();
        }

        static JToken Componente(JToken resultado, string tipo) =>
            resultado["address_components"]?.FirstOrDefault(c => c["types"].Any(t => (string)t == tipo));
    }
}
