/*
 * Wraps the HTTP calls for an administrator's subscription record, using the same pattern as the
 * administrator service. One lookup by administrator id returns null on any failure, and a POST
 * and a PUT, both addressed by ID_USUARIO_ADMINISTRADOR, throw when the status is not a success.
 * Each call first resets the bearer header of this instance's own HttpClient from
 * App.Token_Seguranca_Jwt.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Resources;
using Newtonsoft.Json;
using VelnoZa.Models;

namespace VelnoZa.Service
{
    public class DadosAdministradorAssinatura
    {
        /* Metodo resposavel por pesquisar todos dados do administrador  do banco */
        private HttpClient client = new HttpClient();
        /// <summary>
        /// Sends the int as ?id_administrador=12 for an id of 12 and reads the body as a single
        /// Tab_Administrador_Assinatura, not a list.
        /// </summary>
        public async Task<Tab_Administrador_Assinatura> GetAdminostradorAssinaturaAsync(int _usuarioadm)
        {
            try
            {
                // Refreshed per request so that a token changed in App after construction is used.
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                string url = "https://servidor.example:9644/api/Tab_Administrador_Assinatura?id_administrador=" + _usuarioadm;
                string response = await client.GetStringAsync(url);
                Tab_Administrador_Assinatura administrador = JsonConvert.DeserializeObject<Tab_Administrador_Assinatura>(response);
                return administrador;
            }
            catch (Exception)
            {
                // Any exception, whether an error status, a network failure or unmatched JSON,
                // comes back as null.
                return null;
            }
        }

        /* Metodo resposavel por incluir administradores no banco */
        public async Task AddAdministradorAssinaturaAsync(Tab_Administrador_Assinatura administrador)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                string deviceVersion = "https://servidor.example:9644/api/Tab_Administrador_Assinatura/{0}";
                // The path is keyed by the administrator's id rather than by a separate
                // subscription id, so id 5 goes to .../Tab_Administrador_Assinatura/5.
                Uri uriDeviceType = new Uri(string.Format(deviceVersion, administrador.ID_USUARIO_ADMINISTRADOR));
                string jsonAdministrador = JsonConvert.SerializeObject(administrador);
                var Teste = new StringContent(jsonAdministrador, Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                // PostAsync returns error statuses without throwing, so the check below turns them
                // into an exception.
                response = await client.PostAsync(uriDeviceType, Teste);
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao incluir assinatura administrador");
                }
            }
            catch (Exception)
            {

                // Rethrows without wrapping, so callers see the original exception and its stack
                // trace.
                throw;
            }
        }

        /* Metodo resposavel por atualizar administradores no banco */
        public async Task UpdateAdministradorAssinaturaAsync(Tab_Administrador_Assinatura administrador)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                string deviceVersion = "https://servidor.example:9644/api/Tab_Administrador_Assinatura/{0}";
                // Uses the same administrator-id path as the insert, so both calls target one
                // address per administrator.
                Uri uriDeviceType = new Uri(string.Format(deviceVersion, administrador.ID_USUARIO_ADMINISTRADOR));
                string jsonAdministrador = JsonConvert.SerializeObject(administrador);
                HttpResponseMessage response = null;
                var Teste = new StringContent(jsonAdministrador, Encoding.UTF8, "application/json");
                // PUT carries the full serialized record as JSON in UTF-8.
                response = await client.PutAsync(uriDeviceType, Teste);
                if (!response.IsSuccessStatusCode)
                {
                    // This reaches the caller through the rethrow below.
                    throw new Exception("Erro ao atualizar assinatura administrador");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
