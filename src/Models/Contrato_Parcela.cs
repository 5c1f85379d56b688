/*
 * Represents one contract instalment and derives display text and colours from its amounts, date
 * strings and paid flag. STATUS, PARCELACOR and Cor each parse the due date again on every read
 * and apply one rule: overdue when the due date is before today and BLNPAGAMENTO is false, paid
 * when the flag is set, otherwise neutral. Amounts are formatted with the current culture.
 */
using System;
using System.Drawing;
using Xamarin.Forms;

namespace VelnoZa.Models
{
    public class Contrato_Parcela
    {

        public int ID_CONTRATO_PARCELA { get; set; }
        public int ID_CONTRATO { get; set; }
        public int ID_RESPONSAVEL { get; set; }
        public int ID_TRANSPORTADO { get; set; }
        public int NUMERO_PARCELA { get; set; }
        public double VALOR_PARCELA { get; set; }
        public double JUROS_ATRASO { get; set; }
        public double MULTA_ATRASO { get; set; }
        public string DATA_VENCIMENTO { get; set; }
        public string DATA_PAGAMENTO { get; set; }
        public double VALOR_PAGO { get; set; }
        public int ID_MODALIDADE_PAGAMENTO { get; set; }
        public bool BLNPAGAMENTO { get; set; }
        /// <summary>
        /// Shows the paid amount when it is above zero. Otherwise it shows the instalment amount,
        /// with two decimals and no currency symbol. Example: VALOR_PAGO 0 and VALOR_PARCELA 150
        /// give "150.00", with the decimal separator set by the current culture.
        /// </summary>
        public string VALOR_FORMATADO
        {
            get
            {
                if (VALOR_PAGO > 0)
                    return $"{VALOR_PAGO.ToString("F")}";
                else
                    return $"{VALOR_PARCELA.ToString("F")}";

            }
        }
        /// <summary>
        /// Uses the current culture's currency pattern, so the symbol and separators follow the
        /// device locale.
        /// </summary>
        public string VALOR_PAGO_FORMATADO
        {
            get
            {
                return $"{VALOR_PAGO.ToString("C")}";

            }
        }
        public string VALOR_PARCELA_FORMATADO
        {
            get
            {
                return $"{VALOR_PARCELA.ToString("C")}";

            }
        }
        /// <summary>
        /// DATA_VENCIMENTO is a string, and strings ignore a format specifier in interpolation. The
        /// stored text therefore comes back unchanged, not reformatted as dd-MM-yyyy.
        /// </summary>
        public string DATA_FORMATADA
        {
            get
            {
                return $"{DATA_VENCIMENTO:dd-MM-yyyy}";
            }
        }
        /// <summary>
        /// Same as DATA_FORMATADA: the payment date text is returned as stored.
        /// </summary>
        public string DATA_PAGAMENTO_FORMATADA
        {
            get
            {
                return $"{DATA_PAGAMENTO:dd-MM-yyyy}";
            }
        }
        public string STATUS
        {
            get
            {
                // Turning now into dd-MM-yyyy text and parsing it back drops the time of day, so
                // an instalment due today is not yet overdue.
                var agora = DateTime.Now.ToString("dd-MM-yyyy");

                // Convert.ToDateTime parses with the current culture and throws FormatException on
                // unparseable text. Example: due the 10th, today the 15th, unpaid gives "Vencida";
                // the same instalment paid gives "Paga"; due the 20th and unpaid gives a single
                // space.
                if (Convert.ToDateTime(DATA_VENCIMENTO) < Convert.ToDateTime(agora) && BLNPAGAMENTO == false)
                    return "Vencida";
                if (BLNPAGAMENTO)
                    return "Paga";
                else
                    return " ";

            }
        }
        /// <summary>
        /// Same test as STATUS, returned as colour names for binding. The neutral case is
        /// lower-case "black".
        /// </summary>
        public string PARCELACOR
        {
            get
            {
                var agora = DateTime.Now.ToString("dd-MM-yyyy");

                if (Convert.ToDateTime(DATA_VENCIMENTO) < Convert.ToDateTime(agora) && BLNPAGAMENTO == false)
                    return "Red";
                if (BLNPAGAMENTO)
                    return "Green";
                else
                    return "black";

            }
        }
        /// <summary>
        /// Fully qualified because both System.Drawing and Xamarin.Forms, imported above, define a
        /// Color type. The bare name would be ambiguous.
        /// </summary>
        public System.Drawing.Color Cor
        {
            get
            {
                var agora = DateTime.Now.ToString("dd-MM-yyyy");

                if (Convert.ToDateTime(DATA_VENCIMENTO) < Convert.ToDateTime(agora) && BLNPAGAMENTO == false)
                    return System.Drawing.Color.Red;
                if (BLNPAGAMENTO)
                    return System.Drawing.Color.Green;
                else
                    return System.Drawing.Color.Black;

            }
        }
    }
}
