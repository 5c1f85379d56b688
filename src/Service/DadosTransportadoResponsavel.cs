/*
 * Reads, creates and deletes links between transported people and their responsible persons
 * through the TransportadoResponsavel web API. Three GET variants fetch all links, links filtered
 * by an id and a flag, or links by id alone; a POST creates one link and a DELETE removes links by
 * id. One HttpClient per instance serves every call and sets no Authorization header. Every
 * exception is rethrown; the GETs and the POST throw on a non-success status, while the DELETE
 * returns normally.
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
    public class DadosTransportadoResponsavel
    {
        //instanciando classe HttpClient

        HttpClient client = new HttpClient();
        #region MetodoGetTransportadoResponsavelAsync

        public async Task<List<TransportadoResponsavel>> GetTransportadoResponsavelAsync()
        {
            //tratamento erros com chamada Webservice com banco nuvem

            try
            {
                var url = "https://transit-api.example:9644/api/TRANSPORTADORESPONSAVEL/";
                var response = await client.GetStringAsync(url);

                List<TransportadoResponsavel> transportadoresponsavel = JsonConvert.DeserializeObject<List<TransportadoResponsavel>>(response);

                return transportadoresponsavel;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region MetodoGetTransportadoOuResponsavelAsync
        public async Task<List<TransportadoResponsavel>> GetTransportadoOuResponsavelAsync(int _IdCodigotransportado, bool blnAdministrador)
        {
            //tratamento erros com chamada Webservice com banco nuvem

            try
            {
                // bool.ToString yields True or False, and blnAdministrador is sent under the name
                // blnResponsavel; id 7 with true gives
                // .../TRANSPORTADORESPONSAVEL/7?blnResponsavel=True.
                var url = "https://transit-api.example:9644/api/TRANSPORTADORESPONSAVEL/" + _IdCodigotransportado.ToString() + "?blnResponsavel=" + blnAdministrador.ToString();
                var response = await client.GetStringAsync(url);

                List<TransportadoResponsavel> transportadoresponsavel = JsonConvert.DeserializeObject<List<TransportadoResponsavel>>(response);

                return transportadoresponsavel;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region MetodoGetTransportadosResponsaveis
        public async Task<List<TransportadoResponsavel>> GetTransportadosResponsaveisIdTransportado(int _IdCodigotransportador)
        {
            //tratamento de erros com chamada Webservice com banco nuvem

            try
            {
                // Uses the same path shape as the filtered call but without the blnResponsavel
                // query, so the server receives the id alone.
                var url = "https://transit-api.example:9644/api/TransportadoResponsavel/" + _IdCodigotransportador.ToString();

                var response = await client.GetStringAsync(url);

                List<TransportadoResponsavel> transportadoresponsavel = JsonConvert.DeserializeObject<List<TransportadoResponsavel>>(response);

                return transportadoresponsavel;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region Metodo AddTransportadoResponsavelAsync

        public async Task AddTransportadoResponsavelAsync(TransportadoResponsavel transportadoresponsavel)
        {
            try
            {
                var url = "https://transit-api.example:9644/api/transportadoresponsavel/{0}";
                // The POST path carries ID_RESPONSAVEL, while the whole link travels in the JSON
                // body.
                var uri = new Uri(string.Format(url, transportadoresponsavel.ID_RESPONSAVEL));

                var json = JsonConvert.SerializeObject(transportadoresponsavel);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                response = await client.PostAsync(uri, content);
                // A non-success status becomes an exception with a fixed message that does not
                // include the status code; the catch below passes it on to the caller unchanged.
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao incluir vínculo");
                }
            }
            catch (Exception ex) { throw ex; }
        }
        #endregion
        #region Método DeletarTransportadoResponsavelAsync

        public async Task DeletarTransportadoResponsavelAsync(TransportadoResponsavel transportadoresponsavel)
        {
            try
            {
                var url = "https://transit-api.example:9644/api/transportadoresponsavel/{0}";
                // Deletion is keyed by ID_TRANSPORTADO, not by ID_RESPONSAVEL as in the POST, and
                // the response status is not checked, so a refused delete still completes
                // normally.
                var uri = new Uri(string.Format(url, transportadoresponsavel.ID_TRANSPORTADO));
                await client.DeleteAsync(uri);
            }
            catch (Exception ex) { throw ex; }
        }
        #endregion
    }
}
