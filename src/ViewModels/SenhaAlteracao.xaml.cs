/*
 * Lets a signed-in account change its login name and its six-digit numeric password. On save it
 * validates the input and checks that the new name is not taken in the user, driver-access or
 * administrator stores. It asks for confirmation, finds the current account by the old name in
 * that same order, and updates the record in the first store that has it. It then emails the new
 * credentials to the address linked to that account and pushes MainMenu with the new name and
 * password. The identifiers given to the constructor are handed back to MainMenu on both exit
 * paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelnoZa.Models;
using VelnoZa.Service;
using System.Net.NetworkInformation;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SenhaAlteracao : TabbedPage
    {
        /// <summary>
        /// Data-access helpers are created in the constructor. The *_existe fields hold lookup
        /// results that OnButtonGravar overwrites and reuses between its steps.
        /// </summary>
        DadosUsuario dadosusuario;
        Usuario usuario_existe;
        Usuario usuario_novo;

        DadosResponsavel dadosresponsavel;
        ResponsavelCL responsavelcl;

        DadosMotoristaAcesso dadosmotoristaacesso;
        MotoristaAcesso motorista_existe;
        MotoristaAcesso motorista_novo;

        DadosAdministrador dadosadministrador;
        Administrador administrador_existe;
        Administrador administrador_novo;

        DadosCondutor dadoscondutor;
        CondutorCL condutorcl;

        string strEmail = string.Empty;
        /// <summary>
        /// Built by ValidarDadosDigitados, one line per failed rule, and shown by OnButtonGravar
        /// when validation fails.
        /// </summary>
        string texto_erro = string.Empty;
        /// <summary>
        /// The name and password the page was opened with. The old name locates the account to
        /// update, and both go back to MainMenu if the user leaves without saving.
        /// </summary>
        string strusuario;
        int intsenha;
        int intresponsavel;
        int intadministrador;
        int intidmotoristaacesso = 0;
        int intcondutor;
        EnviarEmail enviaremail;
        bool blnpago;

        /// <summary>
        /// Stores the caller's identifiers and clears two app-wide flags before the page is used.
        /// </summary>
        public SenhaAlteracao(string _usuario, int _intsenha, int _intresponsavel, int _intadministrador, int _intcondutor, bool _blnpago)
        {
            InitializeComponent();
            App.AtivaTread = false;
            App.BlnConsultarRestricao = false;
            dadosusuario = new DadosUsuario();
            dadosmotoristaacesso = new DadosMotoristaAcesso();
            dadosadministrador = new DadosAdministrador();
            dadosresponsavel = new DadosResponsavel();
            dadoscondutor = new DadosCondutor();
            strusuario = _usuario;
            intsenha = _intsenha;
            intresponsavel = _intresponsavel;
            intadministrador = _intadministrador;
            intcondutor = _intcondutor;
            blnpago = _blnpago;

            enviaremail = new EnviarEmail();

            this.ImgLock.Source = ImageSource.FromFile("Pwd.png");
        }
        /// <summary>
        /// Returning true swallows the hardware back button, so the page is left only through
        /// OnButtonRetornar or a successful save.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        async void OnButtonRetornar(object sender, EventArgs args)
        {
            // Drops the last child page, then opens MainMenu modally with the original, unchanged
            // credentials.
            this.Children.RemoveAt(this.Children.Count() - 1);
            await Navigation.PushModalAsync(new MainMenu(intresponsavel, intadministrador, intcondutor, blnpago, strusuario, intsenha, 0));
        }
        async void OnButtonGravar(object sender, EventArgs args)
        {
            try
            {
                string strNomeUsuario = string.Empty;
                string strEmail = string.Empty;
                string strtokengravar = string.Empty;
                string formato_so_data = "dd-MM-yyyy";

                if (!await ValidarDadosDigitados())
                {
                    await DisplayAlert("Atenção", texto_erro, "Continuar");
                    txtUsuario.Focus();
                    BtnGravar.IsEnabled = true;
                    return;
                }

                actLoad.IsRunning = true;

                // Counts how many of the three stores already hold an account under the entered
                // name. For example, if the current name is "joaosilva" and the user types
                // "JOAOSILVA", the names match ignoring case, so the limit is 1. A single hit in
                // the user store then passes, while a second hit in another store is rejected.
                int intVezes = 0;
                usuario_existe = await dadosusuario.GetUsuarioNomeAsync(txtUsuario.Text.Trim());
                if (usuario_existe != null)
                {
                    intVezes = intVezes + 1;
                }
                motorista_existe = await dadosmotoristaacesso.GetMotoristaNomeoAsync(txtUsuario.Text.Trim());
                if (motorista_existe != null)
                {
                    intVezes = intVezes + 1;
                }
                administrador_existe = await dadosadministrador.GetAdministradorNomeAsync(txtUsuario.Text.Trim());
                if (administrador_existe != null)
                {
                    intVezes = intVezes + 1;
                }
                // A kept name finds the user's own account once; a new name may be held by none.
                if (intVezes > (string.Equals(txtUsuario.Text.Trim(), strusuario.Trim(), StringComparison.OrdinalIgnoreCase) ? 1 : 0))
                {
                    actLoad.IsRunning = false;
                    await DisplayAlert("ATENÇÃO", "Nome de usuário escolhido já está em uso. Por favor, escolha outro.", "Continuar");
                    txtUsuario.Focus();
                    return;
                }

                actLoad.IsRunning = false;
                // The password is parsed as an integer, so "012345" is shown as 12345 and stored
                // that way below. Text that is not a number throws here and ends in the catch
                // block.
                string usuariosenha = "\nUsuário = " + txtUsuario.Text.Trim() + "\nSenha   = " + Convert.ToInt32(txtSenha.Text.Trim()).ToString() + "\n";
                bool resp = await DisplayAlert("ATENÇÃO", "Os dados para acesso são:" + usuariosenha + "\nConfirma aleração ?", "Sim", "Não");
                if (!resp)
                {
                    txtUsuario.Focus();
                    return;
                }

                actLoad.IsRunning = true;
                // Looks up the account under the old name: first the user store, then driver
                // access, then administrator. The first store that answers decides which email
                // address is used and which record is rewritten. Later stores are only queried
                // when earlier ones return null, so each branch below reads values assigned in
                // this pass.
                usuario_existe = await dadosusuario.GetUsuarioNomeAsync(strusuario.Trim());
                if (usuario_existe == null)
                {
                    motorista_existe = await dadosmotoristaacesso.GetMotoristaNomeoAsync(strusuario.Trim());
                    if (motorista_existe == null)
                    {
                        administrador_existe = await dadosadministrador.GetAdministradorNomeAsync(strusuario.Trim());
                        if (administrador_existe != null)
                        {
                            strEmail = administrador_existe.EMAIL_ADMINISTRADOR.Trim();
                        }
                    }
                    else
                    {
                        condutorcl = await dadoscondutor.GetCondutorCodigoAsync(motorista_existe.ID_CONDUTOR);
                        if (condutorcl != null)
                        {
                            strEmail = condutorcl.EMAIL_CONDUTOR.Trim();
                        }
                    }
                }
                else
                {
                    responsavelcl = await dadosresponsavel.GetResponsavelCodigoResponsavelAsync(usuario_existe.ID_RESPONSAVEL);
                    if (responsavelcl != null)
                    {
                        strEmail = responsavelcl.E_MAIL_RESPONSAVEL.Trim();
                    }
                }

                // If the old name matches none of the three stores, no record is updated, strEmail
                // stays empty, and the email and menu steps still run.
                if (usuario_existe != null)
                {
                    responsavelcl = await dadosresponsavel.GetResponsavelCodigoResponsavelAsync(usuario_existe.ID_RESPONSAVEL);
                    if (responsavelcl != null)
                    {
                        strEmail = responsavelcl.E_MAIL_RESPONSAVEL.Trim();
                    }

                    // The replacement keeps the record's identifier and its link to the
                    // responsible party. Only the name and password come from the form, and
                    // IN_ADMINISTRADOR is written as 0.
                    Usuario novoUsuario = new Usuario
                    {
                        ID_USUARIO = usuario_existe.ID_USUARIO,
                        TX_USUARIO = txtUsuario.Text.Trim(),
                        NR_SENHA = Convert.ToInt32(txtSenha.Text.Trim()),
                        IN_ADMINISTRADOR = 0,
                        ID_RESPONSAVEL = usuario_existe.ID_RESPONSAVEL
                    };
                    await dadosusuario.UpdateUsuarioAsync(novoUsuario);
                }
                else
                {
                    if (motorista_existe != null)
                    {
                        // Keeps the access identifier and the linked conductor, takes the new name
                        // and password, and writes the record as active.
                        MotoristaAcesso novoMotorista = new MotoristaAcesso
                        {
                            ID_MOTORISTA_ACESSO = motorista_existe.ID_MOTORISTA_ACESSO,
                            TX_MOTORISTA_ACESSO = txtUsuario.Text.Trim(),
                            NR_MOTORISTA_SENHA = Convert.ToInt32(txtSenha.Text.Trim()),
                            ID_CONDUTOR = motorista_existe.ID_CONDUTOR,
                            IN_ATIVO = 1
                        };
                        await dadosmotoristaacesso.UpdateMotoristaAcessoAsync(novoMotorista);
                    }
                    else
                    {
                        if (administrador_existe != null)
                        {
                            // An empty stored token is replaced with App.strToken. A null token
                            // does not equal string.Empty, so it is carried over unchanged.
                            if (administrador_existe.TOKEN == string.Empty)
                            {
                                strtokengravar = App.strToken;
                            }
                            else
                            {
                                strtokengravar = administrador_existe.TOKEN;
                            }

                            // Every administrator field is copied so the update does not clear
                            // them. The temporary-password flag is reset to 0 and the account is
                            // marked active. The three dates are parsed with Convert.ToDateTime
                            // and rewritten as dd-MM-yyyy, and a value that cannot be parsed
                            // throws into the catch block.
                            Administrador novoAdministrador = new Administrador
                            {
                                ID_USUARIO_ADMINISTRADOR = administrador_existe.ID_USUARIO_ADMINISTRADOR,
                                TX_USUARIO_ADMINISTRADOR = txtUsuario.Text.Trim(),
                                NR_SENHA_ADMINISTRADOR = Convert.ToInt32(txtSenha.Text.Trim()),
                                EMAIL_ADMINISTRADOR = administrador_existe.EMAIL_ADMINISTRADOR,
                                NOME_ADMINISTRADOR = administrador_existe.NOME_ADMINISTRADOR,
                                CPF_ADMINISTRADOR = administrador_existe.CPF_ADMINISTRADOR,
                                IN_ATIVO_ADMINISTRADOR = 1,
                                DATA_ABERTURA_ADMINISTRADOR = Convert.ToDateTime(administrador_existe.DATA_ABERTURA_ADMINISTRADOR).ToString(formato_so_data),
                                DATA_VALIDA_ATE_ADMINISTRADOR = Convert.ToDateTime(administrador_existe.DATA_VALIDA_ATE_ADMINISTRADOR).ToString(formato_so_data),
                                DATA_PAGAMENTO_ADMINISTRADOR = Convert.ToDateTime(administrador_existe.DATA_PAGAMENTO_ADMINISTRADOR).ToString(formato_so_data),
                                NOME_DISPOSITIVO_ADMINISTRADOR = administrador_existe.NOME_DISPOSITIVO_ADMINISTRADOR,
                                ID_DISPOSITIVO_ADMINISTRADOR = administrador_existe.ID_DISPOSITIVO_ADMINISTRADOR,
                                NAO_COBRAR_ADMINISTRADOR = administrador_existe.NAO_COBRAR_ADMINISTRADOR,
                                LATITUDE_CADASTRO = administrador_existe.LATITUDE_CADASTRO,
                                LONGITUDE_CADASTRO = administrador_existe.LONGITUDE_CADASTRO,
                                NUMERO_CELULAR = administrador_existe.NUMERO_CELULAR,
                                SENHA_TEMPORARIA = 0,
                                QUANTIDADE_VEICULO = administrador_existe.QUANTIDADE_VEICULO,
                                SUSPENSO = administrador_existe.SUSPENSO,
                                TOKEN = strtokengravar
                            };
                            await dadosadministrador.UpdateAdministradorAsync(novoAdministrador);
                        }
                    }
                }

                // The message carries the password exactly as typed, including leading zeros,
                // unlike the integer that was stored.
                string strMensagem = "VelnoZa atualização de senha.\n\n";
                strMensagem = strMensagem + "Prazado(a) " + strNomeUsuario + " ,segue a credencial para acesso ao aplicativo mobile eBraraLia-Line. \n" + "Usuário: " + txtUsuario.Text + "\n" + "Senha: " + Convert.ToString((txtSenha.Text));
                // The send result only decides which alert appears. Whether it succeeds or fails,
                // the flow continues to the menu.
                bool blnenviouemail = await enviaremail.EnviandoEmail(strEmail, strMensagem);
                if (blnenviouemail)
                {
                    await DisplayAlert("Sucesso", "Permissão de acesso registrada e  enviada para e-mail:\n " + strEmail, "Continuar");
                }
                else
                {
                    await DisplayAlert("Falha", "Falha ao enviar e-mail para :\n " + strEmail, "Continuar");
                }

                actLoad.IsRunning = false;
                // MainMenu receives the new name and password, so the session goes on with the
                // updated credentials.
                this.Children.RemoveAt(this.Children.Count() - 1);
                await Navigation.PushModalAsync(new MainMenu(intresponsavel, intadministrador, intcondutor, blnpago, txtUsuario.Text, Convert.ToInt32(txtSenha.Text), 0));
            }
            catch (Exception)
            {
                // Any exception in the save flow, including parse failures, ends here with the
                // same connectivity message. The spinner stops and the page stays open.
                await DisplayAlert("Atenção",
                    "Aplicativo não pode atualizar os dados. Verifique se há internet disponível.", "OK");
                actLoad.IsRunning = false;
            }
        }

        /// <summary>
        /// Checks every rule instead of stopping at the first failure, so the alert can list all
        /// problems together. Returns true only when no rule set blnerro.
        /// </summary>
        async System.Threading.Tasks.Task<bool> ValidarDadosDigitados()
        {
            bool blnerro = false;
            bool senhainvalida = true;
            texto_erro = "";
            await System.Threading.Tasks.Task.Delay(100);
            if (string.IsNullOrEmpty(txtUsuario.Text))
            {
                texto_erro += "Informe o usuário\n";
                blnerro = true;
            }
            else
            {
                // txtUsuario_OnTextChanged caps the name at 15 characters, so accepted names are 6
                // to 15 characters long.
                if (txtUsuario.Text.Length < 6)
                {
                    texto_erro += "Usuário deve conter no mínimo 6 caracteres.\n";
                    blnerro = true;
                }
            }

            if (string.IsNullOrEmpty(txtSenha.Text))
            {
                texto_erro += "Informe a senha\n";
                blnerro = true;
            }
            else
            {
                // txtSenha_OnTextChanged caps the password at 6 characters, so passing this check
                // means exactly six.
                if (txtSenha.Text.Length < 6)
                {
                    texto_erro += "Senha deve conter obrigatóriamente 6 dígitos\n";
                    blnerro = true;
                }
                else
                {
                    // Compares characters 1 to 5 with the first one. For "777777" no difference is
                    // found, senhainvalida stays true, and the password is rejected. For "777778"
                    // the difference at index 5 clears the flag.
                    string strfristchar = txtSenha.Text.Substring(0, 1);
                    for (int intInd = 1; intInd < 6; intInd++)
                    {
                        if (txtSenha.Text.Substring(intInd, 1) != strfristchar)
                        {
                            senhainvalida = false;
                            break;
                        }
                    }

                    if (senhainvalida)
                    {
                        texto_erro += "Senha com 6 dígitos iguais inválida\n";
                        blnerro = true;
                    }
                    // Only these two literal sequences are refused, so other runs such as "234567"
                    // pass.
                    if (txtSenha.Text == "123456" || txtSenha.Text == "654321")
                    {
                        texto_erro += "Senha com 6 dígitos sequencias inválida\n";
                        blnerro = true;
                    }
                }
            }
            if (blnerro)
            {
                return false;
            }
            return true;
        }
        void LimparDados()
        {
            txtUsuario.Text = "";
            txtSenha.Text = "";
        }

        /// <summary>
        /// Cuts the entry back to six characters. Setting Text raises this event again with length
        /// 6, which does nothing. The alert is not awaited, and the empty catch absorbs any
        /// exception, such as a null NewTextValue.
        /// </summary>
        private void txtSenha_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 6)
                {
                    txtSenha.Text = txtSenha.Text.Remove(6);
                    DisplayAlert("Atenção", "Limite máximo de 6 caracteres.", "Continuar");
                }
            }
            catch { }
        }

        /// <summary>
        /// Same trimming as the password handler, with a limit of 15 characters for the user name.
        /// </summary>
        private void txtUsuario_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 15)
                {
                    txtUsuario.Text = txtUsuario.Text.Remove(15);
                    DisplayAlert("Atenção", "Limite máximo de 15 caracteres.", "Continuar");
                }
            }
            catch { }
        }
        public class Produto
        {
            public string identificacao { get; set; }
        }
    }
}
