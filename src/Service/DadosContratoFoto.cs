/*
 * Reads and writes the photo/signature record attached to a contract through the server's
 * Contrato_Foto API, keyed by the contract id. Each method resets the Bearer header from
 * App.Token_Seguranca_Jwt on this instance's HttpClient before its request. The GET deserializes
 * the JSON body, while POST and PUT send the object as JSON and throw on a non-success status.
 */
using System;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace VelnoZa.Service

{
    public class DadosContratoFoto
    {
        /// <summary>
        /// Shared by all three methods; the Authorization header is rewritten on each call, so a
        /// token changed in App is picked up on the next request.
        /// </summary>
        HttpClient client = new HttpClient();

        public async Task<Models.ContratoFoto> GetContratoFotoIdContrato(int id_contrato)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                // The lookup uses the contract id, not a photo id, so one ContratoFoto is returned
                // per contract.
                string url = "https://app-servidor.example:9644/api/Contrato_Foto?id_contrato=" + id_contrato.ToString();

                string response = await client.GetStringAsync(url);
                // A JSON null body yields a null ContratoFoto, which callers must check for.
                Models.ContratoFoto contratofoto = JsonConvert.DeserializeObject<Models.ContratoFoto>(response);
                return contratofoto;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task AddContratoAssinaturaAsync(Models.ContratoFoto contratofoto)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                string url = "https://app-servidor.example:9644/api/Contrato_Foto/{0}";
                // The route id comes from ID_CONTRATO; for example, ID_CONTRATO 15 posts to
                // /api/Contrato_Foto/15.
                var uri = new Uri(string.Format(url, contratofoto.ID_CONTRATO));

                var json = JsonConvert.SerializeObject(contratofoto);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = await client.PostAsync(uri, content);

                // PostAsync reports error statuses only through the response, so this check is
                // what makes a failed upload throw.
                if(!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao incluir a assinatura do contrato");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task UpdateContratoFotoAsync(Models.ContratoFoto contratofoto)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token_Seguranca_Jwt);
                string url = "https://app-servidor.example:9644/api/Contrato_Foto/{0}";
                var uri = new Uri(string.Format(url, contratofoto.ID_CONTRATO));

                var json = JsonConvert.SerializeObject(contratofoto);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                // The update uses the same contract-id route as the insert, with PUT instead of
                // POST.
                var response = await client.PutAsync(uri, content);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao atualizar a assinatura do contrato");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
