/*
 * Holds one GPS route segment: a route id, a timestamp string, start and end sequence numbers and
 * codes, start, end and obtained coordinates as text, and a record type. DadosRotaGpsMotoristaBK
 * has the same fields under _BK names.
 */
namespace VelnoZa.Models
{
   public class RotaGpsMotorista
    {
        public int ID_ROTA_GPS_MOTORISTA { get; set; }
        public int ID_ROTA { get; set; }
        public string DATA_HORA_MOVIMENTO { get; set; }
        public int SEQ_INICIAL { get; set; }
        public int SEQ_FINAL { get; set; }
        public int COD_INICIAL { get; set; }
        public int COD_FINAL { get; set; }
        public string LATITUDE_INICIAL { get; set; }
        public string LONGITUDE_INICIAL { get; set; }
        public string LATITUDE_FINAL { get; set; }
        public string LONGITUDE_FINAL { get; set; }
        public string LATITUDE_OBTIDA { get; set; }
        public string LONGITUDE_OBTIDA { get; set; }
        public string TIPO_REGISTRO { get; set; }
    }
}
