namespace VelnoZa.Tests
{
    public class Conta : Aparelho
    {
        [Fact]
        public void AdministradorCriadoNoPrimeiroAcessoEntraNoMenu()
        {
            var (usuario, senha, _) = CriarAdministrador();
            Assert.True(!Tela.Contains("AdministradorInformacao"), Tela);
            Entrar(usuario, senha);
            Fazer("answer Continuar");
            Assert.True(Tela.Contains("MainMenu"), Tela);
        }
    }
}
