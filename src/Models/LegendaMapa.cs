/*
 * Holds one map legend entry: name, address, image path, colour text and an id.
 */
namespace VelnoZa.Models
{
    public class LegendaMapa
    {
       public string Nome { get; set; }
       public string Endereco { get; set; }
       public string ImagemCaminho { get; set; }
       public string Cor { get; set; }
       public int id { get; set; }
    }
}
