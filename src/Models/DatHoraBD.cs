/*
 * Holds four date strings: the current date and the next-month date, each with and without the
 * time.
 */
namespace VelnoZa.Models
{
   public class DatHoraBD
    {
        public string DATA_ATUAL_HORA { get; set; }
        public string DATA_PROXIMO_MES_HORA { get; set; }
        public string DATA_ATUAL { get; set; }
        public string DATA_PROXIMO_MES { get; set; }
    }
}
