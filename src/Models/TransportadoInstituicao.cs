/*
 * Links id_transportado to id_instituicao with a tx_descricao text. These names are lower-case,
 * unlike most sibling models.
 */
namespace VelnoZa.Models
{
    public class TransportadoInstituicao
    {
        public int id_transportado { get; set; }
        public int id_instituicao { get; set; }
        public string tx_descricao { get; set; }
    }
}
