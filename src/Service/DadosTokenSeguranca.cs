/*
 * Fetches a security token for a user from the web API by user id and user name, returning the
 * parsed JSON or null on any failure.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace VelnoZa.Service
{
    public class DadosTokenSeguranca
    {
        //instanciando classe HttpClient

        HttpClient client = new HttpClient();
        #region Metodo Get Token
        public async Task<Object> GetTokenSegurancaAsync(int _id_usuario, string _str_usuario)
        {
            //tratamento erros com chamada Webservice com banco nuvem

            try
            {
                // The user name is escaped and then wrapped in single quotes that become part of
                // the query value; a null name is sent as the empty quoted value ''.
                var url = "https://transit-api.example:9644/api/Token?int_id_usuario=" + _id_usuario.ToString() + "&_str_usuario='" + Uri.EscapeDataString(_str_usuario ?? string.Empty) + "'";
                var response = await client.GetStringAsync(url);

                Object tokenseguranca = JsonConvert.DeserializeObject<Object>(response);

                return tokenseguranca;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion
    }
}
