/*
 * Holds one route record as public auto-properties with no logic. Unset ints read as 0 and TX_ROTA
 * reads as null.
 */
namespace VelnoZa.Models
{
    public class RotaCL
    {
        public int ID_ROTA { get; set; }
        public int ID_DIA_SEMANA { get; set; }           
        public string TX_ROTA { get; set; }
        public int ID_VEICULO { get; set; }
        public int ID_CONDUTOR { get; set; }
        public int ID_USUARIO_ADMINISTRADOR { get; set; }
        public int IN_AUTOMATICA { get; set; }
        public int ANO { get; set; }
        public int GERADO_ANO { get; set; }
    }
}
