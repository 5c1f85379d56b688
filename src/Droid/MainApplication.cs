/*
 * Starts the push plugin and its service when the process starts, before any activity exists.
 * OnCreate stores the application context in the static AppContext, initializes the plugin with
 * CrossPushNotificationListener, starts the service and registers this object for activity
 * lifecycle callbacks. StartPushService and StopPushService are static and rely on AppContext
 * having been set first. Each builds a PendingIntent for PushNotificationService and cancels any
 * alarm that matches it. Every lifecycle callback except OnActivityCreated is empty.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using PushNotification.Plugin;
using System;

namespace VelnoZa.Droid
{
    [Application]
    public class MainApplication : Android.App.Application, Android.App.Application.IActivityLifecycleCallbacks
    {
        public static Context AppContext;
        private static Android.Content.Intent notificationIntent;

        /// <summary>
        /// Xamarin.Android needs this handle constructor to create the managed object for the
        /// Java-side application.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transer) : base(handle, transer)
        { }

        public override void OnCreate()
        {
            base.OnCreate();
            AppContext = ApplicationContext;
            // Passes the literal sender id string to the plugin, with
            // CrossPushNotificationListener as the listener type.
            PushNotification.Plugin.CrossPushNotification.Initialize<CrossPushNotificationListener>("1097612745429");

            StartPushService();

            // Registering last means OnActivityCreated only fires once the setup above has run.
            RegisterActivityLifecycleCallbacks(this);
        }

        /// <summary>
        /// Runs for every activity created and repeats the setup from OnCreate. The callbacks
        /// stay registered once, from OnCreate, so each creation runs this a single time.
        /// </summary>
        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            base.OnCreate();
            AppContext = ApplicationContext;
            PushNotification.Plugin.CrossPushNotification.Initialize<CrossPushNotificationListener>("1097612745429");

            StartPushService();
        }

        public static void StartPushService()
        {

            // The empty catch swallows any failure to start the service or cancel the alarm, so
            // the caller gets no signal.
            try
            {
                //Intent de inicio do serviço
                AppContext.StartService(new Intent(AppContext, typeof(PushNotificationService)));

                //cancela o agendamento da chamada do serviço
                PendingIntent pending;
                // From API 31 a mutability flag must be given explicitly, so the two branches
                // differ only in the flags value. Request code 0 and the same service intent make
                // the PendingIntent match the one used when scheduling, which lets Cancel find it.
                if ((int)Build.VERSION.SdkInt >= 31)
                {
                    pending = PendingIntent.GetService(AppContext, 0, new Intent(AppContext, typeof(PushNotificationService)),
                        PendingIntentFlags.Mutable);
                }
                else
                {
                    pending = PendingIntent.GetService(AppContext, 0, new Intent(AppContext, typeof(PushNotificationService)),
                        0);
                }
                AlarmManager alarmManager = (AlarmManager)AppContext.GetSystemService(Context.AlarmService);
                // Cancelling the alarm leaves the service running only from the StartService call
                // above.
                alarmManager.Cancel(pending);

            }
            catch { }

        }

        public static void StopPushService()
        {
            AppContext.StopService(new Intent(AppContext, typeof(PushNotificationService)));

            // Below API 19 the service is stopped but no alarm is cancelled.
            if ((int)Build.VERSION.SdkInt >= 19)
            {  //Cancel the pending notification
                PendingIntent pendingIntent;
                pendingIntent = PendingIntent.GetService(AppContext, 0, new Intent(AppContext, typeof(PushNotificationService)),
                    PendingIntentFlags.Mutable);
                AlarmManager alarmManager = (AlarmManager)AppContext.GetSystemService(Context.AlarmService);
                alarmManager.Cancel(pendingIntent);

            }
        }

        #region Metodos_Ciclo_vida_aplicativo
        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }
        public void OnActivityResumed(Activity activity)
        {
        }
        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }

        #endregion

        
    }
}
