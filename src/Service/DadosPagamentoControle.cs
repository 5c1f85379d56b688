/*
 * Wraps the Pagamento_Controle REST resource: one method fetches the records for an administrator,
 * one posts a new record and one puts changes to an existing one. All three share the instance's
 * HttpClient and set its bearer header from App.Token_Seguranca_Jwt on every call, so a token that
 * changes after startup is used on the next request. Failures reach the caller as exceptions,
 * including HTTP, status and JSON errors.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using VelnoZa.Models;
using Newtonsoft.Json;
using System.Threading.Tasks;

using VelnoZa;

using VelnoZa.Appweb_Views.Administrador.Mobile;
using Xamarin.Essentials;
using VelnoZa.DatabaseSqlite;
using VelnoZa.Classes_Auxiliares;
using VelnoZa.Appweb.Administrador.Mobile;
using VelnoZa.Appweb_Views.Alertas.Mobile;

namespace VelnoZa.Service
{
    public class DadosPagamentoControle
    {
        /// <summary>
        /// One client per instance, reused by every method. Its default headers are shared state,
        /// so every call on the same instance writes the same Authorization header.
        /// </summary>
        private HttpClient client = new HttpClient();

        public async Task<List<Pagamento_Controle>> GetPagamentoControleCodigoAdminitradorAsync(int intcodigo_administrador)
        {
            try
            {
                // The token is read at call time rather than at construction, so the request
                // carries whatever token App holds now.
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // The administrator code is sent as a query parameter; for example, 15 appends
                // _id_codigo_administrador=15.
                var url = "https://api.transporte.example:9644/api/Pagamento_Controle?_id_codigo_administrador=" + intcodigo_administrador.ToString();
                // GetStringAsync throws on a non-success status, so this method needs no explicit
                // status check, unlike the write methods.
                var response = await client.GetStringAsync(url);
                var pagamentocontrole = JsonConvert.DeserializeObject<List<Pagamento_Controle>>(response);

                return pagamentocontrole;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task AddPagamentoControleAsync(Pagamento_Controle pagamentocontrole)
        {

            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var url = "https://api.transporte.example:9644/api/Pagamento_Controle/{0}";
                // ID_NUMERO_CONTROLE_DEPOSITO fills the {0} path segment; for example, 42 targets
                // Pagamento_Controle/42.
                var uri = new Uri(string.Format(url, pagamentocontrole.ID_NUMERO_CONTROLE_DEPOSITO));
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(pagamentocontrole);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = null;

                response = await client.PostAsync(uri, content);

                // PostAsync completes normally on error statuses, so this check turns a 4xx or 5xx
                // reply into an exception. The response body is not read.
                if (!response.IsSuccessStatusCode)
                    throw new Exception("Erro ao incluir pagamento");
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public async Task UpdatedPagamentoControleAsync(Pagamento_Controle pagamentocontrole)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var url = "https://api.transporte.example:9644/api/Pagamento_Controle/{0}";
                var uri = new Uri(string.Format(url, pagamentocontrole.ID_NUMERO_CONTROLE_DEPOSITO));
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(pagamentocontrole);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = null;

                response = await client.PutAsync(uri, content);

                if (!response.IsSuccessStatusCode)
                    throw new Exception("Erro ao atualizar pagamento");

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
