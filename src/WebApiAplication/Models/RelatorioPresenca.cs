/*
 * Carries one report row as flat properties. ID_TIPO, ID_TRANSPORTADO and ID_INSTITUICAO are
 * integers, and every other value is a plain string, including DATA_MOVIMENTO. Callers must parse
 * that date themselves.
 */
namespace WebApiAplication.Models
{
    public class RelatorioPresenca
    {
        public int ID_TIPO {get;set;}
        public string TIPO_REGISTRO {get;set;}
        public string DATA_MOVIMENTO {get;set;}
        public int ID_TRANSPORTADO {get;set;}
        public string NOME_ALUNO { get; set; }
        public string TIPO_MOVIMENTO { get; set; }
        public int ID_INSTITUICAO { get; set; }
        public string ESCOLA { get; set; }
        public string DIA_SEMANA { get; set; }
        public string TX_CONDUTOR {get;set;}
        public string TX_HABILITACAO_CONDUTOR {get;set;}
        public string TX_VEICULO { get; set; }
        public string TX_PLACA_VEICULO { get; set; }
        public string NOME_ADMINISTRADOR { get; set; }
        public string ENDERECO { get; set; }
        public string CPF_ADMINISTRADOR { get; set; }
        public string IDENTIDADE { get; set; }
        public string REGISTRO_PREFEITURA { get; set; }
        public string ASSINATURA { get; set; }
        /// <summary>
        /// The empty constructor lets serializers and object initializers create instances without
        /// arguments.
        /// </summary>
        public RelatorioPresenca()
        {

        }
    }
}
