/*
 * Fetches the full list of Regiao records with the current bearer token and returns them
 * deserialized. Request and JSON errors are rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using VelnoZa.Models;
using Newtonsoft.Json;
using System.Threading.Tasks;

using VelnoZa;

namespace VelnoZa.Service
{
    public class DadosRegiao
    {
        private HttpClient client = new HttpClient();

        public async Task<List<Regiao>> getRegiao()
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var url = "https://api.transporte.example:9644/api/Regiao";
                // GetStringAsync throws on a non-success status, so an error reply never reaches
                // deserialization.
                var response = await client.GetStringAsync(url);
                var regiao = JsonConvert.DeserializeObject<List<Regiao>>(response);

                return regiao;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
