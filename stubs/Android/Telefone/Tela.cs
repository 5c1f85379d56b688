// Stand-in phone: the text screen that the stand-ins of the plugins report to.
// Contract shared by the phone (stubs/Android) and the plugin stand-ins.
using Xamarin.Forms;

namespace Telefone
{
    /// <summary>A view that the screen prints by its own text (maps, charts, signature pads).</summary>
    public interface IDescricaoTela
    {
        string DescricaoTela();
    }

    /// <summary>A view that takes the screen's "tap" command on a part of itself (maps: "mapa", a pin's label).</summary>
    public interface IToqueTela
    {
        bool Tocar(string alvo);
    }

    /// <summary>A view that takes the screen's "sign" command (signature pads).</summary>
    public interface IAssinaturaTela
    {
        void Assinar();
    }

    public static partial class Tela
    {
        /// <summary>Pages shown over the application's pages (popups), topmost last.</summary>
        public static readonly List<Page> Sobrepostas = new List<Page>();

        /// <summary>Last position given by the "gps lat lng" command; null until one is given.</summary>
        public static (double Latitude, double Longitude)? Gps { get; set; }

        /// <summary>Records an event on the screen: kind is toast, alerta, url, chamada, email, notificacao, whatsapp...</summary>
        public static void Registrar(string tipo, string texto)
        {
            lock (Eventos) Eventos.Add($"[{tipo}] {texto}");
        }

        /// <summary>Events recorded since the screen last printed them.</summary>
        public static readonly List<string> Eventos = new List<string>();
    }
}
