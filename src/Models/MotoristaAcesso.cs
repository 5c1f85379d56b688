/*
 * Holds one access entry: its id, the linked driver id, a name, an integer password field and an
 * integer active flag.
 */
namespace VelnoZa.Models
{
    public class MotoristaAcesso
    {
        public int ID_MOTORISTA_ACESSO { get; set; }
        public int ID_CONDUTOR { get; set; }
        public string TX_MOTORISTA_ACESSO { get; set; }
        public int NR_MOTORISTA_SENHA { get; set; }
        public int IN_ATIVO { get; set; }
    }
}
