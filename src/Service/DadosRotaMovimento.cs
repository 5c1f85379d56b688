/*
 * Fetches lists of route-movement records and grouped movement summaries from a remote HTTP API,
 * and posts or deletes single movements. Every method first copies the current
 * App.Token_Seguranca_Jwt into the shared client's default Authorization header, so the next
 * request uses the token held at that moment. Query parameters are concatenated into the URL with
 * date strings wrapped in single quotes. Errors are rethrown to the caller rather than returned as
 * null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using Newtonsoft.Json;
using VelnoZa.Models;
using System.Net.Http.Headers;

namespace VelnoZa.Service
{
    class DadosRotaMovimento
    {
        /// <summary>
        /// Shared by all methods; because the bearer header lives in DefaultRequestHeaders it stays
        /// set on this client after each call.
        /// </summary>
        HttpClient client = new HttpClient();


        public async System.Threading.Tasks.Task<List<RotaMovimento>> GetRotaMovimentoIdDataAsync(int _id, string _datamovimento)
        {
            try
            {
                // Set on every call rather than once, so the request always carries whatever token
                // App holds at that moment.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                // The date text is inserted as given between single quotes; for id 5 and date text
                // d the query becomes ?idtransportado=5&datamovimento='d'.
                string url = $"https://transporte-api.example:9644/api/RotaMovimento?idtransportado=" + _id.ToString() + "&datamovimento='" + _datamovimento + "'";
                string response = await client.GetStringAsync(url);
                List<RotaMovimento> rota_movimento = JsonConvert.DeserializeObject<List<RotaMovimento>>(response);
                return rota_movimento;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async System.Threading.Tasks.Task<List<RotaMovimento>> GetRotaTipoMovimentoData(int _id_rota_abertura, int _tipo_movimento, string _data_movimento, int _id_instituicao)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                // Puts the route id, movement type, quoted date and institution id into the query,
                // with _sequencia fixed at 0.
                string url = $"https://transporte-api.example:9644/api/RotaMovimento?_id_rota=" + _id_rota_abertura.ToString() 
                    + "&_tipo_movimento=" + _tipo_movimento.ToString() + "&_data_movimento='" + _data_movimento 
                    + "'&_id_instituicao=" + _id_instituicao.ToString() + "&_sequencia=0";

                string response = await client.GetStringAsync(url);
                List<RotaMovimento> rota_movimento = JsonConvert.DeserializeObject<List<RotaMovimento>>(response);
                return rota_movimento;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async System.Threading.Tasks.Task<List<RotaMovimentoAgrupaTipoMovimento>> GetAgruparTipoMovimento(int _id_rota, string _data_movimento, int _id_instituicao, int id_rota_abertura)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                // Same pattern as the movement query but against the grouping endpoint, with the
                // route-opening id sent as int_id_rotaabertura and _sequencia fixed at 99.
                string url = $"https://transporte-api.example:9644/api/RotaMovimentoAgrupaTipoMovimento?_id_rota=" + _id_rota.ToString() 
                    + "&_data_movimento='" + _data_movimento + "'&_id_instituicao=" + _id_instituicao.ToString() + "&int_id_rotaabertura=" + id_rota_abertura.ToString() + "&_sequencia=99";

                string response = await client.GetStringAsync(url);
                // The body must be a JSON array; an object or malformed text makes
                // DeserializeObject throw, which the catch below rethrows.
                List<RotaMovimentoAgrupaTipoMovimento> rota_movimentoagrupado = JsonConvert.DeserializeObject<List<RotaMovimentoAgrupaTipoMovimento>>(response);

                return rota_movimentoagrupado;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary> /// Inclui movimento do tipo Embarque ou Desembarque na Rota /// </summary> 
        public async System.Threading.Tasks.Task AddRotaMovimentoAsync(RotaMovimento rotamovimento)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                var uri = new Uri(string.Format("https://transporte-api.example:9644/api/RotaMovimento/{0}", rotamovimento.ID_ROTA_MOVIMENTO));
                var json = JsonConvert.SerializeObject(rotamovimento);

                StringContent content = new StringContent(json, Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;

                response = await client.PostAsync(uri, content);

                // A non-success status becomes an exception here and then passes through the
                // catch, so callers see the task fail.
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao incluir movimentação na rota");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public async System.Threading.Tasks.Task DeletarRotaMovimentoAsync(RotaMovimento rotamovimento)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                // The movement is addressed only by its ID_ROTA_MOVIMENTO in the path; no body is
                // sent with the delete.
                var uri = new Uri(string.Format("https://transporte-api.example:9644/api/RotaMovimento/{0}", rotamovimento.ID_ROTA_MOVIMENTO));

                await client.DeleteAsync(uri);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }


}
