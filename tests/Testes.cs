using SincImendes;
using SincImendes.DAL;
using SincImendes.DTO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

// Each test starts from the sample of src/schema.sql and runs against the iMendes stand-in started by tests/run.sh.
public class Testes
{
    /// <summary>
    /// This is the folder two levels above the test output folder, where src and stubs are
    /// expected.
    /// </summary>
    static readonly string Raiz = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../..");
    static readonly string Dados = Path.Combine(Raiz, "stubs/imendes.json");
    readonly FUNC_DAL func;
    readonly string conexao;

    public Testes()
    {
        Program.telap = new TelaPrincipal();
        // The connection string sits in a non-public field, so a throwaway FUNC_DAL is created
        // just to read it by reflection before the schema is reloaded.
        conexao = (string)typeof(FUNC_DAL).GetField("Dal_conexao", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(new FUNC_DAL());
        Sql(File.ReadAllText(Path.Combine(Raiz, "src/schema.sql")));
        func = new FUNC_DAL();
    }

    void Sql(string comando)
    {
        DB_Util db = new DB_Util();
        db.DB_Util_MYSQL(conexao);
        db.Comando_SQL = comando;
        db.ExecuteMySqlData();
        db.DisposeMysql();
    }

    List<T> Ler<T>(string comando)
    {
        DB_Util db = new DB_Util();
        db.DB_Util_MYSQL(conexao);
        db.Comando_SQL = comando;
        List<T> lista = db.DataReaderMapToList<T>(db.RetornarMySqlDataReader());
        db.DisposeMysql();
        return lista;
    }

    /// <summary>
    /// Rows are ordered by codprod, so list positions in the assertions follow the sample product
    /// order.
    /// </summary>
    List<TSIMENDES_DTO> Produtos() { return Ler<TSIMENDES_DTO>("SELECT * FROM TSLIMENDES ORDER BY codprod"); }

    /// <summary>
    /// The cast assumes every log item is a string.
    /// </summary>
    List<string> Log() { return Program.telap.lstLog.Items.Cast<string>().ToList(); }

    // runs acao while the stand-in's data file has de replaced by para
    void ComDados(string de, string para, Action acao)
    {
        string original = File.ReadAllText(Dados);
        // Every occurrence is replaced; if the text is not found, the file stays as it was and the
        // test runs against the unchanged data.
        File.WriteAllText(Dados, original.Replace(de, para));
        try { acao(); }
        finally { File.WriteAllText(Dados, original); }
    }

    [Fact]
    public void Inicio_carrega_empresa_e_banco_inacessivel_registra_erro()
    {
        Assert.Single(new FUNC_DAL().cadastros);
        Assert.Equal("Imendes - Mercado Exemplo Ltda", Program.telap.Text);
        // The password is replaced to force a failed connection, which must leave the database
        // error as the last log line.
        Assert.False(new CONFIG_DAL(Regex.Replace(conexao, "password=[^;]*", "password=errada")).Conexao_Aberta());
        Assert.EndsWith("Erro ao conectar banco de dados", Log().Last());
    }

    [Fact]
    public void Status_usa_a_senha_salva_nas_configuracoes()
    {
        Assert.Equal("CNPJ 11222333000181 - Mercado Exemplo Ltda: cliente ativo", func.status());
        Sql("INSERT INTO tsc008a VALUES (2, 'Filial', '99888777000166', '3', '4711302', '', 'LR', '1', 'filial', 'errada')");
        Assert.Equal("Login ou senha inválidos", new FUNC_DAL().status());
        func.cadastros[0].IMDPASS = "errada";
        // The expected 1 is the number of configuration rows updated.
        Assert.Equal(1, func.atualiza_config(func.cadastros[0]));
        Assert.Equal("Login ou senha inválidos", func.status());
        Sql("UPDATE tsc008a SET IMDPASS = ''");
        TelaPrincipal tela = new TelaPrincipal();
        // Show raises Load, which creates the form's FUNC_DAL that Salvar needs; the click itself
        // is only checked for not throwing.
        tela.Show();
        tela.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Salvar").PerformClick();
        tela.Close();
    }

    [Fact]
    public void Busca_grava_grupos_e_regras_e_reprocessar_volta_tudo()
    {
        // The third product gets a code the data file does not list, yet the test still expects it
        // to be returned, with ncm 10063021.
        Sql("UPDATE TSLIMENDES SET codigo = 'ARROZ-1' WHERE codprod = 3");
        Assert.Equal(3, func.impostos_produtos_imendes());
        List<TSIMENDES_DTO> produtos = Produtos();
        // In these assertions, 1 means a group was returned, 2 means the product was not returned
        // (msg NAO RETORNADO), and 0 means waiting to be sent.
        Assert.Equal(new[] { 1, 1, 1, 2 }, produtos.Select(p => p.status));
        Assert.Equal(new[] { "22021000", "19053100", "10063021", null }, produtos.Select(p => p.ncm));
        Assert.Equal("NAO RETORNADO", produtos[3].msg);
        List<TSIMENDES_UF_DTO> regras = Ler<TSIMENDES_UF_DTO>("SELECT * FROM TSLIMENDES_UF ORDER BY codprod");
        Assert.Equal(new[] { "60", "00", "20" }, regras.Select(r => r.cst));
        Assert.All(regras, r => Assert.Equal("SP", r.uf));
        Assert.Equal(61.11m, regras[2].reducaobcicms);
        Assert.Equal(4, func.reset_status());
        Assert.All(Produtos(), p => Assert.Equal(0, p.status));
    }

    [Fact]
    public void Busca_com_login_recusado_registra_recusa_e_nao_grava()
    {
        Sql("UPDATE tsc008a SET IMDPASS = 'errada'");
        Assert.Equal(0, func.impostos_produtos_imendes());
        Assert.EndsWith("Buscando Impostos - Login ou senha inválidos", Log().Last());
        Assert.Contains(Ler<TSIMENDES_DTO>("SELECT msg FROM TSLIMENDES_LOG"), l => l.msg == "Buscando Impostos - Login ou senha inválidos");
        Assert.All(Produtos(), p => { Assert.Equal(0, p.status); Assert.Null(p.msg); });
    }

    [Fact]
    public void Alteracao_no_imendes_marca_e_busca_os_novos_impostos()
    {
        func.impostos_produtos_imendes();
        ComDados("\"aliqIPI\": 4", "\"aliqIPI\": 6.5", () =>
        {
            func.alterados_imendes();
            Assert.Equal(new[] { 9, 1, 1, 2 }, Produtos().Select(p => p.status));
            Assert.Equal(1, func.impostos_alterados_imendes());
            Assert.Equal(6.5m, Produtos()[0].aliqipi);
            Assert.Equal(1, Produtos()[0].status);
        });
    }

    [Fact]
    public void Devolvido_pelo_imendes_e_listado_removido_e_buscado_de_novo()
    {
        func.impostos_produtos_imendes();
        ComDados("{ \"codigo\": \"7891000053508\"", "{ \"codigo\": \"7899999000017\", \"descricao\": \"TEMPERO CASEIRO 300G\" }, { \"codigo\": \"7891000053508\"", () =>
        {
            func.historico_imendes();
            Assert.Contains(Log(), l => l.EndsWith("Remove Devolvidos - 1 produto(s) removido(s) dos devolvidos"));
            Assert.Equal("7899999000017", Assert.Single(func.lista_devolvidos()).codigo);
            Assert.Empty(func.historico_imendes().produto);
            Assert.Equal(1, func.impostos_produtos_imendes());
            Assert.Equal("19053100", Produtos()[3].ncm);
            Assert.Empty(func.lista_devolvidos());
        });
    }

    [Fact]
    public void Simulador_e_comparacao_confirmada_atualizam_os_produtos()
    {
        IWebProxy proxy = WebRequest.DefaultWebProxy;
        WebRequest.DefaultWebProxy = new SemRede();
        try { func.simulador(); } finally { WebRequest.DefaultWebProxy = proxy; }
        Assert.Contains(" - Simulador - ", Log().Last());
        func.simulador();
        Assert.Equal(new[] { 1, 1, 2, 2 }, Produtos().Select(p => p.status));
        List<COMPARACAO_DTO> lista = null;
        // A WinForms Timer ticks only while a message loop runs. This test therefore relies on
        // comparacao pumping messages while LisComp is open, so that the timer can take its list
        // and confirm it before comparacao returns.
        Timer timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            LisComp lisComp = Application.OpenForms.OfType<LisComp>().FirstOrDefault();
            if (lisComp == null) { return; }
            timer.Stop();
            lista = lisComp.lista;
            lisComp.btnAtualizar.PerformClick();
        };
        timer.Start();
        func.comparacao();
        // Only product 1 differs; once it is confirmed, tslc003 holds CST 60 and nothing is left
        // to compare.
        Assert.Equal(1, Assert.Single(lista).codprod);
        Assert.Equal("60", Ler<COMPARACAO_DTO>("SELECT CSTCSOSN FROM tslc003 WHERE codprod = 1")[0].CSTCSOSN);
        Assert.Empty(new TSLIMENDES_DAL(conexao).comparacao_imd());
    }

    [Fact]
    public void Pesquisa_por_descricao_e_texto_vazio_recusado()
    {
        Assert.Equal("7891000100103", Assert.Single(func.DESCPRO("cola 2")).codigo);
        Assert.Null(func.DESCPRO(""));
        Assert.EndsWith("Descrição não informada", Log().Last());
    }
}

// a proxy that nothing listens on: every request to iMendes fails with no response
class SemRede : IWebProxy
{
    public ICredentials Credentials { get; set; }
    public Uri GetProxy(Uri destino) { return new Uri("http://localhost:1/"); }
    public bool IsBypassed(Uri destino) { return false; }
}
