/*
 * Wraps the Rubricas resource of a remote HTTP API in async methods that read, create, update and
 * delete Rubrica records, using Newtonsoft.Json to convert to and from JSON. All methods share one
 * HttpClient per instance. Each method overwrites the client's Authorization header with the
 * current App.Token_Seguranca_Jwt before sending, so the next call picks up a changed token.
 * Failures reach the caller as exceptions: HTTP errors from GetStringAsync, or a generic Exception
 * when a write returns a non-success status code.
 */
using Android.OS;
using Android.Widget;
using VelnoZa.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelnoZa.Service
{
    public class DadosRubrica
    {
        /// <summary>
        /// Default headers on this client apply to every request the instance sends, not only to
        /// the current one.
        /// </summary>
        private readonly HttpClient client = new HttpClient();

      
        /// <summary>
        /// Fetches one Rubrica by id, with the administrator id passed as a query parameter.
        /// </summary>
        public async Task<Rubrica>
           GetRubricaIdUsuarioAdm(int id, int id_usuario_administrador)
        {
            try
            {

                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                // For id 7 and administrator 3 the path is Rubricas/7?id_usuario_administrador=3.
                String url = "https://transit-api.example:9644/api/" + $"Rubricas/{id}?id_usuario_administrador={id_usuario_administrador}";
                // GetStringAsync throws HttpRequestException on a non-success status, so only a
                // successful body is deserialized.
                var response = await client.GetStringAsync(url);

                Rubrica rubrica =
                    JsonConvert.DeserializeObject<Rubrica>(response);

                return rubrica;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Uses the same path and administrator parameter as GetRubricaIdAdministrador, adds the
        /// description and reads the body as one object instead of a list.
        /// </summary>
        public async Task<Rubrica>
            GetRubricaIdDescricao(int id_usuario_administrador, string tx_descricao)
        {
            try
            {

                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                // The description is percent-encoded so that spaces or an & cannot break the
                // query, so "Vale transporte" is sent as Vale%20transporte. A null description
                // makes EscapeDataString throw ArgumentNullException before any request is sent.
                String url = "https://transit-api.example:9644/api/" + $"Rubricas?_id_administrador={id_usuario_administrador}&_tx_descricao={Uri.EscapeDataString(tx_descricao)}";
                var response = await client.GetStringAsync(url);

                Rubrica rubrica =
                    JsonConvert.DeserializeObject<Rubrica>(response);

                return rubrica;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Returns the Rubrica records the server lists for the administrator, deserialized from a
        /// JSON array.
        /// </summary>
        public async Task<List<Rubrica>>
            GetRubricaIdAdministrador(int id_usuario_administrador)
        {
            try
            {

                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                String url = "https://transit-api.example:9644/api/" + $"Rubricas?_id_administrador={id_usuario_administrador}";
                var response = await client.GetStringAsync(url);

                List<Rubrica> rubrica =
                    JsonConvert.DeserializeObject<List<Rubrica>>(response);

                return rubrica;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// POSTs the full Rubrica as UTF-8 JSON, so ID_RUBRICA is carried both in the URL and in
        /// the body.
        /// </summary>
        public async Task AddRubricaAsync(Rubrica rubrica)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                var uri = new Uri(string.Format("https://transit-api.example:9644/api/Rubricas/{0}", rubrica.ID_RUBRICA)); 
                var json = JsonConvert.SerializeObject(rubrica);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = null;

                response = await client.PostAsync(uri, content);

                // PostAsync does not throw on status codes, so an error status is turned into an
                // exception here.
                if (!response.IsSuccessStatusCode)
                    throw new Exception("Erro ao incluir rubrica");

            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

        /// <summary>
        /// Same steps as AddRubricaAsync but with PUT, replacing the record at
        /// Rubricas/{ID_RUBRICA}.
        /// </summary>
        public async Task UpdateRubricaAsync(Rubrica rubrica)
        {
            try
            {

                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                var uri = new Uri(string.Format("https://transit-api.example:9644/api/Rubricas/{0}", rubrica.ID_RUBRICA)); 
                var json = JsonConvert.SerializeObject(rubrica);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = null;

                response = await client.PutAsync(uri, content);

                if (!response.IsSuccessStatusCode)
                    throw new Exception("Erro ao atualizar rubrica");

            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        
        /// <summary>
        /// Deletes by ID_RUBRICA alone and sends no body.
        /// </summary>
        public async Task DeletarRubricaAsync(Rubrica rubrica)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                var uri = new Uri(string.Format("https://transit-api.example:9644/api/Rubricas/{0}", rubrica.ID_RUBRICA));

                var response = await client.DeleteAsync(uri);


            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

    }
}
