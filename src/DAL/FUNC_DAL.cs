/*
 * Builds a database connection string from application settings, loads the company configuration
 * rows once, and then runs each tax-service operation once per configuration row. For each
 * operation it serializes a request object to JSON with DB_Util, sends it through IMENDES_DAL with
 * that row's service user and password, and writes the results back through TSLIMENDES_DAL.
 * Progress and errors go both to DB_Util.gravalog and, in most methods, to a database log table
 * through tabela_log. The list loaded in the constructor sets how many times each loop runs.
 * historico_imendes can trigger remove, and comparacao can trigger atualiza_tslc003.
 */
using SincImendes.DTO;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;

namespace SincImendes.DAL
{
    /// <summary>
    /// Each public method creates its own DAL helpers on every call. Only lista_devolvidos,
    /// atualiza_tslc003, atualiza_config, reset_status, comparacao, tabela_log and tela_log let
    /// exceptions reach the caller; the other methods catch them and log them.
    /// </summary>
    public class FUNC_DAL
    {
        /// <summary>
        /// Replaced with a new instance at the start of most operations and again inside catch
        /// blocks, so no method depends on an instance left behind by another method.
        /// </summary>
        private DB_Util DB_Util;

        /// <summary>
        /// Built once in the constructor and passed to every CONFIG_DAL and TSLIMENDES_DAL.
        /// IMENDES_DAL is created without it.
        /// </summary>
        private string Dal_conexao;

        /// <summary>
        /// Only its Count drives the per-company loops. Each iteration reads select_config again
        /// and takes element i.
        /// </summary>
        public List<CONFIG_DTO> cadastros;

        public FUNC_DAL()
        {
            DB_Util util = new DB_Util();
            StringBuilder conexao = new StringBuilder();
            string servidor = ConfigurationManager.AppSettings["server"];
            // The user and password settings are stored Base64-encoded and decoded here, while
            // server, database and port are used exactly as stored.
            string usuario = util.DecodeBase64(ConfigurationManager.AppSettings["user"]);
            string senha = util.DecodeBase64(ConfigurationManager.AppSettings["pass"]);
            string banco = ConfigurationManager.AppSettings["db"];
            string porta = ConfigurationManager.AppSettings["port"];
            conexao.AppendFormat("server={0}; user id={1}; password={2}; pooling=false; convert zero datetime=True; database={3}; port={4}", servidor, usuario, senha, banco, porta);
            Dal_conexao = conexao.ToString();
            CONFIG_DAL configDal = new CONFIG_DAL(Dal_conexao);
            // When the connection test fails, cadastros is an empty list, so every per-company
            // loop runs zero times and each method returns its initial value.
            if (configDal.Conexao_Aberta())
            {
                cadastros = configDal.select_config();

                if (cadastros.Count() > 0)
                {
                    // Program.telap must already exist before this class is constructed, because
                    // the window caption is set from the first company's name.
                    Program.telap.Text = "Imendes - " + cadastros[0].EMPNOM;
                }
            }
            else
            {
                cadastros = new List<CONFIG_DTO>();
            }
        }

        /// <summary>
        /// Status 0 selects products for a first query; any other value (impostos_alterados_imendes
        /// passes 9) asks listprod_req for changed products and switches the log wording. The
        /// method returns the total number of groups from OK responses. For example, two batches
        /// answering 3 and 5 groups return 8. Any exception returns 0, even if some batches had
        /// already been counted.
        /// </summary>
        public int impostos_produtos_imendes(int status = 0)
        {
            int grupos = 0;

            DB_Util = new DB_Util();
            List<IMPOSTOS_DTO_RET> retornos = new List<IMPOSTOS_DTO_RET>();
            List<IMPOSTOS_DTO_ENV.Produto> produtos = new List<IMPOSTOS_DTO_ENV.Produto>();
            // One request object is reused throughout: its header is rebuilt for each company and
            // its product list is replaced for each batch.
            IMPOSTOS_DTO_ENV envio = new IMPOSTOS_DTO_ENV();
            try
            {
                for (int i = 0; i < cadastros.Count(); i++)
                {
                    DB_Util = new DB_Util();
                    if (status == 0)
                    {
                        DB_Util.gravalog("Buscando Impostos - Selecionando produtos");
                    }
                    else
                    {
                        DB_Util.gravalog("Buscando Impostos Alterados - Selecionando produtos");
                    }

                    CONFIG_DTO config = new CONFIG_DAL(Dal_conexao).select_config()[i];
                    envio.cabecalho = new IMPOSTOS_DTO_ENV.Cabecalho();
                    envio.cabecalho.cnpj = config.EMPCNPJ.ToString();
                    envio.cabecalho.cnae = config.CNAE;
                    // int.Parse throws on a non-numeric CRT or contribuinte value. The catch block
                    // then logs the error, atu_impostos is skipped, and the method returns 0.
                    envio.cabecalho.crt = int.Parse(config.CRT);
                    envio.cabecalho.regimeEspecial = config.regexpimd;
                    envio.cabecalho.regimeTrib = config.regtribimd;
                    envio.cabecalho.contribuinte = int.Parse(config.contriimd);
                    // Only the SP state is requested.
                    envio.uf = new List<string> { "SP" };
                    produtos = new TSLIMENDES_DAL(Dal_conexao).listprod_req(status);
                    if (status == 0)
                    {
                        DB_Util.gravalog("Buscando Impostos - Produtos Selecionados: " + produtos.Count().ToString() + " - Requisitando");
                        tabela_log("Buscando Impostos - Produtos Selecionados: " + produtos.Count().ToString() + " - Requisitando");
                    }
                    else
                    {
                        DB_Util.gravalog("Buscando Impostos Alterados - Produtos Selecionados: " + produtos.Count().ToString() + " - Requisitando");
                        tabela_log("Buscando Impostos Alterados - Produtos Selecionados: " + produtos.Count().ToString() + " - Requisitando");
                    }

                    // The batch size comes from the limite setting, and each resulting part
                    // becomes one request. A missing or non-numeric setting ends up in the catch
                    // block.
                    List<List<IMPOSTOS_DTO_ENV.Produto>> partes = DB_Util.SplitList(produtos, int.Parse(ConfigurationManager.AppSettings["limite"])).ToList();
                    for (int j = 0; j < partes.Count; j++)
                    {
                        envio.produto = partes[j];
                        IMPOSTOS_DTO_RET retorno = new IMENDES_DAL().IMP_PROD(config.IMDUSER.ToString(), config.IMDPASS, DB_Util.ConverteObjectParaJSon(envio));

                        // Responses whose message is not OK are logged but still added to
                        // retornos, so atu_impostos receives them as well. Only OK responses add
                        // to grupos.
                        if (retorno.cabecalho.mensagem != "OK")
                        {
                            if (status == 0)
                            {
                                DB_Util.gravalog("Buscando Impostos - " + retorno.cabecalho.mensagem);
                                tabela_log("Buscando Impostos - " + retorno.cabecalho.mensagem);
                            }
                            else
                            {
                                DB_Util.gravalog("Buscando Impostos Alterados - " + retorno.cabecalho.mensagem);
                                tabela_log("Buscando Impostos Alterados - " + retorno.cabecalho.mensagem);
                            }
                        }
                        else
                        {
                            grupos += retorno.grupo.Count();
                        }

                        retornos.Add(retorno);
                    }
                }

                // Runs once, after every company and batch has been processed, and only if nothing
                // threw.
                new TSLIMENDES_DAL(Dal_conexao).atu_impostos(retornos, produtos);
            }
            catch (Exception ex)
            {
                DB_Util = new DB_Util();
                if (status == 0)
                {
                    DB_Util.gravalog("!Buscando Impostos - " + ex.Message);
                    tabela_log("!Buscando Impostos - " + ex.Message);
                }
                else
                {
                    DB_Util.gravalog("!Buscando Impostos Alterados - " + ex.Message);
                    tabela_log("!Buscando Impostos Alterados - " + ex.Message);
                }

                grupos = 0;
            }

            return grupos;
        }

        /// <summary>
        /// Returns the history from the last company processed. When atuliza_historico reports more
        /// than zero affected rows, remove is called, and remove itself loops over all companies
        /// again.
        /// </summary>
        public HistRetorno_DTO historico_imendes()
        {
            HistRetorno_DTO result = new HistRetorno_DTO();
            HistEnvio_DTO envio = new HistEnvio_DTO();
            IMENDES_DAL imendesDal = new IMENDES_DAL();
            try
            {
                for (int i = 0; i < cadastros.Count(); i++)
                {
                    CONFIG_DTO config = new CONFIG_DAL(Dal_conexao).select_config()[i];
                    envio.dados = config.EMPCNPJ.ToString();
                    DB_Util = new DB_Util();
                    result = imendesDal.Consulta_Operacoes(config.IMDUSER.ToString(), config.IMDPASS, envio.nomeServico, DB_Util.ConverteObjectParaJSon(envio));
                    TSLIMENDES_DAL tslimendesDal = new TSLIMENDES_DAL(Dal_conexao);
                    // The pending/returned count is logged before the history is written to the
                    // database.
                    DB_Util.gravalog("Histórico - Pendentes Devolvidos:" + result.resumo.produtosPendentes_Devolvidos.ToString());
                    if (tslimendesDal.atuliza_historico(result) > 0)
                    {
                        remove();
                    }
                }
            }
            catch (Exception ex)
            {
                DB_Util = new DB_Util();
                DB_Util.gravalog("!CONSULTA HISTORICO - " + ex.Message);
                tabela_log("!CONSULTA HISTORICO - " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Gathers tax-change responses for every company into one list. That list is not cleared
        /// between companies, so each atuliza_alt call receives the responses of all companies
        /// processed so far.
        /// </summary>
        public List<AltRetorno_DTO> alterados_imendes()
        {
            List<AltRetorno_DTO> retornos = new List<AltRetorno_DTO>();
            AltRetorno_DTO retorno = new AltRetorno_DTO();
            AltEnvio_DTO envio = new AltEnvio_DTO();
            DB_Util = new DB_Util();
            DB_Util.gravalog("Verificando alterações de Impostos");
            IMENDES_DAL imendesDal = new IMENDES_DAL();
            try
            {

                for (int i = 0; i < cadastros.Count(); i++)
                {
                    int alteracoes = 0;
                    CONFIG_DTO config = new CONFIG_DAL(Dal_conexao).select_config()[i];
                    envio.CNPJ = config.EMPCNPJ.ToString();
                    envio.UF = "SP";
                    // When LIMITE is not "0", requests repeat for as long as a reply returns
                    // exactly LIMITE products, treating a full page as a sign that more remain.
                    // For example, with LIMITE "500" and replies of 500, 500 and 120, three
                    // requests are made.
                    if (envio.LIMITE != "0")
                    {
                        do
                        {
                            retorno = imendesDal.Consulta_Operacoes(config.IMDUSER.ToString(), config.IMDPASS, envio.nomeServico, DB_Util.ConverteObjectParaJSon(envio));
                            retornos.Add(retorno);
                            if (retorno.cabecalho.mensagem != "OK")
                            {
                                DB_Util.gravalog(retorno.cabecalho.mensagem);
                            }
                        }
                        while (retorno.cabecalho.produtosRetornados == int.Parse(envio.LIMITE));

                    }
                    else
                    {

                        retorno = imendesDal.Consulta_Operacoes(config.IMDUSER.ToString(), config.IMDPASS, envio.nomeServico, DB_Util.ConverteObjectParaJSon(envio));
                        retornos.Add(retorno);
                        if (retorno.cabecalho.mensagem != "OK")
                        {
                            DB_Util.gravalog(retorno.cabecalho.mensagem);
                            tabela_log("Alterações disponiveis  - " + retorno.cabecalho.mensagem);
                        }
                        else
                        {
                            // Only the single-request branch adds to alteracoes, so the paged
                            // branch logs the count as it stood before the loop.
                            alteracoes += retorno.cabecalho.produtosRetornados;
                        }
                    }

                    DB_Util.gravalog("Alterações disponiveis - " + alteracoes.ToString());
                    alteracoes = 0;
                    new TSLIMENDES_DAL(Dal_conexao).atuliza_alt(retornos);
                }
            }
            catch (Exception ex)
            {
                DB_Util = new DB_Util();
                DB_Util.gravalog("!Alterados - " + ex.Message);
                tabela_log("!Alterados - " + ex.Message);
            }

            return retornos;
        }

        /// <summary>
        /// Reuses the product-tax flow with status 9, which selects changed products and labels the
        /// logs accordingly.
        /// </summary>
        public int impostos_alterados_imendes()
        {
            return impostos_produtos_imendes(9);
        }

        /// <summary>
        /// Sends the products listed by listprod_remov in chunks of 100 for each company. It
        /// returns the ret part of the last response received.
        /// </summary>
        public STATUS_DTO remove()
        {
            RETORNO retorno = new RETORNO();
            RDEVENV_DTO envio = new RDEVENV_DTO();
            IMENDES_DAL imendesDal = new IMENDES_DAL();
            try
            {
                for (int i = 0; i < cadastros.Count(); i++)
                {
                    CONFIG_DTO config = new CONFIG_DAL(Dal_conexao).select_config()[i];
                    envio.dados = new DadosDev_DTO();
                    envio.dados.cnpj = config.EMPCNPJ.ToString();
                    List<RDEV_Produto> lstprod = new TSLIMENDES_DAL(Dal_conexao).listprod_remov();
                    DB_Util = new DB_Util();
                    DB_Util.gravalog("Removendo Devolvidos");
                    List<List<RDEV_Produto>> partes = DB_Util.SplitList(lstprod, 100).ToList();
                    for (int j = 0; j < partes.Count; j++)
                    {
                        envio.dados.produtos = partes[j];
                        RDEVENV_JSON_DTO envioJson = new RDEVENV_JSON_DTO();
                        // The product data is serialized to a JSON string first and then placed
                        // inside envioJson, which is serialized again, so the payload carries
                        // dados as JSON text nested inside JSON.
                        envioJson.dados = DB_Util.ConverteObjectParaJSon(envio.dados);
                        retorno = imendesDal.Consulta_Operacoes(config.IMDUSER.ToString(), config.IMDPASS, envio.nomeServico, DB_Util.ConverteObjectParaJSon(envioJson));
                        DB_Util.gravalog("Remove Devolvidos - " + retorno.ret.mensagem);
                    }
                }
            }
            catch (Exception ex)
            {
                DB_Util = new DB_Util();
                DB_Util.gravalog("!Remove Devolvidos - " + ex.Message);
                tabela_log("!Remove Devolvidos - " + ex.Message);
            }

            return retorno.ret;
        }
        /// <summary>
        /// Passes straight through to the table query, with no logging or exception handling.
        /// </summary>
        public List<Devolvidos_DTO> lista_devolvidos()
        {
            return new TSLIMENDES_DAL(Dal_conexao).listprod_devolvidos();
        }

        /// <summary>
        /// The gravalog entry is written before the update, and any exception from the update
        /// reaches the caller.
        /// </summary>
        public void atualiza_tslc003()
        {
            DB_Util = new DB_Util();
            DB_Util.gravalog("Atualizando impostos validados");
            new TSLIMENDES_DAL(Dal_conexao).atualiza_tslc003();
        }

        /// <summary>
        /// Returns the message for the last company queried, or an empty string when there are no
        /// companies. If the reply has no ret, its ExceptionMessage is returned instead; an
        /// exception's message is returned as the result rather than logged.
        /// </summary>
        public string status()
        {
            IMENDES_DAL imendesDal = new IMENDES_DAL();
            string result = "";
            try
            {

                for (int i = 0; i < cadastros.Count(); i++)
                {
                    CONFIG_DTO config = new CONFIG_DAL(Dal_conexao).select_config()[i];
                    RETORNO retorno = imendesDal.Status_Cliente(config.IMDUSER.ToString(), config.IMDPASS, config.EMPCNPJ);
                    if (retorno.ret != null)
                    {
                        result = retorno.ret.mensagem;
                    }
                    else
                    {
                        result = retorno.ExceptionMessage;
                    }
                }
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }

            return result;
        }
        /// <summary>
        /// Queries product descriptions for each company and returns the list from the last reply.
        /// It returns an empty list when there are no companies. If a later company throws, the
        /// list already taken from an earlier company is still returned.
        /// </summary>
        public List<Produto_Desc> DESCPRO(string descricao)
        {

            List<Produto_Desc> produtos = new List<Produto_Desc>();

            DescRetorno_DTO retorno = new DescRetorno_DTO();
            DescEnvio_DTO envio = new DescEnvio_DTO();
            DB_Util = new DB_Util();
            DB_Util.gravalog("Consultando Descrição de Produto");
            IMENDES_DAL imendesDal = new IMENDES_DAL();
            try
            {

                for (int i = 0; i < cadastros.Count(); i++)
                {
                    CONFIG_DTO config = new CONFIG_DAL(Dal_conexao).select_config()[i];
                    envio.CNPJ = config.EMPCNPJ.ToString();
                    envio.DESCRICAO = descricao;
                    retorno = imendesDal.Consulta_Operacoes(config.IMDUSER.ToString(), config.IMDPASS, envio.nomeServico, DB_Util.ConverteObjectParaJSon(envio));
                    produtos = retorno.produto;
                    DB_Util.gravalog(retorno.cabecalho.mensagem);
                }
            }
            catch (Exception ex)
            {
                DB_Util = new DB_Util();
                DB_Util.gravalog("!Descrição - " + ex.Message);
            }

            return produtos;
        }
        /// <summary>
        /// Delegates to CONFIG_DAL and returns its integer result unchanged.
        /// </summary>
        public int atualiza_config(CONFIG_DTO conf)
        {
            return new CONFIG_DAL(Dal_conexao).atu_config(conf);
        }
        /// <summary>
        /// Delegates to CONFIG_DAL and returns its integer result unchanged.
        /// </summary>
        public int reset_status()
        {
            return new CONFIG_DAL(Dal_conexao).reset_status();
        }
        /// <summary>
        /// A single TSLIMENDES_DAL is shared by all companies. An exception stops the remaining
        /// companies and is logged only through gravalog, not to the log table.
        /// </summary>
        public void simulador()
        {
            TSLIMENDES_DAL tslimendesDal = new TSLIMENDES_DAL(Dal_conexao);

            try
            {


                for (int i = 0; i < cadastros.Count(); i++)
                {
                    CONFIG_DTO config = new CONFIG_DAL(Dal_conexao).select_config()[i];
                    tslimendesDal.simulador(config);
                }
            }
            catch (Exception ex)
            {
                DB_Util = new DB_Util();
                DB_Util.gravalog("!Simulador - " + ex.Message);
            }
        }

        /// <summary>
        /// Shows the comparison list in a modal dialog. The dialog's atualiza flag is read only
        /// after it closes, and only when it is true is the dialog disposed and the validated taxes
        /// written through atualiza_tslc003.
        /// </summary>
        public void comparacao()
        {
            List<COMPARACAO_DTO> comparacoes = new TSLIMENDES_DAL(Dal_conexao).comparacao_imd();
            LisComp lisComp = new LisComp();
            lisComp.lista = comparacoes;
            lisComp.ShowDialog();
            if (lisComp.atualiza)
            {
                lisComp.Dispose();
                atualiza_tslc003();
            }
        }
        /// <summary>
        /// Writes the message to the database log table through a new TSLIMENDES_DAL on each call.
        /// The catch blocks above call it alongside gravalog.
        /// </summary>
        public void tabela_log(string log)
        {
            new TSLIMENDES_DAL(Dal_conexao).table_log(log);
        }

        /// <summary>
        /// Writes only through gravalog and never to the database log table.
        /// </summary>
        public void tela_log(string log)
        {
            DB_Util = new DB_Util();
            DB_Util.gravalog(log);
        }
    }
}
