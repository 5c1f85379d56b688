/*
 * Lets a responsible person or an administrator schedule and remove day-level absence notices for
 * transported students. The constructor binds the page to itself, then starts the status-list and
 * student-list loads without awaiting them. The student load fetches the server date first and
 * then the list of notices. Choosing a student narrows the status picker by that student's weekday
 * flags. The button checks the choices, looks for an existing notice on the picked date and saves
 * a new record; tapping a listed notice offers to delete it. Fields such as intIdTransportado,
 * intIdStatusAusencia and idTransportadoRetiradoRota carry the current selection between handlers,
 * and IsLoading drives the busy indicator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using VelnoZa.Models;
using VelnoZa.Service;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RestringirTransportado : TabbedPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Notices dated on or after the server's current date, shown in lvAluno; it is cleared and
        /// refilled by ConsultarRestricoes.
        /// </summary>
        public ObservableCollection<ApresentarRestricao> ListaJaInformados { get; }
        DadosTabStatusAusencia dadostabstatusausencia;
        DadosTransportado dadostransportado = null;
        /// <summary>
        /// Server date and time, replaced on each load; its DATA_ATUAL sets the weekday check when
        /// a student is chosen and the cutoff for listed notices.
        /// </summary>
        Models.DatHoraBD datahorabd;
        DadosAdministrador dadosadministrador;
        DadosResponsavelNomeTransportadoNome dadosresponsavelnometransportadonome;
        DadosTransportadoRetiradoRota dadostransportadoretiradorota = null;
        DadosTransportadoResponsavel dadostransportadoresponsavel;

        List<Transportado> transportado;
        List<Transportado> lstalunoescolhido;
        List<StatusAusencia> Lststatusausencia;
        List<TransportadoResponsavel> lsttransportadoresponsavel;
        List<TransportadoRetiradoRota> lsttransportadoretiradorota;
        List<ResponsavelNomeTransportadoNome> lstresponsavelnometransportadonome;
        /// <summary>
        /// Static, so it is shared by every instance of this page; the constructor replaces it, and
        /// it holds at most the single "Ausente Dia" entry.
        /// </summary>
        private static ObservableCollection<StatusAusencia> Lststatusausencia_foradia { get; set; }
        /// <summary>
        /// Every date sent to the server or shown in the list uses this day-month-year pattern with
        /// dashes.
        /// </summary>
        private String formato = "dd-MM-yyyy";
        /// <summary>
        /// Taken once at construction and used only by OnDateSelected to limit the range of the
        /// date picker.
        /// </summary>
        private DateTime dHoje = DateTime.Now;

        private bool isLoading = false;
        int intIdStatusAusencia;
        int intIdTransportado;
        int idTransportadoRetiradoRota;
        int intResponsavel;
        bool blnAdministrador;
        bool blnExcluido;
        /// <summary>
        /// The flag decides whether _codigoresponsavel is queried as a responsible person or as an
        /// administrator in ConsultarTransportadoResponsavel and ConsultarRestricoes.
        /// </summary>
        public RestringirTransportado(int _codigoresponsavel, bool blnadmsimnao)
        {  
            InitializeComponent();
            App.AtivaTread = false;
            datahorabd = new Models.DatHoraBD();            
            // Binding the page to itself lets the XAML bind directly to IsLoading and
            // ListaJaInformados.
            this.BindingContext = this;
            if (blnadmsimnao)
            {
                blnAdministrador = true;
            }
            else { blnAdministrador = false; }

            intResponsavel = _codigoresponsavel;
            ListaJaInformados = new ObservableCollection<ApresentarRestricao>();
            Lststatusausencia_foradia = new ObservableCollection<StatusAusencia>();
            lvAluno.ItemsSource = ListaJaInformados;

            dadostabstatusausencia = new DadosTabStatusAusencia();
            dadostransportado = new DadosTransportado();
            dadostransportadoretiradorota = new DadosTransportadoRetiradoRota();
            dadosresponsavelnometransportadonome = new DadosResponsavelNomeTransportadoNome();
            dadostransportadoresponsavel = new DadosTransportadoResponsavel();
            dadosadministrador = new DadosAdministrador();
            //Funcoes basicas inicial
            mostrar();
           
            // Both loads are async void and start without being awaited, so they run in parallel
            // and their order of completion is not fixed.
            ConsultarStatusAusencia();
            ConsultarTransportadoResponsavel();
           
        }        
        /// <summary>
        /// Returning true consumes the hardware back button, so this page cannot be popped that
        /// way.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// IsLoading raises its change through this event so the bound loading indicator updates.
        /// </summary>
        public void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
       
        void txResponsavel_OnTextChanged(object sender, TextChangedEventArgs e)
        {

        }

        void txTransportado_OnTextChanged(object sender, TextChangedEventArgs e)
        {
          
        }
        void txRestricao_OnTextChanged(object sender, TextChangedEventArgs e)
        {

        } 
        void txProcessadoSimNao_OnTextChanged(object sender, TextChangedEventArgs e)
        {

        }
        /// <summary>
        /// Only stores the status ID for a real selection; a reset to -1 by limparDados keeps the
        /// previous value in intIdStatusAusencia.
        /// </summary>
        private void lstRestricao_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstRestricao.SelectedIndex >= 0)
            {
                var strescolhido = lstRestricao.SelectedItem as StatusAusencia;
                intIdStatusAusencia = strescolhido.ID_STATUS_AUSENCIA;
            }
        }
        /// <summary>
        /// Reloads the chosen student and checks that student's flag for the current server
        /// weekday. If no flag is 1, the status picker is cut down to the single "Ausente Dia"
        /// option; otherwise the full status list is loaded again.
        /// </summary>
        private async void lstAluno_SelectedIndexChanged(object sender, EventArgs e)
        {
            bool blbCarregaTodas = false;
            if (lstAluno.SelectedIndex >= 0)
            {
                var transportado = lstAluno.SelectedItem as TransportadoResponsavel;
                intIdTransportado = transportado.ID_TRANSPORTADO;

                try
                {
                    lstalunoescolhido = await dadostransportado.GetTransportadoAsync(intIdTransportado, 0);
                }
                catch
                {
                    await DisplayAlert("Sem acesso", "Falha ao consutar os dados. Favor repetir o procedimento.", "Continuar");
                    return;
                }
                if (lstalunoescolhido.Count>0) {
                    // DayOfWeek maps Sunday to 0 and Monday to 1 through Saturday at 6. This uses
                    // the server date, not the picker date, so on a Wednesday (3) only
                    // IN_QUARTA_IDA_VOLTA is tested. Sunday matches no case and leaves the flag
                    // false.
                    int intdiaSemana = (int)Convert.ToDateTime(datahorabd.DATA_ATUAL).DayOfWeek;

                    foreach (var leituralista in lstalunoescolhido)                    
                    {
                        switch (intdiaSemana)
                        {
                            case 1:
                                if (leituralista.IN_SEGUNDA_IDA_VOLTA == 1) { blbCarregaTodas = true; }
                                break;
                            case 2:
                                if (leituralista.IN_TERCA_IDA_VOLTA == 1) { blbCarregaTodas = true; }
                                break;
                            case 3:
                                if (leituralista.IN_QUARTA_IDA_VOLTA == 1) { blbCarregaTodas = true; }
                                break;
                            case 4:
                                if (leituralista.IN_QUINTA_IDA_VOLTA == 1) { blbCarregaTodas = true; }
                                break;
                            case 5:
                                if (leituralista.IN_SEXTA_IDA_VOLTA == 1) { blbCarregaTodas = true; }
                                break;
                            case 6:
                                if (leituralista.IN_SABADO_IDA_VOLTA == 1) { blbCarregaTodas = true; }
                                break;
                        }
                    }
                    // Any record with the weekday flag at 1 is enough to load every status; the
                    // weekday is never matched when the list is empty.
                    if(!blbCarregaTodas)
                    {
                        Lststatusausencia_foradia.Clear();
                        // This status is built locally with ID 1 and is preselected, and that
                        // selection sets intIdStatusAusencia through
                        // lstRestricao_SelectedIndexChanged.
                        Lststatusausencia_foradia.Add(new StatusAusencia { ID_STATUS_AUSENCIA = 1, TX_STATUS = "Ausente Dia" });
                        lstRestricao.ItemsSource = Lststatusausencia_foradia.OrderBy(item => item.TX_STATUS).ToList();
                        lstRestricao.SelectedIndex = 0;
                    }
                    else
                    {
                        ConsultarStatusAusencia();
                    }
                }
            }
        }
        private async void BtnInformar_Clicked(object sender, EventArgs e)
        {
            // The button stays disabled while the checks and dialogs run, and every early return
            // enables it again.
            BtnInformar.IsEnabled = false;
            if(lstRestricao.SelectedIndex == -1)
            {
                await DisplayAlert("ATENÇÃO!", "Favor escolher uma situação na lista.", "Continuar"); BtnInformar.IsEnabled = true;
                return;
            }
            if(lstAluno.SelectedIndex==-1)
            {
                await DisplayAlert("ATENÇÃO!", "Favor escolher uma aluno na lista.", "Continuar"); BtnInformar.IsEnabled = true;
                return;
            }

            intIdTransportado = (lstAluno.SelectedItem as TransportadoResponsavel).ID_TRANSPORTADO; // o aluno escolhido, não o da última linha tocada na lista
            // Only one notice is allowed per student per day. The check also stores the existing
            // record's ID in idTransportadoRetiradoRota, and it returns false when the query
            // fails.
            if(await ExisteRestricaoDiaTransportado()==true)
            {
                await DisplayAlert("Atenção", "SOMENTE UM AVISO é permitido por dia. Se desejar trocar o tipo de avso, clque na lista, confirme a exclusão e inclua o novo.", "Continuar");
                BtnInformar.IsEnabled = true;
                return;
            }
            // Picker.Items holds the display strings of the bound items, so the message shows the
            // status and student names. The picked date goes through a string in the device
            // culture and is then formatted as dd-MM-yyyy.
            String strApresentar = "Confirma o registro de informação " + lstRestricao.Items[lstRestricao.SelectedIndex].ToString() + " para " + lstAluno.Items[lstAluno.SelectedIndex].ToString() + " para a data " + Convert.ToDateTime(pckData.Date.ToString()).ToString(formato) + " ?";
            bool resp = await DisplayAlert("ATENÇÃO!", strApresentar, "Sim", "Não");
               
            if (resp == false) { BtnInformar.IsEnabled = true; return; }
            
            try
            {
                // Fetches the student again to get the institution and name that are stored with
                // the notice; index 0 is used as the single result.
                transportado = await dadostransportado.GetTransportadoAsync(intIdTransportado, 0);
            }
            catch
            {
                await DisplayAlert("Sem acesso", "Falha ao consutar os dados. Favor repetir o procedimento.", "Continuar");
                BtnInformar.IsEnabled = true;
                return;
            }
            GravarRegistroInformacao(intIdTransportado, intIdStatusAusencia, pckData.Date.ToString(), transportado[0].ID_INSTITUICAO, transportado[0].NOME_ALUNO, lstRestricao.Items[lstRestricao.SelectedIndex].ToString());
            
           BtnInformar.IsEnabled = true;
        }
        /// <summary>
        /// Builds a notice for the chosen day and sends it to the server. On success it hides the
        /// loader, confirms, clears both pickers and reloads the list; on failure it shows a
        /// connection alert. The retirar call at the end runs on both paths.
        /// </summary>
        private async void GravarRegistroInformacao(int _idTransportado, int _id_status_ausencia, String _DataSuspensao, int _id_instituicao, String _nome_aluno, String _tx_status)
        {            
            mostrar();
            try {
                var novotransportadoRetiradoRota = new TransportadoRetiradoRota()
                {
                    ID_TRANSPORTADO = _idTransportado,
                    ID_INSTITUICAO = _id_instituicao,
                    NOME_ALUNO = _nome_aluno,
                    DATA_SUSPENSAO = Convert.ToDateTime(_DataSuspensao).ToString(formato),                    
                    ID_STATUS_AUSENCIA = _id_status_ausencia,
                    TX_STATUS = _tx_status,
                    ORIGEM = 1
                };                

                await dadostransportadoretiradorota.AddTransportadoRetiradoRotaAsync(novotransportadoRetiradoRota);
                retirar();
                await DisplayAlert("Informação", "A data foi programada com sucesso.", "Continuar");
                limparDados();
                ConsultarRestricoes();
            }
            catch
            {
                await DisplayAlert("Verifique Conexão", "Infelizmente ocorreu um problema ao gravar o registro. Favor repetir o processo.", "Continuar");
            }
            retirar();
        }

        /// <summary>
        /// Nothing is handled for this list's selection.
        /// </summary>
        void LstListaTranspRota_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {

        }
        /// <summary>
        /// Tapping a listed notice goes straight to the removal confirmation. A null item, raised
        /// when the selection is cleared, is ignored.
        /// </summary>
        private void lvAluno_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as ApresentarRestricao;
            if (item == null) { return; }
            intIdTransportado = item.idTransportado;
            idTransportadoRetiradoRota = item.idtransportadoretiradorota;
            RemoverInformacao();
        }
        /// <summary>
        /// Asks for confirmation and deletes the notice whose ID lvAluno_ItemSelected stored; only
        /// that ID is filled in on the record that is sent. Declining reloads the list, which also
        /// clears the tapped row.
        /// </summary>
        private async void RemoverInformacao()
        {
            try {
                String strApresentar = "Confirma a retirada da programação ?";
                bool resp = await DisplayAlert("ATENÇÃO!", strApresentar, "Sim", "Não");
                if (resp == false) { ConsultarRestricoes(); return; }

                // Setting blnExcluido tells ConsultarRestricoes not to show the usage alert if the
                // deletion leaves the list empty; ConsultarRestricoes then sets it back to false.
                blnExcluido = true;
                
                var apagarRetiradoRota = new TransportadoRetiradoRota()
                {
                    ID_TRANSPORTADO_RETIRADO_ROTA = idTransportadoRetiradoRota                    
                };
                await dadostransportadoretiradorota.DeletarTransporadoRetiradoRotaAsync(apagarRetiradoRota);                
                ConsultarRestricoes();
                await DisplayAlert("Informação", "Programação retirada com sucesso.", "Continuar");
                blnExcluido = true;
                limparDados();
            }
            catch
            {
                await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
            }
        }
        /// <summary>
        /// Loads the server date first, so the weekday check in lstAluno_SelectedIndexChanged has a
        /// date, then the students for this user, sorted by name.
        /// </summary>
        private async void ConsultarTransportadoResponsavel()
        {
            try
            {
                datahorabd = await dadosadministrador.GetDataHoraBdAsync();
                    lsttransportadoresponsavel = await dadostransportadoresponsavel.GetTransportadoOuResponsavelAsync(intResponsavel, blnAdministrador);
                if (lsttransportadoresponsavel.Count > 0)
                {
                    lstAluno.ItemsSource = lsttransportadoresponsavel.OrderBy(item => item.TX_TRANSPORTADO).ToList();
                    // With only one student it is selected automatically, which runs
                    // lstAluno_SelectedIndexChanged and narrows the status picker.
                    if (lsttransportadoresponsavel.Count==1) { lstAluno.SelectedIndex = 0; }
                }
                ConsultarRestricoes();
            }
            catch {
                await DisplayAlert("Sem acesso", "Falha ao consutar os dados. Favor repetir o procedimento.", "Continuar");
            }
        }
        /// <summary>
        /// Fills the status picker with the full list sorted by text. On failure it alerts the user
        /// and opens MainMenu modally.
        /// </summary>
        private async void ConsultarStatusAusencia() {
            try {
                Lststatusausencia = await dadostabstatusausencia.GetStatusAusenciaAsync();                
                lstRestricao.ItemsSource = Lststatusausencia.OrderBy(item => item.TX_STATUS).ToList();              
            }
            catch
            {
                await DisplayAlert("Sem acesso", "Falha ao consutar os dados. Favor repetir o procedimento.", "Continuar");
                await Navigation.PushModalAsync(new MainMenu(intResponsavel,0,0,true));
            }
        }
        /// <summary>
        /// Binds the student picker to a list of responsible and student names for the given ID, in
        /// place of the TransportadoResponsavel list.
        /// </summary>
        private async void consultarNomesResponsavelTransportados(int idresponsavel)
        {
            try
            {
                lstresponsavelnometransportadonome = await dadosresponsavelnometransportadonome.GetResponsavelTransportadoResponsavelAsync(idresponsavel);
                lstAluno.ItemsSource = lstresponsavelnometransportadonome;
            }
            catch
            {
                await DisplayAlert("Sem acesso", "Falha ao consutar os dados. Favor repetir o procedimento.", "Continuar");                
            }
        }
        /// <summary>
        /// Rebuilds ListaJaInformados from the server, keeping only notices dated on or after the
        /// server's current date.
        /// </summary>
        private async void ConsultarRestricoes()
        {
            mostrar();
            // This local pattern matches formato and is not used below.
            String formato_so_data = "dd-MM-yyyy";
            try
            {
                datahorabd = await dadosadministrador.GetDataHoraBdAsync();

                DateTime strDataHoje = DateTime.Parse(datahorabd.DATA_ATUAL);
                int intadministrador;int intresp;
                ListaJaInformados.Clear();                
                // An administrator is queried by the administrator argument with the responsible
                // ID at 0; any other user is queried the other way round.
                if (blnAdministrador) { intadministrador = intResponsavel;intresp = 0; } else { intadministrador = 0;intresp = intResponsavel; }
                // The date argument is the text "null", and the student and remaining IDs are 0,
                // so this asks for every notice of this user rather than for one day.
                lsttransportadoretiradorota = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync("null",0, intresp,0, intadministrador);
                
                if (lsttransportadoretiradorota.Count>0)
                {
                    foreach (var restricao in lsttransportadoretiradorota)
                    {
                        DateTime _DataSuspensao = DateTime.Parse(restricao.DATA_SUSPENSAO);
                        // A notice dated today is kept, because it compares equal to the server
                        // date; earlier ones are left out of the list.
                        if (_DataSuspensao >= strDataHoje)
                        {
                            ListaJaInformados.Add(new ApresentarRestricao()
                            {
                                DataRestricao = Convert.ToDateTime(restricao.DATA_SUSPENSAO.ToString()).ToString(formato),
                                NomeAluno = restricao.NOME_ALUNO,
                                Restricao = restricao.TX_STATUS,                                
                                idTransportado = restricao.ID_TRANSPORTADO,
                                idtransportadoretiradorota = restricao.ID_TRANSPORTADO_RETIRADO_ROTA
                            });
                        }
                    }
                }

                else
                {
                    // An empty result shows usage instructions unless a deletion has just
                    // happened, and in that case it only clears blnExcluido.
                    retirar();                                        
                    if (blnExcluido == false) {
                        await DisplayAlert("Atenção", "Preencha as informações e pressione o botão VERDE para GRAVAR. Para apagar uma informação, selecione na lista e confirme.", "Continuar");
                    }
                    else(blnExcluido) =false;
                    
                }
              
            }
            catch {
                await DisplayAlert("Sem Conexão Internet", "Infelizmente ocorreu um problema ao preencher a lista dos transportados.Favor repetir o processo.", "Continuar");
            }
            retirar();
        }
        /// <summary>
        /// Queries notices for the picked date and the chosen student. A match stores the first
        /// record's ID and returns true; no match stores 0 and returns false.
        /// </summary>
        private async Task<bool> ExisteRestricaoDiaTransportado()
        {
            try
            {
                
                lsttransportadoretiradorota = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(Convert.ToDateTime(pckData.Date.ToString()).ToString(formato), intIdTransportado, 0, 0, 0);
                if (lsttransportadoretiradorota.Count > 0)
                {
                    idTransportadoRetiradoRota = lsttransportadoretiradorota[0].ID_TRANSPORTADO_RETIRADO_ROTA;
                    return true;
                }
                idTransportadoRetiradoRota = 0;
                 return false;
            }
            catch
            {
                await DisplayAlert("Sem Conexão Internet", "Falha ao consultar as informações Favor repetir o procedimento.", "Continuar");
                return false;
            }
        }
        /// <summary>
        /// Setting both pickers to -1 clears their selection. The stored IDs in the fields stay as
        /// they were.
        /// </summary>
        private void limparDados()
        {

            lstRestricao.SelectedIndex = -1;
            lstAluno.SelectedIndex = -1;
            
        }
        /// <summary>
        /// Accepts dates from the construction moment up to seven whole days ahead and otherwise
        /// resets the picker to dHoje. Days truncates toward zero, so with dHoje at 15:00 today's
        /// midnight gives -15 hours, which is 0 days and allowed. Yesterday gives -1 day and 15
        /// hours, which is -1 and rejected.
        /// </summary>
        void OnDateSelected(object sender, DateChangedEventArgs e)
        {
            try {                
                TimeSpan interval = pckData.Date.Subtract(dHoje);
                
                if (interval.Days > 7 || interval.Days < 0)
                {
                    DisplayAlert("Atenção!", "Intervalo muito longo ou anterior à data do dia não permitido.", "Continuar");
                    pckData.Date = dHoje;
                }                                
            }
            catch
            {
                DisplayAlert("Informação", "Infelizmente ocorreu um problema ao verificar a data atual. Favor repetir o processo.", "Continuar");
            }           
        }
        #region VariáveisLoading
        /// <summary>
        /// mostrar and retirar only toggle IsLoading; calls from overlapping loads can hide the
        /// indicator while another load is still running.
        /// </summary>
        public void mostrar()
        {
            IsLoading = true;
        }
        public void retirar()
        {
            IsLoading = false;
        }
        /// <summary>
        /// Each set raises PropertyChanged, even when the value does not change.
        /// </summary>
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }
        #endregion
    }
}
