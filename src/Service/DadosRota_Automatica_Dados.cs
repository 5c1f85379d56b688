/*
 * Fetches automatic-route data rows for one shift, region, weekday and admin user from a remote
 * HTTP API and deserializes the returned JSON array with Newtonsoft.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using VelnoZa.Models;
using System.Threading.Tasks;
using Plugin.Messaging;
using System.Net.Http.Headers;
using WebApiAplication.Models;

namespace VelnoZa.Service
{
    public class DadosRota_Automatica_Dados
    {
        HttpClient client = new HttpClient();


        /// <summary> /// Busca os dados da Rota em RotaAutomatica_Dados on View /// </summary> 

        public async Task<List<Rota_Automatica_Dados>> GetDados_Rota_Automatica_Async(int _id_turno, int _id_regiao, int _id_dia_semana,
            int _id_usuario_adm)
        {
            try
            {
                // All four ids are appended as query parameters, and no Authorization header is
                // set on this client before the call.
                string url = $"https://transporte-api.example:9644/api/Rota_Automatica_Dados?_id_turno=" + _id_turno.ToString() +
                     "&_id_regiao=" + _id_regiao.ToString() + "&_id_dia_semana=" + _id_dia_semana.ToString()
                     + "&_id_usuario_adm=" + _id_usuario_adm.ToString();

                string response = await client.GetStringAsync(url);

                List<Rota_Automatica_Dados> rota = JsonConvert.DeserializeObject<List<Rota_Automatica_Dados>>(response);

                return rota;

            }
            catch (Exception ex)
            {
                // Status, network and JSON errors propagate to the caller instead of producing a
                // null list.
                throw ex;
            }
        }
    }
}
