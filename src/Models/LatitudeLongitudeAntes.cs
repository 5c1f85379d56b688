/*
 * Holds an origin and a destination as string latitude and longitude pairs. Each is tagged with a
 * sequence number, a transported-person id and an institution id.
 */
namespace VelnoZa.Models
{
    public class LatitudeLongitudeAntes
    {
        public string LatitudeOrigem { get; set; }
        public string LongitudeOrigem { get; set; }
        public string LatitudeDestino { get; set; }
        public string LongitudeDestino { get; set; }
        public int Sequencia { get; set; }
        public int Id_Transportado { get; set; }
        public int Id_instituicao { get; set; }
    }
}
