/*
 * Stores one time and distance value for an origin and destination pair, tied to a route, a
 * transportado, an institution and a SEQUENCIA position. Coordinates are strings while TEMPO and
 * DISTANCIA are decimals.
 */
namespace VelnoZa.Models
{
    public class TempoDistanciaRota
    {
        public int ID_TEMPO_DISTANCIA_ROTA { get; set; }
        public int ID_ROTA { get; set; }
        public int ID_TRANSPORTADO { get; set; }
        public int ID_INSTITUICAO { get; set; }
        public string LATITUDE_ORIGEM { get; set; }
        public string LONGITUDE_ORIGEM { get; set; }
        public string LATITUDE_DESTINO { get; set; }
        public string LONGITUDE_DESTINO { get; set; }
        public int SEQUENCIA { get; set; }
        public decimal TEMPO { get; set; }
        public decimal DISTANCIA { get; set; }
    }


}
