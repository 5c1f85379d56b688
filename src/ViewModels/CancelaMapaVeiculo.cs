/*
 * Lists one route's riders for today, each with a coloured pin, and lets the driver undo or change
 * a rider's boarding state in the open run. ConsultarTransportados_cancelar runs at construction,
 * every 10 seconds while the page is visible, and after each change. It reloads absence rows,
 * contact tokens and movements, compares the rebuilt list with a saved copy, and redraws only when
 * they differ or when forced. A tap goes to LstListaTranspRota_ItemSelected, which branches on
 * absence status and movement type, writes or deletes records, may push a notice to the rider's
 * contacts, then forces a refresh. A semaphore keeps refreshes from overlapping.
 */
using Android.Widget;
using VelnoZa.Models;
using VelnoZa.Service;
using Microsoft.AppCenter.Push;
using Newtonsoft.Json;
using Plugin.Geolocator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CancelaMapaVeiculo : ContentPage, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// These data-access objects are built once in the constructor and reused by every load and
        /// write below. The list fields after them are overwritten by each call that fills them, so
        /// any later step reads whatever the most recent call stored.
        /// </summary>
        DadosTransportadoDataSuspensao dadostransportadorotasuspensao;
        DadosTransportadoRota dadostransportadosnarota;
        DadosSequenciaProcessada dadossequenciaprocessada;
        DadosTransportado dadostransportado;
        DadosRotaAbertura dadosrotaabertura;
        DadosTransportadosResponsavelSMS dadostransportadosresponsavelsms;
        DadosTransportadoRota dadostransportadorota_com_escola;
        System.Collections.Generic.List<VelnoZa.Models.Transportado> lstdadostransportado;
        System.Collections.Generic.List<TransportadoDataSuspensao> transportadorotasuspensao;
        System.Collections.Generic.List<TransportadoRetiradoRota> lsttransportadoretiradorota;
        DadosTransportadoRetiradoRota dadostransportadoretiradorota;
        System.Collections.Generic.List<RotaMovimento> lstdadosrotamovimento;
        DadosRotaMovimento dadosrotamovimento;
        System.Collections.Generic.List<TransportadoRota> lstdadostransportadosnarota;
        /// <summary>
        /// This list is shared by the school check in the tap handler and by both
        /// DeletarRegistroSequencia overloads. When one of those skips its own lookup, it acts on
        /// whatever the last lookup left here. It is null until the first lookup.
        /// </summary>
        System.Collections.Generic.List<VelnoZa.Models.RotaSequenciaProcessada> Lstsequenciaprocessada;
        System.Collections.Generic.List<TransportadoRetiradoRota> lsttransportadoretiradorota_desembarque;
        System.Collections.Generic.List<TransportadoRota> lstdadostransportadosnarota_excluir;
        Rota_Abertura lstrotaabertura;
        /// <summary>
        /// Holds the contact rows with push tokens for the route, reloaded by
        /// CarregarListaTransportadosRota on each full refresh. Every push loop in the tap handler
        /// filters it by ID_TRANSPORTADO. While it is still null, those loops throw into the
        /// handler's catch.
        /// </summary>
        System.Collections.Generic.List<TransportadoResponsavelSMS> transportadoresponsavelicms;
        System.Collections.Generic.List<TransportadoRota> transportadorotaComEscola_Conferir;
        System.Collections.Generic.List<TransportadoRota> transportadorotaComEscola;
        System.Collections.Generic.List<RotaSequenciaProcessada> Lstsequenciaprocessada_verificar;
        /// <summary>
        /// Snapshot of the list as last drawn, copied field by field at the end of a full refresh.
        /// VerificarDadosMudaram compares the freshly rebuilt list against it. When it is empty,
        /// nothing has been drawn yet, and that counts as a change.
        /// </summary>
        public System.Collections.Generic.List<TransportadoCores_Copia> LstTransportadoCores_Copia { get; set; }
        /// <summary>
        /// Bound to LstListaTranspRota.ItemsSource. Both list builders clear it and refill it in
        /// place.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<TransportadoCores> LstTransportadoCores { get; set; }
        /// <summary>
        /// The route whose riders are listed. It is fixed at construction and used for every route
        /// and contact lookup.
        /// </summary>
        int intCodigoRota = new int();
        /// <summary>
        /// The opening id passed as _CodigoAbertura. It is stamped on new movement and
        /// processed-sequence records and used as the key for processed-sequence lookups.
        /// </summary>
        int intRotaAbertura = new int();

        bool bolMensApresentada = false;
        /// <summary>
        /// OnDisappearing clears this flag, and the next timer tick then ends the timer.
        /// </summary>
        bool bolPaginaVisivel = true;
        /// <summary>
        /// True while a Device timer is running, so OnAppearing starts a new timer only after the
        /// old one has returned false. Example: if the page is hidden and shown again within the
        /// 10-second gap, the old timer finds the page visible on its next tick and keeps going,
        /// and no second timer is started.
        /// </summary>
        bool bolTimerAtivo = false;
        /// <summary>
        /// A count of 1 means free. ConsultarTransportados_cancelar holds it for its whole run and
        /// releases it in finally. Timer ticks skip while it is taken, while calls from the tap
        /// handler wait for it.
        /// </summary>
        System.Threading.SemaphoreSlim semaforoConsulta = new System.Threading.SemaphoreSlim(1, 1);

        /// <summary>
        /// Day-month-year key used when querying today's movements and absence records.
        /// </summary>
        string formatoData = "dd-MM-yyyy";
        /// <summary>
        /// Timestamp format written into new records and appended to push texts.
        /// </summary>
        string formato_data_hora = "dd-MM-yyyy HH:mm:ss";

        /// <summary>
        /// Base address for Firebase Cloud Messaging. The trailing slash makes the relative "send"
        /// in EnviarPush resolve to a segment under "fcm" instead of replacing it.
        /// </summary>
        const string FCM_ENDERECO = "https://fcm.googleapis.com/fcm/";
        /// <summary>
        /// Sent as "key=" plus this value in the Authorization header of every push.
        /// </summary>
        const string FCM_SERVER_KEY = "YOUR_FCM_SERVER_KEY";

        /// <summary>
        /// Taken once when the page is built. Every refresh queries movements for that same day,
        /// however long the page stays open.
        /// </summary>
        DateTime dHoje = DateTime.Now;
        /// <summary>
        /// The value App.appProximoNome had when the list last scrolled to it. While the two still
        /// match, RecarregarListaSatus skips its rebuild and VerificarDadosMudaram reports no
        /// change.
        /// </summary>
        string strNomeEmAndamento = string.Empty;
        /// <summary>
        /// Set only when a day cancellation is undone: it is the rider's sequence on the route, or
        /// 0 if the rider is not on it. That value is written into the type-2 movement added when
        /// the school stop is already processed.
        /// </summary>
        int sequenciaAluno = 0;
        /// <summary>
        /// Creates every data object before the first refresh, because that refresh uses them
        /// straight away. Errors inside the refresh are caught by the refresh itself, so this catch
        /// only sees failures of the page setup or of starting the timer.
        /// </summary>
        public CancelaMapaVeiculo(int _CodigoRota, int _CodigoAbertura)
        {
            try
            {
                InitializeComponent();
                this.dadostransportadorotasuspensao = new DadosTransportadoDataSuspensao();
                this.dadostransportadosnarota = new DadosTransportadoRota();
                this.dadosrotamovimento = new DadosRotaMovimento();
                LstTransportadoCores = new System.Collections.ObjectModel.ObservableCollection<TransportadoCores>();
                LstTransportadoCores_Copia = new List<TransportadoCores_Copia>();
                this.dadostransportadoretiradorota = new DadosTransportadoRetiradoRota();
                this.dadossequenciaprocessada = new DadosSequenciaProcessada();
                this.dadostransportado = new DadosTransportado();
                this.dadosrotaabertura = new DadosRotaAbertura();
                this.dadostransportadosresponsavelsms = new DadosTransportadosResponsavelSMS();
                this.dadostransportadorota_com_escola = new DadosTransportadoRota();
                intCodigoRota = _CodigoRota;
                intRotaAbertura = _CodigoAbertura;
                // Not awaited. The refresh runs until its first await, the constructor then
                // continues, and the rest of the refresh finishes later on the UI thread.
                ConsultarTransportados_cancelar(intCodigoRota, false);

                // The flag is set before the timer starts, so OnAppearing, which follows
                // construction, does not start a second timer.
                bolTimerAtivo = true;
                Device.StartTimer(new TimeSpan(0, 0, 10), CallConsultaCancelarMovimento);
            }
            catch
            {
                if (!bolMensApresentada)
                {
                    bolMensApresentada = true;
                }
            }
        }

        /// <summary>
        /// Opens the school stops of this run (CancelaMapaInstituicao), where a processed school
        /// stop is undone.
        /// </summary>
        private async void BtnInstituicoes_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new CancelaMapaInstituicao(intRotaAbertura));
        }

        /// <summary>
        /// Marks the page visible and starts a timer only if the previous one has already ended.
        /// Coming back from CancelaMapaInstituicao therefore resumes refreshes without running two
        /// timers.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            bolPaginaVisivel = true;
            if (!bolTimerAtivo)
            {
                bolTimerAtivo = true;
                Device.StartTimer(new TimeSpan(0, 0, 10), CallConsultaCancelarMovimento);
            }
        }

        /// <summary>
        /// Only lowers the flag. The running timer notices on its next tick, so a tick can still
        /// fire up to 10 seconds later and then stop itself.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            bolPaginaVisivel = false;
        }

        /// <summary>
        /// Timer tick. Returns false once the page is hidden; otherwise true, so a failed refresh
        /// never stops later ticks.
        /// </summary>
        private bool CallConsultaCancelarMovimento()
        {
            // Returning false ends the Device timer. Clearing bolTimerAtivo lets the next
            // OnAppearing start a new one.
            if (!bolPaginaVisivel)
            {
                bolTimerAtivo = false;
                return false;
            }
            try
            {
                // Not awaited. A tick is skipped while the previous refresh is still running.
                if (semaforoConsulta.CurrentCount > 0)
                {
                    ConsultarTransportados_cancelar(intCodigoRota, false);
                }
                return true;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Returns true when the list just rebuilt in LstTransportadoCores differs from the
        /// snapshot, and false when it matches or when the scroll target has not moved. For each
        /// row on screen it looks up the same ID_TRANSPORTADO in the snapshot. The row matches only
        /// if ID_STATUS_AUSENCIA and ID_ROTA_MOVIMENTO both agree, and a row missing from the
        /// snapshot counts as different. The first mismatch ends the scan. Snapshot rows absent
        /// from the screen are never checked, so an empty screen list against a full snapshot reads
        /// as unchanged.
        /// </summary>
        async Task<bool> VerificarDadosMudaram()
        {
            bool blnIgual = true;
            try
            {
                // Completes at once, since there are no tasks to wait for.
                await Task.WhenAll();
                
                // If the next name is the same as at the last scroll, report no change without
                // comparing. An empty name does not take this shortcut.
                if(strNomeEmAndamento == App.appProximoNome && strNomeEmAndamento != string.Empty)
                {
                    return false;
                }

                // A non-empty snapshot is compared row by row. An empty snapshot means no full
                // draw has happened yet, so the method reports a change.
                if (LstTransportadoCores_Copia.Count > 0)
                {
                    foreach (TransportadoCores lerCargaTela in LstTransportadoCores)
                    {
                        // Each row is assumed different until a matching id agrees on both fields.
                        // Example: screen row id 7 with status 2 and movement id 15, against
                        // snapshot id 7 with status 2 and movement id 0, leaves this false, so the
                        // method returns true.
                        blnIgual = false;
                        foreach (TransportadoCores_Copia lerCargaBanco in LstTransportadoCores_Copia)
                        {
                            if (lerCargaTela.ID_TRANSPORTADO == lerCargaBanco.ID_TRANSPORTADO)
                            {
                                if (lerCargaTela.ID_STATUS_AUSENCIA == lerCargaBanco.ID_STATUS_AUSENCIA)
                                {
                                    if (lerCargaTela.ID_ROTA_MOVIMENTO == lerCargaBanco.ID_ROTA_MOVIMENTO)
                                    {
                                        blnIgual = true;
                                        break;
                                    }
                                    else
                                    {
                                        blnIgual = false;
                                        break;
                                    }
                                }
                                else
                                {
                                    blnIgual = false;
                                    break;
                                }
                            }
                        }
                        if (!blnIgual)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    return true;
                }

                // The snapshot is known to be non-empty by this point, so a mismatch always yields
                // true.
                if (!blnIgual)
                {
                    if (LstTransportadoCores_Copia.Count > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                // Any error reads as unchanged, which lets a non-forced refresh stop early.
                return false;
            }
        }

        /// <summary>
        /// Rebuilds LstTransportadoCores in place from the route's absence rows and each rider's
        /// movements for dHoje, then scrolls to App.appProximoNome. It uses the same pin rules as
        /// the second pass in ConsultarTransportados_cancelar. It also reloads the shared
        /// transportadorotasuspensao field, which the caller's second pass then reads. When the
        /// scroll target has not moved, it returns false and leaves the list untouched.
        /// </summary>
        async Task<bool> RecarregarListaSatus(int _codigoRota)
        {
            bool blnMostrar = false;
            int intalunoAnt = 0;
            try
            {

                // Unlike VerificarDadosMudaram, there is no check for an empty name here, so two
                // empty strings also skip the rebuild.
                if (strNomeEmAndamento == App.appProximoNome)
                {
                    return false;
                }                

                LstTransportadoCores.Clear();
            
                // Waits, with no time limit, until a connectivity check succeeds.
                await AguardaConexao();
                transportadorotasuspensao = await dadostransportadorotasuspensao.GetTransportadoDataSuspensaoRotaAsync(_codigoRota);
                // Rows are taken in SEQUENCIA_ID_STATUS_AUSENCIA order. A rider with several rows
                // is added only once when those rows sit next to each other in this order, because
                // intalunoAnt remembers only the previous id.
                foreach (TransportadoDataSuspensao listaTransportadosStatus in transportadorotasuspensao.OrderBy(item => item.SEQUENCIA_ID_STATUS_AUSENCIA))
                {
                    string strNomePino = "";
                    int intTipoMovimento = 0;
                    int intId_rota_movimento = 0;

                    // Red is the starting pin. Statuses 1, 2 and 3 then pick their own pin before
                    // movements are considered.
                    strNomePino = "PinVermelho.png";
                    if (listaTransportadosStatus.ID_STATUS_AUSENCIA > 0)
                    {
                        if (listaTransportadosStatus.ID_STATUS_AUSENCIA == 3) strNomePino = "PinVermelho.png";
                        if (listaTransportadosStatus.ID_STATUS_AUSENCIA == 2) strNomePino = "PinVermelhoSemFoco.png";
                        if (listaTransportadosStatus.ID_STATUS_AUSENCIA == 1) strNomePino = "PinAzulClaro.png";
                        blnMostrar = true;
                    }

                    await AguardaConexao();
                    lstdadosrotamovimento = await dadosrotamovimento.GetRotaMovimentoIdDataAsync(listaTransportadosStatus.ID_TRANSPORTADO, dHoje.ToString(formatoData));
                    // Every row starts out visible. Only a first movement type above 4 hides it.
                    blnMostrar = true;
                    // Only the first movement returned is used. Examples: status 3 with movement
                    // type 2 turns green here, and case 2 leaves it green. Status 2 with type 2
                    // turns red here, then navajo in the switch.
                    if (lstdadosrotamovimento.Count > 0)
                    {
                        if (listaTransportadosStatus.ID_STATUS_AUSENCIA == 2)
                        {
                            strNomePino = "PinVermelho.png";
                        }
                        if (listaTransportadosStatus.ID_STATUS_AUSENCIA == 3)
                        {
                            strNomePino = "PinVerde.png";
                        }
                        if (listaTransportadosStatus.ID_STATUS_AUSENCIA == 1)
                        {
                            strNomePino = "PinAzulClaro.png";
                        }

                        // Stored as the row's ID_TIPO_MOVIMENTO, which the tap handler branches
                        // on.
                        intTipoMovimento = lstdadosrotamovimento[0].ID_TIPO_MOVIMENTO;

                        switch (lstdadosrotamovimento[0].ID_TIPO_MOVIMENTO)
                        {
                            case 1:
                                strNomePino = "PinAmarelo.png";
                                break;
                            case 2:
                                if (listaTransportadosStatus.ID_STATUS_AUSENCIA != 3)
                                {
                                    strNomePino = "PinNavajo.png";
                                }
                                break;
                            case 3:
                                strNomePino = "PinRoxa.png";
                                break;
                            case 4:
                                strNomePino = "PinVerde.png";
                                break;

                        }


                        // The movement id is kept only for types up to 4, because the tap handler
                        // deletes movements by it. For higher types the rider is left out of the
                        // list.
                        if (lstdadosrotamovimento[0].ID_TIPO_MOVIMENTO <= 4)
                        {
                            intId_rota_movimento = lstdadosrotamovimento[0].ID_ROTA_MOVIMENTO;
                            blnMostrar = true;
                        }
                        else
                        {
                            blnMostrar = false;
                        }

                    }

                    // Status 1 overrides every other pin, whether or not a movement exists.
                    if (listaTransportadosStatus.ID_STATUS_AUSENCIA == 1)
                    {
                        strNomePino = "PinAzulClaro.png";
                    }

                    if (blnMostrar)
                    {
                        // Compared only with the previous row's rider. See the ordering note
                        // above.
                        if (intalunoAnt != listaTransportadosStatus.ID_TRANSPORTADO)
                        {
                            LstTransportadoCores.Add(
                            new TransportadoCores
                            {
                                ID_ROTA = _codigoRota,
                                ID_TRANSPORTADO = listaTransportadosStatus.ID_TRANSPORTADO,
                                ID_TIPO_MOVIMENTO = intTipoMovimento,
                                ID_STATUS_AUSENCIA = listaTransportadosStatus.ID_STATUS_AUSENCIA,
                                ID_ROTA_MOVIMENTO = intId_rota_movimento,
                                Nome = listaTransportadosStatus.NOME_ALUNO,
                                ImagemCaminho = strNomePino,
                                SEQUENCIA = listaTransportadosStatus.SEQUENCIA
                            });
                            intalunoAnt = listaTransportadosStatus.ID_TRANSPORTADO;
                        }
                    }
                }


                // Scrolls and records the name in strNomeEmAndamento. Until App.appProximoNome
                // changes, the next non-forced refresh then skips this rebuild.
                SelecionarUltimoLista();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Full refresh. While holding the semaphore, it checks connectivity and, when offline,
        /// disables the list and returns false. Otherwise it reloads absence rows and contact
        /// tokens and lets RecarregarListaSatus rebuild the list. It then stops with false if
        /// VerificarDadosMudaram sees no change, blnAlterado is false and App.appblnMudouRestricao
        /// is not set. If it continues, it rebuilds the list again, rebinds it, replaces the
        /// snapshot, scrolls and clears the App flag. Handlers pass true after writing, so their
        /// changes are always redrawn.
        /// </summary>
        async Task<bool> ConsultarTransportados_cancelar(int _codigoRota, bool blnAlterado)
        {

            bool blnMostrar = false;
            int intalunoAnt = 0;

            InternetDisponivel internetAcesso = new InternetDisponivel();
            // The semaphore is taken before the try, so finally releases only one this call
            // actually holds. Every return inside the try still passes through finally.
            await semaforoConsulta.WaitAsync();
            try
            {
                if (!await internetAcesso.ChecarInternetDisponivel())
                {
                    // While offline, the list is disabled so no tap is handled until a later
                    // refresh finds the connection again.
                    LstListaTranspRota.IsEnabled = false;
                    return false;
                }
                LstListaTranspRota.IsEnabled = true;

                // RecarregarListaSatus replaces this result when it does rebuild. The second pass
                // below reads whichever load came last.
                transportadorotasuspensao = await dadostransportadorotasuspensao.GetTransportadoDataSuspensaoRotaAsync(_codigoRota);
                // Refreshes the contact token list that every push loop in the tap handler reads.
                await CarregarListaTransportadosRota(intCodigoRota);
                await RecarregarListaSatus(_codigoRota);

                //Verifica se os dados mudaram, atualiza cores e status caso tenho sido modificado. 
                if (!await VerificarDadosMudaram())
                {
                    // The refresh stops only when all three conditions agree: no change was seen,
                    // the call is not forced, and no restriction change is flagged in App.
                    if (!blnAlterado)
                    {
                        if(App.appblnMudouRestricao == false)
                        {
                            return false;
                        }
                    }
                }


                // The source is detached while refilling and bound again once the collection is
                // complete.
                LstTransportadoCores.Clear(); 
                LstListaTranspRota.ItemsSource = null;                
                foreach (TransportadoDataSuspensao listaTransportadosStatus in transportadorotasuspensao.OrderBy(item => item.SEQUENCIA_ID_STATUS_AUSENCIA))
                {
                    string strNomePino = "";
                    int intTipoMovimento = 0;
                    int intId_rota_movimento = 0;

                    strNomePino = "PinVermelho.png";
                    // Same pin rules as RecarregarListaSatus, except that the status-1 override
                    // sits inside the movement check. A status-1 rider with no movement already
                    // gets light blue from this first check, so the resulting pin is the same.
                    if (listaTransportadosStatus.ID_STATUS_AUSENCIA > 0)
                    {
                        if (listaTransportadosStatus.ID_STATUS_AUSENCIA == 1) strNomePino = "PinAzulClaro.png";
                        if (listaTransportadosStatus.ID_STATUS_AUSENCIA == 2) strNomePino = "PinVermelhoSemFoco.png";
                        if (listaTransportadosStatus.ID_STATUS_AUSENCIA == 3) strNomePino = "PinVermelho.png";
                        blnMostrar = true;
                    }

                    await AguardaConexao();
                    lstdadosrotamovimento = await dadosrotamovimento.GetRotaMovimentoIdDataAsync(listaTransportadosStatus.ID_TRANSPORTADO, dHoje.ToString(formatoData));
                    blnMostrar = true;
                    if (lstdadosrotamovimento.Count > 0)
                    {
                        if(listaTransportadosStatus.ID_STATUS_AUSENCIA == 2)
                        {
                            strNomePino = "PinVermelho.png";
                        }
                        if (listaTransportadosStatus.ID_STATUS_AUSENCIA == 3)
                        {
                            strNomePino = "PinVerde.png";
                        }
                        intTipoMovimento = lstdadosrotamovimento[0].ID_TIPO_MOVIMENTO;

                        switch (lstdadosrotamovimento[0].ID_TIPO_MOVIMENTO)
                        {
                            case 1:
                                strNomePino = "PinAmarelo.png";
                                break;
                            case 2:
                                if (listaTransportadosStatus.ID_STATUS_AUSENCIA != 3)
                                {
                                    strNomePino = "PinNavajo.png";
                                }
                                break;
                            case 3:
                                strNomePino = "PinRoxa.png";
                                break;
                            case 4:
                                strNomePino = "PinVerde.png";
                                break;

                        }

                        if (listaTransportadosStatus.ID_STATUS_AUSENCIA == 1)
                        {
                            strNomePino = "PinAzulClaro.png";
                        }

                        if (lstdadosrotamovimento[0].ID_TIPO_MOVIMENTO <= 4)
                        {
                            intId_rota_movimento = lstdadosrotamovimento[0].ID_ROTA_MOVIMENTO;
                            blnMostrar = true;
                        }
                        else
                        {
                            blnMostrar = false;
                        }

                    }

                    if (blnMostrar)
                    {
                        if (intalunoAnt != listaTransportadosStatus.ID_TRANSPORTADO)
                        {
                            LstTransportadoCores.Add(
                            new TransportadoCores
                            {
                                ID_ROTA = _codigoRota,
                                ID_TRANSPORTADO = listaTransportadosStatus.ID_TRANSPORTADO,
                                ID_TIPO_MOVIMENTO = intTipoMovimento,
                                ID_STATUS_AUSENCIA = listaTransportadosStatus.ID_STATUS_AUSENCIA,
                                ID_ROTA_MOVIMENTO = intId_rota_movimento,
                                Nome = listaTransportadosStatus.NOME_ALUNO,
                                ImagemCaminho = strNomePino,
                                SEQUENCIA = listaTransportadosStatus.SEQUENCIA
                            });
                            intalunoAnt = listaTransportadosStatus.ID_TRANSPORTADO;
                        }                        
                    }
                }
                LstListaTranspRota.ItemsSource = LstTransportadoCores;

                // The snapshot is rebuilt from scratch with copies of every field, so the next
                // VerificarDadosMudaram compares against exactly what is shown now.
                if (LstTransportadoCores_Copia.Count > 0)
                {
                    LstTransportadoCores_Copia.Clear();
                }
                foreach(TransportadoCores lerOriginal in LstTransportadoCores)
                {
                    LstTransportadoCores_Copia.Add(new TransportadoCores_Copia
                    {
                        ID_ROTA = _codigoRota,
                        ID_TRANSPORTADO = lerOriginal.ID_TRANSPORTADO,
                        ID_TIPO_MOVIMENTO = lerOriginal.ID_TIPO_MOVIMENTO,
                        ID_STATUS_AUSENCIA = lerOriginal.ID_STATUS_AUSENCIA,
                        ID_ROTA_MOVIMENTO = lerOriginal.ID_ROTA_MOVIMENTO,
                        Nome = lerOriginal.Nome,
                        ImagemCaminho = lerOriginal.ImagemCaminho,
                        SEQUENCIA = lerOriginal.SEQUENCIA
                    });
                }
                LstListaTranspRota.ItemsSource = LstTransportadoCores;



                SelecionarUltimoLista();

                // The App-level flag forces one redraw and is consumed here, so only this
                // completed pass clears it.
                if(App.appblnMudouRestricao == true)
                {
                    App.appblnMudouRestricao = false;
                }

                return true;
            }
            catch
            {
                // Errors return false. The finally block still releases the semaphore, so later
                // ticks are not blocked.
                return false;
            }
            finally
            {
                semaforoConsulta.Release();
            }
        }

        /// <summary>
        /// Returns true once ChecarInternetDisponivel reports a connection, repeating the check
        /// with no pause between tries. It never returns false for being offline, only when a check
        /// throws. Callers therefore stay suspended for as long as the device has no connection.
        /// </summary>
        public async Task<bool> AguardaConexao()
        {
            try
            {
                InternetDisponivel internetAcesso = new InternetDisponivel();
                while (!await internetAcesso.ChecarInternetDisponivel())
                {
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Scrolls LstListaTranspRota so the first row whose Nome contains App.appProximoNome is at
        /// the top, then stores that name in strNomeEmAndamento. Nome is read by reflection, so any
        /// item type with that property works. An empty name matches every row, so the list scrolls
        /// to its first row. If ItemsSource is null or an item has no Nome, the exception is
        /// swallowed and strNomeEmAndamento stays unchanged, so the next refresh does not skip its
        /// rebuild.
        /// </summary>
        void SelecionarUltimoLista()
        {
            try
            {
                IEnumerable<object> results = ((IEnumerable<object>)LstListaTranspRota.ItemsSource).Cast<object>().Where(a => a.GetType().GetProperty("Nome").GetValue(a, null).ToString().Contains(App.appProximoNome));

                LstListaTranspRota.ScrollTo(results.FirstOrDefault(), ScrollToPosition.Start, true);
                strNomeEmAndamento = App.appProximoNome;
            }
            catch
            {

            }
        }
        /// <summary>
        /// Handles a tap on a rider. The first block covers riders with an absence status and a
        /// movement type from 0 to 3. It builds a question from that pair, and on "Sim" undoes the
        /// absence (after checking whether the rider's school stop is already processed), refreshes
        /// and returns. On "Não", or when no question fits, the second block runs by movement type
        /// alone. Types 4, 2 and 1 undo or change the movement, 3 records a drop-off at the current
        /// address, and 0 lifts a restriction or records a boarding or a new restriction.
        /// </summary>
        async void LstListaTranspRota_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

            string strMensagem = string.Empty;
            DateTime dHojeGravar = DateTime.Now;
            int intSequenciaNaRota = 0;
            int intTipoMovimento = 0;
            string formato_so_data = "dd-MM-yyyy";
            DateTime dHojeHoras = DateTime.Now;
            try
            {
                // Any other selected value, such as -1, casts to null. Reading SEQUENCIA on the
                // next line then throws into the empty catch, so nothing else runs.
                TransportadoCores Dadostransportado = e.SelectedItem as TransportadoCores;
                // Default sequence for new records. The type-3 and boarding paths replace it with
                // the rider's sequence from the route when the rider is found there.
                intSequenciaNaRota = Dadostransportado.SEQUENCIA;
                if (Dadostransportado != null)
                {
                    //Verifica se tem movimento e retiradoraota para cancelar
                    if (Dadostransportado.ID_STATUS_AUSENCIA > 0 && (Dadostransportado.ID_TIPO_MOVIMENTO >= 0 && Dadostransportado.ID_TIPO_MOVIMENTO <= 3))
                    {
                        // Pairs without a question leave strMensagem empty and go straight to the
                        // second block: status 2 with type 1 or 3, and status 3 with type 3.
                        switch (Dadostransportado.ID_STATUS_AUSENCIA)
                        {
                            case 1: //cancelado rota dia
                                strMensagem = "Confirma a retirada do CANCELAMENTO para rota do dia de  " + Dadostransportado.Nome + " ? ";
                                break;
                            case 2:
                                if(Dadostransportado.ID_TIPO_MOVIMENTO == 2)
                                {
                                    strMensagem = "O transportado " + Dadostransportado.Nome + " solicitou cancelamento do embarque de retorno? ";
                                }
                                if(Dadostransportado.ID_TIPO_MOVIMENTO == 0)
                                {
                                    strMensagem = "Confirma a retirada da restrição de embarque na residência de  " + Dadostransportado.Nome + " ? ";
                                }
                                
                                break;
                            case 3:
                                if(Dadostransportado.ID_TIPO_MOVIMENTO <= 2)
                                {
                                    strMensagem = "O transportado " + Dadostransportado.Nome + " já registrou solicitação de não retorno. Deseja retirar ? ";
                                }
                                break;
                        }
                        if (strMensagem != string.Empty)
                        {
                            var respRetirar = await DisplayAlert("Operação Especial", strMensagem, "Sim", "Não");
                            // Only "Sim" ends the handler inside this block. "Não" falls through
                            // to the movement-type block below, which can ask about the same rider
                            // again.
                            if (respRetirar)
                            {
                                //verifica se escola já foi mandada pelo condutor
                                if (Dadostransportado.ID_TIPO_MOVIMENTO <= 2 && ((Dadostransportado.ID_STATUS_AUSENCIA == 3 || Dadostransportado.ID_STATUS_AUSENCIA == 1))) //Bloqueio Escola
                                {
                                    await AguardaConexao();
                                    lstdadostransportadosnarota = await dadostransportadosnarota.GetTransportadoDaRotaAsync(intCodigoRota, false);
                                    lstdadostransportado = await dadostransportado.GetTransportadoAsync(Dadostransportado.ID_TRANSPORTADO, 0);
                                    // Only riders linked to a school go through the scan. An
                                    // ID_INSTITUICAO of 0 skips straight to the record lookup.
                                    if (lstdadostransportado[0].ID_INSTITUICAO > 0)  //Tem escola tem que passar por aqui
                                    {
                                        // This flag ends true only if at least one route row has
                                        // the same school and every such row is at or below
                                        // App.appSequenciaRotaProcessada with a processed record.
                                        // The first row failing either test clears it and stops
                                        // the scan. Example: school rows at 5 and 9 with a limit
                                        // of 7. Row 5 is processed, so the flag is true; row 9 is
                                        // above 7, so it becomes false and removal is allowed.
                                        bool blnSequenciaPorcessada = false;
                                        foreach (TransportadoRota ExisteAlunoEscola in lstdadostransportadosnarota)
                                        {
                                            if (ExisteAlunoEscola.ID_INSTITUICAO == lstdadostransportado[0].ID_INSTITUICAO)
                                            {
                                                if (ExisteAlunoEscola.SEQUENCIA <= App.appSequenciaRotaProcessada)
                                                {
                                                    await AguardaConexao();
                                                    Lstsequenciaprocessada = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(intRotaAbertura, ExisteAlunoEscola.SEQUENCIA);
                                                    if (Lstsequenciaprocessada.Count > 0)
                                                    {
                                                        blnSequenciaPorcessada = true;  //NÃO PODE CANCELAR
                                                    }
                                                    else
                                                    {
                                                        blnSequenciaPorcessada = false; //POSSIBLITA CANCELAR   
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    blnSequenciaPorcessada = false; //POSSIBLITA CANCELAR   
                                                    break;
                                                }

                                            }
                                        }
                                        if (blnSequenciaPorcessada)
                                        {
                                            await DisplayAlert("NÃO REMOVIDO", "A restrição NÃO pode ser removida, a escola já foi processada", "Retornar");
                                            return;
                                        }
                                    }
                                    //verificar se a restrição foi do responsável pelo app, ou gravado pelo condutor
                                    lsttransportadoretiradorota = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(Convert.ToDateTime(DateTime.Now).ToString(formatoData), Dadostransportado.ID_TRANSPORTADO, 0, Dadostransportado.ID_STATUS_AUSENCIA, 0);
                                    if (lsttransportadoretiradorota.Count > 0 && Dadostransportado.ID_STATUS_AUSENCIA != 3)
                                    {
                                        TransportadoRetiradoRota apagarRetiradoRota = new TransportadoRetiradoRota
                                        {
                                            ID_TRANSPORTADO_RETIRADO_ROTA = lsttransportadoretiradorota[0].ID_TRANSPORTADO_RETIRADO_ROTA
                                        };
                                        await AguardaConexao();
                                        await dadostransportadoretiradorota.DeletarTransporadoRetiradoRotaAsync(apagarRetiradoRota);
                                        if (dadostransportadoretiradorota != null)
                                        {
                                            
                                        }
                                    }
                                }
                                // True for status 2, for status 3, and for status 1 with type 3.
                                // Status 1 with type 0 to 2 was fully handled above.
                                if (Dadostransportado.ID_STATUS_AUSENCIA == 3 || !(Dadostransportado.ID_TIPO_MOVIMENTO <= 2 && Dadostransportado.ID_STATUS_AUSENCIA == 1))
                                {
                                    // Status 2 with a movement (only type 2 carries a question
                                    // here). A new restriction is written with code 1 if today's
                                    // status-2 record exists and code 3 otherwise. The existing
                                    // record is not deleted.
                                    if (Dadostransportado.ID_STATUS_AUSENCIA == 2 && Dadostransportado.ID_TIPO_MOVIMENTO > 0)  //Aguardando onde fica
                                    {
                                        //verificar se a restrição foi do responsável pelo app, ou gravado pelo condutor
                                        await AguardaConexao();
                                        lsttransportadoretiradorota = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(Convert.ToDateTime(DateTime.Now).ToString(formatoData), Dadostransportado.ID_TRANSPORTADO, 0, 2, 0);
                                        if (lsttransportadoretiradorota.Count > 0)
                                        {
                                            await GravarRestricaoEmbarque(Dadostransportado.ID_TRANSPORTADO, 1);
                                        }
                                        else
                                        {
                                            await GravarRestricaoEmbarque(Dadostransportado.ID_TRANSPORTADO, 3);
                                        }
                                    }
                                    else
                                    {

                                        // Status 2 with type 0: delete the first of today's
                                        // matching records, as the prompt for this pair asks.
                                        if (Dadostransportado.ID_TIPO_MOVIMENTO == 0 && Dadostransportado.ID_STATUS_AUSENCIA != 3) //Aguardando embarque na residência Cancelado
                                        {
                                            lsttransportadoretiradorota = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(Convert.ToDateTime(DateTime.Now).ToString(formatoData), Dadostransportado.ID_TRANSPORTADO, 0, Dadostransportado.ID_STATUS_AUSENCIA, 0);
                                            if (lsttransportadoretiradorota.Count > 0)
                                            {
                                                TransportadoRetiradoRota apagarRetiradoRota = new TransportadoRetiradoRota
                                                {
                                                    ID_TRANSPORTADO_RETIRADO_ROTA = lsttransportadoretiradorota[0].ID_TRANSPORTADO_RETIRADO_ROTA
                                                };
                                                await AguardaConexao();
                                                await dadostransportadoretiradorota.DeletarTransporadoRetiradoRotaAsync(apagarRetiradoRota);
                                                if (dadostransportadoretiradorota != null)
                                                {
                                                    
                                                }
                                            }
                                        }
                                    }
                                    // Status 3: delete today's first status-3 record, clear the
                                    // processed-sequence records for every route row at that
                                    // record's school, then notify the contacts. If the lookup is
                                    // empty, the [0] index throws into the catch and the refresh
                                    // is skipped.
                                    if (Dadostransportado.ID_STATUS_AUSENCIA == 3)//Cancelado Pelo Responsável
                                    {
                                        await AguardaConexao();
                                        lsttransportadoretiradorota = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(Convert.ToDateTime(DateTime.Now).ToString(formatoData), Dadostransportado.ID_TRANSPORTADO, 0, 3, 0);
                                        TransportadoRetiradoRota apagarRetiradoRota = new TransportadoRetiradoRota
                                        {
                                            ID_TRANSPORTADO_RETIRADO_ROTA = lsttransportadoretiradorota[0].ID_TRANSPORTADO_RETIRADO_ROTA
                                        };
                                        await AguardaConexao();
                                        await dadostransportadoretiradorota.DeletarTransporadoRetiradoRotaAsync(apagarRetiradoRota);
                                        if (dadostransportadoretiradorota != null)
                                        {
                                            await AguardaConexao();
                                            // The opening record supplies the route id used for
                                            // the school-row lookup.
                                            lstrotaabertura = await dadosrotaabertura.GetRotaAberturaCodigoAsync(intRotaAbertura);
                                            await AguardaConexao();
                                            lstdadostransportadosnarota_excluir = await dadostransportadosnarota.GetTransportadoDaRotaAsync(lstrotaabertura.ID_ROTA, false);
                                            foreach (TransportadoRota ExisteEscolaRota in lstdadostransportadosnarota_excluir)
                                            {
                                                if (ExisteEscolaRota.ID_INSTITUICAO == lsttransportadoretiradorota[0].ID_INSTITUICAO)
                                                {
                                                    // Only the opening id and the sequence matter to
                                                    // this overload; the processed record for that
                                                    // school stop is removed.
                                                    await DeletarRegistroSequencia(0, 0, intRotaAbertura, ExisteEscolaRota.SEQUENCIA);
                                                }
                                            }
                                            foreach (TransportadoResponsavelSMS varEmbarqueRetorno in transportadoresponsavelicms)
                                            {
                                                if (varEmbarqueRetorno.ID_TRANSPORTADO == Dadostransportado.ID_TRANSPORTADO)
                                                {
                                                    string strNomeEspaco = varEmbarqueRetorno.NOME_ALUNO + " ";
                                                    // Takes the first word of the name. A space is
                                                    // appended so IndexOf always finds one. Example: "A
                                                    // B " gives "A", and a one-word "A" becomes "A " and
                                                    // still gives "A". The timestamp is appended with no
                                                    // separator.
                                                    string strsms = "eBus On-Line : " + strNomeEspaco.Substring(0, strNomeEspaco.IndexOf(" ")) + " solicitou o embarque de retorno";
                                                    strsms += dHojeGravar.ToString(formato_data_hora);
                                                    // There is no token check here. EnviarPush skips a
                                                    // null token but still posts for an empty one.
                                                    await EnviarPush(strsms, varEmbarqueRetorno.TOKEN);
                                                }
                                            }
                                        }
                                    }
                                }

                                // A forced refresh, so the change is shown even when the
                                // comparison sees none.
                                await ConsultarTransportados_cancelar(intCodigoRota, true);
                                SelecionarUltimoLista();

                                return;

                            }
                        }
                        
                    }


                    //COntinua a operação normal

                    RotaMovimento Apagar_Rota_Movimento = new RotaMovimento
                    {
                        ID_ROTA_MOVIMENTO = Dadostransportado.ID_ROTA_MOVIMENTO
                    };

                    // Type 4, a finished drop-off. Deleting by ID_ROTA_MOVIMENTO removes the
                    // movement shown on the row. The rider's processed-sequence record is then
                    // removed, so the stop is no longer marked processed in this run.
                    if (Dadostransportado.ID_TIPO_MOVIMENTO == 4)
                    {
                        bool resp = await DisplayAlert("ATENÇÃO", "A rota já foi finalizada para este transportado. Confirma o cancelamento do desembarque de " + Dadostransportado.Nome + " ?", "Sim", "Não");
                        if (resp)
                        {

                            await AguardaConexao();
                            await dadosrotamovimento.DeletarRotaMovimentoAsync(Apagar_Rota_Movimento);

                            await AguardaConexao();
                            await DeletarRegistroSequencia(Dadostransportado.ID_TRANSPORTADO);
                                
                            // The list is refreshed before any push is sent, so the page updates
                            // first.
                            await ConsultarTransportados_cancelar(intCodigoRota, true);

                            string strmensagem = string.Empty;
                            foreach (TransportadoResponsavelSMS varEmabarqueResid in transportadoresponsavelicms)
                            {
                                if (varEmabarqueResid.ID_TRANSPORTADO == Dadostransportado.ID_TRANSPORTADO)
                                {
                                    string strNomeEspaco = Dadostransportado.Nome + " ";
                                    strmensagem = "eBus On-Line : " + strNomeEspaco.Substring(0, strNomeEspaco.IndexOf(" ")) + ", desembarque Residência CANCELADO. ";
                                    strmensagem += dHojeHoras.ToString(formato_data_hora);
                                    // Contacts without a token are skipped.
                                    if (varEmabarqueResid.TOKEN != null && varEmabarqueResid.TOKEN.Length > 0)
                                    {
                                        await EnviarPush(strmensagem, varEmabarqueResid.TOKEN);
                                    }
                                }
                            }
                            SelecionarUltimoLista();
                        }
                    }

                    // Type 2. On confirmation, a new restriction is written: code 1 if today's
                    // status-2 record exists, code 3 otherwise. The movement itself is left in
                    // place.
                    if (Dadostransportado.ID_TIPO_MOVIMENTO == 2) //cancelado aguardando condutor
                    {
                        bool resp_con = await DisplayAlert("ATENÇÃO", Dadostransportado.Nome + " solicitou cancelamento do embarque de retorno. Confirma? ", "Sim", "Não");
                        if (resp_con)
                        {
                            await AguardaConexao();
                            lstdadostransportadosnarota = await dadostransportadosnarota.GetTransportadoDaRotaAsync(intCodigoRota, true);
                            //CANCELAR OU ADICIONAR A RESTRIÇÃO PELA DESMARCAÇÃO DA OPERAÇÃO ANTERIOR
                            //VERIFICAR SE FOI RETIRADO NESSE DIA OU PELO SISTEMA PARA DECIDIR
                            lsttransportadoretiradorota = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(Convert.ToDateTime(DateTime.Now).ToString(formatoData), Dadostransportado.ID_TRANSPORTADO, 0, 2, 0);
                            if (lsttransportadoretiradorota.Count > 0)
                            {
                                await GravarRestricaoEmbarque(Dadostransportado.ID_TRANSPORTADO, 1);
                            }
                            else
                            {
                                await GravarRestricaoEmbarque(Dadostransportado.ID_TRANSPORTADO, 3);
                            }

                            await ConsultarTransportados_cancelar(intCodigoRota, true);

                            string strmensagem = string.Empty;
                            foreach (TransportadoResponsavelSMS varEmabarqueResid in transportadoresponsavelicms)
                            {
                                if (varEmabarqueResid.ID_TRANSPORTADO == Dadostransportado.ID_TRANSPORTADO)
                                {
                                    string strNomeEspaco = Dadostransportado.Nome + " ";
                                    strmensagem = "eBus On-Line : " + strNomeEspaco.Substring(0, strNomeEspaco.IndexOf(" ")) + ", solicitou cancelamento embarque retorno.";
                                    strmensagem += dHojeHoras.ToString(formato_data_hora);
                                    if (varEmabarqueResid.TOKEN != null && varEmabarqueResid.TOKEN.Length > 0)
                                    {
                                        await EnviarPush(strmensagem, varEmabarqueResid.TOKEN);
                                    }
                                }
                            }
                            SelecionarUltimoLista();
                        }
                    }

                    // Type 3 records a drop-off at the current position. GPS must be on, and the
                    // position is reverse-geocoded before the driver is asked to confirm.
                    if (Dadostransportado.ID_TIPO_MOVIMENTO == 3) //Desembarque fora do itinerário.
                    {

                        if (!CrossGeolocator.Current.IsGeolocationEnabled)
                        {
                            await DisplayAlert("ATENÇÃO", "Por favor, ligue o GPS antes de efetuar o desembarque alternativo.", "Retornar");
                            return;
                        }


                        var locator = CrossGeolocator.Current;
                        // Desired accuracy in metres for Plugin.Geolocator.
                        locator.DesiredAccuracy = 50;

                        // No timeout or cancellation token is given, and no heading is requested.
                        var position = await locator.GetPositionAsync(null, null, false);

                        double _latitudeAjuste = position.Latitude;
                        double _longitudeAjuste = position.Longitude;

                        await AguardaConexao();
                        ObterEnderecoPorLatLng _enderecolatlong = new ObterEnderecoPorLatLng();
                        string _endereco_proximo = string.Empty;
                        // Up to five tries with no pause between them. If every try returns an
                        // empty string, the method stops before asking the driver anything.
                        for (int i = 0; i < 5; i++)
                        {
                            _endereco_proximo = await _enderecolatlong.EnderecoLatLong(_latitudeAjuste, _longitudeAjuste);
                            if (_endereco_proximo != string.Empty)
                            {
                                break;
                            }
                        }

                        if (_endereco_proximo == string.Empty)
                        {
                            await DisplayAlert("ATENÇÃO", "Não foi possível obter o endereço de desembarque. Por favor, tente o desembarque novamente.", "Retornar");
                            return;
                        }

                        bool resp_con = await DisplayAlert("Atenção", "Confirma o desembarque de " + Dadostransportado.Nome + " no endereço: " + _endereco_proximo + " ?", "Sim", "Não");
                        if (resp_con)
                        {
                            //Busca transportado para 
                            await AguardaConexao();
                            lstdadostransportadosnarota = await dadostransportadosnarota.GetTransportadoDaRotaAsync(intCodigoRota, true);
                            // There is no break, so if the rider appears more than once the last
                            // sequence wins. If the rider is absent, the row's own SEQUENCIA
                            // stays.
                            foreach (TransportadoRota ExisteAlunoEscola in lstdadostransportadosnarota)
                            {
                                if (ExisteAlunoEscola.ID_TRANSPORTADO == Dadostransportado.ID_TRANSPORTADO)
                                {
                                    intSequenciaNaRota = ExisteAlunoEscola.SEQUENCIA;
                                }
                            }

                            // A type-4 movement together with a processed-sequence record marks
                            // the stop as done; the type-4 undo above removes both.
                            RotaMovimento novoRota_Movimento = new RotaMovimento
                            {
                                ID_ROTA_ABERTURA = intRotaAbertura,
                                DATA_HORA_MOVIMENTO = dHojeGravar.ToString(formato_data_hora),
                                ID_TIPO_MOVIMENTO = 4, //desembarque foi feito (FINALIZADO)
                                ID_TRANSPORTADO = Dadostransportado.ID_TRANSPORTADO
                            };
                            await AguardaConexao();
                            await dadosrotamovimento.AddRotaMovimentoAsync(novoRota_Movimento);

                            RotaSequenciaProcessada novaSequenciaProcessada = new RotaSequenciaProcessada
                            {
                                ID_ROTA_ABERTURA = intRotaAbertura,
                                ROTA_SEQUENCIA = intSequenciaNaRota
                            };
                            await AguardaConexao();
                            await dadossequenciaprocessada.AddRotaSequenciaProcessadaAsync(novaSequenciaProcessada);

                            foreach (TransportadoResponsavelSMS varEmbarqueRetorno in transportadoresponsavelicms)
                            {
                                if (varEmbarqueRetorno.ID_TRANSPORTADO == Dadostransportado.ID_TRANSPORTADO)
                                {
                                    string strNomeEspaco = varEmbarqueRetorno.NOME_ALUNO + " ";
                                    string strsms = "eBus On-Line : " + strNomeEspaco.Substring(0, strNomeEspaco.IndexOf(" ")) + " desembarcou no endereço : " + _endereco_proximo;
                                    strsms += dHojeGravar.ToString(formato_data_hora);
                                    await EnviarPush(strsms, varEmbarqueRetorno.TOKEN);
                                }
                            }

                        }

                        // Runs whether or not the drop-off was confirmed.
                        await ConsultarTransportados_cancelar(intCodigoRota, true);
                        SelecionarUltimoLista();
                    }
                    // Type 1, a home boarding. Deletes the movement and any processed-sequence
                    // record for the rider's stop.
                    if (Dadostransportado.ID_TIPO_MOVIMENTO == 1) //verificar apagar cancelamento embarque residncia
                    {
                        bool resp_con = await DisplayAlert("Atenção", "Confirma o CANCELAMENTO de embarque na residência de " + Dadostransportado.Nome + " ?", "Sim", "Não");
                        if (resp_con)
                        {
                            await AguardaConexao();
                            await dadosrotamovimento.DeletarRotaMovimentoAsync(Apagar_Rota_Movimento);


                            await AguardaConexao();
                            await DeletarRegistroSequencia(Dadostransportado.ID_TRANSPORTADO);
                                

                            await ConsultarTransportados_cancelar(intCodigoRota, true);

                            string strmensagem = string.Empty;
                            foreach (TransportadoResponsavelSMS varEmabarqueResid in transportadoresponsavelicms)
                            {
                                if (varEmabarqueResid.ID_TRANSPORTADO == Dadostransportado.ID_TRANSPORTADO)
                                {
                                    string strNomeEspaco = Dadostransportado.Nome + " ";
                                    strmensagem = "eBus On-Line : " + strNomeEspaco.Substring(0, strNomeEspaco.IndexOf(" ")) + ", embarque residência CANCELADO. ";
                                    strmensagem += dHojeHoras.ToString(formato_data_hora);
                                    if (varEmabarqueResid.TOKEN != null && varEmabarqueResid.TOKEN.Length > 0)
                                    {
                                        await EnviarPush(strmensagem, varEmabarqueResid.TOKEN);
                                    }
                                }
                            }
                            SelecionarUltimoLista();
                        }
                    }
                    // Type 0, no usable movement today. If today's status-2 record exists, the
                    // driver may delete it. Otherwise the rider's status decides between undoing a
                    // day cancellation and choosing a boarding or a restriction.
                    if (Dadostransportado.ID_TIPO_MOVIMENTO == 0) //cancelado restrição embarque na residência
                    {
                        //Verifica se o retirado restrição de embarque de embarque, se foi do condutor ou se gravado pelo aplicativo para opção dele excluir
                        await AguardaConexao();
                        lsttransportadoretiradorota = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(Convert.ToDateTime(DateTime.Now).ToString(formatoData), Dadostransportado.ID_TRANSPORTADO, 0, 2, 0);
                        if (lsttransportadoretiradorota.Count > 0)
                        {
                            var respRetirar = await DisplayAlert("Atenção", "Confirma o CANCELAMENTO de embarque na residência de " + Dadostransportado.Nome + " ?", "Sim", "Não");
                            if (respRetirar)
                            {
                                TransportadoRetiradoRota apagarRetiradoRota = new TransportadoRetiradoRota
                                {
                                    ID_TRANSPORTADO_RETIRADO_ROTA = lsttransportadoretiradorota[0].ID_TRANSPORTADO_RETIRADO_ROTA
                                };
                                await AguardaConexao();
                                await dadostransportadoretiradorota.DeletarTransporadoRetiradoRotaAsync(apagarRetiradoRota);
                                // Called without AguardaConexao, but that overload waits for
                                // connectivity before each of its own calls.
                                await DeletarRegistroSequencia(Dadostransportado.ID_TRANSPORTADO);

                                if (dadostransportadoretiradorota != null)
                                {
                                    await AguardaConexao();
                                    lstdadostransportadosnarota = await dadostransportadosnarota.GetTransportadoDaRotaAsync(intCodigoRota, true);
                                    string strmensagem = string.Empty;
                                    foreach (TransportadoResponsavelSMS varEmabarqueResid in transportadoresponsavelicms)
                                    {
                                        if (varEmabarqueResid.ID_TRANSPORTADO == Dadostransportado.ID_TRANSPORTADO)
                                        {
                                            string strNomeEspaco = Dadostransportado.Nome + " ";
                                            strmensagem = "eBus On-Line : " + strNomeEspaco.Substring(0, strNomeEspaco.IndexOf(" ")) + ", restrição de embarque na residência retirado pelo condutor. ";
                                            strmensagem += dHojeHoras.ToString(formato_data_hora);
                                            if (varEmabarqueResid.TOKEN != null && varEmabarqueResid.TOKEN.Length > 0)
                                            {
                                                await EnviarPush(strmensagem, varEmabarqueResid.TOKEN);
                                            }
                                        }
                                    }
                                    await DisplayAlert("Operação Especial", Dadostransportado.Nome + ",  teve o cancelamento do embarque na residência retirado.", "Continuar.");
                                    await ConsultarTransportados_cancelar(intCodigoRota, true);
                                    SelecionarUltimoLista();
                                    return;
                                }
                                else
                                {
                                    await ConsultarTransportados_cancelar(intCodigoRota, true);
                                    SelecionarUltimoLista();
                                }
                            }
                        }
                        // Reached only when no status-2 record exists today. After a "Não" above,
                        // the list is still non-empty, so the handler ends without further
                        // prompts.
                        if (lsttransportadoretiradorota.Count == 0)
                        {
                            // Status 1 undoes a day cancellation. The school comes from today's
                            // first status-1 record, so an empty lookup throws at [0] into the
                            // catch.
                            if (Dadostransportado.ID_STATUS_AUSENCIA == 1) //Cancelado rota dia
                            {
                                await AguardaConexao();
                                lsttransportadoretiradorota = await dadostransportadoretiradorota.GetTranportadoRetiradoRotaDataTransportdoResponsavelAsync(Convert.ToDateTime(DateTime.Now).ToString(formatoData), Dadostransportado.ID_TRANSPORTADO, 0, 1, 0);

                                var respRetirar = await DisplayAlert("Atenção", "Confirma a retirada do CANCELAMENTO para rota do dia de " + Dadostransportado.Nome + " ?", "Sim", "Não");
                                if (respRetirar)
                                {
                                    int intIdenInstituicao = lsttransportadoretiradorota[0].ID_INSTITUICAO;
                                    TransportadoRetiradoRota apagarRetiradoRota = new TransportadoRetiradoRota
                                    {
                                        ID_TRANSPORTADO_RETIRADO_ROTA = lsttransportadoretiradorota[0].ID_TRANSPORTADO_RETIRADO_ROTA
                                    };
                                    await AguardaConexao();
                                    await dadostransportadoretiradorota.DeletarTransporadoRetiradoRotaAsync(apagarRetiradoRota);
                                    if (dadostransportadoretiradorota != null)
                                    {
                                        // Decides whether the rider's school stop is already
                                        // processed in this run. Unlike the first block's check,
                                        // every matching row is visited and the last one decides
                                        // the flag.
                                        bool blnEscolaProcessada = false;
                                        sequenciaAluno = 0;
                                        await AguardaConexao();
                                        transportadorotaComEscola_Conferir = await dadostransportadorota_com_escola.GetTransportadoDaRotaAsync(intCodigoRota, true);
                                        foreach (TransportadoRota itemretorno in transportadorotaComEscola_Conferir)
                                        {
                                            if (itemretorno.ID_TRANSPORTADO == lsttransportadoretiradorota[0].ID_TRANSPORTADO)
                                            {
                                                // sequenciaAluno stays 0 if this rider is not found
                                                // among the route rows.
                                                sequenciaAluno = itemretorno.SEQUENCIA;
                                                break;
                                            }
                                        }
                                        await AguardaConexao();
                                        transportadorotaComEscola = await dadostransportadorota_com_escola.GetTransportadoDaRotaAsync(intCodigoRota, false);
                                        //Verifica se escola já foi processadada
                                        foreach (TransportadoRota itemescola in transportadorotaComEscola)
                                        {
                                            if (itemescola.ID_INSTITUICAO == intIdenInstituicao)
                                            {
                                                await AguardaConexao();
                                                Lstsequenciaprocessada_verificar = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(intRotaAbertura, itemescola.SEQUENCIA);
                                                if (Lstsequenciaprocessada_verificar.Count > 0)
                                                {
                                                    blnEscolaProcessada = true;
                                                }
                                                else
                                                {
                                                    blnEscolaProcessada = false;
                                                }
                                            }
                                        }
                                        await AguardaConexao();
                                        lstdadostransportadosnarota = await dadostransportadosnarota.GetTransportadoDaRotaAsync(intCodigoRota, true);

                                        // The decision rests on the last school row checked above.
                                        if (blnEscolaProcessada)
                                        {
                                            RotaMovimento novoRota_Movimento2 = new RotaMovimento
                                            {
                                                ID_ROTA_ABERTURA = intRotaAbertura,
                                                DATA_HORA_MOVIMENTO = dHojeHoras.ToString(formato_data_hora),
                                                ID_TIPO_MOVIMENTO = 2, //CONSIDERO COMO AGUARDANDO RETORNO, COMO A ESCOLA JÁ FOI PROCESSADA, ITEM NÃO PODE SER EMBARCADO NESTA ROTA.
                                                ID_TRANSPORTADO = Dadostransportado.ID_TRANSPORTADO,
                                                SEQUENCIA = sequenciaAluno
                                            };
                                            await AguardaConexao();
                                            await dadosrotamovimento.AddRotaMovimentoAsync(novoRota_Movimento2);
                                        }
                                        else
                                        {
                                            //Apaga registro sequencia processada, essa sequencia deve ser processada normalmente pois o aluno esta recuperado.
                                            await AguardaConexao();
                                            await DeletarRegistroSequencia(Dadostransportado.ID_TRANSPORTADO);
                                        }
                                    }
                                    await ConsultarTransportados_cancelar(intCodigoRota, true);
                                    SelecionarUltimoLista();
                                }
                                return;
                            }
                            else
                            {
                                // Status 0, 2 or 3 with no status-2 record today. Boarding is
                                // offered first; "Não" leads to the restriction choices.
                                var resp = await DisplayAlert("Atenção", "Confirma embarque de " + Dadostransportado.Nome + " ?", "Sim", "Não");
                                if (resp)  //e Embarcado
                                {
                                    //Busca sequencia para embarque na rota
                                    await AguardaConexao();
                                    lstdadostransportadosnarota = await dadostransportadosnarota.GetTransportadoDaRotaAsync(intCodigoRota, true);
                                    foreach (TransportadoRota ExisteAlunoEscola in lstdadostransportadosnarota)
                                    {
                                        if (ExisteAlunoEscola.ID_TRANSPORTADO == Dadostransportado.ID_TRANSPORTADO)
                                        {
                                            intSequenciaNaRota = ExisteAlunoEscola.SEQUENCIA;
                                            break;
                                        }
                                    }
                                    // Type 1 gives the yellow pin on refresh and is what the
                                    // type-1 branch above deletes.
                                    intTipoMovimento = 1;
                                    RotaMovimento novoRota_Movimento = new RotaMovimento
                                    {
                                        ID_ROTA_ABERTURA = intRotaAbertura,
                                        DATA_HORA_MOVIMENTO = dHojeGravar.ToString(formato_data_hora),
                                        ID_TIPO_MOVIMENTO = intTipoMovimento,
                                        ID_TRANSPORTADO = Dadostransportado.ID_TRANSPORTADO,
                                        SEQUENCIA = intSequenciaNaRota
                                    };
                                    await AguardaConexao();
                                    await dadosrotamovimento.AddRotaMovimentoAsync(novoRota_Movimento);
                                    await ConsultarTransportados_cancelar(intCodigoRota, true);
                                    SelecionarUltimoLista();

                                    string strmensagem = string.Empty;
                                    foreach (TransportadoResponsavelSMS varEmabarqueResid in transportadoresponsavelicms)
                                    {
                                        if (varEmabarqueResid.ID_TRANSPORTADO == Dadostransportado.ID_TRANSPORTADO)
                                        {
                                            string strNomeEspaco = Dadostransportado.Nome + " ";
                                            strmensagem = "eBus On-Line : " + strNomeEspaco.Substring(0, strNomeEspaco.IndexOf(" ")) + " embarcou na residência. ";
                                            strmensagem += dHojeHoras.ToString(formato_data_hora);
                                            if (varEmabarqueResid.TOKEN != null && varEmabarqueResid.TOKEN.Length > 0)
                                            {
                                                await EnviarPush(strmensagem, varEmabarqueResid.TOKEN);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    //Cancelamento pelo condutor Fora da rota do dia ou somente na residência
                                    string action = string.Empty;
                                    // Status 3 riders are offered only the whole-day option.
                                    // Others also get the home-boarding-only option.
                                    if (Dadostransportado.ID_STATUS_AUSENCIA == 3)
                                    {
                                        action = await DisplayActionSheet("Tipo de operação", "Cancelar", null, "Fora Rota Dia");
                                        if (action == "Cancelar")
                                        {
                                            // Resets the selection and stops without writing
                                            // anything.
                                            LstListaTranspRota.SelectedItem = -1;
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        action = await DisplayActionSheet("Tipo de operação", "Cancelar", null, "Fora Rota Dia", "Fora Embarque Residência");
                                        if (action == "Cancelar")
                                        {
                                            LstListaTranspRota.SelectedItem = -1;
                                            return;
                                        }

                                    }

                                    // "Fora Rota Dia" writes restriction code 1 and the other
                                    // option writes code 2. Both rely on GravarRestricaoEmbarque
                                    // to look up the rider's school.
                                    if (action == "Fora Rota Dia")
                                    {
                                        await GravarRestricaoEmbarque(Dadostransportado.ID_TRANSPORTADO, 1);
                                    }
                                    else if (action == "Fora Embarque Residência") //somente para embarque na residência (fechar a lista dá null: nada é gravado)
                                    {
                                        await GravarRestricaoEmbarque(Dadostransportado.ID_TRANSPORTADO, 2);
                                        await DisplayAlert("AVISO", Dadostransportado.Nome + ", retirado(a) somente do embarque na RESIDÊNCIA, e RETORNO confirmado.", "Continuar.");
                                    }
                                    // The refresh runs for either choice and also when no option
                                    // was picked.
                                    await ConsultarTransportados_cancelar(intCodigoRota, true);
                                    SelecionarUltimoLista();
                                }
                            }
                        }
                    }
                }
                // Clearing the selection lets the same row be tapped again. It is reached by every
                // path that does not return earlier.
                LstListaTranspRota.SelectedItem = -1;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Sends one Firebase Cloud Messaging notification to a device token, with the given text,
        /// a fixed title and click_action "andamentorota". It builds a new HttpClient for each
        /// call, waits for connectivity, then posts JSON to the send endpoint with the server-key
        /// header. A null token sends nothing, and a non-success status shows an Android toast. An
        /// exception inside the try shows an alert instead of reaching the caller, but the client
        /// setup sits before the try, so errors there do reach the caller.
        /// </summary>
        private async System.Threading.Tasks.Task EnviarPush(string _strmensagem, string _strtoken)
        {
            string jsonNotificationFormat = string.Empty;
            var client = new HttpClient();
            await AguardaConexao();
            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            // TryAddWithoutValidation accepts the "key=" value as is, without parsing it as a
            // typed authorization header.
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "key=" + FCM_SERVER_KEY);
            client.BaseAddress = new Uri(FCM_ENDERECO);

            try
            {
                if (_strtoken != null)
                {
                    // An anonymous object that Json.NET serializes into the message body: "to"
                    // plus a nested "notification" object.
                    var payload = new
                    {
                        to = _strtoken,
                        notification = new
                        {
                            title = "Sr(a) Responsável",
                            body = _strmensagem,
                            click_action = "andamentorota"
                        }
                    };
                    jsonNotificationFormat = Newtonsoft.Json.JsonConvert.SerializeObject(payload);
                    StringContent content = new StringContent(jsonNotificationFormat, Encoding.UTF8, "application/json");

                    await AguardaConexao();
                    HttpResponseMessage result = await client.PostAsync("send", content);
                    if (!result.IsSuccessStatusCode)
                    {
                        // Only the HTTP status is checked; the response body is not read.
                        Android.Widget.Toast.MakeText(Android.App.Application.Context, "Falha ao enviar notificação. ", Android.Widget.ToastLength.Long).Show();
                    }
                }
            }
            catch
            {
                await this.DisplayAlert("Atenção", "Ocorreu um problema ao enviar notificação para os responsáveis.", "Continuar");
            }
        }

        /// <summary>
        /// Loads the contact rows with push tokens for a route into transportadoresponsavelicms. On
        /// failure the field keeps its previous value, which is null before the first success, and
        /// the push loops in the tap handler then use that value.
        /// </summary>
        public async Task CarregarListaTransportadosRota(int _int_id_rota)
        {
            try
            {
                await AguardaConexao();
                transportadoresponsavelicms = await dadostransportadosresponsavelsms.GetTransportadoResponsavelCodigoRotaSMSAsync(_int_id_rota);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes the processed-sequence record for one sequence of a run. With _intSequencia at 0
        /// or below, the lookup is skipped and whatever the last lookup left in
        /// Lstsequenciaprocessada decides what is deleted. Only the first returned record is
        /// deleted, by its ID_SEQUENCIA_PROCESSADA. Errors are swallowed.
        /// </summary>
        private async Task DeletarRegistroSequencia(int _idTransportado, int _intCodigoRota, int _intRotaAbertura, int _intSequencia)
        {
            int intSequenciaNaRota = 0;
            try
            {
                //Busca a sequencia processada do registro sequencia processada
                if (_intSequencia > 0)
                {
                    await AguardaConexao();
                    Lstsequenciaprocessada = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(_intRotaAbertura, _intSequencia);
                }
                // Lstsequenciaprocessada is null before any lookup on this page; in that case
                // Count throws into the empty catch and nothing is deleted.
                if (Lstsequenciaprocessada.Count > 0)
                {
                    //Deleta registro, sequencia processada na abertura da rota por veículo
                    VelnoZa.Models.RotaSequenciaProcessada apagarSequenciaProcessada = new VelnoZa.Models.RotaSequenciaProcessada
                    {
                        ID_SEQUENCIA_PROCESSADA = Lstsequenciaprocessada[0].ID_SEQUENCIA_PROCESSADA,
                        ID_ROTA_ABERTURA = _intRotaAbertura,
                        ROTA_SEQUENCIA = intSequenciaNaRota
                    };
                    await AguardaConexao();
                    await dadossequenciaprocessada.DeletarRotaSequenciaProcessadaAsync(apagarSequenciaProcessada);
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes the processed-sequence record for the rider's stop in the current run. The
        /// rider's sequence comes from the route rows, and the last match wins. A rider not on the
        /// route keeps sequence 0, so the lookup is skipped and the previous Lstsequenciaprocessada
        /// contents decide the delete, as in the other overload. Errors are swallowed.
        /// </summary>
        private async System.Threading.Tasks.Task DeletarRegistroSequencia(int _idTransportado)
        {
            int intSequenciaNaRota = 0;
            try
            {
                //Busca sequencia para embarque na rota
                await AguardaConexao();
                // Passes true here, as every rider-sequence lookup on this page does. The school
                // checks pass false.
                lstdadostransportadosnarota = await dadostransportadosnarota.GetTransportadoDaRotaAsync(intCodigoRota, true);

                foreach (TransportadoRota ExisteAlunoEscola in lstdadostransportadosnarota)
                {
                    if (ExisteAlunoEscola.ID_TRANSPORTADO == _idTransportado)
                    {
                        intSequenciaNaRota = ExisteAlunoEscola.SEQUENCIA;
                    }
                }

                //Busca a sequencia processada do registro sequencia processada
                if (intSequenciaNaRota > 0)
                {
                    await AguardaConexao();
                    Lstsequenciaprocessada = await dadossequenciaprocessada.GetRotaSequenciaProcessadaAsync(intRotaAbertura, intSequenciaNaRota);
                }
                if (Lstsequenciaprocessada.Count > 0)
                {
                    //Deleta registro, sequencia processada na abertura da rota por veículo
                    VelnoZa.Models.RotaSequenciaProcessada apagarSequenciaProcessada = new VelnoZa.Models.RotaSequenciaProcessada
                    {
                        ID_SEQUENCIA_PROCESSADA = Lstsequenciaprocessada[0].ID_SEQUENCIA_PROCESSADA,
                        ID_ROTA_ABERTURA = intRotaAbertura,
                        ROTA_SEQUENCIA = intSequenciaNaRota
                    };
                    await AguardaConexao();
                    await dadossequenciaprocessada.DeletarRotaSequenciaProcessadaAsync(apagarSequenciaProcessada);
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds a new absence record for today for a rider, with the given status code; callers
        /// pass 1, 2 or 3. The rider's school is copied from its record. Nothing existing is
        /// deleted here. On any failure, including an empty rider lookup that throws at [0], it
        /// shows an alert asking the driver to repeat the process.
        /// </summary>
        private async Task GravarRestricaoEmbarque(int _idTranportado, int _codigoRestricao)
        {
            try
            {
                await AguardaConexao();
                lstdadostransportado = await dadostransportado.GetTransportadoAsync(_idTranportado, 0);
                TransportadoRetiradoRota novotransportadoRetiradoRota = new TransportadoRetiradoRota
                {
                    ID_TRANSPORTADO = _idTranportado,
                    DATA_SUSPENSAO = Convert.ToDateTime(DateTime.Now).ToString(formato_data_hora),
                    ID_STATUS_AUSENCIA = _codigoRestricao,
                    ID_INSTITUICAO = lstdadostransportado[0].ID_INSTITUICAO,
                    NOME_ALUNO = string.Empty,
                    TX_STATUS  = string.Empty,
                    ORIGEM     = 2
                };
                await AguardaConexao();
                await dadostransportadoretiradorota.AddTransportadoRetiradoRotaAsync(novotransportadoRetiradoRota);
            }
            catch(Exception)
            {
                await this.DisplayAlert("Atenção", "Ocorreu um problema ao atualizar a restrição embarque. Por favor, repita o processo.", "Continuar");
            }
        }
    }
}
