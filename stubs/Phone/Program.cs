// Stand-in phone's launcher: starts the Android head (VelnoZa.Droid) as Android does, prints the screen,
// then runs the screen commands read from standard input, one a line, printing the screen after each.
var droid = System.Reflection.Assembly.Load("VelnoZa.Droid");
Console.Write(Telefone.Celular.Ligar(droid));
string linha;
while (!Telefone.Tela.Encerrado && (linha = Console.ReadLine()) != null)
    Console.Write(Telefone.Tela.Executar(linha));
