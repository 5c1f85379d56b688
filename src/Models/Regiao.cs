/*
 * Holds a region and builds an "id - description" label from its two fields on each read.
 */
namespace VelnoZa.Models
{
   public class Regiao
    {
        public int ID_REGIAO { get; set; }
        public string REGIAO_DESCRICAO { get; set; }
        public string CODIGO_REGIAO
        {
            get
            {
                return $"{ID_REGIAO} - {REGIAO_DESCRICAO}";
            }

        }
    }
}
