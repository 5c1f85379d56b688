/*
 * Carries one entry of an automatic route as flat properties. ID_TURNO, ID_REGIAO, ID_DIA_SEMANA
 * and ID_INSTITUICAO are integers. ID_TRANSPORTADO, SEQUENCIA and all four coordinates are strings
 * that consumers must parse themselves.
 */
namespace WebApiAplication.Models
{
    public class Rota_Automatica_Dados
    {
        public string ID_TRANSPORTADO { get; set; }
        public string NOME_ALUNO { get; set; }
        public int ID_TURNO { get; set; }
        public int ID_REGIAO { get; set; }
        public int ID_DIA_SEMANA { get; set; }
        /// <summary>
        /// IN_IDA_VOLTA, IN_SO_IDA and IN_SO_VOLTA are integers rather than booleans, so any
        /// integer value can be stored in them.
        /// </summary>
        public int IN_IDA_VOLTA { get; set; }
        public int IN_SO_IDA { get; set; }
        public int IN_SO_VOLTA { get; set; }
        public string LATITUDE_ENDERECO_TRANSPORTE { get; set; }
        public string LONGITUDE_ENDERECO_TRANSPORTE { get; set; }
        public int ID_INSTITUICAO { get; set; }
        public string TX_DESCRICAO { get; set; }
        public string LATITUDE_ENDERECO { get; set; }
        public string LONGITUDE_ENDERECO { get; set; }
        public string OPERACAO { get; set; }
        public string COR_OPERACAO { get; set; }
        public string COR_ROTA_ESCOLA { get; set; }
        public int NUMERO_ROTA { get; set; }
        public int ROTA2_REF_ROTA1 { get; set; }
        public string SEQUENCIA { get; set; }
        public int SEQUENCIA_PAR_ROTA { get; set; }
        public Rota_Automatica_Dados()
        {

        }
    }
}
