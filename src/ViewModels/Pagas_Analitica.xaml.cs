/*
 * Shows one administrator's contract installments for a date range in a popup, either the paid
 * ones or the ones coming due, with their total. The constructor starts a fade-in of the list
 * frame and then starts LerMostrarDebitos without waiting for it. That method fetches the list,
 * copies each item into the grid collection and writes the summed amount to lblsomatorio. Errors
 * during loading or closing are caught silently.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using VelnoZa.Models;
using VelnoZa.Service;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Pagas_Analitica : PopupPage, INotifyPropertyChanged
    {
        #region variáveis
        /// <summary>
        /// Each row is a new object copied from a fetched item, and NOME_ALUNO is set only on the
        /// first row of each consecutive run of the same name.
        /// </summary>
        public ObservableCollection<Contrato_Parcela_Paga> contrato_Parcela_Paga_GRID { get; }

        private DadosContratoParcela dadoscontratoparcela;

        public List<Contrato_Parcela_Paga> contrato_parcela_paga;

        /// <summary>
        /// Chooses both the data source and the amount that is summed: true uses the paid list and
        /// VALOR_PAGO; false uses the due list and VALOR_PARCELA.
        /// </summary>
        public bool bln_pagas;
        #endregion

        public Pagas_Analitica(int _intaddministrador, string _data_inicial, string _data_final, bool _bln_pagas)
        {
            InitializeComponent();

            bln_pagas= _bln_pagas;

            Animar();

            contrato_Parcela_Paga_GRID = new ObservableCollection<Contrato_Parcela_Paga>();

            dadoscontratoparcela = new DadosContratoParcela();

            // The call is not awaited, so the page appears before the rows arrive; any exception
            // is caught inside the method.
            LerMostrarDebitos(_intaddministrador, _data_inicial, _data_final);
        }

        /// <summary>
        /// Declared with new, so it hides the page's inherited PropertyChanged event.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        #region LER_MOSTRAR
        async System.Threading.Tasks.Task LerMostrarDebitos(int _id_administrador, string _data_inicial, string _data_final)
        {
            double dbl_total_recebido = 0;
            double dblvalor_pago = 0;
            try
            {
                //-------------lista todas as parcelas pagas
                if (bln_pagas == true)
                {

                    contrato_parcela_paga = await dadoscontratoparcela.GetContratoParcelaPaga(_id_administrador, _data_inicial, _data_final);

                }
                else
                {
                    contrato_parcela_paga = await dadoscontratoparcela.GetContratoParcelaVencer(_id_administrador, _data_inicial, _data_final, true);

                }

                string strnome = string.Empty;

                foreach (Contrato_Parcela_Paga dados in contrato_parcela_paga)
                {
                    if (bln_pagas == false)
                    { dblvalor_pago = dados.VALOR_PARCELA; }
                    else
                    { dblvalor_pago = dados.VALOR_PAGO; }

                    dbl_total_recebido += dblvalor_pago;

                    // strnome starts empty, so the first row always carries its name. For rows
                    // named A, A, B the grid shows "A", a blank name, then "B".
                    if (strnome != dados.NOME_ALUNO)
                    {
                        strnome = dados.NOME_ALUNO;
                        contrato_Parcela_Paga_GRID.Add(new Contrato_Parcela_Paga
                        {

                            NOME_ALUNO = strnome,
                            NUMERO_PARCELA = dados.NUMERO_PARCELA,
                            VALOR_PARCELA = dados.VALOR_PARCELA,
                            VALOR_PAGO = dblvalor_pago,
                            DATA_VENCIMENTO = dados.DATA_VENCIMENTO,
                            DATA_PAGAMENTO = dados.DATA_PAGAMENTO
                        });

                    }
                    else
                    {
                        contrato_Parcela_Paga_GRID.Add(new Contrato_Parcela_Paga
                        {

                            NUMERO_PARCELA = dados.NUMERO_PARCELA,
                            VALOR_PARCELA = dados.VALOR_PARCELA,
                            VALOR_PAGO = dblvalor_pago,
                            DATA_VENCIMENTO = dados.DATA_VENCIMENTO,
                            DATA_PAGAMENTO = dados.DATA_PAGAMENTO
                        });

                    }
                }

                // On an empty result the popup is closed after the alert, but the next lines still
                // run: the grid is bound to an empty collection and the label shows zero.
                if (contrato_parcela_paga.Count == 0)
                {
                    await DisplayAlert("Atenção", "Não existe(m) parcela(s) paga(s) no período informado.", "Retornar");
                    await PopupNavigation.PopAsync();
                }
                lvParcelaPaga.ItemsSource = contrato_Parcela_Paga_GRID;
                // The "C" format uses the current culture's currency symbol and decimal rules.
                lblsomatorio.Text = dbl_total_recebido.ToString("C");
            }
            catch
            {
            }
        }
        #endregion

        async void OnButtonSair(object sender, EventArgs args)
        {
            try
            {
                await PopupNavigation.PopAsync();
            }
            catch { }
        }

        public async void Animar()
        {

            try
            {
                // The loop ends after its first pass, so the fade from opacity 0 to 1 over 4000 ms
                // runs once.
                while (true)
                {
        
                    FraListaTransportados.Opacity = 0;

                    await Task.WhenAll(FraListaTransportados.FadeTo(1, 4000));//1000 =1seg// 4000 = 4seg
                    break;
                }
            }
            catch { }
        }
        #region Sobrescreve BackAndroid
        /// <summary>
        /// Returning true consumes the Android back button, so the popup closes only through
        /// OnButtonSair or the empty-result path.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {

            return true;
        }
        #endregion
    }
}
