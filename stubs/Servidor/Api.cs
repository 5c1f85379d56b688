// Replacement of the VelnoZa REST server: the endpoints the client classes src/Service/Dados*.cs call
// (and the missing DadosVeiculo), on port 9644 under any host name. Tables live in memory; the joins and
// views are computed from them. Paths are matched case-insensitively, `//` and quoted values allowed.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

public static partial class Api
{
    static readonly Dictionary<string, List<JsonObject>> Tabelas = new();
    static readonly CultureInfo Br = new("pt-BR");
    static readonly JsonSerializerOptions Js = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    // path resource -> table, key, key assigned by the server, field used by PUT/DELETE /{id}
    record Recurso(string Tabela, string Chave, bool Auto = true, string Del = null, string Put = null);
    static readonly Dictionary<string, Recurso> Recursos = new()
    {
        ["administradors"] = new("Administrador", "ID_USUARIO_ADMINISTRADOR"),
        ["tab_administrador_assinatura"] = new("Assinatura", "ID_USUARIO_ADMINISTRADOR", false),
        ["administradorrelman"] = new("RelMan", "ID_USUARIO_ADMINISTRADOR", false),
        ["condutor"] = new("Condutor", "ID_CONDUTOR"),
        ["contrato"] = new("Contrato", "ID_CONTRATO"),
        ["contrato_foto"] = new("ContratoFoto", "ID_CONTRATO_FOTO_PK", true, "ID_CONTRATO", "ID_CONTRATO"),
        ["contrato_parcela"] = new("Parcela", "ID_CONTRATO_PARCELA", true, "ID_CONTRATO"),
        ["instituicao"] = new("Instituicao", "ID_INSTITUICAO"),
        ["lancamento"] = new("Lancamento", "ID_LANCAMENTO"),
        ["motoristaacesso"] = new("MotoristaAcesso", "ID_MOTORISTA_ACESSO"),
        ["pagamento_controle"] = new("Pagamento", "ID_NUMERO_CONTROLE_DEPOSITO"),
        ["parentesco"] = new("Parentesco", "ID_PARENTESCO"),
        ["regiao"] = new("Regiao", "ID_REGIAO"),
        ["turno"] = new("Turno", "ID_TURNO"),
        ["statusausencia"] = new("StatusAusencia", "ID_STATUS_AUSENCIA"),
        ["responsavel"] = new("Responsavel", "ID_RESPONSAVEL"),
        ["rota"] = new("Rota", "ID_ROTA"),
        ["rota_abertura"] = new("Abertura", "ID_ROTA_ABERTURA"),
        ["rotagpsmotoristas"] = new("Gps", "ID_ROTA_GPS_MOTORISTA"),
        ["rotamonitor"] = new("Monitor", "ID_ROTA_MONITOR", true, "ID_ROTA_ABERTURA"),
        ["rotamovimento"] = new("Movimento", "ID_ROTA_MOVIMENTO"),
        ["rotapolylinhas"] = new("Polylinha", "ID_ROTA_POLYLINHAS"),
        ["rubricas"] = new("Rubrica", "ID_RUBRICA"),
        ["rota_sequencia_processada"] = new("Sequencia", "ID_SEQUENCIA_PROCESSADA"),
        ["tempo_distancia_rota"] = new("TempoDistancia", "ID_TEMPO_DISTANCIA_ROTA", true, "ID_ROTA"),
        ["transportadoes"] = new("Transportado", "ID_TRANSPORTADO"),
        ["transportadoresponsavel"] = new("TransportadoResponsavel", "ID_TRANSPORTADO_RESPONSAVEL", true, "ID_TRANSPORTADO"),
        ["transportadoretiradorota"] = new("Retirado", "ID_TRANSPORTADO_RETIRADO_ROTA"),
        ["transportadorota"] = new("TransportadoRota", "ID_TRANSPORTADO_ROTA"),
        ["transportadorotaespecial"] = new("TransportadoRota", "ID_TRANSPORTADO_ROTA", true, "ID_ROTA"),
        ["usuario"] = new("Usuario", "ID_USUARIO"),
        ["veiculo"] = new("Veiculo", "ID_VEICULO"),
    };
    static readonly string[] Dias = { "SEGUNDA", "TERCA", "QUARTA", "QUINTA", "SEXTA", "SABADO" };
    static readonly string[] Modos = { "IDA_VOLTA", "SO_IDA", "SO_VOLTA" };

    public static void Mapear(WebApplication app)
    {
        Semear("Parentesco", "ID_PARENTESCO", "TX_PARENTESCO", "PAI", "MÃE", "AVÔ", "AVÓ", "TIO(A)", "IRMÃO(Ã)", "PADRASTO/MADRASTA", "OUTRO");
        Semear("Turno", "ID_TURNO", "TX_TURNO", "MATUTINO", "VESPERTINO", "NOTURNO");
        Semear("Regiao", "ID_REGIAO", "REGIAO_DESCRICAO", "Norte", "Sul", "Leste", "Oeste", "Centro");
        Semear("StatusAusencia", "ID_STATUS_AUSENCIA", "TX_STATUS", "AUSENTE ROTA DO DIA", "AUSENTE IDA", "AUSENTE RETORNO");
        app.Use(async (ctx, next) =>
        {
            if (ctx.Connection.LocalPort != 9644) { await next(); return; }
            string corpo = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            int status = 200; string resposta;
            lock (Tabelas)
            {
                try { resposta = Atender(ctx.Request.Method, ctx.Request.Path.Value ?? "/", ctx.Request.QueryString.Value, corpo, ref status); }
                catch (Exception e) { status = 500; resposta = JsonSerializer.Serialize(e.Message); }
            }
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            await ctx.Response.WriteAsync(resposta);
        });
    }

    static void Semear(string tabela, string chave, string campo, params string[] textos)
    {
        for (int i = 0; i < textos.Length; i++) T(tabela).Add(new JsonObject { [chave] = i + 1, [campo] = textos[i] });
    }

    // ---- small helpers over the JSON rows ----
    static List<JsonObject> T(string tabela) => Tabelas.TryGetValue(tabela, out var l) ? l : Tabelas[tabela] = new();
    static string S(JsonObject o, string f) => o?[f] is JsonValue v ? (v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : v.ToJsonString()) : null;
    static double D(JsonObject o, string f) => o?[f] is JsonValue v ? v.GetValueKind() switch
    {
        JsonValueKind.Number => double.Parse(v.ToJsonString(), CultureInfo.InvariantCulture),
        JsonValueKind.True => 1,
        JsonValueKind.String => double.TryParse(v.GetValue<string>(), NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : 0,
        _ => 0
    } : 0;
    static int I(JsonObject o, string f) => (int)D(o, f);
    static bool Igual(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
    static JsonObject Um(string tabela, string f, double v) => T(tabela).FirstOrDefault(o => D(o, f) == v);
    static string Lista(IEnumerable<JsonObject> l) => "[" + string.Join(",", l.Select(o => o.ToJsonString(Js))) + "]";
    static string Obj(JsonObject o) => o?.ToJsonString(Js) ?? "null";
    static string Vazio(JsonObject o) => o?.ToJsonString(Js) ?? "{}";
    static JsonObject Copia(JsonObject o, params string[] campos)
    {
        var n = new JsonObject();
        foreach (var (k, v) in o) if (campos.Length == 0 || campos.Contains(k)) n[k] = v?.DeepClone();
        return n;
    }
    static double Cpf(string s) => double.TryParse(new string((s ?? "").Where(char.IsDigit).ToArray()), out var d) ? d : -1;

    // Date text as the client sends it: dd-MM-yyyy[ HH:mm:ss], or DateTime.ToString() of the device.
    static DateTime? Dt(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return null;
        s = s.Trim().Trim('\'');
        string[] f = { "dd-MM-yyyy HH:mm:ss", "dd-MM-yyyy HH:mm", "dd-MM-yyyy", "d-M-yyyy", "d-M-yyyy HH:mm:ss", "dd/MM/yyyy HH:mm:ss", "dd/MM/yyyy", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss" };
        if (DateTime.TryParseExact(s, f, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)) return d;
        if (DateTime.TryParse(s, Br, DateTimeStyles.None, out d)) return d;
        if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
        return null;
    }
    static bool Dia(string a, string b) => Dt(a) is DateTime x && Dt(b) is DateTime y && x.Date == y.Date;
    static bool Entre(string a, string ini, string fim) => Dt(a) is DateTime x && (Dt(ini) is not DateTime i || x.Date >= i.Date) && (Dt(fim) is not DateTime f || x.Date <= f.Date);

    static Dictionary<string, string> Consulta(string qs)
    {
        var q = new Dictionary<string, string>();
        foreach (var par in (qs ?? "").TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int i = par.IndexOf('=');
            string k = Uri.UnescapeDataString(i < 0 ? par : par[..i]).Trim().ToLowerInvariant();
            string v = i < 0 ? "" : Uri.UnescapeDataString(par[(i + 1)..]).Trim();
            if (v.Length >= 2 && v[0] == '\'' && v[^1] == '\'') v = v[1..^1];
            q[k] = v == "null" ? "" : v;
        }
        return q;
    }

    // ---- dispatch ----
    static string Atender(string verbo, string caminho, string qs, string corpo, ref int status)
    {
        var seg = caminho.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim().Trim('\'')).ToArray();
        if (seg.Length == 0) return "\"VelnoZa\"";
        if (seg.Length < 2 || !Igual(seg[0], "api")) { status = 404; return "null"; }
        string r = seg[1].ToLowerInvariant();
        string id = seg.Length > 2 ? seg[2] : null;
        int nid = int.TryParse(id, out var n) ? n : 0;
        var q = Consulta(qs);
        string Q(string k) => q.TryGetValue(k, out var v) ? v : null;
        int QI(string k) => int.TryParse(Q(k), out var v) ? v : 0;
        bool Tem(string k) => q.ContainsKey(k);
        Recursos.TryGetValue(r, out var rec);

        if (verbo == "GET")
            return Consultar(r, seg, id, nid, Q, QI, Tem, rec, ref status);
        // ASSINATURA is a required column: a signature record without an image is refused
        if (r == "tab_administrador_assinatura" && verbo != "DELETE" && string.IsNullOrEmpty(S(JsonNode.Parse(corpo).AsObject(), "ASSINATURA")))
        { status = 400; return "null"; }
        if (verbo == "POST")
        {
            if (rec == null) { status = 404; return "null"; }
            var no = JsonNode.Parse(corpo);
            foreach (var o in no is JsonArray a ? a.Select(x => x.AsObject()).ToList() : new List<JsonObject> { no.AsObject() })
            {
                Arrumar(o);
                if (rec.Auto) o[rec.Chave] = T(rec.Tabela).Select(x => I(x, rec.Chave)).DefaultIfEmpty(0).Max() + 1;
                T(rec.Tabela).Add(Copia(o));
            }
            return "true";
        }
        if (verbo == "PUT")
        {
            if (r == "contrato" && Igual(id, "data_ultima_cobranca"))
            {
                var c = Um("Contrato", "ID_CONTRATO", QI("id"));
                if (c != null) c["DATA_ULTIMO_ENVIO_COBRANCA"] = S(JsonNode.Parse(corpo).AsObject(), "DATA_ULTIMO_ENVIO_COBRANCA") ?? "";
                return "true";
            }
            if (rec == null) { status = 404; return "null"; }
            var o = JsonNode.Parse(corpo).AsObject();
            Arrumar(o);
            var l = T(rec.Tabela);
            int i = l.FindIndex(x => I(x, rec.Put ?? rec.Chave) == nid);
            if (i >= 0)
            {
                o[rec.Chave] = I(l[i], rec.Chave);
                // the GPS update of RotaMonitor sends the opening, route and driver as 0: they stay
                if (r == "rotamonitor") foreach (var f in new[] { "ID_ROTA_ABERTURA", "ID_ROTA", "ID_ROTA_MOTORISTA" }) o[f] = I(l[i], f);
                l[i] = Copia(o);
            }
            return "true";
        }
        if (verbo == "DELETE")
        {
            if (r == "rotagpsmotoristas")
                T("Gps").RemoveAll(x => I(x, "ID_ROTA") == QI("_rota") && I(x, "SEQ_INICIAL") >= QI("_seq_inicial") && I(x, "SEQ_FINAL") <= QI("_seq_final"));
            else if (rec != null) T(rec.Tabela).RemoveAll(x => I(x, rec.Del ?? rec.Chave) == nid);
            return "true";
        }
        status = 405; return "null";
    }

    // Text fields the client tests with == "" or .Length, and CPFs whose getters throw on null.
    static void Arrumar(JsonObject o)
    {
        foreach (var f in new[] { "DATA_SUSPENSAO", "DATA_PAGAMENTO", "DATA_ULTIMO_ENVIO_COBRANCA", "REAJUSTE_PARTIR_DE", "CPF_ADMINISTRADOR", "CPF_RESPONSAVEL" })
            if (o.ContainsKey(f) && o[f] is null) o[f] = "";
    }

    static string Consultar(string r, string[] seg, string id, int nid, Func<string, string> Q, Func<string, int> QI, Func<string, bool> Tem, Recurso rec, ref int status)
    {
        var hoje = DateTime.Today;
        switch (r)
        {
            case "administradors":
            {
                var l = T("Administrador");
                if (Tem("_txusuario")) return Obj(l.FirstOrDefault(o => Igual(S(o, "TX_USUARIO_ADMINISTRADOR"), Q("_txusuario")) && I(o, "NR_SENHA_ADMINISTRADOR") == QI("_senha")));
                if (Tem("_int_codigo_administrador")) return Obj(Um("Administrador", "ID_USUARIO_ADMINISTRADOR", QI("_int_codigo_administrador")));
                if (Tem("_cpf")) return Obj(l.FirstOrDefault(o => Cpf(S(o, "CPF_ADMINISTRADOR")) == Cpf(Q("_cpf"))));
                if (Tem("_email")) return Obj(l.FirstOrDefault(o => Igual(S(o, "EMAIL_ADMINISTRADOR"), Q("_email"))));
                if (Tem("_nome")) return Obj(l.FirstOrDefault(o => Igual(S(o, "TX_USUARIO_ADMINISTRADOR"), Q("_nome"))));
                var agora = DateTime.Now;
                return new JsonObject
                {
                    ["DATA_ATUAL_HORA"] = agora.ToString("dd/MM/yyyy HH:mm:ss"),
                    ["DATA_PROXIMO_MES_HORA"] = agora.AddMonths(1).ToString("dd/MM/yyyy HH:mm:ss"),
                    ["DATA_ATUAL"] = agora.ToString("dd/MM/yyyy"),
                    ["DATA_PROXIMO_MES"] = agora.AddMonths(1).ToString("dd/MM/yyyy"),
                }.ToJsonString(Js);
            }
            case "tab_administrador_assinatura":
                return Vazio(Um("Assinatura", "ID_USUARIO_ADMINISTRADOR", QI("id_administrador")));
            case "administradorrelman":
                return Obj(T("RelMan").FirstOrDefault(o => I(o, "ID_USUARIO_ADMINISTRADOR") == QI("_id_administrador") && Dia(S(o, "DATA_EMISSAO"), Q("_data_emissao"))));
            case "condutor":
            {
                var l = T("Condutor");
                if (Igual(id, "desc")) return Obj(l.FirstOrDefault(o => Igual(S(o, "TX_CONDUTOR"), seg.ElementAtOrDefault(3))));
                if (Tem("id_usuario_administrador")) return Lista(l.Where(o => I(o, "ID_USUARIO_ADMINISTRADOR") == QI("id_usuario_administrador") && (nid == 0 || I(o, "ID_CONDUTOR") == nid)));
                if (id != null) return Lista(l.Where(o => I(o, "ID_CONDUTOR") == nid));
                if (Tem("_codigo_condutor")) return Obj(Um("Condutor", "ID_CONDUTOR", QI("_codigo_condutor")));
                var porEmail = l.Where(o => Igual(S(o, "EMAIL_CONDUTOR"), Q("desc")));
                if (Tem("_lista")) return Lista(porEmail.Where(o => I(o, "ID_MOTORISTA_ACESSO") == 0));
                return Obj(porEmail.FirstOrDefault());
            }
            case "contrato":
            {
                var l = T("Contrato");
                if (Tem("_data_inicio"))
                {
                    var meus = l.Where(c => AdmContrato(c) == QI("id_administrador")).ToList();
                    return Lista(new[]
                    {
                        new JsonObject { ["ATIVO"] = meus.Count(c => (S(c, "DATA_SUSPENSAO") ?? "") == ""), ["INATIVO"] = 0 },
                        new JsonObject { ["ATIVO"] = 0, ["INATIVO"] = meus.Count(c => (S(c, "DATA_SUSPENSAO") ?? "") != "" && Entre(S(c, "DATA_SUSPENSAO"), Q("_data_inicio"), Q("_data_fim"))) },
                    });
                }
                if (Tem("_id_contrato")) return Obj(Um("Contrato", "ID_CONTRATO", QI("_id_contrato")));
                var doAluno = l.Where(c => I(c, "ID_TRANSPORTADO") == QI("_id_aluno"));
                if (Tem("id_responsavel"))
                    return Vazio(doAluno.Where(c => I(c, "ID_RESPONSAVEL") == QI("id_responsavel"))
                        .OrderBy(c => (S(c, "DATA_SUSPENSAO") ?? "") == "" ? 1 : 0).ThenBy(c => I(c, "ID_CONTRATO")).LastOrDefault());
                return Lista(doAluno);
            }
            case "contrato_foto":
                return Vazio(Um("ContratoFoto", "ID_CONTRATO", QI("id_contrato")));
            case "contrato_parcela":
                if (Tem("id_contrato_parcela")) return Lista(T("Parcela").Where(p => I(p, "ID_CONTRATO") == QI("id_contrato_parcela")).OrderBy(p => I(p, "NUMERO_PARCELA")));
                return Parcelas(Q, QI, Tem, hoje);
            case "instituicao":
                if (Tem("blntodos")) return Lista(T("Instituicao").Where(o => I(o, "ID_USUARIO_ADMINISTRADOR") == nid));
                return Obj(Um("Instituicao", "ID_INSTITUICAO", nid));
            case "lancamento":
                return Lancamentos(id, nid, Q, QI, Tem, hoje);
            case "motoristaacesso":
            {
                var l = T("MotoristaAcesso");
                if (Tem("_idcondutor")) return Obj(Um("MotoristaAcesso", "ID_CONDUTOR", QI("_idcondutor")));
                return Obj(l.FirstOrDefault(o => Igual(S(o, "TX_MOTORISTA_ACESSO"), Q("_txusuario")) && (!Tem("_senha") || I(o, "NR_MOTORISTA_SENHA") == QI("_senha"))));
            }
            case "movimentorotacancelar":
                return Lista(T("Movimento").Where(m => I(m, "ID_ROTA_ABERTURA") == QI("idrotaabertura")).Select(m =>
                {
                    var t = Um("Transportado", "ID_TRANSPORTADO", I(m, "ID_TRANSPORTADO"));
                    var o = Copia(m, "ID_ROTA_MOVIMENTO", "ID_ROTA_ABERTURA", "ID_TIPO_MOVIMENTO", "ID_TRANSPORTADO", "DATA_HORA_MOVIMENTO");
                    o["ID_INSTITUICAO"] = I(t, "ID_INSTITUICAO");
                    o["TX_DESCRICAO"] = S(Um("Instituicao", "ID_INSTITUICAO", I(t, "ID_INSTITUICAO")), "TX_DESCRICAO") ?? "";
                    return o;
                }).OrderBy(o => S(o, "TX_DESCRICAO")).ThenBy(o => I(o, "ID_TRANSPORTADO")).ThenByDescending(o => I(o, "ID_ROTA_MOVIMENTO")));
            case "pagamento_controle":
                return Lista(T("Pagamento").Where(o => I(o, "ID_USUARIO_ADMINISTRADOR") == QI("_id_codigo_administrador")).OrderByDescending(o => I(o, "ID_NUMERO_CONTROLE_DEPOSITO")));
            case "parentesco": case "regiao": case "turno": case "statusausencia":
                return Lista(T(rec.Tabela).OrderBy(o => I(o, rec.Chave)));
            case "relatoriopresenca":
                return Presenca(Q, QI);
            case "responsavel":
            {
                var l = T("Responsavel");
                if (Igual(id, "desc")) return Obj(l.FirstOrDefault(o => Igual(S(o, "TX_RESPONSAVEL"), seg.ElementAtOrDefault(3))));
                if (id != null) return Lista(l.Where(o => nid == 0 ? I(o, "ID_USUARIO_ADMINISTRADOR") == QI("id_usuario_administrador") : I(o, "ID_RESPONSAVEL") == nid));
                if (Tem("email")) return Obj(l.FirstOrDefault(o => Igual(S(o, "E_MAIL_RESPONSAVEL"), Q("email"))));
                if (Tem("_cpf")) return Obj(l.FirstOrDefault(o => Cpf(S(o, "CPF_RESPONSAVEL")) == Cpf(Q("_cpf"))));
                return Obj(Um("Responsavel", "ID_RESPONSAVEL", QI("_id_responsavel")));
            }
            case "responsavelnometransportadonome":
                return Lista(from v in T("TransportadoResponsavel")
                             let p = Um("Responsavel", "ID_RESPONSAVEL", I(v, "ID_RESPONSAVEL"))
                             let t = Um("Transportado", "ID_TRANSPORTADO", I(v, "ID_TRANSPORTADO"))
                             where p != null && t != null && (id != null ? I(p, "ID_USUARIO_ADMINISTRADOR") == nid : I(p, "ID_RESPONSAVEL") == QI("idadm"))
                             select new JsonObject
                             {
                                 ["ID_RESPONSAVEL"] = I(p, "ID_RESPONSAVEL"), ["TX_RESPONSAVEL"] = S(p, "TX_RESPONSAVEL"),
                                 ["ID_TRANSPORTADO"] = I(t, "ID_TRANSPORTADO"), ["TX_TRANSPORTADO"] = S(t, "NOME_ALUNO"),
                                 ["TELEFONE_FIXO_RESPONSAVEL"] = S(p, "TELEFONE_FIXO_RESPONSAVEL"), ["TELEFONE_CELULAR_RESPONSAVEL"] = S(p, "TELEFONE_CELULAR_RESPONSAVEL"),
                             });
            case "restricaodataescolarotaquantidadealunoescolas":
            {
                var alunos = AlunosRota(QI("_id_rota")).Where(t => I(t, "ID_INSTITUICAO") == QI("_id_instituicao")).Select(t => I(t, "ID_TRANSPORTADO")).ToList();
                var aus = T("Retirado").Where(a => alunos.Contains(I(a, "ID_TRANSPORTADO")) && Dia(S(a, "DATA_SUSPENSAO"), Q("_data_abertura"))).ToList();
                return Lista(new[] { new JsonObject
                {
                    ["ID_IDENTIFICADOR"] = 1, ["NUMALUNOSINSTITUICAO"] = alunos.Count,
                    ["AUSENTEROTADIA"] = aus.Count(a => I(a, "ID_STATUS_AUSENCIA") == 1), ["AUSENTEIDA"] = aus.Count(a => I(a, "ID_STATUS_AUSENCIA") == 2), ["AUSENTERETORNO"] = aus.Count(a => I(a, "ID_STATUS_AUSENCIA") == 3),
                } });
            }
            case "rota":
            {
                var l = T("Rota");
                if (Igual(id, "transportadorotaespecial")) return RotaEspecial(seg.ElementAtOrDefault(3), Q, QI);
                if (id != null) return Obj(Um("Rota", "ID_ROTA", nid));
                if (Tem("desc")) return Obj(l.LastOrDefault(o => Igual(S(o, "TX_ROTA"), Q("desc")) && (!Tem("idusuarioadministrador") || I(o, "ID_USUARIO_ADMINISTRADOR") == QI("idusuarioadministrador"))));
                if (Tem("condutor")) return Lista(l.Where(o => I(o, "ID_CONDUTOR") == QI("condutor")));
                if (Tem("idusuarioadministrador")) return Lista(l.Where(o => I(o, "ID_USUARIO_ADMINISTRADOR") == QI("idusuarioadministrador")));
                return Lista(l);
            }
            case "rota_abertura":
            {
                var l = T("Abertura");
                if (Igual(id, "data"))
                {
                    var doDia = l.Where(o => Dia(S(o, "DATA_HORA_ABERTURA"), seg.ElementAtOrDefault(3)));
                    if (seg.Length > 5) return Obj(doDia.LastOrDefault(o => I(o, "ID_ROTA") == int.Parse(seg[5])));
                    return Lista(doDia);
                }
                if (Igual(id, "id_usuario_administrador"))
                    return Lista(l.Where(o => Dia(S(o, "DATA_HORA_ABERTURA"), Q("dataabertura")) && I(Um("Rota", "ID_ROTA", I(o, "ID_ROTA")), "ID_USUARIO_ADMINISTRADOR") == QI("idadministrador")));
                if (id != null) return Obj(Um("Abertura", "ID_ROTA_ABERTURA", nid));
                return Lista(l);
            }
            case "contanumeroregistros":
                return new JsonObject { ["QuantidadeRegistros"] = T("Abertura").Count(o => I(o, "ID_ROTA") == int.Parse(seg.ElementAtOrDefault(5) ?? "0") && Dia(S(o, "DATA_HORA_ABERTURA"), seg.ElementAtOrDefault(3))) }.ToJsonString(Js);
            case "rotagpsmotoristas":
                return Lista(T("Gps").Where(o => I(o, "ID_ROTA") == QI("_id") && I(o, "SEQ_INICIAL") >= QI("_seq_inicial") && I(o, "SEQ_FINAL") <= QI("_seq_final")).OrderBy(o => Dt(S(o, "DATA_HORA_MOVIMENTO"))).ThenBy(o => I(o, "ID_ROTA_GPS_MOTORISTA")));
            case "rotapolylinhas":
                return Lista(T("Polylinha").Where(o => I(o, "ID_ROTA") == QI("_id") && I(o, "SEQ_INICIAL") >= QI("_seq_inicial") && I(o, "SEQ_FINAL") <= QI("_seq_final")).OrderBy(o => I(o, "SEQUENCIA")));
            case "rotamonitor":
                return Obj(T("Monitor").LastOrDefault(o => I(o, "ID_ROTA_ABERTURA") == nid));
            case "rotamovimento":
            {
                var l = T("Movimento");
                if (Tem("idtransportado")) return Lista(l.Where(m => I(m, "ID_TRANSPORTADO") == QI("idtransportado") && Dia(S(m, "DATA_HORA_MOVIMENTO"), Q("datamovimento"))).OrderByDescending(m => I(m, "ID_ROTA_MOVIMENTO")));
                return Lista(MovimentosEscola(Q, QI, QI("_id_rota")).Where(m => QI("_tipo_movimento") == 0 || I(m, "ID_TIPO_MOVIMENTO") == QI("_tipo_movimento")));
            }
            case "rotamovimentoagrupatipomovimento":
                return Lista(MovimentosEscola(Q, QI, QI("int_id_rotaabertura")).GroupBy(m => I(m, "ID_TIPO_MOVIMENTO")).OrderBy(g => g.Key)
                    .Select(g => new JsonObject { ["ID_TIPO_MOVIMENTO"] = g.Key, ["TOTAL_TIPO_MOVIMENTO"] = g.Count(), ["ID_TIPO_REGISTRO"] = 0 }));
            case "rota_automatica_dados":
            {
                int dia = QI("_id_dia_semana");
                return Lista(T("Transportado").Where(t => I(t, "ID_TURNO") == QI("_id_turno") && I(t, "ID_REGIAO") == QI("_id_regiao") && I(t, "ID_USUARIO_ADMINISTRADOR") == QI("_id_usuario_adm")).Select(t =>
                {
                    var e = Um("Instituicao", "ID_INSTITUICAO", I(t, "ID_INSTITUICAO"));
                    var o = new JsonObject
                    {
                        ["ID_TRANSPORTADO"] = I(t, "ID_TRANSPORTADO").ToString(), ["NOME_ALUNO"] = S(t, "NOME_ALUNO"), ["ID_TURNO"] = I(t, "ID_TURNO"), ["ID_REGIAO"] = I(t, "ID_REGIAO"), ["ID_DIA_SEMANA"] = dia,
                        ["LATITUDE_ENDERECO_TRANSPORTE"] = S(t, "LATITUDE_ENDERECO_TRANSPORTE"), ["LONGITUDE_ENDERECO_TRANSPORTE"] = S(t, "LONGITUDE_ENDERECO_TRANSPORTE"),
                        ["ID_INSTITUICAO"] = I(t, "ID_INSTITUICAO"), ["TX_DESCRICAO"] = S(e, "TX_DESCRICAO") ?? "", ["LATITUDE_ENDERECO"] = S(e, "LATITUDE_ENDERECO"), ["LONGITUDE_ENDERECO"] = S(e, "LONGITUDE_ENDERECO"),
                    };
                    foreach (var m in Modos) o["IN_" + m] = dia >= 1 && dia <= 6 ? I(t, $"IN_{Dias[dia - 1]}_{m}") : 0;
                    return o;
                }).OrderBy(o => S(o, "TX_DESCRICAO")).ThenBy(o => S(o, "NOME_ALUNO")));
            }
            case "rubricas":
            {
                var l = T("Rubrica");
                if (id != null) return Obj(Um("Rubrica", "ID_RUBRICA", nid));
                var doAdm = l.Where(o => I(o, "ID_USUARIO_ADMINISTRADOR") == QI("_id_administrador"));
                if (Tem("_tx_descricao")) return Obj(doAdm.FirstOrDefault(o => Igual(S(o, "RUBRICA_DESCRICAO"), Q("_tx_descricao"))));
                return Lista(doAdm);
            }
            case "rota_sequencia_processada":
                return Lista(T("Sequencia").Where(o => I(o, "ID_ROTA_ABERTURA") == QI("_id_rota_abertura") && I(o, "ROTA_SEQUENCIA") == QI("_sequencia")));
            case "tempo_distancia_rota":
                return Lista(T("TempoDistancia").Where(o => I(o, "ID_ROTA") == nid).OrderBy(o => I(o, "SEQUENCIA")));
            case "token":
                return JsonSerializer.Serialize("velnoza." + QI("int_id_usuario") + "." + Guid.NewGuid().ToString("N"));
            case "transportadoes":
            {
                var l = T("Transportado");
                if (id != null) return Lista(l.Where(t => nid == 0 ? I(t, "ID_USUARIO_ADMINISTRADOR") == QI("_codigoadministrador") : I(t, "ID_TRANSPORTADO") == nid));
                if (Tem("id_usuario_responsavel"))
                {
                    var ids = T("TransportadoResponsavel").Where(v => I(v, "ID_RESPONSAVEL") == QI("id_usuario_responsavel")).Select(v => I(v, "ID_TRANSPORTADO")).ToList();
                    return Lista(l.Where(t => ids.Contains(I(t, "ID_TRANSPORTADO"))));
                }
                if (Tem("_idinstituicao")) return Lista(l.Where(t => I(t, "ID_INSTITUICAO") == QI("_idinstituicao")));
                return Obj(l.Where(t => Igual(S(t, "NOME_ALUNO"), Q("_nome"))).MaxBy(t => I(t, "ID_TRANSPORTADO")));
            }
            case "transportadodatasuspensao":
                return Lista(T("TransportadoRota").Where(s => I(s, "ID_TRANSPORTADO") > 0 && (id == null || I(s, "ID_ROTA") == nid)).OrderBy(s => I(s, "ID_ROTA")).ThenBy(s => I(s, "SEQUENCIA")).Select(s =>
                {
                    var t = Um("Transportado", "ID_TRANSPORTADO", I(s, "ID_TRANSPORTADO")) ?? new JsonObject();
                    var a = T("Retirado").LastOrDefault(x => I(x, "ID_TRANSPORTADO") == I(s, "ID_TRANSPORTADO") && Dt(S(x, "DATA_SUSPENSAO"))?.Date == hoje);
                    return new JsonObject
                    {
                        ["ID_TRANSPORTADO_DATA_SUSPENSAO"] = I(a, "ID_TRANSPORTADO_RETIRADO_ROTA"), ["ID_ROTA"] = I(s, "ID_ROTA"), ["ID_TURNO"] = I(t, "ID_TURNO"),
                        ["ID_TRANSPORTADO"] = I(s, "ID_TRANSPORTADO"), ["ID_INSTITUICAO"] = I(t, "ID_INSTITUICAO"), ["NOME_ALUNO"] = S(t, "NOME_ALUNO"),
                        ["DATA_SUSPENSAO"] = S(a, "DATA_SUSPENSAO") ?? "", ["ID_STATUS_AUSENCIA"] = I(a, "ID_STATUS_AUSENCIA"),
                        ["TX_STATUS"] = S(Um("StatusAusencia", "ID_STATUS_AUSENCIA", I(a, "ID_STATUS_AUSENCIA")), "TX_STATUS") ?? "",
                        ["LATITUDE_ENDERECO_TRANSPORTE"] = S(t, "LATITUDE_ENDERECO_TRANSPORTE"), ["LONGITUDE_ENDERECO_TRANSPORTE"] = S(t, "LONGITUDE_ENDERECO_TRANSPORTE"),
                        ["ID_ORDEM_EMBARQUE_INSTITUICAO"] = I(t, "ID_ORDEM_EMBARQUE_INSTITUICAO"), ["SEQUENCIA"] = I(s, "SEQUENCIA"),
                    };
                }));
            case "transportadoresponsavel":
            {
                var l = T("TransportadoResponsavel");
                JsonObject ComNome(JsonObject v) { var o = Copia(v); o["TX_TRANSPORTADO"] = S(Um("Transportado", "ID_TRANSPORTADO", I(v, "ID_TRANSPORTADO")), "NOME_ALUNO"); return o; }
                if (id == null) return Lista(l.Select(ComNome));
                if (!Tem("blnresponsavel")) return Lista(l.Where(v => I(v, "ID_TRANSPORTADO") == nid).Select(ComNome));
                if (!Igual(Q("blnresponsavel"), "true")) return Lista(l.Where(v => I(v, "ID_RESPONSAVEL") == nid).Select(ComNome));
                return Lista(T("Transportado").Where(t => I(t, "ID_USUARIO_ADMINISTRADOR") == nid).Select(t =>
                    ComNome(l.FirstOrDefault(v => I(v, "ID_TRANSPORTADO") == I(t, "ID_TRANSPORTADO")) ?? new JsonObject { ["ID_TRANSPORTADO_RESPONSAVEL"] = 0, ["ID_TRANSPORTADO"] = I(t, "ID_TRANSPORTADO"), ["ID_RESPONSAVEL"] = 0 })));
            }
            case "transportadoretiradorota":
            {
                IEnumerable<JsonObject> l = T("Retirado");
                if (Q("dataretirada") is string d && d != "") l = l.Where(a => Dia(S(a, "DATA_SUSPENSAO"), d));
                if (QI("idrota") > 0) { var ids = AlunosRota(QI("idrota")).Select(t => I(t, "ID_TRANSPORTADO")).ToList(); l = l.Where(a => ids.Contains(I(a, "ID_TRANSPORTADO"))); }
                if (QI("idtransportado") > 0) l = l.Where(a => I(a, "ID_TRANSPORTADO") == QI("idtransportado"));
                if (QI("idresponsavel") > 0) { var ids = T("TransportadoResponsavel").Where(v => I(v, "ID_RESPONSAVEL") == QI("idresponsavel")).Select(v => I(v, "ID_TRANSPORTADO")).ToList(); l = l.Where(a => ids.Contains(I(a, "ID_TRANSPORTADO"))); }
                if (QI("idcodigooperacao") > 0) l = l.Where(a => I(a, "ID_STATUS_AUSENCIA") == QI("idcodigooperacao"));
                if (QI("idadministrador") > 0) l = l.Where(a => I(Um("Transportado", "ID_TRANSPORTADO", I(a, "ID_TRANSPORTADO")), "ID_USUARIO_ADMINISTRADOR") == QI("idadministrador"));
                return Lista(l.Select(Ausencia));
            }
            case "retiradorotastatusausencia":
            {
                var ids = QI("_id_rota") > 0 ? AlunosRota(QI("_id_rota")).Select(t => I(t, "ID_TRANSPORTADO")).ToList() : null;
                return Lista(T("Retirado").Where(a => Dia(S(a, "DATA_SUSPENSAO"), Q("_data_movimento")) && I(Um("Transportado", "ID_TRANSPORTADO", I(a, "ID_TRANSPORTADO")), "ID_INSTITUICAO") == QI("_id_instituicao") && (ids == null || ids.Contains(I(a, "ID_TRANSPORTADO"))))
                    .GroupBy(a => I(a, "ID_STATUS_AUSENCIA")).OrderBy(g => g.Key).Select(g => new JsonObject { ["ID_STATUS_AUSENCIA"] = g.Key, ["TOTAL_STATUS_AUSENCIA"] = g.Count() }));
            }
            case "transportadorota":
            {
                var l = T("TransportadoRota");
                if (Tem("_idtransportado")) return Obj(l.FirstOrDefault(s => I(s, "ID_TRANSPORTADO") == QI("_idtransportado") && I(s, "ID_ROTA") == QI("_id_rota")));
                if (Tem("_id_instituicao")) return Lista(l.Where(s => I(s, "ID_ROTA") == QI("_id_rota") && I(s, "ID_TRANSPORTADO") > 0 && I(Um("Transportado", "ID_TRANSPORTADO", I(s, "ID_TRANSPORTADO")), "ID_INSTITUICAO") == QI("_id_instituicao")).OrderBy(s => I(s, "SEQUENCIA")));
                if (Tem("_id_rota")) return Lista(l.Where(s => I(s, "ID_ROTA") == QI("_id_rota")).OrderBy(s => I(s, "SEQUENCIA")));
                return Lista(l);
            }
            case "transportadoresponsavelsms":
                return Lista(from s in T("TransportadoRota").Where(s => I(s, "ID_TRANSPORTADO") > 0 && (id == null || I(s, "ID_ROTA") == nid)).OrderBy(s => I(s, "SEQUENCIA"))
                             let t = Um("Transportado", "ID_TRANSPORTADO", I(s, "ID_TRANSPORTADO"))
                             from v in T("TransportadoResponsavel").Where(v => I(v, "ID_TRANSPORTADO") == I(s, "ID_TRANSPORTADO"))
                             let p = Um("Responsavel", "ID_RESPONSAVEL", I(v, "ID_RESPONSAVEL"))
                             where t != null && p != null
                             select new JsonObject
                             {
                                 ["ID_TRANSPORTADO_RESPONSAVEL"] = I(v, "ID_TRANSPORTADO_RESPONSAVEL"), ["ID_TRANSPORTADO"] = I(t, "ID_TRANSPORTADO"), ["ID_RESPONSAVEL"] = I(p, "ID_RESPONSAVEL"),
                                 ["ID_ROTA"] = I(s, "ID_ROTA"), ["ID_TURNO"] = I(t, "ID_TURNO"), ["TELEFONE_CELULAR_RESPONSAVEL"] = S(p, "TELEFONE_CELULAR_RESPONSAVEL"), ["NOME_ALUNO"] = S(t, "NOME_ALUNO"),
                                 ["SEQUENCIA"] = I(s, "SEQUENCIA"), ["TOKEN"] = S(p, "TOKEN"), ["ID_USUARIO_ADMINISTRADOR"] = I(t, "ID_USUARIO_ADMINISTRADOR"), ["E_MAIL_RESPONSAVEL"] = S(p, "E_MAIL_RESPONSAVEL"),
                             });
            case "usuario":
            {
                var l = T("Usuario");
                if (Tem("_id_responsavel")) return Obj(Um("Usuario", "ID_RESPONSAVEL", QI("_id_responsavel")));
                return Obj(l.FirstOrDefault(o => Igual(S(o, "TX_USUARIO"), Q("_txusuario")) && (!Tem("_senha") || I(o, "NR_SENHA") == QI("_senha"))));
            }
            case "veiculo":
                return Lista(T("Veiculo").Where(o => nid == 0 ? I(o, "ID_USUARIO_ADMINISTRADOR") == QI("id_usuario_administrador") : I(o, "ID_VEICULO") == nid));
        }
        status = 404; return "null";
    }

    static JsonObject Ausencia(JsonObject a)
    {
        var o = Copia(a);
        o["NOME_ALUNO"] = S(Um("Transportado", "ID_TRANSPORTADO", I(a, "ID_TRANSPORTADO")), "NOME_ALUNO") ?? "";
        o["TX_STATUS"] = S(Um("StatusAusencia", "ID_STATUS_AUSENCIA", I(a, "ID_STATUS_AUSENCIA")), "TX_STATUS") ?? "";
        return o;
    }

    // Pupils (Transportado rows) with a stop on the route.
    static IEnumerable<JsonObject> AlunosRota(int rota) =>
        T("TransportadoRota").Where(s => I(s, "ID_ROTA") == rota && I(s, "ID_TRANSPORTADO") > 0).Select(s => Um("Transportado", "ID_TRANSPORTADO", I(s, "ID_TRANSPORTADO"))).Where(t => t != null);

    // Movements on a date of pupils of a school; opening 0 = any, school 0 = any.
    static IEnumerable<JsonObject> MovimentosEscola(Func<string, string> Q, Func<string, int> QI, int abertura) =>
        T("Movimento").Where(m => (abertura == 0 || I(m, "ID_ROTA_ABERTURA") == abertura) && Dia(S(m, "DATA_HORA_MOVIMENTO"), Q("_data_movimento"))
            && (QI("_id_instituicao") == 0 || I(Um("Transportado", "ID_TRANSPORTADO", I(m, "ID_TRANSPORTADO")), "ID_INSTITUICAO") == QI("_id_instituicao"))).OrderBy(m => I(m, "ID_ROTA_MOVIMENTO"));

    static string RotaEspecial(string tipo, Func<string, string> Q, Func<string, int> QI)
    {
        var l = T("TransportadoRota");
        if (Igual(tipo, "transportado")) return Lista(l.Where(s => I(s, "ID_TRANSPORTADO") == QI("codtransportado")).OrderBy(s => I(s, "SEQUENCIA")));
        bool alunos = Igual(Q("blntipo"), "true");
        return Lista(l.Where(s => I(s, "ID_ROTA") == QI("id") && (alunos ? I(s, "ID_TRANSPORTADO") > 0 : I(s, "ID_TRANSPORTADO") == 0 && I(s, "ID_INSTITUICAO") > 0)).OrderBy(s => I(s, "SEQUENCIA")).Select(s =>
        {
            var o = Copia(s);
            if (alunos)
            {
                var t = Um("Transportado", "ID_TRANSPORTADO", I(s, "ID_TRANSPORTADO"));
                foreach (var d in Dias) foreach (var m in Modos) o[$"IN_{d}_{m}"] = I(t, $"IN_{d}_{m}");
                o["LATITUDE_ENDERECO_TRANSPORTE"] = S(t, "LATITUDE_ENDERECO_TRANSPORTE");
                o["LONGITUDE_ENDERECO_TRANSPORTE"] = S(t, "LONGITUDE_ENDERECO_TRANSPORTE");
            }
            else
            {
                var e = Um("Instituicao", "ID_INSTITUICAO", I(s, "ID_INSTITUICAO"));
                o["LATITUDE_ENDERECO"] = S(e, "LATITUDE_ENDERECO");
                o["LONGITUDE_ENDERECO"] = S(e, "LONGITUDE_ENDERECO");
            }
            return o;
        }));
    }

    // The admin of a contract: through its pupil, else its guardian.
    static int AdmContrato(JsonObject c) =>
        Um("Transportado", "ID_TRANSPORTADO", I(c, "ID_TRANSPORTADO")) is JsonObject t ? I(t, "ID_USUARIO_ADMINISTRADOR") : I(Um("Responsavel", "ID_RESPONSAVEL", I(c, "ID_RESPONSAVEL")), "ID_USUARIO_ADMINISTRADOR");

    // Paid as the app reads it: a payment date (ParcelaDetalhe sets it, and clears it to cancel).
    static bool Paga(JsonObject p) => (S(p, "DATA_PAGAMENTO") ?? "") != "";

    static string Parcelas(Func<string, string> Q, Func<string, int> QI, Func<string, bool> Tem, DateTime hoje)
    {
        var doAdm = T("Parcela").Where(p => Um("Contrato", "ID_CONTRATO", I(p, "ID_CONTRATO")) is JsonObject c && AdmContrato(c) == QI("_id_administrador")).ToList();
        string Nome(JsonObject p) => S(Um("Transportado", "ID_TRANSPORTADO", I(p, "ID_TRANSPORTADO")), "NOME_ALUNO") ?? "";
        if (Tem("_data_inicio"))
        {
            bool vencer = Tem("bln_vencer");
            return Lista(doAdm.Where(p => vencer ? !Paga(p) && Entre(S(p, "DATA_VENCIMENTO"), Q("_data_inicio"), Q("_data_fim")) : Paga(p) && Entre(S(p, "DATA_PAGAMENTO"), Q("_data_inicio"), Q("_data_fim")))
                .Select(p => { var o = Copia(p, "ID_CONTRATO", "NUMERO_PARCELA", "VALOR_PARCELA", "VALOR_PAGO", "DATA_VENCIMENTO", "DATA_PAGAMENTO"); o["NOME_ALUNO"] = Nome(p); return o; })
                .OrderBy(o => S(o, "NOME_ALUNO")).ThenBy(o => I(o, "ID_CONTRATO")).ThenBy(o => I(o, "NUMERO_PARCELA")));
        }
        // overdue since _data_inicial, or (no date) still to fall due; only active contracts
        bool atraso = Tem("_data_inicial");
        return Lista(doAdm.Where(p => !Paga(p) && (S(Um("Contrato", "ID_CONTRATO", I(p, "ID_CONTRATO")), "DATA_SUSPENSAO") ?? "") == "" && Dt(S(p, "DATA_VENCIMENTO")) is DateTime v
                && (atraso ? v.Date < hoje && (Dt(Q("_data_inicial")) is not DateTime i || v.Date >= i.Date) : v.Date >= hoje))
            .Select(p =>
            {
                var r = Um("Responsavel", "ID_RESPONSAVEL", I(p, "ID_RESPONSAVEL")) ?? Um("Responsavel", "ID_RESPONSAVEL", I(Um("Contrato", "ID_CONTRATO", I(p, "ID_CONTRATO")), "ID_RESPONSAVEL"));
                return new JsonObject
                {
                    ["ID_CONTRATO"] = I(p, "ID_CONTRATO"), ["NOME_ALUNO"] = Nome(p), ["NUMERO_PARCELA"] = I(p, "NUMERO_PARCELA"), ["VALOR_PARCELA"] = D(p, "VALOR_PARCELA"),
                    ["DATA_VENCIMENTO"] = S(p, "DATA_VENCIMENTO"), ["DIAS_ATRASO"] = Math.Max(0, (hoje - Dt(S(p, "DATA_VENCIMENTO")).Value.Date).Days),
                    ["TOKEN"] = S(r, "TOKEN"), ["E_MAIL_RESPONSAVEL"] = S(r, "E_MAIL_RESPONSAVEL"), ["TX_RESPONSAVEL"] = S(r, "TX_RESPONSAVEL"), ["TELEFONE_CELULAR_RESPONSAVEL"] = S(r, "TELEFONE_CELULAR_RESPONSAVEL"),
                };
            }).OrderBy(o => S(o, "NOME_ALUNO")).ThenBy(o => I(o, "ID_CONTRATO")).ThenBy(o => Dt(S(o, "DATA_VENCIMENTO"))));
    }

    static string Lancamentos(string id, int nid, Func<string, string> Q, Func<string, int> QI, Func<string, bool> Tem, DateTime hoje)
    {
        int adm = QI("id_usuario_administrador"), veiculo = Tem("id_veiculo") ? QI("id_veiculo") : QI("_id_veiculo");
        JsonObject Rub(JsonObject l) => Um("Rubrica", "ID_RUBRICA", I(l, "ID_RUBRICA"));
        JsonObject Junta(JsonObject l)
        {
            var o = Copia(l); var r = Rub(l);
            o["RUBRICA_DESCRICAO"] = S(r, "RUBRICA_DESCRICAO"); o["RUBRICA_CREDITO_DEBITO"] = I(r, "RUBRICA_CREDITO_DEBITO");
            o["LANCAMENTO_TX_VEICULO"] = S(Um("Veiculo", "ID_VEICULO", I(l, "ID_VEICULO")), "TX_VEICULO");
            return o;
        }
        if (id != null) return Obj(Um("Lancamento", "ID_LANCAMENTO", nid) is JsonObject x ? Junta(x) : null);
        if (Tem("id_rubrica")) return Vazio(Um("Lancamento", "ID_RUBRICA", QI("id_rubrica")));
        var doAdm = T("Lancamento").Where(l => I(Rub(l), "ID_USUARIO_ADMINISTRADOR") == adm && (veiculo == 0 || I(l, "ID_VEICULO") == veiculo))
            .OrderBy(l => Dt(S(l, "LANCAMENTO_DATA"))).ThenBy(l => D(l, "LANCAMENTO_ODOMETRO")).ToList();
        if (Tem("bln_apuracao"))
            return Lista(doAdm.Select(l =>
            {
                var o = Copia(l, "ID_RUBRICA", "LANCAMENTO_DATA", "LANCAMENTO_ODOMETRO", "LANCAMENO_REPETIR_KM", "LANCAMENO_REPETIR_DIA");
                o["RUBRICA_DESCRICAO"] = S(Rub(l), "RUBRICA_DESCRICAO");
                o["META_KM"] = (long)(D(l, "LANCAMENTO_ODOMETRO") + D(l, "LANCAMENO_REPETIR_KM"));
                o["META_DATA"] = Dt(S(l, "LANCAMENTO_DATA"))?.AddDays(I(l, "LANCAMENO_REPETIR_DIA")).ToString("dd-MM-yyyy") ?? "";
                return o;
            }).Where(o => !Igual(Q("bln_apuracao"), "true") || I(o, "LANCAMENO_REPETIR_KM") > 0 || I(o, "LANCAMENO_REPETIR_DIA") > 0));
        if (!Tem("data_inicio")) return Lista(doAdm.Select(Junta));
        var noPeriodo = doAdm.Where(l => Entre(S(l, "LANCAMENTO_DATA"), Q("data_inicio"), Q("data_fim"))).ToList();
        if (Tem("_int_tipo_processo")) return Lista(noPeriodo.Where(l => I(Rub(l), "RUBRICA_LITRAGEM") == 1).Select(Junta));
        // monthly totals (Lancamento_Credito_Debito)
        var saida = new List<JsonObject>();
        var ini = Dt(Q("data_inicio")) ?? hoje; var fim = Dt(Q("data_fim")) ?? hoje;
        var parcelas = T("Parcela").Where(p => Um("Contrato", "ID_CONTRATO", I(p, "ID_CONTRATO")) is JsonObject c && AdmContrato(c) == adm).ToList();
        for (var mes = new DateTime(ini.Year, ini.Month, 1); mes <= fim; mes = mes.AddMonths(1))
        {
            bool NoMes(string s) => Dt(s) is DateTime d && d.Year == mes.Year && d.Month == mes.Month && d.Date >= ini.Date && d.Date <= fim.Date;
            JsonObject Linha(string desc, int tipo, double valor, double parcela) => new()
            {
                ["DESCRICAO"] = desc, ["TIPO"] = tipo, ["VALOR"] = valor, ["VALOR_PARCELA"] = parcela,
                ["MES"] = Br.DateTimeFormat.GetAbbreviatedMonthName(mes.Month).TrimEnd('.').ToUpperInvariant(), ["MES_NUMERO"] = mes.Month, ["ANO"] = mes.Year,
            };
            var doMes = noPeriodo.Where(l => NoMes(S(l, "LANCAMENTO_DATA"))).ToList();
            foreach (var g in doMes.Where(l => I(Rub(l), "RUBRICA_CREDITO_DEBITO") == 1).GroupBy(l => S(Rub(l), "RUBRICA_DESCRICAO")))
                saida.Add(Linha(g.Key, 1, g.Sum(l => D(l, "LANCAMENTO_VALOR")), 0));
            var creditos = doMes.Where(l => I(Rub(l), "RUBRICA_CREDITO_DEBITO") != 1).ToList();
            if (creditos.Count > 0) saida.Add(Linha("OUTROS CREDITOS", 0, creditos.Sum(l => D(l, "LANCAMENTO_VALOR")), 0));
            var pagas = parcelas.Where(p => Paga(p) && NoMes(S(p, "DATA_PAGAMENTO"))).ToList();
            if (pagas.Count > 0) saida.Add(Linha("RECEBIMENTO CONTRATO", 0, pagas.Sum(p => D(p, "VALOR_PAGO")), pagas.Sum(p => D(p, "VALOR_PARCELA"))));
            var abertas = parcelas.Where(p => !Paga(p) && NoMes(S(p, "DATA_VENCIMENTO"))).ToList();
            var devidas = abertas.Where(p => Dt(S(p, "DATA_VENCIMENTO")).Value.Date < hoje).ToList();
            if (devidas.Count > 0) saida.Add(Linha("DEBITOS CONTRATO", 0, 0, devidas.Sum(p => D(p, "VALOR_PARCELA"))));
            var futuras = abertas.Except(devidas).ToList();
            if (futuras.Count > 0) saida.Add(Linha("CREDITO CONTRATO", 0, 0, futuras.Sum(p => D(p, "VALOR_PARCELA"))));
        }
        return Lista(saida);
    }

    // Presence report: movements in the date range, school (0 = any) and admin, with the route's driver, vehicle and signature.
    static string Presenca(Func<string, string> Q, Func<string, int> QI)
    {
        var adm = Um("Administrador", "ID_USUARIO_ADMINISTRADOR", QI("_id_administrador"));
        var ass = Um("Assinatura", "ID_USUARIO_ADMINISTRADOR", QI("_id_administrador"));
        return Lista(from m in T("Movimento").OrderBy(m => Dt(S(m, "DATA_HORA_MOVIMENTO")))
                     let ab = Um("Abertura", "ID_ROTA_ABERTURA", I(m, "ID_ROTA_ABERTURA"))
                     let ro = Um("Rota", "ID_ROTA", I(ab, "ID_ROTA"))
                     let t = Um("Transportado", "ID_TRANSPORTADO", I(m, "ID_TRANSPORTADO"))
                     where t != null && ro != null && I(ro, "ID_USUARIO_ADMINISTRADOR") == QI("_id_administrador") && (QI("_id_escola") == 0 || I(t, "ID_INSTITUICAO") == QI("_id_escola"))
                           && Entre(S(m, "DATA_HORA_MOVIMENTO"), Q("_data_inicial"), Q("_data_final"))
                     let c = Um("Condutor", "ID_CONDUTOR", I(ro, "ID_CONDUTOR"))
                     let v = Um("Veiculo", "ID_VEICULO", I(ro, "ID_VEICULO"))
                     let data = Dt(S(m, "DATA_HORA_MOVIMENTO")).Value
                     select new JsonObject
                     {
                         ["ID_TIPO"] = I(m, "ID_TIPO_MOVIMENTO"), ["TIPO_REGISTRO"] = I(m, "ID_TIPO_MOVIMENTO") is 1 or 3 ? "EMBARQUE" : "DESEMBARQUE",
                         ["DATA_MOVIMENTO"] = S(m, "DATA_HORA_MOVIMENTO"), ["ID_TRANSPORTADO"] = I(t, "ID_TRANSPORTADO"), ["NOME_ALUNO"] = S(t, "NOME_ALUNO"),
                         ["TIPO_MOVIMENTO"] = I(m, "ID_TIPO_MOVIMENTO").ToString(), ["ID_INSTITUICAO"] = I(t, "ID_INSTITUICAO"),
                         ["ESCOLA"] = S(Um("Instituicao", "ID_INSTITUICAO", I(t, "ID_INSTITUICAO")), "TX_DESCRICAO"), ["DIA_SEMANA"] = Br.DateTimeFormat.GetDayName(data.DayOfWeek).ToUpperInvariant(),
                         ["TX_CONDUTOR"] = S(c, "TX_CONDUTOR"), ["TX_HABILITACAO_CONDUTOR"] = S(c, "TX_HABILITACAO_CONDUTOR"), ["TX_VEICULO"] = S(v, "TX_VEICULO"), ["TX_PLACA_VEICULO"] = S(v, "TX_PLACA_VEICULO"),
                         ["NOME_ADMINISTRADOR"] = S(adm, "NOME_ADMINISTRADOR"), ["ENDERECO"] = S(ass, "ENDERECO"), ["CPF_ADMINISTRADOR"] = S(adm, "CPF_ADMINISTRADOR"),
                         ["IDENTIDADE"] = S(ass, "IDENTIDADE"), ["REGISTRO_PREFEITURA"] = I(ass, "REGISTRO_PREFEITURA").ToString(), ["ASSINATURA"] = S(ass, "ASSINATURA"),
                     });
    }
}
