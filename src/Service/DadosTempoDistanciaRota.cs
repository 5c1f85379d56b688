/*
 * Wraps HTTP calls to a web API for route time and distance records: one read by code, one create
 * by POST and one delete. A single HttpClient per instance serves all three calls, and records
 * travel as JSON through Newtonsoft.Json. The read turns any failure into a null result, while the
 * create and delete let exceptions reach the caller.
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
    public class DadosTempoDistanciaRota
    {
        //instanciando classe HttpClient

        HttpClient client = new HttpClient();
        #region Metodo GetTempoDistanciaRotaAsync
        /// <summary>
        /// Returns null rather than an empty list on any failure, whether a network error, a
        /// non-success status raised by GetStringAsync or unreadable JSON, so callers must check
        /// for null before iterating.
        /// </summary>
        public async Task<List<TempoDistanciaRota>> GetTempoDistanciaRotaoAsync(int _id_codigo)
        {
            //tratamento erros com chamada Webservice com banco nuvem

            try
            {
                var url = "https://transit-api.example:9644/api/Tempo_Distancia_Rota/" + _id_codigo.ToString();
                var response = await client.GetStringAsync(url);

                List<TempoDistanciaRota> tempodistancia = JsonConvert.DeserializeObject<List<TempoDistanciaRota>>(response);

                return tempodistancia;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion
        #region Metodo AddTempoDistanciaRotaAsync

        public async Task AddTempoDistanciaRotaAsync(TempoDistanciaRota tempodistancia)
        {
            try
            {
                var url = "https://transit-api.example:9644/api/Tempo_Distancia_Rota/{0}";
                // The POST path carries ID_TEMPO_DISTANCIA_ROTA while the whole record travels in
                // the JSON body; an ID of 15 yields .../Tempo_Distancia_Rota/15.
                var uri = new Uri(string.Format(url, tempodistancia.ID_TEMPO_DISTANCIA_ROTA));
                var json = JsonConvert.SerializeObject(tempodistancia);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                response = await client.PostAsync(uri, content);
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao incluir tempo distância para rotas");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region Método DeletarTempoDistanciaRotaAsync

        public async Task DeletarTempoDistanciaRotaAsync(TempoDistanciaRota tempodistancia)
        {
            try
            {
                var url = "https://transit-api.example:9644/api/Tempo_Distancia_Rota/{0}";
                // Deletion is keyed by ID_ROTA, not by the record's own ID_TEMPO_DISTANCIA_ROTA,
                // and the response status is not inspected, so a non-success status returns
                // normally and only exceptions thrown by DeleteAsync reach the caller.
                var uri = new Uri(string.Format(url, tempodistancia.ID_ROTA));
                await client.DeleteAsync(uri);
            }
            catch (Exception ex) { throw ex; }
        }
        #endregion
    }
}
