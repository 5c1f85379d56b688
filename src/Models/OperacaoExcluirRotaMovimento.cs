/*
 * Names an institution and a route movement, with a flag marking it as not to be removed.
 */
namespace VelnoZa.Models
{
    public class OperacaoExcluirRotaMovimento
    {
        public int ID_INSTITUICAO { get; set; }
        public int ID_ROTA_MOVIMENTO { get; set; }
        public bool BLN_NAO_REMOVER { get; set; }
    }
}
