/*
 * Calls the app's CEP lookup and contract e-mail sender directly and checks both the returned
 * values and the message read back by address.
 */
#pragma warning disable CS0612 // EnviandoEmailContrato is marked [Obsolete]
using VelnoZa.Service;
using Xamarin.Forms;

namespace VelnoZa.Tests
{
    /// <summary>The outside-service replacements through the app's own classes, on the phone.</summary>
    public class Externos : Aparelho
    {
        [Fact]
        public async Task CepEnviadoDaARuaEDesconhecidoNenhumaCidade()
        {
            var dados = new DadosCep();
            Assert.Equal("Avenida Paulista", (await dados.GetCEP("01310100")).logradouro);
            // An unknown CEP still returns an object, but its city is null.
            Assert.Null((await dados.GetCEP("99999999")).localidade);
        }

        [Fact]
        public async Task ContratoEnviadoChegaComCorpoEAnexo()
        {
            // "ctr" plus nine hex digits of a new GUID, so the mailbox lookup finds only this
            // test's message.
            var nome = $"ctr{Guid.NewGuid():N}"[..12];
            var html = new HtmlWebViewSource { Html = $"<p>Contrato de {nome}</p>" };
            Assert.True(await new EnviarEmailContrato().EnviandoEmailContrato(nome + "@exemplo.com.br", null, html, nome + ".html"));
            var texto = Email(nome + "@exemplo.com.br");
            Assert.Contains("Assunto: O conteúdo do e-mail se encontra anexo.\n\n" + html.Html, texto);
            Assert.Contains($"--- anexo {nome}.html ---\n{html.Html}", texto);
        }
    }
}
