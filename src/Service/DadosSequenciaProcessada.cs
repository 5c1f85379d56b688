/*
 * Sends authenticated requests to the Rota_Sequencia_Processada resource of the remote API to
 * list, record and remove processed sequence entries for a route opening. Before each request, the
 * method sets the bearer token from App.Token_Seguranca_Jwt on the instance's shared HttpClient.
 * It then serializes or deserializes RotaSequenciaProcessada with Newtonsoft.Json. Both write
 * methods turn a non-success status into an Exception with a message, and all errors propagate to
 * the caller.
 */
using VelnoZa.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace VelnoZa.Service
{
    public class DadosSequenciaProcessada
    {
        private readonly HttpClient client = new HttpClient();


        /// <summary>
        /// Lists the entries that match both a route opening id and a sequence number.
        /// </summary>
        public async Task<List<RotaSequenciaProcessada>>
            GetRotaSequenciaProcessadaAsync(int _idrotaabertura, int _sequencia)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                // For opening 12 and sequence 3 the query is _id_rota_abertura=12&_sequencia=3.
                String url = "https://transit-api.example:9644/api/" + $"Rota_Sequencia_Processada?_id_rota_abertura={_idrotaabertura}&_sequencia={_sequencia}";
                var response = await client.GetStringAsync(url);

                List<RotaSequenciaProcessada> transportadosRota =
                    JsonConvert.DeserializeObject<List<RotaSequenciaProcessada>>(response);

                return transportadosRota;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// POSTs the whole entry as UTF-8 JSON to a path ending in its ID_SEQUENCIA_PROCESSADA.
        /// </summary>
        public async Task AddRotaSequenciaProcessadaAsync(RotaSequenciaProcessada rotasequenciaprocessada)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                var uri = new Uri(string.Format("https://transit-api.example:9644/api/Rota_Sequencia_Processada/{0}", rotasequenciaprocessada.ID_SEQUENCIA_PROCESSADA)); 
                var json = JsonConvert.SerializeObject(rotasequenciaprocessada);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = null;

                response = await client.PostAsync(uri, content);

                // PostAsync completes normally on error statuses, so this check is what reports a
                // rejected insert.
                if (!response.IsSuccessStatusCode)
                    throw new Exception("Erro ao incluir controle de sequencia da rota");

            }
            catch (Exception ex)
            {

                throw ex;
            }

        }
        /// <summary>
        /// Removes the entry identified by ID_SEQUENCIA_PROCESSADA and throws if the server answers
        /// with an error status.
        /// </summary>
        public async Task DeletarRotaSequenciaProcessadaAsync(RotaSequenciaProcessada rotasequenciaprocessada)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                var uri = new Uri(string.Format("https://transit-api.example:9644/api/Rota_Sequencia_Processada/{0}", rotasequenciaprocessada.ID_SEQUENCIA_PROCESSADA));

                var response = await client.DeleteAsync(uri);

                if (!response.IsSuccessStatusCode)
                    throw new Exception("Erro ao excluir controle de sequencia da rota");

            }
            catch (Exception ex)
            {

                throw ex;
            }

        }


    }
}
