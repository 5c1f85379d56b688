/*
 * Wraps a remote REST service for CondutorCL records, covering reads by administrator, code,
 * description and email, plus create, update and delete. Every method follows the same path: it
 * puts a bearer token from App.Token_Seguranca_Jwt on the shared HttpClient, builds a URL, sends
 * the request, and converts JSON to or from CondutorCL with Newtonsoft. The lookups by code and by
 * email turn any failure into a null result. The administrator list and the write methods pass
 * exceptions on to the caller.
 */
using VelnoZa.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace VelnoZa.Service
{
    public class DadosCondutor
    {

        /// <summary>
        /// One client per DadosCondutor instance, shared by all its methods. Each call overwrites
        /// its default Authorization header, so concurrent calls on the same instance all send
        /// whichever token was set last.
        /// </summary>
        HttpClient client = new HttpClient();


        /// <summary>
        /// Sends 0 as the path segment and the administrator as a query value. For example, 7 gives
        /// .../api/Condutor/0?id_usuario_administrador=7. A non-success status makes GetStringAsync
        /// throw, and that exception propagates to the caller.
        /// </summary>
        public async Task<List<CondutorCL>> GetCondutorAsync(int intcodigo_administrador)
        {
            try
            {
                // The header is reassigned before every request, so the token currently held in
                // App at call time is the one sent.
                client.DefaultRequestHeaders.Authorization =
                 new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                string url = "https://transporte-api.example:9644/api/Condutor/0?id_usuario_administrador=" + intcodigo_administrador.ToString();
                var response = await client.GetStringAsync(url);
                List<CondutorCL> condutor = JsonConvert.DeserializeObject<List<CondutorCL>>(response);
                return condutor;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public async Task GetCondutorDescricaoAsync(string condutordescricao)
        {

            try
            {
                client.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                using (WebClient wc = new WebClient())
                {
                    // The description is wrapped in single quotes as the last path segment. For
                    // example, ABC becomes .../desc/'ABC'.
                    var json = await wc.DownloadStringTaskAsync("https://transporte-api.example:9644/api/condutor/desc/'" + condutordescricao + "'");
                    CondutorCL condutor = JsonConvert.DeserializeObject<CondutorCL>(json);
                    
                }
                return;
            }
            catch (Exception ex)
            {
                throw ex;
            }

             
        }

        /// <summary>
        /// Puts the code directly in the path and expects a JSON array back. Network errors, error
        /// statuses and malformed JSON all yield null, so callers must check for null.
        /// </summary>
        public async Task<List<CondutorCL>> GetCondutorCodigoListaAsync(int _id_codigo)
        {

            try
            {
                client.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                string url = "https://transporte-api.example:9644/api/condutor/" + _id_codigo.ToString();
                var response = await client.GetStringAsync(url);
                List<CondutorCL> condutor = JsonConvert.DeserializeObject<List<CondutorCL>>(response);
                return condutor;

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Passes the code as the _codigo_condutor query value and expects a single JSON object
        /// rather than an array. Any failure returns null.
        /// </summary>
        public async Task<CondutorCL> GetCondutorCodigoAsync(int _id_codigo)
        {

            try
            {
                client.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                string url = "https://transporte-api.example:9644/api/Condutor?_codigo_condutor=" + _id_codigo.ToString();
                var response = await client.GetStringAsync(url);
                CondutorCL condutor = JsonConvert.DeserializeObject<CondutorCL>(response);
                return condutor;

            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<CondutorCL> GetCondutorEmailAsync(string email)
        {

            try
            {
                client.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                // The email goes inside single quotes in the desc query value. For example, a@b
                // gives desc='a@b'.
                string url = "https://transporte-api.example:9644/api/Condutor?desc='" + email + "'";
                var response = await client.GetStringAsync(url);
                CondutorCL condutor = JsonConvert.DeserializeObject<CondutorCL>(response);
                return condutor;

            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<List<CondutorCL>> GetCondutorEmailListaAsync(string email, bool lista)
        {

            try
            {
                client.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                // Adding _lista=true asks for an array, so the body is read as a list instead of a
                // single record.
                string url = "https://transporte-api.example:9644/api/Condutor?desc='" + email + "'&_lista=true";
                var response = await client.GetStringAsync(url);
                List<CondutorCL> condutor = JsonConvert.DeserializeObject<List<CondutorCL>>(response);
                return condutor;

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Posts the whole object, serialized as UTF-8 JSON, to the path ending in its ID_CONDUTOR.
        /// </summary>
        public async Task AddCondutorAsync(CondutorCL condutor)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transporte-api.example:9644/api/condutor/{0}";

                // ID_CONDUTOR fills the {0} slot. For example, 12 gives .../api/condutor/12.
                Uri uri = new Uri(string.Format(url, condutor.ID_CONDUTOR));

                string json = JsonConvert.SerializeObject(condutor);

                StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = null;


                response = await client.PostAsync(uri, content);

                // A response that arrives with an error status becomes a generic Exception, so
                // callers see both transport errors and rejected inserts as exceptions.
                if (!response.IsSuccessStatusCode)
                    throw new Exception("Erro ao incluir condutor");

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// Follows the same steps as AddCondutorAsync but sends a PUT to the same ID-based path.
        /// </summary>
        public async Task UpdateCondutorAsync(CondutorCL condutor)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transporte-api.example:9644/api/condutor/{0}";

                Uri uri = new Uri(string.Format(url, condutor.ID_CONDUTOR));

                string json = JsonConvert.SerializeObject(condutor);

                StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = null;


                response = await client.PutAsync(uri, content);

                // A non-success status is raised as an Exception carrying the update message.
                if (!response.IsSuccessStatusCode)
                    throw new Exception("Erro ao atualizar condutor");

            }
            catch (Exception ex)
            {
                throw ex;
            }


        }

        /// <summary>
        /// Sends a DELETE with no body to the ID-based path. Only exceptions thrown by DeleteAsync
        /// itself reach the caller, because the returned response is discarded.
        /// </summary>
        public async Task DeletarCondutorAsync(CondutorCL condutor)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transporte-api.example:9644/api/condutor/{0}";

                Uri uri = new Uri(string.Format(url, condutor.ID_CONDUTOR));

                await client.DeleteAsync(uri);

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }


    }
}
