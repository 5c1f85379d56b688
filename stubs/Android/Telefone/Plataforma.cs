// Stand-in phone: the headless Xamarin.Forms platform that Xamarin.Forms.Platform.Android would be on a device:
// the main thread and its queue, timers, the animation ticker, system resources, alerts / action sheets / prompts
// waiting for an answer on the screen, the modal stack, IsPlatformEnabled and Appearing/Disappearing of shown pages.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Telefone
{
    /// <summary>The phone's main (UI) thread: runs posted work one item at a time.</summary>
    public static class Laco
    {
        static readonly BlockingCollection<(Action Acao, bool Tique)> fila = new();
        static readonly object trava = new();
        static ActivityListener ouvinteHttp;
        internal static Thread Principal;
        internal static int Pendentes, Operacoes, Http;
        internal static long UltimaAtividade;

        static long Agora => Environment.TickCount64;

        internal static void Iniciar()
        {
            lock (trava)
            {
                if (Principal != null) return;
                // Requests in flight keep the screen waiting, like work on the queue.
                ouvinteHttp = new ActivityListener
                {
                    ShouldListenTo = fonte => fonte.Name == "System.Net.Http",
                    Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.PropagationData,
                    // Only the app's own requests (started on the main thread), not the plugins' background polling.
                    ActivityStarted = a => { if (!NaPrincipal) return; a.SetCustomProperty("tela", true); Interlocked.Increment(ref Http); UltimaAtividade = Agora; },
                    ActivityStopped = a => { if (a.GetCustomProperty("tela") == null) return; Interlocked.Decrement(ref Http); UltimaAtividade = Agora; },
                };
                ActivitySource.AddActivityListener(ouvinteHttp);
                Principal = new Thread(Rodar) { IsBackground = true, Name = "main" };
                Principal.Start();
            }
        }

        static void Rodar()
        {
            // pt-BR as the phone has it: "F" gives 2 decimal places (ICU here would give 3).
            var cultura = new CultureInfo("pt-BR") { NumberFormat = { NumberDecimalDigits = 2 } };
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = cultura;
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = cultura;
            SynchronizationContext.SetSynchronizationContext(new Contexto());
            foreach (var (acao, tique) in fila.GetConsumingEnumerable())
            {
                try { acao(); }
                catch (Exception e) { Tela.Registrar("erro", (e is TargetInvocationException t ? t.InnerException : e).ToString().Split('\n')[0].Trim()); }
                finally
                {
                    if (!tique) { UltimaAtividade = Agora; Interlocked.Decrement(ref Pendentes); }
                }
                try { Plataforma.Atualizar(); }
                catch (Exception e) { Tela.Registrar("erro", e.Message); }
            }
        }

        /// <summary>Queues work for the main thread; ticks of timers and of the animation clock do not count as activity.</summary>
        public static void Post(Action acao, bool tique = false)
        {
            if (!tique) { Interlocked.Increment(ref Pendentes); UltimaAtividade = Agora; }
            fila.Add((acao, tique));
        }

        internal static bool NaPrincipal => Thread.CurrentThread == Principal;

        /// <summary>Runs a function on the main thread and returns its result.</summary>
        internal static T Invocar<T>(Func<T> funcao)
        {
            if (NaPrincipal) return funcao();
            var pronto = new TaskCompletionSource<T>();
            Post(() => { try { pronto.SetResult(funcao()); } catch (Exception e) { pronto.SetException(e); } });
            return pronto.Task.GetAwaiter().GetResult();
        }

        /// <summary>Waits until the app is quiet: nothing queued, no request in flight, 400 ms without work
        /// (async void handlers still running keep it waiting up to 10 s unless an alert waits for an answer); at most 30 s.</summary>
        internal static void Esperar()
        {
            var inicio = Agora;
            while (Agora - inicio < 30000)
            {
                Thread.Sleep(20);
                var parado = Agora - UltimaAtividade;
                if (Pendentes == 0 && Http == 0 && parado >= 400 && (Operacoes <= 0 || Plataforma.TemDialogo || parado >= 10000)) return;
            }
        }

        sealed class Contexto : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Laco.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Invocar(() => { d(state); return 0; });

            public override SynchronizationContext CreateCopy() => this;

            public override void OperationStarted() => Interlocked.Increment(ref Operacoes);

            public override void OperationCompleted() => Interlocked.Decrement(ref Operacoes);
        }
    }

    /// <summary>A dialog waiting on the screen for "answer TEXT" (or "back", which cancels it).</summary>
    public sealed class Dialogo
    {
        public Dialogo(string tipo, string titulo, string mensagem, string[] botoes, Action<string> responder, Action cancelar)
        {
            Tipo = tipo; Titulo = titulo; Mensagem = mensagem; Botoes = botoes; Responder = responder; Cancelar = cancelar;
        }

        public string Tipo { get; }
        public string Titulo { get; }
        public string Mensagem { get; }
        public string[] Botoes { get; }
        /// <summary>Called with one of Botoes (or, for a prompt, the typed text).</summary>
        public Action<string> Responder { get; }
        public Action Cancelar { get; }
    }

    public static class Plataforma
    {
        internal static readonly List<Dialogo> Dialogos = new();
        static readonly Navegacao navegacao = new();
        static readonly object assinante = new();
        static List<Page> mostradas = new();
        static bool instalada;

        internal static bool TemDialogo { get { lock (Dialogos) return Dialogos.Count > 0; } }

        /// <summary>Puts a dialog on the screen.</summary>
        public static void Mostrar(Dialogo dialogo) { lock (Dialogos) Dialogos.Add(dialogo); }

        /// <summary>Forms.Init: the platform services, system resources and the subscriptions to Page's alert messages.</summary>
        internal static void Instalar()
        {
            if (instalada) return;
            instalada = true;
            Device.PlatformServices = new Servicos();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.Info = new Info();
            DependencyService.Register<ISystemResourcesProvider, Recursos>();
            MessagingCenter.Subscribe<Page, AlertArguments>(assinante, Page.AlertSignalName, (pagina, a) =>
                Mostrar(new Dialogo("alerta", a.Title, a.Message, new[] { a.Accept, a.Cancel }.Where(b => b != null).ToArray(),
                    texto => a.SetResult(texto == a.Accept), () => a.SetResult(false))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(assinante, Page.ActionSheetSignalName, (pagina, a) =>
                Mostrar(new Dialogo("opcoes", a.Title, null, new[] { a.Destruction }.Concat(a.Buttons ?? new string[0]).Append(a.Cancel).Where(b => b != null).ToArray(),
                    a.SetResult, () => a.SetResult(null))));
            MessagingCenter.Subscribe<Page, PromptArguments>(assinante, Page.PromptSignalName, (pagina, a) =>
                Mostrar(new Dialogo("pergunta", a.Title, a.Message + (string.IsNullOrEmpty(a.InitialValue) ? "" : $" [{a.InitialValue}]"), new[] { a.Accept, a.Cancel },
                    texto => a.SetResult(texto == a.Cancel ? null : a.MaxLength >= 0 && texto.Length > a.MaxLength ? texto.Substring(0, a.MaxLength) : texto),
                    () => a.SetResult(null))));
        }

        /// <summary>LoadApplication: the application becomes current, its modal pages go to this platform, then it starts.</summary>
        internal static void Carregar(Application aplicacao)
        {
            Application.Current = aplicacao;
            aplicacao.NavigationProxy.Inner = navegacao;
            aplicacao.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) navegacao.Modais.Clear(); };
            Laco.Post(aplicacao.SendStart);
        }

        /// <summary>The pages on screen, root first: popups (topmost last) are shown over the app's top page.</summary>
        internal static Page Topo()
        {
            if (Tela.Sobrepostas.Count > 0) return Tela.Sobrepostas[^1];
            return RaizApp();
        }

        internal static Page RaizApp()
        {
            var app = Application.Current;
            if (app == null) return null;
            var modais = app.NavigationProxy.ModalStack;
            return modais.Count > 0 ? modais[^1] : app.MainPage;
        }

        /// <summary>A page and the pages it currently shows, outermost first.</summary>
        internal static List<Page> Cadeia(Page pagina, bool comMenu = false)
        {
            var cadeia = new List<Page>();
            while (pagina != null)
            {
                cadeia.Add(pagina);
                pagina = pagina switch
                {
                    FlyoutPage f => comMenu && f.IsPresented ? f.Flyout : f.Detail,
                    NavigationPage n => n.CurrentPage,
                    TabbedPage t => t.CurrentPage,
                    CarouselPage c => c.CurrentPage,
                    _ => null,
                };
            }
            return cadeia;
        }

        static IEnumerable<Page> Todas(Page pagina)
        {
            if (pagina == null) yield break;
            yield return pagina;
            var filhas = pagina.LogicalChildren.OfType<Page>();
            foreach (var filha in filhas.ToList())
                foreach (var p in Todas(filha)) yield return p;
        }

        /// <summary>After each work item: the platform is enabled on every page the app shows (so alerts come through)
        /// and pages that came on screen or left it get Appearing / Disappearing.</summary>
        internal static void Atualizar()
        {
            var app = Application.Current;
            if (app == null) return;
            var raizes = new List<Page> { app.MainPage };
            raizes.AddRange(app.NavigationProxy.ModalStack);
            raizes.AddRange(Tela.Sobrepostas);
            foreach (var p in raizes.SelectMany(Todas)) if (!p.IsPlatformEnabled) p.IsPlatformEnabled = true;

            var agora = new List<Page>();
            foreach (var p in new[] { RaizApp() }.Concat(Tela.Sobrepostas))
                foreach (var c in Cadeia(p)) { agora.Add(c); if (c is FlyoutPage f && f.Flyout != null) agora.Add(f.Flyout); }
            foreach (var p in Enumerable.Reverse(mostradas)) if (!agora.Contains(p)) p.SendDisappearing();
            foreach (var p in agora) if (!mostradas.Contains(p)) p.SendAppearing();
            mostradas = agora;
        }

        /// <summary>The application's modal stack, as the Android platform keeps it (cleared when MainPage changes).</summary>
        sealed class Navegacao : INavigation
        {
            internal readonly List<Page> Modais = new();
            const string SemPilha = "PushAsync is not supported globally on Android, please use a NavigationPage.";

            public IReadOnlyList<Page> ModalStack => Modais.ToList();
            public IReadOnlyList<Page> NavigationStack => new List<Page>();

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);
            public Task PushModalAsync(Page page, bool animated) { Modais.Add(page); return Task.CompletedTask; }
            public Task<Page> PopModalAsync() => PopModalAsync(true);
            public Task<Page> PopModalAsync(bool animated)
            {
                if (Modais.Count == 0) throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
                var topo = Modais[^1];
                Modais.RemoveAt(Modais.Count - 1);
                return Task.FromResult(topo);
            }

            public void InsertPageBefore(Page page, Page before) => throw new InvalidOperationException(SemPilha);
            public Task<Page> PopAsync() => throw new InvalidOperationException(SemPilha);
            public Task<Page> PopAsync(bool animated) => throw new InvalidOperationException(SemPilha);
            public Task PopToRootAsync() => throw new InvalidOperationException(SemPilha);
            public Task PopToRootAsync(bool animated) => throw new InvalidOperationException(SemPilha);
            public Task PushAsync(Page page) => throw new InvalidOperationException(SemPilha);
            public Task PushAsync(Page page, bool animated) => throw new InvalidOperationException(SemPilha);
            public void RemovePage(Page page) => throw new InvalidOperationException(SemPilha);
        }

        sealed class Servicos : IPlatformServices
        {
            static readonly HashSet<Timer> timers = new();

            public bool IsInvokeRequired => !Laco.NaPrincipal;
            public string RuntimePlatform => Device.Android;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Laco.Post(action);

            public Ticker CreateTicker() => new Relogio();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
                NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 14, NamedSize.Title => 24, NamedSize.Subtitle => 16,
                _ => 14,
            };

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage on this phone");

            public void OpenUriAction(Uri uri) => Tela.Registrar("url", uri.ToString());

            public void QuitApplication()
            {
                Tela.Registrar("sistema", "aplicativo encerrado");
                Tela.Encerrado = true;
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

            /// <summary>Device.StartTimer: a real timer posts each tick to the main thread; returning true schedules the next.</summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Laco.Post(() =>
                {
                    var continuar = false;
                    try { continuar = callback(); }
                    finally
                    {
                        if (continuar) timer.Change(interval, Timeout.InfiniteTimeSpan);
                        else lock (timers) { timers.Remove(timer); timer.Dispose(); }
                    }
                }, tique: true));
                lock (timers) timers.Add(timer);
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }

            internal static void PararTimers()
            {
                lock (timers) { foreach (var t in timers) t.Dispose(); timers.Clear(); }
            }
        }

        internal static void Desligar()
        {
            Servicos.PararTimers();
            lock (Dialogos) Dialogos.Clear();
            navegacao.Modais.Clear();
            mostradas.Clear();
            Tela.Sobrepostas.Clear();
            Application.Current = null;
            Laco.Operacoes = 0; // handlers left waiting on dropped dialogs never finish
        }

        /// <summary>The animation clock: 60 ticks a second on the main thread while an animation runs.</summary>
        sealed class Relogio : Ticker
        {
            Timer timer;

            protected override void EnableTimer() =>
                timer = new Timer(_ => Laco.Post(() => SendSignals(-1), tique: true), null, 16, 16);

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        sealed class Recursos : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        sealed class Info : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }
    }
}
