/*
 * Fetches, adds and deletes route polyline points through a remote HTTP API with JSON bodies. Each
 * method refreshes the bearer header on the instance's shared HttpClient from
 * App.Token_Seguranca_Jwt before its request. The list read returns null on any failure, whereas
 * the add and delete rethrow errors to the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using Newtonsoft.Json;
using VelnoZa.Models;
using System.Threading.Tasks;
using System.Net.Http.Headers;

namespace VelnoZa.Service
{
    public class DadosRotaPolylinha
    {
        HttpClient client = new HttpClient();

        public async Task<List<RotaPolyLinhas>> GetRotaPolylinhaAsync(int _id_rota, int _seq_inicial, int _seq_final)
        {
            try
            {
                // Reassigned before each request so a token changed in App is used.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                // Requests points for one route between two sequence numbers, so route 3 with 10
                // and 20 gives ?_id=3&_seq_inicial=10&_seq_final=20.
                string url = $"https://transporte-api.example:9644/api/RotaPolyLinhas?_id=" + _id_rota.ToString() + "&_seq_inicial=" + _seq_inicial.ToString() +
                    "&_seq_final=" + _seq_final.ToString();
                string response = await client.GetStringAsync(url);
                List<RotaPolyLinhas> rotapolylinha = JsonConvert.DeserializeObject<List<RotaPolyLinhas>>(response);
                return rotapolylinha;
            }
            catch (Exception)
            {
                // Any request, status or JSON error yields null instead of an exception, so
                // callers must handle a null list.
                return null;
            }
        }

        /// <summary>
        /// Inclui coordenada de rota
        /// </summary>
        public async Task AddRotaPolylinhaAsync(RotaPolyLinhas rotapolylinha)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var uri = new Uri(string.Format("https://transporte-api.example:9644/api/RotaPolyLinhas/{0}",
                    rotapolylinha.ID_ROTA_POLYLINHAS));
                var json = JsonConvert.SerializeObject(rotapolylinha);

                StringContent content = new StringContent(json, Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;

                response = await client.PostAsync(uri, content);

                // PostAsync completes normally on error statuses, hence the explicit check that
                // raises one.
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao incluir dados de rota/polylinhas");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public async Task DeletarRotaPolylinhaAsync(RotaPolyLinhas rotapolylinha)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                var uri = new Uri(string.Format("https://transporte-api.example:9644/api/RotaPolyLinhas/{0}", rotapolylinha.ID_ROTA_POLYLINHAS));

                await client.DeleteAsync(uri);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
