/*
 * A popup page that registers app access for one of three user types, chosen from a list:
 * administrator (1), driver (2) or student guardian (3). One second after the page opens, a timer
 * shows a help popup, reads a GPS fix and loads the type list, but only if location and internet
 * are both available. For type 1 the form is validated and a numeric code is emailed; typing that
 * code back saves the administrator and emails the credentials. For types 2 and 3 the email is
 * checked against existing records, and a username and password are generated, saved and emailed
 * right away. The generated credentials, the selected type and the looked-up records are kept in
 * fields that these steps share across async calls.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using Xamarin.Forms;
using VelnoZa.Models;
using VelnoZa.Service;
using System.Threading.Tasks;
using System.Collections.Generic;
using VelnoZa.Validator;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdministradorInformacao : Rg.Plugins.Popup.Pages.PopupPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Security code emailed to a new administrator, as the decimal text of a number from 0 to
        /// 999998 with no zero padding, so it can be shorter than six digits.
        /// </summary>
        private string strCodigoGerado = string.Empty;
        /// <summary>
        /// Six-character username built in GerarSenha; it is saved by GravarDados and emailed
        /// afterwards.
        /// </summary>
        private string strUsuario = string.Empty;
        /// <summary>
        /// Password as the decimal text of a random number below 999999; GravarDados converts it
        /// back with Convert.ToInt32, and it always fits an int.
        /// </summary>
        private string numSenha = string.Empty;
        /// <summary>
        /// Driver id and name for the driver currently being processed; CertificarEmail sets them
        /// on each pass of its driver loop before calling GerarSenha.
        /// </summary>
        int intIdCondutor = 0;
        string strNomne = string.Empty;
        private ObservableCollection<TipoUsuario> _tipousuario;
        DatHoraBD datahorabd;

        bool isLoading;

        InternetDisponivel internetAcesso;

        DadosAdministrador dadosadministrador;
        Administrador administradorcl;
        DadosMotoristaAcesso dadosmotoristaacesso;
        DadosResponsavel dadosresponsavel;
        DadosCondutor dadoscondutor;
        ResponsavelCL responsavelcl;
        CondutorCL condutorcl;
        List<CondutorCL> condutorlista;
        DadosUsuario dadosusuario;
        Usuario usuariocl;
        MotoristaAcesso motoristaacesso;

        double _latitudeAjuste;
        double _longitudeAjuste;
        /// <summary>
        /// Id of the selected user type: 1 administrator, 2 driver, 3 guardian, and 0 while nothing
        /// is selected. Most branches in the page switch on this value.
        /// </summary>
        int intTipoUsuario;

        object token_seguranca;
        DadosTokenSeguranca dadostokenseguranca;

        EnviarEmail enviaremail;

        /// <summary>
        /// Builds the data and email helpers, binds the page to itself so IsLoading can drive the
        /// XAML, and starts a one-second timer for the help popup.
        /// </summary>
        public AdministradorInformacao()
        {
            this.InitializeComponent();

            internetAcesso = new InternetDisponivel();
            dadosadministrador = new DadosAdministrador();
            dadosmotoristaacesso = new DadosMotoristaAcesso();
            dadosresponsavel = new DadosResponsavel();
            dadoscondutor = new DadosCondutor();
            dadosusuario = new DadosUsuario();
            dadostokenseguranca = new DadosTokenSeguranca();
            enviaremail = new EnviarEmail();

            // The XAML bindings, such as IsLoading, look up their properties on the page itself,
            // so the BindingContext must be this.
            this.BindingContext = this;

            ImgLock.Source = ImageSource.FromFile("Pwd.png");
            // MensagemHelp returns false, so the timer fires only once.
            Device.StartTimer(new TimeSpan(0, 0, 1), MensagemHelp);
        }

        /// <summary>
        /// Returns whether internet is available. When it is not, the loading indicator is cleared
        /// first so the caller does not leave a spinner running.
        /// </summary>
        public async Task<bool> VerificarAcesso()
        {
            if (!(await internetAcesso.ChecarInternetDisponivel()))
            {
                retirar();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tries to get a GPS fix through ApontarPosicaoAtual, which also stores the coordinates
        /// that GravarDados later saves for an administrator. If there is no fix, the user is
        /// alerted and this popup is closed. Any exception counts as failure.
        /// </summary>
        public async Task<bool> VerificarGPS()
        {
            try
            {
                var valido = await ApontarPosicaoAtual();
                if (!valido)
                {
                    await DisplayAlert("ATENÇÃO", "Ligue o GPS do aparelho. Geração de senha depende desta função habilitada.", "Retornar");
                    // The pop is not awaited, so false is returned while the popup may still be
                    // closing.
                    PopupNavigation.PopAsync(true);
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Timer callback. It starts the async help flow without waiting for it and returns false
        /// so the timer stops.
        /// </summary>
        private bool MensagemHelp()
        {
            ExibirAsync();
            return false;
        }

        /// <summary>
        /// async void wrapper, because a timer callback cannot await ExibirHelp.
        /// </summary>
        async void ExibirAsync()
        {
            await ExibirHelp();
        }

        /// <summary>
        /// Runs in this order: show the help popup, require GPS, then require internet. Only after
        /// both checks pass is the type list filled. Without a GPS fix the page has already been
        /// popped, so the list stays empty.
        /// </summary>
        private async Task<bool> ExibirHelp()
        {
            await Navigation.PushPopupAsync(new MensagemPagmento(2));
            if (!await VerificarGPS())
            {
                return false;
            }
            if (await VerificarAcesso())
            {
                _tipousuario = TipoUsuarioService.GetTipoUsuario();

                lstTipoUsuario.ItemsSource = _tipousuario;
                return true;
            }
            else
            {
                await DisplayAlert("Atenção", "Dispositivo sem comunicação com servidor de dados. Verifique se há conexão com internet.", 
                                   "Retornar");
                await PopupNavigation.PopAsync(true);
                return false;
            }           
        }

        /// <summary>
        /// Caps the email at 40 characters. Assigning Text raises this event again with the
        /// shortened value. The catch also absorbs a null NewTextValue.
        /// </summary>
        void txEmail_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 40)
                {
                    txEmail.Text = txEmail.Text.Remove(40);
                }
            }
            catch { }
        }

        /// <summary>
        /// Same 40-character cap for the name field.
        /// </summary>
        void TxNome_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 40)
                {
                    TxNome.Text = TxNome.Text.Remove(40);
                }
            }
            catch { }
        }

        /// <summary>
        /// Strips non-digits and caps the phone at 15 characters. The cap checks e.NewTextValue but
        /// trims the current Text, which the digit filter may already have shortened.
        /// </summary>
        private void TxTelCelular_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!(Regex.IsMatch(e.NewTextValue, "^[0-9]+$", RegexOptions.ECMAScript)))
                    (sender as Entry).Text = Regex.Replace(e.NewTextValue, "[^0-9]", string.Empty);

                if (e.NewTextValue.Length > 15)
                {
                    TxTelCelular.Text = TxTelCelular.Text.Remove(15);
                }
            }
            catch { }
        }

        /// <summary>
        /// Strips non-digits and caps the CPF at 12 characters, in the same way as the phone field.
        /// </summary>
        private void TxCpf_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!(Regex.IsMatch(e.NewTextValue, "^[0-9]+$", RegexOptions.ECMAScript)))
                    (sender as Entry).Text = Regex.Replace(e.NewTextValue, "[^0-9]", string.Empty);

                if (e.NewTextValue.Length > 12)
                {
                    TxCpf.Text = TxCpf.Text.Remove(12);
                }
            }
            catch { }
        }

        void TxCodConfirma_OnFocus(object sender, TextChangedEventArgs e)
        {
            try
            {

            }
            catch { }
        }

        /// <summary>
        /// Confirms the administrator's emailed code. The comparison runs only when the typed
        /// length equals the generated code's length. For example, if the code is "4237", the check
        /// fires at four digits and never waits for six. On a match the field is locked, the
        /// credentials are saved and then emailed, and the popup closes. If saving fails, the field
        /// is cleared and re-enabled so the code can be typed again.
        /// </summary>
        private async void TxCodConfirma_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Any non-digit is removed. Setting Text raises this handler again with the
                // cleaned value, and that second pass performs the length and code checks.
                if (!(Regex.IsMatch(e.NewTextValue, "^[0-9]+$", RegexOptions.ECMAScript)))
                    (sender as Entry).Text = Regex.Replace(e.NewTextValue, "[^0-9]", string.Empty);

               

                if (e.NewTextValue.Length > 6)
                {
                    TxCodConfirma.Text = TxCodConfirma.Text.Remove(6);
                }

                if (TxCodConfirma.Text.Length == strCodigoGerado.Length)
                {
                    if (TxCodConfirma.Text == strCodigoGerado)
                    {
                        // The field is locked before saving so further typing cannot start a
                        // second save while this one is awaited.
                        TxCodConfirma.IsEnabled = false;
                        await MostrarIcone();
                      

                        var gravou = await GravarDados();
                        if (gravou)
                        {

                           

                            // The credentials email is only built after GravarDados succeeds, so
                            // an email never carries an unsaved username and password.
                            string strCorpoEmail = "Prazado(a) " + TxNome.Text + " ,segue a credencial para acesso ao aplicativo mobile eBraraLia-Line \nUsuário: " + strUsuario + "\n";
                            strCorpoEmail += "Senha: " + Convert.ToString(numSenha) + "\n";
                            strCorpoEmail += "\n\nImportante: Os responsáveis pelos alunos poderão utilizar o app sem efetuar qualquer forma de pagamento.";
                            strCorpoEmail += "\nAcessibilidade, qualidade e segurança para seus clientes.";
                            strCorpoEmail += "\n\n\nUtilize o e-mail: contato@transporte-escolar.example para reportar dificuldades na operação e dicas para melhorias.";
                            strCorpoEmail += "\n\n\nSite: transporte-escolar.example";

                            if (await enviaremail.EnviandoEmail(txEmail.Text, strCorpoEmail))
                            {
                                await DisplayAlert("E-MAIL ENVIADO", TxNome.Text + ",\nAcesse o e-mail novamente, obtenha o usuário e senha, digite-os nos campos com mesma identificação e clique no botão VERDE entrar.", "Continuar");
                                Android.Widget.Toast.MakeText(Android.App.Application.Context, "Parabéns " + TxNome.Text + " ,Usuário e senha enviados para e-mail.\nVocê é muito bem vindo ao grupo eVelnoZa.", Android.Widget.ToastLength.Long).Show();

                            }
                            else
                            {
                                await DisplayAlert("Falha", "Falha ao enviar e-mail para :\n " + txEmail.Text, "Continuar");
                            }
                            // The popup closes after a successful save whether or not the email
                            // was sent; only the alert differs.
                            retirar();
                            PopupNavigation.PopAsync(true);
                        }
                        else
                        {
                            await DisplayAlert("Atenção", "Falha ao gravar os dados do administrador. Por favor, digite novamente o código de segurança.", "Continuar");
                            TxCodConfirma.IsEnabled = true;
                            TxCodConfirma.Text = string.Empty;
                            TxCodConfirma.Focus();
                        }
                    }
                    else
                    {
                        await DisplayAlert("Atenção", "Código inválido. Verifique e-mail enviado com código de segurança.", "Continuar");
                    }
                }

            }
            catch { }
        }

        /// <summary>
        /// Sets IsLoading to true, then waits 100 ms before returning.
        /// </summary>
        async Task<bool> MostrarIcone()
        {
            mostrar();
            await Task.Delay(100);
            return true;
        }

            /// <summary>
            /// Handles the generate-access button. The button is disabled on entry; each failing
            /// branch either re-enables it here or leaves that to the method it called. For any
            /// chosen type the email must pass the format check and CertificarEmail, and type 1
            /// must also pass the CPF check. Types 0, 1 and 3 then go on to GerarSenha. Type 2
            /// stops here, because CertificarEmail has already created every driver's access.
            /// </summary>
            private async void BtnAdministrador_Clicked(object sender, EventArgs args)
        {

            BtnAdministrador.IsEnabled = false;
            if (intTipoUsuario > 0)
            {
                if (await ValidarEmail(txEmail.Text))
                {
                    // On this early return the button's state is the one left by CertificarEmail,
                    // which re-enables it on every path.
                    if (!(await CertificarEmail()))
                    {
                        txEmail.Focus();
                        return;
                    }                 
                }
                else
                {
                    await DisplayAlert("Atenção", "Este e-mail não é válido.", 
                                      "Retornar");
                    BtnAdministrador.IsEnabled = true;
                    txEmail.Focus();
                    return;
                }

                if (intTipoUsuario == 1)
                {
                    if (!(await CertificarCPF()))
                    {
                        TxCpf.Focus();
                        return;
                    }
                }
            }

           
            if (intTipoUsuario != 2)
            {
                await GerarSenha();
                return;
            }     
        }

        /// <summary>
        /// For an administrator, looks the CPF up with TxCpf parsed as a double. If an
        /// administrator already has it, the check fails. A parse or network exception also fails
        /// the check, with an alert.
        /// </summary>
        private async Task<bool> CertificarCPF()
        {

            try
            {
                if (intTipoUsuario == 1)
                {
                    administradorcl = await dadosadministrador.GetUsuarioCPFAdministradorAsync(Convert.ToDouble(TxCpf.Text.Trim()));
                    if (administradorcl != null)
                    {
                        await DisplayAlert("Atenção", "Este CPF já está sendo utilizado por um administrador.", "Retornar");
                        BtnAdministrador.IsEnabled = true;
                        return false;
                    }
                    return true;
                }
                return true;
            }
            catch
            {
                await DisplayAlert("Desculpe", "Não foi possivel verificar autenticidade do CPF.\nVerifique disponiblidade de internet e tente novamente.", "Retornar");
                return false;
            }
        }




        /// <summary>
        /// Requests a security token for the given login code and username and stores its string
        /// form in App.Token_Seguranca_Jwt. A null token would throw at ToString, and callers catch
        /// that.
        /// </summary>
        private async Task ObtendoTokenPwd(int _int_cod_login, string _str_usuario)
        {
            token_seguranca = await dadostokenseguranca.GetTokenSegurancaAsync(_int_cod_login, _str_usuario);
            App.Token_Seguranca_Jwt = token_seguranca.ToString();
        }

        /// <summary>
        /// Checks the email against existing records for the selected type, after first fetching a
        /// token with login code 0. Type 1 needs an email that no administrator uses yet. Type 3
        /// needs a known guardian without a user account. Type 2 needs a known driver, then loads
        /// the drivers for that email with the flag set to true and runs GerarSenha once per
        /// driver. So this type's credentials are created and emailed inside this check.
        /// </summary>
        private async Task<bool> CertificarEmail()
        {
            try
            {
                BtnAdministrador.IsEnabled = false;

                await ObtendoTokenPwd(0, txEmail.Text.Trim());

                if (intTipoUsuario == 1)
                {
                    administradorcl = await dadosadministrador.GetAdministradorEmailAsync(txEmail.Text.Trim());
                    if (administradorcl != null)
                    {
                        await DisplayAlert("Atenção", "Este e-mail já está sendo utilizado por um administrador.", "Retornar");
                        BtnAdministrador.IsEnabled = true;
                        return false;
                    }
                }
                if (intTipoUsuario == 2)
                {
                    condutorcl = await dadoscondutor.GetCondutorEmailAsync(txEmail.Text.Trim());
                    if (condutorcl == null)
                    {
                        await DisplayAlert("Atenção", "Este e-mail não está cadastrado para um condutor.\nFale com o administrador do transporte escolar.", "Retornar");
                        BtnAdministrador.IsEnabled = true;
                        return false;
                    }
                    // A driver that already has an access id only triggers a warning, and the flow
                    // continues.
                    if (condutorcl.ID_MOTORISTA_ACESSO > 0)
                    {
                        await DisplayAlert("Atenção", "Este e-mail já possui acesso para condutor. O APP criará novo(s) acesso(s) condutore(s) cadastrado(s) neste e-mail.", "Continuar");
                    }
                    
                    condutorlista = await dadoscondutor.GetCondutorEmailListaAsync(txEmail.Text.Trim(), true);
                    if (condutorlista.Count == 0)
                    {
                        await DisplayAlert("Atenção", "Não foi encontrado motorista sem usuário e senha de acesso para e-mail informado..", "Retornar");
                        BtnAdministrador.IsEnabled = true;
                        return false;
                    }

                    // Each pass overwrites intIdCondutor, condutorcl and strNomne before calling
                    // GerarSenha. GravarDados reads those fields, so each driver gets its own
                    // access record.
                    foreach(var dados in condutorlista)
                    {
                       intIdCondutor = dados.ID_CONDUTOR;
                        condutorcl = dados;
                        strNomne = dados.TX_CONDUTOR;

                        await GerarSenha(); 
                        
                    }
                    
                }
                // For a guardian, responsavelcl is kept for GerarSenha and GravarDados, which read
                // its name and id later.
                if (intTipoUsuario == 3)
                {
                    responsavelcl = await dadosresponsavel.GetResponsavelEmailAsync(txEmail.Text.Trim());
                    if (responsavelcl == null)
                    {
                        await DisplayAlert("Atenção", "Este e-mail não está cadastrado para um responsável por aluno.\nFale com o administrador do transporte escolar.", "Retornar");
                        BtnAdministrador.IsEnabled = true;
                        return false;
                    }

                    if (responsavelcl.ID_RESPONSAVEL > 0)
                    {
                        usuariocl = await dadosusuario.GetUsuarioResponsavelAsync(responsavelcl.ID_RESPONSAVEL);
                        if (usuariocl != null)
                        {
                            await DisplayAlert("Atenção", "Este e-mail já está cadastrado para um responsável por aluno e possui usuário e senha de acesso.", "Retornar");
                            BtnAdministrador.IsEnabled = true;
                            return false;
                        }
                    }
                }

                // Reached for every type that passed its checks, including type 2 after its loop.
                BtnAdministrador.IsEnabled = true;
                return true;
            }
            catch
            {
                await DisplayAlert("Desculpe", "Não foi possivel verificar autenticidade do e-mail.\nVerifique disponiblidade de internet e tente novamente.", "Retornar");
                BtnAdministrador.IsEnabled = true;
                return false;
            }
        }


        /// <summary>
        /// Closes the popup without awaiting the pop.
        /// </summary>
        void OnButtonSair(object sender, EventArgs args)
        {
            PopupNavigation.PopAsync(true);
        }

        /// <summary>
        /// Collects the label of every invalid field into one message instead of stopping at the
        /// first problem. The name must be more than 8 characters and must contain a space after
        /// trimming. The CPF must pass CPF.IsCpf. For the phone, at least 9 characters are needed;
        /// the first two are dropped and the rest goes to ValidarTelefone, and the phone label is
        /// added when that call returns true. If any label was collected, an alert lists them, the
        /// button is re-enabled and the result is false.
        /// </summary>
        private async Task<bool> ValidarCampos()
        {
            CPF cpfvalido = new CPF();
            string strCritica = string.Empty;
            if (lstTipoUsuario.SelectedIndex == -1)
            {
                strCritica = "Tipo usuário \n";
            }

            if (txEmail.Text != null)
            {
                if (!(await ValidarEmail(txEmail.Text)))
                    strCritica += "E-mail \n";
            }
            else
            {
                strCritica += "E-mail \n";
            }

            if (TxNome.Text != null)
            {
                if (TxNome.Text != string.Empty && TxNome.Text.Length > 8)
                {
                    int intposicao = TxNome.Text.Trim().IndexOf(" ");
                    if (intposicao == -1)
                    {
                        strCritica += "Nome \n";
                    }
                }
                else
                {
                    strCritica += "Nome \n";
                }
            }
            else
            {
                strCritica += "Nome \n";
            }

            if (TxCpf.Text != null)
            {
                if (TxCpf.Text != string.Empty)
                {
                    if (!(await cpfvalido.IsCpf(TxCpf.Text)))
                    {
                        strCritica += "CPF \n";
                    }
                }
                else
                {
                    strCritica += "CPF\n";
                }
            }
            else
            {
                strCritica += "CPF\n";
            }

            if (TxTelCelular.Text != null)
            {
                if (TxTelCelular.Text.Length > 8)
                {
                    // For example, "11987654321" is reduced to "987654321" before the pattern
                    // check.
                    string strTelefone = TxTelCelular.Text.Substring(2, TxTelCelular.Text.Length - 2);
                    if (ValidarTelefone(strTelefone.Trim()))
                    {
                        strCritica += "Número celular";
                    }
                }
                else
                {
                    strCritica += "Número celular";
                }
            }
            else
            {
                strCritica += "Número celular";
            }

            if (strCritica == string.Empty)
            {
                return true;
            }
            else
            {
                await DisplayAlert("Dados inválidos", strCritica, "Continuar");
                BtnAdministrador.IsEnabled = true;
                return false;
            }
        }

        /// <summary>
        /// Creates a code, stores it in strCodigoGerado, and emails it once internet is confirmed.
        /// It returns false without an alert if the phone has fewer than 9 characters or an
        /// exception occurs.
        /// </summary>
        private async Task<bool> GerarCodigoSeguranca()
        {
            try
            {
                if (TxTelCelular.Text.Length >= 9)
                {

                    // The code is stored before the internet check, so even a failed send replaces
                    // the code expected by TxCodConfirma.
                    string numRandomico = NumeroAleatorio(0, 999999).ToString();
                    strCodigoGerado = numRandomico;
                    if (await VerificarAcesso())
                    {

                        retirar();
                        if (await EnviarCodigoSeguranca("eBraraLia-Line: \n\nCódigo de segurança :" + numRandomico + "\n\nUtilize-o para liberar acesso ao app."))
                        {
                            return true;
                        }
                        else
                        {
                            BtnAdministrador.IsEnabled = true;
                            return false;
                        }

                    }
                    else
                    {
                        await DisplayAlert("Atenção", "Dispositivo sem comunicação com servidor de dados. Verifique se há conexão com internet.", 
                                          "Retornar");
                        BtnAdministrador.IsEnabled = true;
                        return false;
                    }
                    
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a number in [minimo, maximo). Four random bytes become a uint, which is reduced
        /// modulo the range size and offset by minimo. For example, (0, 27) gives 0 to 26, and (0,
        /// 999999) gives 0 to 999998. The range must be positive, because maximo equal to minimo
        /// would divide by zero.
        /// </summary>
        private static int NumeroAleatorio(int minimo, int maximo)
        {
            using (var rng = RandomNumberGenerator.Create())
            {
                byte[] bytes = new byte[4];
                rng.GetBytes(bytes);
                uint valor = BitConverter.ToUInt32(bytes, 0);
                return minimo + (int)(valor % (uint)(maximo - minimo));
            }
        }

        /// <summary>
        /// Generates the username and password. For types 0 and 1 it first validates the form and
        /// emails the security code; type 1 then waits for TxCodConfirma to save the data. For
        /// types 2 and 3 it saves and emails straight away through EnviarUsuarioSenha. Any
        /// exception shows an alert and re-enables the button.
        /// </summary>
        private async Task GerarSenha()
        {

            string strLetra = string.Empty;

            try
            {
               
                // With no type chosen (0) the form check runs too, and it names the missing type.
                if (intTipoUsuario <= 1)
                {

                    var valido = await ValidarCampos();
                    if (!valido)
                    {
                        return;
                    }

                    if (!(await GerarCodigoSeguranca()))
                    {
                        BtnAdministrador.IsEnabled = true;
                        return;
                    }
                    TxCodConfirma.IsEnabled = true;
                    TxCodConfirma.Focus();
                }

                await MostrarIcone();
                if(await VerificarAcesso())
                {
                    // The password is created before the type branch, so the administrator path
                    // keeps it in numSenha until the code is confirmed.
                    numSenha = NumeroAleatorio(0, 999999).ToString();
               
                    // The alphabet has 27 characters, matching NumeroAleatorio(0, 27), so every
                    // index from 0 to 26 is a valid Substring start.
                    string alfabeto = "ABCDEFGHIJKLMNOPQRSTUVWXYZ@";
                    strUsuario = string.Empty;

                    for (int i = 0; i < 6; i++)
                    {
                        int intNumero = NumeroAleatorio(0, 27);
                        strLetra = alfabeto.Substring(intNumero, 1);
                        strUsuario += strLetra;
                    }

                    // An administrator's inputs are locked so the data saved after code
                    // confirmation matches what was validated.
                    if (intTipoUsuario == 1)
                    {
                        txEmail.IsEnabled = false;
                        TxCpf.IsEnabled = false;
                        TxNome.IsEnabled = false;
                        TxTelCelular.IsEnabled = false;
                        lstTipoUsuario.IsEnabled = false;
                        retirar();

                    }
                    else
                    {
                        // A driver's name was already set by CertificarEmail's loop; only a
                        // guardian's name is taken from responsavelcl here.
                        if(intTipoUsuario == 3)
                        {
                            strNomne = responsavelcl.TX_RESPONSAVEL;
                        }
                        await EnviarUsuarioSenha(strNomne, strUsuario, numSenha);
                    }
                }
                else
                {
                    await DisplayAlert("Atenção", "Sem comunicação com servidor de dados. Verifique internet, clique novamente em Gerar Acesso.", "Continuar");
                    BtnAdministrador.IsEnabled = true;
                    retirar();
                }
            }
            catch
            {
                await DisplayAlert("Atenção", "Erro ao gerar usuário e senha. Por favor, clique novamente em Gerar Acesso.", "Continuar");
                BtnAdministrador.IsEnabled = true;
            }
        }

        /// <summary>
        /// Saves the record for the current type and, if that works, emails the username and
        /// password to the address in the email field. If saving fails, only an alert is shown;
        /// IsLoading and the button are left as they were.
        /// </summary>
        private async Task EnviarUsuarioSenha(string _Nome, string _Usuario, string _Senha)
        {
            var saveitem = await GravarDados();
       
            if (saveitem)
            {
                
                string strCorpoEmail = "Prazado(a) " + _Nome + " ,segue a credencial para acesso ao aplicativo mobile eBraraLia-Line \nUsuário: " + _Usuario + "\n";
                strCorpoEmail += "Senha: " + Convert.ToString(_Senha) + "\n";
        
                strCorpoEmail += "\n\n\nUtilize o e-mail: contato@transporte-escolar.example para reportar dificuldades na operação e dicas para melhorias.";
                strCorpoEmail += "\n\n\nSite: transporte-escolar.example";
                strCorpoEmail += "\n\nBem vindo a BraraLia-Line.";
                strCorpoEmail += "\n\n(00 - 90000-0000) - Comercial.\n";
                strCorpoEmail += "\nPor favor, não responda este e-mail.\n\n";

                if (await enviaremail.EnviandoEmail(txEmail.Text, strCorpoEmail))
                {
                    // The alert uses the strNomne field rather than the _Nome parameter. For type
                    // 3, GerarSenha assigns the guardian's name to strNomne before calling, so
                    // both hold the same value.
                    await DisplayAlert("Sucesso", "Permissão de acesso de " + strNomne + " registrada e  enviada para e-mail:\n " + txEmail.Text, "Próximo");
                }
                else
                {
                    await DisplayAlert("Atenção", "Não foi possivel gerar e enviar o acesso para e-mail.\nClique novamente em Gerar Acesso.", "Continuar");
                }
                retirar();
                BtnAdministrador.IsEnabled = true;
                return;
            }
            else
            {
                await DisplayAlert("Atenção", "Falha ao gravar as informações de acesso. Clique novamente em Gerar Acesso.", "Continuar");
                return;
            }
        }

      

        /// <summary>
        /// Stores the chosen type's Id and adjusts the form for it. A SelectedIndex of -1, such as
        /// after the list is reset, is ignored.
        /// </summary>
        private void lstTipoUsuario_SelectedIndexChanged(object sender, EventArgs e)
        {         
            if (lstTipoUsuario.SelectedIndex >= 0)
            {
                TipoUsuario usuario = lstTipoUsuario.SelectedItem as TipoUsuario;
                intTipoUsuario = usuario.Id;
                AjustarTela(intTipoUsuario);
            }
        }

        /// <summary>
        /// Saves the access record for the current type, with server date and time fetched first.
        /// Without those, it returns false. Type 1 adds an administrator whose opening and payment
        /// dates are the server's current date and whose valid-until date is the server's
        /// next-month date. Type 2 adds a driver access, reads it back by username and password to
        /// get its id, and writes that id into the driver record. Type 3 adds a user linked to the
        /// guardian. Any exception returns false.
        /// </summary>
        private async Task<bool> GravarDados()
        {

            try
            {
                datahorabd = await dadosadministrador.GetDataHoraBdAsync();
                if (datahorabd != null)
                {
                    if (intTipoUsuario == 1)
                    {
                        Administrador novoAdministrador = new Administrador
                        {
                            TX_USUARIO_ADMINISTRADOR = strUsuario.Trim(),
                            NR_SENHA_ADMINISTRADOR = Convert.ToInt32(numSenha),
                            EMAIL_ADMINISTRADOR = txEmail.Text.Trim(),
                            NOME_ADMINISTRADOR = TxNome.Text.Trim(),
                            CPF_ADMINISTRADOR = TxCpf.Text.Trim(),
                            IN_ATIVO_ADMINISTRADOR = 1,
                            DATA_ABERTURA_ADMINISTRADOR = datahorabd.DATA_ATUAL.ToString(),
                            DATA_VALIDA_ATE_ADMINISTRADOR = datahorabd.DATA_PROXIMO_MES.ToString(),
                            DATA_PAGAMENTO_ADMINISTRADOR = datahorabd.DATA_ATUAL.ToString(),
                            NOME_DISPOSITIVO_ADMINISTRADOR = Plugin.DeviceInfo.CrossDeviceInfo.Current.DeviceName,
                            ID_DISPOSITIVO_ADMINISTRADOR = Plugin.DeviceInfo.CrossDeviceInfo.Current.Id.ToString(),
                            NAO_COBRAR_ADMINISTRADOR = 0,
                            LATITUDE_CADASTRO = _latitudeAjuste.ToString(),
                            LONGITUDE_CADASTRO = _longitudeAjuste.ToString(),
                            NUMERO_CELULAR = TxTelCelular.Text.Trim(),                   
                            SENHA_TEMPORARIA = 1,
                            QUANTIDADE_VEICULO = 1,
                            SUSPENSO = 0,
                            TOKEN = App.strToken

                        };

                       await dadosadministrador.AddAdministradorAsync(novoAdministrador);

                    }
                    if(intTipoUsuario == 2)
                    {
                        MotoristaAcesso novomotorista = new MotoristaAcesso
                        {
                            ID_CONDUTOR = intIdCondutor,
                            TX_MOTORISTA_ACESSO = strUsuario.Trim(),
                            NR_MOTORISTA_SENHA = Convert.ToInt32(numSenha),
                            IN_ATIVO = 1
                        };

                        await dadosmotoristaacesso.AddMotoristaAcessoAsync(novomotorista);

                        // The new access id is not returned by the add call, so it is found again
                        // by the just-saved username and password.
                        motoristaacesso = await dadosmotoristaacesso.GetUsuarioAsync(strUsuario.Trim(), Convert.ToInt32(numSenha));
                        // The driver is rewritten with all its known fields copied from condutorcl
                        // and only ID_MOTORISTA_ACESSO changed.
                        CondutorCL alterarcondutor = new CondutorCL
                        {
                            ID_CONDUTOR = condutorcl.ID_CONDUTOR,
                            TX_CONDUTOR = condutorcl.TX_CONDUTOR,
                            ENDERECO_CONDUTOR = condutorcl.ENDERECO_CONDUTOR,
                            TELEFONE_FIXO_CONDUTOR = condutorcl.TELEFONE_FIXO_CONDUTOR,
                            TELEFONE_CELULAR_CONDUTOR = condutorcl.TELEFONE_CELULAR_CONDUTOR,
                            TX_HABILITACAO_CONDUTOR = condutorcl.TX_HABILITACAO_CONDUTOR,
                            EMAIL_CONDUTOR = condutorcl.EMAIL_CONDUTOR,
                            ID_USUARIO_ADMINISTRADOR = condutorcl.ID_USUARIO_ADMINISTRADOR,
                            ID_MOTORISTA_ACESSO = motoristaacesso.ID_MOTORISTA_ACESSO
                        };

                        await dadoscondutor.UpdateCondutorAsync(alterarcondutor);
                    }

                    if (intTipoUsuario == 3)
                    {
                        Usuario novousuario = new Usuario
                        {
                            ID_RESPONSAVEL = responsavelcl.ID_RESPONSAVEL,
                            IN_ADMINISTRADOR = 0,
                            TX_USUARIO = strUsuario.Trim(),
                            NR_SENHA = Convert.ToInt32(numSenha)
                        };
                        await dadosusuario.AddUsuarioAsync(novousuario);
                    }

                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false when geolocation is off. Otherwise it waits up to 30 seconds for a
        /// position with 50-metre desired accuracy and stores the latitude and longitude for the
        /// administrator record. Failures, including a timeout, return false.
        /// </summary>
        public async Task<bool> ApontarPosicaoAtual()
        {
            try
            {

                if (!Plugin.Geolocator.CrossGeolocator.Current.IsGeolocationEnabled)
                {
                    return false;
                }
                var locator = Plugin.Geolocator.CrossGeolocator.Current;
                locator.DesiredAccuracy = 50;
                var position = await locator.GetPositionAsync(new TimeSpan(0, 0, 30));
                _latitudeAjuste = position.Latitude;
                _longitudeAjuste = position.Longitude;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Emails the security code. Success shows a confirmation. A failed send or an exception
        /// hides the activity indicator, re-enables the button and returns false.
        /// </summary>
        private async Task<bool> EnviarCodigoSeguranca(string strmensagem)
        {
            GC.SuppressFinalize(this);
            try
            {          
                if (await enviaremail.EnviandoEmail(txEmail.Text, strmensagem))
                {
                    await DisplayAlert("Sucesso", "Código de segurança enviado para e-mail:\n " + txEmail.Text, "Continuar");
                    return true;
                }
                else
                {
                    actInd.IsVisible = false;
                    BtnAdministrador.IsEnabled = true;
                    await DisplayAlert("Falha", "Falha ao enviar código de segurança. Por favor, clique novamente em Gerar Acesso", "Continuar");
                    return false;
                }

            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Falha ao enviar código de segurança. Por favor, clique novamente em Gerar Acesso.", "Continuar");
                actInd.IsVisible = false;
                BtnAdministrador.IsEnabled = true;
                return false;
            }
        }

        /// <summary>
        /// Code entry is always disabled until a new code is sent. Types above 1 only need the
        /// email, so name, phone and CPF are disabled and their labels hidden. Types 0 and 1 turn
        /// those fields and labels back on, but the confirmation label is only hidden here and
        /// never shown again.
        /// </summary>
        private void AjustarTela(int _codigo)
        {
            TxCodConfirma.IsEnabled = false;

            if (_codigo > 1)
            {
                TxNome.IsEnabled = false;
             
                TxTelCelular.IsEnabled = false;
                TxCpf.IsEnabled = false;
                LblNome.IsVisible = false;
                LblCelular.IsVisible = false;
                LblCPF.IsVisible = false;
                LblConfirma.IsVisible = false;
                txEmail.Focus();
            }
            else
            {
                TxNome.IsEnabled = true;             
                TxTelCelular.IsEnabled = true;
                TxCpf.IsEnabled = true;
                LblNome.IsVisible = true;        
                LblCelular.IsVisible = true;
                LblCPF.IsVisible = true;               
                txEmail.Focus();
            }
        }

        /// <summary>
        /// Matches an optional two-digit area code in parentheses, an optional space or dash, an
        /// optional space or leading 9, then four digits, an optional dash and four digits. For
        /// example, "11987654321" matches as 11, 9, 8765 and 4321.
        /// </summary>
        public bool ValidarTelefone(string strcelular)
        {
            bool exists = false;

            string strRegex = @"^\(?\d{2}\)?[\s-]?[\s9]?\d{4}-?\d{4}$";
            Regex re = new Regex(strRegex);
            try
            {
                if (!re.IsMatch(strcelular))
                {
                    exists = false;
                }
                else
                {
                    exists = true;
                }
            }
            catch (RegexMatchTimeoutException)
            {
                exists = false;
            }
            return exists;
        }

       

        /// <summary>
        /// Checks the email format after a 100 ms delay. A null address is tested as empty text, so
        /// it returns false instead of throwing. The domain part can be a bracketed numeric prefix
        /// or dot-separated labels, followed by a two-to-four-letter ending.
        /// </summary>
        public async Task<bool> ValidarEmail(string email)
        { 
         bool emailValido = false;
         string strRegex = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" +
                      @".)+))([a-zA-Z]{2,4}|[0,9]{1,3})(\]?)$";

            try
            {
                await Task.Delay(100);
                Regex re = new Regex(strRegex);
                if (!re.IsMatch(email ?? string.Empty))
                {
                    emailValido = false;
                }
                else
                {
                    emailValido = true;
                }
            }
            catch (RegexMatchTimeoutException)
            {
                emailValido = false;

            }
            return emailValido;
        }

        #region INotifyPropertyChanged Implementation
        /// <summary>
        /// Lets the XAML bindings follow IsLoading, since the page is its own BindingContext.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string name)
        {
            try
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Bound loading flag. Each set raises PropertyChanged, even when the value does not
        /// change.
        /// </summary>
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {               
                try
                {
                    isLoading = value;
                    RaisePropertyChanged("IsLoading");
                }
                catch { }
            }
        }
        /// <summary>
        /// Shows the loading state; retirar below hides it, and the page's flows call the two in
        /// pairs.
        /// </summary>
        public void mostrar()
        {
            try
            {
                IsLoading = true;
            }
            catch { }
        }
        public void retirar()
        {
            try
            {
                IsLoading = false;
            }
            catch { }
        }
    }
   
}
