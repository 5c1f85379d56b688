/*
 * Wraps the remote Lancamento REST resource for the app. Each method first puts a Bearer header
 * from App.Token_Seguranca_Jwt on the shared HttpClient, then builds its URL by string
 * concatenation. Read methods do a GET and turn the JSON into models with Newtonsoft. Write
 * methods serialize a Lancamento and POST, PUT or DELETE it. Because the header is rewritten
 * before every request, a token changed in App is picked up on the next call. The read methods
 * differ only in their query keys and in the type the JSON is read into, so which parameters are
 * present decides the server-side query. Network, status and parsing failures all reach the caller
 * as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Net.Http;
using Newtonsoft.Json;
using VelnoZa.Models;


namespace VelnoZa.Service
{
    public class DadosLancamento
    {
        /// <summary>
        /// One client per DadosLancamento instance, shared by all its methods; its
        /// DefaultRequestHeaders are state that each method changes before sending.
        /// </summary>
        HttpClient client = new HttpClient();

        #region Método Obter Por ID em Lançamento
        public async Task<Lancamento> GetLancamentoIdUsuarioAdm(int id, int id_usuario_administrador, int codigo_veiculo)
        {
            try
            {
                // The header is stored on the client, not on a single request, so it also applies
                // to every later call made through this instance.
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // The id goes in the path and the administrator and vehicle codes go in the query;
                // e.g. id 7, admin 3, vehicle 12 gives
                // /api/Lancamento/7?id_usuario_administrador=3&id_veiculo=12.
                string url = "https://transport-api.example:9644/api/Lancamento/" + id.ToString() + "?id_usuario_administrador=" + id_usuario_administrador.ToString() + "&id_veiculo=" + codigo_veiculo.ToString();

                // GetStringAsync throws HttpRequestException on a non-success status, so a 404
                // arrives as an exception, not as a null result.
                string response = await client.GetStringAsync(url);
                // A body holding the JSON literal null deserializes to null, so callers must allow
                // for a null Lancamento.
                Lancamento lancamento = JsonConvert.DeserializeObject<Lancamento>(response);

                return lancamento;
            }
            catch (Exception ex)
            {
                // Nothing is handled here; the caught exception is thrown again to the caller.
                throw ex;
            }
        }
        #endregion

        #region Método Obter Por ID em Lançamento
        /// <summary>
        /// Queries by rubrica alone, which is the only query parameter; the response is read as a
        /// single object, not a list.
        /// </summary>
        public async Task<Lancamento> GetLancamentoIdRubrica(int id_rubrica)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transport-api.example:9644/api/Lancamento?id_rubrica=" + id_rubrica.ToString();

                string response = await client.GetStringAsync(url);
                Lancamento lancamento = JsonConvert.DeserializeObject<Lancamento>(response);

                return lancamento;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }                
        #endregion

        #region Método Obter por Todos os Lançamentos passando usuário administrador
        /// <summary>
        /// Returns every lancamento the server sends for this administrator and vehicle code, read
        /// as a JSON array.
        /// </summary>
        public async Task<List<Lancamento>> GetLancamentoUsuarioAdm(int id_usuario_administrador, int codigo_veiculo)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transport-api.example:9644/api/Lancamento?id_usuario_administrador=" + id_usuario_administrador.ToString() + "&_id_veiculo=" + codigo_veiculo.ToString();

                string response = await client.GetStringAsync(url);
                List<Lancamento> lancamento = JsonConvert.DeserializeObject<List<Lancamento>>(response);

                return lancamento;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Método para Obter Lançamento por id Evrilin, data início e data fim
        /// <summary>
        /// The dates are strings put into the query exactly as given, with no formatting or
        /// encoding, so their format must be one the server can parse.
        /// </summary>
        public async Task<List<Lancamento>> GetLancamentoIdUsuarioAdmDataInicioDataFim(int id_usuario_administrador, string data_inicio, string data_fim, int codigo_veiculo)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transport-api.example:9644/api/Lancamento?id_usuario_administrador=" + id_usuario_administrador.ToString() + "&data_inicio=" + data_inicio + "&data_fim=" + data_fim + "&id_veiculo=" + codigo_veiculo.ToString();

                string response = await client.GetStringAsync(url);
                List<Lancamento> lancamento = JsonConvert.DeserializeObject<List<Lancamento>>(response);

                return lancamento;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }               
        #endregion

        #region Método para Obter Crédito e Débito
        /// <summary>
        /// Sends the same request as GetLancamentoIdUsuarioAdmDataInicioDataFim; only the target
        /// type differs. Newtonsoft's default settings ignore JSON properties that
        /// Lancamento_Credito_Debito lacks, so only its credit and debit fields are filled.
        /// </summary>
        public async Task<List<Lancamento_Credito_Debito>> GetTotaisIdUsuarioAdmDataInicioDataFim(int id_usuario_administrador, string data_inicio, string data_fim, int codigo_veiculo)
        {

            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transport-api.example:9644/api/Lancamento?id_usuario_administrador=" + id_usuario_administrador.ToString() + "&data_inicio=" + data_inicio + "&data_fim=" + data_fim + "&id_veiculo=" + codigo_veiculo.ToString();

                string response = await client.GetStringAsync(url);
                List<Lancamento_Credito_Debito> lancamento = JsonConvert.DeserializeObject<List<Lancamento_Credito_Debito>>(response);

                return lancamento;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Método para Obter Lançamento por id Evrilin, data início data fim
        /// <summary>
        /// Adds _int_tipo_processo to the administrator, date and vehicle filters.
        /// </summary>
        public async Task<List<Lancamento>> GetLancamentoTodosIdUsuarioAdmDataInicioDataFim(int id_usuario_administrador, int _int_tipo_processo, string data_inicio, string data_fim, int codigo_veiculo)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transport-api.example:9644/api/Lancamento?id_usuario_administrador=" + id_usuario_administrador.ToString() + "&_int_tipo_processo=" + _int_tipo_processo.ToString() + "&data_inicio=" + data_inicio + "&data_fim=" + data_fim + "&_id_veiculo=" + codigo_veiculo.ToString();

                string response = await client.GetStringAsync(url);
                List<Lancamento> lancamento = JsonConvert.DeserializeObject<List<Lancamento>>(response);

                return lancamento;
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }


        #endregion

        #region Método Obter Por Todos os Lançamentos que estão aguardando envio de push postergado ou manual
        public async Task<List<Lancamento_Envio_Push>> GetLancamentoEnviarPush(int id_usuario_administrador, bool bln_apuracao, int codigo_veiculo)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // bool.ToString() yields "True" or "False" with a capital letter; e.g. true gives
                // &bln_apuracao=True.
                string url = "https://transport-api.example:9644/api/Lancamento?id_usuario_administrador=" + id_usuario_administrador.ToString() + "&bln_apuracao=" + bln_apuracao.ToString() + "&id_veiculo=" + codigo_veiculo.ToString();

                string response = await client.GetStringAsync(url);
                List<Lancamento_Envio_Push> lancamento = JsonConvert.DeserializeObject<List<Lancamento_Envio_Push>>(response);

                return lancamento;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Método Add
        /// <summary>
        /// Sends the whole Lancamento as the JSON body of a POST.
        /// </summary>
        public async Task AddLancamentoAsync(Lancamento lancamento)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string uri = "https://transport-api.example:9644/api/Lancamento/";

                var urlRequest = new Uri(string.Format(uri, lancamento.ID_LANCAMENTO));

                var json = JsonConvert.SerializeObject(lancamento);
                // UTF-8 encoding and the application/json media type tell the server how to read
                // the body.
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = null;                

                response = await client.PostAsync(urlRequest, content);

                // PostAsync does not throw on an error status, so this check is what turns a
                // non-2xx reply into an Exception.
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao incluir lancamento");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Método Update
        /// <summary>
        /// PUTs the whole object to the item path; e.g. ID_LANCAMENTO 42 gives /api/Lancamento/42.
        /// </summary>
        public async Task UpdateLancamentoAsync(Lancamento lancamento)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string uri = "https://transport-api.example:9644/api/Lancamento/{0}";

                var urlRequest = new Uri(string.Format(uri, lancamento.ID_LANCAMENTO));

                var json = JsonConvert.SerializeObject(lancamento);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = null;

                response = await client.PutAsync(urlRequest, content);

                // As in AddLancamentoAsync, a non-success status is raised here as an exception.
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao atualizar lancamento");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Método Deletar
        /// <summary>
        /// Only ID_LANCAMENTO of the object passed in is used, to build the item path; no body is
        /// sent.
        /// </summary>
        public async Task DeletarLancamentoaAsync(Lancamento lancamento)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string uri = "https://transport-api.example:9644/api/Lancamento/{0}";
                var urlRequest = new Uri(string.Format(uri, lancamento.ID_LANCAMENTO));

                await client.DeleteAsync(urlRequest);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
