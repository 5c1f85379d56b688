/*
 * Holds one administrator account record as plain settable properties, plus a read-only
 * CPF_FORMATADO that punctuates the stored CPF for display.
 */
namespace VelnoZa.Models
{
    public class Administrador
    {
        public int ID_USUARIO_ADMINISTRADOR { get; set; }
        public string TX_USUARIO_ADMINISTRADOR { get; set; }
        public int NR_SENHA_ADMINISTRADOR { get; set; }
        public string EMAIL_ADMINISTRADOR { get; set; }
        public string NOME_ADMINISTRADOR { get; set; }
        public string CPF_ADMINISTRADOR { get; set; }

        public string CPF_FORMATADO
        {
            get
            {
                // Only an 11-character value is punctuated, e.g. 12345678901 becomes
                // 123.456.789-01, and any other length comes back unchanged; CPF_ADMINISTRADOR
                // must be set before reading, since its Length is read directly.
                if (CPF_ADMINISTRADOR.Length == 11)
                {
                    string formatado = CPF_ADMINISTRADOR.Substring(0, 3) + "." +
                                       CPF_ADMINISTRADOR.Substring(3, 3) + "." +
                                       CPF_ADMINISTRADOR.Substring(6, 3) + "-" +
                                       CPF_ADMINISTRADOR.Substring(9, 2);

                    return formatado;
                }
                else
                {
                    return CPF_ADMINISTRADOR;
                }
            }
        }

        public int IN_ATIVO_ADMINISTRADOR { get; set; }
        /// <summary>
        /// The date fields are kept as strings, so nothing here parses or checks their format.
        /// </summary>
        public string DATA_ABERTURA_ADMINISTRADOR { get; set; }
        public string DATA_VALIDA_ATE_ADMINISTRADOR { get; set; }
        public string DATA_PAGAMENTO_ADMINISTRADOR { get; set; }
        public string ID_DISPOSITIVO_ADMINISTRADOR { get; set; }
        public string NOME_DISPOSITIVO_ADMINISTRADOR { get; set; }

        public int NAO_COBRAR_ADMINISTRADOR { get; set; }

        public string LATITUDE_CADASTRO { get; set; }
        public string LONGITUDE_CADASTRO { get; set; }
        public string NUMERO_CELULAR { get; set; }

        public int SENHA_TEMPORARIA { get; set; }

        public int QUANTIDADE_VEICULO { get; set; }      
        public int SUSPENSO { get; set; }

        public string TOKEN { get; set; }

    }
}
