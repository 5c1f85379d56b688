/*
 * Record with string date and status text, an ORIGEM int, and one computed text property.
 */
namespace VelnoZa.Models
{
	public class TransportadoRetiradoRota
	{
		public int ID_TRANSPORTADO_RETIRADO_ROTA { get; set; }
		public int ID_TRANSPORTADO { get; set; }
		public int ID_INSTITUICAO { get; set; }
		public string NOME_ALUNO { get; set; }
		public string DATA_SUSPENSAO { get; set; }
		public int ID_STATUS_AUSENCIA { get; set; }
		public string TX_STATUS { get; set; }
        public int ORIGEM { get; set; }
        /// <summary>
        /// Built on each get by putting the ORIGEM digits straight before the name. ORIGEM 1 with
        /// NOME_ALUNO "Abc" gives "1Abc", and a null name gives just "1".
        /// </summary>
        public string ORIGEM_NOME_ALUNO
        {
            get { return $"{this.ORIGEM.ToString() + this.NOME_ALUNO}"; }
        }
    }
}
