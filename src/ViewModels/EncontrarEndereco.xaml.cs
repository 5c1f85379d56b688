/*
 * A modal page for finding an address, either from a typed CEP or from a chosen state, city,
 * street and number; the chosen address goes into App.appEnderecoCep and the page closes.
 * Construction starts loading the state picker through DadosCep, and picking a state loads that
 * state's cities and enables the city picker. The search button validates the inputs, checks for
 * internet and queries addresses: one match closes the page at once, and several are listed so the
 * user can pick one. Focusing any input hides and clears the result list, so stale matches never
 * stay on screen.
 */
using VelnoZa.Models;
using VelnoZa.Repositorio;
using VelnoZa.Service;
using VelnoZa.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EncontrarEndereco : ContentPage
    {
        string _latitude = string.Empty;
        string _longitude = string.Empty;

        bool blnOrigem = false;

        /// <summary>
        /// Result of the direct CEP lookup in entCep_OnTextChanged; its localidade being null is
        /// read as a CEP that does not exist.
        /// </summary>
        CEP lstcep;
        List<UF>           listauff;
        List<Cidade> listacidade;

        DadosCep     dadoscep;
        InternetDisponivel internetAcesso;
        /// <summary>
        /// Filled by EncontrarCep and read by BtnPesquisar_Clicked only after EncontrarCep returns
        /// true; it stays null until the first search.
        /// </summary>
        List<CEP> listacep;

        public EncontrarEndereco()
        {
            InitializeComponent();

            dadoscep = new DadosCep();
            internetAcesso = new InternetDisponivel();
            ImgCep.Source = ImageSource.FromFile("ImgCep_ico.png");
            
            FraEnderecos.IsVisible = false;
            lblLogradouro.IsVisible = false;

            // CargaUff is async void, so the constructor returns before the states arrive; if
            // loading fails the error is swallowed and the picker stays empty.
            CargaUff();
        } 

       /// <summary>
       /// Returning true consumes the hardware back button, so the page closes only through
       /// BtnRetornar or a completed address choice.
       /// </summary>
       protected override bool OnBackButtonPressed() => true;
        
        async void CargaUff()
        {
            try
            {
                listauff = await dadoscep.GetUF();

                entEstado.ItemsSource = listauff;
            }
            catch 
            {  }
        }

        /// <summary>
        /// Scans for a run of digits and hyphens, restarting the run at any other character and
        /// stopping once it reaches nine characters, then strips hyphens. For "Rua A, 01310-100 SP"
        /// the run "01310-100" hits nine characters and "01310100" is returned. With no
        /// nine-character run, the last run at the end of the text is returned, so "Rua 12" gives
        /// "12".
        /// </summary>
        string ObterCEPstringEndereco(string _endereco)
        {
            string vNumRet = string.Empty;
            string vtextonumero = string.Empty;

            int tam = 0;

            tam = _endereco.Length;

            try
            {
                for (var i = 0; i <= tam - 1; i++)
                {
                    var umdigito = _endereco.Substring(i, 1);

                    if ("0123456789-".Contains(umdigito))
                    {
                        vNumRet = vNumRet + umdigito;

                        if (vNumRet.Length == 9)
                            break;
                    }
                    else
                        vNumRet = string.Empty;
                }

                return vNumRet.Replace("-", string.Empty);
            }
            catch
            {
                return string.Empty;
            }
        }

        private void entEstado_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {

            }
            catch 
            {

            }
        }

        /// <summary>
        /// Besides hiding the results, this disables the city picker; it is enabled again only when
        /// a state selection loads its cities.
        /// </summary>
        private void entEstado_OnTextFocus(object sender, FocusEventArgs e)
        {
            try
            {
                lblLogradouro.IsVisible = false;
                FraEnderecos.IsVisible = false;
                LstEnderecos.ItemsSource = null;

                entCidade.IsEnabled = false;
          
            }
            catch 
            {

            }
        }

        private void entCidade_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
               

            }
            catch 
            {

            }
        }

        private void entCidade_OnTextFocus(object sender, FocusEventArgs e)
        {
            try
            {
                lblLogradouro.IsVisible = false;
                FraEnderecos.IsVisible = false;
                LstEnderecos.ItemsSource = null;
            }
            catch 
            {

            }
        }

        private void entRua_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {


            }
            catch 
            {

            }
        }

        private void entRua_OnTextFocus(object sender, FocusEventArgs e)
        {
            try
            {
                lblLogradouro.IsVisible = false;
                FraEnderecos.IsVisible = false;
                LstEnderecos.ItemsSource = null;
            }
            catch 
            {

            }
        }

        private void entNumero_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {


            }
            catch 
            {

            }
        }

        private void entNumero_OnTextFocus(object sender, FocusEventArgs e)
        {
            try
            {
                lblLogradouro.IsVisible = false;
                FraEnderecos.IsVisible = false;
                LstEnderecos.ItemsSource = null;
            }
            catch 
            {

            }
        }
        private async void BtnRetornar_Clicked(object sender, EventArgs args)
        {
           
             await Navigation.PopModalAsync();
        }

        /// <summary>
        /// CriticarDaados returns true when something is invalid, after it has shown the messages,
        /// so the search runs only on false.
        /// </summary>
        private async void BtnPesquisar_Clicked(object sender, EventArgs args)
        {
            try
            {
                if (await CriticarDaados() == false)
                {
                    if (await internetAcesso.ChecarInternetDisponivel())
                    {
                        // EncontrarCep returns false both for zero matches and for any exception,
                        // so both cases show the same "not found" alert.
                        var enderecoencontrado = await EncontrarCep();

                        if (enderecoencontrado)
                        {
                            if (listacep.Count > 0)
                            {
                                if (listacep.Count == 1)
                                {
                                    // No space is added after the comma. Street "Rua X" and number
                                    // "10" give "Rua X,10", followed by enderecosemrua exactly as
                                    // returned.
                                    App.appEnderecoCep = listacep[0].logradouro + "," + entNumero.Text + listacep[0].enderecosemrua;

                                    await Navigation.PopModalAsync();
                                }
                                else
                                {
                                    // With several matches the user chooses in the list, and
                                    // LstEnderecos_ItemSelected builds the address string the same
                                    // way as the single-match case.
                                    LstEnderecos.ItemsSource = listacep;
                                    lblLogradouro.IsVisible = true;
                                    FraEnderecos.IsVisible = true;
                                }
                            }
                        }
                        else
                            await DisplayAlert("Atenção", "CEP NÃO ENCONTRADO. Verifique os dados informados.", "Continuar");

                    }
                    else
                        await DisplayAlert("Atenção", "Internet indisponível.", "Continuar");
                } 
            }
            catch 
            {
              await  DisplayAlert("Atenção", "Erro ao pesquisar CEP.", "Continuar");
            }
        }

        private async void LstEnderecos_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // The as cast yields null for a cleared selection or another item type, and then
                // the handler does nothing.
                var endereco = e.SelectedItem as CEP;

                if (endereco != null)
                {
                    App.appEnderecoCep = endereco.logradouro + "," + entNumero.Text + endereco.enderecosemrua;
                    
                    await Navigation.PopModalAsync();
                }
                   
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Erro ao abrir formulário. Por favor, tente novamente.", "OK");
             }

        }

        /// <summary>
        /// Collects every missing field into one message so the user sees all problems in a single
        /// alert. The return value means "has errors", and an exception also returns true, so the
        /// search cannot go ahead after a failed check.
        /// </summary>
        async Task<bool> CriticarDaados()
        {
            try
            {
                var _textoapresentar = string.Empty;

                if (entEstado.SelectedIndex == -1)
                    _textoapresentar += "UF não informada \n";

                if (entCidade.SelectedIndex == -1)
                    _textoapresentar += "Cidade não informada \n";

                if (entRua.Text == string.Empty || entRua.Text == null)
                    _textoapresentar += "Logradouro não informado \n";

                if (entNumero.Text == string.Empty || entNumero.Text == null)
                    _textoapresentar += "Número não informado\n";

                if (_textoapresentar != string.Empty)
                {
                    await DisplayAlert("Validação", _textoapresentar, "Continuar");
                    return true;
                }
                else
                    return false;
            }           
            catch 
            {
                await DisplayAlert("Validação", "Erro ao validar dados informados.", "Continuar");

                return true;
            }
        }

        /// <summary>
        /// Relies on CriticarDaados having ensured both pickers have a selection. A null item would
        /// throw here, which the catch turns into false.
        /// </summary>
        async Task<bool> EncontrarCep()
        {
            try
            {
                UF estadosigla = entEstado.SelectedItem as UF;
                Cidade cidadenome = entCidade.SelectedItem as Cidade;

                // The street text is passed as typed; the number is not part of the query and is
                // only added to the result string afterwards.
                listacep = await dadoscep.GetEndereco(estadosigla.sigla, cidadenome.nome, entRua.Text);

                if (listacep.Count == 0)
                    return false;
                else
                    return true;
            }
            catch
            {
                return false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invokes the event only when it has subscribers, and any exception thrown by a handler is
        /// swallowed.
        /// </summary>
        public void RaisePropertyChanged(string name)
        {
            try
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
            catch
            { }
        }

        private async void entEstado_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
            // SelectedIndex is -1 when the selection is cleared, and that case loads nothing.
            if (entEstado.SelectedIndex >= 0)
            {
                UF siglauf = entEstado.SelectedItem as UF;

                // Long state names get a smaller font. "Rio Grande do Sul" has 17 characters, so
                // it is shown at 17, while "Bahia" is shown at 20.
                if (siglauf.nome.Length > 14)
                    entEstado.FontSize = 17;
                else
                    entEstado.FontSize = 20;

                listacidade = await dadoscep.GetCdade(siglauf.sigla);

                entCidade.ItemsSource = listacidade;

                // Enabled only after the city list is in place, so a city cannot be chosen from
                // the previous state's list.
                entCidade.IsEnabled = true;

            }
            }
            catch
            {
                await DisplayAlert("Atenção", "Erro ao carregar cidades.", "Continuar");
            }
        }

        private async void entCep_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The lookup fires only when the text is exactly 8 characters long, such as when
                // the eighth digit is typed; longer or shorter text is ignored.
                if (e.NewTextValue.Length == 8)
                {
                    lstcep = await dadoscep.GetCEP(entCep.Text);

                    if (lstcep.localidade == null)
                    {
                        await DisplayAlert("Atenção", "CEP INEXISTENTE.", "Continuar");
                        // Clearing the field raises this handler again with length 0, which does
                        // no lookup, and focus returns so the CEP can be retyped.
                        entCep.Text = string.Empty;
                        entCep.Focus();
                    }
                    else
                    {
                        // Same address format as the search results, so the number typed in
                        // entNumero must already be filled in; entCep_OnFocus asks for it.
                        App.appEnderecoCep = lstcep.logradouro + "," + entNumero.Text + lstcep.enderecosemrua;

                        await Navigation.PopModalAsync();
                    }
                }
            }
            catch 
            {
               
            }
        }

        /// <summary>
        /// Besides hiding the results, this warns when the number is empty and moves focus to the
        /// number field. A CEP lookup closes the page as soon as it succeeds, so the number has to
        /// be filled in first.
        /// </summary>
        private async void entCep_OnFocus(object sender, FocusEventArgs e)
        {
            try
            {
                lblLogradouro.IsVisible = false;
                FraEnderecos.IsVisible = false;
                LstEnderecos.ItemsSource = null;

                if (entNumero.Text == null || entNumero.Text == string.Empty)
                {
                    await DisplayAlert("Atenção", "Para pesquisar diretamente pelo CEP o número deve ser preenchido.", "Continuar");
                    entNumero.Focus();
                }
            }
            catch 
            {

            }

        }
        private void entCidade_SelectedIndexChanged(object sender, EventArgs e)
        {
      
        }

        protected override void OnAppearing()
        {
        }

        
    }
}
