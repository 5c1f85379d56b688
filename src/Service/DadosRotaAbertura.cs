/*
 * Calls the REST endpoints for Rota_Abertura records and their record count, one HTTP request per
 * method on an HttpClient owned by the instance, with Newtonsoft.Json mapping to and from the
 * model types. Every method first copies App.Token_Seguranca_Jwt into the client's Bearer
 * Authorization header, so that token must be set before any call. Reads fetch a string with
 * GetStringAsync and deserialize it. Writes serialize the whole model as UTF-8 JSON and throw on a
 * non-success status. The two date-based lookups return null on any exception, while the other
 * methods pass the caught exception on to the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

using System.Net.Http;
using Newtonsoft.Json;
using Plugin.Connectivity;

using VelnoZa.Models;

namespace VelnoZa.Service
{
    public class DadosRotaAbertura
    {
        /// <summary>
        /// Default headers set on this client apply to every later request made through this
        /// instance, which is why each method resets Authorization before sending.
        /// </summary>
        HttpClient client = new HttpClient();


        public async Task<List<Rota_Abertura>> GetRotaAberturaAsync()
        {
            try
            {
                // Assigning Authorization replaces the previous header rather than adding a second
                // one, so a changed token is used from the next call on.
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transit-server.example:9644/api/rota_abertura/";

                // GetStringAsync throws HttpRequestException for a non-success status, so an error
                // reply never reaches the deserializer, and the catch below hands it to the
                // caller.
                var response = await client.GetStringAsync(url);

                List<Rota_Abertura> rota_abertura = JsonConvert.DeserializeObject<List<Rota_Abertura>>(response);

                return rota_abertura;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public async Task<Rota_Abertura> GetRotaAberturaCodigoAsync(int idAbertura)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // The id becomes a path segment, for example 15 gives .../rota_abertura/15, and
                // the reply is read as one object rather than a list.
                string url = "https://transit-server.example:9644/api/rota_abertura/" + idAbertura.ToString();

                var response = await client.GetStringAsync(url);

                Rota_Abertura rota_abertura = JsonConvert.DeserializeObject<Rota_Abertura>(response);

                return rota_abertura;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public async Task<List<Rota_Abertura>> GetRotaAberturaDataAsync(string _data)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // The date text is wrapped in single quotes inside the path, so a _data value D
                // produces .../rota_abertura/data/'D'. Callers must pass _data already in the
                // format the server expects.
                string url = "https://transit-server.example:9644/api/rota_abertura/data/'" + _data + "'";

                var response = await client.GetStringAsync(url);

                List<Rota_Abertura> rota_abertura = JsonConvert.DeserializeObject<List<Rota_Abertura>>(response);

                return rota_abertura;
            }
            catch (Exception)
            {
                // Any failure, including an error status or malformed JSON, yields null instead of
                // an exception, so callers must check for null.
                return null;
            }

        }

        public async Task<List<Rota_Abertura>> GetTabRota_AdministradorAberturaData(int _id_administrador, string _data)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // The administrator id and quoted date are sent twice, as path segments and as
                // query parameters. With id 7 and date D the URL ends
                // .../id_usuario_administrador/7/data/'D'?idAdministrador=7&DataAbertura='D'.
                string url = "https://transit-server.example:9644/api/rota_abertura/id_usuario_administrador/" + _id_administrador.ToString() + "/data/'" + _data + "'?idAdministrador=" + _id_administrador.ToString() + "&DataAbertura='" + _data + "'";

                var response = await client.GetStringAsync(url);

                List<Rota_Abertura> rota_abertura = JsonConvert.DeserializeObject<List<Rota_Abertura>>(response);

                return rota_abertura;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public async Task<Rota_Abertura> GetRotaAberturaDataIdRotaAsync(string _data, int _intRota)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // Combines the quoted date and the route number, for example D and 3 give
                // .../data/'D'/rota/3. One object is expected back, and like the date-only lookup,
                // any failure returns null.
                string url = "https://transit-server.example:9644/api/rota_abertura/data/'" + _data + "'/rota/" + _intRota.ToString();

                var response = await client.GetStringAsync(url);

                Rota_Abertura rota_abertura = JsonConvert.DeserializeObject<Rota_Abertura>(response);

                return rota_abertura;
            }
            catch (Exception)
            {
                return null;
            }

        }

        public async Task<ContaNumeroRegistros> GetRotaAberturaContaRegistrosAsync(string _data, int _intRota)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // Targets the ContaNumeroRegistros resource with the same quoted-date and route
                // path shape as the lookup above, and passes errors to the caller.
                string url = "https://transit-server.example:9644/api/ContaNumeroRegistros/data/'" + _data + "'/rota/" + _intRota.ToString();

                var response = await client.GetStringAsync(url);

                ContaNumeroRegistros rota_abertura = JsonConvert.DeserializeObject<ContaNumeroRegistros>(response);

                return rota_abertura;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public async Task AddRotaAberturaAsync(Rota_Abertura rota_abertura)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string _url = "https://transit-server.example:9644/api/rota_abertura/{0}";

                // string.Format puts ID_ROTA_ABERTURA into {0}, so ID 15 posts to
                // .../rota_abertura/15, and the full object also travels as the JSON body.
                var uri = new Uri(string.Format(_url, rota_abertura.ID_ROTA_ABERTURA));

                var json = JsonConvert.SerializeObject(rota_abertura);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
              
                    response = await client.PostAsync(uri, content);

                // PostAsync does not throw on error statuses, so this check turns any non-2xx
                // reply into an exception with a fixed message. The response body is not read.
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao incluir abertura de rota");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }


        public async Task UpdateRotaAberturaAsync(Rota_Abertura rota_abertura)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string _url = "https://transit-server.example:9644/api/rota_abertura/{0}";

                var uri = new Uri(string.Format(_url, rota_abertura.ID_ROTA_ABERTURA));

                var json = JsonConvert.SerializeObject(rota_abertura);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                
                    // Sends the same URI and JSON body as the insert, using PUT instead of POST.
                    response = await client.PutAsync(uri, content);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao alterar abertura de rota");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public async Task DeletarRotaAberturaAsync(Rota_Abertura rota_abertura)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string _url = "https://transit-server.example:9644/api/rota_abertura/{0}";

                // Only ID_ROTA_ABERTURA is taken from the model, and the DELETE carries no body.
                var uri = new Uri(string.Format(_url, rota_abertura.ID_ROTA_ABERTURA));

                HttpResponseMessage response = await client.DeleteAsync(uri);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao excluir abertura de rota");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }




    }
}
