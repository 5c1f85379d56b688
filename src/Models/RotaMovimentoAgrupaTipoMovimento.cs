namespace VelnoZa.Models
{
    /// <summary>
    /// Movement count grouped by movement type.
    /// </summary>
    public class RotaMovimentoAgrupaTipoMovimento
    {
        public int ID_TIPO_MOVIMENTO                      { get; set; } // NUMBER(9)   Not Null, PK
        public int TOTAL_TIPO_MOVIMENTO                    { get; set; } //NUMBER(9)  Not Null
        public int ID_TIPO_REGISTRO                        { get; set; } //NUMBER(9)  Not Null
    }
}
