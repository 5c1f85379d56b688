/*
 * Pairs ID_TURNO with TX_TURNO and derives a display code from them.
 */
namespace VelnoZa.Models
{
    public class Turno
    {
        public int ID_TURNO { get; set; }
        public string TX_TURNO { get; set; }
		public string CODIGO_TURNO
        {
            // ID_TURNO 2 with TX_TURNO "X" gives "2 - X". A null text leaves "2 - ".
            get { return $"{this.ID_TURNO.ToString() + " - " + this.TX_TURNO}"; }
        }

    }
}
