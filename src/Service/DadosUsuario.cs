/*
 * Looks up and saves Usuario accounts through the remote API with bearer-authenticated JSON
 * requests. Lookups by name and code, by name only, or by responsible id parse a single JSON
 * object and return null on any failure. The add and update methods serialize the user and throw a
 * fixed-message exception when the status is not successful. As in the other service classes, each
 * call first copies App.Token_Seguranca_Jwt into the shared client's Authorization header.
 */
using VelnoZa.Models;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;
using System.Net.Http.Headers;

namespace VelnoZa.Service
{
    public class DadosUsuario
    {
        HttpClient client = new HttpClient();

        public async Task<Usuario> GetUsuarioAsync(string _usuario, int _senha)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                // The name is escaped with Uri.EscapeDataString (null becomes empty) and then
                // wrapped in literal single quotes, while the numeric code is sent as is; for
                // example "ana" and 1234 give "_txusuario='ana'&_senha=1234".
                string url = "https://transportes.example:9644/api/Usuario?_txusuario='" + Uri.EscapeDataString(_usuario ?? string.Empty) + "'" + "&_senha=" + _senha.ToString();
                string response = await client.GetStringAsync(url);
                Usuario usuario = JsonConvert.DeserializeObject<Usuario>(response);

                return usuario;
            }
            catch (Exception)
            {
                // A null result covers every failure, including a non-success status, a network
                // error or unparseable JSON, so callers cannot tell "no match" apart from "request
                // failed".
                return null;
            }
        }

        /// <summary>
        /// Expects one user object for the responsible id; returns null on any failure.
        /// </summary>
        public async Task<Usuario> GetUsuarioResponsavelAsync(int _responsavel)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transportes.example:9644/api/Usuario?_id_responsavel=" + _responsavel.ToString();
                string response = await client.GetStringAsync(url);
                Usuario usuario = JsonConvert.DeserializeObject<Usuario>(response);

                return usuario;
            }
            catch (Exception)
            {
                return null;
            }
        }


        public async Task<Usuario> GetUsuarioNomeAsync(string _usuario)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // Same quoting and escaping as GetUsuarioAsync, but with only the name in the
                // query.
                string url = "https://transportes.example:9644/api/Usuario?_txusuario='" + Uri.EscapeDataString(_usuario ?? string.Empty) + "'";
                string response = await client.GetStringAsync(url);
                Usuario usuario = JsonConvert.DeserializeObject<Usuario>(response);

                return usuario;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task AddUsuarioAsync(Usuario usuario)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // ID_USUARIO goes into the path and the whole user is sent as UTF-8 JSON.
                var uri = new Uri(string.Format("https://transportes.example:9644/api/usuario/{0}", usuario.ID_USUARIO));
                var json = JsonConvert.SerializeObject(usuario);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = null;
                response = await client.PostAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {

                }
                else
                {
                    throw new Exception("Atenção, não foi possivel incluir o acesso.");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task UpdateUsuarioAsync(Usuario usuario)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var uri = new Uri(string.Format("https://transportes.example:9644/api/usuario/{0}", usuario.ID_USUARIO));
                var json = JsonConvert.SerializeObject(usuario);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = null;
                response = await client.PutAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {

                }
                else
                {
                    // Uses the same message text as AddUsuarioAsync, so an update failure reads
                    // like an insert failure.
                    throw new Exception("Atenção, não foi possivel incluir o acesso.");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
