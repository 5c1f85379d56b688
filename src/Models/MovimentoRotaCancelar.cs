using System;

namespace VelnoZa.Models
{
    /// <summary>
    /// Route movement chosen for cancellation. The column comments give the database types.
    /// </summary>
    public class MovimentoRotaCancelar
    {
        public int ID_ROTA_MOVIMENTO                      { get; set; } // NUMBER(9)   Not Null, PK
        public int ID_ROTA_ABERTURA                       { get; set; } //NUMBER(9)  Not Null, PK
        public int ID_TIPO_MOVIMENTO                      { get; set; } //NUMBER(9)  Not Null
        public int ID_INSTITUICAO                         { get; set; } //NUMBER(9)  Not Null
        public int ID_TRANSPORTADO                        { get; set; } //NUMBER(9)  Not Null
        public string TX_DESCRICAO                        { get; set; } //VARCHAR(50) Not Null PK
        /// <summary>
        /// Timestamp kept as a fixed 23-character text.
        /// </summary>
        public string DATA_HORA_MOVIMENTO                 { get; set; } //Char(23) Not Null 
    }
}
