/*
 * Holds one contract's billing terms as settable fields: the parties, the instalment count and
 * value, and dates kept as strings. Integer flags and percentages cover charge sending, due-date
 * alerts, readjustment, late fines and daily interest. The SN flags are plain ints, and nothing
 * here limits their range. A computed label combines the contract number with an active or ended
 * status taken from the suspension date.
 */
using System;

namespace VelnoZa.Models
{
    public class Contrato
    {

        public int ID_CONTRATO { get; set; }
        public int ID_RESPONSAVEL { get; set; }
        public int ID_TRANSPORTADO { get; set; }
        public string DATA_FIRMADO { get; set; }
        public int QUANTIDADE_PARCELA { get; set; }
        public double VALOR_CONTRATO { get; set; }
        public string DATA_PRIMEIRO_VENCIMENTO { get; set; }
        public string DATA_SUSPENSAO { get; set; }
        public int ENVIA_COBRACA_SN { get; set; }
        public int DIAS_PRAZO_ENVIO_COBRANCA { get; set; }
        public int REENVIO_APOS_DIAS { get; set; }
        public string DATA_ULTIMO_ENVIO_COBRANCA { get; set; }
        public int ENVIAR_ALERTA_VENCIMENTO_SN { get; set; }
        public int ALERTA_DIAS_ANTES_VENCIMENTO { get; set; }
        public int REAJUSTE_SN { get; set; }
        public string REAJUSTE_PARTIR_DE { get; set; }
        public double REJUSTE_PERCENTUAL { get; set; }
        public double REAJUSTE_VALOR { get; set; }
        public int MULTA_PG_ATRASO_SN { get; set; }
        public double PERCENTUAL_MULTA_DIARIA { get; set; }
        public int JUROS_PG_ATRASO_SN { get; set; }
        public double PERCENTUAL_JUROS_DIARIO { get; set; }
        /// <summary>
        /// Any DATA_SUSPENSAO other than exactly String.Empty counts as ended, and that includes
        /// null. So a contract whose suspension date was never set reads ENCERRADO. Example:
        /// ID_CONTRATO 7 with DATA_SUSPENSAO "" gives "N° Contrato: 7   Status: ATIVO".
        /// </summary>
        public string CONTRATO_STATUS
        {
            get
            {
                // Aqui definimos a regra de negócio para o valor da nova propriedade
                if (DATA_SUSPENSAO != String.Empty)
                    return $"{"N° Contrato: "+ID_CONTRATO+"   Status: ENCERRADO"}";
                else
                    return $"{"N° Contrato: " + ID_CONTRATO + "   Status: ATIVO"}";


            }
        }

    }
}
