// Stand-in for the iMendes tax service, which can't be reached here: a small HTTP server that answers
// SincImendes from its data file (imendes.json, read afresh for each request) and from what each client sent it.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace ImendesStub
{
    class Program
    {
        class Recusa : Exception { public int codigo; public Recusa(int codigo, string mensagem) : base(mensagem) { this.codigo = codigo; } }
        class Enviado { public JToken produto; public string resposta; }

        // per client CNPJ: product code -> the product as sent, and the group answered for it (null while pending)
        static Dictionary<string, Dictionary<string, Enviado>> enviados = new Dictionary<string, Dictionary<string, Enviado>>();
        static JObject dados;

        static void Main()
        {
            HttpListener servidor = new HttpListener();
            servidor.Prefixes.Add("http://localhost:" + ConfigurationManager.AppSettings["porta"] + "/");
            servidor.Start();
            while (true)
            {
                HttpListenerContext ctx = servidor.GetContext();
                JObject resposta;
                try { resposta = Atende(ctx.Request); }
                catch (Exception ex)
                {
                    ctx.Response.StatusCode = ex is Recusa ? ((Recusa)ex).codigo : 500;
                    resposta = new JObject { ["cabecalho"] = new JObject { ["mensagem"] = ex.Message }, ["ExceptionMessage"] = ex.Message };
                }
                byte[] corpo = Encoding.UTF8.GetBytes(resposta.ToString());
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(corpo, 0, corpo.Length);
                ctx.Response.Close();
            }
        }

        static JObject Atende(HttpListenerRequest req)
        {
            dados = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["dados"])));
            JToken cliente = dados["clientes"].FirstOrDefault(c => (string)c["login"] == req.Headers["login"] && (string)c["senha"] == req.Headers["senha"]);
            if (cliente == null) { throw new Recusa(401, "Login ou senha inválidos"); }
            string cnpj = (string)cliente["cnpj"];
            if (!enviados.ContainsKey(cnpj)) { enviados[cnpj] = new Dictionary<string, Enviado>(); }
            Dictionary<string, Enviado> memoria = enviados[cnpj];
            if (req.Url.Segments[1] == "status/")
            {
                string pedido = req.Url.Segments[2];
                return Mensagem("ret", pedido == cnpj ? "CNPJ " + cnpj + " - " + cliente["nome"] + ": cliente ativo" : "CNPJ " + pedido + " não pertence a este cliente");
            }
            JObject corpo = JObject.Parse(new StreamReader(req.InputStream).ReadToEnd());
            if (req.Url.Segments[1] == "impostos") { return Impostos(corpo, memoria); }
            string[] campos = ((string)corpo["dados"]).Split('|');
            switch ((string)corpo["nomeServico"])
            {
                case "HISTRESUMO":
                    JObject hist = Mensagem("resumo", null);
                    hist["resumo"]["produtosPendentes_Devolvidos"] = memoria.Count(m => m.Value.resposta == null);
                    hist["produto"] = Codigos(memoria.Where(m => m.Value.resposta == null && Grupo(m.Value.produto) != null).Select(m => m.Key));
                    return hist;
                case "ALTERADOS":
                    int limite = int.Parse(campos[2]);
                    List<string> alterados = new List<string>();
                    foreach (KeyValuePair<string, Enviado> m in memoria.Where(m => m.Value.resposta != null))
                    {
                        string atual = Grupo(m.Value.produto)?.ToString();
                        if (atual == null || atual == m.Value.resposta || (limite > 0 && alterados.Count == limite)) { continue; }
                        alterados.Add(m.Key);
                        m.Value.resposta = atual;
                    }
                    JObject alt = Mensagem("cabecalho", "OK");
                    alt["cabecalho"]["produtosRetornados"] = alterados.Count;
                    alt["produto"] = Codigos(alterados);
                    return alt;
                case "DESCPRODUTOS":
                    if (campos[1].Trim() == "") { throw new Recusa(400, "Descrição não informada"); }
                    JObject desc = Mensagem("cabecalho", "OK");
                    desc["produto"] = new JArray(dados["grupos"].SelectMany(g => g["produtos"].Where(p => ((string)p["descricao"]).IndexOf(campos[1], StringComparison.OrdinalIgnoreCase) >= 0)
                        .Select(p => new JObject { ["codigo"] = p["codigo"], ["descricao"] = p["descricao"], ["ncm"] = g["ncm"], ["cest"] = g["cest"] })));
                    return desc;
                case "REMDEVOLVIDOS":
                    int removidos = JObject.Parse(campos[0])["produtos"].Count(p => memoria.Remove((string)p["codigo"]));
                    return Mensagem("ret", removidos + " produto(s) removido(s) dos devolvidos");
                default:
                    throw new Recusa(400, "Serviço não encontrado: " + corpo["nomeServico"]);
            }
        }

        static JObject Impostos(JObject corpo, Dictionary<string, Enviado> memoria)
        {
            JToken uf = corpo["uf"] ?? corpo["cabecalho"]["uf"];
            List<string> ufs = uf.Type == JTokenType.Array ? uf.Values<string>().ToList() : new List<string> { (string)uf };
            JArray grupos = new JArray();
            foreach (JToken produto in corpo["produto"])
            {
                string codigo = (string)(produto["codigo"] ?? produto["ean"]);
                JObject grupo = Grupo(produto);
                memoria[codigo] = new Enviado { produto = produto, resposta = grupo?.ToString() };
                if (grupo == null) { continue; }
                JObject saida = (JObject)grupos.FirstOrDefault(g => (string)g["codigo"] == (string)grupo["codigo"]);
                if (saida == null)
                {
                    saida = grupo;
                    saida["regra"] = new JArray(grupo["regra"].Where(r => ufs.Contains((string)r["uf"])));
                    saida["produto"] = new JArray();
                    grupos.Add(saida);
                }
                ((JArray)saida["produto"]).Add(codigo);
            }
            JObject resposta = Mensagem("cabecalho", "OK");
            resposta["cabecalho"]["prodEnv"] = corpo["produto"].Count();
            resposta["cabecalho"]["prodRet"] = grupos.Sum(g => g["produto"].Count());
            resposta["grupo"] = grupos;
            return resposta;
        }

        // the group of the data file that holds the product: by code, or by description for an internal code (tipoCodigo 1)
        static JObject Grupo(JToken produto)
        {
            string codigo = (string)(produto["codigo"] ?? produto["ean"]);
            JToken grupo = dados["grupos"].FirstOrDefault(g => g["produtos"].Any(p => (string)p["codigo"] == codigo
                || (int?)produto["tipoCodigo"] == 1 && string.Equals((string)p["descricao"], (string)produto["descricao"], StringComparison.OrdinalIgnoreCase)));
            if (grupo == null) { return null; }
            JObject copia = (JObject)grupo.DeepClone();
            copia.Remove("produtos");
            return copia;
        }

        static JObject Mensagem(string campo, string mensagem) { return new JObject { [campo] = new JObject { ["mensagem"] = mensagem } }; }
        static JArray Codigos(IEnumerable<string> codigos) { return new JArray(codigos.Select(c => new JObject { ["codigo"] = c })); }
    }
}
