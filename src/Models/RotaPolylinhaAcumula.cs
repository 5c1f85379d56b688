/*
 * Holds the same polyline fields as RotaPolyLinhas in lower case, without a key id of its own.
 */
namespace VelnoZa.Models
{
    public class RotaPolylinhaAcumula
    {
        public int sequencia { get; set; }
        public int id_rota { get; set; }
        public int seq_inicial { get; set; }
        public int seq_final { get; set; }
        public string point { get; set; }
        public double distancia { get; set; }
        public double tempo { get; set; }

    }
}
