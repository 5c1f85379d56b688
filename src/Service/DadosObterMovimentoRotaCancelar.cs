/*
 * Fetches, for one route-opening id, the list of MovimentoRotaCancelar records from the REST API.
 * It sets the Bearer header on the instance's HttpClient first, like the other service classes,
 * and returns null instead of throwing on any failure.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Net.Http;
using Newtonsoft.Json;
using VelnoZa.Models;


namespace VelnoZa.Service
{
    public class DadosObterMovimentoRotaCancelar
    {
        HttpClient client = new HttpClient();
  
        #region Movimento Rota
        public async Task<List<MovimentoRotaCancelar>> GetMovimentoRotaCancelarAsync(int _id_rota_abertura)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // The id is the only filter; e.g. 15 gives ?idRotaAbertura=15.
                string url = "https://transport-api.example:9644/api/MovimentoRotaCancelar?idRotaAbertura=" + _id_rota_abertura.ToString();

                string response = await client.GetStringAsync(url);
                List<MovimentoRotaCancelar> movimentocancelar = JsonConvert.DeserializeObject<List<MovimentoRotaCancelar>>(response);

                return movimentocancelar;
            }

            catch (Exception)
            {                
                // Null here means the request or parsing failed; the server's answer can also
                // deserialize to null or to an empty list.
                return null;
            }
        }
        #endregion 
        
    }
}
