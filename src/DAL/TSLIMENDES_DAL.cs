/*
 * Reads and updates the tables that track each product's tax data from the remote tax service.
 * TSLIMENDES has one row per product code with a STATUS and msg, TSLIMENDES_UF holds that
 * product's per-state rules, and tslc003 is the product table. Every method builds its SQL in the
 * shared consulta builder and runs it through Lista or Executa, which close the connection after
 * each statement. STATUS becomes 1 with 'OK' when data arrives, 2 when a sent code came back
 * without data, 9 when flagged as altered, and 0 with 'DEVOLVIDO'.
 */
using MySql.Data.MySqlClient;
using SincImendes.DTO;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SincImendes.DAL
{
    public class TSLIMENDES_DAL
    {
        /// <summary>
        /// Joins each product to its TSLIMENDES row and to its 'SP' TSLIMENDES_UF rows. Because
        /// these are inner joins, products lacking either row are left out of both the copy-back
        /// update and the comparison.
        /// </summary>
        private const string Juncao = "tslc003 C INNER JOIN TSLIMENDES T ON T.codprod = C.codprod INNER JOIN TSLIMENDES_UF U ON U.codprod = T.codprod AND U.uf = 'SP'";
        private DB_Util DB_Util;
        private MySqlDataReader Reader;
        private readonly StringBuilder consulta = new StringBuilder();

        public TSLIMENDES_DAL(string conexao)
        {
            DB_Util = new DB_Util();
            DB_Util.DB_Util_MYSQL(conexao);
        }

        /// <summary>
        /// Returns the products whose TSLIMENDES row has the given STATUS, together with the
        /// product description. The columns map onto Produto properties by name.
        /// </summary>
        public List<IMPOSTOS_DTO_ENV.Produto> listprod_req(int status)
        {
            consulta.Clear();
            consulta.AppendFormat("SELECT T.codigo,T.tipoCodigo,T.codIMendes,T.refeicao,C.descricao FROM TSLIMENDES T INNER JOIN tslc003 C ON C.codprod = T.codprod WHERE T.STATUS = {0}", status);
            List<IMPOSTOS_DTO_ENV.Produto> produtos = Lista<IMPOSTOS_DTO_ENV.Produto>();
            foreach (IMPOSTOS_DTO_ENV.Produto produto in produtos)
            {
                TSIMENDES_DTO linha = new TSIMENDES_DTO { codigo = produto.codigo, tipoCodigo = produto.tipoCodigo, refeicao = produto.refeicao };
                produto.tipoCodigo = linha.tipoCodigo;
                produto.refeicao = linha.refeicao;
            }
            return produtos;
        }

        /// <summary>
        /// For each returned group, finds the local rows whose codigo is among the group's
        /// products. It rewrites each row with the group's NCM, CEST, PIS/COFINS and IPI data,
        /// status 1 and msg 'OK', then replaces that product's state rules. Returns whose grupo is
        /// null are skipped.
        /// </summary>
        public void atu_impostos(List<IMPOSTOS_DTO_RET> rets, List<IMPOSTOS_DTO_ENV.Produto> enviados)
        {
            foreach (IMPOSTOS_DTO_RET.Grupo grupo in rets.Where(r => r.grupo != null).SelectMany(r => r.grupo))
            {
                consulta.Clear();
                consulta.AppendFormat("SELECT * FROM TSLIMENDES WHERE codigo IN ({0})", Codigos(grupo.produto));
                // Lista loads all rows and closes the connection before the loop starts, so
                // clearing consulta and calling Executa inside the loop does not disturb the
                // iteration.
                foreach (TSIMENDES_DTO linha in Lista<TSIMENDES_DTO>())
                {
                    linha.status = 1;
                    linha.codigogp = grupo.codigo;
                    linha.ncm = grupo.ncm;
                    linha.cest = grupo.cest;
                    linha.lista = grupo.lista;
                    linha.tipo = grupo.tipo;
                    linha.codANP = grupo.codanp;
                    linha.cstEntPis = grupo.piscofins.cstEnt;
                    linha.cstSaiPis = grupo.piscofins.cstSai;
                    linha.aliqPis = grupo.piscofins.aliqPIS;
                    linha.aliqCofins = grupo.piscofins.aliqCOFINS;
                    linha.nri = grupo.piscofins.nri;
                    linha.cstEntIpi = grupo.ipi.cstEnt;
                    linha.cstSaiIpi = grupo.ipi.cstSai;
                    linha.aliqipi = grupo.ipi.aliqIPI;
                    linha.codenq = grupo.ipi.codenq;
                    linha.ex = grupo.ipi.ex;
                    linha.dt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    linha.msg = "OK";
                    consulta.Clear();
                    // Sends one batch per row: REPLACE rewrites the whole row from the DTO, DELETE
                    // drops its old state rules, and the INSERTs appended below add the new ones.
                    // For example, a group with three rules sends five statements in one Executa.
                    consulta.AppendFormat("REPLACE INTO TSLIMENDES SET {0}; DELETE FROM TSLIMENDES_UF WHERE codprod = {1}", Campos(linha), linha.codprod);
                    for (int i = 0; i < grupo.regra.Count; i++)
                    {
                        IMPOSTOS_DTO_RET.Regra regra = grupo.regra[i];
                        // Seq numbers the rules from 1 in the order received. The two reduction
                        // bases and icmsdeson arrive as text and pass through Valor, so
                        // unparseable text is stored as 0.
                        TSIMENDES_UF_DTO uf = new TSIMENDES_UF_DTO
                        {
                            seq = i + 1, codprod = linha.codprod, codregra = regra.codigo, uf = regra.uf, pICMSPDV = regra.pICMSPDV, simbPDV = regra.simbPDV,
                            cst = regra.cst, csosn = regra.csosn, aliqicms = regra.aliqicms, reducaobcicms = Valor(regra.reducaobcicms), reducaobcicmsst = Valor(regra.reducaobcicmsst),
                            aliqicmsst = regra.aliqicmsst, iva = regra.iva, fcp = regra.fcp, pDifer = regra.pDifer, antecipado = regra.antecipado, icmsdeson = Valor(regra.icmsdeson),
                            cfopCompra = regra.cfopCompra, cfopVenda = regra.cfopVenda, cest = regra.cest, desonerado = regra.desonerado, codBenef = regra.codBenef, excecao = regra.excecao
                        };
                        consulta.AppendFormat("; INSERT INTO TSLIMENDES_UF SET {0}", Campos(uf));
                    }
                    Executa();
                }
            }
            // Runs only when every return carried groups, which includes an empty rets list. Sent
            // codes still at STATUS 0 or 9, meaning no group above set them to 1, become 2 with
            // 'NAO RETORNADO'.
            if (rets.All(r => r.grupo != null))
            {
                consulta.Clear();
                consulta.AppendFormat("UPDATE TSLIMENDES SET STATUS = 2, msg = 'NAO RETORNADO', dt = NOW() WHERE STATUS IN (0, 9) AND codigo IN ({0})", Codigos(enviados.Select(p => p.codigo)));
                Executa();
            }
        }

        public void atuliza_alt(List<AltRetorno_DTO> alterados)
        {
            consulta.Clear();
            // Flags every code in the altered-products responses with STATUS 9. Responses without
            // a product list add nothing, and if no codes remain, Codigos yields IN (NULL), which
            // matches no row.
            consulta.AppendFormat("UPDATE TSLIMENDES SET STATUS = 9 WHERE codigo IN ({0})", Codigos(alterados.Where(a => a.produto != null).SelectMany(a => a.produto).Select(p => p.codigo)));
            Executa();
        }

        public int atuliza_historico(HistRetorno_DTO hist)
        {
            consulta.Clear();
            // Resets the listed codes to STATUS 0 with 'DEVOLVIDO' and returns the affected row
            // count.
            consulta.AppendFormat("UPDATE TSLIMENDES SET STATUS = 0, msg = 'DEVOLVIDO', dt = NOW() WHERE codigo IN ({0})", Codigos(hist.produto.Select(p => p.codigo)));
            return Executa();
        }

        public List<RDEV_Produto> listprod_remov()
        {
            consulta.Clear();
            consulta.Append("SELECT codigo FROM TSLIMENDES WHERE msg = 'DEVOLVIDO'");
            return Lista<RDEV_Produto>();
        }

        public List<Devolvidos_DTO> listprod_devolvidos()
        {
            // Failures are logged to the file and returned as an empty list.
            try
            {
                consulta.Clear();
                consulta.Append("SELECT T.codprod,T.codigo,C.descricao,T.dt,T.msg FROM TSLIMENDES T INNER JOIN tslc003 C ON C.codprod = T.codprod WHERE T.msg = 'DEVOLVIDO'");
                return Lista<Devolvidos_DTO>();
            }
            catch (Exception ex)
            {
                DB_Util.gravalog("!Devolvidos - " + ex.Message);
                return new List<Devolvidos_DTO>();
            }
        }

        public void atualiza_tslc003()
        {
            try
            {
                consulta.Clear();
                // Copies the stored tax values into the product table for every product that has a
                // TSLIMENDES row and an 'SP' rule. Errors are only logged.
                consulta.Append("UPDATE " + Juncao + " SET C.ncm = T.ncm, C.cest = T.cest, C.CSTCSOSN = U.cst, C.pICMS = U.aliqicms, C.pRedBCICMS = U.reducaobcicms, C.pMVAST = U.iva, C.pIPI = T.aliqipi,");
                consulta.Append(" C.CSTPISCOFINSEntrada = T.cstEntPis, C.CSTPISCOFINSSaida = T.cstSaiPis, C.naturezaReceitaIsentaPISCOFINS = T.nri");
                Executa();
            }
            catch (Exception ex)
            {
                DB_Util.gravalog("!Atualizando impostos validados - " + ex.Message);
            }
        }

        public void simulador(CONFIG_DTO config)
        {
            consulta.Clear();
            // Aliasing codigo as ean and codprod as codigoInterno lets those columns fill the
            // like-named properties of the product DTO.
            consulta.Append("SELECT *, codigo ean, codprod codigoInterno FROM tslc003");
            // int.Parse throws if config.CRT is not numeric, before anything is sent.
            SIMULADOR_DTO simulador = new SIMULADOR_DTO { cabecalho = new Cabecalho_S_DTO { cnpj = config.EMPCNPJ, uf = "SP", crt = int.Parse(config.CRT) }, produto = Lista<Produto_S_DTO>() };
            IMPOSTOS_DTO_RET ret = new IMENDES_DAL().IMP_PROD(config.IMDUSER, config.IMDPASS, DB_Util.ConverteObjectParaJSon(simulador));
            // A non-'OK' header is logged, but the response is still applied.
            if (ret.cabecalho.mensagem != "OK") { DB_Util.gravalog("Simulador - " + ret.cabecalho.mensagem); }
            // The ean values form the list of sent codes. When the response has groups, products
            // it omits that were at STATUS 0 or 9 end up at 2.
            atu_impostos(new List<IMPOSTOS_DTO_RET> { ret }, simulador.produto.Select(p => new IMPOSTOS_DTO_ENV.Produto { codigo = p.ean }).ToList());
        }

        public List<COMPARACAO_DTO> comparacao_imd()
        {
            try
            {
                consulta.Clear();
                consulta.Append("SELECT C.codprod, C.descricao, C.ncm, T.ncm ncm_imd, C.cest, T.cest cest_imd, C.CSTCSOSN, U.cst cst_imd, C.pICMS, U.aliqicms aliqicms_imd, C.pRedBCICMS, U.reducaobcicms reducaobcicms_imd,");
                consulta.Append(" C.pMVAST, U.iva iva_imd, C.pIPI, T.aliqipi aliqipi_imd, C.CSTPISCOFINSEntrada, T.cstEntPis cstEntPis_imd, C.CSTPISCOFINSSaida, T.cstSaiPis cstSaiPis_imd,");
                // The <=> operator is null-safe equality, so two NULLs count as equal and NULL
                // against a value counts as a difference. A row is returned when any of the ten
                // pairs differs. Aliases such as ncm_imd match COMPARACAO_DTO property names.
                consulta.Append(" C.naturezaReceitaIsentaPISCOFINS, T.nri nri_imd FROM " + Juncao + " WHERE NOT (C.ncm <=> T.ncm AND C.cest <=> T.cest AND C.CSTCSOSN <=> U.cst AND C.pICMS <=> U.aliqicms");
                consulta.Append(" AND C.pRedBCICMS <=> U.reducaobcicms AND C.pMVAST <=> U.iva AND C.pIPI <=> T.aliqipi AND C.CSTPISCOFINSEntrada <=> T.cstEntPis AND C.CSTPISCOFINSSaida <=> T.cstSaiPis");
                consulta.Append(" AND C.naturezaReceitaIsentaPISCOFINS <=> T.nri)");
                return Lista<COMPARACAO_DTO>();
            }
            catch (Exception ex)
            {
                DB_Util.gravalog("!Comparação - " + ex.Message);
                return new List<COMPARACAO_DTO>();
            }
        }

        public void table_log(string texto)
        {
            try
            {
                consulta.Clear();
                // EscapeString keeps quotes in the text from ending the SQL literal. A failure
                // here is written only to the log file.
                consulta.AppendFormat("INSERT INTO TSLIMENDES_LOG (dt, msg) VALUES (NOW(), '{0}')", MySqlHelper.EscapeString(texto));
                Executa();
            }
            catch (Exception ex)
            {
                DB_Util.gravalog("!Log - " + ex.Message);
            }
        }

        private List<T> Lista<T>()
        {
            DB_Util.Comando_SQL = consulta.ToString();
            Reader = DB_Util.RetornarMySqlDataReader();
            List<T> lista = DB_Util.DataReaderMapToList<T>(Reader);
            DB_Util.DisposeMysql();
            return lista;
        }
        private int Executa()
        {
            DB_Util.Comando_SQL = consulta.ToString();
            int retorno = DB_Util.ExecuteMySqlData();
            DB_Util.DisposeMysql();
            return retorno;
        }
        private static string Campos(object dto)
        {
            // Builds a SET list from every public property. A null becomes NULL, and any other
            // value becomes an escaped, quoted string in invariant culture: aliqPis 1.65 gives
            // aliqPis = '1.65'. Property names must match column names.
            return string.Join(", ", dto.GetType().GetProperties().Select(p => p.Name + " = " + (p.GetValue(dto) == null ? "NULL" : "'" + MySqlHelper.EscapeString(Convert.ToString(p.GetValue(dto), CultureInfo.InvariantCulture)) + "'")));
        }
        private static string Codigos(IEnumerable<string> codigos)
        {
            // Quotes and escapes each code, so 789 and 123 give '789','123'. An empty sequence
            // yields NULL, so the IN clause stays valid and matches nothing.
            return string.Join(",", codigos.Select(c => "'" + MySqlHelper.EscapeString(c) + "'").DefaultIfEmpty("NULL"));
        }
        private static decimal Valor(string texto)
        {
            decimal valor;
            // When parsing fails, TryParse leaves 0, so null or unparseable text stores 0, while
            // "12.5" gives 12.5.
            decimal.TryParse(texto, NumberStyles.Any, CultureInfo.InvariantCulture, out valor);
            return valor;
        }
    }
}
