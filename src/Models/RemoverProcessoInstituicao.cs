/*
 * Summarises one route movement at an institution, with counts of boardings and drop-offs to
 * cancel. It builds two display lines from those values.
 */
namespace VelnoZa.Models
{
    public class RemoverProcessoInstituicao
    {
        public int ID_INSTITUICAO { get; set; }
        public string TX_INSTITUICAO { get; set; }
        public string DATA_HORA_MOVIMENTO { get; set; }
        public int ID_ROTA_MOVIMENTO { get; set; }
        public int TOTALEMBARQUE { get; set; }
        public int TOTALDESEMBARQUE { get; set; }

        public int ID_ROTA_ABERTURA { get; set; }
        public string EMBARQUE_DESEMBARQUE
        {
            get
            {
                // Example: 3 boardings and 1 drop-off give "Embarque       (Cancelar) = 3
                // Desembarque(Cancelar) = 1". The spacing is fixed text.
                return $"{"Embarque       (Cancelar) = " + TOTALEMBARQUE + "   Desembarque(Cancelar) = " + TOTALDESEMBARQUE}";
            }
        }

        public string HORARIO
        {
            get
            {
                // Puts a prefix before the stored timestamp text, which is used as is with no
                // parsing.
                return $"{"Data Hora " + DATA_HORA_MOVIMENTO}";
            }
        }
    }
}
