/*
 * Reads and writes route-monitor records on a remote HTTP API, exchanging them as JSON through
 * Newtonsoft. Each method builds its URL from a RotaMonitor key and sends one request through the
 * instance's shared HttpClient. The read turns any failure into a null result. The create and
 * update turn a non-success status into an exception that reaches the caller, and the delete
 * passes any exception from its request on to the caller.
 */
using System;
using System.Text;
using System.Net.Http;
using Newtonsoft.Json;
using VelnoZa.Models;
using System.Threading.Tasks;
using System.Net.Http.Headers;

namespace VelnoZa.Service
{
    public class DadosRotaMonitor
    {
        /// <summary>
        /// One client per instance, reused by every method below, so connections and default
        /// headers are shared across calls.
        /// </summary>
        HttpClient client = new HttpClient();

        public async Task<RotaMonitor> GetRotaMonitorIdRotaAberturaAsync(int _intRota)
        {
            try
            {
                // The route number becomes the last path segment, so 7 gives
                // .../api/RotaMonitor/7.
                string url = $"https://transporte-api.example:9644/api/RotaMonitor/" + _intRota.ToString();
                string response = await client.GetStringAsync(url);
                RotaMonitor rota_abertura = JsonConvert.DeserializeObject<RotaMonitor>(response);
                return rota_abertura;
            }
            catch (Exception)
            {
                // Network errors, non-success status codes (GetStringAsync throws on them) and
                // malformed JSON all end here, so callers must test the result for null.
                return null;
            }
        }

        public async Task AddRotaMonitorAsync(RotaMonitor rota_monitor)
        {
            try
            {
                var uri = new Uri(string.Format("https://transporte-api.example:9644/api/RotaMonitor/{0}", rota_monitor.ID_ROTA_MONITOR));
                var json = JsonConvert.SerializeObject(rota_monitor);

                StringContent content = new StringContent(json, Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;

                response = await client.PostAsync(uri, content);

                // PostAsync itself does not throw on 4xx or 5xx responses, so the status has to be
                // checked explicitly to surface a rejected insert.
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao incluir monitoramento de rota");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public async Task DeletarRotaMonitorAsync(RotaMonitor rota_monitor)
        {
            try
            {
                var uri = new Uri(string.Format("https://transporte-api.example:9644/api/RotaMonitor/{0}", rota_monitor.ID_ROTA_ABERTURA));

                await client.DeleteAsync(uri);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public async Task UpdateRotaMonitorAsync(RotaMonitor rota_monitor)
        {
            try
            {
                var uri = new Uri(string.Format("https://transporte-api.example:9644/api/RotaMonitor/{0}", rota_monitor.ID_ROTA_MONITOR));
                var json = JsonConvert.SerializeObject(rota_monitor);

                StringContent content = new StringContent(json, Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;

                response = await client.PutAsync(uri, content);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao atualizar rota monitoramento");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }


        }
    }
}
