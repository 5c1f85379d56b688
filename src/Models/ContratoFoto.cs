/*
 * Links one photo, stored as a string, to a contract id.
 */
namespace VelnoZa.Models
{
   public class ContratoFoto
    {
        public int ID_CONTRATO_FOTO_PK { get; set; }
        public int ID_CONTRATO { get; set; }
        public string FOTO { get; set; }
    }
}
