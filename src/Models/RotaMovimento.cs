/*
 * Movement record. The class has no access modifier, so it is internal and only visible within its
 * own assembly.
 */
namespace VelnoZa.Models
{
    class RotaMovimento
    {
        public int ID_ROTA_MOVIMENTO { get; set; }
        public int ID_ROTA_ABERTURA { get; set; }       
        public int ID_TRANSPORTADO { get; set; }
        public int ID_TIPO_MOVIMENTO { get; set; }
        public string DATA_HORA_MOVIMENTO { get; set; }
        public int SEQUENCIA { get; set; }

    }
}
