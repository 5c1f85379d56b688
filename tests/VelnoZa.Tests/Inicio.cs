/*
 * Checks that a fresh start shows the login screen and that ENTRAR with no user name gives a
 * warning.
 */
namespace VelnoZa.Tests
{
    public class Inicio : Aparelho
    {
        [Fact]
        public void AppIniciadoPeloLancadorMostraLoginEAvisaUsuarioVazio()
        {
            Assert.Contains("Login", Tela);
            Assert.Contains("txtUsuario", Tela);
            Fazer("tap ENTRAR");
            Assert.Contains("Informe o usuário.", Tela);
        }
    }
}
