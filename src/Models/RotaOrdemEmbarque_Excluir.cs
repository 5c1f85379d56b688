/*
 * Wraps one route link id as a settable integer.
 */
namespace VelnoZa.Models
{
    public class RotaOrdemEmbarque_Excluir
    {
        public int Id_TransportadoRota_excluir { get; set; }

    }
}
