/*
 * Describes one restriction entry with its IDs, student name and date, plus a combined label.
 */
namespace VelnoZa.Models
{
    public class ApresentarRestricao
    {
        public int idtransportadoretiradorota { get; set; }
        public int idTransportado { get; set; }
        public string NomeAluno { get; set; }
        public string Restricao { get; set; }
        public string DataRestricao { get; set; }
        public string Restricao_Data 
        { 
            get
            {
                // Restriction and date are separated by two spaces, e.g. X and Y give "X  Y".
                return string.Format("{0}", Restricao + "  " + DataRestricao);
            } 
        }

    }
}
