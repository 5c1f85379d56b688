// Stand-in for PushNotification.Plugin: token and messages come from the FCM replacement
// (POST /fcm/registrar gives the token; GET /fcm/mensagens/{token} hands over the queued sends).
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PushNotification.Plugin.Abstractions;
using Telefone;

namespace PushNotification.Plugin
{
    public static class CrossPushNotification
    {
        internal static IPushNotificationListener Ouvinte;

        public static PushNotificationImplementation Current { get; } = new PushNotificationImplementation();

        /// <summary>
        /// The sender id is ignored here, whereas the plugin uses it to register the Android device
        /// with Google.
        /// </summary>
        public static void Initialize<T>(string senderId) where T : IPushNotificationListener, new()
        {
            Ouvinte = new T();
        }
    }

    /// <summary>
    /// Unlike the plugin, this class has no Unregister, so OnUnregistered is never called. Messages
    /// are also fetched every two seconds instead of arriving by push.
    /// </summary>
    public class PushNotificationImplementation
    {
        const string Fcm = "https://fcm.googleapis.com/fcm/";
        static readonly HttpClient cliente = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        Timer relogio;

        public string Token { get; private set; } = "";

        public void Register()
        {
            try
            {
                if (Token == "")
                {
                    var resposta = cliente.PostAsync(Fcm + "registrar", null).GetAwaiter().GetResult();
                    resposta.EnsureSuccessStatusCode();
                    Token = JsonConvert.DeserializeObject<string>(resposta.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                    CrossPushNotification.Ouvinte?.OnRegistered(Token, DeviceType.Android);
                }
                relogio ??= new Timer(_ => Receber(), null, 2000, Timeout.Infinite);
            }
            catch (Exception e)
            {
                CrossPushNotification.Ouvinte?.OnError(e.Message, DeviceType.Android);
            }
        }

        void Receber()
        {
            try
            {
                var corpos = JArray.Parse(cliente.GetStringAsync(Fcm + "mensagens/" + Uri.EscapeDataString(Token)).GetAwaiter().GetResult());
                foreach (var corpo in corpos)
                {
                    // As the plugin hands a message over: the data fields, plus title and message from the notification.
                    var valores = corpo["data"] is JObject dados ? (JObject)dados.DeepClone() : new JObject();
                    if (corpo["notification"] is JObject notificacao)
                    {
                        valores["title"] = notificacao["title"]?.DeepClone();
                        valores["message"] = notificacao["body"]?.DeepClone();
                    }
                    var ouvinte = CrossPushNotification.Ouvinte;
                    if (ouvinte == null) continue;
                    if (ouvinte.ShouldShowNotification())
                        Tela.Registrar("notificacao", valores["title"] + ": " + valores["message"]);
                    ouvinte.OnMessage(valores, DeviceType.Android);
                }
            }
            catch { }
            relogio.Change(2000, Timeout.Infinite);
        }
    }

    // Only named in typeof by the Android head.
    public class PushNotificationService { }
}

namespace PushNotification.Plugin.Abstractions
{
    public enum DeviceType { Android, iOS }

    public interface IPushNotificationListener
    {
        void OnMessage(JObject values, DeviceType deviceType);
        void OnRegistered(string token, DeviceType deviceType);
        void OnUnregistered(DeviceType deviceType);
        void OnError(string message, DeviceType deviceType);
        bool ShouldShowNotification();
    }
}

namespace PushNotificationPlugin
{
    // The namespace exists because one page imports it.
    static class Marcador { }
}
