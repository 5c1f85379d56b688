/*
 * Holds one vehicle ledger entry: category, date text, amount, odometer, litres, price per litre
 * and repeat settings by kilometre and day. It derives a display date, a currency string and a
 * colour. DATA_REGISTRO parses the date text again on every read.
 */
using System;

namespace VelnoZa.Models
{
    public class Lancamento
    {

        public int ID_LANCAMENTO { get; set; }
        public string RUBRICA_DESCRICAO { get; set; }
        public int ID_RUBRICA { get; set; }
        public int ID_VEICULO { get; set; }
        public string LANCAMENTO_DATA { get; set; }
        public double LANCAMENTO_VALOR { get; set; }
        public long LANCAMENTO_ODOMETRO { get; set; }
        public int LANCAMENTO_COMPLETOU { get; set; }
        public double LANCAMENTO_LITROS { get; set; }
        public double LANCAMENTO_VALOR_LITRO { get; set; }
        public int LANCAMENTO_REPETIR { get; set; }
        public long LANCAMENO_REPETIR_KM { get; set; }
        public int LANCAMENO_REPETIR_DIA { get; set; }
        public string LANCAMENTO_TX_VEICULO { get; set; }
        public int RUBRICA_CREDITO_DEBITO { get; set; }

        public string DATA_REGISTRO
        {
            get
            {
                // Parses with the pt-BR culture, so day comes before month: "05/03" keeps day 5
                // and month 3, and the output is "05-03-yyyy". A null or unparseable
                // LANCAMENTO_DATA throws here.
                DateTime DTLANCAMENTO_DATA = DateTime.Parse(LANCAMENTO_DATA, new System.Globalization.CultureInfo("pt-BR", true));
                return $"{String.Format("{0:dd-MM-yyyy}", DTLANCAMENTO_DATA)}";
            }
        }

        public string VALOR_FORMATADO
        {
            get
            {
                // Uses the current culture's currency pattern, so the symbol follows the device
                // locale.
                return $"{LANCAMENTO_VALOR.ToString("C")}";
                
            }
        }


        public string LancamentoCor
        {
            get
            {
                // Only the value 1 gives red. Any other value, including 0, gives green.
                if (RUBRICA_CREDITO_DEBITO == 1)
                    return "Red";
                else
                    return "Green";
            }
        }



    }
}
