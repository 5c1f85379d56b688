/*
 * Lets a responsible user register, edit and delete institutions on a tabbed page. The first tab
 * is the entry form, the second lists the user's institutions loaded through DadosInstituicao, and
 * a map tab is added after the address is confirmed. Saving needs a confirmed address:
 * confirmation geocodes the typed text, stores latitude and longitude and sets a verified flag,
 * while any change to the address text clears all three. Picking a list row fills the form in edit
 * mode, and saving stays enabled only when the row's administrator matches the user who opened the
 * page. An address can also arrive through App.appEnderecoCep, which is copied in whenever the
 * page reappears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelnoZa.Models;
using VelnoZa.Service;
using Xamarin.Forms.GoogleMaps;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Instituicao : TabbedPage
    {
        DadosInstituicao dadosinstituicao;
        DadosCep dadoscep;
        Geocoder geoCoder;
        string texto_erro;
        /// <summary>
        /// False means saving inserts a new record, true means it updates. It is set by a list
        /// selection and cleared by LimparDados.
        /// </summary>
        bool blnAlterar = false;
        List<InstituicaoCL> instituicao;
        /// <summary>
        /// Coordinates are kept as the geocoder's numbers turned into text and are sent unchanged
        /// with the saved record.
        /// </summary>
        string strLatitude = string.Empty;
        string strLongituide = string.Empty;
        /// <summary>
        /// Must be true for ValidarDadosDigitados to pass. It is set by confirmation and cleared by
        /// any change to the address text.
        /// </summary>
        bool blnEmderecoVerificado = false;
        CEP lstcep;
        List<UF> listauff;
        List<Cidade> listacidade;
        /// <summary>
        /// Zero for a new record, otherwise the id of the selected row, used by both update and
        /// delete.
        /// </summary>
        int intCodigoInstituicao;
        /// <summary>
        /// The user who opened the page. The _bd field holds the administrator of the selected row,
        /// and the two are compared to allow saving.
        /// </summary>
        int intCodigoResponsavel_acesso;
        int intCodigoResponsavel_bd;

        public Instituicao(int _codigoresponsavel)
        {
            try
            {

            InitializeComponent();

            // Cleared so that OnAppearing does not copy an address left over from an earlier visit
            // into the form.
            App.appEnderecoCep = string.Empty;
            intCodigoResponsavel_acesso = _codigoresponsavel;
            imgeEnderecoOri.Source = ImageSource.FromFile("ImgCep_tap.png");
            
            geoCoder = new Geocoder();       
            dadoscep = new DadosCep();

            LimparDados();

            dadosinstituicao = new DadosInstituicao();
            // ConsultarInstituicao is async void and is not awaited, so the constructor returns
            // before the list arrives.
            ConsultarInstituicao();
            }
            catch
            {}
        }

        async void OnTapEncontreOrig(object sender, EventArgs e)
        {
            // Opens the address finder modally. When it closes, OnAppearing runs again and picks
            // up any address it left in App.appEnderecoCep.
            await Navigation.PushModalAsync(new EncontrarEndereco());
        }

        void txEscola_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Pasting 35 characters keeps the first 30. Setting Text fires this handler again
                // with 30 characters, which passes. A null NewTextValue throws and is swallowed.
                if (e.NewTextValue.Length > 30)
                {
                    txEscola.Text = txEscola.Text.Remove(30);
                }
            }
            catch
            {
            }
        }

        void txEndereco_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on programmatic changes too, such as list selection, LimparDados and
            // OnAppearing, so any new address text must be confirmed again before saving.
            strLatitude = string.Empty;
            strLongituide = string.Empty;
            blnEmderecoVerificado = false;
            
            try
            {
                if (e.NewTextValue.Length > 120)
                {
                    txEndereco.Text = txEndereco.Text.Remove(120);
                }
            }
            catch
            {}
        }

        async void BtnGravarEscola_Clicked(System.Object sender, System.EventArgs e)
        {    
            // Disabled while the request runs to block repeated submissions, and re-enabled on
            // every exit path below.
            BtnGravaEscola.IsEnabled = false;  
            
            if (!ValidarDadosDigitados())
            {
                await DisplayAlert("Atenção", texto_erro, "Continuar");
                BtnGravaEscola.IsEnabled = true;
                return;
            }

            // On insert ID_INSTITUICAO is 0, because LimparDados reset it.
            InstituicaoCL novaInstituicao = new InstituicaoCL()
            {
                ID_INSTITUICAO = intCodigoInstituicao,
                TX_DESCRICAO = txEscola.Text.Trim(),
                TX_ENDERECO = txEndereco.Text.Trim(),
                LATITUDE_ENDERECO = strLatitude,
                LONGITUDE_ENDERECO = strLongituide,
                ID_USUARIO_ADMINISTRADOR = intCodigoResponsavel_acesso
                
            };
            
             try
             {
                 if (!blnAlterar)
                 {
                     await dadosinstituicao.AddInstituicaoAsync(novaInstituicao);
                 }
                 else
                 {
                     await dadosinstituicao.UpdateInstituicaoAsync(novaInstituicao);
                 }

                 // Clearing the form also clears the coordinates, through the address text
                 // handler, and returns the form to insert mode.
                 LimparDados();
                 await DisplayAlert("Instituição", "Dados gravados.", "Continuar");
                 ConsultarInstituicao();
                 BtnGravaEscola.IsEnabled = true;
                 blnEmderecoVerificado = false;
             }
             catch (Exception)
             {
                 // Any failure of the service call is reported to the user as lost connection.
                 await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "OK");
                 BtnGravaEscola.IsEnabled = true;
                 blnEmderecoVerificado = false;
             }
        }

        async void BtnExcluirEscola_Clicked(object sender, EventArgs e)
        {
            bool resp = await DisplayAlert("Atenção", "Confirma a exclusão da instituição? ", "Sim", "Não");
            
            if (resp)
            {
                try
                {
                    // Only the id is sent. With no row selected it is 0.
                    InstituicaoCL apagarIntituicao = new InstituicaoCL() { ID_INSTITUICAO = intCodigoInstituicao };
                    await dadosinstituicao.DeletarInstituicaoAsync(apagarIntituicao);
                    LimparDados();
                    ConsultarInstituicao();
                    await DisplayAlert("Rota", "Dados excluídos.", "Continuar");
                }
                catch
                {
                    await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
                }
            }
        }

        async void BtnConfirmarEscola_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Set before validation so that the verified check passes. Here only a missing
                // name or address can stop the map from opening.
                blnEmderecoVerificado = true;

                if (!ValidarDadosDigitados())
                {
                    await DisplayAlert("OBRIGATÓRIO", texto_erro, "Continuar");
                    BtnGravaEscola.IsEnabled = true;
                    return;
                }
                
                // Three tabs means an earlier map tab exists. It is removed so that at most one
                // map tab is present after the new one is added.
                if (Children.Count == 3)
                {
                    Children.RemoveAt(Children.Count() - 1);
                }

                MapaInstituicao();
            }
            catch
            {}
        }

        void LstListaEscola_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var selectedItem = e.SelectedItem as InstituicaoCL;

                intCodigoInstituicao = selectedItem.ID_INSTITUICAO;
                txEscola.Text = selectedItem.TX_DESCRICAO;
                // When the text differs, this assignment fires txEndereco_OnTextChanged, which
                // wipes the coordinates. The next two lines restore them, but the verified flag
                // stays false, so saving an edit still needs a confirmation.
                txEndereco.Text = selectedItem.TX_ENDERECO;
                strLatitude = selectedItem.LATITUDE_ENDERECO;
                strLongituide = selectedItem.LONGITUDE_ENDERECO;
                intCodigoResponsavel_bd = selectedItem.ID_USUARIO_ADMINISTRADOR;

                CurrentPage = Children[0];
                blnAlterar = true;

                // Saving is enabled only for the user recorded as the institution's administrator.
                // Other users can view the row but not save it.
                if (intCodigoResponsavel_bd != intCodigoResponsavel_acesso)
                {
                    BtnGravaEscola.IsEnabled = false;
                }
                else
                {
                    BtnGravaEscola.IsEnabled = true;
                }
            }
            catch
            {}
        }

        private bool ValidarDadosDigitados()
        {
            bool blnErro = false;
            // Messages accumulate: with both fields empty and no confirmation, all three messages
            // are shown together in one alert.
            texto_erro = "";

            try
            {
                if (String.IsNullOrEmpty(txEscola.Text))
                {
                    texto_erro += "Informe o nome da instituição \n";
                    blnErro = true;
                }

                if (String.IsNullOrEmpty(txEndereco.Text))
                {
                    texto_erro += "Informe o endereço \n";
                    blnErro = true;
                }

                if (!blnEmderecoVerificado)
                {
                    texto_erro += "Antes de gravar, clique no botão CONFIRMAR ENDEREÇO e certifique-se que a escola está corretamente apontada no mapa.";
                    blnErro = true;
                }               

                if (blnErro == true)
                {
                    return false;
                }

                return true;
            }
            catch
            {
                texto_erro = "Erro ao verificar dados informados. Por favor, ajuste e tente novamente.";
                return false;
            }
        }

        private async void ConsultarInstituicao()
        {
            try
            {
                instituicao = await dadosinstituicao.GetInstituicoesAsync(intCodigoResponsavel_acesso, true);

                // The list is shown sorted by description, while the field keeps the order
                // returned by the service.
                LstListaEscola.ItemsSource = instituicao.OrderBy(item => item.TX_DESCRICAO).ToList();

                if (instituicao.Count > 0)
                {
                    // When at least one institution exists, the page opens on the list tab instead
                    // of the empty form.
                    SelectedItem = Children[1];
                }
            }
            catch
            {
                await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
            }
        }

        private async void MapaInstituicao()
        {
            strLatitude = string.Empty;
            strLongituide = string.Empty;

            // Set optimistically before geocoding and reset to false in the catch when no map can
            // be shown.
            blnEmderecoVerificado = true;

            try
            {
                var address = txEndereco.Text;

                IEnumerable<Position> approximateLocations = await geoCoder.GetPositionsForAddressAsync(address);

                foreach (var position in approximateLocations)
                {
                    strLatitude = position.Latitude.ToString();
                    strLongituide = position.Longitude.ToString();
                }

                // The map tab receives the coordinates and the institution name, and it is
                // appended as the last child.
                Children.Add(new MapaVerificaEnderco(Convert.ToDouble(strLatitude), Convert.ToDouble(strLongituide), txEscola.Text, 0.0, 0.0, null, true));
                SelectedItem = Children[Children.Count() - 1];
            }
            catch
            {
                await DisplayAlert("Atenção", "Não foi possível localizar no mapa o endereço informado.\nClique no icone CEP, escolha estado, cidade, digite parte do logradouro e número. Clique em consultar e esolha o endereços na lista apresentada. \nEncontre rapidamente o endereço digitando número do imóvel e CEP.", "Continuar");
                blnEmderecoVerificado = false;
            }
            
            // Runs after both success and failure, so the confirm button is always usable again.
            BtnConfirmar.IsEnabled = true;
        }

        private void LimparDados()
        {
            try
            {
                intCodigoInstituicao = 0;
                txEscola.Text = "";
                txEndereco.Text = "";

                // Returns the form to insert mode. Clearing the address above also cleared the
                // coordinates and the verified flag.
                blnAlterar = false;
            }
            catch
            {
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                // After the address finder closes, its address replaces the typed one. The text
                // handler then clears verification, and focus moves to the confirm button.
                if (App.appEnderecoCep != string.Empty)
                {
                    txEndereco.Text = App.appEnderecoCep;
                    BtnConfirmar.Focus();
                }
            }
            catch
            { }
        }
    }
}
