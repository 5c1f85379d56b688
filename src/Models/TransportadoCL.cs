/*
 * Defines two data classes. Transportado keeps addresses, coordinate strings, institution, turno
 * and boarding order ids, plus eighteen integer day flags. TransportadoCores pairs route and
 * movement ids with a display name and an image path.
 */
namespace VelnoZa.Models
{
    public class Transportado
    {
        public int ID_TRANSPORTADO { get; set; }
        public string NOME_ALUNO { get; set; }


        public string ENDERECO_RESIDENCIAL_TRANSPORTADO { get; set; }

        public string ENDERECO_PARA_TRANSPORTE { get; set; }

        /// <summary>
        /// Coordinates are kept as strings, so they must be parsed before any distance or map use.
        /// </summary>
        public string LATITUDE_ENDERECO_TRANSPORTE { get; set; }
        public string LONGITUDE_ENDERECO_TRANSPORTE { get; set; }

        public int ID_INSTITUICAO { get; set; }
        /// <summary>
        /// ANO_TRANSPORTADO and SALA_TRANSPORTADO are strings, unlike the int id fields around
        /// them.
        /// </summary>
        public string ANO_TRANSPORTADO { get; set; }//  ano_transportado

        public int ID_TURNO { get; set; }
        public string SALA_TRANSPORTADO { get; set; }//sala_transportado

        public int ID_ORDEM_EMBARQUE_INSTITUICAO { get; set; }

        /// <summary>
        /// There are six groups from SEGUNDA to SABADO, each with IDA_VOLTA, SO_IDA and SO_VOLTA.
        /// Each int is stored as given, and nothing here ties the three flags of one day together.
        /// </summary>
        public int IN_SEGUNDA_IDA_VOLTA { get; set; }
        public int IN_SEGUNDA_SO_IDA { get; set; }
        public int IN_SEGUNDA_SO_VOLTA { get; set; }

        public int IN_TERCA_IDA_VOLTA { get; set; }
        public int IN_TERCA_SO_IDA { get; set; }
        public int IN_TERCA_SO_VOLTA { get; set; }

        public int IN_QUARTA_IDA_VOLTA { get; set; }
        public int IN_QUARTA_SO_IDA { get; set; }
        public int IN_QUARTA_SO_VOLTA { get; set; }

        public int IN_QUINTA_IDA_VOLTA { get; set; }
        public int IN_QUINTA_SO_IDA { get; set; }
        public int IN_QUINTA_SO_VOLTA { get; set; }

        public int IN_SEXTA_IDA_VOLTA { get; set; }
        public int IN_SEXTA_SO_IDA { get; set; }
        public int IN_SEXTA_SO_VOLTA { get; set; }

        public int IN_SABADO_IDA_VOLTA { get; set; }
        public int IN_SABADO_SO_IDA { get; set; }
        public int IN_SABADO_SO_VOLTA { get; set; }

        public int ID_USUARIO_ADMINISTRADOR { get; set; }

        public int ID_REGIAO { get; set; }
               
    }

    /// <summary>
    /// Has the same eight properties as TransportadoCores_Copia. Nome and ImagemCaminho are the
    /// only strings.
    /// </summary>
    public class TransportadoCores
    {
        public int ID_ROTA { get; set; }
        public int ID_TRANSPORTADO { get; set; }
        public int ID_TIPO_MOVIMENTO { get; set; }
        public int ID_STATUS_AUSENCIA { get; set; }
        public int ID_ROTA_MOVIMENTO { get; set; }
        public int SEQUENCIA { get; set; }
        public string Nome { get; set; }
        public string ImagemCaminho { get; set; }

    }
}
