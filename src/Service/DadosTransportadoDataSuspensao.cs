/*
 * Reads suspension-date and route pick-up records from the web API, with each method building a
 * URL, issuing a GET and deserializing a JSON list. All methods share one HttpClient per instance.
 * Four of them set its Bearer Authorization header from App.Token_Seguranca_Jwt before the
 * request, and that header stays on the client for later calls. Every failure is rethrown to the
 * caller, so none of these methods returns null on error. Only the route lookup reorders its
 * result before returning it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using VelnoZa.Views;
using VelnoZa.Models;
using Newtonsoft.Json;
using static VelnoZa.Service.DadosTodas;
using System.Net.Http;

namespace VelnoZa.Service
{
    class DadosTransportadoDataSuspensao
    {
        //instanciando classe HttpClient

        HttpClient client = new HttpClient();
        #region Metodo TransportadoDataSuspensao
        public async Task<List<TransportadoDataSuspensao>> GetTransportadoDataSuspensaoAsync()
        {
            //tratamento de erros de chamada Webservice com banco de dados

            try
            {
                // The token is read at call time, so a token refreshed in App is used on the next
                // call; each assignment replaces the previous header rather than adding one.
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var url = "https://transit-api.example:9644/api/transportadodatasuspensao/";

                var response = await client.GetStringAsync(url);

                List<TransportadoDataSuspensao> transportadoDataSuspensao = JsonConvert.DeserializeObject<List<TransportadoDataSuspensao>>(response);

                return transportadoDataSuspensao;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region Metodo GetTransportadoDataSuspensaoRotaAsync
        /// <summary>
        /// This method sets no Authorization header itself, so its request carries whatever header
        /// an earlier call on the same instance left on the shared client, or none if no such call
        /// has run.
        /// </summary>
        public async Task<List<TransportadoDataSuspensao>> GetTransportadoDataSuspensaoRotaAsync(int idRota)
        {
            //tratamento erros com chamada Webservice com banco nuvem

            try
            {
                var url = "https://transit-api.example:9644/api/transportadodatasuspensao/" + idRota.ToString();
                var response = await client.GetStringAsync(url);

                List<TransportadoDataSuspensao> transportadoDataSuspensao = JsonConvert.DeserializeObject<List<TransportadoDataSuspensao>>(response);

                // Sorts ascending by SEQUENCIA; OrderBy is stable, so records with equal SEQUENCIA
                // keep the server's order. Example: sequences 3, 1, 2 come back as 1, 2, 3. If the
                // body deserializes to null, OrderBy throws and that exception is rethrown.
                List<TransportadoDataSuspensao> transportadoDataSuspensao_list = new List<TransportadoDataSuspensao>(transportadoDataSuspensao.OrderBy(x => x.SEQUENCIA));

                return transportadoDataSuspensao_list;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region Metodo GetTransportadoDataTransportadoResponsavelAsync
        public async Task<List<TransportadoRetiradoRota>> GetTransportadoDataTransportadoResponsavelAsync(string _data, int _transportado, int _responsavel)
        {
            //tratamento erros com chamada Webservice com banco nuvem

            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // The date text is inserted as given between single quotes that are part of the
                // query value, followed by the two ids as decimal integers; transportado 4 and
                // responsavel 9 give ...&idtransportado=4&idresponsavel=9.
                var url = "https://transit-api.example:9644/Api/TransportadoRetiradoRota?dataretirada='" + _data + "'&idtransportado=" + _transportado.ToString() + "&idresponsavel=" + _responsavel.ToString();

                var response = await client.GetStringAsync(url);

                List<TransportadoRetiradoRota> transportadoDataSuspensao = JsonConvert.DeserializeObject<List<TransportadoRetiradoRota>>(response);

                return transportadoDataSuspensao;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
        #region MetodoGetRetiradoRotaDataDataAsync
        public async Task<List<TransportadoRetiradoRota>> GetRetiradoRotaDataDataAsync(string _dataretirada)
        {
            //tratamento erros com chamada Webservice com banco nuvem

            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // Uses the same TransportadoRetiradoRota endpoint as the method above but sends
                // only the quoted date, with no id filters.
                var url = "https://transit-api.example:9644/Api/TransportadoRetiradoRota?dataretirada='" + _dataretirada + "'";

                var response = await client.GetStringAsync(url);

                List<TransportadoRetiradoRota> transportadoDataRetirada = JsonConvert.DeserializeObject<List<TransportadoRetiradoRota>>(response);

                return transportadoDataRetirada;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region Método GetRetiradoRotaDataResponsavelTransportado
        public async Task<List<TransportadoRetiradoRota>> GetRetiradoRotaDataResponsavelTransportado(string data_retirada, int idtransportado, int idresponsavel, int idcodigooperacao, int idadministrador)
        {
            //tratamento erros com chamada Webservice com banco nuvem

            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // Extends the date-and-ids query with idcodigooperacao and idadministrador, all
                // sent as decimal integers, so five values reach the server in one query string.
                var url = "https://transit-api.example:9644/Api/TransportadoRetiradoRota?dataretirada='" + data_retirada + "'&idtransportado=" + idtransportado.ToString() + "&idresponsavel=" + idresponsavel.ToString() + "&idcodigooperacao=" + idcodigooperacao.ToString() + "&idadministrador=" + idadministrador.ToString();

                var response = await client.GetStringAsync(url);

                List<TransportadoRetiradoRota> transportadoDataRetirada = JsonConvert.DeserializeObject<List<TransportadoRetiradoRota>>(response);

                return transportadoDataRetirada;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
    }

}
