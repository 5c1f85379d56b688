// Stand-in phone (assembly Mono.Android): the smaller Android and Java types that src calls
// (attributes, dialogs, intents, alarms, package info, build version, process, toasts, resources),
// plus one type in each namespace that src imports but uses nothing from.
namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string CallPhone = "android.permission.CALL_PHONE";
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Dialog
    {
        internal string Titulo, Mensagem;
        internal readonly List<(string Texto, int Qual, EventHandler<Android.Content.DialogClickEventArgs> Acao)> Botoes = new();

        /// <summary>Shows the dialog on the screen; "answer TEXT" presses one of its buttons.</summary>
        public void Show() => Telefone.Plataforma.Mostrar(new Telefone.Dialogo("dialogo", Titulo, Mensagem, Botoes.Select(b => b.Texto).ToArray(), texto =>
        {
            var botao = Botoes.First(b => b.Texto == texto);
            botao.Acao?.Invoke(this, new Android.Content.DialogClickEventArgs(botao.Qual));
        }, null));
    }

    public class AlertDialog : Dialog
    {
        public class Builder
        {
            readonly AlertDialog dialogo = new AlertDialog();

            public Builder(Android.Content.Context context) { }

            public Builder SetTitle(string title) { dialogo.Titulo = title; return this; }

            public Builder SetMessage(string message) { dialogo.Mensagem = message; return this; }

            public Builder SetPositiveButton(string text, EventHandler<Android.Content.DialogClickEventArgs> handler) { dialogo.Botoes.Add((text, -1, handler)); return this; }

            public Builder SetNegativeButton(string text, EventHandler<Android.Content.DialogClickEventArgs> handler) { dialogo.Botoes.Add((text, -2, handler)); return this; }

            public AlertDialog Create() => dialogo;
        }
    }

    [Flags]
    public enum PendingIntentFlags { Mutable = 33554432 }

    public class PendingIntent
    {
        /// <summary>
        /// Ignores every argument and returns an empty PendingIntent, unlike Android, where the
        /// result would start the given service when fired.
        /// </summary>
        public static PendingIntent GetService(Android.Content.Context context, int requestCode, Android.Content.Intent intent, PendingIntentFlags flags) => new PendingIntent();
    }

    public class AlarmManager
    {
        /// <summary>No alarm is ever scheduled on this phone, so there is nothing to cancel.</summary>
        public void Cancel(PendingIntent operation) { }
    }
}

namespace Android.Content
{
    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) => Which = which;
        public int Which { get; }
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        /// <summary>
        /// Neither constructor keeps its arguments, so an Intent here carries no target or URI,
        /// unlike Android.
        /// </summary>
        public Intent(Context context, Type type) { }

        public Intent(string action, Android.Net.Uri uri) { }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }

    public enum ScreenOrientation { Portrait = 1 }

    public class PackageInfo
    {
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }

    public class PackageManager
    {
        /// <summary>Version of the app's package: read from the version of the app's head assembly (there is no manifest).</summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var versao = Android.App.Application.Context.GetType().Assembly.GetName().Version;
            // Ignores packageName and flags and never throws, whereas Android reads the installed
            // package and throws NameNotFoundException for an unknown name.
            return new PackageInfo { VersionName = versao.ToString(2), VersionCode = Math.Max(1, versao.Build) };
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at Tiramisu whatever the host, while Android reports the running device's API
            /// level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        /// <summary>Ends the app: the screen says so and the launcher stops.</summary>
        public static void KillProcess(int pid)
        {
            // The pid is ignored and nothing is killed: unlike on Android, the process keeps
            // running, and only the screen is marked as ended.
            Telefone.Tela.Registrar("sistema", "aplicativo encerrado");
            Telefone.Tela.Encerrado = true;
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        readonly string texto;

        Toast(string text) => texto = text;

        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Telefone.Tela.Registrar("toast", texto);
    }
}

namespace Android.Views
{
    public class View { }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string texto;

        Uri(string text) => texto = text;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => texto;
    }
}

namespace Android.Accessibility
{
    public class CaptioningService { }
}

namespace Android.Media
{
    public class AudioManager { }
}

namespace Android.Provider
{
    public class MediaStore { }
}

namespace Android.Util
{
    public class TypedValue { }
}

namespace Java.Util
{
    public class UUID { }
}

namespace Java.Nio.FileNio
{
    public class Files { }
}
