/*
 * Lets an administrator register, edit and delete guardians (responsáveis), each with a
 * relationship type (parentesco), through a tabbed page with a form tab and a list tab. The
 * constructor starts two fire-and-forget loads, one for the guardian list and one for the
 * relationship list. Picking a list entry copies it into the form and switches to edit mode.
 * Saving runs ValidarDadosDigitados, which includes server lookups for duplicate CPF and e-mail,
 * then adds or updates, clears the form and reloads the list. Loads, saves and deletes share
 * bolMensApresentada, so the connectivity alert appears once for the life of the page.
 */
using VelnoZa.Models;
using VelnoZa.Service;
using VelnoZa.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Messaging;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Internals;
using Plugin.Geolocator;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using VelnoZa.Validator;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Responsavel : TabbedPage
    {
        #region Variáveis
        private DadosResponsavel dadosresponsavel;
        private DadosParentesco dadosparentesco;
        private DadosCondutor dadoscondutor;
        private CondutorCL condutoorcl;
        /// <summary>
        /// Error text built by ValidarDadosDigitados and shown by the save handler; it is reset to
        /// empty at the start of each validation.
        /// </summary>
        private string texto_erro;
        private List<ResponsavelCL> responsavel;
        private ResponsavelCL responsavelcl;
        private List<ParentescoCL> parentesco;
        /// <summary>
        /// True after a list entry is loaded, so Gravar updates instead of adding. LimparDados sets
        /// it back to false.
        /// </summary>
        private bool blnAlterar = false;
        private int intCodigoAdministrador;
        /// <summary>
        /// Id of the loaded guardian, or 0 after LimparDados; it is sent as ID_RESPONSAVEL on save
        /// and delete.
        /// </summary>
        private int intCodigoResponsavel;
        private bool bolMensApresentada = false;
        /// <summary>
        /// E-mail of the loaded guardian, so an edit may keep its own e-mail without failing the
        /// duplicate check.
        /// </summary>
        private string eMailGravado = String.Empty;
        #endregion
        #region InicializarForm
        public Responsavel(int _codigoadministrador)
        {
            // Controls exist only after InitializeComponent, so LimparDados must come after it.
            InitializeComponent();
            LimparDados();

            imgeEnderecoOri.Source = ImageSource.FromFile("ImgCep_tap.png");
            dadosresponsavel = new DadosResponsavel();
            dadosparentesco = new DadosParentesco();
            dadoscondutor = new DadosCondutor();
            intCodigoAdministrador = _codigoadministrador;
            // Both loads are async void and are not awaited, so the constructor returns before any
            // data arrive and the two loads may finish in either order.
            this.ConsultarResponsaveis(_codigoadministrador);
            this.ConsultarParentesco();
        }
        #endregion
        #region DesabilitarBotaoAndroid
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the Android back button, so it never leaves this page.
            return true;
        }
        #endregion
        #region MetodosFormulario
        private void txNomeResponsavel_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // A null NewTextValue throws here and is swallowed by the empty catch. Setting
                // Text raises this event again with exactly 40 characters, which changes nothing.
                if (e.NewTextValue.Length > 40)
                {
                    txNomeResponsavel.Text = txNomeResponsavel.Text.Remove(40);
                }
            }
            catch { }
        }
        private void txResidencia_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 120)
                {
                    txResidencia.Text = txResidencia.Text.Remove(120);
                }
            }
            catch { }
        }
        private async void OnTapEncontreOrig(object sender, EventArgs e)
        {
            // The chosen address comes back through OnAppearing, which reads App.appEnderecoCep
            // when this page shows again.
            await Navigation.PushModalAsync(new EncontrarEndereco());
        }

        private void txEmail_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 50)
                {
                    txEmail.Text = txEmail.Text.Remove(50);
                }
            }
            catch { }
        }
        private void txCpf_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 30)
                {
                    txCpf.Text = txCpf.Text.Remove(30);
                }
            }
            catch { }
        }
        private void txIdentidade_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 30)
                {
                    txIdentidade.Text = txIdentidade.Text.Remove(30);
                }
            }
            catch { }
        }

        private void txTelFixo_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 20)
                {
                    txTelFixo.Text = txTelFixo.Text.Remove(20);
                }
            }
            catch { }
        }

        private void txCelular_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 20)
                {
                    txCelular.Text = txCelular.Text.Remove(20);
                }
            }
            catch { }
        }

        private async void BtnGravarResponsavel_Clicked(object sender, EventArgs e)
        {
            // Disabled while validation and save are awaited, so a second tap cannot save twice.
            // Each exit path below enables it again.
            BtnGravaResponsavel.IsEnabled = false;
            bool dadosValidos;
            try
            {
                dadosValidos = await ValidarDadosDigitados();
            }
            catch (System.Exception)
            {
                await AvisarFalhaGravacao();
                return;
            }
            if (dadosValidos == false)
            {
                // A false result with an empty message does not stop the save. That is what
                // validation returns when the e-mail is blank and no other check failed.
                if (texto_erro != string.Empty)
                {
                    await DisplayAlert("Atenção", texto_erro, "Continuar");
                    this.BtnGravaResponsavel.IsEnabled = true;
                    return;
                }
            }

            if (blnAlterar == false)
            {
                // A new guardian is saved with an empty token; in edit mode the token set by
                // LstListaResponsaveis_ItemSelected is kept.
                App.strToken = String.Empty;
            }
            // ID_PARENTESCO is read from the first two characters of the selected picker text,
            // which must be digits. For example, text starting with "03" gives 3.
            var novoResponsavel = new ResponsavelCL
            {
                ID_RESPONSAVEL = intCodigoResponsavel,
                TX_RESPONSAVEL = txNomeResponsavel.Text.Trim(),
                E_MAIL_RESPONSAVEL = txEmail.Text.Trim(),
                CPF_RESPONSAVEL = txCpf.Text.Trim(),
                IDENTIDADE_RESPONSAVEL = txIdentidade.Text.Trim(),
                ENDERECO_RESPONSAVEL = txResidencia.Text.Trim(),
                TELEFONE_FIXO_RESPONSAVEL = txTelFixo.Text.Trim(),
                TELEFONE_CELULAR_RESPONSAVEL = txCelular.Text.Trim(),
                ID_PARENTESCO = int.Parse(lstParentesco.Items[lstParentesco.SelectedIndex].Substring(0, 2)),
                ID_USUARIO_ADMINISTRADOR = intCodigoAdministrador,
                TOKEN = App.strToken
            };
            try
            {
                if (blnAlterar == false)
                {
                    await dadosresponsavel.AddResponsavelAsync(novoResponsavel);
                }
                else
                {
                    await dadosresponsavel.UpdateResponsavelAsync(novoResponsavel);
                }
                // The form is cleared before the reload, and the reload is not awaited, so the
                // list may refresh after the alert closes.
                LimparDados();
                await DisplayAlert("Responsável", "Dados gravados.", "Continuar");
                this.ConsultarResponsaveis(intCodigoAdministrador);
                this.BtnGravaResponsavel.IsEnabled = true;
            }
            catch (System.Exception)
            {
                await AvisarFalhaGravacao();
            }
        }

        /// <summary>
        /// A failed validation lookup or save. Only the first failure shows the connectivity
        /// message; later ones show a generic retry message instead. Gravar is enabled again.
        /// </summary>
        private async Task AvisarFalhaGravacao()
        {
            if (bolMensApresentada == false)
            {
                bolMensApresentada = true;
                await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "OK");
            }
            else
            {
                await DisplayAlert("Responsável", "Falha ao gravar responsável. Tente novamente.", "Continuar");
            }
            this.BtnGravaResponsavel.IsEnabled = true;
        }

        private async void BtnExcluirResponsavel_Clicked(object sender, EventArgs e)
        {
            // The record removed is the one in intCodigoResponsavel, which is 0 when nothing was
            // loaded since the last clear.
            var resp = await DisplayAlert("Confirmação", "Deseja realmente excluir o responsável?", "Sim", "Não");
            if (resp)
            {
                try
                {
                    var apagarResponsavel = new ResponsavelCL
            {
                ID_RESPONSAVEL = intCodigoResponsavel
            };
                    await dadosresponsavel.DeletarResponsavelAsync(apagarResponsavel);
                    LimparDados();
                    this.ConsultarResponsaveis(intCodigoAdministrador);
                    await DisplayAlert("Responsável", "Dados excluídos.", "Continuar");
                }
                catch
                {
                    // After the first failure, later delete failures show nothing.
                    if (bolMensApresentada == false)
                    {
                        bolMensApresentada = true;
                        await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
                    }
                }
            }
        }
        private void LstListaResponsaveis_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // A null selection makes the next line throw, which lands in the catch.
                var item = e.SelectedItem as ResponsavelCL;
                eMailGravado = item.E_MAIL_RESPONSAVEL;
                intCodigoResponsavel = item.ID_RESPONSAVEL;
                txNomeResponsavel.Text = item.TX_RESPONSAVEL;
                txResidencia.Text = item.ENDERECO_RESPONSAVEL;
                // A numeric value gets the dotted mask, so 11987654321 shows as 11.98765.4321. A
                // string value is written unchanged, because the format only applies to
                // formattable values.
                string telFormatado = string.Format("{0:00\\.00000\\.0000}", item.TELEFONE_CELULAR_RESPONSAVEL);
                txCelular.Text = telFormatado;
                txTelFixo.Text = item.TELEFONE_FIXO_RESPONSAVEL;
                txCpf.Text = item.CPF_RESPONSAVEL;
                txIdentidade.Text = item.IDENTIDADE_RESPONSAVEL;
                txEmail.Text = item.E_MAIL_RESPONSAVEL;
                // This assumes relationship ids start at 1 and have no gaps, matching the list
                // ordered by ID_PARENTESCO in ConsultarParentesco. For example, id 3 selects index
                // 2.
                lstParentesco.SelectedIndex = item.ID_PARENTESCO - 1;
                if (item.TOKEN != string.Empty)
                {
                    App.strToken = item.TOKEN;
                }
                else
                {
                    App.strToken = string.Empty;
                }
                // Shows the form tab; blnAlterar makes the next Gravar an update.
                this.CurrentPage = Children[0];
                blnAlterar = true;
            }
            catch
            {
                DisplayAlert("Atenção", "Erro ao acerregar os dados dos responsáveis.", "Continuar");
                return;
            }
        }
        #endregion
        #region Routines
        private void LimparDados()
        {
            intCodigoResponsavel = 0;
            // With eMailGravado empty, any existing guardian with the typed e-mail counts as a
            // duplicate on the next save.
            eMailGravado = String.Empty;
            txNomeResponsavel.Text = "";
            txEmail.Text = "";
            txCpf.Text = "";
            txIdentidade.Text = "";
            txResidencia.Text = "";
            txTelFixo.Text = "";
            txCelular.Text = "";
            blnAlterar = false;
            lstParentesco.SelectedIndex = -1;
        }

        /// <summary>
        /// Gathers every message into texto_erro, except the CPF duplicate cases, which replace the
        /// text and return at once. Server lookup failures propagate to the caller. The result is
        /// true only when the e-mail is filled and no check failed; a blank e-mail always returns
        /// false, and the caller then saves if texto_erro is empty.
        /// </summary>
        public async Task<bool> ValidarDadosDigitados()
        {
            CPF cpfvalido = new CPF();
            var blnerro = false;
            texto_erro = "";
            if (string.IsNullOrEmpty(txNomeResponsavel.Text))
            {
                texto_erro = texto_erro + "Informe o nome \n";
                blnerro = true;
            }
            if (string.IsNullOrEmpty(txResidencia.Text))
            {
                texto_erro = texto_erro + "Informe o endereço \n";
                blnerro = true;
            }
            if (string.IsNullOrEmpty(txCelular.Text))
            {
                texto_erro = texto_erro + "Informe o número do celular \n";
                blnerro = true;
            }
            else
            {
                // Lengths are of the trimmed text with dots. "987654321" (9) asks for the area
                // code, and anything shorter is invalid.
                if (txCelular.Text.Trim().Length == 9)
                {
                    texto_erro = texto_erro + "Informe o código de área do celular. \n";
                    blnerro = true;
                }
                if (txCelular.Text.Trim().Length < 9)
                {
                    texto_erro = texto_erro + "Número do celular inválido.";
                    blnerro = true;
                }
                // The digit count is checked only when no earlier check failed, including the name
                // and address checks.
                if (blnerro == false)
                {
                    var txCelularLimpo = txCelular.Text.Replace(".", "");
                    // With dots removed, at least 11 characters are required. For example,
                    // "11.98765.4321" leaves 11 and passes, while "1198765432" leaves 10 and
                    // fails.
                    if (txCelularLimpo.Trim().Length < 11)
                    {
                        texto_erro = texto_erro + "Número de digitos do celular inválido.";
                        blnerro = true;
                    }
                }
            }

            if (!string.IsNullOrEmpty(txCpf.Text))
            {
                var cpf = await cpfvalido.IsCpf(txCpf.Text);
                if (cpf == false)
                {
                    texto_erro = texto_erro + "CPF inválido \n";
                    blnerro = true;
                }
                else
                {
                    // The CPF is looked up as a number, without dots and dashes, so
                    // "111.222.333-44" is searched as 11122233344.
                    responsavelcl = await dadosresponsavel.GetResponsavelCPFAsync(Convert.ToDouble(txCpf.Text.Trim().Replace(".", "").Replace("-", "")));
                    if (responsavelcl != null)
                    {
                        // In edit mode, a match is rejected only when it belongs to a different
                        // guardian; in add mode any match is rejected below.
                        if (blnAlterar == true && responsavelcl.ID_RESPONSAVEL != intCodigoResponsavel)
                        {
                            texto_erro = "Este CPF já está sendo utilizado por outro responsável: \n";
                            texto_erro = texto_erro + responsavelcl.TX_RESPONSAVEL;
                            return false;
                        }
                        if (responsavelcl != null && blnAlterar == false)
                        {
                            texto_erro = "Este CPF já está sendo utilizado por outro responsável: \n";
                            texto_erro = texto_erro + responsavelcl.TX_RESPONSAVEL;
                            return false;
                        }
                    }
                }
            }
            if (lstParentesco.SelectedIndex == -1)
            {
                texto_erro = texto_erro + "Escolha o parentesco \n";
                blnerro = true;
            }

            if (!string.IsNullOrEmpty(txEmail.Text))
            {
                responsavelcl = await dadosresponsavel.GetResponsavelEmailAsync(txEmail.Text);
                if (responsavelcl != null)
                {
                    // A match is accepted only when the typed e-mail equals the loaded record's
                    // e-mail, ignoring case and surrounding spaces.
                    if (eMailGravado.Trim().ToUpper() != txEmail.Text.Trim().ToUpper())
                    {
                        texto_erro = texto_erro + "E-mail já informado para um responsável. Não permitido. \n";
                        blnerro = true;
                    }
                }
                if (ValidarEmail(txEmail.Text) == false)
                {
                    texto_erro = texto_erro + "E-mail Inválido. \n";
                    blnerro = true;
                }
                if (blnerro == true)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        public  bool ValidarEmail(string email)
        {
            bool result = false;

            string validateEmailRegex = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" +
                                  @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" +
                                  @".)+))([a-zA-Z]{2,4}|[0,9]{1,3})(\]?)$";
            try
            {
                var regexEmail = new Regex(validateEmailRegex);

                if (!regexEmail.IsMatch(email))
                {
                    result = false;
                }
                else {
                    result = true;
                }
            }
            catch (RegexMatchTimeoutException)
            {
                result = false;
            }

            return result;
        }

        private async void ConsultarResponsaveis(int intcodigo_administrador)
        {
            try
            {
                this.responsavel = await dadosresponsavel.GetResponsavelAsync(intcodigo_administrador);
                // The list is shown sorted by name; the unsorted result stays in the responsavel
                // field.
                this.LstListaResponsavel.ItemsSource = this.responsavel.OrderBy(item => item.TX_RESPONSAVEL).ToList();
                if (responsavel.Count > 0)
                {
                    // When at least one guardian exists, the second child page (the list tab) is
                    // selected.
                    this.SelectedItem = Children[1];
                }
            }
            catch
            {
                if (bolMensApresentada == false)
                {
                    bolMensApresentada = true;
                    // The shared flag means a failure here, in ConsultarParentesco or in a save or
                    // delete shows this alert only if none was shown before.
                    await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
                }
            }
        }
        private async void ConsultarParentesco()
        {
            try
            {
                this.parentesco = await dadosparentesco.GetParentescoAsync();
                // Sorting by id keeps picker positions aligned with id minus one, which
                // LstListaResponsaveis_ItemSelected relies on.
                this.lstParentesco.ItemsSource = this.parentesco.OrderBy(item => item.ID_PARENTESCO).ToList();
                if (parentesco.Count > 0)
                {
                    this.SelectedItem = Children[1];
                }
            }
            catch
            {
                if (bolMensApresentada == false)
                {
                    bolMensApresentada = true;
                    await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
                }
            }
        }
        async private void lstParentesco_SelectedIndexChanged(object sender, EventArgs e)
        {
        }
        #endregion

        protected override void OnAppearing()
        {
            try
            {
                // App.appEnderecoCep is not cleared here, so every later appearance writes it into
                // the address again while it stays non-empty.
                if (App.appEnderecoCep != string.Empty)
                {
                    txResidencia.Text = App.appEnderecoCep;
                    txEmail.Focus();
                }
            }
            catch { }
        }

    }
}
