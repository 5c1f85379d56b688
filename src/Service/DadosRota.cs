/*
 * Wraps the route endpoints of the API: it reads all routes, one route by id or description, a
 * driver's routes and an administrator's routes, and it creates, updates and deletes RotaCL
 * records. Every method first sets the bearer token on the instance's shared HttpClient, then
 * sends one request and converts JSON with Newtonsoft.Json. The two single-route lookups return
 * null on any failure, while the list reads and the writes rethrow. Each write also turns a
 * non-success status into an exception naming the operation.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VelnoZa.Models;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;

namespace VelnoZa.Service
{
    public class DadosRota
    {
        /// <summary>
        /// Shared by all methods of this instance; the Authorization header on
        /// DefaultRequestHeaders persists between calls and is overwritten at the start of each
        /// one.
        /// </summary>
        HttpClient client = new HttpClient();

        /// <summary>
        /// Returns every route the endpoint serves, with no filter. Failures are rethrown,
        /// including non-success statuses raised by GetStringAsync.
        /// </summary>
        public async Task<List<RotaCL>> GetRotaAsync()
        {
            try
            {
                client.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transit-api.example:9644/api/rota/";
                    var response = await client.GetStringAsync(url);
                    var rota = JsonConvert.DeserializeObject<List<RotaCL>>(response);
                    return rota;
                                  
            }
            catch (Exception ex) 
            {   
                    throw ex;
            }
        }

        /// <summary>
        /// Fetches one route with its id in the path, so 8 gives /api/rota/8. Any failure, a
        /// not-found status included, yields null instead of an exception.
        /// </summary>
        public async Task<RotaCL> GetRotaCodigoAsync(int _id_codigo)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transit-api.example:9644/api/rota/"+_id_codigo.ToString();
                var response = await client.GetStringAsync(url);
                var rotacl = JsonConvert.DeserializeObject<RotaCL>(response);
                return rotacl;
            }
            catch (Exception ) {

                return null;
            }
        }

        /// <summary>
        /// Finds one route by description for an administrator. The description is escaped and
        /// wrapped in literal quotes, so "Rota A" with administrator 2 gives
        /// ?desc='Rota%20A'&amp;idusuarioadministrador=2, and a null description is sent as ''.
        /// Returns null on any failure.
        /// </summary>
        public async Task<RotaCL> GetRotarDescricaoAsync(string rotadescricao, int id_adm)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization =
                  new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transit-api.example:9644/api/Rota?desc='" + Uri.EscapeDataString(rotadescricao ?? "") + "'";
                url = url + "&idusuarioadministrador=" + id_adm.ToString();
                var response = await client.GetStringAsync(url);
                var rotacl = JsonConvert.DeserializeObject<RotaCL>(response);
                return rotacl;
            }
            catch (Exception)
            {

                return null;
            }
        }

        //Method to get the driver's routes / Método para obter as rotas do motorista
        public async Task<List<RotaCL>> GetRotarCondutorAsync(int idcondutor)
        {
            
            // Requests the routes for the given driver id through the condutor query parameter and
            // rethrows any failure.
            try
            {
                client.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);


               
                
                //Obtains information about the Driver / Obtiene información del conductor

                string url = "https://transit-api.example:9644/api/Rota?condutor= " + idcondutor.ToString();
                var response = await client.GetStringAsync(url);
                var rota = JsonConvert.DeserializeObject<List<RotaCL>>(response);

                return rota;
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Lists routes for an administrator. The flag is appended with bool.ToString, which yields
        /// True or False, so administrator 2 with true gives
        /// ?idusuarioadministrador=2&amp;blnadministrador=True.
        /// </summary>
        public async Task<List<RotaCL>> GetRotasAdministrador(int idusuarioadministrador, bool blnadministrador)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                string url = "https://transit-api.example:9644/api/Rota?idusuarioadministrador=" + idusuarioadministrador.ToString() + "&blnadministrador=" + blnadministrador.ToString();
                  
                var response = await client.GetStringAsync(url);
                    var rota = JsonConvert.DeserializeObject<List<RotaCL>>(response);

                    return rota;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Posts the route as UTF-8 JSON to /api/rota/{ID_ROTA}. A non-success status becomes an
        /// exception with the inclusion-error message, which the catch passes on unchanged.
        /// </summary>
        public async Task AddRotaAsync(RotaCL rota)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization =
               new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                //Add Route with API / Agregar Ruta con API
                string url = "https://transit-api.example:9644/api/rota/{0}";

                var uri = new Uri(string.Format(url, rota.ID_ROTA));
                var json = JsonConvert.SerializeObject(rota);
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                response = await client.PostAsync(uri, content);

                if (!response.IsSuccessStatusCode)
                {

                    throw new Exception("Erro ao incluir rota");

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Same as AddRotaAsync, but with PUT to the id-based URL and the update-error message.
        /// </summary>
        public async Task UpdateRotaAsync(RotaCL rota)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                //Update Route with API / Actualizar Ruta con API
                string url = "https://transit-api.example:9644/api/rota/{0}";

                var uri = new Uri(string.Format(url, rota.ID_ROTA));
                var json = JsonConvert.SerializeObject(rota);
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                response = await client.PutAsync(uri, content);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao atualizar rota");

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Deletes by the id in the path. Unlike DeletarResponsavelAsync, it checks the status and
        /// raises the deletion-error message when the status is not a success.
        /// </summary>
        public async Task DeletarRotaAsync(RotaCL rota)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);

                //Delete Route with API / Eliminar Ruta con API
                string url = "https://transit-api.example:9644/api/rota/{0}";

                var uri = new Uri(string.Format(url, rota.ID_ROTA));

                HttpResponseMessage response = await client.DeleteAsync(uri);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao excluir rota");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
    }
}
