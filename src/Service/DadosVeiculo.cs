/*
 * Client for the vehicle REST resource. GetVeiculoAsync reads a JSON list with GET. Add, update
 * and delete all go through EnviarAsync, which sends to the same URL, keyed by the vehicle's
 * ID_VEICULO, with POST, PUT or DELETE. One HttpClient per instance serves every call, and each
 * call first resets its Bearer header from App.Token_Seguranca_Jwt, so the token must be set
 * before any call.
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
    public class DadosVeiculo
    {
        HttpClient client = new HttpClient();

        const string url = "https://transporte-api.example:9644/api/veiculo/{0}";

        /// <summary>
        /// Veículos do administrador; com _id_veiculo 0 vêm todos, senão a lista só com esse veículo.
        /// </summary>
        public async Task<List<VeiculoCL>> GetVeiculoAsync(int _id_veiculo, int _id_usuario_administrador)
        {
            client.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
            // For vehicle 7 and administrator 3, the path ends in
            // veiculo/7?id_usuario_administrador=3.
            var response = await client.GetStringAsync(string.Format(url, _id_veiculo) + "?id_usuario_administrador=" + _id_usuario_administrador.ToString());
            return JsonConvert.DeserializeObject<List<VeiculoCL>>(response);
        }

        public async Task AddVeiculoAsync(VeiculoCL veiculo)
        {
            await EnviarAsync(HttpMethod.Post, veiculo, "Erro ao incluir veículo");
        }

        public async Task UpdateVeiculoAsync(VeiculoCL veiculo)
        {
            await EnviarAsync(HttpMethod.Put, veiculo, "Erro ao atualizar veículo");
        }

        public async Task DeletarVeiculoAsync(VeiculoCL veiculo)
        {
            await EnviarAsync(HttpMethod.Delete, veiculo, "Erro ao excluir veículo");
        }

        async Task EnviarAsync(HttpMethod metodo, VeiculoCL veiculo, string erro)
        {
            client.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
            HttpRequestMessage request = new HttpRequestMessage(metodo, new Uri(string.Format(url, veiculo.ID_VEICULO)));
            // DELETE sends no body, so the server gets only the id in the path.
            if (metodo != HttpMethod.Delete)
                request.Content = new StringContent(JsonConvert.SerializeObject(veiculo), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.SendAsync(request);
            // Any non-success status turns into an Exception carrying the caller's message, and
            // the response body is not read.
            if (!response.IsSuccessStatusCode)
                throw new Exception(erro);
        }
    }
}
