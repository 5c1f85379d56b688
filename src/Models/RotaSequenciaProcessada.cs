namespace VelnoZa.Models
{
    /// <summary>
    /// Marks a sequence of an opened route as already processed.
    /// </summary>
    public class RotaSequenciaProcessada
    {
        public int ID_SEQUENCIA_PROCESSADA                { get; set; } // NUMBER(9)   Not Null, PK
        public int ID_ROTA_ABERTURA                       { get; set; } // NUMBER(9)   Not Null, PK
        public int ROTA_SEQUENCIA                           { get; set; } // NUMBER(9)   Not Null
    }
}
