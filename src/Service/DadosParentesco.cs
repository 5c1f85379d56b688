/*
 * Client for the parentesco resource: it lists all entries and creates, updates and deletes one,
 * each addressed by ID_PARENTESCO in the path. Every call sets the bearer token from
 * App.Token_Seguranca_Jwt on the instance's shared HttpClient before sending. Create and update
 * check the response status and throw on failure. Delete sends its request without inspecting the
 * reply.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using VelnoZa.Models;
using Newtonsoft.Json;
using System.Threading.Tasks;

using VelnoZa;

namespace VelnoZa.Service
{
    public class DadosParentesco
    {
        /// <summary>
        /// Shared by all four methods. The Authorization header set on it stays in place between
        /// calls until it is overwritten.
        /// </summary>
        private HttpClient client = new HttpClient();

        public async Task<List<ParentescoCL>> GetParentescoAsync()
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var url = "https://api.transporte.example:9644/api/parentesco/";
                // Returns every entry in one list. A JSON body of null deserializes to a null list
                // rather than an empty one.
                var response = await client.GetStringAsync(url);
                var parentesco = JsonConvert.DeserializeObject<List<ParentescoCL>>(response);

                return parentesco;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task AddParentescoAsync(ParentescoCL parentesco)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var url = "https://api.transporte.example:9644/api/parentesco/{0}";
                // ID_PARENTESCO fills {0}; for example, 7 targets parentesco/7. The same pattern
                // is used for the PUT and DELETE below.
                var uri = new Uri(string.Format(url, parentesco.ID_PARENTESCO));
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(parentesco);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = null;

                response = await client.PostAsync(uri, content);

                // PostAsync completes normally on error statuses, so without this check a rejected
                // insert would look like success to the caller.
                if (!response.IsSuccessStatusCode)
                    throw new Exception("Erro ao incluir parentesco");
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }


        public async Task UpdateParentescoAsync(ParentescoCL parentesco)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var url = "https://api.transporte.example:9644/api/parentesco/{0}";
                var uri = new Uri(string.Format(url, parentesco.ID_PARENTESCO));
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(parentesco);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = null;

                response = await client.PutAsync(uri, content);

                if (!response.IsSuccessStatusCode)
                    throw new Exception("Erro ao atualizar parentesco");
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task DeletarParentescoAsync(ParentescoCL parentesco)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var url = "https://api.transporte.example:9644/api/parentesco/{0}";
                var uri = new Uri(string.Format(url, parentesco.ID_PARENTESCO));
                // The returned response is not examined, so a non-success status from the server
                // raises nothing. Only exceptions thrown by DeleteAsync itself reach the catch.
                await client.DeleteAsync(uri);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
