/*
 * Checks an administrator's validity date against the date reported by the database, and marks an
 * expired active administrator inactive. AptoSimNao loads the database date and then the
 * administrator through DadosAdministrador. The loaded objects stay in instance fields after the
 * call.
 */
using System;
using VelnoZa.Models;
using VelnoZa.Service;
using System.Threading.Tasks;

namespace VelnoZa
{
    public class VerificaHabilitacao
    {
        Service.DadosAdministrador dadosadministrador;
        Administrador administrador;
        DatHoraBD datahorabd;
        /// <summary>
        /// Returns true only when the administrator was active and its validity date was earlier
        /// than the database date, and the update has been sent. Every other case returns false,
        /// including a failed load or update.
        /// </summary>
        public async Task<bool> AptoSimNao(int _codigo_administrador)
        {
            dadosadministrador = new Service.DadosAdministrador();
            try
            {
                datahorabd = await dadosadministrador.GetDataHoraBdAsync();

                administrador = await dadosadministrador.GetUsuarioCodigoAdministradorAsync(_codigo_administrador);

                //Se o id da vaga estiver ativo... verifica se está valido

                if (administrador.IN_ATIVO_ADMINISTRADOR == 1)
                {

                    // Both values go through Convert.ToDateTime. A validity date one day before
                    // the database date takes this branch, while an equal value does not, because
                    // the test is strictly less than.
                    if (Convert.ToDateTime(administrador.DATA_VALIDA_ATE_ADMINISTRADOR) < Convert.ToDateTime(datahorabd.DATA_ATUAL))
                    {
                        //Faz alteração da vaga... "Inativa!"

                        var atualizaradm = new Administrador
                        {
                            ID_USUARIO_ADMINISTRADOR = _codigo_administrador,
                            TX_USUARIO_ADMINISTRADOR = administrador.TX_USUARIO_ADMINISTRADOR,
                            NR_SENHA_ADMINISTRADOR = administrador.NR_SENHA_ADMINISTRADOR,
                            EMAIL_ADMINISTRADOR = administrador.EMAIL_ADMINISTRADOR,
                            NOME_ADMINISTRADOR = administrador.NOME_ADMINISTRADOR,
                            CPF_ADMINISTRADOR = administrador.CPF_ADMINISTRADOR,
                            IN_ATIVO_ADMINISTRADOR = 0,
                            DATA_ABERTURA_ADMINISTRADOR = administrador.DATA_ABERTURA_ADMINISTRADOR + "",
                            DATA_VALIDA_ATE_ADMINISTRADOR = administrador.DATA_VALIDA_ATE_ADMINISTRADOR + "",
                            DATA_PAGAMENTO_ADMINISTRADOR = administrador.DATA_PAGAMENTO_ADMINISTRADOR + "",
                            ID_DISPOSITIVO_ADMINISTRADOR = administrador.ID_DISPOSITIVO_ADMINISTRADOR,
                            NOME_DISPOSITIVO_ADMINISTRADOR = administrador.NOME_DISPOSITIVO_ADMINISTRADOR,
                            NAO_COBRAR_ADMINISTRADOR = administrador.NAO_COBRAR_ADMINISTRADOR,
                            LATITUDE_CADASTRO = administrador.LATITUDE_CADASTRO + "",
                            LONGITUDE_CADASTRO = administrador.LONGITUDE_CADASTRO + "",
                            NUMERO_CELULAR = administrador.NUMERO_CELULAR,
                            SENHA_TEMPORARIA = administrador.SENHA_TEMPORARIA,
                            QUANTIDADE_VEICULO = administrador.QUANTIDADE_VEICULO
                        };

                        // The new record copies every listed field from the loaded one except
                        // IN_ATIVO_ADMINISTRADOR, which is set to 0. Fields joined with an empty
                        // string become their text form, or an empty string when null.
                        await dadosadministrador.UpdateAdministradorAsync(atualizaradm);

                        return true;
                    }

                }

                return false;
            }
            catch (Exception)
            {

                return false;
            }
        }
    }
}
