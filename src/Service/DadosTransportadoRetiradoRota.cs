/*
 * Calls a bearer-authenticated REST API for route pickup records over one shared HttpClient. Read
 * methods build a query URL by string concatenation, GET it and deserialize the JSON body into a
 * list. Add POSTs the serialized record, and Delete sends DELETE to a path keyed by the record's
 * ID. Every method first copies App.Token_Seguranca_Jwt into the client's default Authorization
 * header, so the token must be set before any call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using VelnoZa.Models;
using VelnoZa.Service;
using System.Net.Http;
using Newtonsoft.Json;

namespace VelnoZa.Service
{
    class DadosTransportadoRetiradoRota
    {
        /// <summary>
        /// One client per instance, reused by every method; each call overwrites its
        /// DefaultRequestHeaders, so concurrent calls on one instance share whatever header was set
        /// last.
        /// </summary>
        HttpClient client = new HttpClient();
        public async Task<List<TransportadoRetiradoRota>> GetTranportadoRetiradoRotaDataAsync(string _dataretirada)
        {
            try
            {
                // The header is set again on every call so a token replaced in App since the last
                // request is sent.
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // The date is appended as given, without quotes or URL encoding, unlike the other
                // query methods, which wrap it in single quotes.
                string url = "https://api.transporte.example:9644/api/TransportadoRetiradoRota?dataretirada=" + _dataretirada;


                // GetStringAsync throws HttpRequestException on a non-success status, so callers
                // see failures as exceptions rather than an empty list.
                var response = await client.GetStringAsync(url);
                // A JSON body of null deserializes to a null list, which is returned unchanged.
                List<TransportadoRetiradoRota> retiradoRota = JsonConvert.DeserializeObject<List<TransportadoRetiradoRota>>(response);

                return retiradoRota;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public async Task<List<TransportadoRetiradoRota>> GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(string _dataretirada, int _intTransportado, int _intResponsavel, int _codigooperacao,int idadministrador)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // Integers go in through ToString, so _intTransportado 5 and _intResponsavel 12
                // produce "&idtransportado=5&idresponsavel=12"; only the date is quoted.
                string url = "https://api.transporte.example:9644/api/TransportadoRetiradoRota?dataretirada='" + _dataretirada + "'&idtransportado=" + _intTransportado.ToString() + "&idresponsavel=" + _intResponsavel.ToString() + "&idcodigooperacao=" + _codigooperacao.ToString() + "&idadministrador="+ idadministrador.ToString();


                var response = await client.GetStringAsync(url);
                List<TransportadoRetiradoRota> retiradoRota = JsonConvert.DeserializeObject<List<TransportadoRetiradoRota>>(response);

                return retiradoRota;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<List<TransportadoRetiradoRota>> GetRetiradaPorDataRota(string _data_retirada, int _idrota)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // The route filter replaces the transportado and responsavel filters used by the
                // method above; the date keeps the single quotes.
                string url = "https://api.transporte.example:9644/api/TransportadoRetiradoRota?dataretirada='" + _data_retirada + "'&idrota=" + _idrota.ToString();


                var response = await client.GetStringAsync(url);
                List<TransportadoRetiradoRota> retiradoRota = JsonConvert.DeserializeObject<List<TransportadoRetiradoRota>>(response);

                return retiradoRota;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public async Task<List<RetiradoRotaStatusAusencia>> GetRetiradoRotaStatusAusenciaAsync(int _id_rota, string _data_movimento, int _id_instituicao)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // Query keys here keep their leading underscores, matching this endpoint's own
                // parameter names, unlike the TransportadoRetiradoRota calls.
                string url = "https://api.transporte.example:9644/api/RetiradoRotaStatusAusencia?_id_rota=" + _id_rota.ToString() + "&_data_movimento='" + _data_movimento + "'&_id_instituicao=" + _id_instituicao.ToString();


                var response = await client.GetStringAsync(url);
                List<RetiradoRotaStatusAusencia> retiradoRota = JsonConvert.DeserializeObject<List<RetiradoRotaStatusAusencia>>(response);

                return retiradoRota;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public async Task AddTransportadoRetiradoRotaAsync(TransportadoRetiradoRota transportadoretiradorota)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // The {0} placeholder takes ID_TRANSPORTADO_RETIRADO_ROTA, so the record's ID is
                // in the path as well as in the JSON body.
                string url = "https://api.transporte.example:9644/api/TransportadoRetiradoRota/{0}";

                // organiza a url informando o endpoint
                Uri uri = new Uri(string.Format(url, transportadoretiradorota.ID_TRANSPORTADO_RETIRADO_ROTA));

                //serializacao pois a api somente aceita o formato json 
                string json = JsonConvert.SerializeObject(transportadoretiradorota);
                // dados a serem enviados a classe httpcontent é apenas um basico nao somente json
                StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = null;

                // PostAsync does not throw on an error status, so the status check below is what
                // turns a rejected insert into an exception.
                response = await client.PostAsync(uri, content);

                if (!response.IsSuccessStatusCode)
                {
                    string ex = "Desculpe! Problema ao incluir a informação. Favor repetir o processo.";
                    // The message is in Portuguese and asks the user to repeat the operation;
                    // callers receive it as the exception's Message.
                    throw new Exception(ex);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Uses the same ID-keyed path as the insert, but sends no body; only the record's ID is
        /// read.
        /// </summary>
        public async Task DeletarTransporadoRetiradoRotaAsync(TransportadoRetiradoRota transportadoretiradorota)
        {
            try
            {
                //Valida Header
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://api.transporte.example:9644/api/TransportadoRetiradoRota/{0}";

                //Organiza URL
                Uri uri = new Uri(string.Format(url, transportadoretiradorota.ID_TRANSPORTADO_RETIRADO_ROTA));

                //Executa o metodo
                await client.DeleteAsync(uri);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
