/*
 * Pairs an integer IdTipo with a Descricao string and holds no logic.
 */
namespace VelnoZa.Models
{
    public class TipoPagamento
    {
        public int IdTipo { get; set; }
        public string Descricao { get; set; }
    }
}
