/*
 * Popup that shows one of two fixed Portuguese notices as HTML in webViewMensagem, chosen by the
 * code passed to the constructor. htmlMensagem joins a shared header, a red centered title and the
 * start of a paragraph style, then the text for the code, then an empty paragraph and closing
 * tags, and sets the result as the web view's source. Code 1 warns that access is cut off if the
 * audit finds no payment under the number given; code 2 explains how to get access by e-mail and a
 * free 30-day trial for one vehicle.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelnoZa.Service;
using VelnoZa.Models;

namespace VelnoZa.ViewModels
{
    /// <summary>
    /// classe para a MensagemPagmento
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MensagemPagmento : PopupPage
    {
        /// <summary>
        /// Selects the notice; it is set once, before htmlMensagem reads it.
        /// </summary>
        int intcodigo = 0;

        /// <summary>
        /// construtor da classe MensagemPagmento
        /// </summary>
        public MensagemPagmento(int _codigo)
        {
            InitializeComponent();
            intcodigo = _codigo;
            // The HTML is built once in the constructor, so changing intcodigo later does not
            // change what is shown.
            htmlMensagem();
        }

        private void BtnRetornar_Clicked(object sender, EventArgs e)
        {

            // Removes the top popup, which is this one, with animation.
            PopupNavigation.PopAsync(true); 

        }


        private void htmlMensagem()
        {
            
            HtmlWebViewSource webMsg = new HtmlWebViewSource();

            webMsg.Html = "<html> ";
            webMsg.Html += "<body lang=PT-BR>";

            webMsg.Html += "<h1 align=center style='text-align:center'><span style='color:red'>Atenção<o:p></o:p></span></h1>";
            
            // The paragraph and its span style are left open here; each code branch appends the
            // rest of the style and the text.
            webMsg.Html += "<p class=MsoNormal style = 'margin-bottom:0cm;margin-bottom:.0001pt;text-align:";
            webMsg.Html += "justify;line-height:normal;text-autospace:none'><span style='font-size:9.5pt;";

            // A code other than 1 or 2 adds no text, leaving only the title and an empty
            // paragraph.
            if (intcodigo == 1)
            {

                webMsg.Html += "font-family:Consolas;color:#000000'>Prezado cliente, a eBraraLia-Line preza por ";
                webMsg.Html += "lhe oferecer praticidade e comodidade no momento de renovar sua licença de uso. ";
                webMsg.Html += "Esse relacionamento, baseia-se na veracidade das informações prestadas por você. ";
                webMsg.Html += "Caso nossa auditoria não registre o pagamento sob o número informado, seu ";
                webMsg.Html += "acesso será interrompido até que o número correto de controle de depósito ou ";
                webMsg.Html += "transferência bancária seja devidamente identificado.</span></p>";
            }

            if (intcodigo == 2)
            {

                webMsg.Html += "<p class=MsoNormal style='margin-bottom:0cm;margin-bottom:.0001pt;text-align:";
                webMsg.Html += "justify;line-height:normal'><span style='font-size:12.0pt;font-family:";
                webMsg.Html += "Times New Roman";
                webMsg.Html += ",serif;";
                webMsg.Html += " color:black'>Prezado usuário, escolha CONDUTOR ou RESPONSÁVEL e bastará ";
                webMsg.Html += "informar o seu e-mail particular(fornecido ao administrador do transporte ";
                webMsg.Html += "escolar), clicar em GERAR ACESSO e o APP enviará usuário e senha para e-mail. </span></p>";

                webMsg.Html += "<p class=MsoNormal style='text-align:justify;line-height:normal'><span ";
                webMsg.Html += "style='font-size:12.0pt;font-family:";
                webMsg.Html += "Times New Roman";
                webMsg.Html += ",serif;color:black'>Escolha ";
                webMsg.Html += "Proprietário de transporte escolar, informe todos os dados, clique em GERAR ";
                webMsg.Html += "ACESSO e receberá via e-mail um código.</span></p>";

                webMsg.Html += "<p class=MsoNormal style='text-align:justify;line-height:normal'><span ";
                webMsg.Html += "style='font-size:12.0pt;font-family:";
                webMsg.Html += "Times New Roman";
                webMsg.Html += ",serif;color:black'>Digite-o ";
                webMsg.Html += "no campo Código Segurança e receberá usuário e senha para acesso grátis por 30 ";
                webMsg.Html += "dias, para utilização em um veículo.</span></p>";
            }

          
        

            webMsg.Html += "<p class=MsoNormal>&nbsp;</p>";
            webMsg.Html += "</div>";

            webMsg.Html += "</body>";
            webMsg.Html += "</html>";

            // Setting the source renders the HTML, so the string must be complete before this
            // line.
            webViewMensagem.Source = webMsg;

        }

    }
}
