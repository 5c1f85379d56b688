/*
 * Shows the details of one Conta through data binding, with the hardware back button turned off.
 */
using VelnoZa.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContaDetalhesPage : ContentPage
    {
        public ContaDetalhesPage(Conta conta)
        {
            InitializeComponent();
            // XAML bindings on this page resolve against this Conta instance.
            BindingContext = conta;
        }
        protected override bool OnBackButtonPressed()
        {
            // Return true to disable hardware back button functionality
            return true;
        }
    }
}
