/*
 * Tests run the data classes end to end. xUnit builds a new instance per test, so the constructor
 * sets App.Token_Seguranca_Jwt before every test. Random user names, route ids and pupil names
 * keep each run's rows apart.
 */
using VelnoZa.Models;
using VelnoZa.Service;

namespace VelnoZa.Tests
{
    /// <summary>The replacement server through the app's own client classes.</summary>
    public class Servidor
    {
        public Servidor() => App.Token_Seguranca_Jwt = "x";

        [Fact]
        public async Task AdministradorIncluidoSoVoltaComASenhaCerta()
        {
            // "T" plus nine uppercase hex digits from a new GUID gives a 10-character name that
            // earlier runs are unlikely to have used.
            var usuario = "T" + Guid.NewGuid().ToString("N")[..9].ToUpper();
            var dados = new DadosAdministrador();
            await dados.AddAdministradorAsync(new Administrador { TX_USUARIO_ADMINISTRADOR = usuario, NR_SENHA_ADMINISTRADOR = 123456, CPF_ADMINISTRADOR = NovoCpf() });
            Assert.Equal(usuario, (await dados.GetUsuarioAsync(usuario, 123456))?.TX_USUARIO_ADMINISTRADOR);
            Assert.Null(await dados.GetUsuarioAsync(usuario, 654321));
        }

        [Fact]
        public async Task RotaTrazOStatusDeHojeDeCadaAluno()
        {
            var nome = "Aluno" + Guid.NewGuid().ToString("N")[..8];
            // Next excludes its upper bound, so the route id falls in 100000–999998.
            var rota = Random.Shared.Next(100000, 999999);
            var transportados = new DadosTransportado();
            for (int i = 1; i <= 2; i++)
            {
                await transportados.AddTransportadoAsync(new Transportado { NOME_ALUNO = nome + i });
                // The id is found again by the pupil's unique name.
                var id = (await transportados.GetTransportadoNomeAsync(nome + i)).ID_TRANSPORTADO;
                await new DadosTransportadoRota().AddTransportadoRotaAsync(new TransportadoRota { ID_ROTA = rota, ID_TRANSPORTADO = id, SEQUENCIA = i });
                // The first pupil was absent yesterday, the second is absent today (as CancelaMapaVeiculo records it).
                await new DadosTransportadoRetiradoRota().AddTransportadoRetiradoRotaAsync(new TransportadoRetiradoRota
                    { ID_TRANSPORTADO = id, ID_STATUS_AUSENCIA = 2, DATA_SUSPENSAO = DateTime.Now.AddDays(i - 2).ToString("dd-MM-yyyy HH:mm:ss") });
            }
            var alunos = await new DadosTransportadoDataSuspensao().GetTransportadoDataSuspensaoRotaAsync(rota);
            // For i=1 the suspension is dated yesterday, so the expected status is 0 with empty
            // text. For i=2 it is dated today, so the expected status is 2 with "AUSENTE IDA". The
            // order of the pupils is checked too.
            Assert.Equal(new[] { (nome + 1, 0, ""), (nome + 2, 2, "AUSENTE IDA") }, alunos.Select(a => (a.NOME_ALUNO, a.ID_STATUS_AUSENCIA, a.TX_STATUS)));
        }

        /// <summary>
        /// Gives an 11-digit number from 10000000000 to 99999999998.
        /// </summary>
        static string NovoCpf() => Random.Shared.NextInt64(10000000000, 99999999999).ToString();
    }
}
