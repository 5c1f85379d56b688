// Stand-in for Plugin.Messaging: calls and e-mails go to the stand-in phone's screen.
using Telefone;

namespace Plugin.Messaging
{
    public static class CrossMessaging
    {
        public static Messaging Current { get; } = new Messaging();
    }

    public class Messaging
    {
        readonly MessagingSettings configuracao = new MessagingSettings();

        public PhoneCallTask PhoneDialer { get; } = new PhoneCallTask();
        public EmailTask EmailMessenger { get; } = new EmailTask();

        public MessagingSettings Settings() => configuracao;
    }

    public class MessagingSettings
    {
        public PhoneSettings Phone { get; } = new PhoneSettings();
    }

    public class PhoneSettings
    {
        public bool AutoDial { get; set; }
    }

    public class PhoneCallTask
    {
        /// <summary>
        /// This is fixed at true here, whereas the plugin checks whether the device can place
        /// calls.
        /// </summary>
        public bool CanMakePhoneCall => true;

        public void MakePhoneCall(string number) => Tela.Registrar("chamada", number);
    }

    public class EmailTask
    {
        public bool CanSendEmail => true;

        public void SendEmail(string to, string subject, string message) => Tela.Registrar("email", to + " | " + subject + " | " + message);
    }
}
