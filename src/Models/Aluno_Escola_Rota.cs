/*
 * Links one student, route and institution by integer IDs.
 */
namespace VelnoZa.Models
{
    public class Aluno_Escola_Rota
    {
        public int ID_INSTITUICAO { get; set; }
        public int ID_ROTA { get; set; }
        public int ID_ALUNO { get; set; }

        

       
    }
}
