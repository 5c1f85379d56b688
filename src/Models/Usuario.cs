/*
 * User record. NR_SENHA is an int, and ID_RESPONSAVEL is explicitly initialized to 0, the same as
 * the int default.
 */
namespace VelnoZa.Models
{
    public class Usuario
    {
        public int ID_USUARIO { get; set; }
        public string TX_USUARIO { get; set; }
        public int NR_SENHA { get; set; }
        public int IN_ADMINISTRADOR { get; set; }
        public int ID_RESPONSAVEL { get; set; } = 0;
        
    }
}
