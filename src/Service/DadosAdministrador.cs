/*
 * Wraps the HTTP calls to the REST endpoint for administrator records. It can look a record up by
 * user and password, by code, by CPF, by e-mail or by name, read a date-time record, and create or
 * update a record. Every method first copies App.Token_Seguranca_Jwt into the bearer header of the
 * instance's shared HttpClient, so each request uses the token that is current at call time. The
 * read methods deserialize the JSON body with Newtonsoft and turn any exception into null. The
 * write methods send the object as JSON and throw when the status is not a success.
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
    public class DadosAdministrador
    {

        /// <summary>
        /// One client per instance, used by every method below; because each call writes
        /// DefaultRequestHeaders.Authorization, the header last set stays in place for later
        /// requests on the same instance.
        /// </summary>
        private HttpClient client = new HttpClient();

        /* Metodo resposavel por pesquisar todos dados do administrador  do banco */
        public async Task<Administrador> GetUsuarioAsync(string _usuario, int _senha)
        {
            try
            {
                // Set on every call instead of once so that a token replaced in App after this
                // object was built is still picked up.
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                // The user name is percent-escaped and wrapped in single quotes, while the int
                // password is appended as plain digits; user "ana maria" with senha 123 gives
                // ?_txusuario='ana%20maria'&_senha=123, and a null user gives _txusuario=''.
                string url = "https://servidor.example:9644/api/Administradors?_txusuario='" + Uri.EscapeDataString(_usuario ?? string.Empty) + "'&_senha=" + _senha;
                // GetStringAsync throws on a non-success status code, which the catch below turns
                // into a null result.
                string response = await client.GetStringAsync(url);
                Administrador administrador = JsonConvert.DeserializeObject<Administrador>(response);
                return administrador;
            }
            catch (Exception)
            {
                // Network errors, error statuses and JSON that does not fit Administrador all end
                // here, so a null result does not say which of them happened.
                return null;
            }
        }

        /* Metodo resposavel por pesquisar todos dados do administrador  do banco */
        public async Task<Administrador> GetUsuarioCodigoAdministradorAsync(int _codigo_administrador)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                // The int code is appended without quotes, unlike the string filters; code 42
                // gives ?_int_codigo_administrador=42.
                string url = "https://servidor.example:9644/api/Administradors?_int_codigo_administrador=" + _codigo_administrador;
                string response = await client.GetStringAsync(url);
                Administrador administrador = JsonConvert.DeserializeObject<Administrador>(response);
                return administrador;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /* Metodo resposavel por pesquisar todos dados do administrador  do banco */
        public async Task<Administrador> GetUsuarioCPFAdministradorAsync(double _cpf)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                // The double is turned into text by string concatenation, so a CPF with a leading
                // zero such as 01234567890 is sent as 1234567890.
                string url = "https://servidor.example:9644/api/Administradors?_CPF=" + _cpf;
                string response = await client.GetStringAsync(url);
                Administrador administrador = JsonConvert.DeserializeObject<Administrador>(response);
                return administrador;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /* Metodo resposavel por pesquisar todos dados do administrador  do banco */
        public async Task<Administrador> GetAdministradorEmailAsync(string _email)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                string url = "https://servidor.example:9644/api/Administradors?_email='" + Uri.EscapeDataString(_email ?? string.Empty) + "'";
                string response = await client.GetStringAsync(url);
                Administrador administrador = JsonConvert.DeserializeObject<Administrador>(response);
                return administrador;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /* Metodo resposavel por pesquisar todos dados do administrador  do banco */
        public async Task<Administrador> GetAdministradorNomeAsync(string _nome)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                // A name with spaces or accents is percent-escaped the same way and wrapped in
                // quotes.
                string url = "https://servidor.example:9644/api/Administradors?_nome='" + Uri.EscapeDataString(_nome ?? string.Empty) + "'";
                string response = await client.GetStringAsync(url);
                Administrador administrador = JsonConvert.DeserializeObject<Administrador>(response);
                return administrador;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /* Metodo resposavel por pesquisar a data e hora do banco de dados */
        public async Task<DatHoraBD> GetDataHoraBdAsync()
        {
            try
            {

                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                // The request has no query string and uses the same address as the lookups, but
                // its body is read as a DatHoraBD.
                string deviceVersion = "https://servidor.example:9644/api/Administradors";
                string response = await client.GetStringAsync(deviceVersion);
                DatHoraBD datahorabd = JsonConvert.DeserializeObject<DatHoraBD>(response);
                return datahorabd;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /* Metodo resposavel por incluir administradores no banco */
        public async Task AddAdministradorAsync(Administrador administrador)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                string deviceVersion = "https://servidor.example:9644/api/Administradors/{0}";
                // The ID fills the {0} slot of the path, so ID 7 posts to
                // .../api/Administradors/7.
                Uri uriDeviceType = new Uri(string.Format(deviceVersion, administrador.ID_USUARIO_ADMINISTRADOR));
                string jsonAdministrador = JsonConvert.SerializeObject(administrador);
                var Teste = new StringContent(jsonAdministrador, Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                // PostAsync does not throw on error statuses, so the status check below is the
                // only thing that reports a rejected insert.
                response = await client.PostAsync (uriDeviceType, Teste);
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao incluir administrador");
                }
            }
            catch (Exception)
            {

                // A bare throw keeps the original stack trace, so callers receive the same
                // exception unchanged.
                throw;
            }
        }

        /* Metodo resposavel por atualizar administradores no banco */
        public async Task UpdateAdministradorAsync(Administrador administrador)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                string deviceVersion = "https://servidor.example:9644/api/Administradors/{0}";
                // Update uses the same ID-in-path address as insert and differs only in the HTTP
                // verb.
                Uri uriDeviceType = new Uri(string.Format(deviceVersion, administrador.ID_USUARIO_ADMINISTRADOR));
                string jsonAdministrador = JsonConvert.SerializeObject(administrador);
                HttpResponseMessage response = null;
                var Teste = new StringContent(jsonAdministrador, Encoding.UTF8, "application/json");
                // The whole serialized object is sent as the request body.
                response = await client.PutAsync(uriDeviceType, Teste);
                if (!response.IsSuccessStatusCode)
                {
                    // Caught by the catch below and rethrown to the caller.
                    throw new Exception("Erro ao atualizar administrador");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
