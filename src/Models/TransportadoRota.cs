/*
 * Assigns a transportado to a route, with sequence, day flags, two coordinate pairs and a boarding
 * order. It has no logic.
 */
namespace VelnoZa.Models
{
	public class TransportadoRota
	{
		public int ID_TRANSPORTADO_ROTA { get; set; }
		public int ID_ROTA { get; set; }
		public int ID_TRANSPORTADO { get; set; }
		public int ID_INSTITUICAO { get; set; }
		public int SEQUENCIA { get; set; }
		/// <summary>
		/// These are the same eighteen day flags as Transportado, from SEGUNDA to SABADO with three
		/// options each. They are stored as plain ints.
		/// </summary>
		public int IN_SEGUNDA_IDA_VOLTA { get; set; }
		public int IN_SEGUNDA_SO_IDA { get; set; }
		public int IN_SEGUNDA_SO_VOLTA { get; set; }
		public int IN_TERCA_IDA_VOLTA { get; set; }
		public int IN_TERCA_SO_IDA { get; set; }
		public int IN_TERCA_SO_VOLTA { get; set; }
		public int IN_QUARTA_IDA_VOLTA { get; set; }
		public int IN_QUARTA_SO_IDA { get; set; }
		public int IN_QUARTA_SO_VOLTA { get; set; }
		public int IN_QUINTA_IDA_VOLTA { get; set; }
		public int IN_QUINTA_SO_IDA { get; set; }
		public int IN_QUINTA_SO_VOLTA { get; set; }
		public int IN_SEXTA_IDA_VOLTA { get; set; }
		public int IN_SEXTA_SO_IDA { get; set; }
		public int IN_SEXTA_SO_VOLTA { get; set; }
		public int IN_SABADO_IDA_VOLTA { get; set; }
		public int IN_SABADO_SO_IDA { get; set; }
		public int IN_SABADO_SO_VOLTA { get; set; }
		/// <summary>
		/// Two separate coordinate pairs are kept: one with the _TRANSPORTE suffix and one without.
		/// Both are strings.
		/// </summary>
		public string LATITUDE_ENDERECO_TRANSPORTE { get; set; }
		public string LONGITUDE_ENDERECO_TRANSPORTE { get; set; }
		public string LATITUDE_ENDERECO { get; set; }
		public string LONGITUDE_ENDERECO { get; set; }
		/// <summary>
		/// ORDEM_EMBARQUE is stored separately from SEQUENCIA, and nothing here relates the two.
		/// </summary>
		public int ORDEM_EMBARQUE { get; set; }
    }
}
