/*
 * Sets up the app's single Forms activity, loads the shared App, and then asks for location and
 * phone-call permissions. OnCreate first initializes Xamarin.Forms, the map and popup libraries,
 * and the messaging plugin's auto-dial setting, then loads the UI. Only after that does it await
 * the permission flow. The permission flow either returns early, shows a rationale dialog, or
 * sends the request directly. Android reports the outcome in OnRequestPermissionsResult, which
 * uses RequestLocationId to recognise the answer and shows a toast.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Util;
using PushNotification.Plugin;
using Rg.Plugins.Popup;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace VelnoZa.Droid
{
    /// <summary>
    /// Listing ScreenSize and Orientation in ConfigurationChanges stops Android from recreating the
    /// activity on those changes. Since MainLauncher is false, some other activity must start this
    /// one.
    /// </summary>
    [Activity(Label = "VelnoZa", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = false, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, Exported =false)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// All three permissions are requested in one call, and results come back in this order.
        /// The result handler reads only index 0, which is AccessCoarseLocation.
        /// </summary>
        private readonly string[] PermissionsGroupLocation =
        {
            Android.Manifest.Permission.AccessCoarseLocation,
            Android.Manifest.Permission.AccessFineLocation,
            Android.Manifest.Permission.CallPhone
        };
        /// <summary>
        /// The same code is passed to RequestPermissions and matched in the switch of
        /// OnRequestPermissionsResult.
        /// </summary>
        const int RequestLocationId = 0;
        public static Context AppContext;
        /// <summary>
        /// Being async void, the method returns to Android at the first await, after
        /// LoadApplication has already run.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            

            base.OnCreate(bundle);


         

            Xamarin.Forms.Forms.Init(this, bundle);
            Xamarin.FormsGoogleMaps.Init(this, bundle);

            Plugin.Messaging.CrossMessaging.Current.Settings().Phone.AutoDial = true;
            Xamarin.Forms.Forms.Init(this, bundle);
            Rg.Plugins.Popup.Popup.Init(this, bundle);





            Xamarin.FormsMaps.Init(this, bundle);        
           
           // The UI is loaded before the permission step, so any dialog appears over the running
           // app.
           LoadApplication(new App());            

            await TryToGetPermissions();

        }

        

        private async Task TryToGetPermissions()
        {
            // Runtime permissions exist only from API 23, so older versions skip the whole flow.
            if ((int)Build.VERSION.SdkInt < 23)
            {
                return;
            }

            await GetPermissionsAsync();
            return;
        }

        private async Task GetPermissionsAsync()
        {


            // Only fine location is checked. If it is granted, none of the three permissions is
            // requested again.
            if (CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted)
            {
                return;
            }

            // Android returns true here after an earlier denial, and in that case the dialog
            // replaces the direct request.
            if (ShouldShowRequestPermissionRationale(Android.Manifest.Permission.AccessFineLocation))
            {
                var alert = new Android.App.AlertDialog.Builder(this);
                alert.SetTitle("Atenção");
                alert.SetMessage("A aplicação necessita de permissões para continuar.");

                alert.SetPositiveButton("Solicitar", (senderAlert, args) => {
                    RequestPermissions(PermissionsGroupLocation, RequestLocationId);
                });
                alert.SetNegativeButton("Fechar", (senderAlert, args) =>
                {
                    // Choosing Fechar ends the process outright instead of continuing without
                    // permissions.
                    Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                });

                Dialog dialog = alert.Create();
                dialog.Show();
                // Returning here means the request is sent only if the user taps Solicitar.
                return;
            }

            //Finally request permissions with the list of permissions and Id
            RequestPermissions(PermissionsGroupLocation, RequestLocationId);
        }

        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions,
                     [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            switch (requestCode)
            {
                case RequestLocationId:
                    {
                        // An empty result array, as when the request is interrupted, falls through
                        // to the denied toast.
                        if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                        {
                            Android.Widget.Toast.MakeText(this, "Permissão concedida.", Android.Widget.ToastLength.Long).Show();
                        }
                        else
                        {
                            Android.Widget.Toast.MakeText(this, "Permissão negada.", Android.Widget.ToastLength.Long).Show();
                        }
                    }
                    break;
            }
        }



    }
}
