/*
 * Pairs a string id with a name for one city entry.
 */
namespace VelnoZa.Models
{
  public  class Cidade
    {
        public string id { get; set; }
        public string nome { get; set; }
    }
}
