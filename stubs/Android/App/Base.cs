// Stand-in phone (assembly Mono.Android): the Android types that src and the plugin stand-ins name.
// Bundle, Context, Activity and Application: what the launcher (Telefone.Celular) starts the app's head with.
namespace Android.OS
{
    public class Bundle { }
}

namespace Android.Content
{
    public class Context
    {
        public const string AlarmService = "alarm";

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public string PackageName => Android.App.Application.Context?.GetType().Assembly.GetName().Name;

        public PM.PackageManager PackageManager => new PM.PackageManager();

        /// <summary>
        /// Reports every permission as granted, while Android returns the app's actual grant state.
        /// </summary>
        public PM.Permission CheckSelfPermission(string permission) => PM.Permission.Granted;

        /// <summary>Services do not run on this phone (the push stand-in receives its messages by itself).</summary>
        public void StartService(Intent service) { }

        public bool StopService(Intent service) => true;

        /// <summary>
        /// Only the alarm name yields a service, a new AlarmManager on each call; Android returns
        /// its other system services instead of null.
        /// </summary>
        public object GetSystemService(string name) => name == AlarmService ? new Android.App.AlarmManager() : null;

        public void StartActivity(Type type) => Telefone.Laco.Post(() => Android.App.Activity.Criar(type, null));
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    public class Application : Android.Content.Context
    {
        readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        public Application() => Context = this;

        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) => Context = this;

        /// <summary>The application's context (the running Application).</summary>
        public static Android.Content.Context Context { get; private set; }

        public virtual void OnCreate() { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Add(callback);

        internal void AvisarCriada(Activity activity, Android.OS.Bundle bundle)
        {
            foreach (var c in callbacks.ToArray()) c.OnActivityCreated(activity, bundle);
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Android.OS.Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Android.OS.Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public class Activity : Android.Content.Context
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) =>
            (Application.Context as Application)?.AvisarCriada(this, savedInstanceState);

        /// <summary>What Android does to open an activity: create it and call OnCreate.</summary>
        internal static void Criar(Type type, Android.OS.Bundle bundle) => ((Activity)Activator.CreateInstance(type)).OnCreate(bundle);

        /// <summary>
        /// Always false, whereas Android can return true after the user has declined a permission.
        /// </summary>
        public bool ShouldShowRequestPermissionRationale(string permission) => false;

        /// <summary>The phone grants every permission asked for.</summary>
        public void RequestPermissions(string[] permissions, int requestCode) => Telefone.Laco.Post(() =>
            OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Android.Content.PM.Permission.Granted).ToArray()));

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults) { }
    }
}
