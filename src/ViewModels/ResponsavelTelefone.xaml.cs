/*
 * A popup page that loads the entries linking responsible persons to transported persons for one
 * administrator id and shows them in a list. Tapping an entry dials that person's mobile number
 * through the messaging plugin's phone dialer. The constructor starts the load without awaiting
 * it, so the list fills in later. Every handler swallows its own exceptions, so failures leave the
 * page unchanged or show an alert.
 */
using VelnoZa.Models;
using VelnoZa.Service;
using Plugin.Messaging;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.WindowsSpecific;
using Xamarin.Forms.Xaml;



namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResponsavelTelefone : PopupPage
    {
        DadosResponsavelNomeTransportadoNome dadosresponsavelnometransportadonome;
        List<ResponsavelNomeTransportadoNome> responsavelnometransportadonome;
        public ResponsavelTelefone(long _lngaddministrador)
        {
            InitializeComponent();
            ImageTel.Source = ImageSource.FromFile("Telefone.png");
            

            dadosresponsavelnometransportadonome = new DadosResponsavelNomeTransportadoNome();
            // The returned task is discarded, so the constructor finishes before the data arrives;
            // any error is caught inside the method.
            ApresentarAdmAlunosTel(_lngaddministrador);
        }
        private async Task ApresentarAdmAlunosTel(long _id_administrador)
        {
            try
            {
                // If the service call throws, ItemsSource is never set and the list stays empty.
                responsavelnometransportadonome = await dadosresponsavelnometransportadonome.GetResponsavelTransportadoAdministrador(_id_administrador);
                lvResponsaveis.ItemsSource = responsavelnometransportadonome;                
            }
            catch
            {

            }
        }
        private async void OnButtonSair(object sender, EventArgs args)
        {
            try
            {
                await PopupNavigation.PopAsync();
            }
            catch
            {

            }
        }
        private void listTel_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var _responsavelativo = e.SelectedItem as ResponsavelNomeTransportadoNome;
                if (_responsavelativo != null)
                {
                    var _telefone = _responsavelativo.TELEFONE_CELULAR_RESPONSAVEL;

                    // A null or empty number is skipped and nothing is dialed.
                    if (!string.IsNullOrEmpty(_telefone))
                    {
                        // Adds the country prefix to the stored number, so "11987654321" becomes
                        // "+5511987654321".
                        _telefone = "+55" + _telefone;
                        AbreLigacao(_telefone);
                    }

                    // Setting -1 fires ItemSelected again, but the `as` cast turns -1 into null,
                    // so that second call does nothing.
                    lvResponsaveis.SelectedItem = -1;
                }
            }
            catch
            {

            }
        }
        private void AbreLigacao(string strTelefone)
        {
            try
            {
                var _phoneCallTask = CrossMessaging.Current.PhoneDialer;

                if (_phoneCallTask.CanMakePhoneCall)
                {
                    // Refers to Android types directly, so this line only works on an Android
                    // build.
                    global::Android.Widget.Toast.MakeText(global::Android.App.Application.Context, "App Ligação", global::Android.Widget.ToastLength.Long).Show();
                    _phoneCallTask.MakePhoneCall(strTelefone);
                }
                else
                {
                    // The alert is not awaited; the method returns while it is still showing.
                    DisplayAlert("Desculpe", "Não é possivel realizar a ligação", "Continuar");
                }
            }
            catch (Exception)
            {
                DisplayAlert("Desculpe", "ERRO ao efetuar a ligação: ", "Continuar");
            }
        }
    }
}
