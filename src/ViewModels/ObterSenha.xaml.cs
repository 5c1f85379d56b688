/*
 * A popup page for recovering login credentials by email. Pressing the process button validates
 * the typed address, checks connectivity and obtains a security token. It then looks the address
 * up among drivers, guardians and administrators, and sends one credentials message per matching
 * role. The instance holds the lookup results, the three match flags and the busy state. IsLoading
 * is raised through PropertyChanged, so bindings on the page can follow it while the async chain
 * runs.
 */
#pragma warning disable 1591

using VelnoZa.Service;
[assembly: Xamarin.Forms.Xaml.XamlResourceId("VelnoZa.ViewModels.ObterSenha.xaml", "ViewModels/ObterSenha.xaml", typeof(VelnoZa.ViewModels.ObterSenha))]
namespace VelnoZa.ViewModels {
	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using System.Threading.Tasks;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	
	
	[global::Xamarin.Forms.Xaml.XamlFilePathAttribute("C:\\VelnoZa\\VelnoZa\\VelnoZa\\ViewModels\\ObterSenha.xaml")]
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class ObterSenha : global::Rg.Plugins.Popup.Pages.PopupPage, System.ComponentModel.INotifyPropertyChanged {
		
		#line 2 "ViewModels\ObterSenha.xaml"
		/// <summary>
		/// Each service instance is paired with the model field it fills; the constructor creates
		/// the services, while the models stay null until a lookup assigns them.
		/// </summary>
		private global::VelnoZa.Service.DadosResponsavel dadosresponsavel;
		
		#line default
		
		#line 3 "ViewModels\ObterSenha.xaml"
		private global::VelnoZa.Models.ResponsavelCL responsavel;
		
		#line default
		
		#line 4 "ViewModels\ObterSenha.xaml"
		private global::VelnoZa.Service.DadosAdministrador dadosadministrador;
		
		#line default
		
		#line 5 "ViewModels\ObterSenha.xaml"
		private global::VelnoZa.Models.Administrador administrador;
		
		#line default
		
		#line 6 "ViewModels\ObterSenha.xaml"
		private global::VelnoZa.Service.DadosUsuario dadosusuario;
		
		#line default
		
		#line 7 "ViewModels\ObterSenha.xaml"
		private global::VelnoZa.Models.Usuario usuario;
		
		#line default
		
		#line 8 "ViewModels\ObterSenha.xaml"
		private global::VelnoZa.Service.DadosCondutor dadoscondutor;
		
		#line default
		
		#line 9 "ViewModels\ObterSenha.xaml"
		private global::VelnoZa.Models.CondutorCL condutor;
		
		#line default
		
		#line 10 "ViewModels\ObterSenha.xaml"
		private global::VelnoZa.Service.DadosMotoristaAcesso dadosmotoristaacesso;
		
		#line default
		
		#line 11 "ViewModels\ObterSenha.xaml"
		private global::VelnoZa.Models.MotoristaAcesso motoristaacesso;
		
		#line default
		
		#line 12 "ViewModels\ObterSenha.xaml"
		/// <summary>
		/// Holds the last token result; its string form is also copied into
		/// App.Token_Seguranca_Jwt.
		/// </summary>
		private object token_seguranca;
		
		#line default
		
		#line 13 "ViewModels\ObterSenha.xaml"
		/// <summary>
		/// All three flags are reassigned on both branches of each lookup, so values from an
		/// earlier attempt never carry over.
		/// </summary>
		private bool blnEmailexiste_Responsavel = false;
		
		#line default
		
		#line 14 "ViewModels\ObterSenha.xaml"
		private bool blnEmailexiste_Condutor = false;
		
		#line default
		
		#line 15 "ViewModels\ObterSenha.xaml"
		private bool blnEmailexiste_Administrador = false;
		
		#line default
		
		#line 20 "ViewModels\ObterSenha.xaml"
		private global::VelnoZa.Service.DadosTokenSeguranca dadostokenseguranca;
		
		#line default
		
		#line 24 "ViewModels\ObterSenha.xaml"
		/// <summary>
		/// Backing field for IsLoading; write through the property so PropertyChanged is raised.
		/// </summary>
		bool isLoading;
		
		#line default
		
		#line 27 "ViewModels\ObterSenha.xaml"
		private EnviarEmail enviaremail;
		
		#line default
		
		#line hidden
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private global::Xamarin.Forms.ActivityIndicator actInd;
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private global::Xamarin.Forms.Frame frapop;
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private global::Xamarin.Forms.Image ImgLock;
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private global::Xamarin.Forms.Entry TxEmail;
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private global::Xamarin.Forms.Button BtnSair;
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private global::Xamarin.Forms.Button BtnProcessar;
		
		#line 1 "ViewModels\ObterSenha.xaml"
		
		/// <summary>
		/// InitializeComponent must run first because it assigns ImgLock, TxEmail and the other
		/// named elements. Setting BindingContext to the page lets the XAML bind to IsLoading.
		/// </summary>
		public ObterSenha ()
		{
			InitializeComponent();

			BindingContext = this;
			dadosresponsavel = new VelnoZa.Service.DadosResponsavel();
			dadosusuario = new VelnoZa.Service.DadosUsuario();
			dadosmotoristaacesso = new VelnoZa.Service.DadosMotoristaAcesso();
			dadoscondutor = new VelnoZa.Service.DadosCondutor();
			dadosadministrador = new VelnoZa.Service.DadosAdministrador();
			dadostokenseguranca = new VelnoZa.Service.DadosTokenSeguranca();
			enviaremail = new EnviarEmail();
			ImgLock.Source = ImageSource.FromFile("Lock.png");
		}

		/// <summary>
		/// Returning true consumes the hardware back button, so the popup only closes through its
		/// own buttons.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			return true;
		}

		#region Property Changed
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Notifies binding listeners by property name; nothing happens when no handler is
		/// attached.
		/// </summary>
		public void RaisePropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
		}
		#endregion

		#region Eventos dos objetos

		/// <summary>
		/// Caps input at 30 characters. Setting Text raises this handler again with exactly 30
		/// characters, which fails the check, so it does not loop. The empty catch swallows
		/// exceptions from this step, for example when the new text is null.
		/// </summary>
		private void TxEmail_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				if (e.NewTextValue.Length > 30)
					TxEmail.Text = TxEmail.Text.Remove(30);
			}
			catch
			{

			}
		}

		/// <summary>
		/// Closes the topmost popup, which is this page while it is shown.
		/// </summary>
		async void OnButtonSair(System.Object sender, System.EventArgs args)
		{
			await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
		}

		/// <summary>
		/// The button is disabled before the lookup starts because ConsultarResponsaveis is async
		/// void and returns at its first await. Leaving it enabled would allow repeated taps to
		/// start parallel lookups.
		/// </summary>
		void OnButtonProcessar(System.Object sender, System.EventArgs args)
		{
			BtnProcessar.IsEnabled = false;
			mostrar();
			ConsultarResponsaveis(TxEmail.Text);
		}

		#endregion

		#region Metodos Publicos

		public bool ValidarEmail(string email)
		{
			bool isValid = false;
			string expression = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0,9]{1,3})(\]?)$";
			try
			{
				Regex reg = new Regex(expression);
				if (!reg.IsMatch(email))
				{
					isValid = false;
				}
				else
				{
					isValid = true;
				}
			}
			catch (RegexMatchTimeoutException)
			{
				isValid = false;
			}
			return isValid;
		}
		#endregion

		#region Eventos dos Botoes

		// Botao para sair do PopUp
		private async void OnButtonCancelar(object sender, EventArgs args)
		{
			Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
		}
		#endregion

		/// <summary>
		/// Requests a token with login code 0 and the trimmed email, then stores its string form
		/// globally.
		/// </summary>
		private async Task ObtendoTokenPwd(int _int_cod_login, string _str_usuario)
		{
			token_seguranca = await dadostokenseguranca.GetTokenSegurancaAsync(_int_cod_login, _str_usuario);
			App.Token_Seguranca_Jwt = token_seguranca.ToString();
		}
		/// <summary>
		/// The steps run strictly in sequence: validation, connectivity check, token, the driver,
		/// guardian and administrator lookups, then the emails. Each early exit hides the indicator
		/// and re-enables the button before returning.
		/// </summary>
		async void ConsultarResponsaveis(string email)
		{
			try 
			{
				if (TxEmail.Text == null || !ValidarEmail(TxEmail.Text))
				{
					retirar();
					BtnProcessar.IsEnabled = true;
					await DisplayAlert("ATENÇÃO", "Email inválido.", "Continuar");
					TxEmail.Focus();
					return;
				}
			
				BtnProcessar.IsEnabled = false;
				InternetDisponivel internetAcesso = new InternetDisponivel();
				// Without connectivity, the flow stops before any token or lookup call is made.
				if (!await internetAcesso.ChecarInternetDisponivel())
				{
					retirar();
					await DisplayAlert("ATENÇÃO", "Aplicativo sem comunicação com servidor de dados. Tente novamente.", "Continuar");
					BtnProcessar.IsEnabled = true;
					return;
				}
				await ObtendoTokenPwd(0, TxEmail.Text.Trim());
				// A null result means the address is not registered in that role.
				condutor = await dadoscondutor.GetCondutorEmailAsync(email.Trim());
				if (condutor == null)
				{
					blnEmailexiste_Condutor = false;
				}
				else
				{
					blnEmailexiste_Condutor = true;
				}
				responsavel = await dadosresponsavel.GetResponsavelEmailAsync(email.Trim());
				if (responsavel == null)
				{
					blnEmailexiste_Responsavel = false;
				}
				else
				{
					blnEmailexiste_Responsavel = true;
				}

				administrador = await dadosadministrador.GetAdministradorEmailAsync(email.Trim());
				if (administrador == null)
				{
					blnEmailexiste_Administrador = false;
				}
				else
				{
					blnEmailexiste_Administrador = true;
				}

				// The flow stops here only when none of the three roles matched.
				if (blnEmailexiste_Responsavel == false && blnEmailexiste_Condutor == false && blnEmailexiste_Administrador == false)
				{
					retirar();

					await DisplayAlert("Atenção", "E-mail informado não existe em nosso banco de dados. Verifique a digitação.", "Continuar");
					BtnProcessar.IsEnabled = true;
					return;
				}

				// One address can match several roles. A separate email and alert are sent for
				// each match, in the order guardian, driver, administrator.
				if (blnEmailexiste_Responsavel == true)
				{
					// Guardian credentials come from a second lookup keyed by the guardian's ID,
					// not from the guardian record itself.
					usuario = await dadosusuario.GetUsuarioResponsavelAsync(responsavel.ID_RESPONSAVEL);
					await MandarEmail(responsavel.TX_RESPONSAVEL, responsavel.E_MAIL_RESPONSAVEL, usuario.TX_USUARIO, usuario.NR_SENHA);
				}

				if (blnEmailexiste_Condutor == true)
				{
					// Driver credentials likewise come from the access record found by the
					// driver's ID.
					motoristaacesso = await dadosmotoristaacesso.GetMotoristaIdCondutorAsync(condutor.ID_CONDUTOR);
					await MandarEmail(condutor.TX_CONDUTOR, condutor.EMAIL_CONDUTOR, motoristaacesso.TX_MOTORISTA_ACESSO, motoristaacesso.NR_MOTORISTA_SENHA);
				}
				if (blnEmailexiste_Administrador == true)
				{
					await MandarEmail(administrador.NOME_ADMINISTRADOR, administrador.EMAIL_ADMINISTRADOR, administrador.TX_USUARIO_ADMINISTRADOR, administrador.NR_SENHA_ADMINISTRADOR);
				}
			}
			catch
			{
				retirar();
				BtnProcessar.IsEnabled = true;
				await DisplayAlert("ATENÇÃO", "Não foi possível recuperar a senha. Tente novamente.", "Continuar");
			}
		}

		/// <summary>
		/// Builds a plain-text body with the name, user and password, then reports the send result
		/// in an alert. The indicator is hidden after every call, so when several roles match it
		/// disappears after the first email while the later ones are still being sent.
		/// </summary>
		public async Task MandarEmail(string _nome, string _email, string _usuario, int _senha)
		{
			string strCorpoEmail = string.Empty;
			try
			{
				strCorpoEmail = "eVelnoZa recuperação de senha\n";
				strCorpoEmail += "Prazado(a) " + _nome + " ,segue a credencial para acesso ao aplicativo mobile eVelnoZa. \n" +
								  "Usuário: " + _usuario + "\n" +
								  "Senha: " + Convert.ToString(_senha)
								  + "\n\nPor favor, não responda este e-mail.";

				if (await enviaremail.EnviandoEmail(_email, strCorpoEmail))
				{
					await DisplayAlert("Atenção", "Usuário e senha enviados para:\n " + _email, "Continuar");
				}
				else
				{
					await DisplayAlert("Falha", "Falha ao enviar e-mail para :\n " + _email, "Continuar");
				}
				retirar();
			}
			catch
			{
				retirar();
				await DisplayAlert("ATENÇÃO", "E-mail de recuperação de senha não enviado. Tente novamente.", "Continuar");
			}
			// Runs after both success and failure, leaving the button enabled once each send
			// finishes.
			BtnProcessar.IsEnabled = true;
		}

		/// <summary>
		/// Shows the busy state through IsLoading; retirar below hides it.
		/// </summary>
		public void mostrar()
		{
			IsLoading = true;
		}

		public void retirar()
		{
			IsLoading = false;
		}

		/// <summary>
		/// The setter raises PropertyChanged on every assignment, even when the value does not
		/// change.
		/// </summary>
		public bool IsLoading
		{
			get
			{
				return isLoading;
			}
			set
			{
				isLoading = value;
				RaisePropertyChanged("IsLoading");
			}
		}
		
		#line default
		/// <summary>
		/// Loads the page's XAML and resolves each named element by name; until it runs, those
		/// fields are null.
		/// </summary>
		private void InitializeComponent() => __InitComponentRuntime();
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private void __InitComponentRuntime() {
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::VelnoZa.ViewModels.ObterSenha));
			actInd = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ActivityIndicator>(this, "actInd");
			frapop = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "frapop");
			ImgLock = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "ImgLock");
			TxEmail = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "TxEmail");
			BtnSair = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "BtnSair");
			BtnProcessar = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "BtnProcessar");
		}
	}
}
