/*
 * Matches RotaGpsMotorista field for field under _BK names. It holds a route id, a timestamp
 * string, start and end sequence numbers and codes, start, end and obtained coordinates as text,
 * and a record type. The coordinates stay strings and need parsing for any numeric use.
 */
namespace VelnoZa.Models
{
   public class DadosRotaGpsMotoristaBK
    {
        public int ID_ROTA_BK { get; set; }
        public string DATA_HORA_MOVIMENTO_BK { get; set; }
        public int SEQ_INICIAL_BK { get; set; }
        public int SEQ_FINAL_BK { get; set; }
        public int COD_INICIAL_BK { get; set; }
        public int COD_FINAL_BK { get; set; }
        public string LATITUDE_INICIAL_BK { get; set; }
        public string LONGITUDE_INICIAL_BK { get; set; }
        public string LATITUDE_FINAL_BK { get; set; }
        public string LONGITUDE_FINAL_BK { get; set; }
        public string LATITUDE_OBTIDA_BK { get; set; }
        public string LONGITUDE_OBTIDA_BK { get; set; }
        public string TIPO_REGISTRO_BK { get; set; }
    }
}
