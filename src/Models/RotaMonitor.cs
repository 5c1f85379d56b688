/*
 * Position record whose coordinates and timestamp are strings, so any parsing or validation
 * happens outside this class.
 */
namespace VelnoZa.Models
{
	public class RotaMonitor
	{
		public int ID_ROTA_MOTORISTA { get; set; }
		public int ID_ROTA_MONITOR { get; set; }
		public int ID_ROTA_ABERTURA { get; set; }
		public int ID_ROTA { get; set; }
		public string DATA_HORA_MOVIMENTO { get; set; }
		public string LATITUDE_ATUAL { get; set; }
		public string LONGUTUDE_ATUAL { get; set; }
		public int SEQUENCIA_ATUAL { get;set;}
		public int STATUS { get; set; }
	}
}
