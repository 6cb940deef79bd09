/*
 * Describes a returned result as nested classes: a Cabecalho header holding the query's
 * identifiers, counts and message, and a list of Grupo entries. Each Grupo carries PIS/COFINS and
 * IPI data, a list of per-state Regra entries and a produto list of plain strings.
 */
using System.Collections.Generic;

namespace SincImendes.DTO
{
    public class IMPOSTOS_DTO_RET
    {
        public Cabecalho cabecalho { get; set; }
        public List<Grupo> grupo { get; set; }
        /// <summary>
        /// Values such as dthr, aces_primeiro and aces_expirar are kept as raw strings and are not
        /// parsed here.
        /// </summary>
        public class Cabecalho
        {
            public string cnpj { get; set; }
            public int crt { get; set; }
            public string cnae { get; set; }
            public int codFaixa { get; set; }
            public int amb { get; set; }
            public string dthr { get; set; }
            public int prodEnv { get; set; }
            public int prodRet { get; set; }
            public string transacao { get; set; }
            public string mensagem { get; set; }
            public string aces_primeiro { get; set; }
            public string aces_expirar { get; set; }
        }
        public class Piscofins
        {
            public string cstEnt { get; set; }
            public string cstSai { get; set; }
            public decimal aliqPIS { get; set; }
            public decimal aliqCOFINS { get; set; }
            public string nri { get; set; }
        }
        public class Ipi
        {
            public string cstEnt { get; set; }
            public string cstSai { get; set; }
            public decimal aliqIPI { get; set; }
            public string codenq { get; set; }
            public string ex { get; set; }
        }
        /// <summary>
        /// Regra keeps reducaobcicms, reducaobcicmsst and icmsdeson as strings, while
        /// TSIMENDES_UF_DTO declares the same names as decimals, so copying a rule across needs a
        /// numeric conversion that can fail on non-numeric text.
        /// </summary>
        public class Regra
        {
            public int codigo { get; set; }
            public string uf { get; set; }
            public decimal pICMSPDV { get; set; }
            public string simbPDV { get; set; }
            public string cst { get; set; }
            public string csosn { get; set; }
            public string cest { get; set; }
            public decimal aliqicms { get; set; }
            public string reducaobcicms { get; set; }
            public string reducaobcicmsst { get; set; }
            public decimal aliqicmsst { get; set; }
            public decimal iva { get; set; }
            public decimal fcp { get; set; }
            public string codBenef { get; set; }
            public decimal pDifer { get; set; }
            public string antecipado { get; set; }
            public int cfopCompra { get; set; }
            public int cfopVenda { get; set; }
            public string desonerado { get; set; }
            public string icmsdeson { get; set; }
            public string excecao { get; set; }

        }
        /// <summary>
        /// Grupo has its own cest besides each Regra's cest; TSIMENDES_DTO has matching ncm, lista
        /// and tipo fields, codANP for codanp, and flat fields for the Piscofins and Ipi values.
        /// </summary>
        public class Grupo
        {   public string codigo { get; set; }
            public string ncm { get; set; }
            public string cest { get; set; }
            public string lista { get; set; }
            public string tipo { get; set; }
            public string codanp { get; set; }
            public Piscofins piscofins { get; set; }
            public Ipi ipi { get; set; }
            public List<Regra> regra { get; set; }
            public List<string> produto { get; set; }
        }
    }
}
