/*
 * Pairs an administrator ID with an emission date kept as text.
 */
namespace VelnoZa.Models
{
    public class Administrador_Rel_Manutencao
    {
        public int ID_USUARIO_ADMINISTRADOR { get; set; }
        public string DATA_EMISSAO { get; set; }
     }
}
