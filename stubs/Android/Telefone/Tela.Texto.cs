// Stand-in phone: the text screen. It runs one command a line on the main thread, waits until the app is quiet,
// and prints the page on top, its views in order, the dialog waiting for an answer and the events since the last print.
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Telefone
{
    public static partial class Tela
    {
        /// <summary>True once the app ended (Process.KillProcess, Quit) or "quit" was given: the launcher stops.</summary>
        public static bool Encerrado { get; internal set; }

        /// <summary>Runs one screen command (type, tap, pick, select, switch, date, tab, menu, answer, back, gps, sign, show, quit),
        /// waits until the app is quiet and returns the printed screen.</summary>
        public static string Executar(string comando)
        {
            string resposta = null;
            Laco.Iniciar();
            Laco.Post(() => resposta = Comando(comando.Trim()));
            Laco.Esperar();
            return Laco.Invocar(() => Texto(resposta));
        }

        static string Comando(string linha)
        {
            var partes = linha.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (partes.Length == 0) return null;
            string Arg(int i) => partes.Length > i ? partes[i] : "";
            var resto = linha.Substring(partes[0].Length).Trim();
            switch (partes[0])
            {
                case "show": return null;
                case "quit": Encerrado = true; return null;
                case "gps":
                    Gps = (double.Parse(Arg(1), CultureInfo.InvariantCulture), double.Parse(Arg(2), CultureInfo.InvariantCulture));
                    return null;
                case "answer": return Responder(resto);
                case "back": return Voltar();
                case "tab":
                    var abas = Cadeia().OfType<TabbedPage>().LastOrDefault();
                    if (abas == null) return "?? não há abas";
                    abas.CurrentPage = abas.Children[int.Parse(Arg(1))];
                    return null;
                case "menu":
                    var menu = Cadeia().OfType<FlyoutPage>().LastOrDefault();
                    if (menu == null) return "?? não há menu";
                    menu.IsPresented = !menu.IsPresented;
                    return null;
                case "sign":
                    var pad = Escopo().SelectMany(Arvore).OfType<IAssinaturaTela>().FirstOrDefault();
                    if (pad == null) return "?? não há onde assinar";
                    pad.Assinar();
                    return null;
                case "tap": return Tocar(resto);
            }
            var alvo = Achar(Arg(1));
            if (alvo == null) return $"?? não achei \"{Arg(1)}\"";
            var valor = linha.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries).Length > 2 ? resto.Substring(Arg(1).Length).Trim() : "";
            switch (partes[0], alvo)
            {
                case ("type", InputView campo):
                    if (!campo.IsEnabled || campo.IsReadOnly) return $"?? {Arg(1)} não aceita texto";
                    // Focus is set through the renderer and the whole text is assigned in one
                    // step, so TextChanged fires once with the final value, whereas typing on a
                    // real phone keyboard raises it for each character.
                    Focar(campo, true);
                    campo.Text = campo.MaxLength >= 0 && valor.Length > campo.MaxLength ? valor.Substring(0, campo.MaxLength) : valor;
                    Focar(campo, false);
                    return null;
                case ("type", Slider s): s.Value = double.Parse(valor, CultureInfo.InvariantCulture); return null;
                case ("type", Stepper s): s.Value = double.Parse(valor, CultureInfo.InvariantCulture); return null;
                case ("pick", Picker p):
                    var i = int.Parse(valor);
                    if (i < -1 || i >= p.Items.Count) return $"?? {Arg(1)} tem {p.Items.Count} itens";
                    p.SelectedIndex = i;
                    return null;
                case ("select", ListView lista):
                    var linhas = ((ITemplatedItemsView<Cell>)lista).TemplatedItems;
                    var n = int.Parse(valor);
                    if (n < 0 || n >= linhas.Count) return $"?? {Arg(1)} tem {linhas.Count} linhas";
                    lista.NotifyRowTapped(n, linhas[n]);
                    return null;
                case ("switch", Switch chave): chave.IsToggled = valor == "on"; return null;
                case ("switch", ListView lista): // switch <list> <row> on|off: the switch shown in that row
                    var celula = ((ITemplatedItemsView<Cell>)lista).TemplatedItems[int.Parse(valor.Split(' ')[0])] as ViewCell;
                    var naLinha = celula?.View == null ? null : Arvore(celula.View).OfType<Switch>().FirstOrDefault();
                    if (naLinha == null) return $"?? a linha não tem chave";
                    naLinha.IsToggled = valor.EndsWith("on");
                    return null;
                case ("switch", CheckBox caixa): caixa.IsChecked = valor == "on"; return null;
                case ("date", DatePicker data): data.Date = DateTime.ParseExact(valor, "dd/MM/yyyy", CultureInfo.InvariantCulture); return null;
            }
            return $"?? \"{partes[0]}\" não serve para {alvo.GetType().Name} {Arg(1)}";
        }

        /// <summary>Typing goes into a field that takes the focus and leaves it after (Focused, then Unfocused).</summary>
        static void Focar(VisualElement v, bool foco) => ((IElementController)v).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, foco);

        static string Responder(string texto)
        {
            Dialogo d;
            lock (Plataforma.Dialogos) d = Plataforma.Dialogos.LastOrDefault();
            if (d == null) return "?? nenhum diálogo na tela";
            var botao = d.Tipo == "pergunta" ? texto : d.Botoes.FirstOrDefault(b => Igual(b, texto));
            if (botao == null) return "?? responda uma das opções: " + string.Join(" | ", d.Botoes);
            lock (Plataforma.Dialogos) Plataforma.Dialogos.Remove(d);
            d.Responder(botao);
            return null;
        }

        static string Voltar()
        {
            Dialogo d;
            lock (Plataforma.Dialogos) d = Plataforma.Dialogos.LastOrDefault();
            if (d != null)
            {
                lock (Plataforma.Dialogos) Plataforma.Dialogos.Remove(d);
                d.Cancelar?.Invoke();
                return null;
            }
            if (Sobrepostas.Count > 0)
            {
                var popup = Sobrepostas[^1];
                if (!popup.SendBackButtonPressed()) Sobrepostas.Remove(popup);
                return null;
            }
            var raiz = Plataforma.RaizApp();
            if (raiz != null && !raiz.SendBackButtonPressed()) Registrar("sistema", "voltar na primeira página: o Android fecharia o aplicativo");
            return null;
        }

        static string Tocar(string nome)
        {
            var alvo = Achar(nome) ?? Escopo().SelectMany(Arvore).FirstOrDefault(e => Igual(TextoDe(e), nome));
            if (alvo == null && Escopo().SelectMany(Arvore).OfType<IToqueTela>().Any(v => v.Tocar(nome))) return null;
            if (alvo == null) return $"?? não achei \"{nome}\"";
            // A disabled view gives an error message here, whereas a touch on a disabled view on a
            // real phone just does nothing.
            if (alvo is VisualElement v && !v.IsEnabled) return $"?? {nome} está desativado";
            switch (alvo)
            {
                // Only Clicked is raised here, whereas a real touch on a button also raises
                // Pressed and Released around it.
                case Button b: b.SendClicked(); return null;
                case ImageButton ib: ib.SendClicked(); return null;
            }
            for (var e = alvo; e != null && e is not Page; e = e.Parent)
            {
                if (e is not View view) continue;
                var toques = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (toques.Count == 0) continue;
                // Every tap recognizer on the nearest view that has any fires once, whatever its
                // NumberOfTapsRequired, whereas on a phone a recognizer that needs two taps
                // ignores a single touch.
                foreach (var t in toques) t.SendTapped(view);
                return null;
            }
            return $"?? nada a tocar em \"{nome}\"";
        }

        /// <summary>The page on top and the pages it shows, outermost first (the open flyout menu in place of the detail).</summary>
        static List<Page> Cadeia() => Plataforma.Cadeia(Plataforma.Topo(), comMenu: true);

        /// <summary>Pages where names are looked up: the shown pages innermost first, and the flyout menu.</summary>
        static IEnumerable<Page> Escopo()
        {
            var cadeia = Cadeia();
            foreach (var p in Enumerable.Reverse(cadeia)) yield return p;
            foreach (var f in cadeia.OfType<FlyoutPage>()) if (!cadeia.Contains(f.Flyout)) yield return f.Flyout;
        }

        /// <summary>Finds a shown view by x:Name (the page's name scope, fields of the page, StyleId, AutomationId).</summary>
        static Element Achar(string nome)
        {
            foreach (var pagina in Escopo())
            {
                object achado = null;
                try { achado = pagina.FindByName(nome); } catch (Exception) { }
                if (achado is Element e && Visivel(e)) return e;
                var visto = Arvore(pagina).FirstOrDefault(x => Nome(x) == nome);
                if (visto != null) return visto;
            }
            return null;
        }

        static bool Visivel(Element e)
        {
            for (; e != null && e is not Page; e = e.Parent) if (e is VisualElement v && !v.IsVisible) return false;
            return true;
        }

        /// <summary>The visible elements of a page, in order (not into other pages nor list rows).</summary>
        static IEnumerable<Element> Arvore(Element raiz)
        {
            if (raiz is VisualElement v && !v.IsVisible) yield break;
            yield return raiz;
            if (raiz is ListView || raiz is IDescricaoTela) yield break;
            foreach (var filho in Filhos(raiz))
                foreach (var e in Arvore(filho)) yield return e;
        }

        static List<Element> Filhos(Element e)
        {
            IEnumerable<Element> filhos = e.LogicalChildren.Where(f => f is not Page && !(f is VisualElement { IsVisible: false }));
            if (e is Grid) filhos = filhos.OrderBy(f => Grid.GetRow(f)).ThenBy(f => Grid.GetColumn(f));
            return filhos.ToList();
        }

        static string Nome(Element e)
        {
            if (e.StyleId != null) return e.StyleId;
            for (var dono = e.Parent; dono != null; dono = dono.Parent)
            {
                if (dono.GetType().Assembly == typeof(Element).Assembly) continue;
                foreach (var campo in dono.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (campo.GetValue(dono) == e) return campo.Name;
            }
            return (e as VisualElement)?.AutomationId;
        }

        static bool Igual(string a, string b) => a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        static string TextoDe(Element e) => e switch
        {
            Label l => l.FormattedText?.ToString() ?? l.Text,
            Button b => b.Text,
            _ => null,
        };

        static string Toque(Element e)
        {
            for (; e != null && e is not Page; e = e.Parent)
                if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) return " (toque)";
            return "";
        }

        static string Estado(VisualElement e) =>
            (e.IsEnabled ? "" : " (desativado)") + (e is InputView i && i.IsReadOnly ? " (só leitura)" : "") + (e is Entry { IsPassword: true } ? " (senha)" : "");

        static void Descrever(Element e, List<string> linhas)
        {
            var nome = Nome(e);
            string Rotulo(string tipo) => nome != null ? tipo + " " + nome : tipo;
            switch (e)
            {
                case IDescricaoTela d: linhas.Add(d.DescricaoTela()); return;
                case Label l:
                    var texto = TextoDe(l);
                    if (!string.IsNullOrEmpty(texto)) linhas.Add($"{Rotulo("Label")}: {texto}{Toque(l)}");
                    return;
                case InputView campo:
                    var vazio = string.IsNullOrEmpty(campo.Text) && !string.IsNullOrEmpty(campo.Placeholder) ? $" ({campo.Placeholder})" : "";
                    linhas.Add($"{Rotulo(e.GetType().Name)} = \"{campo.Text}\"{vazio}{Estado(campo)}");
                    return;
                case Button b: linhas.Add($"{Rotulo("Button")}: {b.Text}{Estado(b)}"); return;
                case ImageButton ib: linhas.Add($"{Rotulo("ImageButton")}{Estado(ib)}"); return;
                case Image img: if (Toque(img) != "") linhas.Add($"{Rotulo("Image")} (toque)"); return;
                case Picker p:
                    var titulo = string.IsNullOrEmpty(p.Title) ? "" : $" \"{p.Title}\"";
                    linhas.Add($"{Rotulo("Picker")}{titulo}: {string.Join(" | ", p.Items.Select((x, i) => $"[{i}] {x}"))} -> {p.SelectedIndex}{Estado(p)}");
                    return;
                case DatePicker dp: linhas.Add($"{Rotulo("DatePicker")}: {dp.Date:dd/MM/yyyy}{Estado(dp)}"); return;
                case Switch s: linhas.Add($"{Rotulo("Switch")}: {(s.IsToggled ? "on" : "off")}{Estado(s)}"); return;
                case CheckBox c: linhas.Add($"{Rotulo("CheckBox")}: {(c.IsChecked ? "on" : "off")}{Estado(c)}"); return;
                case Slider sl: linhas.Add($"{Rotulo("Slider")}: {sl.Value}"); return;
                case Stepper st: linhas.Add($"{Rotulo("Stepper")}: {st.Value}"); return;
                case ActivityIndicator a: if (a.IsRunning) linhas.Add("(carregando...)"); return;
                case WebView w:
                    var fonte = w.Source switch
                    {
                        HtmlWebViewSource h => Regex.Replace(Regex.Replace(h.Html ?? "", "<[^>]*>", " "), @"\s+", " ").Trim(),
                        UrlWebViewSource u => u.Url,
                        _ => "",
                    };
                    linhas.Add($"{Rotulo("WebView")}: {fonte}");
                    return;
                case ListView lista:
                    var celulas = ((ITemplatedItemsView<Cell>)lista).TemplatedItems;
                    linhas.Add($"{Rotulo("ListView")}: {celulas.Count} linhas");
                    for (var i = 0; i < celulas.Count; i++)
                    {
                        var celula = celulas[i];
                        var marca = celula.BindingContext != null && Equals(celula.BindingContext, lista.SelectedItem) ? "*" : "";
                        linhas.Add($"  [{i}]{marca} {string.Join(" | ", TextosDaLinha(celula).Where(t => !string.IsNullOrEmpty(t)))}");
                    }
                    return;
            }
            foreach (var filho in Filhos(e)) Descrever(filho, linhas);
        }

        static IEnumerable<string> TextosDaLinha(Cell celula) => celula switch
        {
            TextCell t => new[] { t.Text, t.Detail },
            SwitchCell s => new[] { s.Text, s.On ? "on" : "off" },
            EntryCell en => new[] { en.Label, en.Text },
            ViewCell v when v.View != null => Arvore(v.View).Select(TextoDe),
            _ => new[] { celula.BindingContext?.ToString() },
        };

        static string Titulo(Page p) => p.GetType().Name + (string.IsNullOrEmpty(p.Title) ? "" : $" \"{p.Title}\"");

        /// <summary>The printed screen.</summary>
        static string Texto(string resposta)
        {
            var sb = new StringBuilder();
            if (resposta != null) sb.AppendLine(resposta);
            var cadeia = Cadeia();
            if (cadeia.Count == 0) sb.AppendLine("=== (tela vazia) ===");
            else
            {
                sb.AppendLine("=== " + string.Join(" > ", cadeia.Select(Titulo)) + " ===");
                var embaixo = Sobrepostas.Count > 1 ? Sobrepostas[^2] : Plataforma.RaizApp();
                if (Sobrepostas.Count > 0 && embaixo != null) sb.AppendLine("(sobre " + string.Join(" > ", Plataforma.Cadeia(embaixo).Select(Titulo)) + ")");
                foreach (var menu in cadeia.OfType<FlyoutPage>().Where(f => !f.IsPresented))
                    sb.AppendLine($"(menu \"{menu.Flyout?.Title}\" fechado: comando menu)");
                foreach (var abas in cadeia.OfType<TabbedPage>())
                    sb.AppendLine("abas: " + string.Join(" | ", abas.Children.Select((c, i) => $"[{i}]{(c == abas.CurrentPage ? "*" : "")} {c.Title}")));
                var linhas = new List<string>();
                if (cadeia[^1] is not (FlyoutPage or NavigationPage or TabbedPage)) Descrever(cadeia[^1], linhas);
                foreach (var l in linhas) sb.AppendLine(l);
            }
            lock (Plataforma.Dialogos)
                foreach (var d in Plataforma.Dialogos)
                    sb.AppendLine($">> {d.Tipo} \"{d.Titulo}\": {d.Mensagem} " + string.Join(" ", d.Botoes.Select(b => $"[{b}]")));
            lock (Eventos)
            {
                foreach (var e in Eventos) sb.AppendLine(e);
                Eventos.Clear();
            }
            return sb.ToString();
        }
    }
}
