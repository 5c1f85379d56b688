// Stand-in phone: switching the phone on starts the app's Android head as Android does.
using System.Reflection;
using Android.App;

namespace Telefone
{
    public static class Celular
    {
        /// <summary>Starts the app as Android does: creates the [Application] class with (IntPtr.Zero, DoNotTransfer)
        /// and calls OnCreate, then creates the [Activity(MainLauncher = true)] activity and calls its OnCreate.
        /// Returns the first screen once the app is quiet.</summary>
        public static string Ligar(Assembly droid)
        {
            Laco.Iniciar();
            Tela.Encerrado = false;
            // Android gives each app its files folder (SpecialFolder.Personal) before it starts.
            Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
            Laco.Post(() =>
            {
                var tipos = droid.GetTypes();
                var aplicacao = (Application)Activator.CreateInstance(tipos.Single(t => t.IsDefined(typeof(ApplicationAttribute))),
                    IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                aplicacao.OnCreate();
                Activity.Criar(tipos.Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true), null);
            });
            return Tela.Executar("show");
        }

        /// <summary>Switches the phone off so that the next Ligar starts afresh: stops the timers, drops dialogs,
        /// popups, modal pages, events and Application.Current. The main thread stays (one per process);
        /// static fields of the app keep their values.</summary>
        public static void Desligar()
        {
            Laco.Invocar(() => { Plataforma.Desligar(); return 0; });
            lock (Tela.Eventos) Tela.Eventos.Clear();
            Tela.Gps = null;
        }
    }
}
