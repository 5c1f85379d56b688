/*
 * Holds a responsible person's contact and document data, with the CPF stored raw and formatted
 * only on read. A second class pairs one responsible person with one transported person, along
 * with the responsible person's phones.
 */
namespace VelnoZa.Models
{
   public class ResponsavelCL
    {
        public int ID_RESPONSAVEL { get; set; }
        public string TX_RESPONSAVEL { get; set; }
        public string E_MAIL_RESPONSAVEL { get; set; }
        public string CPF_RESPONSAVEL { get; set; }
        public string IDENTIDADE_RESPONSAVEL { get; set; }
        public string ENDERECO_RESPONSAVEL { get; set; }
        public string TELEFONE_FIXO_RESPONSAVEL { get; set; }
        public string TELEFONE_CELULAR_RESPONSAVEL { get; set; }
        public int ID_PARENTESCO { get; set; }
        public int ID_USUARIO_ADMINISTRADOR { get; set; }
        public string TOKEN { get; set; }
        public string CPF_FORMATADO_RESPONSAVEL
        {
            get
            {
                // Masks only a value of exactly eleven characters into 000.000.000-00 groups. Any
                // other length, including a CPF that already has punctuation, is returned
                // unchanged. A null CPF_RESPONSAVEL throws at the Length check. Example:
                // "12345678901" becomes "123.456.789-01".
                if (CPF_RESPONSAVEL.Length == 11)
                {
                    string cpf = CPF_RESPONSAVEL.Substring(0, 3) + "." + CPF_RESPONSAVEL.Substring(3, 3) + "."
                        + CPF_RESPONSAVEL.Substring(6, 3) + "-" + CPF_RESPONSAVEL.Substring(9, 2);

                    return cpf;

                }
                else
                    return CPF_RESPONSAVEL;
            }
        }


    }
    /// <summary>
    /// A flat pairing of one responsible person and one transported person by id and name, plus the
    /// responsible person's two phones.
    /// </summary>
    public class ResponsavelNomeTransportadoNome
    {
        public int ID_RESPONSAVEL { get; set; }
        public string TX_RESPONSAVEL { get; set; }
        public int ID_TRANSPORTADO { get; set; }
        public string TX_TRANSPORTADO { get; set; }
        public string TELEFONE_FIXO_RESPONSAVEL { get; set; }
        public string TELEFONE_CELULAR_RESPONSAVEL { get; set; }


    }
}
