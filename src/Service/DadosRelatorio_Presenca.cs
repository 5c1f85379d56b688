/*
 * Requests the presence report for a date range, a school and an administrator, and returns the
 * rows as WebApiAplication.Models.RelatorioPresenca. The token is set on the instance's HttpClient
 * first, and any failure is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using VelnoZa.Models;
using Newtonsoft.Json;
using System.Threading.Tasks;

using VelnoZa;
using WebApiAplication.Models;

namespace VelnoZa.Service
{
    public class DadosRelatorio_Presenca
    {
        private HttpClient client = new HttpClient();

        public async Task<List<WebApiAplication.Models.RelatorioPresenca>> GetRelatorioPresencaAsync(string _data_inicial, string _data_final, int _id_escola, int _id_administrador)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // The dates are escaped and wrapped in single quotes, which are sent literally. A
                // null date becomes empty; for example, a null start date sends _data_inicial=''.
                // The integer ids are appended as plain digits.
                var url = "https://api.transporte.example:9644/api/RelatorioPresenca?_data_inicial='" + Uri.EscapeDataString(_data_inicial ?? string.Empty) + "'&_data_final='" + Uri.EscapeDataString(_data_final ?? string.Empty) + "'&_id_escola=" + _id_escola.ToString() + "&_id_administrador=" + _id_administrador.ToString();
                var response = await client.GetStringAsync(url);
                var relatorio = JsonConvert.DeserializeObject<List<WebApiAplication.Models.RelatorioPresenca>>(response);

                return relatorio;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
