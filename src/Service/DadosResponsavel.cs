/*
 * Wraps the guardian endpoints of a REST API: each method sets a bearer header from
 * App.Token_Seguranca_Jwt, builds a URL, sends one request and maps JSON to or from ResponsavelCL
 * with Newtonsoft.Json. All but one method go through the instance's shared HttpClient, whose
 * Authorization header is overwritten before every call. GetResponsavelAsync rethrows failures,
 * while the id, e-mail, CPF and code lookups swallow them and return null. The add and update
 * methods raise an exception whose message names the failed operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using VelnoZa.Models;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net;
using Xamarin.Forms;
using System.Net.NetworkInformation;

namespace VelnoZa.Service
{
    public class DadosResponsavel
    {
        /// <summary>
        /// One HttpClient per DadosResponsavel instance, reused by the request methods other than
        /// GetResponsavelNomeAsync; its DefaultRequestHeaders are shared state, so each method
        /// reassigns Authorization first to send the token current at call time.
        /// </summary>
        HttpClient client = new HttpClient();
        /// <summary>
        /// Returns the guardians for the given administrator. Any failure is rethrown to the
        /// caller, including a non-success status (GetStringAsync throws HttpRequestException) or
        /// malformed JSON.
        /// </summary>
        public async Task<List<ResponsavelCL>>GetResponsavelAsync(int intcodigo_administrador)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization =
                 new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // The path segment is fixed at 0 and the administrator goes in the query; for
                // administrator 12 the URL ends in /api/Responsavel/0?id_usuario_administrador=12.
                string url = "https://transit-api.example:9644/api/Responsavel/0?id_usuario_administrador=" + intcodigo_administrador.ToString();

                var response = await client.GetStringAsync(url);
               
                    var responsavel = JsonConvert.DeserializeObject<List<ResponsavelCL>>(response);

                    // If the body is the JSON literal null, deserialization yields null and ToList
                    // throws, which reaches the caller through the catch below.
                    return responsavel.ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public Task<List<ResponsavelCL>> GetResponsavelNomeAsync(ResponsavelCL responsavel1)
        {
            try
            {
                using (WebClient wc = new WebClient())
                {

                    wc.Headers[HttpRequestHeader.Authorization] =
                     new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt).ToString();


                    var json = wc.DownloadString("https://transit-api.example:9644/api/responsavel/desc/'" + Uri.EscapeDataString(responsavel1.TX_RESPONSAVEL ?? "") + "'");
                    var RESPONSAVEL = JsonConvert.DeserializeObject<ResponsavelCL>(json).ToString();
                }
                return null;
            }

            catch (Exception ex)
            {

                throw ex;
            }


        }


        /// <summary>
        /// Puts the id in the path and the administrator in the query: id 4 and administrator 12
        /// give /api/Responsavel/4?id_usuario_administrador=12. The body is read as a list. On any
        /// failure the method returns null rather than throwing, so callers must check for null.
        /// </summary>
        public async Task<List<ResponsavelCL>> GetResponsavelIdAsync(int _idResponsavel,int _codigoadministrador)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization =
                 new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transit-api.example:9644/api/Responsavel/" + _idResponsavel.ToString() + "?id_usuario_administrador=" + _codigoadministrador.ToString();

                var response = await client.GetStringAsync(url);

                var usuario = JsonConvert.DeserializeObject<List<ResponsavelCL>>(response);
                return usuario;
            }
            catch (Exception)
            {
                return null;
            }
        }



        public async Task<ResponsavelCL> GetResponsavelEmailAsync(string _email)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization =
                 new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transit-api.example:9644/api/Responsavel?email='" + Uri.EscapeDataString(_email ?? "") + "'";

                var response = await client.GetStringAsync(url);

                var usuario = JsonConvert.DeserializeObject<ResponsavelCL>(response);
                return usuario;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Looks up one guardian by CPF, passed as a double and formatted with ToString, so no
        /// leading zeros or separators are sent. Returns null on any failure, a not-found status
        /// included.
        /// </summary>
        public async Task<ResponsavelCL> GetResponsavelCPFAsync(double _cpf)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization =
                 new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transit-api.example:9644/api/Responsavel?_cpf=" + _cpf.ToString();

                var response = await client.GetStringAsync(url);

                var usuario = JsonConvert.DeserializeObject<ResponsavelCL>(response);
                return usuario;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Sends the code as the _id_responsavel query parameter, whereas GetResponsavelIdAsync
        /// uses the path and returns a list. Returns null on failure.
        /// </summary>
        public async Task<ResponsavelCL> GetResponsavelCodigoResponsavelAsync(int _id_codigo_responsavel)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization =
                 new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transit-api.example:9644/api/Responsavel?_id_responsavel=" + _id_codigo_responsavel.ToString();

                var response = await client.GetStringAsync(url);

                var usuario = JsonConvert.DeserializeObject<ResponsavelCL>(response);
                return usuario;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Posts the guardian as UTF-8 JSON to /api/responsavel/{ID_RESPONSAVEL}; with
        /// ID_RESPONSAVEL 7 the target is /api/responsavel/7. A non-success status raises the
        /// inclusion-error exception. The catch passes it on unchanged, as it does network and
        /// serialization errors.
        /// </summary>
        public async Task AddResponsavelAsync(ResponsavelCL responsavel)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization =
               new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                //Add guardian with API / Adiciona o responsável com API
                string url = "https://transit-api.example:9644/api/responsavel/{0}";

                var uri = new Uri(string.Format(url,responsavel.ID_RESPONSAVEL));
                var json = JsonConvert.SerializeObject(responsavel);
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                response = await client.PostAsync(uri, content);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao incluir responsável");

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Same flow as AddResponsavelAsync, but with PUT to the same id-based URL; a non-success
        /// status raises the update-error message to the caller.
        /// </summary>
        public async Task UpdateResponsavelAsync(ResponsavelCL responsavel)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization =
             new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                //Update guardian with API / Atualiza o responsável com API
                string url = "https://transit-api.example:9644/api/responsavel/{0}";

                var uri = new Uri(string.Format(url, responsavel.ID_RESPONSAVEL));
                var json = JsonConvert.SerializeObject(responsavel);
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                response = await client.PutAsync(uri, content);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao atualizar responsável");

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Sends DELETE with the guardian's id in the path. Only exceptions thrown by DeleteAsync
        /// itself reach the caller; the returned status code is not examined.
        /// </summary>
        public async Task DeletarResponsavelAsync(ResponsavelCL responsavel)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization =
             new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                //Delete guardian with the API / Deleta o responsável com API
                string url = "https://transit-api.example:9644/api/responsavel/"+responsavel.ID_RESPONSAVEL.ToString();

                  await client.DeleteAsync(url);

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
    }
}
