namespace VelnoZa.Models
{
   /// <summary>
   /// Absence counts for one school and route: the whole day, outbound trip, return trip, and the
   /// total enrolled.
   /// </summary>
   public class RestricaoDataEscolaRotaQuantidadeAlunoEscola
    {

        public int ID_IDENTIFICADOR                       { get; set; }//Identificador
        public int AUSENTEROTADIA                         { get; set; }//Não irão hoje
        public int AUSENTEIDA                             { get; set; }//Não Irão na ida
        public int AUSENTERETORNO                         { get; set; }//Não irão no retorno
        public int NUMALUNOSINSTITUICAO                    { get; set; }//Numero de alunos
    }
}
