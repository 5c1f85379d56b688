/*
 * Wraps the remote transport API's route-passenger records in async HTTP calls, turning JSON
 * responses into TransportadoRota objects and sending objects back as JSON. Each method first
 * copies App.Token_Seguranca_Jwt into the client's bearer Authorization header, then builds its
 * URL from its arguments, sends one request and handles the outcome. Read methods parse the body
 * with Newtonsoft.Json; write methods check IsSuccessStatusCode and throw a fixed-message
 * exception on failure. Some read methods pass errors to the caller while others turn any error
 * into a null result, so callers must handle both.
 */
using VelnoZa.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;
using System.Net.Http.Headers;

namespace VelnoZa.Service
{
    public class DadosTransportadoRota
    {
        /// <summary>
        /// One client per instance of this class, shared by all its methods; because each method
        /// resets the Authorization header before sending, a token changed in
        /// App.Token_Seguranca_Jwt is picked up on the next call.
        /// </summary>
        HttpClient client = new HttpClient();

        /// <summary>
        /// Lists route entries from the collection endpoint; GetStringAsync throws on a non-success
        /// status, and that error or a JSON parse error reaches the caller.
        /// </summary>
        public async Task<List<TransportadoRota>> GetRotaSequenciaProcessadaAsync()
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transportes.example:9644/api/transportadorota/";
                string response = await client.GetStringAsync(url);
                List<TransportadoRota> transportadosRota = JsonConvert.DeserializeObject<List<TransportadoRota>>(response);

                return transportadosRota;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public async Task<List<TransportadoRota>> GetTransportadoDaRotaAsync(int idRota, bool blnTipo)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // bool.ToString yields "True" or "False", so idRota 7 with blnTipo true ends the
                // query in "id=7&blntipo=True".
                string url = "https://transportes.example:9644/api/rota/transportadorotaespecial/rota?id=" + idRota.ToString() + "&blntipo=" + blnTipo.ToString();
                string response = await client.GetStringAsync(url);
                List<TransportadoRota> transportadosRota = JsonConvert.DeserializeObject<List<TransportadoRota>>(response);

                return transportadosRota;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Filters the same resource by the _id_Rota query key and, like the two methods above,
        /// lets any failure reach the caller.
        /// </summary>
        public async Task<List<TransportadoRota>> GetTransportadoRotaIdRotaAlunosEscola(int idRota)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transportes.example:9644/api/TransportadoRota?_id_Rota=" + idRota.ToString();
                string response = await client.GetStringAsync(url);
                List<TransportadoRota> transportadosRota = JsonConvert.DeserializeObject<List<TransportadoRota>>(response);

                return transportadosRota;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Unlike the methods above, any failure here (network error, non-success status or bad
        /// JSON) is caught and null is returned, so callers must null-check and cannot tell which
        /// failure happened.
        /// </summary>
        public async Task<List<TransportadoRota>> GetTransportadoRotaCodigoTransportadoAsync(int idtransportado)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transportes.example:9644/api/rota/transportadorotaespecial/transportado?codtransportado=" + idtransportado.ToString();
                string response = await client.GetStringAsync(url);
                List<TransportadoRota> transportadosRota = JsonConvert.DeserializeObject<List<TransportadoRota>>(response);

                return transportadosRota;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Expects one JSON object rather than an array; for example 12, 3, false sends
        /// "_idTransportado=12&amp;_id_Rota=3&amp;_blnAluno=False". Returns null on any failure.
        /// </summary>
        public async Task<TransportadoRota> GetTransportadoIdRotaIdTransportadoAsync(int idtransportado, int idrota, bool blnAluno)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transportes.example:9644/api/TransportadoRota?_idTransportado=" + idtransportado.ToString() + "&_id_Rota=" + idrota.ToString() + "&_blnAluno=" + blnAluno.ToString();
                string response = await client.GetStringAsync(url);
                TransportadoRota transportadosRota = JsonConvert.DeserializeObject<TransportadoRota>(response);

                return transportadosRota;
            }
            catch (Exception)
            {
                return null;
            }
        }


        public async Task<List<TransportadoRota>> GetTransportadoRotaEscolaAsync(int _id_rota, int _id_escola)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // The school id is sent under the query key _id_instituicao, and the route key is
                // spelled _id_rota here.
                string url = "https://transportes.example:9644/api/TransportadoRota?_id_rota=" + _id_rota.ToString() + "&_id_instituicao=" + _id_escola.ToString();
                string response = await client.GetStringAsync(url);
                List<TransportadoRota> transportadosRota = JsonConvert.DeserializeObject<List<TransportadoRota>>(response);

                return transportadosRota;
            }
            catch (Exception)
            {
                // Any failure yields null, as in the two methods above.
                return null;
            }
        }

        public async Task AddTransportadoRotaAsync(TransportadoRota transportadorota)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // The record's ID_TRANSPORTADO_ROTA goes into the path, and the whole entity is
                // sent in the body as UTF-8 JSON.
                var uri = new Uri(string.Format("https://transportes.example:9644/api/transportadorota/{0}", transportadorota.ID_TRANSPORTADO_ROTA));
                var json = JsonConvert.SerializeObject(transportadorota);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = null;
                response = await client.PostAsync(uri, content);

                // A successful status returns with nothing further to do; any other status becomes
                // an Exception with a fixed message, so the server's status code and response body
                // are not passed on.
                if (response.IsSuccessStatusCode)
                {

                }
                else
                {
                    throw new Exception("Erro ao incluir transportado na rota");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Uses the same id-based path and JSON body as AddTransportadoRotaAsync, but sends PUT
        /// instead of POST.
        /// </summary>
        public async Task UpdateTransportadoRotaAsync(TransportadoRota transportadorota)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var uri = new Uri(string.Format("https://transportes.example:9644/api/transportadorota/{0}", transportadorota.ID_TRANSPORTADO_ROTA));
                var json = JsonConvert.SerializeObject(transportadorota);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = null;
                response = await client.PutAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {

                }
                else
                {
                    throw new Exception("Erro ao atualizar transportado da rota");
                }
            }
            catch ( Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Of the argument, only ID_TRANSPORTADO_ROTA is read, to build the path; a DELETE sends no
        /// body.
        /// </summary>
        public async Task DeletarTransportadoAsync(TransportadoRota transportadorota)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var uri = new Uri(string.Format("https://transportes.example:9644/api/transportadorota/{0}", transportadorota.ID_TRANSPORTADO_ROTA));

                HttpResponseMessage response = null;
                response = await client.DeleteAsync(uri);
                if (response.IsSuccessStatusCode)
                {

                }
                else
                {
                    throw new Exception("Erro ao excluir transportado da rota");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public async Task DeletarTransportadoCodigoRotaoAsync(int idRota)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // Targets a different resource path keyed by the route id instead of a record id.
                // The format string has no placeholders, so string.Format returns the concatenated
                // text as it is.
                var uri = new Uri(string.Format("https://transportes.example:9644/api/transportadorotaespecial/" + idRota.ToString()));
                
                HttpResponseMessage response = null;
                response = await client.DeleteAsync(uri);
                if (response.IsSuccessStatusCode)
                {

                }
                else
                {
                    // Uses the same message as DeletarTransportadoAsync, so the message alone does
                    // not show which delete failed.
                    throw new Exception("Erro ao excluir transportado da rota");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
