/*
 * Lets an administrator browse, create, edit and delete routes, each with a description, weekday,
 * driver and vehicle, and build the ordered stops of a route from the administrator's pupils and
 * schools, saving through the Dados service classes. The constructor fills the pickers and the
 * route list. Choosing a route fills the form and loads its stops; Nova or Editar unlock the
 * fields and load the pick list; tapping a pick entry inserts a stop at the typed sequence; Gravar
 * validates, writes the route and then its stops. Stops live in a working list and a _bkp mirror
 * kept in the same order, renumbered 2, 4, 6, … after each change, so an odd typed number slots a
 * new stop between two others. Stored stops that are removed are queued and deleted at save time,
 * and the page keeps two tabs, swapping its second one between TabConsultaRota and TabComporRota.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using VelnoZa.Models;
using VelnoZa.Service;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Rota : TabbedPage
    {
        /// <summary>
        /// Pick list for the compose tab. Pupils go in with id_instituicao 0 and schools with
        /// id_transportado 0, and the selection handler tells the two apart by which id is set.
        /// ConsultarTransportados clears and refills it.
        /// </summary>
        public ObservableCollection<TransportadoInstituicao> lsttransportadoinstituicao { get; }

        /// <summary>
        /// Data service objects, created once in the constructor and shared by every load and save
        /// on this page.
        /// </summary>
        DadosVeiculo dadosveiculo;
        DadosCondutor dadoscondutor;
        DadosRota dadosrota;
        DadosTransportado dadostransportado;
        DadosTransportadoRota dadostransportadorota;
        DadosInstituicao dadosinstituicao;

        /// <summary>
        /// Filled by ValidarDadosDigitados with one line per missing field, then shown by Gravar.
        /// </summary>
        string _textoerro;
        List<RotaCL> rotacl;
        RotaCL descricaorota;
        List<VeiculoCL> veiculocl;
        List<CondutorCL> condutorcl;
        CondutorCL condutorConsulta;
        List<Transportado> transportado;
        List<TransportadoRota> transportadorota;
        /// <summary>
        /// Set in GravarTransportados to the stored record for a pupil on the route; null there
        /// means the pupil stop is added, otherwise it is updated.
        /// </summary>
        TransportadoRota registrotransportadorota;
        List<InstituicaoCL> instituicao;
        InstituicaoCL instituicaoCodigo;

        /// <summary>
        /// True when the form holds a stored route, so Gravar updates it instead of adding one. It
        /// is set when a route is selected and after a failed stop write, and cleared by
        /// LimparDados.
        /// </summary>
        private bool blnAlterar = false;
        /// <summary>
        /// Set by the first failed load, so only one connection alert appears from the load
        /// methods; nothing on this page resets it.
        /// </summary>
        private bool bolMensApresentada = false;
        /// <summary>
        /// Id of the route in the form. 0 means not yet stored, and Gravar then reads the new id
        /// back by description.
        /// </summary>
        private int intCodigoRota = 0;
        /// <summary>
        /// Copied from the selected route. A value of 1 keeps description and day locked in
        /// HabilitarCampos and turns on the region filter in ConsultarTransportados.
        /// </summary>
        private int in_automatica = 0;
        /// <summary>
        /// intano and intgeradoano are copied from the selected route and written back unchanged on
        /// save.
        /// </summary>
        private int intano = 0;
        private int intgeradoano = 0;
        /// <summary>
        /// Next free sequence. Stops are numbered 2, 4, 6, …, so this is twice the stop count plus
        /// 2, or 0 before the first stop of a new route. Odd numbers typed in EntInformada fall
        /// between two stops.
        /// </summary>
        private int intpRroximaSequencia = 0;

        /// <summary>
        /// The picked vehicle, driver and day ids, kept by the picker change handlers and read by
        /// Gravar.
        /// </summary>
        int _intcodveiculo;
        private int _intcodcondutor;
        private int _intdiasemana;
        /// <summary>
        /// Boarding order (1 or 2) from the switch, stamped on each stop added after it is set.
        /// </summary>
        private int intOrdemEmbarque = 1;

        ObservableCollection<DiaSemana> _diassemana;
        /// <summary>
        /// Working stop list. A sorted copy is bound to LstTransportadoNaRota, and
        /// GravarTransportados writes it.
        /// </summary>
        ObservableCollection<RotaOrdemEmbarque> rotaordemembarque;
        /// <summary>
        /// Mirror of the working list holding the same stops in the same order. A new stop enters
        /// here with its typed sequence, and both lists are then rebuilt from it. The removal
        /// handler uses a position found in the working list to remove the matching entry here,
        /// which relies on that order.
        /// </summary>
        ObservableCollection<RotaOrdemEmbarqueBKP> rotaordemembarque_bkp;
        /// <summary>
        /// Record ids of stored stops removed from the list; GravarTransportados deletes them
        /// before writing the remaining stops.
        /// </summary>
        ObservableCollection<RotaOrdemEmbarque_Excluir> rotaordemembarque_excluir;

        /// <summary>
        /// Administrator whose vehicles, drivers, routes, pupils and schools are loaded and saved.
        /// </summary>
        int intIdUsuario;
        private InternetDisponivel internetAcesso; //Rotina para verificar acesso a internet.

        /// <summary>
        /// Builds the page for one administrator. The three loads are async void and not awaited,
        /// so they run alongside the rest of the constructor and fill their pickers and list when
        /// the data arrives.
        /// </summary>
        public Rota(int _id_usuario_administrador)
        {
            InitializeComponent();

            lsttransportadoinstituicao = new ObservableCollection<TransportadoInstituicao>();

            // LstListaRota_ItemSelected takes a position in this list plus one as the day id, so
            // the order here matters.
            _diassemana = DiaSemanaService.GetDiasSemana();
            lstDiaSemana.ItemsSource = _diassemana;

            intIdUsuario = _id_usuario_administrador;

            dadosveiculo = new DadosVeiculo();
            dadoscondutor = new DadosCondutor();
            dadosrota = new DadosRota();
            dadostransportado = new DadosTransportado();
            dadostransportadorota = new DadosTransportadoRota();
            dadosinstituicao = new DadosInstituicao();

            //Carga dos dados dos veiculos do administrador e condutores iniciais que serão colocados em listas.
            ConsultarVeiculos(intIdUsuario);
            //Carga dos dados dos condutores do administrador.
            ConsultarCondutores(intIdUsuario);
            //Carga dos dados as descrição das rotas do administrador.
            ConsultarRotas(intIdUsuario);

            // LimparDados runs after the collections and services exist, and also resets the
            // switch and the sequence entry.
            internetAcesso = new InternetDisponivel();
            LimparDados();
            fraRota2.IsVisible = true;
            lblTransp.IsVisible = true;
            DesabilitarCampos();
            // When more than two tabs are present, the second is removed so the page starts with
            // two.
            if (Children.Count > 2)
            {
                Children.RemoveAt(1);
            }
        }

        /// <summary>
        /// Returning true marks the hardware back press as handled, so the back button does not
        /// leave this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Caps the description at 40 characters by cutting off the rest. Setting Text raises this
        /// event again with 40 characters, which passes unchanged. Any exception is ignored.
        /// </summary>
        private void txDescricao_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 40)
                {
                    txDescricao.Text = txDescricao.Text.Remove(40);
                }
            }

            catch (Exception)
            {
            };
        }

        /// <summary>
        /// A SelectedIndex of -1, as set by LimparDados, leaves the previous vehicle id in place.
        /// </summary>
        private void lstVeiculo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstVeiculo.SelectedIndex >= 0)
            {
                var Codigo = lstVeiculo.SelectedItem as VeiculoCL;
                _intcodveiculo = Codigo.ID_VEICULO;
            }
        }

        /// <summary>
        /// Same rule as the vehicle picker: -1 keeps the previous driver id.
        /// </summary>
        private void lstCondutor_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstCondutor.SelectedIndex >= 0)
            {
                var Codigo = lstCondutor.SelectedItem as CondutorCL;
                _intcodcondutor = Codigo.ID_CONDUTOR;
            }
        }
        
        /// <summary>
        /// Clears and refocuses the sequence entry when the number is even, because even numbers
        /// belong to existing stops. Example: with stops 2 and 4 and next 6, typing 4 is cleared,
        /// while typing 3 stays and later places the new stop between them.
        /// </summary>
        private void verificarSequencia()
        {
            if (((int.Parse(EntInformada.Text) % 2) == 0))       //Impede uso do número zero e números par como sequencia.
            {        
                EntInformada.Text = string.Empty;
                EntInformada.Focus();
            }
        }

        /// <summary>
        /// Keeps the typed sequence to at most 3 digits and no higher than the next free sequence.
        /// The even check runs only once as many digits are typed as the next sequence has, so the
        /// 1 of 11 is not judged early. Empty or non-numeric text makes int.Parse throw, and the
        /// empty catch lets the text stand.
        /// </summary>
        private void EntInformada_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Length > 3)
                {
                    EntInformada.Text = EntInformada.Text.Remove(3);
                }
                else
                {
                    // Example: with next 8, typing 9 becomes 8, which adds the stop at the end.
                    if(int.Parse(EntInformada.Text) >= intpRroximaSequencia)  //Impede sequencia maior que a próxima disponível
                    {
                        EntInformada.Text = intpRroximaSequencia.ToString();
                    }
                    else
                    {
                        // Example: next 12 has two digits. Typing 1 is not checked yet; typing 10
                        // is then checked and cleared as even, while 11 stays.
                        if (intpRroximaSequencia.ToString().Length == 1)
                        {
                            if(e.NewTextValue.Length == 1)
                            {
                                verificarSequencia();
                            }
                        }
                        else
                        {
                            if (intpRroximaSequencia.ToString().Length == 2)
                            {
                                if (e.NewTextValue.Length == 2)
                                {
                                    verificarSequencia();
                                }
                            }
                            else
                            {
                                if (intpRroximaSequencia.ToString().Length == 3)
                                {
                                    if (e.NewTextValue.Length == 3)
                                    {
                                        verificarSequencia();
                                    }
                                }
                            }
                        }
                    }
                }
                
            }

            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same rule as the other pickers: -1 keeps the previous day id.
        /// </summary>
        private void lstDiaSemana_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstDiaSemana.SelectedIndex >= 0)
            {
                var Codigo = lstDiaSemana.SelectedItem as DiaSemana;
                _intdiasemana = Codigo.Id;
            }
        }

        /// <summary>
        /// Returns the form to an empty new route: id 0, no picker selected, fresh stop collections
        /// including the deletion queue, sequence entry 0 and next sequence 0, so the first added
        /// stop starts the numbering at 2. blnAlterar false makes the next Gravar add a route.
        /// </summary>
        void LimparDados()
        {
            intCodigoRota = 0;
            txDescricao.Text = "";
            lstDiaSemana.SelectedIndex = -1;
            lstCondutor.SelectedIndex = -1;
            lstVeiculo.SelectedIndex = -1;
            LstTransportadoNaRota.ItemsSource = null;
            LstTransportadoConsulta.ItemsSource = null;
            blnAlterar = false;
            fraRota2.IsVisible = true;
            lblTransp.IsVisible = true;
            LblOrdem.Text = "1º Embarque";
            swOrdemEmbarque.IsToggled = false;
            EntInformada.Text = "0";
            intpRroximaSequencia = 0;
            in_automatica = 0;
            rotaordemembarque = new ObservableCollection<RotaOrdemEmbarque>();
            rotaordemembarque_bkp = new ObservableCollection<RotaOrdemEmbarqueBKP>();
            rotaordemembarque_excluir = new ObservableCollection<RotaOrdemEmbarque_Excluir>();
            LstListaRota.Focus();
        }

        /// <summary>
        /// Unlocks the route fields and buttons for editing, except Editar. For an automatic route
        /// (in_automatica 1), description and day stay locked; the description also supplies the
        /// region filter in ConsultarTransportados.
        /// </summary>
        void HabilitarCampos()
        {
            lstDiaSemana.IsEnabled = true;
            txDescricao.IsEnabled = true;
            lstCondutor.IsEnabled = true;
            lstVeiculo.IsEnabled = true;
            
            BtnGravaRota.IsEnabled = true;
            BtnEditarRota.IsEnabled = false;
            BtnExcluirRota.IsEnabled = true;

            BtnNovaRota.IsEnabled = true;

            if (in_automatica == 1)
            {
                txDescricao.IsEnabled = false;
                lstDiaSemana.IsEnabled = false;

            }
            else
            {
                txDescricao.IsEnabled = true;
                lstDiaSemana.IsEnabled = true;
            }
        }

        /// <summary>
        /// Read-only state in which only Nova stays enabled; callers enable Editar themselves when
        /// a stored route is shown.
        /// </summary>
        void DesabilitarCampos()
        {
            lstDiaSemana.IsEnabled = false;
            txDescricao.IsEnabled = false;
            lstCondutor.IsEnabled = false;
            lstVeiculo.IsEnabled = false;

            BtnGravaRota.IsEnabled = false;
            BtnEditarRota.IsEnabled = false;
            BtnExcluirRota.IsEnabled = false;

            BtnNovaRota.IsEnabled = true;
        }

        /// <summary>
        /// Checks that pupils and schools on the route match: each school stop needs at least one
        /// of its pupils on the route, and each pupil stop needs its own school on the route. All
        /// problems go into one alert and the result is false; true means none was found. Any
        /// exception also returns false, with no alert, and Gravar then only re-enables its button.
        /// </summary>
        async Task<bool> ValidarEscolaAluno()
        {
            try
            {
                bool blnEncontrado = false;
                string strMensagemCritica = string.Empty;

                // Walks the stops in sequence order, so the messages follow the route order.
                foreach (RotaOrdemEmbarque listaatualizada_critica in rotaordemembarque.OrderBy(item1 => item1.Sequencia).ToList())
                {
                    blnEncontrado = false;
                   
                    if (listaatualizada_critica.Id_Instituicao > 0)
                    {
                        int _id_instituicao = listaatualizada_critica.Id_Instituicao;
                        // One service call per school stop, fetching every pupil of that school.
                        transportado = await dadostransportado.GetTransportadoInstituicaoAsync(_id_instituicao);

                        foreach (RotaOrdemEmbarque procuraraluno in rotaordemembarque)
                        {
                            foreach (Transportado listaaluno in transportado)
                            {
                                if (procuraraluno.Id_Transportado == listaaluno.ID_TRANSPORTADO)
                                {
                                    blnEncontrado = true;
                                    break;
                                }
                            }
                        }

                        if (!blnEncontrado)
                        {
                            // A blank line separates messages, e.g. a pupil A with no stop for its
                            // school gives "A - NÃO possui escola.".
                            if (strMensagemCritica != string.Empty) { strMensagemCritica += "\n\n"; }
                            strMensagemCritica += (listaatualizada_critica.Nome_Aluno + " - NÃO possui aluno.");                           
                        }
                    }
                    else
                    {
                        int _idtransportado = listaatualizada_critica.Id_Transportado;
                        // One service call per pupil stop; the pupil's ID_INSTITUICAO is then
                        // compared with the school stops.
                        transportado = await dadostransportado.GetTransportadoAsync(_idtransportado, intIdUsuario);

                        foreach (RotaOrdemEmbarque procuraraluno in rotaordemembarque)
                        {
                            if (procuraraluno.Id_Instituicao == transportado[0].ID_INSTITUICAO)
                            {
                                blnEncontrado = true;
                                break;
                            }
                        }

                        if (!blnEncontrado)
                        {
                            if (strMensagemCritica != string.Empty) { strMensagemCritica += "\n\n"; }
                            strMensagemCritica += (listaatualizada_critica.Nome_Aluno + " - NÃO possui escola.");
                        }
                    }
                }

                if (strMensagemCritica != string.Empty)
                {
                    await DisplayAlert("ERROS NA MONTAGEM", strMensagemCritica, "Continuar");
                    return false;
                }
                else
                {
                    return true;
                }
            }

            catch(Exception) {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when description, day, driver and vehicle are all given; otherwise it
        /// returns false, with _textoerro listing each missing item on its own line.
        /// </summary>
        bool ValidarDadosDigitados()
        {
            bool retorno = false;
            _textoerro = "";

            if (string.IsNullOrEmpty(txDescricao.Text))
            {
                _textoerro += "Informe a descrição \n";
                retorno = true;
            }

            if (lstDiaSemana.SelectedIndex == -1)
            {
                _textoerro += "Escolha o dia da semana \n";
                retorno = true;
            }
 
            if (lstCondutor.SelectedIndex == -1)
            {
                _textoerro += "Escolha o condutor \n";
                retorno = true;
            }

            if (lstVeiculo.SelectedIndex == -1)
            {
                _textoerro += "Escolha o veículo \n";
                retorno = true;
            }

            if (retorno)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Fills the vehicle picker sorted by name. A failure shows the connection alert only if no
        /// earlier load has shown it.
        /// </summary>
        private async void ConsultarVeiculos(int id_usuario_administrador)
        {
            try
            {
                veiculocl = await dadosveiculo.GetVeiculoAsync(0, id_usuario_administrador);
                lstVeiculo.ItemsSource = veiculocl.OrderBy(item => item.TX_VEICULO).ToList();
            }

            catch (Exception)
            {
                if (!bolMensApresentada)
                {
                    bolMensApresentada = true;
                    await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
                }
            }
            
        }

        /// <summary>
        /// Fills the driver picker sorted by name. LstListaRota_ItemSelected later finds a driver
        /// in this picker by the displayed name.
        /// </summary>
        private async void ConsultarCondutores(int id_usuario_administrador)
        {
            try
            {
                condutorcl = await dadoscondutor.GetCondutorAsync(id_usuario_administrador);
                lstCondutor.ItemsSource = condutorcl.OrderBy(item => item.TX_CONDUTOR).ToList();
            }

            catch (Exception)
            {
                if (!bolMensApresentada)
                {
                    bolMensApresentada = true;
                    await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
                }
            }
            
        }

        /// <summary>
        /// Reloads the route list sorted by description. With routes present it selects the second
        /// tab; otherwise it warns that there are none. It also runs after a save or delete to
        /// refresh the list.
        /// </summary>
        private async void ConsultarRotas(int id_usuario_administrador)
        {
            try
            {
                rotacl = await dadosrota.GetRotasAdministrador(id_usuario_administrador, true); //Filtra somente as apontadas.
                LstListaRota.ItemsSource = rotacl.OrderBy(item => item.TX_ROTA).ToList();

                if (rotacl.Count > 0)
                {
                    base.SelectedItem = base.Children[1];
                }
                else
                {
                    await DisplayAlert("Atenção", "Ainda não há rotas cadastradas para este administrador.", "Continuar");
                }
            }

            catch (Exception)
            {
                if (!bolMensApresentada)
                {
                    bolMensApresentada = true;
                    await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
                }
            }
        }

        /// <summary>
        /// Fills the compose tab's pick list anew with the pupils and schools of the administrator.
        /// </summary>
        private async void ConsultarTransportados(int id_usuario_administrador)
        {
            // 0 means no region filter.
            int int_regiao = 0;

            try
            {
                // For an automatic route, the region comes from words in the description, and a
                // later check overwrites an earlier one, so a description containing both Norte
                // and Sul gives 2.
                if (in_automatica == 1)
                {
                    if (txDescricao.Text.Contains("Norte"))
                    {
                        int_regiao = 1;
                    }
                    if (txDescricao.Text.Contains("Sul"))
                    {
                        int_regiao = 2;
                    }
                    if (txDescricao.Text.Contains("Leste"))
                    {
                        int_regiao = 3;
                    }
                    if (txDescricao.Text.Contains("Oeste"))
                    {
                        int_regiao = 4;
                    }
                }
                 
                transportado = await dadostransportado.GetTransportadoAsync(0, id_usuario_administrador);
                // Cleared before refilling, so reopening Nova or Editar does not duplicate
                // entries.
                lsttransportadoinstituicao.Clear();

                if (int_regiao > 0)
                {
                    // With a region, keeps only pupils of that region that have a school.
                    transportado = transportado.Where(item => item.ID_REGIAO == int_regiao && item.ID_INSTITUICAO > 0).ToList();
                }

                //Carga dos dados dos transportados na lista usada na tela.
                foreach (Transportado lertransportado in transportado)
                {
                    lsttransportadoinstituicao.Add(new TransportadoInstituicao
                    {
                        id_instituicao = 0,
                        id_transportado = lertransportado.ID_TRANSPORTADO,
                        tx_descricao = lertransportado.NOME_ALUNO
                    });
                }

                //Consiste instituições externas do usurário administrador
                instituicao = await dadosinstituicao.GetInstituicoesAsync(intIdUsuario, true);

                // Schools are added after all pupils, so they appear at the end of the pick list.
                foreach (InstituicaoCL lerintituicao in instituicao)
                {
                    lsttransportadoinstituicao.Add(new TransportadoInstituicao
                    {
                        id_instituicao = lerintituicao.ID_INSTITUICAO,
                        id_transportado = 0,
                        tx_descricao = lerintituicao.TX_DESCRICAO
                    });
                }
                // The same collection instance is rebound, and the Clear and Add calls above also
                // reach the list through ObservableCollection notifications.
                LstTransportadoRota.ItemsSource = lsttransportadoinstituicao;
            }

            catch (Exception)
            {
                if (!bolMensApresentada)
                {
                    bolMensApresentada = true;
                    await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
                }
            }
        }

        /// <summary>
        /// Loads the stored stops of a route into the working list and its mirror, pupils from the
        /// first query and schools from the second, keeping their stored sequence and boarding
        /// order. Each entry carries its record id in Id_TransportadoRota, so Gravar updates rather
        /// than adds it. It then sets the next sequence and shows both lists.
        /// </summary>
        private async void ConsultarTransportadosNaRota(int intcodigorota)
        {
            try
            {
                transportadorota = await dadostransportadorota.GetTransportadoDaRotaAsync(intcodigorota, true);
                // Fresh collections drop the previous route's stops and any queued deletions.
                rotaordemembarque = new ObservableCollection<RotaOrdemEmbarque>();
                rotaordemembarque_bkp = new ObservableCollection<RotaOrdemEmbarqueBKP>();
                rotaordemembarque_excluir = new ObservableCollection<RotaOrdemEmbarque_Excluir>();
                int intSEQ = 0;

                //Carga dos dados dos transportados na rota na lista usada na tela.
                foreach (TransportadoRota itemretorno in transportadorota)
                {
                    // Two per record, matching the 2, 4, 6 numbering.
                    intSEQ += 2;

                    if (itemretorno.ID_TRANSPORTADO > 0)
                    {
                        // One service call per pupil record to get the pupil's id and name.
                        transportado = await dadostransportado.GetTransportadoAsync(itemretorno.ID_TRANSPORTADO, intIdUsuario);

                        rotaordemembarque.Add(new RotaOrdemEmbarque
                        {
                            Id_TransportadoRota = itemretorno.ID_TRANSPORTADO_ROTA,
                            Id_Transportado = transportado[0].ID_TRANSPORTADO,                            
                            Nome_Aluno = transportado[0].NOME_ALUNO,
                            Sequencia = itemretorno.SEQUENCIA,
                            Id_Instituicao = 0,
                            Ordem_embarque = itemretorno.ORDEM_EMBARQUE
                        });
                        rotaordemembarque_bkp.Add(new RotaOrdemEmbarqueBKP
                        {
                            Id_TransportadoRota_bkp = itemretorno.ID_TRANSPORTADO_ROTA,
                            Id_Transportado_bkp = transportado[0].ID_TRANSPORTADO,
                            Nome_Aluno_bkp = transportado[0].NOME_ALUNO,
                            Sequencia_bkp = itemretorno.SEQUENCIA,
                            Id_Instituicao_bkp = 0,
                            ordem_embaque__bkp = itemretorno.ORDEM_EMBARQUE
                        }); 
                    }    
                }

                transportadorota = await dadostransportadorota.GetTransportadoDaRotaAsync(intcodigorota, false);

                foreach (TransportadoRota itemretorno in transportadorota)
                {
                    // One service call per school record to get its name, which is shown in the
                    // same Nome_Aluno column as pupil names.
                    instituicaoCodigo = await dadosinstituicao.GetInstituicaoCodigoAsync(itemretorno.ID_INSTITUICAO);

                    rotaordemembarque.Add(new RotaOrdemEmbarque
                    {
                        Id_TransportadoRota = itemretorno.ID_TRANSPORTADO_ROTA,
                        Id_Transportado = 0,
                        Nome_Aluno = instituicaoCodigo.TX_DESCRICAO,
                        Sequencia = itemretorno.SEQUENCIA,
                        Id_Instituicao = instituicaoCodigo.ID_INSTITUICAO,
                        Ordem_embarque = itemretorno.ORDEM_EMBARQUE
                    });
                    rotaordemembarque_bkp.Add(new RotaOrdemEmbarqueBKP
                    {
                        Id_TransportadoRota_bkp = itemretorno.ID_TRANSPORTADO_ROTA,
                        Id_Transportado_bkp = 0,
                        Nome_Aluno_bkp = instituicaoCodigo.TX_DESCRICAO,
                        Sequencia_bkp = itemretorno.SEQUENCIA,
                        Id_Instituicao_bkp = instituicaoCodigo.ID_INSTITUICAO,
                        ordem_embaque__bkp = itemretorno.ORDEM_EMBARQUE
                    });
                    intSEQ += 2;
                }

                // Example: 3 pupils and 1 school give intSEQ 8 and next 10, the slot after stops 2
                // to 8.
                intpRroximaSequencia = (intSEQ + 2);
                EntInformada.Text = intpRroximaSequencia.ToString();

                // Both lists get a separate sorted copy in stored sequence order; the collections
                // themselves keep load order, pupils first.
                LstTransportadoNaRota.ItemsSource = rotaordemembarque.OrderBy(item => item.Sequencia).ToList();
                LstTransportadoConsulta.ItemsSource = rotaordemembarque.OrderBy(item => item.Sequencia).ToList();

                SelecionarUltimoLista(intCodigoRota);
            }

            catch (Exception)
            {
               // Unlike the other loads, this alert ignores bolMensApresentada and shows on every
               // failure.
               await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
            }
        }

        /// <summary>
        /// Adds the tapped pupil or school as a stop at the sequence typed in EntInformada, then
        /// renumbers all stops. The new entry goes into the mirror with the typed number, so an odd
        /// number sorts it between neighbours; the working list is rebuilt from the sorted mirror,
        /// and the mirror from the working list. Example: stops 2, 4, 6 and typed 3 sort as 2, 3,
        /// 4, 6 and become 2, 4, 6, 8 with the new stop second, and next moves from 8 to 10.
        /// </summary>
        private async void LstTransportadoRota_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var transportado = e.SelectedItem as TransportadoInstituicao;
            // Null arrives when the selection is reset, so resetting it later in this handler does
            // not add a stop.
            if (transportado == null)
                return;

            try
            {
                int intAluno = 0;
                int intinstituicao = 0;

                // An empty entry means the stop is appended at the end.
                if(EntInformada.Text == string.Empty)
                {
                    EntInformada.Text = intpRroximaSequencia.ToString();
                }

                // An even number below the next sequence is an existing stop's number and is
                // refused. 0 skips this check and sorts before 2, making the new stop the first.
                if (int.Parse(EntInformada.Text) > 0)
                {
                    if ((int.Parse(EntInformada.Text) % 2) == 0 && (int.Parse(EntInformada.Text) < intpRroximaSequencia))
                    {
                        await DisplayAlert("Atenção", "Sequencia escolhida já está em uso.", "Continuar");
                        LstTransportadoRota.SelectedItem = -1;
                        return;
                    }
                }

                //Verifica se a instituição e ou transportado já foi escolhido anteriormente.
                if (transportado.id_transportado > 0)
                {
                    intAluno = transportado.id_transportado;
                }
                else
                {
                    intinstituicao = transportado.id_instituicao;
                }

                // 0 means no stop yet, as on a new route, so numbering starts at 2 with empty
                // lists.
                if (intpRroximaSequencia == 0)
                {
                    intpRroximaSequencia = 2;
                    rotaordemembarque = new ObservableCollection<RotaOrdemEmbarque>();
                    rotaordemembarque_bkp = new ObservableCollection<RotaOrdemEmbarqueBKP>();
                }

                if (intinstituicao > 0)
                {
                    if (rotaordemembarque.Any(p => p.Id_Instituicao == intinstituicao))
                    {
                        await DisplayAlert("Atenção", "A instituição " + transportado.tx_descricao + " já se contra na rota.", "Continuar");
                    }
                }

                // A pupil already on the route is refused and the selection is cleared.
                if (intAluno > 0)
                {
                    if (rotaordemembarque.Any(p => p.Id_Transportado == intAluno))
                    {
                        await DisplayAlert("Atenção", "O transportado " + transportado.tx_descricao + " já se contra na rota.", "Continuar");
                        LstTransportadoRota.SelectedItem = null;
                        return;
                    }
                }
                                
                // A number above the next free one is lowered to it, which appends the stop.
                if (intpRroximaSequencia < int.Parse(EntInformada.Text))
                {
                    EntInformada.Text = intpRroximaSequencia.ToString();
                }
                
                // Id_TransportadoRota_bkp 0 marks the stop as not yet stored; GravarTransportados
                // reads this for school stops.
                rotaordemembarque_bkp.Add(new RotaOrdemEmbarqueBKP
                {
                    Id_TransportadoRota_bkp = 0,
                    Id_Transportado_bkp = intAluno,
                    Nome_Aluno_bkp = transportado.tx_descricao,
                    Sequencia_bkp = int.Parse(EntInformada.Text),
                    Id_Instituicao_bkp = intinstituicao,
                    ordem_embaque__bkp = intOrdemEmbarque
                });

                int sequencia_gravar = 0;
                rotaordemembarque = new ObservableCollection<RotaOrdemEmbarque>();

                // Renumbers in sorted order: the first entry gets 2, each following one 2 more.
                foreach (RotaOrdemEmbarqueBKP listaatualizada_bkp in rotaordemembarque_bkp.OrderBy(itembkp => itembkp.Sequencia_bkp).ToList())
                {
                    sequencia_gravar += 2;
                    
                    rotaordemembarque.Add(new RotaOrdemEmbarque
                    {
                        Id_TransportadoRota = listaatualizada_bkp.Id_TransportadoRota_bkp,
                        Id_Transportado = listaatualizada_bkp.Id_Transportado_bkp,
                        Nome_Aluno = listaatualizada_bkp.Nome_Aluno_bkp,
                        Sequencia = sequencia_gravar,
                        Id_Instituicao = listaatualizada_bkp.Id_Instituicao_bkp,
                        Ordem_embarque = listaatualizada_bkp.ordem_embaque__bkp
                    });
                }

                // The mirror is rebuilt in the same sorted order as the working list, so both line
                // up position for position, as the removal handler requires.
                rotaordemembarque_bkp = new ObservableCollection<RotaOrdemEmbarqueBKP>();
                foreach (RotaOrdemEmbarque listaatualizada in rotaordemembarque.OrderBy(itembkp => itembkp.Sequencia).ToList())
                {                    
                    rotaordemembarque_bkp.Add(new RotaOrdemEmbarqueBKP
                    {
                        Id_TransportadoRota_bkp = listaatualizada.Id_TransportadoRota,
                        Id_Transportado_bkp = listaatualizada.Id_Transportado,
                        Nome_Aluno_bkp = listaatualizada.Nome_Aluno,
                        Sequencia_bkp = listaatualizada.Sequencia,
                        Id_Instituicao_bkp = listaatualizada.Id_Instituicao,
                        ordem_embaque__bkp = listaatualizada.Ordem_embarque
                    });
                }

                LstTransportadoNaRota.ItemsSource = rotaordemembarque.OrderBy(item => item.Sequencia).ToList();

                // One more stop, so the next sequence grows by 2.
                intpRroximaSequencia += 2;
                EntInformada.Text = intpRroximaSequencia.ToString();

                SelecionarUltimoLista(intCodigoRota);
                LstTransportadoRota.SelectedItem = -1;
            }

            catch (Exception)
            {
                await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
            }
        }

        /// <summary>
        /// After confirmation, removes the tapped stop. It finds the stop by sequence in the
        /// working list, queues its record id for deletion if it is stored, and removes the entry
        /// at the same position from the mirror. Both lists are then renumbered as when adding.
        /// </summary>
        private async void LstTransportadoNaRota_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var transportadorota = e.SelectedItem as RotaOrdemEmbarque;
            if (transportadorota == null)
                return;

            int intv = transportadorota.Sequencia;
            string auxsequencia = intv.ToString();

            //Retira o item da rota
            bool resp = await DisplayAlert("Confirmação", "Retirar " + transportadorota.Nome_Aluno + " da rota ?", "Sim", "Não");

            if (resp)
            {
                try
                {
                    //Vericar se registro não é novo e existe no banco de dados antes de colocar na lista para excluir.
                
                    int intIndex = 0;
                    // intIndex ends as the 1-based position of the matching stop.
                    foreach (RotaOrdemEmbarque nomeExcluir in rotaordemembarque)
                    {    
                        intIndex = intIndex + 1;
                        if (auxsequencia == nomeExcluir.Sequencia.ToString())
                        {
                            // A new stop (record id 0) has nothing stored, so nothing is queued.
                            if (nomeExcluir.Id_TransportadoRota > 0)
                            {
                                rotaordemembarque_excluir.Add(new RotaOrdemEmbarque_Excluir {
                                    Id_TransportadoRota_excluir = nomeExcluir.Id_TransportadoRota
                                });
                            }
                            break;
                        }
                    }

                    // Works because the mirror holds the stops in the same order as the working
                    // list; both are built in the same order on load and after each change.
                    rotaordemembarque_bkp.RemoveAt(intIndex -1);
                    int sequencia_gravar = 0;
                    rotaordemembarque = new ObservableCollection<RotaOrdemEmbarque>();

                    foreach (RotaOrdemEmbarqueBKP listaatualizada_bkp in rotaordemembarque_bkp.OrderBy(itembkp => itembkp.Sequencia_bkp).ToList())
                    {                    
                        sequencia_gravar += 2;
                    
                        rotaordemembarque.Add(new RotaOrdemEmbarque
                        {
                            Id_TransportadoRota = listaatualizada_bkp.Id_TransportadoRota_bkp,
                            Id_Transportado = listaatualizada_bkp.Id_Transportado_bkp,
                            Nome_Aluno = listaatualizada_bkp.Nome_Aluno_bkp,
                            Sequencia = sequencia_gravar,
                            Id_Instituicao = listaatualizada_bkp.Id_Instituicao_bkp,
                            Ordem_embarque = listaatualizada_bkp.ordem_embaque__bkp
                        });
                    }

                    rotaordemembarque_bkp = new ObservableCollection<RotaOrdemEmbarqueBKP>();
                    foreach (RotaOrdemEmbarque listaatualizada in rotaordemembarque.OrderBy(itembkp => itembkp.Sequencia).ToList())
                    {
                        rotaordemembarque_bkp.Add(new RotaOrdemEmbarqueBKP
                        {
                            Id_TransportadoRota_bkp = listaatualizada.Id_TransportadoRota,
                            Id_Transportado_bkp = listaatualizada.Id_Transportado,
                            Nome_Aluno_bkp = listaatualizada.Nome_Aluno,
                            Sequencia_bkp = listaatualizada.Sequencia,
                            Id_Instituicao_bkp = listaatualizada.Id_Instituicao,
                            ordem_embaque__bkp = listaatualizada.Ordem_embarque
                        });
                    }

                    LstTransportadoNaRota.ItemsSource = rotaordemembarque.OrderBy(item => item.Sequencia).ToList();
                    int indRefazer = 0;
                    // Example: removing one of 4 stops leaves 3, numbered 2, 4, 6, and the next
                    // sequence 8.
                    indRefazer = (rotaordemembarque.Count * 2) + 2;

                    intpRroximaSequencia = indRefazer;
                    EntInformada.Text = indRefazer.ToString();
                }

                catch (Exception)
                {
                    await DisplayAlert("Atenção", "Erro ao montar a rota. Repita o procedimento.", "Continuar");
                }
            }
        }

        /// <summary>
        /// Shows a stored route. It selects the route's driver, vehicle and day in the pickers,
        /// copies its fields into the form state, starts loading its stops, and opens the first tab
        /// read-only with Editar enabled.
        /// </summary>
        private async void LstListaRota_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            int idx = 0;

            var rota = e.SelectedItem as RotaCL;
            if (rota == null)
                return;

            try
            {
                condutorConsulta = await dadoscondutor.GetCondutorCodigoAsync(rota.ID_CONDUTOR);
                string strCondutor = condutorConsulta.TX_CONDUTOR;

                idx = 0;
                // Matches by displayed name, setting SelectedIndex at each step so the change
                // handler stores the id of the final pick. The first entry with that name wins;
                // with no match, the loop ends on the last entry.
                foreach (string textoCondutor in lstCondutor.Items)
                {
                    lstCondutor.SelectedIndex = idx;
                    if (strCondutor == lstCondutor.Items[lstCondutor.SelectedIndex])
                    {
                        break;
                    }
                    idx++;
                }

                // The vehicle is fetched by id, and the name of the first result is matched
                // against the picker the same way as the driver.
                veiculocl = await dadosveiculo.GetVeiculoAsync(rota.ID_VEICULO, intIdUsuario);
                string strVeiculo = veiculocl[0].TX_VEICULO;

                idx = 0;
                foreach (string textoVeiculo in lstVeiculo.Items)
                {
                    lstVeiculo.SelectedIndex = idx;
                    if (strVeiculo == lstVeiculo.Items[lstVeiculo.SelectedIndex])
                    {
                        break;
                    }
                    idx++;
                }

                idx = 0;
                // Position plus one is taken as the day id: ID_DIA_SEMANA 3 selects index 2.
                foreach (string textoDiaSemana in lstDiaSemana.Items)
                {
                    lstDiaSemana.SelectedIndex = idx;
                    if (rota.ID_DIA_SEMANA == idx + 1)
                    {
                        break;
                    }
                    idx++;
                } 
                
                intCodigoRota = rota.ID_ROTA;
                txDescricao.Text = rota.TX_ROTA;
                // in_automatica, intano and intgeradoano are kept so that Gravar writes them back
                // unchanged.
                in_automatica = rota.IN_AUTOMATICA;
                intano = rota.ANO;
                intgeradoano = rota.GERADO_ANO;
                // Not awaited, so the stop lists fill after this handler has moved on.
                ConsultarTransportadosNaRota(intCodigoRota);
                base.CurrentPage = base.Children[0];

                // Marks the form as a stored route, so the next Gravar updates it.
                blnAlterar = true;
                DesabilitarCampos();
                BtnEditarRota.IsEnabled = true;
                LstListaRota.SelectedItem = -1;
            }

            catch (Exception)
            {
               await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
            }
        }

        /// <summary>
        /// Unlocks the shown route for changes, loads the pick list, turns Nova into CANCELAR, and
        /// makes the compose tab the second tab.
        /// </summary>
        private void BtnEditarRota_Clicked(object sender, EventArgs e)
        {
            HabilitarCampos();
            ConsultarTransportados(intIdUsuario);
            this.BtnNovaRota.Text = "CANCELAR";

            BtnGravaRota.IsEnabled = true;
            BtnExcluirRota.IsEnabled = true;
            BtnEditarRota.IsEnabled = false;

            // Adding a tab and then removing index 1 when there are three replaces the second tab
            // with the new one, keeping two tabs.
            Children.Add(TabComporRota);
            if (Children.Count > 2)
            {
                Children.RemoveAt(1);
            }

            base.SelectedItem = base.Children[1];
        }

        /// <summary>
        /// Acts as Nova or as CANCELAR depending on the button's current text.
        /// </summary>
        private void BtnNovaRota_Clicked(object sender, EventArgs e)
        {
            base.SelectedItem = base.Children[1];

            if (BtnNovaRota.Text == "Nova")
            {
                this.BtnNovaRota.Text = "CANCELAR";
                LimparDados();
                HabilitarCampos();
                ConsultarTransportados(intIdUsuario);
                // fraRota2 and lblTransp are hidden while a new route is being built; LimparDados
                // and the cancel branch show them again.
                fraRota2.IsVisible = false;
                lblTransp.IsVisible = false;

                BtnGravaRota.IsEnabled = true;
                BtnExcluirRota.IsEnabled = false;
                BtnEditarRota.IsEnabled = false;

                lstDiaSemana.Focus();

                Children.Add(TabComporRota);
                if (Children.Count > 2)
                {
                    Children.RemoveAt(1);
                }

                base.SelectedItem = base.Children[0];
            }
            else
            {
                // Cancel discards all unsaved changes, including queued stop deletions, and brings
                // back the query tab.
                LimparDados();

                lblTransp.IsVisible = true;
                fraRota2.IsVisible = true;

                Children.Add(TabConsultaRota);
                if (Children.Count > 2)
                {
                    Children.RemoveAt(1);
                }
                //Quando clica em cancelar
                this.BtnNovaRota.Text = "Nova";

                BtnGravaRota.IsEnabled = false;

                base.SelectedItem = base.Children[1];
            }
        }

        /// <summary>
        /// Saves the form in order: field check, connection check, pupil and school check, then
        /// adding or updating the route row and handing the stops to GravarTransportados. The
        /// button is disabled at the start to block repeated taps and re-enabled on each early exit
        /// or failure.
        /// </summary>
        private async void BtnGravaRota_Clicked(object sender, EventArgs e)
        {
            try
            {          
                BtnGravaRota.IsEnabled = false;

                if (!ValidarDadosDigitados())
                {
                    await DisplayAlert("Atenção", _textoerro, "Continuar");
                    BtnGravaRota.IsEnabled = true;
                    return;
                }
                else
                {
                    if(! await internetAcesso.ChecarInternetDisponivel())
                    {
                        await DisplayAlert("Atenção", "Internet indisponível, verifique a conexão e clique em gravar novaente.", "Continuar");
                        BtnGravaRota.IsEnabled = true;
                        return;
                    }

                    if (await ValidarEscolaAluno())
                    {
                        // intCodigoRota is 0 for a new route; the stored id comes back only
                        // through the lookup below.
                        RotaCL novoRotaCL = new RotaCL
                        {
                            ID_ROTA = intCodigoRota,
                            ID_DIA_SEMANA = _intdiasemana,
                            TX_ROTA = txDescricao.Text.Trim(),
                            ID_VEICULO = _intcodveiculo,
                            ID_CONDUTOR = _intcodcondutor,
                            ID_USUARIO_ADMINISTRADOR = intIdUsuario,
                            IN_AUTOMATICA = in_automatica,
                            ANO = intano,
                            GERADO_ANO = intgeradoano
                        };

                        if (!blnAlterar)
                        {
                            await dadosrota.AddRotaAsync(novoRotaCL);
                        }
                        else
                        {
                            await dadosrota.UpdateRotaAsync(novoRotaCL);
                        }

                        // After adding, the new route id is read back by trimmed description and
                        // administrator. If nothing is found, the stops cannot be linked, and the
                        // user is asked to save again.
                        if (intCodigoRota == 0)
                        {
                            descricaorota = await dadosrota.GetRotarDescricaoAsync(txDescricao.Text.Trim(), intIdUsuario);
                            if (descricaorota != null)
                            {
                                intCodigoRota = descricaorota.ID_ROTA;
                            }
                            else
                            {
                                await DisplayAlert("Atenção", "Falha ao gravar dados da rota Clique novamnet em gravar.", "OK");
                                BtnGravaRota.IsEnabled = true;
                                return;
                            }
                        }

                        // Not awaited, so the fields are disabled and the tab swapped while stops
                        // are still being written. GravarTransportados clears or re-enables the
                        // form itself when it ends.
                        GravarTransportados(intCodigoRota);
                        DesabilitarCampos();

                        Children.Add(TabConsultaRota);
                        if (Children.Count > 2)
                        {
                            Children.RemoveAt(1);
                        }
                    }
                    else
                    {
                        // A failed pupil and school check leaves the form open for changes.
                        BtnGravaRota.IsEnabled = true;
                    }
                }
            }

            catch (Exception)
            {
                await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "OK");
                BtnGravaRota.IsEnabled = true;
            }

        }
        
        /// <summary>
        /// Writes the stops of the route: queued deletions first, then each stop in sequence order,
        /// added when new and updated when stored. Success clears the form and reloads the route
        /// list; any failure shows one alert, the rest is not written, and the fields are enabled
        /// again so that Gravar updates the stored route and writes its stops once more.
        /// </summary>
        private async void GravarTransportados(int _idcodrota)
        {
            bool blnErro = false;

            try
            {
                if (await internetAcesso.ChecarInternetDisponivel())
                {
                    // Deletions run first, over a snapshot of the queue.
                    foreach (RotaOrdemEmbarque_Excluir listaatualizada_blk in rotaordemembarque_excluir.ToList())
                    {
                        TransportadoRota apagarTransportadoRota = new TransportadoRota
                        {
                            ID_TRANSPORTADO_ROTA = listaatualizada_blk.Id_TransportadoRota_excluir
                        };

                        await dadostransportadorota.DeletarTransportadoAsync(apagarTransportadoRota);
                    }

                    foreach (RotaOrdemEmbarque listaatualizada in rotaordemembarque.OrderBy(item1 => item1.Sequencia).ToList())
                    {
                        // A pupil stop is matched in the store by pupil and route, not by the
                        // list's record id, to decide between add and update.
                        if (listaatualizada.Id_Transportado > 0)
                        {
                            registrotransportadorota = await dadostransportadorota.GetTransportadoIdRotaIdTransportadoAsync(listaatualizada.Id_Transportado, _idcodrota,true);

                            if (registrotransportadorota == null)
                            {
                                TransportadoRota novoTransportadoRota = new TransportadoRota
                                {
                                    ID_ROTA = _idcodrota,
                                    ID_TRANSPORTADO = listaatualizada.Id_Transportado,
                                    SEQUENCIA = listaatualizada.Sequencia,
                                    ID_INSTITUICAO = listaatualizada.Id_Instituicao,
                                    ORDEM_EMBARQUE = listaatualizada.Ordem_embarque
                                };

                                await dadostransportadorota.AddTransportadoRotaAsync(novoTransportadoRota);
                            }
                            else
                            {
                                TransportadoRota novoTransportadoRota = new TransportadoRota
                                {
                                    ID_TRANSPORTADO_ROTA = listaatualizada.Id_TransportadoRota,
                                    ID_ROTA = _idcodrota,
                                    ID_TRANSPORTADO = listaatualizada.Id_Transportado,
                                    SEQUENCIA = listaatualizada.Sequencia,
                                    ID_INSTITUICAO = listaatualizada.Id_Instituicao,
                                    ORDEM_EMBARQUE = listaatualizada.Ordem_embarque
                                };
                                await dadostransportadorota.UpdateTransportadoRotaAsync(novoTransportadoRota);
                            }
                        }
                        else
                        {
                            // A school stop uses the list's record id: 0 means add, any other
                            // value updates that record.
                            if (listaatualizada.Id_TransportadoRota == 0)
                            {
                                TransportadoRota novoTransportadoRota = new TransportadoRota
                                {
                                    ID_ROTA = _idcodrota,
                                    ID_TRANSPORTADO = 0,
                                    SEQUENCIA = listaatualizada.Sequencia,
                                    ID_INSTITUICAO = listaatualizada.Id_Instituicao
                                };
                                await dadostransportadorota.AddTransportadoRotaAsync(novoTransportadoRota);
                            }
                            else
                            {
                                TransportadoRota novoTransportadoRota = new TransportadoRota
                                {
                                    ID_TRANSPORTADO_ROTA = listaatualizada.Id_TransportadoRota,
                                    ID_ROTA = _idcodrota,
                                    ID_TRANSPORTADO = 0,
                                    SEQUENCIA = listaatualizada.Sequencia,
                                    ID_INSTITUICAO = listaatualizada.Id_Instituicao
                                };
                                await dadostransportadorota.UpdateTransportadoRotaAsync(novoTransportadoRota);
                            }
                        }
                    }

                    if (!blnErro)
                    {
                        BtnNovaRota.Text = "Nova";
                        LimparDados();
                        lblTransp.IsVisible = true;
                        fraRota2.IsVisible = true;
                        await DisplayAlert("Informação", "Todos os dados da rota foram gravados.", "Continuar");
                        // Reloads the route list after the success alert is closed.
                        ConsultarRotas(intIdUsuario);
                        base.SelectedItem = base.Children[1];
                    }
                }
                else
                {
                    // With no connection, nothing is written. blnAlterar true and the enabled
                    // fields make the next Gravar update the route and write the stops again.
                    await DisplayAlert("Atenção", "Internet indisponível, verifique a conexão e clique em novamente em gravar.", "Continuar");
                    blnAlterar = true;
                    HabilitarCampos();
                }
            }

            catch
            {
                await DisplayAlert("Atenção", "Os transportados não foram associados à rota. Por favor, Clique novamente em gravar.", "Continuar");
                blnErro = true;
                blnAlterar = true;
                HabilitarCampos();
            }
        }

        /// <summary>
        /// Switch on selects second boarding (2, red label), off selects first (1, green label).
        /// Only stops added afterwards get the new value.
        /// </summary>
        private void OnOffOrdemEmbarque (object sender, ToggledEventArgs e)
        {
            bool switchCellState = e.Value;

            if (switchCellState)
            {
                LblOrdem.Text = "2º Embarque";
                LblOrdem.TextColor = Color.Red;
                intOrdemEmbarque = 2;
            }
            else
            {
                LblOrdem.Text = "1º Embarque";
                LblOrdem.TextColor = Color.Green;
                intOrdemEmbarque = 1;
            }
        }

        /// <summary>
        /// Writes sequences 2, 4, 6, … to the stored records in the current list order, one update
        /// per stop. A failure stops the loop at that stop and shows an alert; stops before it keep
        /// their new numbers.
        /// </summary>
        private async void AjustarNumneracao(int _intCodigoRota)
        {
            int intSequencia = 0;

            try
            {
                foreach (RotaOrdemEmbarque listaatualizada in rotaordemembarque.OrderBy(item => item.Sequencia).ToList())
                {
                    intSequencia += 2;

                    //Atualiza numeraçao da rota
                    TransportadoRota updateTransportadoRota = new TransportadoRota
                    {
                        ID_TRANSPORTADO_ROTA = listaatualizada.Id_TransportadoRota,
                        ID_ROTA = _intCodigoRota,
                        ID_TRANSPORTADO = listaatualizada.Id_Transportado,
                        SEQUENCIA = intSequencia
                    };
                    await dadostransportadorota.UpdateTransportadoRotaAsync(updateTransportadoRota);
                }
            }

            catch (Exception)
            {
                await DisplayAlert("Atenção", "Erro ao gravar sequencia da rota. Repita a operação.", "Continuar");
            }
        }

        /// <summary>
        /// Scrolls the stop list to its last item. Any failure, such as an unset items source, is
        /// ignored.
        /// </summary>
        private void SelecionarUltimoLista(int _intCodigoRota)
        {
            try
            {
                var numbers = LstTransportadoNaRota.ItemsSource.Cast<object>();
                var lastNumber = numbers.LastOrDefault();

                LstTransportadoNaRota.ScrollTo(lastNumber, ScrollToPosition.End, true);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// After confirmation, deletes all stop records of the route and then the route itself,
        /// restores the query tab, clears the form and reloads the route list.
        /// </summary>
        private async void BtnExcluiRota_Clicked(object sender, EventArgs e)
        {
            bool resp = await DisplayAlert("Atenção", "Os transportados serão desvinculados da rota. Confirma? ", "Sim", "Não");

            if (resp)
            {      
                try
                {
                    // Stop records are removed first, so none is left with the id of the removed
                    // route.
                    await dadostransportadorota.DeletarTransportadoCodigoRotaoAsync(intCodigoRota);

                    RotaCL apagarRota = new RotaCL
                    {
                        ID_ROTA = intCodigoRota
                    };
                    await dadosrota.DeletarRotaAsync(apagarRota);

                    BtnExcluirRota.IsEnabled = false;
                    BtnGravaRota.IsEnabled = false;

                    Children.Add(TabConsultaRota);
                    
                    if (Children.Count > 2)
                    {
                        Children.RemoveAt(1);
                    }

                    Children.Skip(1);
                    BtnNovaRota.Text = "Nova";

                    DesabilitarCampos();
                    base.SelectedItem = base.Children[1];

                    LimparDados();
                    fraRota2.IsVisible = true;
                    lblTransp.IsVisible = true;
                    ConsultarRotas(intIdUsuario);

                    await DisplayAlert("Rota", "Todos os dados removidos.", "Continuar");
                }

                catch (Exception)
                {
                    // On failure the form is left as it was, so the user can confirm the removal
                    // again.
                    await DisplayAlert("Atenção", "Erro ao remover a rota. Por favor, repita o processo.", "Continuar");
                }
            }
        }
    }
}
