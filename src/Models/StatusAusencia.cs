/*
 * Pairs an integer status id with its text and holds no logic.
 */
namespace VelnoZa.Models
{
	public class StatusAusencia
	{
		public int ID_STATUS_AUSENCIA { get; set; }
		public string TX_STATUS { get; set; }
	}
}
