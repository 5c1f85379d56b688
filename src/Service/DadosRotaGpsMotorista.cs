/*
 * Reads, adds and deletes RotaGpsMotorista records through the RotaGpsMotoristas REST endpoint,
 * using one HttpClient per instance and Newtonsoft.Json for payloads. These methods set no
 * Authorization header on their client. The list query filters by route, sequence range and code
 * range and returns null on any failure, while insert and delete pass exceptions on to the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

using System.Net.Http;
using Newtonsoft.Json;
using Plugin.Connectivity;

using VelnoZa.Models;

namespace VelnoZa.Service
{
    public class DadosRotaGpsMotorista
    {
        HttpClient client = new HttpClient();

        public async Task<List<RotaGpsMotorista>> GetRotaGpsMotoristaaAsync(int _id_rota, int _seq_inicial, int _seq_final, int _cod_inicial, int _cod_final)
        {
            try
            {
                // All five integers go into the query string. For example, route 4, sequences 1 to
                // 10 and codes 0 to 99 give
                // ?_id=4&_seq_inicial=1&_seq_final=10&_cod_inicial=0&_cod_final=99. The route goes
                // as _id here but as _rota in the delete below.
                string url = "https://transit-server.example:9644/api/RotaGpsMotoristas?_id=" + _id_rota.ToString() + "&_seq_inicial=" + _seq_inicial.ToString() + "&_seq_final=" + _seq_final.ToString();
                url = url + "&_cod_inicial=" + _cod_inicial.ToString() + "&_cod_final=" + _cod_final.ToString();
                var response = await client.GetStringAsync(url);

                List<RotaGpsMotorista> rotagps = JsonConvert.DeserializeObject<List<RotaGpsMotorista>>(response);

                return rotagps;
            }
            catch (Exception)
            {
                return null;
            }

        }

        public async Task AddRotaGpsMotoristaAsync(RotaGpsMotorista rotagpsmotorista)
        {
            try
            {
                string _url = "https://transit-server.example:9644/api/RotaGpsMotoristas/{0}";

                // ID_ROTA_GPS_MOTORISTA fills {0} in the path, and the whole record is sent as
                // UTF-8 JSON.
                var uri = new Uri(string.Format(_url, rotagpsmotorista.ID_ROTA_GPS_MOTORISTA));

                var json = JsonConvert.SerializeObject(rotagpsmotorista);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
               
                    response = await client.PostAsync(uri, content);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao incluir dados de gps da rota");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public async Task DeletarRotaGpsMotoristaAsync(int _rota, int _seq_inicial, int _seq_final)
        {
            try
            {

                string url = "https://transit-server.example:9644/api/RotaGpsMotoristas";
                url = url + "?_rota=" + _rota.ToString(); 
                url = url + "&_seq_inicial=" + _seq_inicial.ToString();
                url = url + "&_seq_final=" + _seq_final.ToString();

                // The returned status is not examined, so only exceptions thrown by DeleteAsync
                // itself reach the caller.
                await client.DeleteAsync(url);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }




    }

}
