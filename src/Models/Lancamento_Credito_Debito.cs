/*
 * Holds one credit or debit total for a description and type within a month, given as a name, a
 * number and a year.
 */
namespace VelnoZa.Models
{
    public class Lancamento_Credito_Debito
    {
        public string DESCRICAO { get; set; }
        public int TIPO { get; set; }
        public double VALOR { get; set; }
        public double VALOR_PARCELA { get; set; }
        public string MES { get; set; }
        public int MES_NUMERO { get; set; }
        public int ANO { get; set; }
    }
}
