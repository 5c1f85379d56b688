/*
 * Reads responsible-contact SMS records for transported people from the remote API, either the
 * full list or those for one route, and parses the JSON array into TransportadoResponsavelSMS
 * objects. Unlike the other service classes, it sets no Authorization header on its client; any
 * request or parse error reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelnoZa.Models;
using Newtonsoft.Json;
using System.Net.Http;

namespace VelnoZa.Service
{
    class DadosTransportadosResponsavelSMS
    {
        /// <summary>
        /// Per-instance client with default headers only, since nothing in this class changes them.
        /// </summary>
        HttpClient client = new HttpClient();

        public async Task<List<TransportadoResponsavelSMS>> GetTransportadoResponsavelSMSAsync()
        {
            try
            {
                string url = "https://transportes.example:9644/api/TransportadoResponsavelSMS/";
                string response = await client.GetStringAsync(url);
                List<TransportadoResponsavelSMS> transportadoresponsavelsms = JsonConvert.DeserializeObject<List<TransportadoResponsavelSMS>>(response);

                return transportadoresponsavelsms;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<List<TransportadoResponsavelSMS>> GetTransportadoResponsavelCodigoRotaSMSAsync(int intRota)
        {
            try
            {
                // The route id becomes a path segment rather than a query value; for example, 5
                // ends the URL in "/TransportadoResponsavelSMS/5".
                string url = "https://transportes.example:9644/api/TransportadoResponsavelSMS/" + intRota.ToString();
                string response = await client.GetStringAsync(url);
                List<TransportadoResponsavelSMS> transportadoresponsavelsms = JsonConvert.DeserializeObject<List<TransportadoResponsavelSMS>>(response);

                return transportadoresponsavelsms;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
