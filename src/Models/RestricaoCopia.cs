namespace VelnoZa.Models
{
    /// <summary>
    /// Student absence to copy to another date; ORIGEM is a numeric code.
    /// </summary>
    public class RestricaoCopia
    {
        public int ID_TRANSPORTADO { get; set; } // NUMBER(9)   Not Null, PK
        public string NOME_ALUNO                      { get; set; } //VARCHAR(80)  Not Null
        public int ID_STATUS_AUSENCIA                      { get; set; } //NUMBER(9)  Not Null
        public int ORIGEM                                  { get; set; } //NUMBER(9)  Not Null
    }
}
