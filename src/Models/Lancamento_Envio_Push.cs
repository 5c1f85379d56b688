/*
 * Holds an entry's category, date and odometer, with its repeat interval in kilometres and in
 * days. It also carries a target mileage and a target date.
 */
namespace VelnoZa.Models
{
   public class Lancamento_Envio_Push
    {
        public int ID_RUBRICA { get; set; }
        public string RUBRICA_DESCRICAO { get; set; }
        public string LANCAMENTO_DATA { get; set; }
        public long LANCAMENTO_ODOMETRO { get; set; }
        public int LANCAMENO_REPETIR_KM { get; set; }
        public int LANCAMENO_REPETIR_DIA { get; set; }
        public int META_KM { get; set; }
        public string META_DATA { get; set; }
    }
}
