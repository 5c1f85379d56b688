/*
 * Record with a string timestamp, string coordinates and three integer flags, all stored without
 * checks.
 */
namespace VelnoZa.Models
{
	public class Rota_Abertura
	{
		public int ID_ROTA_ABERTURA { get; set; }
		public int ID_ROTA { get; set; }
		public string DATA_HORA_ABERTURA { get; set; }
		public int IN_MATUTINO_ENVIADO { get; set; }
		public int IN_VESPERTINO_ENVIADO { get; set; }
		public int IN_NOTURNO_ENVIADO { get; set; }
		public string LATITUDE_ABERTURA { get; set; }
		public string LONGITUDE_ABERTURA { get; set; }
	}
}
