/*
 * Holds ID_VEICULO, TX_VEICULO, TX_PLACA_VEICULO and ID_USUARIO_ADMINISTRADOR, with no logic.
 */
namespace VelnoZa.Models
{
    public class VeiculoCL
    {
        public int ID_VEICULO { get; set; }
        public string TX_VEICULO { get; set; }
        public string TX_PLACA_VEICULO { get; set; }
        public int ID_USUARIO_ADMINISTRADOR { get; set; }
    }
}
