/*
 * Runs a tabbed form for creating, editing and deleting a transported student: it loads students,
 * responsáveis, instituições, turnos and regiões from data-service classes into lists and pickers,
 * then saves the student row and its responsável links. Choosing a student fills the form and sets
 * blnAlterar, so saving updates instead of inserting; the responsável links are then deleted and
 * re-added from the itens code list. Saving requires the transport address to be geocoded and
 * shown on a map tab added as a fourth child page, which sets blnVerificouMapa. All handlers share
 * the page fields, and LimparDados resets them after a save or delete.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelnoZa.Models;
using VelnoZa.Service;
using Xamarin.Essentials;
using PushNotificationPlugin;
using Xamarin.Forms.GoogleMaps;
using Newtonsoft.Json;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResponsavelTransportado : TabbedPage
    {
        Geocoder geoCoder;
        /// <summary>
        /// Shared by TestarAmbiente and every Consultar method so the connection alert appears at
        /// most once per page instance; no shown code sets it back to false.
        /// </summary>
        bool bolMensApresentada = false;
        DadosTurno dadosturno;
        DadosInstituicao dadosintituicao;
        DadosTransportado dadostransportado;
        DadosResponsavel dadosresponsavel;
        DadosTransportadoResponsavel dadostransportadoresponsavel;
        DadosRegiao dadosregiao;
        /// <summary>
        /// Coordinates of the transport address; 0 in lat means no position is known, and the save
        /// handler treats it that way.
        /// </summary>
        double lat = 0;
        double lng = 0;
        /// <summary>
        /// Coordinates of the chosen institution, read from its stored latitude/longitude strings
        /// when the map is built.
        /// </summary>
        double lat_destino = 0;
        double lng_destino = 0;
        int intCodigoEmbarqueInstituicao = 0;
        string strNomeInstituicao = string.Empty;

        /// <summary>
        /// Filled by ValidarDadosDigitados with one line per missing field, and shown as the alert
        /// text when validation fails.
        /// </summary>
        string texto_erro;
        /// <summary>
        /// Id of the student being edited; 0 after LimparDados, and replaced by the id read back
        /// after an insert.
        /// </summary>
        int intCodigoTransportado;
        List<Turno> turno;
        List<Regiao> regiao;
        List<InstituicaoCL> instituicaocl;
        InstituicaoCL instituicao;
        List<Transportado> transportado;
        Transportado transportadonome;
        List<ResponsavelCL> responsavel;
        List<ResponsavelCL> responsavelPorCodigo;
        List<TransportadoResponsavel> transportadoresponsavel;
        /// <summary>
        /// Responsáveis shown as chosen for the current student; it is kept in step with itens,
        /// which holds the same ids as strings for the save loop.
        /// </summary>
        public ObservableCollection<ApresentarResponsavelTransportado> LstResponsavelEscolhido { get; }
        /// <summary>
        /// False means the next save inserts a new student, true means it updates
        /// intCodigoTransportado; set when a student is loaded from the list.
        /// </summary>
        bool blnAlterar = false;
        /// <summary>
        /// Set only after MapaResidencia has added the map tab, and cleared at the start of each
        /// lookup and after every save attempt, so each new record needs its own map check.
        /// </summary>
        bool blnVerificouMapa = false;
        bool blnAdministrador;
        int intCodigoResp;
        int intcodigoadministrador;
        /// <summary>
        /// String ids of the responsáveis to link on save; duplicate checks compare against these
        /// strings.
        /// </summary>
        List<string> itens;
        List<string> lstordemEmbarqueInstituicao;
        /// <summary>
        /// Records which address field opened the EncontrarEndereco modal, so OnAppearing knows
        /// where to write the returned address.
        /// </summary>
        bool blnOrigem;
        bool blnDestino;


        public ResponsavelTransportado(int _codigoresponsavel, int _intcodigoadministrador)
        {
            // The controls named below exist only after InitializeComponent, so it must run first.
            InitializeComponent();
            intCodigoResp = _codigoresponsavel;
            intcodigoadministrador = _intcodigoadministrador;

            imgeEnderecoOri.Source = ImageSource.FromFile("ImgCep_tap.png");
            imgeEnderecoTransp.Source = ImageSource.FromFile("ImgCep_tap.png");

            geoCoder = new Geocoder();

            dadosturno = new DadosTurno();
            dadosintituicao = new DadosInstituicao();
            dadostransportado = new DadosTransportado();
            dadosresponsavel = new DadosResponsavel();
            dadostransportadoresponsavel = new DadosTransportadoResponsavel();
            dadosregiao = new DadosRegiao();
            // These loaders are async void and are not awaited, so they run concurrently and may
            // finish after the constructor returns; each binds its own list when its data arrives.
            ConsultarTransportados(intcodigoadministrador);
            ConsultarResponsavel(intcodigoadministrador);
            ConsultarInstituicao(intcodigoadministrador);
            ConsultarRegioes();
            // Opens on the third tab; Children[0], [1] and [2] are the three tabs the XAML
            // declares, and a fourth map tab may be appended later.
            CurrentPage = Children[2];

            // Bound here, after the loaders were started; the loaders do not touch this
            // collection, so the order causes no conflict.
            LstResponsavelEscolhido = new ObservableCollection<ApresentarResponsavelTransportado>();
            LstEscolhido.ItemsSource = LstResponsavelEscolhido;
            itens = new List<string>();

            blnOrigem = false;
            blnDestino = false;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so this page cannot be left that
            // way.
            return true;
        }

        private void txtResidencia_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Pasting 130 characters leaves the first 120; setting Text raises this event
                // again with 120, which passes the check, so there is no loop. The catch covers a
                // null NewTextValue.
                if (e.NewTextValue.Length > 120)
                {
                    txtResidencia.Text = txtResidencia.Text.Remove(120);
                }
            }
            catch (Exception) { }
        }
        private void lstTurno_SelectedIndexChanged(object sender, EventArgs e)
        {
        }
        private void lstRegiao_SelectedIndexChanged(object sender, EventArgs e)
        {
        }
        private void lstDestino_SelectedIndexChanged(object sender, EventArgs e)
        {
        }
        private void OnOffSegundaIdaVolta(object sender, ToggledEventArgs e)
        {
            // Each weekday has three switches, ida+volta, only ida and only volta, that exclude
            // each other: switching one on turns the other two off. Switching off does nothing, so
            // all three may be off.
            Boolean n = e.Value;
            if (n == true)
            {
                // Turning these off raises their own Toggled handlers with false, which return
                // without changes, so there is no chain reaction.
                swSegundaIda.IsToggled = false;
                swSegundaVolta.IsToggled = false;
            }
        }
        private void OnOffTercaIdaVolta(object sender, ToggledEventArgs e)
        {
            Boolean n = e.Value;
            if (n == true)
            {
                swtTercaIda.IsToggled = false;
                swtTercaVolta.IsToggled = false;
            }
        }
        private void OnOffQuartaIdaVolta(object sender, ToggledEventArgs e)
        {
            Boolean n = e.Value;
            if (n == true)
            {
                swtQuartaIda.IsToggled = false;
                swtQuartaVolta.IsToggled = false;
            }
        }
        private void OnOffQuintaIdaVolta(object sender, ToggledEventArgs e)
        {
            Boolean n = e.Value;
            if (n == true)
            {
                swQuintaIda.IsToggled = false;
                swQuintaVolta.IsToggled = false;
            }
        }
        private void OnOffSextaIdaVolta(object sender, ToggledEventArgs e)
        {
            Boolean n = e.Value;
            if (n == true)
            {
                swtSextaIda.IsToggled = false;
                swtSextaVolta.IsToggled = false;
            }
        }
        private void OnOffSabadoIdaVolta(object sender, ToggledEventArgs e)
        {
            Boolean n = e.Value;
            if (n == true)
            {
                swtSabadoIda.IsToggled = false;
                swtSabadoVolta.IsToggled = false;
            }
        }
        /// <summary>
        /// Same three-way rule seen from the ida-only switch; every handler below repeats it for
        /// its day and direction.
        /// </summary>
        private void OnOffSegundaIda(object sender, ToggledEventArgs e)
        {
            Boolean n = e.Value;
            if (n == true)
            {
                swSegundaIdaVolta.IsToggled = false;
                swSegundaVolta.IsToggled = false;
            }
        }
        private void OnOffSegundaVolta(object sender, ToggledEventArgs e)
        {
            Boolean n = e.Value;
            if (n == true)
            {
                swSegundaIdaVolta.IsToggled = false;
                swSegundaIda.IsToggled = false;
            }
        }
        private void OnOffTercaIda(object sender, ToggledEventArgs e)
        {
            Boolean n = e.Value;
            if (n == true)
            {
                swtTercaIdaVolta.IsToggled = false;
                swtTercaVolta.IsToggled = false;
            }
        }
        private void OnOffTercaVolta(object sender, ToggledEventArgs e)
        {
            Boolean n = e.Value;
            if (n == true)
            {
                swtTercaIdaVolta.IsToggled = false;
                swtTercaIda.IsToggled = false;
            }
        }
        private void OnOffQuartaIda(object sender, ToggledEventArgs e)
        {
            Boolean n = e.Value;
            if (n == true)
            {
                swtQuartaIdaVolta.IsToggled = false;
                swtQuartaVolta.IsToggled = false;
            }
        }
        private void OnOffQuartaVolta(object sender, ToggledEventArgs e)
        {
            Boolean n = e.Value;
            if (n == true)
            {
                swtQuartaIdaVolta.IsToggled = false;
                swtQuartaIda.IsToggled = false;
            }
        }
        private void OnOffQuintaIda(object sender, ToggledEventArgs e)
        {
            Boolean n = e.Value;
            if (n == true)
            {
                swQuintaVolta.IsToggled = false;
                swQuintaIdaVolta.IsToggled = false;
            }
        }
        private void OnOffSextaIda(object sender, ToggledEventArgs e)
        {
            Boolean n = e.Value;
            if (n == true)
            {
                swtSextaIdaVolta.IsToggled = false;
                swtSextaVolta.IsToggled = false;
            }
        }
        private void OnOffSabadoIda(object sender, ToggledEventArgs e)
        {
            Boolean n = e.Value;
            if (n == true)
            {
                swtSabadoIdaVolta.IsToggled = false;
                swtSabadoVolta.IsToggled = false;
            }
        }
        private void OnOffQuintaVolta(object sender, ToggledEventArgs e)
        {
            Boolean n = e.Value;
            if (n == true)
            {
                swQuintaIdaVolta.IsToggled = false;
                swQuintaIda.IsToggled = false;
            }
        }
        private void OnOffSextaVolta(object sender, ToggledEventArgs e)
        {
            Boolean n = e.Value;
            if (n == true)
            {
                swtSextaIda.IsToggled = false;
                swtSextaIdaVolta.IsToggled = false;
            }
        }
        private void OnOffSabadoVolta(object sender, ToggledEventArgs e)
        {
            Boolean n = e.Value;
            if (n == true)
            {
                swtSabadoIdaVolta.IsToggled = false;
                swtSabadoIda.IsToggled = false;
            }
        }


        public async Task GerarListaResponsavelTransportado(int _id_transportado)
        {
            // Both lists are cleared before the fetch, so a failure leaves an empty or partly
            // filled selection rather than the previous student's responsáveis.
            LstResponsavelEscolhido.Clear();
            itens.Clear();
            try
            {
                //Obter dados dos transportados e responsaveis
                transportadoresponsavel = await dadostransportadoresponsavel.GetTransportadosResponsaveisIdTransportado(_id_transportado);

                // An empty link list simply leaves the student with no chosen responsáveis.
                if (transportadoresponsavel.Count > 0)
                {
                    itens.Clear();
                    foreach (TransportadoResponsavel dados in transportadoresponsavel)
                    {
                        // Fetches each responsável by id, one request per link, and uses only the
                        // first row of the result for the name.
                        responsavelPorCodigo = await dadosresponsavel.GetResponsavelIdAsync(dados.ID_RESPONSAVEL, intcodigoadministrador);
                        itens.Add(dados.ID_RESPONSAVEL.ToString());
                        LstResponsavelEscolhido.Add(new ApresentarResponsavelTransportado
                        {
                            CodigoResponsavel = dados.ID_RESPONSAVEL,
                            NomeResponsavel = (responsavelPorCodigo[0].TX_RESPONSAVEL)
                        });
                    }
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Desculpe", "Infelizmente ocorreu um problema ao preencher a lista dos responsáveis. Tente novamente.", "Continuar");
            }
        }

        async void LstListaEscolhidos_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var responsavel_escolhido = e.SelectedItem as ApresentarResponsavelTransportado;

            if (responsavel_escolhido == null)
                return;

            // Clearing the selection lets the same row be tapped again; it raises this event once
            // more with null, which the check above ends early.
            LstEscolhido.SelectedItem = null;
        }

        void LstListaResponsavel_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            int intCodigo;
            var responsavel = e.SelectedItem as ResponsavelCL;
            if (responsavel == null)
                return;

            intCodigo = responsavel.ID_RESPONSAVEL;
            string strNome = responsavel.TX_RESPONSAVEL;

            // Duplicate check by string comparison: responsável 15 matches the entry "15" in
            // itens.
            Boolean blnSelecionado = false;
            foreach (string coditem in itens)
            {
                if (coditem == intCodigo.ToString())
                {
                    blnSelecionado = true;
                    break;
                }
            }

            if (blnSelecionado == false)
            {
                // The id goes into both itens and the displayed collection, so the save loop and
                // the screen agree.
                itens.Add(responsavel.ID_RESPONSAVEL.ToString());
                LstResponsavelEscolhido.Add(new ApresentarResponsavelTransportado
                {
                    CodigoResponsavel = intCodigo,
                    NomeResponsavel = strNome
                });
            }
            else
            {
                // Not awaited, so the selection is cleared while the alert is still on screen.
                DisplayAlert("Atenção", "Nome já escolhido.", "Retornar");
                LstResponsavel.SelectedItem = null;
            }
        }

        /// <summary>
        /// Toggles a label between green (its text is in itens) and white (removed); the label text
        /// itself is the value stored.
        /// </summary>
        void OnLabelClicked(object sender, EventArgs e)
        {
            Label label = (Label)sender;
            if (label.BackgroundColor == Color.Green)
            {
                label.BackgroundColor = Color.White;
                itens.Remove(label.Text);
            }
            else
            {
                label.BackgroundColor = Color.Green;
                itens.Add(label.Text);
            }
        }

        private void txtNomeTransportado_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Same truncation pattern as the residence field, with a 40-character limit.
                if (e.NewTextValue.Length > 40)
                {
                    txtNomeTransportado.Text = txtNomeTransportado.Text.Remove(40);
                }
            }
            catch (Exception) { }
        }
        private void txtTransporte_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Transport address is limited to 120 characters, the same limit as the residence
                // address.
                if (e.NewTextValue.Length > 120)
                {
                    txtTransporte.Text = txtTransporte.Text.Remove(120);
                }
            }
            catch (Exception) { }
        }
        private void txtAno_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Year text is limited to 18 characters.
                if (e.NewTextValue.Length > 18)
                {
                    txtAno.Text = txtAno.Text.Remove(18);
                }
            }
            catch (Exception) { }
        }
        private void txtSala_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Room text is limited to 12 characters.
                if (e.NewTextValue.Length > 12)
                {
                    txtSala.Text = txtSala.Text.Remove(12);
                }
            }
            catch (Exception) { }
        }
        private async void BtnRedefinirResponsavel_Clicked(object sender, EventArgs e)
        {
            var resp = await DisplayAlert("ATENÇÃO", "Se você escolher (Sim), a lista de responsáveis pelo ALUNO será LIMPA e você terá que associar novamente.", "Sim", "Não");
            if (resp == true)
            {
                // Deletes the stored links right away, before any save, and only then clears the
                // on-screen lists, so cancelling later does not bring the links back.
                await RemoverResponsavel();
                itens.Clear();
                this.LstResponsavelEscolhido.Clear();
            }
        }
        private async void BtnConfirmarResponsavel_Clicked(object sender, EventArgs e)
        {
            // Blocks leaving the responsável tab without at least one chosen id, and sends the
            // user to the second tab to choose one.
            if (itens.Count <= 0)
            {
                await DisplayAlert("Atenção", "É necessário associar pelo menos um responsável pelo transportado.", "Retornar");
                CurrentPage = Children[1];
            }
            else
            {
                CurrentPage = Children[0];
            }
        }
        private async void BtnCopiar_Clicked(object sender, EventArgs e)
        {
            bool resp = await DisplayAlert("Confirmação", "Endereço transporte é igual ao endereço residencial ?", "Sim", "Não");
            if (resp == true)
            {
                txtTransporte.Text = txtResidencia.Text;
            }
            else
            {
                // On "No", a transport field that still equals the residence (for example after an
                // earlier copy) is cleared; different text is kept.
                if(txtTransporte.Text == txtResidencia.Text)
                {
                    txtTransporte.Text = "";
                }
            }
        }
        private async Task RemoverResponsavel()
        {
            //elabora a mensagem da a ser apagada no banco de dados, assim facilitando a alteração dos dados em massa.
            TransportadoResponsavel apagarResponsavelTransportado = new TransportadoResponsavel
            {
                ID_TRANSPORTADO = intCodigoTransportado,
            };
            // The record carries only ID_TRANSPORTADO, so the deletion targets every link of that
            // student; the save path relies on this to rebuild the links from itens.
            await dadostransportadoresponsavel.DeletarTransportadoResponsavelAsync(apagarResponsavelTransportado);

        }
        private async void BtnRemoverAlunoResponsavel_Clicked(object sender, EventArgs e)
        {
            var resp = await DisplayAlert("ATENÇÃO", "Se você escolher (Sim), os dados do ALUNO,CONTRATO E ROTAS  serão removidos.", "Sim", "Não");

            if (resp == true)
            {
                // Two confirmations are required before the permanent removal starts.
                var respConf = await DisplayAlert("CONFIRMAÇÃO", "TEM CERTEZA que deseja remover permanentemente TODAS as informações ?", "Sim", "Não");
                if (respConf == true)
                {
                    await RemoverAlunoRota(intCodigoTransportado);
                }
            }
        }
        private async Task RemoverAlunoRota(int id_aluno)
        {
            try
            {

                Transportado apagarTransportado = new Transportado
                {
                    ID_TRANSPORTADO = intCodigoTransportado,
                };
                // The delete uses the field intCodigoTransportado, the student currently loaded in
                // the form.
                await dadostransportado.DeletarTransportadoAsync(apagarTransportado);


                await DisplayAlert("Dados Removidos", "Todas as informações foram removidas.", "Retornar");
                BtnExcluirAlunoResponsavel.IsVisible = false;
                // blnAlterar is set true just before LimparDados so that method goes back to the
                // third tab; LimparDados then sets it back to false.
                blnAlterar = true;
                LimparDados();
                // Reloads the student list so the removed student disappears from it.
                ConsultarTransportados(intcodigoadministrador);
                BtnGravaResponsavel.IsEnabled = true;

            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Erro ao REMOVER dados de aluno e rota.", "OK");
                // On failure the delete button is shown again so the user can retry.
                BtnExcluirAlunoResponsavel.IsVisible = true;
            }

        }
        //se for alteração, somente update dos dados no banco.
        //se for novo, faz o insert da nova viagem para transportado.
        private async void BtnGravarResponsavel_Clicked(object sender, EventArgs e)
        {
            try
            {

                // First validation, done before the map check so missing fields are reported
                // before the map requirement.
                if (ValidarDadosDigitados() == false)
                {
                    await DisplayAlert("Atenção", texto_erro, "Continuar");
                    BtnGravaResponsavel.IsEnabled = true;
                    return;
                }

                // New record: passing requires a nonzero lat and a completed map check. Edit
                // example: a loaded student with lat -23.5, unchanged transport address and no new
                // map check makes this test true but the inner one false, so saving continues.
                if ((lat == 0 && blnAlterar == false) || blnVerificouMapa == false)
                {
                    // Edit-mode escape from the map check: if the transport address still matches
                    // the loaded row of the student being edited and coordinates are present,
                    // saving goes ahead without a fresh map check.
                    Transportado transportadoAtual = transportado?.FirstOrDefault(item => item.ID_TRANSPORTADO == intCodigoTransportado);
                    // Trim on both sides means an address that differs only by outer spaces still
                    // counts as unchanged.
                    if (lat == 0 || blnAlterar == false || transportadoAtual == null || txtTransporte.Text.Trim() != transportadoAtual.ENDERECO_PARA_TRANSPORTE.Trim())
                    {
                        await DisplayAlert("OBRIGATÓRIO", "Antes de gravar, clique em CONFIRMAR ENDEREÇO e visualize no mapa a residência do aluno (ponto VERMELHO) e escola (ponto AZUL).\nUtilize as teclas (+ -) na parte inferior direita do mapa para ajustar o zoom e confirmar se a posição  dos pontos estão corretas no mapa.", "Retornar");
                        return;
                    }
                }

                if (itens.Count <= 0)
                {
                    await DisplayAlert("Atenção", "É necessário associar pelo menos um responsável pelo transportado.", "Retornar");
                    CurrentPage = Children[1];
                    return;
                }
                BtnExcluirAlunoResponsavel.IsVisible = false;
                // Disabled before the second validation and the network calls to prevent a double
                // save; each exit path below turns it back on.
                BtnGravaResponsavel.IsEnabled = false;
                if (ValidarDadosDigitados() == false)
                {
                    await DisplayAlert("Atenção", texto_erro, "Continuar");
                    BtnGravaResponsavel.IsEnabled = true;
                    return;
                }

                char separa = '-';
                // The institution id is the text before the first '-' of the picker item: an item
                // "7-Escola" splits into "7" and "Escola" and gives 7.
                string[] strseparado = lstDestino.Items[lstDestino.SelectedIndex].Split(separa);

                //elabora a mensagem da a ser gravado no banco de dados.
                Transportado novoTransportado = new Transportado
                {
                    ID_TRANSPORTADO = intCodigoTransportado,
                    NOME_ALUNO = txtNomeTransportado.Text.Trim(),
                    ENDERECO_RESIDENCIAL_TRANSPORTADO = txtResidencia.Text.Trim(),
                    ENDERECO_PARA_TRANSPORTE = txtTransporte.Text.Trim(),
                    LATITUDE_ENDERECO_TRANSPORTE = lat.ToString(),
                    LONGITUDE_ENDERECO_TRANSPORTE = lng.ToString(),
                    ID_INSTITUICAO = int.Parse(strseparado[0]),
                    ANO_TRANSPORTADO = txtAno.Text.Trim(),
                    ID_TURNO = int.Parse(lstTurno.Items[lstTurno.SelectedIndex].Substring(0, 1)),
                    ID_REGIAO = int.Parse(lstRegiao.Items[lstRegiao.SelectedIndex].Substring(0, 1)),
                    SALA_TRANSPORTADO = txtSala.Text.Trim(),
                    ID_ORDEM_EMBARQUE_INSTITUICAO = 0,
                    ID_USUARIO_ADMINISTRADOR = intcodigoadministrador,
                    IN_SEGUNDA_IDA_VOLTA = Convert.ToInt32(swSegundaIdaVolta.IsToggled),
                    IN_SEGUNDA_SO_IDA = Convert.ToInt32(swSegundaIda.IsToggled),
                    IN_SEGUNDA_SO_VOLTA = Convert.ToInt32(swSegundaVolta.IsToggled),
                    IN_TERCA_IDA_VOLTA = Convert.ToInt32(swtTercaIdaVolta.IsToggled),
                    IN_TERCA_SO_IDA = Convert.ToInt32(swtTercaIda.IsToggled),
                    IN_TERCA_SO_VOLTA = Convert.ToInt32(swtTercaVolta.IsToggled),
                    IN_QUARTA_IDA_VOLTA = Convert.ToInt32(swtQuartaIdaVolta.IsToggled),
                    IN_QUARTA_SO_IDA = Convert.ToInt32(swtQuartaIda.IsToggled),
                    IN_QUARTA_SO_VOLTA = Convert.ToInt32(swtQuartaVolta.IsToggled),
                    IN_QUINTA_IDA_VOLTA = Convert.ToInt32(swQuintaIdaVolta.IsToggled),
                    IN_QUINTA_SO_IDA = Convert.ToInt32(swQuintaIda.IsToggled),
                    IN_QUINTA_SO_VOLTA = Convert.ToInt32(swQuintaVolta.IsToggled),
                    IN_SEXTA_IDA_VOLTA = Convert.ToInt32(swtSextaIdaVolta.IsToggled),
                    IN_SEXTA_SO_IDA = Convert.ToInt32(swtSextaIda.IsToggled),
                    IN_SEXTA_SO_VOLTA = Convert.ToInt32(swtSextaVolta.IsToggled),
                    IN_SABADO_IDA_VOLTA = Convert.ToInt32(swtSabadoIdaVolta.IsToggled),
                    IN_SABADO_SO_IDA = Convert.ToInt32(swtSabadoIda.IsToggled),
                    IN_SABADO_SO_VOLTA = Convert.ToInt32(swtSabadoVolta.IsToggled),
                };
                if (blnAlterar == false)
                {
                    // The insert result is not used; the new id is read back by looking the
                    // student up by its trimmed name.
                    await dadostransportado.AddTransportadoAsync(novoTransportado);
                    transportadonome = await dadostransportado.GetTransportadoNomeAsync(txtNomeTransportado.Text.Trim());
                    intCodigoTransportado = transportadonome.ID_TRANSPORTADO;
                }
                else
                {
                    await dadostransportado.UpdateTransportadoAsync(novoTransportado);
                }

                // Deletes every stored link of the student and then adds one link per id in itens,
                // so the stored links end up matching the chosen list exactly.
                await RemoverResponsavel();
                foreach (string coditem in itens)
                {
                    Int32 intCodigoResponsavel;
                    // Int32.Parse throws on text that is not a number; the catch below then
                    // reports the failure.
                    intCodigoResponsavel = Int32.Parse(coditem);

                    TransportadoResponsavel novoTransportadoResponsavel = new TransportadoResponsavel
                    {
                        ID_RESPONSAVEL = intCodigoResponsavel,
                        ID_TRANSPORTADO = intCodigoTransportado,
                    };
                    await dadostransportadoresponsavel.AddTransportadoResponsavelAsync(novoTransportadoResponsavel);
                }
                await DisplayAlert("Transportado", "Dados gravados.", "Continuar");
                // The list is reloaded before LimparDados, which clears itens and the form.
                ConsultarTransportados(intcodigoadministrador);
                BtnGravaResponsavel.IsEnabled = true;
                LimparDados();
                blnVerificouMapa = false;
            }
            catch (Exception)
            {
                // The map check is cleared on failure too, so a retry of a new record needs a new
                // map view.
                blnVerificouMapa = false;
                // Every save failure shows the alert and re-enables the save button, independent
                // of the connection messages.
                await DisplayAlert("Atenção", "Verifique os dados digitados", "OK");
                BtnGravaResponsavel.IsEnabled = true;
            }
        }
        private void LimparDados()
        {
            intCodigoTransportado = 0;
            txtNomeTransportado.Text = "";
            txtResidencia.Text = "";
            txtTransporte.Text = "";
            // Assigns -1 to SelectedItem of the three pickers; the text fields, coordinates and
            // responsável lists are also reset.
            lstDestino.SelectedItem = -1;
            txtAno.Text = "";
            txtSala.Text = "";
            lstTurno.SelectedItem = -1;
            lstRegiao.SelectedItem = -1;
            lat = 0;
            lng = 0;
            LstResponsavel.SelectedItem = null;
            lat_destino = 0;
            lng_destino = 0;
            itens.Clear();
            this.LstResponsavelEscolhido.Clear();
            // A fourth child means the map tab from MapaResidencia is still open; it is removed so
            // the next lookup adds a fresh one.
            if (Children.Count() == 4)
            {
                Children.RemoveAt(Children.Count() - 1);
            }
            // After an edit or delete the page returns to the third tab; after a new insert it
            // returns to the first tab.
            if (blnAlterar == true)
            {
                this.CurrentPage = Children[2];
            }
            else
            {
                this.CurrentPage = Children[0];
            }
            blnAlterar = false;

            swSegundaIdaVolta.IsToggled = false;
            swSegundaIda.IsToggled = false;
            swSegundaVolta.IsToggled = false;
            swtTercaIdaVolta.IsToggled = false;
            swtTercaIda.IsToggled = false;
            swtTercaVolta.IsToggled = false;
            swtQuartaIdaVolta.IsToggled = false;
            swtQuartaIda.IsToggled = false;
            swtQuartaVolta.IsToggled = false;
            swQuintaIdaVolta.IsToggled = false;
            swQuintaIda.IsToggled = false;
            swQuintaVolta.IsToggled = false;
            swtSextaIdaVolta.IsToggled = false;
            swtSextaIda.IsToggled = false;
            swtSextaVolta.IsToggled = false;
            swtSabadoIdaVolta.IsToggled = false;
            swtSabadoIda.IsToggled = false;
            swtSabadoVolta.IsToggled = false;

        }
        //testa voltas internet
        private async Task<Boolean> TestarAmbiente()
        {
            InternetDisponivel internetAcesso = new InternetDisponivel();       // Teste conexão com a internet
            // Returns true when the check reports no internet and false when it is available,
            // showing the alert at most once.
            if (await internetAcesso.ChecarInternetDisponivel() == false)
            {
                if (bolMensApresentada == false)
                {
                    bolMensApresentada = true;
                    await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
                }
                return (true);
            }
            else
            {
                return (false);
            }
        }
        private Boolean ValidarDadosDigitados()
        {
            // blnretorno marks that some field failed; the method returns its inverse, so true
            // means valid.
            Boolean blnretorno = false;
            texto_erro = "";
            // IsNullOrEmpty accepts whitespace, so a name of only spaces passes here and is saved
            // trimmed to empty.
            if (string.IsNullOrEmpty(txtNomeTransportado.Text))
            {
                texto_erro = texto_erro + "Informe o nome \n";
                blnretorno = true;
            }
            if (string.IsNullOrEmpty(txtResidencia.Text))
            {
                texto_erro = texto_erro + "Informe o endereço residencial \n";
                blnretorno = true;
            }
            if (string.IsNullOrEmpty(txtTransporte.Text))
            {
                texto_erro = texto_erro + "Informe o endereço de transporte \n";
                blnretorno = true;
            }
            if (lstDestino.SelectedIndex < 0)
            {
                texto_erro = texto_erro + "Informe a instituição \n";
                blnretorno = true;
            }
            if (string.IsNullOrEmpty(txtAno.Text))
            {
                texto_erro = texto_erro + "Informe o ano do transportado \n";
                blnretorno = true;
            }
            if (lstTurno.SelectedIndex < 0)
            {
                texto_erro = texto_erro + "Informe o turno \n";
                blnretorno = true;
            }
            if (lstRegiao.SelectedIndex < 0)
            {
                texto_erro = texto_erro + "Informe a região \n";
                blnretorno = true;
            }
            if (string.IsNullOrEmpty(txtSala.Text))
            {
                texto_erro = texto_erro + "Informe a sala \n";
                blnretorno = true;
            }

            // At least one of the eighteen schedule switches must be on; with every one off, the
            // "Agenda semanal vazia" line is added.
            if (!swSegundaIdaVolta.IsToggled &&
                !swSegundaIda.IsToggled &&
                !swSegundaVolta.IsToggled &&
                !swtTercaIdaVolta.IsToggled &&
                !swtTercaIda.IsToggled &&
                !swtTercaVolta.IsToggled &&
                !swtQuartaIdaVolta.IsToggled &&
                !swtQuartaIda.IsToggled &&
                !swtQuartaVolta.IsToggled &&
                !swQuintaIdaVolta.IsToggled &&
                !swQuintaIda.IsToggled &&
                !swQuintaVolta.IsToggled &&
                !swtSextaIdaVolta.IsToggled &&
                !swtSextaIda.IsToggled &&
                !swtSextaVolta.IsToggled &&
                !swtSabadoIdaVolta.IsToggled &&
                !swtSabadoIda.IsToggled &&
                !swtSabadoVolta.IsToggled)
            {
                texto_erro = texto_erro + "Agenda semanal vazia \n";
                blnretorno = true;
            }

            // Example: empty name and empty room give texto_erro "Informe o nome \nInforme a sala
            // \n" and a false return.
            if (blnretorno == true)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private void BtnMapaResidencia_Clicked(object sender, EventArgs e)
        {
            // The transport address is what gets geocoded, and the student name is used as the
            // label of the map pin.
            if (String.IsNullOrEmpty(txtTransporte.Text))
            {
                DisplayAlert("Atenção", "Endereço de ORIGEM precisa estar preenchido para haver visualização correta no mapa.", "Continuar");
                return;
            }
            if (String.IsNullOrEmpty(txtNomeTransportado.Text))
            {
                DisplayAlert("Atenção", "Nome do transportado precisa estar preenchido para haver visualização correta no mapa.", "Continuar");
                return;
            }

            geoCoder = new Geocoder();
            var locator = CrossGeolocator.Current;
            // With location services off the map is not opened and the button stays enabled.
            if (locator.IsGeolocationEnabled == false)
            {
                DisplayAlert("Ligue o GPS", "Não foi possível localizar posição atual. \nMapa não apresentado.", "Continuar");
                return;
            }
            if (Children.Count() == 4)
            {
                Children.RemoveAt(Children.Count() - 1);
            }
            // Disabled to block repeated taps during the lookup; MapaResidencia enables it again
            // on every exit path.
            BtnMapResidencia.IsEnabled = false;
            MapaResidencia();
        }
        private async void MapaResidencia()
        {
            // Resets coordinates and the map flag first, so a failed lookup leaves saving blocked
            // instead of keeping the old position.
            lat = 0;
            blnVerificouMapa = false;
            HttpClient client = new HttpClient();
            try
            {
                string address = txtTransporte.Text;

                IEnumerable<Position> approximateLocations = await geoCoder.GetPositionsForAddressAsync(address);
                // Keeps the last position the geocoder returns; with no result lat stays 0, which
                // means not found below.
                foreach (Position position in approximateLocations)
                {
                    lat = position.Latitude;
                    lng = position.Longitude;
                }

                if (lat == 0)
                {
                    await DisplayAlert("ATENÇÃO", "Não foi possível encontar no MAPA o endereço de TRANSPORTE informado.\nConsidere utilizar o ícone correios ao lado do endereço para pesquisar por NÚMERO e CEP. \nCaso não possua o CEP, consulte por estado, cidade, lograduro (por partes) e número.", "Continuar");
                    BtnMapResidencia.IsEnabled = true;
                    return;
                }

                //Obtem o endereco da escola
                char separa = '-';
                // With no institution selected, Items[-1] throws and the catch below reports the
                // failure.
                string[] strseparado = lstDestino.Items[lstDestino.SelectedIndex].Split(separa);
                int intCodigoIntituicao = int.Parse(strseparado[0]);
                instituicao = await dadosintituicao.GetInstituicaoCodigoAsync(intCodigoIntituicao);
                // An institution with an empty stored latitude cannot be placed on the map, so the
                // user is sent to register it first.
                if (instituicao.LATITUDE_ENDERECO == string.Empty)
                {
                    await DisplayAlert("ATENÇÃO", "A escola : " + instituicao.TX_DESCRICAO + "  NÃO possui localização geográfica registrada.\nAcesse o cadastro de instituição, escolha a escola na lista, clique em CONFIRMAR ENDEREÇO e siga as instruções.", "Continuar");
                    BtnMapResidencia.IsEnabled = true;
                    return;
                }

                lat_destino = Convert.ToDouble(instituicao.LATITUDE_ENDERECO);
                lng_destino = Convert.ToDouble(instituicao.LONGITUDE_ENDERECO);
                strNomeInstituicao = instituicao.TX_DESCRICAO;


                // Adds the map as a fourth tab with the student position and the school position,
                // then selects it; the last argument is passed as false.
                Children.Add(new MapaVerificaEnderco(lat, lng, txtNomeTransportado.Text, lat_destino, lng_destino, strNomeInstituicao, false));
                this.SelectedItem = this.Children[this.Children.Count() - 1];
                // Only this successful path marks the map as checked, which the save handler
                // requires.
                blnVerificouMapa = true;
            }
            catch
            {
                blnVerificouMapa = false;
                await DisplayAlert("ATENÇÃO", "Falha na operação de identificação dos endereços de escola e ponto de ambarque/desembarque. Por favor, tente novamente.", "Continuar");
                // After a failure, focus is moved back to the residence field.
                txtResidencia.Focus();
            }
            BtnMapResidencia.IsEnabled = true;
        }
        private async void ConsultarTransportados(int id_usuario_administrador)
        {
            try
            {
                // Turnos are reloaded together with every student list refresh, without waiting
                // for them.
                ConsultarTurnos();
                transportado = await dadostransportado.GetTransportadoAsync(0, id_usuario_administrador);
                // Shows the students ordered by name; a failed request leaves the previous list in
                // place.
                LstListaTransportados.ItemsSource = transportado.OrderBy(item => item.NOME_ALUNO).ToList();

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
        private async void ConsultarTurnos()
        {
            try
            {
                turno = await dadosturno.GetTurnoAsync();
                // Ordered by id; LstListaTransportados_ItemSelected relies on this order when it
                // uses ID_TURNO - 1 as the picker index.
                lstTurno.ItemsSource = turno.OrderBy(item => item.ID_TURNO).ToList();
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
        private async void ConsultarRegioes()
        {
            try
            {
                regiao = await dadosregiao.getRegiao();
                // Ordered by id, which lets ID_REGIAO - 1 be used as the picker index when a
                // student is loaded.
                lstRegiao.ItemsSource = regiao.OrderBy(item => item.ID_REGIAO).ToList();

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
        private async void ConsultarInstituicao(int intcodigoadministrador)
        {
            try
            {
                // The second argument is passed as true to the instituição query; the results are
                // shown ordered by name.
                instituicaocl = await dadosintituicao.GetInstituicoesAsync(intcodigoadministrador, true);
                lstDestino.ItemsSource = instituicaocl.OrderBy(item => item.TX_DESCRICAO).ToList();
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
        private async void ConsultarResponsavel(int intcodigoresponsavel)
        {
            try
            {
                // The value passed in is the administrator code that the constructor supplies.
                responsavel = await dadosresponsavel.GetResponsavelAsync(intcodigoresponsavel);

                LstResponsavel.ItemsSource = responsavel.OrderBy(item => item.TX_RESPONSAVEL).ToList();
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
        private async void LstListaTransportados_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                BtnExcluirAlunoResponsavel.IsVisible = true;
                // A null selection throws on the first member access below and ends in the catch
                // alert.
                var transportado = e.SelectedItem as Transportado;
                var regiao = e.SelectedItem as Regiao;
                intCodigoTransportado = transportado.ID_TRANSPORTADO;
                txtNomeTransportado.Text = transportado.NOME_ALUNO;
                txtResidencia.Text = transportado.ENDERECO_RESIDENCIAL_TRANSPORTADO;
                txtTransporte.Text = transportado.ENDERECO_PARA_TRANSPORTE;
                // Moves the institution picker through each item until the id before '-' matches;
                // if none matches, it stays on the last item.
                for (int i = 0; i < lstDestino.Items.Count; i++)
                {
                    lstDestino.SelectedIndex = i;
                    char separa = '-';
                    string[] strseparado = lstDestino.Items[lstDestino.SelectedIndex].Split(separa);
                    int intCodigo = int.Parse(strseparado[0]);
                    if (intCodigo == transportado.ID_INSTITUICAO)
                    {
                        break;
                    }
                }
                txtAno.Text = transportado.ANO_TRANSPORTADO;
                // Index is the id minus one: turno 2 becomes picker index 1, which fits because
                // the turnos are ordered by id from 1.
                lstTurno.SelectedIndex = transportado.ID_TURNO - 1;
                lstRegiao.SelectedIndex = transportado.ID_REGIAO - 1;
                txtSala.Text = transportado.SALA_TRANSPORTADO;
                // Coordinates come from the stored strings, so a loaded student has a nonzero lat
                // and can be saved without a new map check if its address is unchanged.
                lat = double.Parse(transportado.LATITUDE_ENDERECO_TRANSPORTE);
                lng = double.Parse(transportado.LONGITUDE_ENDERECO_TRANSPORTE);
                swSegundaIdaVolta.IsToggled = Convert.ToBoolean(transportado.IN_SEGUNDA_IDA_VOLTA);
                swSegundaIda.IsToggled = Convert.ToBoolean(transportado.IN_SEGUNDA_SO_IDA);
                swSegundaVolta.IsToggled = Convert.ToBoolean(transportado.IN_SEGUNDA_SO_VOLTA);
                swtTercaIdaVolta.IsToggled = Convert.ToBoolean(transportado.IN_TERCA_IDA_VOLTA);
                swtTercaIda.IsToggled = Convert.ToBoolean(transportado.IN_TERCA_SO_IDA);
                swtTercaVolta.IsToggled = Convert.ToBoolean(transportado.IN_TERCA_SO_VOLTA);
                swtQuartaIdaVolta.IsToggled = Convert.ToBoolean(transportado.IN_QUARTA_IDA_VOLTA);
                swtQuartaIda.IsToggled = Convert.ToBoolean(transportado.IN_QUARTA_SO_IDA);
                swtQuartaVolta.IsToggled = Convert.ToBoolean(transportado.IN_QUARTA_SO_VOLTA);
                swQuintaIdaVolta.IsToggled = Convert.ToBoolean(transportado.IN_QUINTA_IDA_VOLTA);
                swQuintaIda.IsToggled = Convert.ToBoolean(transportado.IN_QUINTA_SO_IDA);
                swQuintaVolta.IsToggled = Convert.ToBoolean(transportado.IN_QUINTA_SO_VOLTA);
                swtSextaIdaVolta.IsToggled = Convert.ToBoolean(transportado.IN_SEXTA_IDA_VOLTA);
                swtSextaIda.IsToggled = Convert.ToBoolean(transportado.IN_SEXTA_SO_IDA);
                swtSextaVolta.IsToggled = Convert.ToBoolean(transportado.IN_SEXTA_SO_VOLTA);
                swtSabadoIdaVolta.IsToggled = Convert.ToBoolean(transportado.IN_SABADO_IDA_VOLTA);
                swtSabadoIda.IsToggled = Convert.ToBoolean(transportado.IN_SABADO_SO_IDA);
                swtSabadoVolta.IsToggled = Convert.ToBoolean(transportado.IN_SABADO_SO_VOLTA);
                // The responsável lists are rebuilt for this student before the form tab is shown.
                await GerarListaResponsavelTransportado(transportado.ID_TRANSPORTADO);
                this.CurrentPage = Children[0];
                // Set last, after every field is filled, so a failure in the steps above leaves
                // the page in insert mode.
                blnAlterar = true;

            }
            catch
            {
                await DisplayAlert("Erro ao carregar dados do transportado. Por favor, tente novamente.", "True.", "Continuar");
            }
        }

        async void OnTapEncontreOrig(object sender, EventArgs e)
        {
            // Marks the residence field as the target before opening the address search modal.
            blnOrigem = true;
            blnDestino = false;
            await Navigation.PushModalAsync(new EncontrarEndereco());
        }

        async void OnTapEncontreTransp(object sender, EventArgs e)
        {
            blnOrigem = false;
            blnDestino = true;
            await Navigation.PushModalAsync(new EncontrarEndereco());
        }



        protected override void OnAppearing()
        {
            try
            {
               
                // Runs again when the address search modal closes; the address it leaves in
                // App.appEnderecoCep goes to the residence field when blnOrigem is set, otherwise
                // to the transport field.
                if (App.appEnderecoCep != string.Empty)
                {
                    if (blnOrigem == true)
                    {
                        txtResidencia.Text = App.appEnderecoCep;
                    }
                    else
                    {
                        txtTransporte.Text = App.appEnderecoCep;
                    }
                }
            }
            catch
            {
                DisplayAlert("Internet indisponível", "True.", "Continuar");
            }

        }
        private void OnOffResponsavelSelecionado(object sender, ToggledEventArgs e)
        {
            Boolean n = e.Value;
            if (n == true)
            {
                // Not awaited; only switching on shows the alert, switching off does nothing.
                DisplayAlert("Internet indisponível", "True.", "Continuar");
            }
        }
    }
}
