// Stand-in for Xamarin.Forms.OpenWhatsApp: the chat opened with its text shows on the stand-in phone's screen.
using Telefone;

namespace Xamarin.Forms.OpenWhatsApp
{
    public static class Chat
    {
        public static void Open(string number, string message) => Tela.Registrar("whatsapp", number + ": " + message);
    }
}
