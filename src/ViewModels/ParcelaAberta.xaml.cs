/*
 * Shows a popup of overdue installments for one administrator from a given due date, grouped by
 * student, and lets the user send a collection message for one student. The constructor loads rows
 * through DadosContratoParcela and flattens each student's group into display rows, where only the
 * first row carries the name and a visible switch, then binds them to the list. Turning a switch
 * on walks those display rows, gathers that student's installments into message text and opens a
 * WhatsApp chat with the responsible person's phone, then clears every switch. The back button is
 * consumed, so the exit button or the empty-result path closes the popup.
 */
using VelnoZa.Models;
using VelnoZa.Service;
using VelnoZa.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParcelaAberta : PopupPage, INotifyPropertyChanged
    {
        DadosContratoParcela dadoscontratoparcela;
        /// <summary>
        /// Raw rows as returned by the service, before grouping.
        /// </summary>
        public List<Contrato_Parcela_Atraso> contrato_parcela_atraso;
        /// <summary>
        /// Display rows bound to the list: a named header row per student followed by nameless rows
        /// for that student's other installments.
        /// </summary>
        public ObservableCollection<Contrato_Parcela_Atraso> contrato_Parcela_Atraso_GRID { get; }
        public ParcelaAberta(int _intaddministrador, string _vencimento, string _total_vencido)
        {
            // InitializeComponent must run first because Animar and the load touch controls it
            // creates.
            InitializeComponent();
            Animar();
            contrato_Parcela_Atraso_GRID = new ObservableCollection<Contrato_Parcela_Atraso>();
            dadoscontratoparcela = new DadosContratoParcela();
            // The load is not awaited, so the constructor returns before rows arrive; the
            // collection is created above because the load appends to it.
            LerMostrarDebitos(_intaddministrador, _vencimento, _total_vencido);


        }

        async Task LerMostrarDebitos(int _id_administrador, string _data_inicial, string _total_vencido)
        {
            try
            {

                contrato_parcela_atraso = await dadoscontratoparcela.GetContratoParcelaAtraso(_id_administrador, _data_inicial);

                // LINQ GroupBy keeps groups in the order each name first appears, and items inside
                // a group in their original order.
                var agrupado = (from item in contrato_parcela_atraso
                                group item by item.NOME_ALUNO into @group
                                select new
                                {
                                    NomeAgrupado = @group.Key,
                                    Items = @group.ToList()
                                }).ToList();
                string strnome = string.Empty;

                foreach (var dados in agrupado)
                {
                    int idx = 0;
                    int intlinha = 1;

                    strnome = dados.NomeAgrupado;
                    idx = dados.Items.Count;
                    for (int i = 0; i < idx; i++)
                    {
                        // Only the first item of a group sees a non-empty name, because the name
                        // is cleared after that row is added. For three installments of one
                        // student this gives one header row and two continuation rows.
                        if (strnome != string.Empty)
                        {
                            contrato_Parcela_Atraso_GRID.Add(new Contrato_Parcela_Atraso
                            {
                                NOME_ALUNO = strnome,
                                NUMERO_PARCELA = dados.Items[i].NUMERO_PARCELA,
                                VALOR_PARCELA = dados.Items[i].VALOR_PARCELA,
                                DATA_VENCIMENTO = dados.Items[i].DATA_VENCIMENTO,
                                DIAS_ATRASO = dados.Items[i].DIAS_ATRASO,
                                TITULO_COLUNA = "Cobrar?",
                                COBRAR = 0,
                                COBRAR_VISIVEL = true,
                                TELEFONE_CELULAR_RESPONSAVEL = dados.Items[i].TELEFONE_CELULAR_RESPONSAVEL,
                                TX_RESPONSAVEL = dados.Items[i].TX_RESPONSAVEL

                            });
                            strnome = string.Empty;
                            intlinha = 0;
                        }
                        else
                        {

                            // Continuation rows leave NOME_ALUNO unset and hide the switch;
                            // OnOffCobrar takes a null name to mean the row belongs to the student
                            // above it.
                            contrato_Parcela_Atraso_GRID.Add(new Contrato_Parcela_Atraso
                            {
                                NUMERO_PARCELA = dados.Items[i].NUMERO_PARCELA,
                                VALOR_PARCELA = dados.Items[i].VALOR_PARCELA,
                                DATA_VENCIMENTO = dados.Items[i].DATA_VENCIMENTO,
                                DIAS_ATRASO = dados.Items[i].DIAS_ATRASO,
                                COBRAR_VISIVEL = false,
                                TELEFONE_CELULAR_RESPONSAVEL = dados.Items[i].TELEFONE_CELULAR_RESPONSAVEL,
                                TX_RESPONSAVEL = dados.Items[i].TX_RESPONSAVEL
                            }); ;
                        };

                    }
                }

                // With no rows the user is told and the popup is removed; the lines after this
                // still run.
                if (contrato_parcela_atraso.Count == 0)
                {
                    await DisplayAlert("Atenção", "Não existe(m) parcela(s) atrasada(s) no período informado.", "Retornar");
                    await PopupNavigation.PopAsync(true);
                }

                lvParcelaAberta.ItemsSource = contrato_Parcela_Atraso_GRID;
                // The total is shown as passed in by the caller, not summed from the loaded rows.
                lblsomatorio.Text = _total_vencido;

            }
            catch { }
        }

        private async void OnButtonSair(object sender, EventArgs args)
        {
            try
            {
                await PopupNavigation.PopAsync(true);
            }
            catch { }
        }

        public async void Animar()
        {
            try
            {
                // The loop body ends with break, so the frame fades from 0 to 1 opacity once, over
                // 4000 ms.
                while (true)
                {
                    this.FraListaTransportados.Opacity = 0;
                    await Task.WhenAll(FraListaTransportados.FadeTo(1, 4000));
                    break;
                }
            }
            catch { };
        }



        /// <summary>
        /// Builds and sends the collection message when a switch is turned on. The grid is scanned
        /// top-down until the first row whose COBRAR converts to true; that row's name and phone
        /// are taken, then that row and the following nameless rows are appended until a row with
        /// another name appears. For rows A(switched), null, null, B the message lists three
        /// installments and stops at B.
        /// </summary>
        private void OnOffCobrar(object sender, ToggledEventArgs e)
        {
            int idx = 0;
            bool b = e.Value;
            string strmensagem = string.Empty;
            strmensagem = "eBraraLia-Line informa\n";
            strmensagem += "Caro cliente, parcela(s) abaixo sem comunicação de pagamento:\n\n";
            string strnome = string.Empty;
            bool intlinha = false;
            string strNumero = string.Empty;
            bool erro = false;
            string strTelefone = string.Empty;
            // The country prefix is added only under the pt-BR culture; under other cultures
            // numbers without a leading plus are used as stored.
            string id = CultureInfo.CurrentCulture.Name;
            if (id.ToString() == "pt-BR")
            {
                strTelefone = "+55";
            }
            if (b == true)
            {
                foreach (var dados in contrato_Parcela_Atraso_GRID)
                {
                    // After the first matched row, intlinha keeps later rows in play even though
                    // their COBRAR is not set.
                    if (Convert.ToBoolean(dados.COBRAR) || intlinha == true)
                    {
                        if (strnome == string.Empty)
                        {
                            strnome = contrato_Parcela_Atraso_GRID[idx].NOME_ALUNO;

                            // A missing phone stops the scan and sets erro so no chat is opened.
                            if (string.IsNullOrEmpty(contrato_Parcela_Atraso_GRID[idx].TELEFONE_CELULAR_RESPONSAVEL))
                            {
                                DisplayAlert("Atenção", "Inclua o número do telefone celular do responsável: " + contrato_Parcela_Atraso_GRID[idx].TX_RESPONSAVEL + "\nno cadastro de responsável.", "Retornar");
                                erro = true;
                                break;
                            }
                            else
                            {
                                // Numbers already starting with a plus are taken as full
                                // international numbers.
                                if (contrato_Parcela_Atraso_GRID[idx].TELEFONE_CELULAR_RESPONSAVEL.Substring(0, 1) != "+")
                                {
                                    strNumero = strTelefone + contrato_Parcela_Atraso_GRID[idx].TELEFONE_CELULAR_RESPONSAVEL;
                                }
                                else
                                {
                                    strNumero = contrato_Parcela_Atraso_GRID[idx].TELEFONE_CELULAR_RESPONSAVEL;
                                }
                            }


                        }

                        // A named row after the student's rows marks the next student, so the scan
                        // ends there.
                        if (intlinha == true && (strnome != contrato_Parcela_Atraso_GRID[idx].NOME_ALUNO && contrato_Parcela_Atraso_GRID[idx].NOME_ALUNO != null))
                        {
                            break;
                        }

                        if (strnome == contrato_Parcela_Atraso_GRID[idx].NOME_ALUNO || (intlinha == true && contrato_Parcela_Atraso_GRID[idx].NOME_ALUNO == null))
                        {
                            intlinha = true;
                            strmensagem = strmensagem + "Parcela      " + contrato_Parcela_Atraso_GRID[idx].NUMERO_PARCELA.ToString() + "\n";
                            strmensagem = strmensagem + "Valor        " + contrato_Parcela_Atraso_GRID[idx].VALOR_FORMATADO + "\n";
                            strmensagem = strmensagem + "Vencimento   " + contrato_Parcela_Atraso_GRID[idx].DATA_VENCIMENTO + "\n";
                            strmensagem = strmensagem + "Dias Atraso  " + contrato_Parcela_Atraso_GRID[idx].DIAS_ATRASO.ToString() + "\n\n";


                        }
                        else
                        {
                            break;
                        }
                    }
                    // idx is advanced by hand so it stays equal to the position of the foreach
                    // item.
                    idx++;
                }
                if (erro == false)
                {

                    strmensagem += "Por favor, entre em contato com o transportador escolar.\n\n";

                    // The message ends with a closing line and is handed to the chat opener with
                    // the chosen number.
                    Xamarin.Forms.OpenWhatsApp.Chat.Open(strNumero, strmensagem);
                }

                // Every switch value is reset to 0 whether or not a message was sent, so the next
                // toggle starts clean.
                idx = 0;
                foreach (var dados in contrato_Parcela_Atraso_GRID)
                {
                    contrato_Parcela_Atraso_GRID[idx].COBRAR = 0;
                    idx++;
                }

                // Clearing and reassigning ItemsSource makes the list rebuild its cells so the
                // switches show the reset values.
                lvParcelaAberta.ItemsSource = null;
                lvParcelaAberta.ItemsSource = contrato_Parcela_Atraso_GRID;

            }

        }

        private async void lvParcelaAberta_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                Contrato_Parcela_Atraso transportado = e.SelectedItem as Contrato_Parcela_Atraso;
                // A cleared selection arrives as null and is skipped.
                if (transportado != null)
                {
                    var strTransportado = transportado.NOME_ALUNO;
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Erro ao ao selecionar aluno. Por favor, tente novamente.", "OK");
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so the popup stays open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }

}
