/*
 * Link record between ID_TRANSPORTADO and ID_RESPONSAVEL, with its own key and a TX_TRANSPORTADO
 * text.
 */
namespace VelnoZa.Models
{
    public class TransportadoResponsavel
    {
        public int ID_TRANSPORTADO_RESPONSAVEL { get; set; }
        public int ID_TRANSPORTADO { get; set; }
        public int ID_RESPONSAVEL { get; set; }
        public string              TX_TRANSPORTADO { get; set; }
    }
}
