/*
 * Looks up Brazilian address data over HTTP, using ViaCEP for postal-code and street searches and
 * IBGE for states and their municipalities. Each method builds a URL from caller strings without
 * escaping, downloads it with the shared HttpClient and turns the JSON into model objects with
 * Json.NET.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Resources;
using Newtonsoft.Json;
using VelnoZa.Models;

namespace VelnoZa.Service
{
    public class DadosCep
    {
        /// <summary>
        /// One HttpClient per DadosCep instance is reused by every request below.
        /// </summary>
        private HttpClient client = new HttpClient();
        public async Task<CEP> GetCEP(String _strcep)
        {
            try
            {
                string url = @"http://viacep.com.br/ws/" + _strcep + "/json/";
                // GetStringAsync throws on a non-success status, and the catch passes that error
                // to the caller.
                string response = await client.GetStringAsync(url);
                CEP cep_UX = JsonConvert.DeserializeObject<CEP>(response);
                return cep_UX;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        public async Task<List<CEP>> GetEndereco(String _UF, String _cidade, String _logradouro)
        {
            try
            {
                // State, city and street fill three path segments in that order, and the reply is
                // a JSON array.
                string url = @"http://viacep.com.br/ws/" + _UF + "/" + _cidade + "/" + _logradouro + "/json/";
                string response = await client.GetStringAsync(url);
                List<CEP> cep_UX = JsonConvert.DeserializeObject<List<CEP>>(response);             
                return cep_UX;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        public async Task<List<UF>> GetUF()
        {
            try
            {
                // orderBy=nome asks IBGE to sort the states by name.
                string url = @"http://servicodados.ibge.gov.br/api/v1/localidades/estados/?orderBy=nome";                  
                string response = await client.GetStringAsync(url);
                List<UF> cep_UX = JsonConvert.DeserializeObject<List<UF>>(response);
                return cep_UX;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        public async Task<List<Cidade>> GetCdade(String _estado)
        {
            try
            {
                string url = @"http://servicodados.ibge.gov.br/api/v1/localidades/estados/";
                // The state argument becomes the path segment between estados/ and /municipios.
                url = url + _estado + "/municipios/?orderBy=nome";
                string response = await client.GetStringAsync(url);
                List<Cidade> cidade_UX = JsonConvert.DeserializeObject<List<Cidade>>(response);
                return cidade_UX;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
