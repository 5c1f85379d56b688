/*
 * Holds a kinship type and builds an "id - name" label on each read. For example, 2 and "Tio" give
 * "2 - Tio".
 */
namespace VelnoZa.Models
{
  public  class ParentescoCL
    {
        public int ID_PARENTESCO { get; set; }
        public string TX_PARENTESCO { get; set; }
        public string DESCRICAO_PARENTESCO
        {
            get
            {
                return $"{ID_PARENTESCO} - {TX_PARENTESCO}";
            }

        }
    }
}
