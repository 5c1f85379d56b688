/*
 * Holds one institution with address text, coordinates as strings and an administrator id.
 */
namespace VelnoZa.Models
{
    public class InstituicaoCL
    {
        public int ID_INSTITUICAO { get; set; }
        public string TX_DESCRICAO { get; set; }
        public string TX_ENDERECO { get; set; }
        public string LATITUDE_ENDERECO { get; set; }
        public string LONGITUDE_ENDERECO { get; set; }
        public int ID_USUARIO_ADMINISTRADOR { get; set; }
        /// <summary>
        /// Builds a "code - description" label on each read. For example, id 12 and "Centro" give
        /// "12 - Centro".
        /// </summary>
        public string CODIGO_DESCRICAO
        {
            get
            {
                return $"{ID_INSTITUICAO} - {TX_DESCRICAO}";
            }

        }
    }
}
