/*
 * Holds an integer id, a name and a status text, all settable.
 */
namespace VelnoZa.Models
{
   public class Conta
    {
        public int Id{ get; set; }
        public string Nome { get; set; }
        public string Status { get; set; }
    }
}
