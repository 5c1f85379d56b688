/*
 * Wraps the server's Contrato API over HTTP: the methods fetch a single contract, a list of
 * contracts or per-period counts, and create, update or delete contracts, always as JSON. Every
 * method follows the same path on the one HttpClient this class owns. It first sets a Bearer
 * header from App.Token_Seguranca_Jwt, then builds the URL against the same host and port. It then
 * sends the request and either deserializes the body with Newtonsoft.Json or checks the status
 * code. Any failure is rethrown to the caller, so callers must handle exceptions themselves.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace VelnoZa.Service

{
    public class DadosContrato
    {
        /// <summary>
        /// One HttpClient per DadosContrato instance, reused by every method. Because each method
        /// overwrites DefaultRequestHeaders.Authorization before sending, a request always carries
        /// the token App holds at the moment of the call.
        /// </summary>
        HttpClient client = new HttpClient();

        public async Task<Models.Contrato> GetContratoAlunoResponsavel(int id_aluno, int id_responsavel)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                // The ids are ints, so ToString yields only digits and an optional minus sign, and
                // the query string needs no escaping.
                string url = "https://app-servidor.example:9644/api/Contrato?_id_aluno=" + id_aluno.ToString() + "&id_responsavel=" + id_responsavel.ToString();
                // GetStringAsync throws on a non-success status, so an error response reaches the
                // caller as an exception rather than as a body to deserialize.
                string response = await client.GetStringAsync(url);
                // A JSON body of null deserializes to null, so callers should be ready for a null
                // contract.
                Models.Contrato contrato = JsonConvert.DeserializeObject<Models.Contrato>(response);
                return contrato;

            }
            catch (Exception ex)
            {
                // Network, status and JSON errors all surface here and propagate to the caller
                // unchanged.
                throw ex;
            }
        }

        public async Task<Models.Contrato> GetContratoId(int id_contrato)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                string url = "https://app-servidor.example:9644/api/Contrato?_id_contrato=" + id_contrato.ToString();
                string response = await client.GetStringAsync(url);
                Models.Contrato contrato = JsonConvert.DeserializeObject<Models.Contrato>(response);
                return contrato;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<List<Models.Contrato_Contar>> GetContarContratoAtivoSuspenso(string _data_inicio, string _data_fim, int id_administrador)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                // The dates are inserted as given, wrapped in single quotes and not URL-encoded,
                // so callers must pass them already in the form the server parses.
                string url = "https://app-servidor.example:9644/api/Contrato?_data_inicio='" + _data_inicio + "'&_data_fim='" + _data_fim + "'&id_administrador=" + id_administrador.ToString();
                string response = await client.GetStringAsync(url);
                // The body is expected to be a JSON array; each element becomes one
                // Contrato_Contar.
                List<Models.Contrato_Contar> contrato_contar = JsonConvert.DeserializeObject<List<Models.Contrato_Contar>>(response);
                return contrato_contar;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<List<Models.Contrato>> GetContratosAlunos(int _int_cod_aluno)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                string url = "https://app-servidor.example:9644/api/Contrato?_id_aluno=" + _int_cod_aluno.ToString();
                string response = await client.GetStringAsync(url);
                // Unlike GetContratoAlunoResponsavel, only the aluno id is sent and the body is
                // read as an array of contracts.
                List<Models.Contrato> contrato_aluno = JsonConvert.DeserializeObject<List<Models.Contrato>>(response);
                return contrato_aluno;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task AddContratoAsync(Models.Contrato contrato)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                string url = "https://app-servidor.example:9644/api/Contrato/{0}";
                // The {0} placeholder takes ID_CONTRATO; for example, ID_CONTRATO 15 gives the
                // path /api/Contrato/15.
                var uri = new Uri(string.Format(url, contrato.ID_CONTRATO));

                // The whole contract object is sent as the request body, not only the id.
                var json = JsonConvert.SerializeObject(contrato);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = await client.PostAsync(uri, content);

                // PostAsync does not throw on an error status, so this check turns any non-success
                // response into an Exception with a readable message.
                if(!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao incluir contrato");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task UpdateContratoAsync(Models.Contrato contrato)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                string url = "https://app-servidor.example:9644/api/Contrato/{0}";
                var uri = new Uri(string.Format(url, contrato.ID_CONTRATO));

                var json = JsonConvert.SerializeObject(contrato);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                // PUT goes to the same id-based route that AddContratoAsync posts to.
                var response = await client.PutAsync(uri, content);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao atualizar contrato");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task Update_DataEnvioCobranca(Models.Contrato contrato)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                string url = "https://app-servidor.example:9644/api/contrato/data_ultima_cobranca?id=" + contrato.ID_CONTRATO.ToString();
                // This URL has no {0} placeholder, so string.Format returns it unchanged and the
                // id appears only once in the query string; for example, ID_CONTRATO 7 ends in
                // ?id=7.
                var uri = new Uri(string.Format(url, contrato.ID_CONTRATO));

                // The full contract is still serialized as the body, although the route is about
                // the last billing date.
                var json = JsonConvert.SerializeObject(contrato);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = await client.PutAsync(uri, content);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao atualizar data envio cobrança.");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task DeletarRotaAsync(Models.Contrato contrato)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                string url = "https://app-servidor.example:9644/api/contrato/{0}";
                var uri = new Uri(string.Format(url, contrato.ID_CONTRATO));

                // The response is not inspected, so a non-success status completes without error;
                // only exceptions raised while sending reach the catch.
                await client.DeleteAsync(uri);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
