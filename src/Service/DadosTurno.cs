/*
 * Wraps REST calls for Turno records: one list query plus create, update and delete, all sharing
 * one HttpClient per instance. None of these methods sets an Authorization header, so requests go
 * out without a bearer token. Non-success statuses on writes are turned into exceptions with fixed
 * messages.
 */
using VelnoZa.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using Xamarin.Forms;

namespace VelnoZa.Service
{
    public class DadosTurno
    {
        /// <summary>
        /// Its default headers are never set in this class, so every request here carries no bearer
        /// token.
        /// </summary>
        HttpClient client = new HttpClient();

        public async Task<List<Turno>> GetTurnoAsync()
        {
            try
            {
                string url = $"https://transporte-api.example:9644/api/turno/";

                string response = await client.GetStringAsync(url);
                // The response must be a JSON array; a non-success status has already thrown
                // inside GetStringAsync.
                List<Turno> turno = JsonConvert.DeserializeObject<List<Turno>>(response);

                return turno;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Posts the serialized Turno to a path ending in its ID_TURNO, for example turno/3 when
        /// ID_TURNO is 3.
        /// </summary>
        public async Task AddTransportadoAsync(Turno turno)
        {
            try
            {
                string url = $"https://transporte-api.example:9644/api/turno/{turno.ID_TURNO}";
                string json = JsonConvert.SerializeObject(turno);
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

                HttpResponseMessage response = null;

                response = await client.PostAsync(url, content);

                // A failing status becomes an exception with a fixed message; the response body is
                // discarded.
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao incluir turno");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task UpdateTurnoAsync(Turno turno)
        {
            try
            {
                string url = $"https://transporte-api.example:9644/api/turno/{turno.ID_TURNO}";

                string json = JsonConvert.SerializeObject(turno);

                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;

                // Replaces the record at its own id path with the full serialized Turno.
                response = await client.PutAsync(url, content);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao atualizar turno");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task DeletarTurnoAsync(Turno turno)
        {
            try
            {
                string url = $"https://transporte-api.example:9644/api/turno/{turno.ID_TURNO}";

                HttpResponseMessage response = await client.DeleteAsync(url);

                // Here the delete status is checked, so a failing status raises instead of passing
                // silently.
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Erro ao excluir turno");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
