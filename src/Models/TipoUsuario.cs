/*
 * Pairs an integer Id with a Descricao string and holds no logic.
 */
namespace VelnoZa.Models
{
	public class TipoUsuario
	{
		public int Id { get; set; }
		public string Descricao { get; set; }
	}
}
