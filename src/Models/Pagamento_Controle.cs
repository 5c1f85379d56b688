/*
 * Records one deposit control entry for an administrator's device. It holds the typed control
 * number, the deposit and registration dates, a use-until date, a confirmed flag, a vehicle count
 * and an attempt count. Dates are strings that PAGAMENTO_VALIDADE parses under pt-BR on each read.
 * The other derived properties turn the confirmed flag into a label and a colour name.
 */
using System;
using System.Globalization;

namespace VelnoZa.Models
{
    public class Pagamento_Controle
    {
        public int ID_NUMERO_CONTROLE_DEPOSITO { get; set; }
        public int ID_USUARIO_ADMINISTRADOR { get; set; }
        public string ID_DISPOSITIVO_ADMINISTRADOR { get; set; }
        public string NOME_DISPOSITIVO_ADMINISTRADOR { get; set; }
        public string NUMERO_CONTROLE_INFORMADO { get; set; }
        public string DATA_DEPOSITO { get; set; }
        public string DATA_HORA_REGISTRO { get; set; }
        public string LIBERAR_USO_ATE { get; set; }
        public int DEPOSITO_CONFIRMADO { get; set; }
        public int QUANTIDADE_VEICULO { get; set; }
        public int NUMERO_TENTATIVAS { get; set; }

        public string PAGAMENTO_VALIDADE
        {
            get
            {

                // Both dates are parsed day first under pt-BR. A null or unparseable
                // LIBERAR_USO_ATE or DATA_HORA_REGISTRO throws, so this property works only when
                // both hold valid text.
                DateTime DTLIBERAR_USO_ATE = DateTime.Parse(LIBERAR_USO_ATE, new System.Globalization.CultureInfo("pt-BR", true));

                DateTime DTDATA_HORA_REGISTRO = DateTime.Parse(DATA_HORA_REGISTRO, new System.Globalization.CultureInfo("pt-BR", true));


                // Produces two lines separated by \n: "Data Registro : dd-MM-yyyy" and then the
                // validity date. The extra spaces in the second label are part of the text.
                return $"{"Data Registro : " + String.Format("{0:dd-MM-yyyy}", DTDATA_HORA_REGISTRO)}" + $"\nVálido Até       : {String.Format("{0:dd-MM-yyyy}", DTLIBERAR_USO_ATE)}";

            }
        }

        public string CONTROLE
        {
            get
            {
               
                return $"{"Controle : " + NUMERO_CONTROLE_INFORMADO}";

            }
        }

        public string STATUS_DEPOSITO
        {
            get
            {
                // Only the value 1 counts as approved; 0 or any other value reads "Reprovado".
                if (DEPOSITO_CONFIRMADO == 1)
                {
                    return $"{"Aprovado"}";
                }
                else
                    return $"{"Reprovado"}";

            }
        }

        public string STATUS_COR
        {
            get
            {
                // Uses the same test as STATUS_DEPOSITO, so the colour matches the label: "Blue"
                // when approved, "Red" otherwise.
                if (DEPOSITO_CONFIRMADO == 1)
                {
                    return $"{"Blue"}";
                }
                else
                    return $"{"Red"}";

            }
        }

    }
}
