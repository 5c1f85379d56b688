/*
 * Queries the API for per-school student counts tied to a date, an institution and a route pair,
 * returning the deserialized list and rethrowing any failure. The class has no access modifier, so
 * it is internal to the assembly.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelnoZa.Models;
using Newtonsoft.Json;
using System.Net.Http;

namespace VelnoZa.Service
{
    class DadosRestricaoDataEscolaRotaQuantidadeAlunoEscola
    {
        HttpClient client = new HttpClient();

        public async Task<List<RestricaoDataEscolaRotaQuantidadeAlunoEscola>> GetRestricaoDataEscolaRotaQuantidadeAlunoEscolaAsync(string _data_abertura,int _id_instituicao, int _id_rota_abertura, int _id_rota)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization =
                 new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                // The date string is inserted verbatim between single quotes, without escaping,
                // and the ids are appended as integers. Institution 3, opening route 5 and route 9
                // add &_id_instituicao=3&_id_rota_abertura=5&_id_rota=9.
                string url = "https://transit-api.example:9644/api/RestricaoDataEscolaRotaQuantidadeAlunoEscolas?_data_abertura=" +
                    "'" + _data_abertura + "'" +"&_id_instituicao=" + _id_instituicao.ToString() + "&_id_rota_abertura=" + _id_rota_abertura.ToString()
                    + "&_id_rota=" + _id_rota.ToString();

                var response = await client.GetStringAsync(url);

                var quantidades = JsonConvert.DeserializeObject<List<RestricaoDataEscolaRotaQuantidadeAlunoEscola>>(response);
                return quantidades;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
