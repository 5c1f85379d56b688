/*
 * Describes one overdue instalment: student name, contract and instalment numbers, amount, due
 * date text and days late. It also carries the responsible person's token, email, name and mobile.
 * COBRAR is typed object, so any value can be stored there, and TITULO_COLUNA and COBRAR_VISIVEL
 * are set on their own.
 */
namespace VelnoZa.Models
{
    public class Contrato_Parcela_Atraso
    {
        public int ID_CONTRATO { get; set; }
        public string NOME_ALUNO { get; set; }
        public int NUMERO_PARCELA { get; set; }
        public double VALOR_PARCELA { get; set; }
        public string DATA_VENCIMENTO { get; set; }
        public int DIAS_ATRASO { get; set; }
        public string TOKEN { get; set; }
        public string E_MAIL_RESPONSAVEL { get; set; }
        public string TX_RESPONSAVEL { get; set; }
        public string TELEFONE_CELULAR_RESPONSAVEL { get; set; }
        public string VALOR_FORMATADO
        {
            get
            {
                return $"{VALOR_PARCELA.ToString("C")}";

            }
        }

        public string TITULO_COLUNA { get; set; }
        public object COBRAR { get; set; }
        public bool COBRAR_VISIVEL { get; set; }

    }
}
