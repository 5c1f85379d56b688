/*
 * Asks the Google Maps Distance Matrix service for the travel time and distance between one origin
 * point and one destination point, and returns the JSON reply parsed into the model's
 * RootObjectcl. The coordinates are formatted into the query string and the reply is fetched with
 * the instance's HttpClient. Any exception is passed back to the caller.
 */
using VelnoZa.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace VelnoZa.Service
{
    public class DadosTempoDistancia
    {
        private readonly HttpClient client = new HttpClient();

        public async Task<Models.TempoDistancia.RootObjectcl> GetTempoDistanciaAsync(double _latitude_origem, double _longitude_origem, double _latitude_destino, double _longitude_destino)
        {

            try
            {
                // ToString follows the current culture, which can write a comma as the decimal
                // mark (-23,55). Replacing it gives -23.55, the form the URL needs, and leaves the
                // comma between latitude and longitude unambiguous.
                string _latitude_orig = _latitude_origem.ToString().Replace(",", ".");
                string _longitude_orig = _longitude_origem.ToString().Replace(",", ".");
                string _latitude_dest = _latitude_destino.ToString().Replace(",", ".");
                string _longitude_dest = _longitude_destino.ToString().Replace(",", ".");

                string url = string.Empty;
                url = "https://maps.googleapis.com/maps/api/distancematrix/json?origins=" + _latitude_orig + "," + _longitude_orig + "&destinations=" + _latitude_dest + "," +
                    _longitude_dest;
                url += "&language=pt-BR&units=metric&key=YOUR_GOOGLE_MAPS_API_KEY";

                // GetStringAsync throws on a non-success status, so only a successful reply
                // reaches the JSON parsing.
                var response = await client.GetStringAsync(url);
                Models.TempoDistancia perimetro = JsonConvert.DeserializeObject<Models.TempoDistancia>(response);

                Models.TempoDistancia.RootObjectcl result =
                    JsonConvert.DeserializeObject<Models.TempoDistancia.RootObjectcl>(response);

                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


    }
}
