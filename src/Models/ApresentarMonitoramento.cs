/*
 * Carries display text for one monitored student and joins part of it into one line.
 */
namespace VelnoZa.Models
{
    public class ApresentarMonitoramento
    {
        public string NomeAluno { get; set; }
        public string StatusTransporte { get; set; }
        public string RestricaoDia { get; set; }
        public string DistanciaTempo { get; set; }

        public string Aluno_RestricaoDiaStatusTransporte
        {
            get
            {
                // Name, restriction and status are joined with five spaces between each, and
                // DistanciaTempo is left out.
                return string.Format("{0}", NomeAluno + "     " + RestricaoDia) + "     " + StatusTransporte;
            }
        }
    }
}
