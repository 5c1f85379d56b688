/*
 * Holds one polyline piece of a route between a start and an end sequence, with its point text,
 * distance and time.
 */
namespace VelnoZa.Models
{
   public class RotaPolyLinhas
    {
        public int ID_ROTA_POLYLINHAS { get; set; }
        public int SEQUENCIA { get; set; }
        public int ID_ROTA { get; set; }
        public int SEQ_INICIAL { get; set; }
        public int SEQ_FINAL { get; set; }
        public string POINT { get; set; }
        public double DISTANCIA { get; set; }
        public double TEMPO { get; set; }
    }
}
