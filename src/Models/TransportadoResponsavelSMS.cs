/*
 * Extends the ID_TRANSPORTADO and ID_RESPONSAVEL link with route, turno, sequence and
 * administrator ids. It also holds the mobile phone, e-mail and TOKEN as plain strings, with no
 * formatting or checks.
 */
namespace VelnoZa.Models
{
	public class TransportadoResponsavelSMS
	{
		public int ID_TRANSPORTADO_RESPONSAVEL { get; set; }
		public int ID_TRANSPORTADO { get; set; }
		public int ID_RESPONSAVEL { get; set; }
		public int ID_ROTA { get; set; }
		public int ID_TURNO { get; set; }
		public string TELEFONE_CELULAR_RESPONSAVEL { get; set; }
		public string NOME_ALUNO { get; set; }
		public int SEQUENCIA { get; set; }
		public string TOKEN { get; set; }
		public int ID_USUARIO_ADMINISTRADOR { get; set; }
		public string E_MAIL_RESPONSAVEL { get; set; }
	}
}
