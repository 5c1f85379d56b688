/*
 * Holds app-wide state as static fields that any page or service can read and change, and starts
 * the UI on the login page. The constructor resets part of that state to known values before
 * creating Login. OnStart runs after construction when the app launches; it switches several flags
 * on and registers for push notifications, keeping the device token in strToken. OnSleep and
 * OnResume only defer to the base class.
 */
using VelnoZa.Models;
using VelnoZa.Service;
using VelnoZa.ViewModels;
using PushNotification.Plugin;
using PushNotification.Plugin.Abstractions;
using System.Globalization;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;
using WebApiAplication.Models;

namespace VelnoZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application   
    {                             
        /// <summary>
        /// Guarda valor global do ID_STATUS_ROTA_RM_HIST
        /// </summary>
        public static int intStatusRota;
        public static bool AtivaTread = true;
        public static bool bLnMostraPush= true;
        public static bool blnTemOuNaoInternet;        
        public static bool blnThredRodando = false;
        public static bool BlnConsultarRestricao=false;
        public static bool AtivarProximoAluno=true;

        public static bool BlnAtivaMonitoramentoGps=false;
        public static string appProximoNome = string.Empty;

        public static bool appblnMudouRestricao;
               
        public static string aux_usuario=string.Empty;
        public static string aux_senha= string.Empty;
        public static bool aux_chamada_login_ativa = false;
        public static bool aux_frm_login_ativo = true;

        /// <summary>
        /// The setter is internal, so only code in this assembly can record the screen size.
        /// </summary>
        public static double ScreenWidth { get; internal set; }
        public static double ScreenHeight { get; internal set; }

        public static bool blnMovimentaVeiculo;

        public static string strToken;
        public static string strMensagemPush;
        public static string appEnderecoCep = string.Empty;
        public static int appSequenciaRotaProcessada = 0;

        public static string Token_Seguranca_Jwt;

        public App   ()
        {                        
            InitializeComponent();
            // Only the UI culture of the current thread is set to pt-BR; CurrentCulture, which
            // drives date and number formatting and parsing, is left as it is.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-BR");
            appblnMudouRestricao = false;
            App.AtivaTread = true;
            App.intStatusRota = 0;
            App.Token_Seguranca_Jwt = null ;
            App.bLnMostraPush = true;
            App.appEnderecoCep = string.Empty;
            App.appSequenciaRotaProcessada = 0;
            strMensagemPush= string.Empty;

            MainPage = new Login();              

        }
      
        protected override void OnSleep()
        {
            base.OnSleep();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnStart()
        {
            base.OnStart();            
            App.AtivaTread = true;       
            App.AtivarProximoAluno = true;
            BlnAtivaMonitoramentoGps = true; 
            App.BlnConsultarRestricao = true;
            App.appblnMudouRestricao = false;            
            
            // strToken takes whatever Token holds right after Register returns; nothing in this
            // file refreshes it later.
            CrossPushNotification.Current.Register();
            strToken = CrossPushNotification.Current.Token;

        }      

    }
}
