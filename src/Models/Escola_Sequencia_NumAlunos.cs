/*
 * Links an institution and a route to a sequence position and its total number of students.
 */
namespace VelnoZa.Models
{
  public  class Escola_Sequencia_NumAlunos
    {
        public int ID_INSTITUICAO { get; set; }
        public int ID_ROTA { get; set; }
        public int SEQUENCIA { get; set; }
        public int TOTAL_ALUNOS { get; set; }


    }
}
