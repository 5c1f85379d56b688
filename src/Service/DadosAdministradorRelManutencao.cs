/*
 * Reads, creates and removes an administrator's maintenance-report records through a REST endpoint
 * on a fixed HTTPS host. All three methods share one HttpClient. The read puts the emission date
 * and administrator id in the query string and turns the JSON reply into a model object. The write
 * and the delete put the record's administrator user id in the URL path.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using VelnoZa.Models;

namespace VelnoZa.Service
{
    public class DadosAdministradorRelManutencao
    {

        /// <summary>
        /// One instance per object is reused by all three methods instead of being created for each
        /// call.
        /// </summary>
        private HttpClient client = new HttpClient();
        public async Task<Administrador_Rel_Manutencao> GeRelatorioEnviadoAsync(string _data_emissao, int _id_administrador)
        {
            try
            {
                // The date goes inside single quotes exactly as passed; for example, id 7 ends the
                // URL with &_id_administrador=7.
                var url = "https://servidor.transporte.example:9644/api/AdministradorRelMan?_data_emissao='" + _data_emissao + "'&_id_administrador=" + _id_administrador;
                var response = await client.GetStringAsync(url);
                var administrador = JsonConvert.DeserializeObject<Administrador_Rel_Manutencao>(response);
                return administrador;
            }
            catch (Exception ex)
            {

                // Any failure (network, error status or bad JSON) reaches the caller as null, so
                // callers cannot tell a failed request from an empty result.
                return null;
            }
        }
        public async Task AddReletorioEnviadoAsync(Administrador_Rel_Manutencao relatorioenviado)
        {
            try
            {
                var uri_temp = "https://servidor.transporte.example:9644/api/AdministradorRelMan/{0}";
                // An ID_USUARIO_ADMINISTRADOR of 7 gives .../AdministradorRelMan/7, and the whole
                // record is also sent below as the JSON body.
                var uri = new Uri(string.Format(uri_temp, relatorioenviado.ID_USUARIO_ADMINISTRADOR));        

                var json = JsonConvert.SerializeObject(relatorioenviado);
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;

                response = await client.PostAsync(uri, content);
                               
                // A non-2xx status becomes an exception here, and the catch below rethrows it, so
                // the caller learns the insert failed.
                if (!response.IsSuccessStatusCode)
                {                    
                    throw new Exception("Erro ao incluir controle de relatorio de manutenção");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public async Task DeletarRelatorioEnviadoManAsync(Administrador_Rel_Manutencao relatorioenviado)
        {
            try
            {
                var uri_temp = "https://servidor.transporte.example:9644/api/AdministradorRelMan/{0}";
                var uri = new Uri(string.Format(uri_temp, relatorioenviado.ID_USUARIO_ADMINISTRADOR));
                // The returned status is not read, so only exceptions from the call itself reach
                // the caller.
                var response = await client.DeleteAsync(uri);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
