/*
 * Has the same eight properties, names and types as TransportadoCores. It is still a separate
 * type, so moving values between the two means copying each property.
 */
namespace VelnoZa.Models
{
    public class TransportadoCores_Copia
    {
        public int ID_ROTA { get; set; }
        public int ID_TRANSPORTADO { get; set; }
        public int ID_TIPO_MOVIMENTO { get; set; }
        public int ID_STATUS_AUSENCIA { get; set; }
        public int ID_ROTA_MOVIMENTO { get; set; }
        public int SEQUENCIA { get; set; }
        public string Nome { get; set; }
        public string ImagemCaminho { get; set; }
    }
}
