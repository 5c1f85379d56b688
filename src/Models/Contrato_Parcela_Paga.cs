/*
 * Describes one paid instalment, with its due and payment dates kept as strings.
 */
namespace VelnoZa.Models
{
    public class Contrato_Parcela_Paga
    {
        public int ID_CONTRATO { get; set; }
        public string NOME_ALUNO { get; set; }
        public int NUMERO_PARCELA { get; set; }
        public double VALOR_PARCELA { get; set; }
        public double VALOR_PAGO { get; set; }
        public string DATA_VENCIMENTO { get; set; }
        public string DATA_PAGAMENTO { get; set; }

        /// <summary>
        /// Formats the paid amount, not the instalment amount, in the current culture's currency
        /// pattern.
        /// </summary>
        public string VALOR_FORMATADO
        {
            get
            {
                return $"{VALOR_PAGO.ToString("C")}";

            }
        }
    }
}
