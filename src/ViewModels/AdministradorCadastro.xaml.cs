/*
 * Shows and edits an administrator's contact data together with a signature record, which holds an
 * address, an identity number, a city registration number and a hand-drawn signature. The
 * constructor loads both records. An existing signature is shown as an image; otherwise the
 * signature pad opens. A switch flips between the image and the pad, and text handlers cap field
 * lengths. OnAppearing pulls in any address left in the shared App.appEnderecoCep. Saving
 * validates the form and asks for confirmation. It then inserts or updates the signature record,
 * writes the administrator record merged with the loaded one, and reloads.
 */
using VelnoZa.Models;
using VelnoZa.Service;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdministradorCadastro : ContentPage
    {
       
        /// <summary>
        /// Data access for the signature record, used for the lookup, the insert and the update.
        /// </summary>
        private DadosAdministradorAssinatura dadosadministradorassinatura;

        /// <summary>
        /// Last loaded signature record. An ID_USUARIO_ADMINISTRADOR above zero means a record
        /// already exists, which decides between update and insert on save.
        /// </summary>
        private Tab_Administrador_Assinatura tab_administrador_assinatura;

        private DadosAdministrador dadosadministrador;
        
        /// <summary>
        /// Administrator record as last loaded. On save, every field except e-mail and phone is
        /// copied back from it.
        /// </summary>
        private Administrador lstadministrador;

        private int intcodigoadministrador;

        /// <summary>
        /// Base64 signature text of the loaded record.
        /// </summary>
        private string base64VarAdm = string.Empty;

        /// <summary>
        /// Base64 PNG from the last pad capture that produced an image. It stays null until one
        /// does and keeps its value across later saves.
        /// </summary>
        private string base64VarMemory;

        public AdministradorCadastro(int _codigoadministrador)
        {
            InitializeComponent();

            imgeEnderecoOri.Source = ImageSource.FromFile("ImgCep_tap.png");

            intcodigoadministrador = _codigoadministrador;

            // OnAppearing copies this shared field into the address box whenever it is not empty.
            // Clearing it here stops a leftover value from replacing the loaded address.
            App.appEnderecoCep = string.Empty;

            dadosadministradorassinatura = new DadosAdministradorAssinatura();

            dadosadministrador = new DadosAdministrador();

            // Not awaited, so the constructor returns first and the fields fill in when the
            // lookups complete. Failures are handled inside the method.
            CarregarDadosAdministrador();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so the page can only be left
            // through its own navigation.
            return true;
        }
        private async Task CarregarDadosAdministrador()
        {
            try
            {
                lstadministrador = await dadosadministrador.GetUsuarioCodigoAdministradorAsync(intcodigoadministrador);

                txNomeResponsavel.Text = lstadministrador.NOME_ADMINISTRADOR;

                txEmail.Text = lstadministrador.EMAIL_ADMINISTRADOR;

                txCpf.Text = lstadministrador.CPF_FORMATADO;

                txCelular.Text = lstadministrador.NUMERO_CELULAR;

                tab_administrador_assinatura = await dadosadministradorassinatura.GetAdminostradorAssinaturaAsync(intcodigoadministrador);

                // An ID above zero marks an existing signature, so it is shown as an image.
                // Otherwise the pad is opened so one can be drawn.
                if (tab_administrador_assinatura.ID_USUARIO_ADMINISTRADOR > 0)
                {
                    byte[] Base64Stream = Convert.FromBase64String(tab_administrador_assinatura.ASSINATURA);

                    base64VarAdm = tab_administrador_assinatura.ASSINATURA;

                    // The factory builds a fresh stream over the same bytes on every call, so the
                    // image can be read more than once.
                    imgesignature.Source = ImageSource.FromStream(() => new MemoryStream(Base64Stream));

                    txResidencia.Text = tab_administrador_assinatura.ENDERECO;

                    txIdentidade.Text = tab_administrador_assinatura.IDENTIDADE;

                    txPrefeitura.Text = tab_administrador_assinatura.REGISTRO_PREFEITURA.ToString();
                    
                    lblContratoStatus.Text = "Alterar Assinatura";
                }
                else
                {
                    this.imgesignature.IsVisible = false;

                    this.Pad.IsVisible = true;

                    this.Pad.IsEnabled = true;

                    // Setting the switch on also raises its Toggled event, and that handler
                    // applies the same pad-visible state.
                    swContrato.IsToggled = true;

                    lblContratoStatus.Text = "Assinaturo Contrato";
                }
            }
            catch
            {

                // Any failure in either lookup, including a null record, ends up here and sends
                // the user to the main menu.
                await DisplayAlert("Atenção", "FALHA ao carregar dados do administrador da van escolar.", "Fechar");

                await Navigation.PushModalAsync(new MainMenu(0, this.intcodigoadministrador, 0, true, "", 0, 0));
            }
        }

        private async Task GerarAssinatura()
        {
            try
            {
                // The image is captured as PNG. The stream is cast to MemoryStream so ToArray can
                // take its bytes.
                var image = await Pad.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png);

                // When no image comes back, base64VarMemory is left unchanged, so the caller sees
                // the previous capture or null.
                if (image != null)
                {
                    MemoryStream mStream = (MemoryStream)image;

                    byte[] data = mStream.ToArray();

                    var base64Val = Convert.ToBase64String(data);

                    base64VarMemory = base64Val;                   
                }
            }
            catch
            {

            }
        }

      

        private void txNomeResponsavel_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 40)
                {
                }
            }
            catch
            {


            }
        }      
        private void txResidencia_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 120)
                {
                }
            }
            catch
            {


            }
        }

        /// <summary>
        /// When this modal closes, OnAppearing runs and copies App.appEnderecoCep into the address
        /// box if it is set.
        /// </summary>
        private async void OnTapEncontreOrig(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new EncontrarEndereco());
        }

        private void txEmail_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Assigning the shortened text raises this handler again with 41 characters, which
                // ends the loop. A null new value throws and is swallowed.
                if (e.NewTextValue.Length > 41)

                    this.txEmail.Text = this.txEmail.Text.Remove(41);

            }
            catch
            {
               
            }
        }       
        private void txCpf_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Same capping pattern as the e-mail box, at 30 characters.
                if (e.NewTextValue.Length > 30)

                    this.txCpf.Text = this.txCpf.Text.Remove(30);

            }
            catch
            {


            }
        }
        private void txIdentidade_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 15)

                    this.txIdentidade.Text = this.txIdentidade.Text.Remove(15);

            }
            catch
            {


            }
        }
        private void txPrefeitura_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 10)
                {
                    this.txPrefeitura.Text = this.txPrefeitura.Text.Remove(10);
                }
            }
            catch
            {


            }
        }
        private void txCelular_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 15)

                    this.txCelular.Text = this.txCelular.Text.Remove(15);

            }
            catch
            {

            }
        }
        /// <summary>
        /// On hides the stored image and shows the pad for a new signature. Off shows the stored
        /// image and hides the pad. Save turns the switch off after writing.
        /// </summary>
        private void OnOffswContrato(object sender, ToggledEventArgs e)
        {
            var xx = e.Value;

            if (xx)
            {
                this.imgesignature.IsVisible = false;

                this.Pad.IsVisible = true;

                this.Pad.IsEnabled = true;

                this.swContrato.IsToggled = true;

                lblContratoStatus.Text = "Assinatura Contrato";

                this.Pad.Focus();
            }
            else
            {
                this.imgesignature.IsVisible = true;

                this.Pad.IsVisible = false;

                this.Pad.IsEnabled = false;

                lblContratoStatus.Text = "Alterar Assinatura";
            }

        }
        private async void BtnGravarResponsavel_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Validation shows its own message, so nothing happens here when it returns false.
                if (await ValidarDadosDigitados())
                {
                    var _resp = await DisplayAlert("Confirmação", "Confirma a gravação dos dados?", "Sim", "Não");

                    if (_resp)
                    {
                        // The button is disabled while the writes run, so a second tap cannot
                        // start another save. It is re-enabled on success and in the catch.
                        BtnGravaResponsavel.IsEnabled = false;

                        Tab_Administrador_Assinatura novoadmassinatura = new Tab_Administrador_Assinatura();

                        // Dots and dashes are stripped before storing, so '12.345.678-9' is saved
                        // as '123456789'.
                        string strLimpa = txIdentidade.Text.Replace(".", "");

                        strLimpa = strLimpa.Replace("-", "");

                        novoadmassinatura.ID_USUARIO_ADMINISTRADOR = this.intcodigoadministrador;

                        // An empty or non-numeric registration throws here. Execution then goes to
                        // the catch, which shows the failure alert.
                        novoadmassinatura.REGISTRO_PREFEITURA = int.Parse(txPrefeitura.Text);

                        novoadmassinatura.IDENTIDADE = strLimpa.Trim();

                        novoadmassinatura.ENDERECO = txResidencia.Text.Trim();

                        novoadmassinatura.ASSINATURA = base64VarMemory;

                        // For an existing record, the update keeps the stored signature unless a
                        // pad image has been captured. For a new record, the insert uses whatever
                        // the pad yields.
                        if (tab_administrador_assinatura.ID_USUARIO_ADMINISTRADOR > 0)
                        {
                            await GerarAssinatura();

                            if (base64VarMemory == null)
                            {
                                novoadmassinatura.ASSINATURA = tab_administrador_assinatura.ASSINATURA;
                            }
                            else
                                novoadmassinatura.ASSINATURA = base64VarMemory;

                            await dadosadministradorassinatura.UpdateAdministradorAssinaturaAsync(novoadmassinatura);
                        }
                        else
                        {
                            await GerarAssinatura();

                            novoadmassinatura.ASSINATURA = base64VarMemory;

                            await dadosadministradorassinatura.AddAdministradorAssinaturaAsync(novoadmassinatura);
                        }


                        // The administrator update sends a full record. E-mail and phone come from
                        // the form and every other field from the loaded record, so the name in
                        // txNomeResponsavel is not written here.
                        Administrador novoadm = new Administrador();

                        novoadm.ID_USUARIO_ADMINISTRADOR = this.intcodigoadministrador;

                        novoadm.EMAIL_ADMINISTRADOR = txEmail.Text.Trim();

                        novoadm.CPF_ADMINISTRADOR = lstadministrador.CPF_ADMINISTRADOR;

                        novoadm.NUMERO_CELULAR = txCelular.Text.Trim();

                        novoadm.DATA_ABERTURA_ADMINISTRADOR = lstadministrador.DATA_ABERTURA_ADMINISTRADOR;

                        novoadm.DATA_PAGAMENTO_ADMINISTRADOR = lstadministrador.DATA_PAGAMENTO_ADMINISTRADOR;

                        novoadm.DATA_VALIDA_ATE_ADMINISTRADOR = lstadministrador.DATA_VALIDA_ATE_ADMINISTRADOR;

                        novoadm.ID_DISPOSITIVO_ADMINISTRADOR = lstadministrador.ID_DISPOSITIVO_ADMINISTRADOR;

                        novoadm.IN_ATIVO_ADMINISTRADOR = lstadministrador.IN_ATIVO_ADMINISTRADOR;

                        novoadm.LATITUDE_CADASTRO = lstadministrador.LATITUDE_CADASTRO;

                        novoadm.LONGITUDE_CADASTRO = lstadministrador.LONGITUDE_CADASTRO;

                        novoadm.NAO_COBRAR_ADMINISTRADOR = lstadministrador.NAO_COBRAR_ADMINISTRADOR;
                        
                        novoadm.NOME_ADMINISTRADOR = lstadministrador.NOME_ADMINISTRADOR;
                        
                        novoadm.NR_SENHA_ADMINISTRADOR = lstadministrador.NR_SENHA_ADMINISTRADOR;

                        novoadm.NOME_DISPOSITIVO_ADMINISTRADOR = lstadministrador.NOME_DISPOSITIVO_ADMINISTRADOR;

                        novoadm.QUANTIDADE_VEICULO = lstadministrador.QUANTIDADE_VEICULO;

                        novoadm.SENHA_TEMPORARIA = lstadministrador.SENHA_TEMPORARIA;

                        novoadm.SUSPENSO = lstadministrador.SUSPENSO;

                        novoadm.TOKEN = lstadministrador.TOKEN;

                        novoadm.TX_USUARIO_ADMINISTRADOR = lstadministrador.TX_USUARIO_ADMINISTRADOR;

                        await dadosadministrador.UpdateAdministradorAsync(novoadm);

                        await DisplayAlert("Sucesso", "Todos os dados foram gravados.", "Retornar");

                        BtnGravaResponsavel.IsEnabled = true;

                        // Turning the switch off shows the image again, and the reload that
                        // follows refreshes it.
                        swContrato.IsToggled = false;

                        await CarregarDadosAdministrador();
                    }

                }
                }
            catch
            {
                await DisplayAlert("ATENÇÃO", "Falha ao gravar os dados. Por favor, tente novamente.", "Retornar");

                BtnGravaResponsavel.IsEnabled = true;

            }

        }

        /// <summary>
        /// Collects every problem into one message instead of stopping at the first. It then shows
        /// the message once and returns false.
        /// </summary>
        public async Task<bool> ValidarDadosDigitados()
        {
            bool blnerro = false;

            bool blnCriticaEmailVazio = false;

            string texto_erro = string.Empty;
            #region CRITICA ENDERECO
            if (string.IsNullOrEmpty(txResidencia.Text))
            {
                texto_erro += "Informe o endereço \n";
                blnerro = true;
            }
            #endregion
            #region CRITICA EMAIL
            if (string.IsNullOrEmpty(txEmail.Text))
            {
                texto_erro += "Informe o e-mail \n";
                blnCriticaEmailVazio = true;
                blnerro = true;
            }
            #endregion
            #region VALIDA EMAIL > AUTENTICAÇÃO
            // The format is only checked when the box is non-empty, so an empty e-mail produces
            // one message, not two.
            if (!blnCriticaEmailVazio)
            {
                if (!ValidarEmail(txEmail.Text))
                {
                    texto_erro += "Informe um e-mail válido\n";
                    blnerro = true;
                }
            }
            #endregion

            #region CRITICA IDENTIDADE
            if (string.IsNullOrEmpty(txIdentidade.Text))
            {
                texto_erro += "Informe a identidade \n";
                blnerro = true;
            }

            if (!string.IsNullOrEmpty(txIdentidade.Text))
            {
                // Length is counted before dots and dashes are removed, so '12.345.67', with 9
                // characters, passes.
                if (txIdentidade.Text.Length < 9)
                {
                    texto_erro += "Número de digitos da identidade inválido \n";
                    blnerro = true;
                }
            }
            #endregion

            #region CRITICA CELULAR
            if (string.IsNullOrEmpty(txCelular.Text))
            {
                texto_erro += "Informe o número do celular \n";
                blnerro = true;
            }
            else
            {
                // A trimmed length of 9 is treated as a number without an area code, and under 9
                // as too short. Otherwise dots are removed and at least 11 characters are
                // required. For example, '11.98765.4321' (13 characters) becomes '11987654321'
                // (11) and passes, while '1198765.432' drops to 10 and fails.
                if (txCelular.Text.Trim().Length == 9)
                {
                    texto_erro += "Informe o código de área do celular. \n";
                    blnerro = true;
                }
                else if (txCelular.Text.Trim().Length < 9)
                {
                    texto_erro += "Número do celular inválido.";
                    blnerro = true;
                }
                else
                {

                    string txCelularLimpo = txCelular.Text.Replace(".", "");

                    if (txCelularLimpo.Trim().Length < 11)
                    {
                        texto_erro += "Número de digitos do celular inválido.";
                        blnerro = true;
                    }
                }

            }
            #endregion


            if (blnerro)
            {
                await DisplayAlert("Dados inválidos", texto_erro, "Retornar");

                return false;
            }
            return true;
        }
        public bool ValidarEmail(string email)
        {
            bool EmailValido = false;

            string ValidEmailRegex = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" + @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" + @".)+))([a-zA-Z]{2,4}|[0,9]{1,3})(\]?)$";

            try
            {
                // Only called with non-empty text, since IsMatch rejects null.
                Regex re = new Regex(ValidEmailRegex);

                if (!re.IsMatch(email))
                {
                    EmailValido = false;
                }
                else
                {
                    EmailValido = true;
                }
            }
            catch (RegexMatchTimeoutException)
            {
                EmailValido = false;
            }

            return EmailValido;

        }
        /// <summary>
        /// Runs on first display and again when a modal, such as the one opened by
        /// OnTapEncontreOrig, is closed. Each time it copies any address left in
        /// App.appEnderecoCep.
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                if (App.appEnderecoCep != string.Empty)
                {
                    txResidencia.Text = App.appEnderecoCep;
                }
            }
            catch
            {


            }
        }
    }

}
