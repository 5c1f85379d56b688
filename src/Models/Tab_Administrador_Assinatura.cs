/*
 * Holds an administrator's signature record: a registry number, identity document, address and
 * signature text.
 */
namespace VelnoZa.Models
{
   public class Tab_Administrador_Assinatura
    {
        public int ID_USUARIO_ADMINISTRADOR { get; set; }
        public int REGISTRO_PREFEITURA { get; set; }
        public string IDENTIDADE { get; set; }
        public string ENDERECO { get; set; }
        public string ASSINATURA { get; set; }
     }
}
