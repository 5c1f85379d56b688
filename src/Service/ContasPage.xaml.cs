/*
 * Lists accounts from ContaService, loaded once in the constructor, and opens a details page for
 * the tapped one.
 */
using VelnoZa.Models;
using VelnoZa.ViewModels;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelnoZa.Service
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContasPage : ContentPage
    {
        ObservableCollection<Conta> _contas;

        public ContasPage()
        {
            InitializeComponent();

            _contas = ContaService.GetContas();

            lvContas.ItemsSource = _contas;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back button, so it cannot leave this page.
            return true;
        }

        async void Lvcontas_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection after navigation re-raises this handler with null, which
            // stops here, and lets the same item be tapped again.
            if (e.SelectedItem == null)
                return;

            Conta conta = e.SelectedItem as Conta;

            // Navegar para a página de detalhes
            await Navigation.PushAsync(new ContaDetalhesPage(conta));

            // Desselecionar
            lvContas.SelectedItem = null;
        }
    }
}
