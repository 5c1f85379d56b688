/*
 * id is a string here, unlike the int ids of the other models, alongside sigla and nome.
 */
namespace VelnoZa.Models
{
    public class UF
    {
        public string id { get; set; }
        public string sigla { get; set; }
        public string nome { get; set; }
    }
}
