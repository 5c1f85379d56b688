/*
 * Calls the Instituicao REST resource through one shared HttpClient: two reads deserialize JSON
 * into InstituicaoCL objects, and add, update and delete send or target a single institution by
 * its ID_INSTITUICAO. Each method sets the bearer Authorization header from
 * App.Token_Seguranca_Jwt just before its request. Each catches any exception only to throw it
 * again to the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using VelnoZa.Models;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace VelnoZa.Service
{
    public class DadosInstituicao
    {
        /// <summary>
        /// Shared by every method of the instance; the Authorization header set on it stays in
        /// place until the next call overwrites it.
        /// </summary>
        HttpClient client = new HttpClient();

        /// <summary>
        /// Lists institutions for an administrator id placed in the path; blnTodos goes through
        /// bool.ToString, so the query reads ?blnTodos=True or ?blnTodos=False.
        /// </summary>
        public async Task<List<InstituicaoCL>> GetInstituicoesAsync(int _id_administrador, bool blnTodos)
        {
            try
            {

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var uri = "https://api-server.example:9644/api/Instituicao/" + _id_administrador.ToString() +
                                          "?blnTodos=" + blnTodos.ToString();
                // A non-success status makes GetStringAsync throw, which the catch below passes on
                // to the caller.
                var response = await client.GetStringAsync(uri);

                List<InstituicaoCL> instituicao = JsonConvert.DeserializeObject<List<InstituicaoCL>>(response);

                return instituicao;
             }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Fetches one institution by code on the same path shape as the list call, minus the
        /// blnTodos query; the body must be a single JSON object, since it is deserialized into one
        /// InstituicaoCL.
        /// </summary>
        public async Task<InstituicaoCL> GetInstituicaoCodigoAsync(int intinstituicao)
        {
            try
            {

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var uri = "https://api-server.example:9644/api/instituicao/" + intinstituicao.ToString();
                var response = await client.GetStringAsync(uri);

                InstituicaoCL instituicaporcodigo = JsonConvert.DeserializeObject<InstituicaoCL>(response);

                return instituicaporcodigo;
            }
            catch (Exception ex)
            {
                throw ex;
            }


        }

        /// <summary>
        /// Posts the institution as JSON to a URL that already contains its ID_INSTITUICAO; for id
        /// 5 the target is .../api/instituicao/5.
        /// </summary>
        public async Task AddInstituicaoAsync(InstituicaoCL instituicao)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var uri = "https://api-server.example:9644/api/instituicao/{0}";
                var uriResponseMessage = new Uri(string.Format(uri, instituicao.ID_INSTITUICAO));
                var json = JsonConvert.SerializeObject(instituicao);
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage uriResponse = null;

                uriResponse = await client.PostAsync(uriResponseMessage, content);

                // PostAsync returns error statuses without throwing, so this check turns a
                // rejected insert into an exception.
                if (!uriResponse.IsSuccessStatusCode)
                    throw new Exception("Erro ao incluir instituicao");
            }
            catch (Exception exc)
            {
                throw exc;
            }

        }

        /// <summary>
        /// Sends the full institution with PUT to its id path, replacing the stored record with the
        /// serialized object.
        /// </summary>
        public async Task UpdateInstituicaoAsync(InstituicaoCL instituicao)
        {

            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var uri = "https://api-server.example:9644/api/instituicao/{0}";
                var uriResponseMessage = new Uri(string.Format(uri, instituicao.ID_INSTITUICAO));
                var json = JsonConvert.SerializeObject(instituicao);
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage uriResponse = null;

                uriResponse = await client.PutAsync(uriResponseMessage, content);

                // Only the status code is checked; the response body is not read.
                if (!uriResponse.IsSuccessStatusCode)
                    throw new Exception("Erro ao atualizar instituição");
            }
            catch (Exception exc)
            {
                throw exc;
            }

        }

        /// <summary>
        /// Sends DELETE with no body to the path built from the institution's ID_INSTITUICAO.
        /// </summary>
        public async Task DeletarInstituicaoAsync(InstituicaoCL instituicao)
        {

            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var uri = "https://api-server.example:9644/api/instituicao/{0}";
                var uriResponseMessage = new Uri(string.Format(uri, instituicao.ID_INSTITUICAO));


                await client.DeleteAsync(uriResponseMessage); //chamar a API DELETE com url

            }
            catch (Exception exc)
            {
                throw exc;
            }

        }

    }
}
