/*
 * Holds two integer counts, one of active and one of inactive contracts.
 */
namespace VelnoZa.Models
{
    public class Contrato_Contar
    {
        public int ATIVO { get; set; }
        public int INATIVO { get; set; }
    }
}
