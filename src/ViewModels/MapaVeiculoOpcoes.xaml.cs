/*
 * Popup of route options for one route code: turning live GPS updates on or off, or telling
 * guardians by push notification that the vehicle is late, broken down or back to normal. Each
 * option first closes the popup. The three notice options load the route's guardians into a field
 * with ObterAlunosResponsaveisRota, pass the text to EnviarMensagem and store a status code in
 * App.intStatusRota. EnviarMensagem decides per guardian, from the server day's movement and
 * pickup records, whether to send, sets strMensagemComplemento and calls EnviarPush, which posts
 * to Firebase Cloud Messaging. Network steps first wait in AguardaConexao.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Messaging;
using VelnoZa.Models;
using Plugin.Geolocator.Abstractions;
using Plugin.Geolocator;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using static Android.Accessibility.CaptioningService;
using VelnoZa.Service;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class MapaVeiculoOpcoes : PopupPage
    {
        // Chave do servidor do Firebase.
        private const string FCM_ENDERECO = "https://fcm.googleapis.com/fcm/";
        /// <summary>
        /// Sent in the Authorization header, after the prefix "key=", on every request EnviarPush
        /// builds.
        /// </summary>
        private const string FCM_SERVER_KEY = "YOUR_FCM_SERVER_KEY";

        /// <summary>
        /// Replaced with the server's date and time at the start of each EnviarMensagem run; its
        /// DATA_ATUAL decides which day's movement and pickup records are queried.
        /// </summary>
        private DatHoraBD datahorabd;
        private Service.DadosTransportadosResponsavelSMS dadostransportadosresponsavelsms;
        private Service.DadosRotaMovimento dadosrotamovimento;
        private Service.DadosAdministrador dadosadministrador;
        private Service.DadosTransportadoDataSuspensao dadostransportadorota;
        /// <summary>
        /// Guardian list for the route, filled by ObterAlunosResponsaveisRota; it stays null until
        /// that call succeeds, so EnviarMensagem must run after it.
        /// </summary>
        private List<TransportadoResponsavelSMS> transportadoresponsavelicms;
        /// <summary>
        /// Reused for each guardian inside EnviarMensagem, so these two lists hold only the latest
        /// query result.
        /// </summary>
        private List<RotaMovimento> lstdadosrotamovimento;
        private List<TransportadoRetiradoRota> transportadorota;
        /// <summary>
        /// Route code given to the constructor and the only argument ObterAlunosResponsaveisRota
        /// passes to the server.
        /// </summary>
        private int int_codigo_rota = 0;
        /// <summary>
        /// Extra line appended to the notification body; set per guardian by EnviarMensagem and
        /// read by EnviarPush, so it must be set before each push call.
        /// </summary>
        private string strMensagemComplemento = string.Empty;

        /// <summary>
        /// Creates the service objects used by the tap handlers and keeps the route code; no
        /// network call happens here.
        /// </summary>
        public MapaVeiculoOpcoes(int _int_rota)
        {

            InitializeComponent();

            dadosadministrador = new Service.DadosAdministrador();
            dadosrotamovimento = new Service.DadosRotaMovimento();
            dadostransportadorota = new Service.DadosTransportadoDataSuspensao();
            datahorabd = new Models.DatHoraBD();

            int_codigo_rota = _int_rota;
            dadostransportadosresponsavelsms = new Service.DadosTransportadosResponsavelSMS();
        }
        private async void OnTapGPS(object sender, EventArgs e)
        {
            try
            {
                // The popup is closed before any work, so a later alert or toast appears after the
                // options are gone.
                await PopupNavigation.PopAsync(true);
                // Flips the shared App flag; the toast tells which state it now holds.
                if (App.blnMovimentaVeiculo == true)
                {
                    App.blnMovimentaVeiculo = false;
                    Android.Widget.Toast.MakeText(Android.App.Application.Context, "Atualização do GPS desativada.", Android.Widget.ToastLength.Long).Show();
                }
                else
                {
                    App.blnMovimentaVeiculo = true;
                    Android.Widget.Toast.MakeText(Android.App.Application.Context, "Atualização do GPS ativada.", Android.Widget.ToastLength.Long).Show();
                }
            }
            catch
            {
                await DisplayAlert("Atenção", "Falha ao ativar/desativar GPS. Faça novamente.", "Continuar");
            }
        }
        private async void OnTapAtrasado(object sender, EventArgs e)
        {
            try
            {
                await PopupNavigation.PopAsync(true);
                string sMensagem = "eBraraLia-Line - ATENÇÃO, ESTAMOS ATRASADOS.";

                // Messages go out only if the guardian list loaded, but the status code below is
                // stored either way, since EnviarMensagem reports its own errors.
                if (await ObterAlunosResponsaveisRota())
                {
                    await EnviarMensagem(sMensagem);
                }
                // 1 marks the route as delayed; the breakdown and normalized handlers store 2 and
                // 0.
                App.intStatusRota = 1;
            }
            catch
            {
                await DisplayAlert("Atenção", "Falha ao enviar notificação. Faça novamente.", "Continuar");
            }
        }
        private async void OnTapQuebrado(object sender, EventArgs e)
        {
            try
            {
                await PopupNavigation.PopAsync(true);
                string sMensagem = "eBraraLia-Line - ATENÇÃO, VEÍCULO COM PROBLEMAS MECÂNICOS.";
                if (await ObterAlunosResponsaveisRota())
                {
                    await EnviarMensagem(sMensagem);
                }
                App.intStatusRota = 2;
            }
            catch
            {
                await DisplayAlert("Atenção", "Falha ao enviar notificação. Faça novamente.", "Continuar");
            }
        }
        private async void OnTapNormalizada(object sender, EventArgs e)
        {
            try
            {
                await PopupNavigation.PopAsync(true);
                string sMensagem = "eBraraLia-Line - ATENÇÃO, SITUAÇÃO DA ROTA NORMALIZADA.";
                if (await ObterAlunosResponsaveisRota())
                {
                    await EnviarMensagem(sMensagem);
                }
                App.intStatusRota = 0;
            }
            catch
            {
                await DisplayAlert("Atenção", "Falha ao enviar notificação. Faça novamente.", "Continuar");
            }
        }

       

       
        private async void BtnCancelar_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync(true);
        }

        /// <summary>
        /// Waits for connectivity, then loads the guardians of int_codigo_rota into
        /// transportadoresponsavelicms; any exception becomes false, so callers skip sending.
        /// </summary>
        private async Task<bool> ObterAlunosResponsaveisRota()
        {
            try
            {
                await AguardaConexao(false);

                transportadoresponsavelicms = await dadostransportadosresponsavelsms.GetTransportadoResponsavelCodigoRotaSMSAsync(int_codigo_rota);
              
                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Sends the notice to each guardian with a non-empty token, skipping children the day's
        /// movement or pickup records mark as absent or collected. An exception for one guardian
        /// skips only that guardian, and an alert reports it after the loop.
        /// </summary>
        public async Task EnviarMensagem(string _strMensagem)
        {
            bool blnMostrarMensagem = false;
            try
            {
                string formatoData = "dd-MM-yyyy";

                await AguardaConexao(false);

                // The date comes from the server rather than the device clock, so every guardian
                // is checked against the same day.
                datahorabd = await dadosadministrador.GetDataHoraBdAsync();

                bool blnFalhaResponsavel = false;
                // Each guardian has its own try block, so an error for one does not stop the
                // others.
                foreach (TransportadoResponsavelSMS lerResponsaveis in transportadoresponsavelicms)
                {
                    try
                    {
                    // Only the empty string is skipped here; a null TOKEN passes and is dropped
                    // later by the null check in EnviarPush.
                    if (lerResponsaveis.TOKEN != "")
                    {

                        await AguardaConexao(false);
                        // The server date is parsed and rewritten with formatoData, day, month and
                        // four-digit year joined by dashes, then this child's movements for that
                        // day are fetched.
                        lstdadosrotamovimento = await dadosrotamovimento.GetRotaMovimentoIdDataAsync(lerResponsaveis.ID_TRANSPORTADO, System.DateTime.Parse(datahorabd.DATA_ATUAL).ToString(formatoData));
                        if (lstdadosrotamovimento.Count > 0)
                        {
                            // Only the first movement record decides: type 1 or 3 sends with the
                            // map line, type 4 sends nothing, and type 2 checks pickup records.
                            if (lstdadosrotamovimento[0].ID_TIPO_MOVIMENTO == 1)
                            {
                                blnMostrarMensagem = true;
                                strMensagemComplemento = "\nO mapa de monitoramento mostra onde estamos.";
                            }
                            else
                            {
                                // Cleared here, so when type 2 below does send, the body has no
                                // map line.
                                strMensagemComplemento = string.Empty;
                                if (lstdadosrotamovimento[0].ID_TIPO_MOVIMENTO == 3)
                                {
                                    blnMostrarMensagem = true;
                                    strMensagemComplemento = "\nO mapa de monitoramento mostra onde estamos.";
                                }
                                else
                                {
                                    if (lstdadosrotamovimento[0].ID_TIPO_MOVIMENTO == 4)
                                    {
                                        blnMostrarMensagem = false;
                                        strMensagemComplemento = string.Empty;
                                    }
                                    else
                                    {
                                        if (lstdadosrotamovimento[0].ID_TIPO_MOVIMENTO == 2)
                                        {
                                            await AguardaConexao(false);
                                            // Type 2: a pickup record with code 3, or failing that
                                            // code 1, for this child and guardian on that day
                                            // suppresses the message; with neither, it is sent
                                            // with an empty complement.
                                            transportadorota = await dadostransportadorota.GetRetiradoRotaDataResponsavelTransportado(System.DateTime.Parse(datahorabd.DATA_ATUAL).ToString(formatoData), lstdadosrotamovimento[0].ID_TRANSPORTADO, lerResponsaveis.ID_RESPONSAVEL, 3, 0);
                                            if (transportadorota.Count > 0)  // Verificar se ja temos o registro programação de responsáveis
                                            {
                                                blnMostrarMensagem = false;
                                                strMensagemComplemento = string.Empty;
                                            }
                                            else
                                            {
                                                await AguardaConexao(false);
                                                transportadorota = await dadostransportadorota.GetRetiradoRotaDataResponsavelTransportado(System.DateTime.Parse(datahorabd.DATA_ATUAL).ToString(formatoData), lstdadosrotamovimento[0].ID_TRANSPORTADO, lerResponsaveis.ID_RESPONSAVEL, 1, 0);
                                                if (transportadorota.Count > 0)  // Verificar se ja temos o registro programação de responsáveis
                                                {
                                                    blnMostrarMensagem = false;
                                                    strMensagemComplemento = string.Empty;
                                                }
                                                else
                                                {
                                                    blnMostrarMensagem = true;
                                                }

                                            }


                                        }
                                    }

                                }
                            }
                        }
                        else
                        {
                            await AguardaConexao(false);
                            // No movement recorded today: a pickup record with code 2 suppresses
                            // the message; otherwise it is sent with the map line.
                            transportadorota = await dadostransportadorota.GetRetiradoRotaDataResponsavelTransportado(System.DateTime.Parse(datahorabd.DATA_ATUAL).ToString(formatoData), lerResponsaveis.ID_TRANSPORTADO, lerResponsaveis.ID_RESPONSAVEL, 2, 0);
                            if (transportadorota.Count > 0)  // Verificar se ja temos o registro programação de responsáveis
                            {
                                blnMostrarMensagem = false;
                                strMensagemComplemento = string.Empty;
                            }
                            else
                            {
                                blnMostrarMensagem = true;
                                strMensagemComplemento = "\nO mapa de monitoramento mostra onde estamos.";
                            }
                        }

                        if (blnMostrarMensagem)
                        {
                            // EnviarPush catches its own exceptions, so a failed post shows its
                            // own alert and does not set blnFalhaResponsavel.
                            await EnviarPush(_strMensagem, lerResponsaveis.TOKEN);
                        }

                    }
                    }
                    catch
                    {
                        // Any error for this guardian, such as a failed query or a DATA_ATUAL that
                        // does not parse, is noted and the loop moves on.
                        blnFalhaResponsavel = true;
                    }

                }
                if (blnFalhaResponsavel)
                {
                    // One summary alert after the loop, however many guardians failed.
                    await DisplayAlert("Atenção", "Ocorreu um problema ao enviar notificação para alguns responsáveis.", "Continuar");
                }
            }
            catch
            {
                // Reached when the server date cannot be fetched or the guardian list is null,
                // before any message is sent.
                await DisplayAlert("Atenção", "Falha ao enviar notificação. Faça novamente.", "Continuar");
            }
        }
       
        /// <summary>
        /// Builds an HTTP client with a JSON Accept header, the server key and the FCM base
        /// address, then posts one notification to the given device token.
        /// </summary>
        private async Task EnviarPush(string _strmensagem, string _strtoken)
        {
            await AguardaConexao(false);

            try
            {
                string sConteudo = string.Empty;
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "key=" + FCM_SERVER_KEY);
                // The base ends in a slash, so the relative "send" below resolves to that base
                // address followed by send.
                client.BaseAddress = new Uri(FCM_ENDERECO);

              
                if (_strtoken != null)
                {
                    // Json.NET turns this anonymous object into the payload: the target token plus
                    // title, body (message plus strMensagemComplemento) and badge.
                    object data = new
                    {
                        to = _strtoken,
                        notification = new
                        {
                            title = "Sr(a) Responsável",
                            body = _strmensagem + strMensagemComplemento,
                            badge = "informacao"
                        }

                    };

                    sConteudo = JsonConvert.SerializeObject(data);
                    var content = new StringContent(sConteudo, Encoding.UTF8, "application/json");
                    await AguardaConexao(false);
                    var result = await client.PostAsync("send", content);
                    // A non-success status only shows a toast; nothing is retried or thrown.
                    if (!(result.IsSuccessStatusCode))
                    {
                        Android.Widget.Toast.MakeText(Android.App.Application.Context, "Falha ao enviar notificação. ", Android.Widget.ToastLength.Long).Show();
                    }
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Ocorreu um problema ao enviar notificação para os responsáveis.", "Continuar");
            }
        }

        /// <summary>
        /// Left empty, so showing the popup loads nothing; data loads only when an option is
        /// tapped.
        /// </summary>
        protected override void OnAppearing()
        {
            
        }
      
        /// <summary>
        /// Repeats the internet check until InternetDisponivel reports a connection, then returns
        /// true; if the check throws, it returns false.
        /// </summary>
        public async Task<bool> AguardaConexao(bool blnReativaBotao)
        {
            try
            {
                InternetDisponivel internetDisponivel = new InternetDisponivel();
                while (await internetDisponivel.ChecarInternetDisponivel() == false)
                {
                // Aguarda o sinal da internet ser restabelecido.
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

    }
}
