/*
 * Wraps one integer count of records in a settable property.
 */
namespace VelnoZa.Models
{
   public class ContaNumeroRegistros
    {
        public int QuantidadeRegistros { get; set; }
    }
}
