/*
 * Wraps REST calls for Transportado records: queries by id plus administrator code, by responsible
 * user, by institution, by code and by name, plus create, update and delete. Each method first
 * copies App.Token_Seguranca_Jwt into the bearer header of the instance's single HttpClient, so
 * the token is read at call time. A token changed between calls is therefore picked up. Bodies are
 * JSON read and written with Newtonsoft.Json, and every error is passed on to the caller.
 */
using VelnoZa.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using Xamarin.Forms;

namespace VelnoZa.Service
{    
    public class DadosTransportado
    {
        /// <summary>
        /// One client per instance, reused by every method; its default headers are shared, so each
        /// call overwrites the Authorization value instead of passing it per request.
        /// </summary>
        HttpClient client = new HttpClient();

        public async Task<List<Transportado>> GetTransportadoAsync(int intidtransportado, int id_usuario_administrador)
        {
            try
            {
                // Setting the header here rather than once means whatever token App holds at this
                // moment is what the server receives.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                // Both ids are embedded as text: with 5 and 2 the path ends in Transportadoes/5
                // and the query carries _codigoadministrador=2.
                string url = $"https://transporte-api.example:9644/api/Transportadoes/" + intidtransportado.ToString() + "?_codigoadministrador=" + id_usuario_administrador.ToString();

                // GetStringAsync raises HttpRequestException on a non-success status, which
                // reaches the caller through the catch below.
                string response = await client.GetStringAsync(url);
                // The body must be a JSON array even though one id is requested; a single JSON
                // object here would make deserialization fail.
                List<Transportado> transportados = JsonConvert.DeserializeObject<List<Transportado>>(response);

                return transportados;
            }
            catch (Exception ex)
            {
                // Passes the exception on unchanged in kind; this class does no recovery or
                // logging.
                throw ex;
            }
        }


        public async Task<List<Transportado>> GetTransportadoResponsavel(long id_usuario_responsavel)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                // The long responsible-user id filters the collection endpoint through the query
                // string rather than addressing one record by path.
                string url = $"https://transporte-api.example:9644/api/Transportadoes?id_usuario_responsavel=" + id_usuario_responsavel.ToString();

                string response = await client.GetStringAsync(url);
                List<Transportado> transportados = JsonConvert.DeserializeObject<List<Transportado>>(response);

                return transportados;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<List<Transportado>> GetTransportadoInstituicaoAsync(int _idinstituicao)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                // Same collection endpoint, filtered by institution through the _idinstituicao
                // query parameter.
                string url = $"https://transporte-api.example:9644/api/Transportadoes?_idinstituicao=" + _idinstituicao.ToString();

                string response = await client.GetStringAsync(url);
                List<Transportado> transportados = JsonConvert.DeserializeObject<List<Transportado>>(response);

                return transportados;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<List<Transportado>> GetTransportadoCodigoAsync(int _codigo)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // Same path shape as GetTransportadoAsync but without the administrator code, and
                // the reply is still read as a list.
                string url = $"https://transporte-api.example:9644/api/transportadoes/{_codigo}";

                string response = await client.GetStringAsync(url);
                List<Transportado> transportados = JsonConvert.DeserializeObject<List<Transportado>>(response);

                return transportados;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<Transportado> GetTransportadoNomeAsync(string _nome)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                string url = $"https://transporte-api.example:9644/api/Transportadoes?_nome=" + _nome;

                string response = await client.GetStringAsync(url);
                // Unlike the other queries this reads one object, so the name lookup must answer
                // with a JSON object, not an array.
                Transportado transportados = JsonConvert.DeserializeObject<Transportado>(response);

                return transportados;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task AddTransportadoAsync(Transportado transportado)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // The id goes in the path even when creating: an ID_TRANSPORTADO of 0 posts to
                // transportadoes/0.
                string url = $"https://transporte-api.example:9644/api/transportadoes/{transportado.ID_TRANSPORTADO}";
                string json = JsonConvert.SerializeObject(transportado);
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

                HttpResponseMessage response = null;

                response = await client.PostAsync(url, content);

                // PostAsync does not throw on error statuses, so the status is checked here and
                // turned into an exception with a fixed message; the server's reply body is not
                // read.
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao incluir transportado");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task UpdateTransportadoAsync(Transportado transportado)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                string url = $"https://transporte-api.example:9644/api/transportadoes/{transportado.ID_TRANSPORTADO}";

                string json = JsonConvert.SerializeObject(transportado);

                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;

                // PUT to the record's own path sends the whole serialized object; a failing status
                // is raised below just as in creation.
                response = await client.PutAsync(url, content);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao atualizar transportado");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task DeletarTransportadoAsync(Transportado transportado)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                string url = $"https://transporte-api.example:9644/api/transportadoes/{transportado.ID_TRANSPORTADO}";

                // The returned response is not examined, so only a failure to send the request
                // reaches the caller.
                await client.DeleteAsync(url);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
