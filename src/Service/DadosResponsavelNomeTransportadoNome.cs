/*
 * Fetches lists of guardian-name and transported-person-name pairs from the API. Each call sets
 * the bearer token on the instance's shared HttpClient and rethrows any failure to the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelnoZa.Models;
using Newtonsoft.Json;
using System.Net.Http;

namespace VelnoZa.Service
{
    public class DadosResponsavelNomeTransportadoNome
    {
        HttpClient client = new HttpClient();
        //Method to get transported's name from the Guardian
        //Método para obter o nome da transportada do Guardião
        public async Task<List<ResponsavelNomeTransportadoNome>> GetResponsavelTransportadoResponsavelAsync(int idresponsavel)
        {
           
            try
            {
                client.DefaultRequestHeaders.Authorization = 
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // The argument is sent as the idadm query parameter; idresponsavel 5 gives
                // ?idadm=5.
                string url = "https://transit-api.example:9644/api/ResponsavelNomeTransportadoNome?idadm=" + idresponsavel.ToString();
                // A non-success status throws HttpRequestException, which the catch rethrows, so a
                // null or empty list can only come from the response body itself.
                var response = await client.GetStringAsync(url);
                    var transportadosResponsavel = JsonConvert.DeserializeObject<List<ResponsavelNomeTransportadoNome>>(response);

                    return transportadosResponsavel;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //Method to get transported's name from the administrator
        //Método para obter o nome da transportada do Administrator
        public async Task<List<ResponsavelNomeTransportadoNome>> GetResponsavelTransportadoAdministrador(long idadmministrador)
        {
            
            try
            {
                client.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // Here the id goes in the path instead of the query, so 5 gives
                // /api/ResponsavelNomeTransportadoNome/5; the long parameter accepts ids beyond
                // int range.
                string url = "https://transit-api.example:9644/api/ResponsavelNomeTransportadoNome/" + idadmministrador.ToString();
                var response = await client.GetStringAsync(url);
                var transportadosResponsavel = JsonConvert.DeserializeObject<List<ResponsavelNomeTransportadoNome>>(response);

                return transportadosResponsavel;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
