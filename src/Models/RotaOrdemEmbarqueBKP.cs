/*
 * Carries the same core fields as RotaOrdemEmbarque under _bkp names: link, student and
 * institution ids, name, sequence and boarding order.
 */
namespace VelnoZa.Models
{
   public class RotaOrdemEmbarqueBKP
    {
        public int Id_TransportadoRota_bkp { get; set; }
        public int Id_Transportado_bkp { get; set; }
        public int Id_Instituicao_bkp { get; set; }
        public string Nome_Aluno_bkp { get; set; }
        public int Sequencia_bkp { get; set; }
        public int ordem_embaque__bkp { get; set; }

    }
}
