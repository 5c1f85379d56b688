/*
 * Suspension record for a transportado, with string date, status text, coordinate strings,
 * boarding order and sequence, plus one computed text property.
 */
namespace VelnoZa.Models
{
	public class TransportadoDataSuspensao
	{
		public int ID_TRANSPORTADO_DATA_SUSPENSAO { get; set; }
		public int ID_ROTA { get; set; }
		public int ID_TURNO { get; set; }
		public int ID_TRANSPORTADO { get; set; }
		public int ID_INSTITUICAO { get; set; }
		public string NOME_ALUNO { get; set; }
		public string DATA_SUSPENSAO { get; set; }
		public string TX_STATUS { get; set; }
		public int ID_STATUS_AUSENCIA { get; set; }
		public string LATITUDE_ENDERECO_TRANSPORTE { get; set; }
		public string LONGITUDE_ENDERECO_TRANSPORTE { get; set; }
        public int ID_ORDEM_EMBARQUE_INSTITUICAO { get; set; }
        public int SEQUENCIA { get; set; }
        /// <summary>
        /// Read-only value built anew on each get by joining the two numbers' digits with no
        /// separator. SEQUENCIA 12 with status 3 gives "123", and so does SEQUENCIA 1 with status
        /// 23.
        /// </summary>
        public string SEQUENCIA_ID_STATUS_AUSENCIA
        {   
            get { return $"{this.SEQUENCIA.ToString() + this.ID_STATUS_AUSENCIA.ToString()}"; }
        }

    }

    
}
