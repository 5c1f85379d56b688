/*
 * Holds one driver record as settable fields: an integer key, name, address, two phones, licence
 * text and email. It also has integer links to an administrator user and to an access entry.
 */
namespace VelnoZa.Models
{
    public class CondutorCL
    {
        public int ID_CONDUTOR { get; set; }
        public string TX_CONDUTOR { get; set; }
        public string ENDERECO_CONDUTOR { get; set; }
        public string TELEFONE_FIXO_CONDUTOR { get; set; }
        public string TELEFONE_CELULAR_CONDUTOR { get; set; }
        public string TX_HABILITACAO_CONDUTOR { get; set; }
        public string EMAIL_CONDUTOR { get; set; }
        public int ID_USUARIO_ADMINISTRADOR { get; set; }
        public int ID_MOTORISTA_ACESSO { get; set; }
    }
}
