/*
 * Reads two lookup lists from the remote API, absence statuses and the transported people linked
 * to a responsible person, and deserializes each JSON array with Newtonsoft.Json. These requests
 * set no Authorization header on the instance's HttpClient.
 */
using VelnoZa.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace VelnoZa.Service
{
    public class DadosTabStatusAusencia
    {
        private readonly HttpClient client = new HttpClient();

        public async Task<List<StatusAusencia>> 
            GetStatusAusenciaAsync()
        {
            try
            {
                String url = "https://transit-api.example:9644/api/" + $"StatusAusencia/";
                // A non-success status throws from GetStringAsync, and an empty JSON array yields
                // an empty list.
                var response = await client.GetStringAsync(url);

                List<StatusAusencia> statusausencia =
                    JsonConvert.DeserializeObject<List<StatusAusencia>>(response);

                return statusausencia;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// intresponsavel goes in the path and blnAdministrador in the blnResponsavel query
        /// parameter, rendered as True or False, e.g.
        /// TransportadoResponsavel/5?blnResponsavel=True.
        /// </summary>
        public async Task<List<TransportadoResponsavel>> 
            GetTransportadosResponsavelAsync(int  intresponsavel, bool blnAdministrador)
        {
            try
            {
                String url = "https://transit-api.example:9644/api/" + $"TransportadoResponsavel/{intresponsavel}?blnResponsavel={blnAdministrador}";
                var response = await client.GetStringAsync(url);

                List<TransportadoResponsavel> transportadoresponsavel =
                    JsonConvert.DeserializeObject<List<TransportadoResponsavel>>(response);

                return transportadoresponsavel;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }








    }
}
