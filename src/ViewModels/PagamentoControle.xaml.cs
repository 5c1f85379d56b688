using System;
using System.Collections.Generic;
using VelnoZa.Models;
using VelnoZa.Service;
using Plugin.DeviceInfo;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Android.App;

namespace VelnoZa.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagamentoControle : TabbedPage
    {
        private readonly DadosPagamentoControle dadospagamentocontrole;

        //---------------------------------resultado--------------------------------
        List<Pagamento_Controle> lsdadospagamentocontrole;

        Pagamento_Controle pagamento_controle;

        DadosAdministrador dadosadministrador;

        public Object LstListaPg { get; private set; }

        private readonly string formato = "dd-MM-yyyy";
        private readonly string formato_data_hora = "dd-MM-yyyy HH:mm:ss";

        Administrador lsadministrador;

        DatHoraBD datahorabd;

        string texto_erro;

        bool blnAlterar = false;

        bool blnvencido;

        string strNumControleOriginal = string.Empty;

        int intnumerocontroledeposito = 0;

        int numcodigoAdministrador = 0;

        int intNumTentativas = 0;
      
        string strLiberarUsoAte = string.Empty;

        public PagamentoControle(int _codigoadministrador, bool _blnvencido)
        {
            InitializeComponent();

            Plugin.DeviceInfo.Abstractions.Idiom idioma = Plugin.DeviceInfo.CrossDeviceInfo.Current.Idiom;

            dadospagamentocontrole = new DadosPagamentoControle();

            dadosadministrador = new DadosAdministrador();

            datahorabd = new DatHoraBD();

            numcodigoAdministrador = _codigoadministrador;

            //---------------------------Ler dados do administrador -------
            LerDadosAdministrador(_codigoadministrador);
            //----------------------------------------------------

            ConsultarPagamento(_codigoadministrador);

            blnvencido = _blnvencido;

            ExibirHelp();
        }

        public async void LerDadosAdministrador(int _codigoadministrador)
        {
            await DadosAdministrador(_codigoadministrador);
        }

        void OnDateSelected(object sender, DateChangedEventArgs e)
        {
            try
            {
            }
            catch
            {
                DisplayAlert("Informação", "Infelizmente ocorreu um problema ao verificar a data atual. Favor repetir o processo.", "Continuar");
            }
        }

        void TxControle_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                //-----------------Número de controle com limite de 40
                if (e.NewTextValue.Length > 40)
                {
                    TxControle.Text = TxControle.Text.Remove(40);
                }
            }
            catch
            {
            }
        }

        void OnStepperValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                double newValue = e.NewValue;
            }
            catch
            {
            }
        }

        #region Sobrescreve BackAndroid
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        #endregion

        #region BUTTON BtnCancelar
        async void OnButtonCancelar_Clicked(object sender, EventArgs args)
        {
            BtnCancelar.IsVisible = false;
            lblMensagem.IsVisible = true;
            _contador.IsVisible = true;
            LimparDados();
            blnAlterar = false;
            BtnInformar.IsEnabled = true;

            TxControle.Focus();

            await DadosAdministrador(numcodigoAdministrador);
        }

        #endregion

        #region BUTTON BtnInformar
        async void BtnInformar_Clicked(object sender, EventArgs args)
        {
            datahorabd = await dadosadministrador.GetDataHoraBdAsync();

            BtnInformar.IsEnabled = false;

            if (ValidarDadosDigitados() == false)
            {
                await DisplayAlert("Atenção", texto_erro, "Continuar");
                BtnInformar.IsEnabled = true;

                TxControle.Focus();
                return;
            }

            DateTime final_do_periodo;

            #region NOVO PAGAMENTO_________________________________LIBERAR ATE
            if (blnAlterar == false)
            {
                if (lsdadospagamentocontrole.Count > 0)
                {
                    final_do_periodo = Convert.ToDateTime(lsdadospagamentocontrole[0].LIBERAR_USO_ATE);
                    final_do_periodo = final_do_periodo.AddDays(34);
                }
                else
                {
                    final_do_periodo = Convert.ToDateTime(datahorabd.DATA_PROXIMO_MES);
                }
            }
            else
            {
                final_do_periodo = Convert.ToDateTime(strLiberarUsoAte);
            }
            #endregion

            #region Pagamento_Controle
            var novoPgControle = new Pagamento_Controle
            {
                ID_NUMERO_CONTROLE_DEPOSITO = intnumerocontroledeposito,
                ID_USUARIO_ADMINISTRADOR = lsadministrador.ID_USUARIO_ADMINISTRADOR,
                NOME_DISPOSITIVO_ADMINISTRADOR = CrossDeviceInfo.Current.DeviceName,
                ID_DISPOSITIVO_ADMINISTRADOR = CrossDeviceInfo.Current.Id.ToString(),
                NUMERO_CONTROLE_INFORMADO = TxControle.Text,
                DATA_DEPOSITO = pckDataPgto.Date.ToString(formato),
                DATA_HORA_REGISTRO = Convert.ToDateTime(datahorabd.DATA_ATUAL_HORA).ToString(formato_data_hora),
                LIBERAR_USO_ATE = final_do_periodo.ToString(),
                DEPOSITO_CONFIRMADO = 1,
                QUANTIDADE_VEICULO = lsadministrador.QUANTIDADE_VEICULO

            };
            #endregion
#if !DEBUG
            try
            {
#endif
            int intSenhaTemp = 0;
            //------------------------Salvar dados administrador

            intSenhaTemp = lsadministrador.SENHA_TEMPORARIA;

            if (blnAlterar == false)
            {
                // Verificar se número de controle existe na base de dados
                foreach (Pagamento_Controle itemlido in lsdadospagamentocontrole)
                {
                    if (TxControle.Text.Trim() == itemlido.NUMERO_CONTROLE_INFORMADO.Trim())
                    {
                        await DisplayAlert("ATENÇÃO", "Número de controle já informado para outro pagamento.", "Continuar");
                        BtnInformar.IsEnabled = true;
                        TxControle.Focus();
                        return;
                    }
                }

                novoPgControle.NUMERO_TENTATIVAS = 0;
                await dadospagamentocontrole.AddPagamentoControleAsync(novoPgControle);

            }
            else
            {
                
                if (strNumControleOriginal == TxControle.Text && pagamento_controle.DEPOSITO_CONFIRMADO == 0)
                {
                    await DisplayAlert("Atenção", "Este número de depósito já foi conferido e considerado inválido.", "Continuar");
                    return;
                }
                novoPgControle.NUMERO_TENTATIVAS = intNumTentativas + 1;
                await dadospagamentocontrole.UpdatedPagamentoControleAsync(novoPgControle);
            }


            datahorabd = await dadosadministrador.GetDataHoraBdAsync();
            if (datahorabd != null)
            {
                //-----------administrador---------------------------------

                var atualizaAdministrador = new Administrador
                {
                    ID_USUARIO_ADMINISTRADOR = lsadministrador.ID_USUARIO_ADMINISTRADOR,
                    TX_USUARIO_ADMINISTRADOR = lsadministrador.TX_USUARIO_ADMINISTRADOR,
                    NR_SENHA_ADMINISTRADOR = lsadministrador.NR_SENHA_ADMINISTRADOR,
                    EMAIL_ADMINISTRADOR = lsadministrador.EMAIL_ADMINISTRADOR,
                    NOME_ADMINISTRADOR = lsadministrador.NOME_ADMINISTRADOR,
                    CPF_ADMINISTRADOR = lsadministrador.CPF_ADMINISTRADOR,
                    IN_ATIVO_ADMINISTRADOR = 1, // Habilitado
                    DATA_ABERTURA_ADMINISTRADOR = lsadministrador.DATA_ABERTURA_ADMINISTRADOR,
                    DATA_VALIDA_ATE_ADMINISTRADOR = final_do_periodo.ToString(),
                    DATA_PAGAMENTO_ADMINISTRADOR = datahorabd.DATA_ATUAL.ToString(),
                    NOME_DISPOSITIVO_ADMINISTRADOR = CrossDeviceInfo.Current.DeviceName,
                    ID_DISPOSITIVO_ADMINISTRADOR = CrossDeviceInfo.Current.Id.ToString(),
                    NAO_COBRAR_ADMINISTRADOR = 0,
                    LATITUDE_CADASTRO = lsadministrador.LATITUDE_CADASTRO,
                    LONGITUDE_CADASTRO = lsadministrador.LONGITUDE_CADASTRO,
                    NUMERO_CELULAR = lsadministrador.NUMERO_CELULAR,
                    SENHA_TEMPORARIA = intSenhaTemp,
                    QUANTIDADE_VEICULO = Convert.ToInt32(_contador.Value),
                    TOKEN= lsadministrador.TOKEN
                };


                if (novoPgControle.NUMERO_TENTATIVAS > 2)
                {
                    atualizaAdministrador.SUSPENSO = 1;
                    atualizaAdministrador.IN_ATIVO_ADMINISTRADOR = 0;
                }

                await dadosadministrador.UpdateAdministradorAsync(atualizaAdministrador);

                LimparDados();

                if (novoPgControle.NUMERO_TENTATIVAS > 2)
                {
                    string strmensagem = string.Empty;
                    strmensagem = "O número de tentativas de informar o pagamento válido excedeu o limite de três.\n\nAguarde que façamos o verificação.";
                    strmensagem += "\nPara agilizar o processo, envie foto do comprovante para atendimento@empresa.example";
                    strmensagem += "\n\nO acesso será reestabelicido em até 24h após a verificação de autenticidade do informe.";

                    await DisplayAlert("ATENÇÃO", strmensagem, "Continuar");

                    Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                }

                if (blnAlterar == false)
                {
                    if (blnvencido == true)
                    {
                        await DisplayAlert("Obrigado!", "Seu acesso foi liberado. O app lhe encaminhará para o portal de entrada.", "Continuar");
                        await Navigation.PushModalAsync(new Login());
                       
                    }
                    else
                    {
                        await DisplayAlert("Atenção!", "Esse pagamento foi realizado antes do vencimento. Periodo extendido até " + final_do_periodo.ToString(formato), "Continuar");
                        ConsultarPagamento(lsadministrador.ID_USUARIO_ADMINISTRADOR);
                        BtnInformar.IsEnabled = true;
                    }
                }
                else
                {
                    await DisplayAlert("Obrigado!", "Os dados de pagamento foram atualizados.", "Continuar");
                    ConsultarPagamento(lsadministrador.ID_USUARIO_ADMINISTRADOR);
                    BtnInformar.IsEnabled = true;
                }
                blnAlterar = false;

            }

#if !DEBUG
            }
            catch (Exception)
            {
                await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "OK");
                BtnInformar.IsEnabled = true;
            }
#endif

        }

        #endregion

        async System.Threading.Tasks.Task<bool> DadosAdministrador(int _id_administrador)
        {
            lsadministrador = await dadosadministrador.GetUsuarioCodigoAdministradorAsync(_id_administrador);
            _contador.Value = lsadministrador.QUANTIDADE_VEICULO;

            return true;
        }

        async void ConsultarPagamento(int intcodigo_administrador)
        {
            try
            {
                lsdadospagamentocontrole = await dadospagamentocontrole.GetPagamentoControleCodigoAdminitradorAsync(intcodigo_administrador);
                LstConsultaPagamentos.ItemsSource = lsdadospagamentocontrole;
                lblMensagem.IsVisible = true;
                _contador.IsVisible = true;
                BtnCancelar.IsVisible = false;
                
            }
            catch
            {
                await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");
            }
        }

        async void LstConsultaPagamentos_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                pagamento_controle = e.SelectedItem as Pagamento_Controle;
                if (pagamento_controle.DEPOSITO_CONFIRMADO > 0)
                {
                    await DisplayAlert("Atenção", "Número de controle já processado. Alteração não permitida.", "Continuar");
                    BtnInformar.IsEnabled = false;
                }
                else
                {
                    BtnInformar.IsEnabled = true;
                }


                intnumerocontroledeposito = pagamento_controle.ID_NUMERO_CONTROLE_DEPOSITO;
                TxControle.Text = pagamento_controle.NUMERO_CONTROLE_INFORMADO;
                strNumControleOriginal = pagamento_controle.NUMERO_CONTROLE_INFORMADO;
                pckDataPgto.Date = Convert.ToDateTime(pagamento_controle.DATA_DEPOSITO.ToString());
                _contador.Value = pagamento_controle.QUANTIDADE_VEICULO;
                strLiberarUsoAte = pagamento_controle.LIBERAR_USO_ATE;

                intNumTentativas = pagamento_controle.NUMERO_TENTATIVAS;

                blnAlterar = true;
                CurrentPage = Children[0];

                TxControle.Focus();
                lblMensagem.IsVisible = false;
                _contador.IsVisible = false;
                BtnCancelar.IsVisible = true;
            }
            catch
            {
                await DisplayAlert("Internet indisponível", "Aplicativo sem comunicação com servidor de dados.", "Continuar");

            }
        }

        #region Métodos

        void LimparDados()
        {
          TxControle.Text = string.Empty;
    
          _contador.Value = lsadministrador.QUANTIDADE_VEICULO;

        }

        bool ValidarDadosDigitados()
        {
            bool blnTemErro = false;
            texto_erro = "";

            if (string.IsNullOrEmpty(TxControle.Text))
            {
                texto_erro += "Informe o número do controle \n";
                blnTemErro = true;
            }
            else
            {
                if (TxControle.Text.Length < 5)
                {
                    texto_erro += "Número do controle inválido \n";
                    blnTemErro = true;
                }

            }

            //------------------------data depósito------------------------

            string strsatual = Convert.ToDateTime(datahorabd.DATA_ATUAL).ToString(formato);

            string dtStp = pckDataPgto.Date.ToString();
            if (Convert.ToDateTime(dtStp) > Convert.ToDateTime(strsatual))
            {
                texto_erro += "Data de depósito maior que data de atual. \n";
                blnTemErro = true;
            }

            if (blnTemErro == true)
            {
                return false;
            }
            return true;
        }

        void ExibirHelp()
        {
           
            Navigation.PushPopupAsync(new MensagemPagmento(1));
        }

        #endregion
    }
}
