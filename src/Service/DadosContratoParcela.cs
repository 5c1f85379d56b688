/*
 * Wraps a REST resource for contract instalments (Contrato_Parcela) with one shared HttpClient,
 * offering one async method per call: reads deserialize a JSON body into model lists, and writes
 * serialize the model and send it with POST, PUT or DELETE. Every method first sets the client's
 * bearer Authorization header from App.Token_Seguranca_Jwt, so each request carries the token
 * current at call time. Add and update turn a non-success status into an exception with a
 * Portuguese message. Every method catches any exception and throws it again to the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using VelnoZa.Models;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace VelnoZa.Service
{
    public class DadosContratoParcela
    {
        /// <summary>
        /// One client per instance, reused by every method; its default headers persist between
        /// calls, which is why each method rewrites the Authorization header before sending.
        /// </summary>
        HttpClient client = new HttpClient();

        /// <summary>
        /// Fetches the instalments for the given id, which is sent as the id_contrato_parcela query
        /// parameter; for 42 the request is .../api/Contrato_Parcela?id_contrato_parcela=42.
        /// </summary>
        public async Task<List<Contrato_Parcela>> GetContratoIdParcela(int id_contrato)
        {

            try
            {

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var uri = "https://api-server.example:9644/api/Contrato_Parcela?id_contrato_parcela=" + id_contrato.ToString();
                // GetStringAsync throws HttpRequestException on a non-success status, so server
                // errors reach the catch block instead of being deserialized.
                var response = await client.GetStringAsync(uri);

                // The body is expected to be a JSON array; a body of null yields a null list
                // rather than an empty one.
                List<Contrato_Parcela> contratoparcelas = JsonConvert.DeserializeObject<List<Contrato_Parcela>>(response);

                return contratoparcelas;
            }
            catch (Exception ex)
            {
                // The caught exception goes back to the caller unchanged; nothing is logged or
                // wrapped here.
                throw ex;
            }


        }

        /// <summary>
        /// Posts the whole list as one JSON array, but the URL takes its id from the first element
        /// only, so an empty list fails with ArgumentOutOfRangeException before any request is
        /// sent.
        /// </summary>
        public async Task AddContratoParcelasAsync(List<Contrato_Parcela> contrato_parcela)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var uri = "https://api-server.example:9644/api/Contrato_Parcela/{0}";

                // With ID_CONTRATO_PARCELA 7 on the first item, the target becomes
                // .../api/Contrato_Parcela/7.
                var uriResponseMessage = new Uri(string.Format(uri, contrato_parcela[0].ID_CONTRATO_PARCELA));
                var json = JsonConvert.SerializeObject(contrato_parcela);
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage uriResponse = null;


                uriResponse = await client.PostAsync(uriResponseMessage, content);

                // PostAsync does not throw on error statuses, so the status is checked here to
                // surface a rejected insert as an exception.
                if (!uriResponse.IsSuccessStatusCode)
                    throw new Exception("Erro ao incluir contrato");

            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Sends one instalment with PUT to the path keyed by its ID_CONTRATO_PARCELA, with the
        /// full object serialized as the JSON body.
        /// </summary>
        public async Task UpdateContratoParcelaAsync(Contrato_Parcela contrato_parcela)
        {

            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var uri = "https://api-server.example:9644/api/Contrato_parcela/{0}";
                var uriResponseMessage = new Uri(string.Format(uri, contrato_parcela.ID_CONTRATO_PARCELA));
                var json = JsonConvert.SerializeObject(contrato_parcela);
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage uriResponse = null;

                uriResponse = await client.PutAsync(uriResponseMessage, content);

                // As with the insert, PutAsync returns error statuses without throwing, so this
                // check is what reports a failed update.
                if (!uriResponse.IsSuccessStatusCode)
                    throw new Exception("Erro ao atualizar parcela");
            }
            catch (Exception exc)
            {
                throw exc;
            }

        }

        /// <summary>
        /// Sends DELETE with no body to a path built from the instalment's ID_CONTRATO, so an
        /// instalment with ID_CONTRATO 3 targets .../api/Contrato_Parcela/3.
        /// </summary>
        public async Task DeletarParcelasContratoAsync(Contrato_Parcela contrato_parcela)
        {

            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var uri = "https://api-server.example:9644/api/Contrato_Parcela/{0}";
                var uriResponseMessage = new Uri(string.Format(uri, contrato_parcela.ID_CONTRATO));


                await client.DeleteAsync(uriResponseMessage); //chamar a API DELETE com url

            }
            catch (Exception exc)
            {
                throw exc;
            }

        }

        /// <summary>
        /// Lists overdue instalments for an administrator from a start date; the date string is
        /// appended exactly as given, wrapped in single quotes, so the caller controls its format.
        /// </summary>
        public async Task<List<Contrato_Parcela_Atraso>> GetContratoParcelaAtraso(int _id_administrador, string _data_inicial)
        {

            try
            {

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var uri = "https://api-server.example:9644/api/Contrato_Parcela?_id_administrador=" + _id_administrador.ToString() + "&_data_inicial='" + _data_inicial + "'";
                var response = await client.GetStringAsync(uri);

                List<Contrato_Parcela_Atraso> contratoparcelas_atraso = JsonConvert.DeserializeObject<List<Contrato_Parcela_Atraso>>(response);

                return contratoparcelas_atraso;
            }
            catch (Exception ex)
            {
                throw ex;
            }


        }

        /// <summary>
        /// Returns the same model type as the overdue query, but the request carries only the
        /// administrator id, with no date parameter.
        /// </summary>
        public async Task<List<Contrato_Parcela_Atraso>> GetContratoParcelaVencer(long _id_administrador)
        {

            try
            {

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var uri = "https://api-server.example:9644/api/Contrato_Parcela?_id_administrador=" + _id_administrador.ToString();
                var response = await client.GetStringAsync(uri);

                List<Contrato_Parcela_Atraso> contratoparcelas_atraso = JsonConvert.DeserializeObject<List<Contrato_Parcela_Atraso>>(response);

                return contratoparcelas_atraso;
            }
            catch (Exception ex)
            {
                throw ex;
            }


        }

        /// <summary>
        /// Lists paid instalments for an administrator within a period; both date strings go into
        /// the query wrapped in single quotes and are passed through without reformatting.
        /// </summary>
        public async Task<List<Contrato_Parcela_Paga>> GetContratoParcelaPaga(long _id_administrador, string data_inicio, string data_fim)
        {

            try
            {

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var uri = "https://api-server.example:9644/api/Contrato_Parcela?_id_administrador=" 
                           + _id_administrador.ToString() + "&_data_inicio='" + data_inicio + "'&_data_fim='" + data_fim + "'" ;
                var response = await client.GetStringAsync(uri);

                List<Contrato_Parcela_Paga> contratoparcela_paga = JsonConvert.DeserializeObject<List<Contrato_Parcela_Paga>>(response);

                return contratoparcela_paga;
            }
            catch (Exception ex)
            {
                throw ex;
            }


        }

        /// <summary>
        /// Overload that sends the same period query as GetContratoParcelaPaga with bln_vencer=true
        /// appended, and deserializes into the paid-instalment model type.
        /// </summary>
        public async Task<List<Contrato_Parcela_Paga>> GetContratoParcelaVencer(long _id_administrador, string data_inicio, string data_fim, bool bln_vencer)
        {

            try
            {

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                var uri = "https://api-server.example:9644/api/Contrato_Parcela?_id_administrador="
                           + _id_administrador.ToString() + "&_data_inicio='" + data_inicio + "'&_data_fim='" + data_fim + "'" + "&bln_vencer=true";
                var response = await client.GetStringAsync(uri);

                List<Contrato_Parcela_Paga> contratoparcela_paga = JsonConvert.DeserializeObject<List<Contrato_Parcela_Paga>>(response);

                return contratoparcela_paga;
            }
            catch (Exception ex)
            {
                throw ex;
            }


        }

    }
}
