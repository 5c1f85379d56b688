/*
 * Client for the MotoristaAcesso REST resource: looks up driver access records by login and
 * password, by login alone or by conductor id, and creates or updates them. Each call sets the
 * Bearer header from App.Token_Seguranca_Jwt on this instance's shared HttpClient, then either
 * GETs and deserializes or serializes and POSTs or PUTs JSON. The three lookups catch every
 * exception and return null, so null stands for both a failed request and a missing record. The
 * two write methods instead pass failures on as exceptions.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json;
using VelnoZa.Models;

namespace VelnoZa.Service
{
    public class DadosMotoristaAcesso
    {
        /// <summary>
        /// Shared by all methods of this instance; each call overwrites its Authorization header
        /// before sending.
        /// </summary>
        HttpClient client = new HttpClient();

        #region Método Obter Por Usuário
        /// <summary>
        /// Login lookup: the username is wrapped in single quotes in the query and the password is
        /// sent as an integer; e.g. "abc", 1234 gives ?_txusuario='abc'&amp;_senha=1234.
        /// </summary>
        public async Task<MotoristaAcesso> GetUsuarioAsync(string _usuario, int _senha)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transport-api.example:9644/api/MotoristaAcesso?_txusuario='" + _usuario + "'&_senha=" + _senha.ToString();

                string response = await client.GetStringAsync(url);
                MotoristaAcesso motoristaacesso = JsonConvert.DeserializeObject<MotoristaAcesso>(response);

                return motoristaacesso;
            }

            catch (Exception)
            {                
                // Network errors, non-success statuses and JSON errors all end up here as a null
                // result.
                return null;
            }
        }
        #endregion

        #region Método Obter Nome do Motorista
        /// <summary>
        /// Same query as GetUsuarioAsync without the password, so it finds the record by username
        /// alone.
        /// </summary>
        public async Task<MotoristaAcesso> GetMotoristaNomeoAsync(string _usuario)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transport-api.example:9644/api/MotoristaAcesso?_txusuario='" + _usuario + "'";

                string response = await client.GetStringAsync(url);
                MotoristaAcesso motoristaacesso = JsonConvert.DeserializeObject<MotoristaAcesso>(response);

                return motoristaacesso;
            }

            catch (Exception)
            {                
                return null;
            }
        }
        #endregion

        #region Método Obter Por MotoristaAcesso ID Condutor
        /// <summary>
        /// Looks the record up by conductor id; e.g. 5 gives ?_idcondutor=5. Failures return null,
        /// as in the other lookups.
        /// </summary>
        public async Task<MotoristaAcesso> GetMotoristaIdCondutorAsync(int _condutor)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transport-api.example:9644//api/MotoristaAcesso?_idcondutor=" + _condutor.ToString();

                string response = await client.GetStringAsync(url);
                MotoristaAcesso motoristaacesso = JsonConvert.DeserializeObject<MotoristaAcesso>(response);

                return motoristaacesso;
            }

            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region Método Add em Motorista Acesso
        /// <summary>
        /// POSTs the serialized record to motoristaacesso/{ID_MOTORISTA_ACESSO}; a non-success
        /// status becomes an exception.
        /// </summary>
        public async Task AddMotoristaAcessoAsync(MotoristaAcesso motoristaacesso)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string uri = "https://transport-api.example:9644/api/motoristaacesso/{0}";

                var urlRequest = new Uri(string.Format(uri, motoristaacesso.ID_MOTORISTA_ACESSO));

                var json = JsonConvert.SerializeObject(motoristaacesso);
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

                HttpResponseMessage response = null;

                response = await client.PostAsync(urlRequest, content);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao incluir acesso para motorista");
                }
            }
            catch (Exception ex)
            {
                // Unlike the lookups, the write methods throw failures again instead of returning
                // a value.
                throw ex;
            }
        }             

        #endregion

        #region Método Update em Motorista Acesso
        /// <summary>
        /// PUTs the whole record to the same item path used by AddMotoristaAcessoAsync; a
        /// non-success status raises an exception.
        /// </summary>
        public async Task UpdateMotoristaAcessoAsync(MotoristaAcesso motoristaacesso)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string uri = "https://transport-api.example:9644/api/motoristaacesso/{0}";

                var urlRequest = new Uri(string.Format(uri, motoristaacesso.ID_MOTORISTA_ACESSO));

                var json = JsonConvert.SerializeObject(motoristaacesso);
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

                HttpResponseMessage response = null;

                response = await client.PutAsync(urlRequest, content);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao atualizar acesso para motorista");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
