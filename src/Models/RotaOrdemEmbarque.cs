/*
 * Holds one student's place in a route: link, student and institution ids, name, sequence,
 * boarding order and coordinates as text.
 */
using System;

namespace VelnoZa.Models
{
    public class RotaOrdemEmbarque
    {
        public int Id_TransportadoRota { get; set; }
        public int Id_Transportado { get; set; }
        public int Id_Instituicao { get; set; }
        public string Nome_Aluno { get; set; }
        public int Sequencia { get; set; }
        public int Ordem_embarque { get; set; }
        public string strDescricaoOrdem { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        /// <summary>
        /// Reading this property also rewrites strDescricaoOrdem. For a positive Id_Transportado,
        /// order 1 or 2 sets the matching boarding label and any other order clears it. For zero or
        /// negative ids the field is left as it was. So strDescricaoOrdem is current only after
        /// this getter runs. The returned text holds only the sequence and name, e.g. 4 and "Aluno"
        /// give "4 - Aluno".
        /// </summary>
        public string SequenciaNomeAluno
        {
            get
            {
                if(Id_Transportado > 0)
                {
                    if (Ordem_embarque == 1)
                    {
                        strDescricaoOrdem = "1º Embarque";
                    }
                    else if (Ordem_embarque == 2)
                    {
                        strDescricaoOrdem = "2º Embarque";
                    }
                    else
                    {
                        strDescricaoOrdem = String.Empty;
                    }
                }
                    
                return $"{Sequencia.ToString() + " - " + Nome_Aluno}";
            }
        }
    }
}
