/*
 * Runs the login screen: it checks the typed user and numeric PIN, confirms that internet and the
 * data server answer, then tries three kinds of account in turn (driver access, administrator,
 * responsible user). Administrator logins go through payment and status checks, and the
 * administrator record is rewritten with the result and the device token. Responsible logins
 * update the stored push token. After a match the code writes shared App static fields (saved
 * credentials, login-state flags, the security token). For driver and administrator logins it
 * sends overdue-installment reminders by push and email, then opens MainMenu modally. The page is
 * its own BindingContext, and IsLoading drives the loading indicator.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using VelnoZa.Service;
using VelnoZa.Models;
using VelnoZa.ViewModels;
using Android.Media;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;


namespace VelnoZa.ViewModels
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Contract for closing the app. OnButtonSair looks it up through DependencyService.
        /// </summary>
        public interface ICloseApplication
        {
            void closeApplication();
        }

        public class CloseApplication : ICloseApplication
        {
            public void closeApplication()
            {
                
            }
        }

        /// <summary>
        /// Reset to true at the start of each ShowIconeLoad and cleared when an administrator is
        /// inactive or inapt. It is passed to MainMenu and written back as IN_ATIVO_ADMINISTRADOR.
        /// </summary>
        bool blnPagamentoOk = true;

        VelnoZa.Models.VersionInfo.AppVersion versaoinfo;
        DadosUsuario dadosusuario;
        VelnoZa.Models.Usuario usuario;
        DadosAdministrador dadosadministrador;
        VelnoZa.Models.Administrador administrador;
        DadosMotoristaAcesso dadosmotoristaacesso;
        VelnoZa.Models.MotoristaAcesso motoristaacesso;
        DadosCondutor dadoscondutor;
        VelnoZa.Models.CondutorCL condutorcl;
        DadosResponsavel dadosresponsavel;
        ResponsavelCL responsavel;
        DadosTokenSeguranca dadostokenseguranca;
        /// <summary>
        /// Result of the last GetTokenSegurancaAsync call; ObtendoTokenPwd copies its ToString()
        /// into App.Token_Seguranca_Jwt.
        /// </summary>
        object token_seguranca;
        /// <summary>
        /// Backing field for IsLoading; set only through mostrar/retirar so bindings are notified.
        /// </summary>
        bool isLoading;
        InternetDisponivel internetAcesso;
        VerificaHabilitacao verificarhabilitacao;
        DadosPagamentoControle dadospagamentocontrole;
        List<Pagamento_Controle> lsdadospagamentocontrole;
        /// <summary>
        /// Overdue installments loaded by EnviarMensagemVencidas for the current year, grouped by
        /// student while it walks them.
        /// </summary>
        public List <Contrato_Parcela_Atraso> contrato_parcela_atraso;
        DadosContratoParcela dadoscontratoparcela;
        DatHoraBD datahorabd;
        EnviarEmail enviaremail;
        /// <summary>
        /// Contract most recently read in EnviarMensagemVencidas; its DATA_ULTIMO_ENVIO_COBRANCA
        /// decides whether a reminder group is sent.
        /// </summary>
        Contrato lstcontrato;
        DadosContrato dadoscontrato;

        //Constante ligadas ao aplicativo.MENSGENS por FORMULÁRIO.
        const string FCM_ENDERECO = "https://fcm.googleapis.com/fcm/";
        /// <summary>
        /// Sent by EnviarPush as "key=" plus this value in the Authorization header of every push
        /// request.
        /// </summary>
        const string FCM_SERVER_KEY = "YOUR_FCM_SERVER_KEY";

        /// <summary>
        /// Every step is inside one try with an empty catch, so a failure part-way leaves later
        /// fields (data objects, internetAcesso) null and ShowIconeLoad then fails in its own
        /// catch.
        /// </summary>
        public Login()
        {
            try
            {
                InitializeComponent();
                App.AtivaTread = false;
                 
                // ShowIconeLoad stores the credentials in App.aux_usuario/aux_senha before opening
                // MainMenu, so a later Login instance comes up prefilled.
                if (VelnoZa.App.aux_usuario != String.Empty)
                {
                    txtUsuario.Text = VelnoZa.App.aux_usuario;
                    txtSenha.Text = VelnoZa.App.aux_senha;
                }

                // DisplayAlert is not awaited, so the message is cleared at once; a page built
                // later will not show the same push text again.
                if (App.strMensagemPush != string.Empty)
                {
                    DisplayAlert("Atenção", App.strMensagemPush, "Continuar");
                    App.strMensagemPush = string.Empty;
                }

                versaoinfo = new VelnoZa.Models.VersionInfo.AppVersion();
                VelnoZa.Models.VersionInfo versaoatualizando = versaoinfo.GetVersionAndBuildNumber();
                string _versao = versaoatualizando.VersionNumber;
                string _iDentificacao = versaoatualizando.BuildNumber;

                // For example, VersionNumber "1.4" and BuildNumber "12" give "Versão : 1.4
                // Identificação : 12".
                lblversao.Text = "Versão : " + _versao + "     Identificação : " + _iDentificacao;

                
                dadosusuario = new DadosUsuario();
                dadosadministrador = new DadosAdministrador();
                dadosmotoristaacesso = new DadosMotoristaAcesso();
                dadoscondutor = new DadosCondutor();
                dadosresponsavel = new DadosResponsavel();
                dadospagamentocontrole = new DadosPagamentoControle();
                dadostokenseguranca = new DadosTokenSeguranca();
                dadoscontratoparcela = new DadosContratoParcela();
                datahorabd = new DatHoraBD();
                enviaremail = new EnviarEmail();
                dadoscontrato = new DadosContrato();


                minhaImagem.Source = ImageSource.FromFile("LogoMarca.png");

                // The XAML binds to this page itself, which is why the class implements
                // INotifyPropertyChanged for IsLoading.
                BindingContext = this;

                internetAcesso = new InternetDisponivel();
                verificarhabilitacao = new VerificaHabilitacao();


            }
            catch
            {

            }
        }

        #region BOTOES
        /// <summary>
        /// Returning false leaves the back press unhandled, so the platform's default back
        /// behaviour still runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        /// <summary>
        /// Asks for confirmation. On Android it ends the app by killing its own process id. On
        /// other platforms a "Sim" answer does nothing, and "Não" puts focus back on the user
        /// field.
        /// </summary>
        async void OnButtonSair(object sender, EventArgs args)
        {
            try
            {
                bool resp = await DisplayAlert("Confirmação", "Deseja realmente sair do aplicativo?", "Sim", "Não");
                if (resp == true)
                {
                    try
                    {
                        string device = Device.RuntimePlatform;
                        if (device == Device.Android)
                        {
                           
                            var closer = DependencyService.Get<ICloseApplication>();
                            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                        }
                    }
                    catch (Exception e)
                    {

                    }
                }
                else
                {
                    txtUsuario.Focus();
                }
            }
            catch
            {
                
            }
            
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies bindings of a property change; with no subscriber the null check makes it a
        /// no-op.
        /// </summary>
        public void RaisePropertyChanged(string name)
        {
            try
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Checks the user field first, then the password field, and stops at the first empty one
        /// with an alert and focus on that field. Only when both are filled does it show the loader
        /// and run the whole login in ShowIconeLoad. BtnEntrar is re-enabled on every early exit
        /// and in the catch.
        /// </summary>
        async void OnButtonClicked(object sender, EventArgs args)
        {
            
            try
            {                
                if(string.IsNullOrEmpty(txtUsuario.Text)==true)
                {
                    await DisplayAlert("Erro", "Informe o usuário.", "Retornar");
                    BtnEntrar.IsEnabled = true;
                    retirar();
                    txtUsuario.Focus();
                }
                else
                {
                    if (string.IsNullOrEmpty(txtSenha.Text) == true)
                    {
                        await DisplayAlert("Erro", "Informe a senha.", "Retornar");
                        BtnEntrar.IsEnabled = true;
                        retirar();
                        txtSenha.Focus();
                    }
                    else
                    {
                        // IsLoading must be true before the long network sequence starts;
                        // ShowIconeLoad hides the loader again through retirar on each of its
                        // exits.
                        mostrar();
                        await MostrarIconeLoad();
                        
                    }
                }


            }
            catch
            {
                retirar();
                BtnEntrar.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns true whatever ShowIconeLoad returned, so callers only learn that the attempt
        /// finished.
        /// </summary>
        async Task<bool> MostrarIconeLoad()
        {
            await ShowIconeLoad();
            return true;
        }
        #endregion



        #region OUTROS_EVENTOS
        /// <summary>
        /// Caps the PIN at 6 characters. Pasting "12345678" gives Remove(6) = "123456". Setting
        /// Text raises this handler again with length 6, and that call changes nothing.
        /// </summary>
        void txtSenha_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 6)
                {
                    txtSenha.Text = txtSenha.Text.Remove(6);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Same cap for the user name at 15 characters; a null NewTextValue throws and is swallowed
        /// by the catch.
        /// </summary>
        void txtUsuario_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 15)
                {
                    txtUsuario.Text = txtUsuario.Text.Remove(15);
                }
            }
            catch
            {

            }
        }
        #endregion

        /// <summary>
        /// Does the whole login in order: token, connectivity, account lookup, status checks,
        /// record updates, reminders, navigation. Each exit shown returns false, including the one
        /// after MainMenu opens, so the result does not signal success. Non-Android platforms skip
        /// straight to the final return.
        /// </summary>
        public async Task<bool> ShowIconeLoad()
        {
            string strMensagem = string.Empty;
            string formato_so_data = "dd-MM-yyyy";
            string strtokengravar = string.Empty;
            blnPagamentoOk = true;
            try
            {
                // A first security token is fetched with login code 0 before any lookup. It is
                // fetched again once the account id is known.
                await ObtendoTokenPwd(0, txtUsuario.Text);
                string device = Device.RuntimePlatform;
                if (device == Device.Android)
                {
                    lblStatus.Text = "Aguarde,verificando internet...";
                    if (await internetAcesso.ChecarInternetDisponivel() == true)
                    {
                        lblStatus.Text = "Aguarde, verificando servidor de dados...";
                        if (await internetAcesso.ChecarServidorDisponivel() == true)
                        {
                            lblStatus.Text = string.Empty;
                            // Convert.ToInt32 needs a numeric PIN. Input such as "12a4" throws
                            // FormatException, and the outer catch ends the attempt with no
                            // message.
                            motoristaacesso = await dadosmotoristaacesso.GetUsuarioAsync(txtUsuario.Text, Convert.ToInt32(txtSenha.Text));
                           
                        
                            bool _blnadministrador;
                            int _intResponsavel;
                            int _intAdministrador;


                            // Driver login: the driver record leads to its condutor, and through
                            // ID_USUARIO_ADMINISTRADOR to the owning administrator. An unpaid,
                            // billed administrator only produces a warning, and the driver still
                            // logs in.
                            if (motoristaacesso != null)
                            {
                                condutorcl = await dadoscondutor.GetCondutorCodigoAsync(motoristaacesso.ID_CONDUTOR);
                                administrador = await dadosadministrador.GetUsuarioCodigoAdministradorAsync(condutorcl.ID_USUARIO_ADMINISTRADOR);
                                if (administrador.IN_ATIVO_ADMINISTRADOR == 0 && administrador.NAO_COBRAR_ADMINISTRADOR == 0) 
                                {
                                    retirar();
                                    await DisplayAlert("ATENÇÃO", "Regularize a taxa mensal para utilização. Por favor, comunique-se com a administrador.", "Continuar");

                                }

                                _blnadministrador = false;
                                _intResponsavel = 0;
                                _intAdministrador = administrador.ID_USUARIO_ADMINISTRADOR;

                            }
                            else
                            {
                                // Without a driver match, the same user and PIN are tried against
                                // the administrator table.
                                administrador = await dadosadministrador.GetUsuarioAsync(txtUsuario.Text, Convert.ToInt32(txtSenha.Text));
                                if (administrador != null)
                                {

                                    // A suspended account gets an explanation, but the login
                                    // carries on through the checks below.
                                    if (administrador.SUSPENSO > 0)
                                    {
                                        string strmensagem = string.Empty;
                                        strmensagem = "O número de tentativas de informar o pagamento válido excedeu o limite de três.\n\nAguarde que façamos o verificação.";
                                        strmensagem += "\nPara agilizar o processo, envie foto do comprovante para comprovantes@suporte.example";
                                        strmensagem += "\n\nO acesso será reestabelicido em até 24h após a verificação de autenticidade do informe.";
                                        await DisplayAlert("ATENÇÃO", strmensagem, "Fechar");
                                    }

                                    // Payment checks apply only to administrators who are billed
                                    // (NAO_COBRAR_ADMINISTRADOR == 0); others skip straight to the
                                    // record update with blnPagamentoOk still true.
                                    if (administrador.NAO_COBRAR_ADMINISTRADOR == 0)
                                    {
                                        bool blnInapto;
                                        if (await verificarhabilitacao.AptoSimNao(administrador.ID_USUARIO_ADMINISTRADOR))
                                        {
                                            blnInapto = true;
                                        }
                                        else
                                        {
                                            blnInapto = false;
                                        }

                                        // The token is refreshed with the administrator id before
                                        // the payment-control records are read.
                                        await ObtendoTokenPwd(administrador.ID_USUARIO_ADMINISTRADOR, txtUsuario.Text);
                                        lsdadospagamentocontrole = await dadospagamentocontrole.GetPagamentoControleCodigoAdminitradorAsync(administrador.ID_USUARIO_ADMINISTRADOR);
                                        // Any payment record with DEPOSITO_CONFIRMADO == 0 marks
                                        // the account inapt. The rejection text is assigned, not
                                        // appended, so several such records still give one
                                        // message.
                                        foreach (Pagamento_Controle itemlido in lsdadospagamentocontrole)
                                        {
                                            if(itemlido.DEPOSITO_CONFIRMADO==0)
                                            {
                                                blnInapto = true;
                                                strMensagem = "\nHá identificador de depósito REPROVADO.\nInforme CORRETAMENTE e seu acesso será liberado.";
                                            }
                                        }

                                        // The single | evaluates both sides. Either an inactive
                                        // flag or an inapt result blocks payment (blnPagamentoOk =
                                        // false), which later goes to MainMenu.
                                        if (administrador.IN_ATIVO_ADMINISTRADOR == 0 | blnInapto)
                                        {
                                            retirar();
                                            await DisplayAlert("ACESSO", "Atenção, regularize a taxa mensal." + strMensagem, "Continuar");
                                            blnPagamentoOk = false;
                                        }
                                        // The temporary-password notice is shown only when payment
                                        // is in order, so a blocked user sees just the payment
                                        // alert.
                                        if (administrador.SENHA_TEMPORARIA == 1 && blnPagamentoOk==true)
                                        {
                                            retirar();
                                            await DisplayAlert("Atenção", "Por favor, utilize a opção Atualizar Senhas do Menu e confirme usuário e senha.", "Continuar");
                                        }
                                    }

                                    _blnadministrador = true;
                                    _intResponsavel = 0;
                                    _intAdministrador = administrador.ID_USUARIO_ADMINISTRADOR;


                                    // The device token in App.strToken wins. When it is empty, the
                                    // token already stored for the administrator is kept; for
                                    // example, App.strToken "" and TOKEN "abc" write back "abc".
                                    if (App.strToken != string.Empty)
                                    {
                                        strtokengravar = App.strToken;
                                    }
                                    if (strtokengravar == string.Empty)
                                    {
                                        strtokengravar = administrador.TOKEN;
                                    }
                                    // Copy of the administrator with three changes. IN_ATIVO
                                    // follows blnPagamentoOk and SENHA_TEMPORARIA is reset to 0.
                                    // The three dates are re-parsed and written as dd-MM-yyyy, so
                                    // a null date string becomes "01-01-0001" through
                                    // Convert.ToDateTime.
                                    Models.Administrador novoAdministrador = new Models.Administrador
                                    {
                                        ID_USUARIO_ADMINISTRADOR = administrador.ID_USUARIO_ADMINISTRADOR,
                                        TX_USUARIO_ADMINISTRADOR = administrador.TX_USUARIO_ADMINISTRADOR,
                                        NR_SENHA_ADMINISTRADOR = administrador.NR_SENHA_ADMINISTRADOR,
                                        EMAIL_ADMINISTRADOR = administrador.EMAIL_ADMINISTRADOR,
                                        NOME_ADMINISTRADOR = administrador.NOME_ADMINISTRADOR,
                                        CPF_ADMINISTRADOR = administrador.CPF_ADMINISTRADOR,
                                        IN_ATIVO_ADMINISTRADOR = blnPagamentoOk ? 1 : 0,
                                        DATA_ABERTURA_ADMINISTRADOR = Convert.ToDateTime(administrador.DATA_ABERTURA_ADMINISTRADOR).ToString(formato_so_data),
                                        DATA_VALIDA_ATE_ADMINISTRADOR = Convert.ToDateTime(administrador.DATA_VALIDA_ATE_ADMINISTRADOR).ToString(formato_so_data),
                                        DATA_PAGAMENTO_ADMINISTRADOR = Convert.ToDateTime(administrador.DATA_PAGAMENTO_ADMINISTRADOR).ToString(formato_so_data),
                                        NOME_DISPOSITIVO_ADMINISTRADOR = administrador.NOME_DISPOSITIVO_ADMINISTRADOR,
                                        ID_DISPOSITIVO_ADMINISTRADOR = administrador.ID_DISPOSITIVO_ADMINISTRADOR,
                                        NAO_COBRAR_ADMINISTRADOR = administrador.NAO_COBRAR_ADMINISTRADOR,
                                        LATITUDE_CADASTRO = administrador.LATITUDE_CADASTRO,
                                        LONGITUDE_CADASTRO = administrador.LONGITUDE_CADASTRO,
                                        NUMERO_CELULAR = administrador.NUMERO_CELULAR,
                                        SENHA_TEMPORARIA = 0,
                                        QUANTIDADE_VEICULO = administrador.QUANTIDADE_VEICULO,
                                        SUSPENSO = administrador.SUSPENSO,
                                        TOKEN = strtokengravar
                                    };
                                    // Runs for every administrator login, billed or not, so the
                                    // token and active flag are saved each time.
                                    await dadosadministrador.UpdateAdministradorAsync(novoAdministrador);
                                }
                                else
                                {
                                    // No driver and no administrator matched; the responsible-user
                                    // table is tried next.
                                    _blnadministrador = false;
                                    _intAdministrador = 0;
                                    _intResponsavel = 0;
                                }

                                if (_blnadministrador == false)
                                {
                                    // Responsible login: the user row gives ID_RESPONSAVEL, which
                                    // is used for the token, the responsible record and that
                                    // record's administrator. An unauthorised administrator only
                                    // triggers an alert, and login proceeds.
                                    usuario = await dadosusuario.GetUsuarioAsync(txtUsuario.Text, Convert.ToInt32(txtSenha.Text));
                                    if (usuario != null)
                                    {
                                        await ObtendoTokenPwd(usuario.ID_RESPONSAVEL,txtUsuario.Text);
                                        responsavel = await dadosresponsavel.GetResponsavelCodigoResponsavelAsync(usuario.ID_RESPONSAVEL);
                                        administrador = await dadosadministrador.GetUsuarioCodigoAdministradorAsync(responsavel.ID_USUARIO_ADMINISTRADOR);
                                        if (administrador.IN_ATIVO_ADMINISTRADOR == 0 && administrador.NAO_COBRAR_ADMINISTRADOR == 0)
                                        {
                                            retirar();
                                            await DisplayAlert("eVelnoZa", "Solicite ao administrador do transporte escolar autorização para utilização do app.", "Sair");
                                            
                                        
                                        }

                                        _blnadministrador = false;
                                        _intResponsavel = usuario.ID_RESPONSAVEL;
                                        _intAdministrador = 0;
                                    }
                                    else
                                    {
                                        // This is the only path that reports wrong credentials. It
                                        // happens when none of the three tables matched.
                                        retirar();
                                        await DisplayAlert("ATENÇÃO!", "ACESSO NÃO AUTORIZADO.", "Retornar");
                                        BtnEntrar.IsEnabled = true;
                                        txtUsuario.Focus();
                                        lblStatus.Text = string.Empty;
                                        return false;
                                    }
                                }
                            }



                            // Only responsible logins have _intResponsavel > 0; their push token
                            // is saved from App.strToken.
                            if (_intResponsavel > 0)
                            {
                                if (responsavel != null)
                                {
                                    await AtualizarTokenResponsavel(_intResponsavel);
                                }
                            }
                        


                            // At most one of the two ids is non-zero in every branch above, so the
                            // sum is just the logged-in id. A responsible with id 42 gives 42; an
                            // administrator with id 7 gives 7.
                            if (App.Token_Seguranca_Jwt == string.Empty)
                            {
                                await ObtendoTokenPwd(_intResponsavel + _intAdministrador, txtUsuario.Text);
                            }



                            // _condutor is non-zero only for a driver login, because
                            // motoristaacesso is replaced on each attempt.
                            int _condutor = 0;
                            if (motoristaacesso != null)
                            {
                                if (motoristaacesso.ID_CONDUTOR > 0)
                                {
                                    _condutor = motoristaacesso.ID_CONDUTOR;
                                }
                            }

                            // Saved so a new Login page is prefilled; limparUsuarioSenha clears
                            // them again.
                            VelnoZa.App.aux_usuario = txtUsuario.Text;
                            VelnoZa.App.aux_senha = txtSenha.Text;

                            // The first login from an open form turns aux_chamada_login_ativa on
                            // and the form flag off. limparUsuarioSenha acts only when both flags
                            // are true.
                            if (VelnoZa.App.aux_chamada_login_ativa == false && VelnoZa.App.aux_frm_login_ativo == true)
                            {
                                VelnoZa.App.aux_chamada_login_ativa = true;
                                VelnoZa.App.aux_frm_login_ativo = false;
                            }
                            else
                            {
                                VelnoZa.App.aux_frm_login_ativo = false;
                            }

                            // Reminders run before navigation and are awaited, so the user waits
                            // for every push and e-mail. The administrator id is used for driver
                            // logins too.
                            if (_intAdministrador > 0 || _condutor>0)
                            {
                                await EnviarMensagemVencidas(_intAdministrador);
                            }


                            // The last argument comes from the administrator field. For a
                            // responsible login that is the responsible's administrator loaded
                            // above, even though _intAdministrador is 0.
                            await Navigation.PushModalAsync(new MainMenu(_intResponsavel, _intAdministrador, _condutor,blnPagamentoOk,txtUsuario.Text,Convert.ToInt32(txtSenha.Text), administrador.ID_USUARIO_ADMINISTRADOR));
                            BtnEntrar.IsEnabled = true;
                            retirar();
                           
                        }
                        else
                        {
                            // The server check failed, so the attempt ends and the user is asked
                            // to press ENTRAR again.
                            lblStatus.Text = string.Empty;
                            await DisplayAlert("Atenção", "Tempo máximo excedido. Por favor, clique em ENTRAR.", "Continuar");
                            retirar();
                            BtnEntrar.IsEnabled = true;
                            return false;
                        }
                    }
                    else
                    {
                        
                        lblStatus.Text = string.Empty;
                        await DisplayAlert("Atenção", "Internet indisponível.", "Continuar");
                        retirar();
                        BtnEntrar.IsEnabled = true;
                        return false;
                    }
                }
                                
                return false;
            }
            catch (Exception re)
            {
                // Any exception, such as a non-numeric PIN or a null lookup result, hides the
                // loader and ends the attempt without an alert.
                retirar();
                return false;
            }

        }

        /// <summary>
        /// Walks the overdue installments and builds one reminder per run of consecutive rows with
        /// the same NOME_ALUNO. Each reminder goes by push and by e-mail to that run's token and
        /// address, and the contract is stamped with the send date. Runs are detected only by
        /// comparing with the previous row's name, so the list order decides the grouping.
        /// </summary>
        public async Task EnviarMensagemVencidas(int _administrador)
        {
            int lngContrato = 0;
            string strToken = string.Empty;
            string strdataultimacobranca = string.Empty;
            string formato_so_data = "dd-MM-yyyy";
            string strMensagem = string.Empty;
            string strmensagemCorpo = string.Empty;
            string strMensagem_fim = string.Empty;
            bool blnEnvia = true;
            bool blncontratolido = false;
            string strmail = string.Empty;
            
            // Header and footer wrapped around every reminder body; the body lists one installment
            // per line.
            strMensagem = "Olá! eVelnoZa lembra que há mensalidade(s) vencida(s) \n";

            strMensagem_fim += "Se já pagou, desconsidere e registre pelo aplicativo.";
            strMensagem_fim += "\n";
            strMensagem_fim += "Obrigado!";
            try
            {
                
                // The current date comes from the database server, not the device clock, for both
                // the query window and the resend rules.
                datahorabd = await dadosadministrador.GetDataHoraBdAsync();
     
                // First day of the current month, built as "01-M-yyyy" and parsed with the device
                // culture; month 3 of year Y gives "01-3-Y".
                DateTime strmontardata = Convert.ToDateTime("01-" + Convert.ToDateTime(datahorabd.DATA_ATUAL).Month.ToString() +"-" +Convert.ToDateTime(datahorabd.DATA_ATUAL).Year.ToString());
                // January 1 of the current year; installments are queried from here.
                DateTime strdadaConsulta = Convert.ToDateTime("01-01-" + Convert.ToDateTime(datahorabd.DATA_ATUAL).Year.ToString()); //BUSCA O ANO COMPLETO
                
              
                contrato_parcela_atraso = await dadoscontratoparcela.GetContratoParcelaAtraso(_administrador, strdadaConsulta.ToString());
                // An empty list sends nothing.
                if (contrato_parcela_atraso.Count > 0)
                {
                    // The first row's student opens the first group.
                    string strNomeAluno = contrato_parcela_atraso[0].NOME_ALUNO;
                    foreach (var dadosvencidas in contrato_parcela_atraso)
                    {
                        lstcontrato = await dadoscontrato.GetContratoId(dadosvencidas.ID_CONTRATO);
                        // A row counts only if its contract allows reminders and either none was
                        // ever sent or DATA_ULTIMO_ENVIO_COBRANCA plus REENVIO_APOS_DIAS is on or
                        // before today. With a last send on day 10 and 7 resend days, rows qualify
                        // from day 17. Rows that fail are skipped and do not close the current
                        // group.
                        if (lstcontrato.ENVIA_COBRACA_SN > 0 && (lstcontrato.DATA_ULTIMO_ENVIO_COBRANCA == "" || Convert.ToDateTime(lstcontrato.DATA_ULTIMO_ENVIO_COBRANCA).AddDays(lstcontrato.REENVIO_APOS_DIAS) <= Convert.ToDateTime(datahorabd.DATA_ATUAL)))
                        {
                            blnEnvia = true;
                            if (dadosvencidas.NOME_ALUNO == strNomeAluno)
                            {
                                strToken = dadosvencidas.TOKEN;
                                lngContrato = dadosvencidas.ID_CONTRATO;
                                strmail = dadosvencidas.E_MAIL_RESPONSAVEL;
                                // The contract is read again once per group; blncontratolido goes
                                // back to false when a new student starts.
                                if (blncontratolido == false)
                                {
                                    lstcontrato = await dadoscontrato.GetContratoId(lngContrato);
                                    blncontratolido = true;
                                }
                                strdataultimacobranca = lstcontrato.DATA_ULTIMO_ENVIO_COBRANCA;
                                // Adds a line of the form "<due date>  <value>  Dias Atraso <n>".
                                strmensagemCorpo = strmensagemCorpo + dadosvencidas.DATA_VENCIMENTO + "  " + dadosvencidas.VALOR_FORMATADO + "  Dias Atraso " + dadosvencidas.DIAS_ATRASO.ToString() + "\n";
                            }
                            else
                            {
                                // A different student closes the previous group, which is sent
                                // unless its contract was already charged this month.
                                blncontratolido = false;

                                if (strdataultimacobranca != "")
                                {
                                    // Same year and month as strmontardata means a reminder went
                                    // out this month, so this group is not sent.
                                    if (Convert.ToDateTime(strdataultimacobranca).Year == strmontardata.Year && Convert.ToDateTime(strdataultimacobranca).Month == strmontardata.Month)
                                    {
                                        blnEnvia = false;
                                    }
                                }

                                if (blnEnvia)
                                {
                                    // Only the contract id and today's date (dd-MM-yyyy) are set;
                                    // the stamp is saved before the push and e-mail go out.
                                    Contrato novoContrato = new Contrato
                                    {
                                        ID_CONTRATO = lngContrato,
                                        DATA_ULTIMO_ENVIO_COBRANCA = Convert.ToDateTime(datahorabd.DATA_ATUAL).ToString(formato_so_data)
                                    };

                                    await dadoscontrato.Update_DataEnvioCobranca(novoContrato);


                                    await EnviarPush(strMensagem + strmensagemCorpo + strMensagem_fim, strToken);
                                    await enviaremail.EnviandoEmail(strmail, strMensagem + strmensagemCorpo + strMensagem_fim);
                                }

                                    // The current row then opens the next group with its own
                                    // token, contract, e-mail and first line.
                                    strmensagemCorpo = string.Empty;

                                    strNomeAluno = dadosvencidas.NOME_ALUNO;
                                    strToken = dadosvencidas.TOKEN;
                                    lngContrato = dadosvencidas.ID_CONTRATO;
                                    strmail = dadosvencidas.E_MAIL_RESPONSAVEL;
                                    strmensagemCorpo = dadosvencidas.DATA_VENCIMENTO + "  " + dadosvencidas.VALOR_FORMATADO + "  Dias Atraso " + dadosvencidas.DIAS_ATRASO.ToString() + "\n";
                                    // lstcontrato here is the current row's contract, read just
                                    // above.
                                    strdataultimacobranca = lstcontrato.DATA_ULTIMO_ENVIO_COBRANCA;
                                    blnEnvia = true;
                            }
                        }
                    }

                    // Sends the final group. blnEnvia is set back to true by each counted row, so
                    // this group goes out whenever its body is not empty.
                    if (strmensagemCorpo != string.Empty & blnEnvia == true)
                    {
                        Contrato novoContrato = new Contrato
                        {
                            ID_CONTRATO = lngContrato,
                            DATA_ULTIMO_ENVIO_COBRANCA = Convert.ToDateTime(datahorabd.DATA_ATUAL).ToString(formato_so_data)
                        };
                        await dadoscontrato.Update_DataEnvioCobranca(novoContrato);
                        await EnviarPush(strMensagem + strmensagemCorpo + strMensagem_fim, strToken);
                        await enviaremail.EnviandoEmail(strmail, strMensagem + strmensagemCorpo + strMensagem_fim);
                    }
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Waits for connectivity, then posts a notification to the push service. A null or empty
        /// token sends nothing and shows nothing. A non-success status shows an Android toast. An
        /// exception shows a page alert after the try.
        /// </summary>
        async Task EnviarPush(string _strmensagem, string _strtoken)
        {
            //CODIGO PARA ASSEGURAR INTERNET LIGADA
            bool blnInternetAcesso = await AguardaConexao(false);
            string post_data = "";
            HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "key=" + FCM_SERVER_KEY);
            httpClient.BaseAddress = new Uri(FCM_ENDERECO);
            int intFase = 0;

            try
            {

                if (_strtoken != null && _strtoken != "")
                {
                    var pushMessage = new
                    {
                        to = _strtoken,
                        notification = new
                        {
                            title = "Sr(a) Responsável",
                            body = _strmensagem,
                            click_action = "andamentorota"
                        }
                    };
                    // Produces JSON such as {"to":"<token>","notification":{"title":"Sr(a)
                    // Responsável","body":"...","click_action":"andamentorota"}}.
                    post_data = JsonConvert.SerializeObject(pushMessage);

                    var content = new StringContent(post_data, Encoding.UTF8, "application/json");
                    //CODIGO PARA ASSEGURAR INTERNET LIGADA.
                    bool blnInternetAcessoEnviar = await AguardaConexao(false);
                    // "send" is resolved against a BaseAddress ending in "/fcm/", giving
                    // ".../fcm/send". Without that trailing slash the relative path would replace
                    // the "fcm" segment.
                    var response = await httpClient.PostAsync("send", content);
                    if (response.IsSuccessStatusCode == false)
                    {
                        Android.Widget.Toast.MakeText(Android.App.Application.Context, "Falha ao enviar notificação. ", Android.Widget.ToastLength.Long).Show();
                    }
                }
            }
            catch (Exception ex)
            {
                intFase = 1;
            }

            if (intFase > 0)
            {
                await DisplayAlert("Atenção", "Ocorreu um problema ao enviar notificação para os responsáveis.", "Continuar");
            }
        }

        /// <summary>
        /// Polls ChecarInternetDisponivel with no delay until it reports true, then returns true.
        /// It returns false only if the check throws. With no connection it keeps the caller
        /// waiting.
        /// </summary>
        public async Task<bool> AguardaConexao(bool blnReativaBotao)
        {
            try
            {
                InternetDisponivel internetAcesso = new InternetDisponivel();
                while (await internetAcesso.ChecarInternetDisponivel() == false)
                {

                }
                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Stores the token in App.Token_Seguranca_Jwt, which other code reads. A null result
        /// throws at ToString(), and ShowIconeLoad's catch then ends the login.
        /// </summary>
        async Task ObtendoTokenPwd(int _int_cod_login, string _str_usuario)
        {
            token_seguranca = await dadostokenseguranca.GetTokenSegurancaAsync(_int_cod_login, _str_usuario);
            App.Token_Seguranca_Jwt = token_seguranca.ToString();
        }

        /// <summary>
        /// Shows and clears any pending push message without awaiting the alert. It returns false
        /// on every call.
        /// </summary>
        bool MostrarPush()
        {
            if (VelnoZa.App.strMensagemPush != string.Empty)
            {

                DisplayAlert("TRANSPORTADOR AVISA", VelnoZa.App.strMensagemPush, "Retornar");
                VelnoZa.App.strMensagemPush = string.Empty;
            }
            return false;
        }
        /// <summary>
        /// Saves App.strToken as the push token of the responsible loaded by ShowIconeLoad, copying
        /// that record's other fields unchanged. An empty App.strToken skips the update.
        /// </summary>
        public async Task AtualizarTokenResponsavel(int _id_responsavel)
        {
            try
            {
                if (App.strToken != string.Empty)
                {
                    ResponsavelCL novoResponsavel = new ResponsavelCL
                    {
                        ID_RESPONSAVEL = responsavel.ID_RESPONSAVEL,
                        TX_RESPONSAVEL = responsavel.TX_RESPONSAVEL,
                        E_MAIL_RESPONSAVEL = responsavel.E_MAIL_RESPONSAVEL,
                        CPF_RESPONSAVEL = responsavel.CPF_RESPONSAVEL,
                        IDENTIDADE_RESPONSAVEL = responsavel.IDENTIDADE_RESPONSAVEL,
                        ENDERECO_RESPONSAVEL = responsavel.ENDERECO_RESPONSAVEL,
                        TELEFONE_FIXO_RESPONSAVEL = responsavel.TELEFONE_FIXO_RESPONSAVEL,
                        TELEFONE_CELULAR_RESPONSAVEL = responsavel.TELEFONE_CELULAR_RESPONSAVEL,
                        ID_PARENTESCO = responsavel.ID_PARENTESCO,
                        ID_USUARIO_ADMINISTRADOR = responsavel.ID_USUARIO_ADMINISTRADOR,
                        TOKEN = App.strToken
                    };
                    await dadosresponsavel.UpdateResponsavelAsync(novoResponsavel);
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// When both login flags are true, it clears the saved credentials, resets the flags and
        /// opens a fresh Login modally without awaiting it, then returns false. Otherwise, or on an
        /// exception, it returns true.
        /// </summary>
        bool limparUsuarioSenha()
        {
            try
            {
                if (VelnoZa.App.aux_chamada_login_ativa == true && VelnoZa.App.aux_frm_login_ativo == true)
                {
                    VelnoZa.App.aux_usuario = string.Empty;
                    VelnoZa.App.aux_senha = string.Empty;
                    VelnoZa.App.aux_chamada_login_ativa = false;
                    VelnoZa.App.aux_frm_login_ativo = true;

                    Navigation.PushModalAsync(new Login());
                    return false;
                }
                return true;
            }
            catch
            {
                return true;
            }
        }

        #region PROPRIEDADES_E_EVENTOS
        /// <summary>
        /// Shows the loading indicator through the IsLoading binding.
        /// </summary>
        public void mostrar()
        {
            try
            {
                IsLoading = true;
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Hides the loading indicator; called on each exit path of the login flow.
        /// </summary>
        public void retirar()
        {
            try
            {
                IsLoading = false;
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                try
                {
                    isLoading = value;
                    RaisePropertyChanged(nameof(IsLoading));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Fades the logo from transparent to opaque over 4 seconds, again and again with no exit
        /// condition. Being async void, the caller cannot await or stop it.
        /// </summary>
        public async void ImagemAnimada()
        {
            try
            {
                while (true)
                {
                    minhaImagem.Opacity = 0;
                    await Task.WhenAll(minhaImagem.FadeTo(1, 4000));
                    minhaImagem.Opacity = 0;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Opens the ObterSenha popup with animation; the call is not awaited.
        /// </summary>
        void OnTapFixo(object sender, EventArgs e)
        {
            Navigation.PushPopupAsync(new ObterSenha(), true);
        }

        /// <summary>
        /// Opens the AdministradorInformacao popup the same way.
        /// </summary>
        void OnTapPrimeira(object sender, EventArgs e)
        {
            Navigation.PushPopupAsync(new AdministradorInformacao(), true);
        }
        #endregion
    }
}
