/*
 * Holds a numeric code and a name, shown together as one label.
 */
namespace VelnoZa.Models
{
    public class ApresentarResponsavelTransportado
    {
        public int CodigoResponsavel { get; set; }
        public string NomeResponsavel { get; set; }
        public string CodigoNomeResponsavel
        {
            get
            {
                // The code comes first, e.g. 7 and X give "7 - X".
                return string.Format("{0}", CodigoResponsavel.ToString() + " - " + NomeResponsavel);
            }
        }

    }
}
