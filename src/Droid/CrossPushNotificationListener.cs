using Newtonsoft.Json.Linq;
using Android.App;
using PushNotification.Plugin;
using PushNotification.Plugin.Abstractions;
using Newtonsoft.Json;
using VelnoZa.Models;
using VelnoZa;

namespace VelnoZa.Droid

{
    /// <summary>
    /// Receives push plugin callbacks; incoming messages and the registration token are acted on.
    /// </summary>
    public class CrossPushNotificationListener : IPushNotificationListener
    {
        private ClassePush listapush;




        public void OnError(string message, DeviceType deviceType)
        {
          

          
        }

        public void OnMessage(JObject values, DeviceType deviceType)
        {
            // Throws if the payload does not deserialize into ClassePush.
            listapush =   JsonConvert.DeserializeObject<ClassePush>(values.ToString());

            // Passes the text to the shared app through a static field, so the latest message
            // replaces any earlier one.
            App.strMensagemPush = listapush.message;
        }

        public void OnRegistered(string token, DeviceType deviceType)
        {
            // Registration may finish after App.OnStart has read the token.
            App.strToken = token;
           


        }

        public void OnUnregistered(DeviceType deviceType)
        {
           
        }

       

        public bool ShouldShowNotification()
        {
            // Returning true lets the plugin show every notification.
            return true;
        }
    }
}
