/*
 * Launcher splash activity that immediately starts MainActivity; NoHistory keeps the splash off
 * the back stack.
 */
using System;
using Android.App;
using Android.OS;
using Android.Content.PM;
using Android.Views;
using VelnoZa.Droid;
using VelnoZa.Service;

namespace VelnoZa.Droid
{
    [Activity(Theme = "@style/Theme.Splash",
        MainLauncher = true,
        NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                // Any exception here is swallowed, so the splash stays on screen instead of
                // crashing.
                StartActivity(typeof(MainActivity));
            }
            catch
            {

            }
        }
        /// <summary>
        /// Writes the connectivity check result into the shared App.blnTemOuNaoInternet. A failing
        /// check leaves the flag unchanged.
        /// </summary>
        public async void ExecutarCheckInternet()
        {
            try
            {
                InternetDisponivel internetAcesso = new InternetDisponivel();
                var resultado = await internetAcesso.ChecarInternetDisponivel();

                if (resultado == false)
                    App.blnTemOuNaoInternet = false;
                else
                    App.blnTemOuNaoInternet = true;
            }
            catch
            {


            }
        }

    }
}
