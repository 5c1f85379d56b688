/*
 * Tabbed page that, when created, clears two app-wide flags and opens a web page in the device's
 * external browser without awaiting it.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelnoZa.ViewModels {
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Privacidade : TabbedPage {
        
        public Privacidade() {
            InitializeComponent();
            App.BlnConsultarRestricao = false;
            App.AtivaTread = false;
            Browser.OpenAsync("http://docs.example/manual/SiteManualProprietario.html", BrowserLaunchMode.External);
        }
    }
}
