/*
 * Builds Google Maps request URLs from origin and destination coordinates, fetches the JSON reply
 * and parses it into TempoDistanciaPontosParada.RootObject. The first two methods take doubles and
 * format them: one queries the Distance Matrix service and the other the Directions service. The
 * third takes already-formatted strings plus waypoints and asks for a driving route. All three
 * share the instance's HttpClient and pass any exception back to the caller.
 */
using VelnoZa.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace VelnoZa.Service
{
    public class DadosTempoDistanciaPontosParada
    {

        /// <summary>
        /// A single client for each instance, reused by every request method below.
        /// </summary>
        private readonly HttpClient client = new HttpClient();

        public async Task<Models.TempoDistanciaPontosParada.RootObject> GetTempoDistanciaPontosParadaAsync(double _latitude_origem, double _longitude_origem, double _latitude_destino, double _longitude_destino)
        {

            try
            {
                // Culture-dependent ToString may write a comma as the decimal mark. Replacing it
                // with a period turns 1,5 into 1.5, so the only comma left in each pair is the one
                // between latitude and longitude.
                string _latitude_orig = _latitude_origem.ToString().Replace(",", ".");
                string _longitude_orig = _longitude_origem.ToString().Replace(",", ".");
                string _latitude_dest = _latitude_destino.ToString().Replace(",", ".");
                string _longitude_dest = _longitude_destino.ToString().Replace(",", ".");

                string url = string.Empty;
                url = "https://maps.googleapis.com/maps/api/distancematrix/json?origins=" + _latitude_orig + "," + _longitude_orig + "&destinations=" + _latitude_dest + "," +
                    _longitude_dest;
                url += "&language=pt-BR&units=metric&key=YOUR_GOOGLE_MAPS_API_KEY";

                var response = await client.GetStringAsync(url);
                Models.TempoDistanciaPontosParada.RootObject perimetro = JsonConvert.DeserializeObject<Models.TempoDistanciaPontosParada.RootObject>(response);

                Models.TempoDistanciaPontosParada.RootObject result =
                    JsonConvert.DeserializeObject<Models.TempoDistanciaPontosParada.RootObject>(response);

                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Formats the coordinates the same way as the method above but calls the Directions
        /// service. That service takes singular origin and destination parameters, and its reply
        /// carries the route legs.
        /// </summary>
        public async Task<Models.TempoDistanciaPontosParada.RootObject> GetTempoDistanciaPontosParadaLegsAsync(double _latitude_origem, double _longitude_origem, double _latitude_destino, double _longitude_destino)
        {

            try
            {
                string _latitude_orig = _latitude_origem.ToString().Replace(",", ".");
                string _longitude_orig = _longitude_origem.ToString().Replace(",", ".");
                string _latitude_dest = _latitude_destino.ToString().Replace(",", ".");
                string _longitude_dest = _longitude_destino.ToString().Replace(",", ".");

                string url = string.Empty;
                url = "https://maps.googleapis.com/maps/api/directions/json?origin=" + _latitude_orig + "," + _longitude_orig + "&destination=" + _latitude_dest + "," +
                    _longitude_dest;
                url += "&language=pt-BR&units=metric&key=YOUR_GOOGLE_DIRECTIONS_API_KEY";

                var response = await client.GetStringAsync(url);
                Models.TempoDistanciaPontosParada.RootObject perimetro = JsonConvert.DeserializeObject<Models.TempoDistanciaPontosParada.RootObject>(response);

                Models.TempoDistanciaPontosParada.RootObject result =
                    JsonConvert.DeserializeObject<Models.TempoDistanciaPontosParada.RootObject>(response);

                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The coordinates arrive as strings and go into the URL unchanged, so callers must already
        /// supply period decimal marks. _pontosparada is appended as the waypoints value verbatim,
        /// with no encoding.
        /// </summary>
        public async Task<Models.TempoDistanciaPontosParada.RootObject> GetTempoDistanciaWayPonitsLegsAsync(string _latitude_origem, string _longitude_origem, string _latitude_destino, string _longitude_destino, string _pontosparada)
        {

            try
            {
                string url = string.Empty;
                url = "https://maps.googleapis.com/maps/api/directions/json?origin=" + _latitude_origem + "," + _longitude_origem + "&destination=" + _latitude_destino + "," +
                    _longitude_destino;
                url = url + "&waypoints=" + _pontosparada;

                // Besides the metric units and pt-BR texts shared with the other requests, this
                // request fixes the travel mode to driving.
                url += "&language=pt-BR&units=metric&mode=DRIVING&key=YOUR_GOOGLE_DIRECTIONS_API_KEY";

                // A non-success status makes GetStringAsync throw, and the catch block hands that
                // exception on to the caller.
                var response = await client.GetStringAsync(url);
                Models.TempoDistanciaPontosParada.RootObject perimetro = JsonConvert.DeserializeObject<Models.TempoDistanciaPontosParada.RootObject>(response);

                Models.TempoDistanciaPontosParada.RootObject result =
                    JsonConvert.DeserializeObject<Models.TempoDistanciaPontosParada.RootObject>(response);

                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
