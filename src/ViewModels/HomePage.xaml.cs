/*
 * Builds the about and contact page: it shows the logo and a version line read from the version
 * model, fills a list with four fixed entries, and turns a tapped entry into an email, a browser
 * launch or a phone call, chosen by the entry's id. The constructor and OnAppearing switch off
 * three flags held on App. The back button is swallowed. After every handled tap the list
 * selection is reset, so the same row can be tapped again.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Plugin.Messaging;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Version helper kept as a field but only read in the constructor.
        /// </summary>
        VelnoZa.Models.VersionInfo.AppVersion versaoinfo;
        public HomePage()
        {
            VelnoZa.Models.VersionInfo _app_version;

            InitializeComponent();

            // Switches off two application-wide flags as soon as this page is built, so any code
            // that reads them from App sees them off from here on.
            App.AtivaTread = false;
            App.BlnConsultarRestricao = false;

            minhaImagem.Source = ImageSource.FromFile("LogoMarca.jpg");

            versaoinfo = new VelnoZa.Models.VersionInfo.AppVersion();
            _app_version = versaoinfo.GetVersionAndBuildNumber();
            string nversion = _app_version.VersionNumber;
            string nbuild = _app_version.BuildNumber;

            // For version "1.2" and build "7" the label reads "Versão : 1.2     Identificação :
            // 7".
            lblversao.Text = "Versão : " + nversion + "     Identificação : " + nbuild; 
            CarregarInformacao();
        }

        private void CarregarInformacao()
        {
            // The id of each entry picks the action in listAbout_ItemSelected. Endereco is read
            // only for ids 2 and 3. Entries 1 and 4 hold the literal text "null", not a null
            // reference, and it is never used.
            List<VelnoZa.Models.LegendaMapa> registros = new List<VelnoZa.Models.LegendaMapa>()
            {
                new VelnoZa.Models.LegendaMapa() { Nome = "Contato", Endereco = "null", ImagemCaminho = "EmailIco.png", Cor = "Black", id = 1 },
                new VelnoZa.Models.LegendaMapa() { Nome = "Site", Endereco = "http://www.transporte.example", ImagemCaminho = "www.png", Cor = "Blue", id = 2 },
                new VelnoZa.Models.LegendaMapa() { Nome = "Política Privacidade", Endereco = "http://www.transporte.example/privacidade/SitePrivacidade.html", ImagemCaminho = "Privacidade.png", Cor = "Blue", id = 3 },
                new VelnoZa.Models.LegendaMapa() { Nome = "+55 11-5555-01234", Endereco = "null", ImagemCaminho = "Telefone.png", Cor = "Black", id = 4 }
            };

            listAbout.ItemsSource = registros;            
        }

        void listAbout_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var selectedItem = e.SelectedItem as VelnoZa.Models.LegendaMapa;
            
            // The cast gives null when the selection is cleared or holds anything that is not a
            // LegendaMapa, so no action runs.
            if (selectedItem != null)
            {
                string strendereco = selectedItem.Endereco;

                // The ids are tested in separate ifs. Each id appears once in the list, so at most
                // one branch runs per tap.
                if (selectedItem.id == 1) // Contato
                {
                    EnviarEmail();
                }

                if (selectedItem.id == 2 || selectedItem.id == 3) // Site ou politica de privacidade
                {
                    AbreSite(strendereco);
                }

                if (selectedItem.id == 4)
                {
                    AbreLigacao();
                }

                // A ListView raises ItemSelected only when the selection changes, so without this
                // reset a second tap on the same row would do nothing.
                LimparItemLista();
            }
        }

        void LimparItemLista()
        {
            listAbout.SelectedItem = -1;
        }

        /// <summary>
        /// Returning true tells Xamarin.Forms that the back press was handled, so the page stays on
        /// screen.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            //Prevents Back Button action
            return true;
        }

        protected override void OnAppearing()
        {
            // Runs every time the page is shown, so GPS monitoring is switched off on each return
            // to this page.
            App.BlnAtivaMonitoramentoGps = false;
            
        }

        void AbreSite(string _site)
        {
            // Only exceptions raised synchronously reach the catch, because the OpenAsync task is
            // not awaited.
            try
            {
            var uri = Android.Net.Uri.Parse(_site);
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, uri);
            Android.Widget.Toast.MakeText(Android.App.Application.Context, "Acessando Site", Android.Widget.ToastLength.Long).Show();
            // External launch mode hands the address to the device's default browser instead of an
            // in-app view.
            Browser.OpenAsync(_site, BrowserLaunchMode.External);
            
            }
            catch
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "Não foi possível acessar o site.", Android.Widget.ToastLength.Long).Show();
            }
        }

        void AbreLigacao()
        {
            try
            {
                var phoneDialer = Plugin.Messaging.CrossMessaging.Current.PhoneDialer;
                // When the device reports it cannot place calls, the user gets an alert and no
                // dialer opens.
                if (phoneDialer.CanMakePhoneCall)
                {
                    Android.Widget.Toast.MakeText(Android.App.Application.Context, "App Ligação", Android.Widget.ToastLength.Long).Show();
                    phoneDialer.MakePhoneCall("+5511555501234");                    
                }
                else
                {
                    this.DisplayAlert("Desculpe", "Não é possivel realizar a ligação", "Continuar");
                }
            }
            catch 
            {
                // Any exception here is reported as missing permission, with steps for granting
                // phone access in the Android app settings.
                this.DisplayAlert("Sem Permissão", "Pressione o icone do app no ANDROID, selecone infomações do app, permissões, telefone e PERMITIIR.", "Continuar");
            }
        }

        void EnviarEmail()
        {
            var emailMessenger = Plugin.Messaging.CrossMessaging.Current.EmailMessenger;

            string to = "Contato eVelnoZa";
            string body = string.Empty;

            if (emailMessenger.CanSendEmail)
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "App E-mail", Android.Widget.ToastLength.Long).Show();
                // In Plugin.Messaging the arguments are recipient, subject and message, so the
                // text in to becomes the subject and the body starts empty.
                emailMessenger.SendEmail("contato@transporte.example", to, body);
            }
            else
            {
                this.DisplayAlert("Atenção", "Não foi possível abrir E-mail", "Retornar");
            }
        }
    }
}
