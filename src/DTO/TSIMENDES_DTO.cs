/*
 * Holds one product's stored tax data in TSIMENDES_DTO, with its per-state ICMS rules as separate
 * TSIMENDES_UF_DTO rows that carry the same codprod. Two properties return computed fallbacks
 * instead of their plain stored defaults.
 */
namespace SincImendes.DTO
{
    public class TSIMENDES_DTO
    {
        private string _refeicao;
        private int _tipoCodigo;

        public int codprod { get; set; }
        public int status { get; set; }
        public string codigo { get; set; }
        public int codIMendes { get; set; }
        /// <summary>
        /// Returns "N" whenever the stored value is null or empty.
        /// </summary>
        public string refeicao{ get{ if (string.IsNullOrEmpty(_refeicao)){ return "N"; } return _refeicao; } set { _refeicao = value; } }
        /// <summary>
        /// While the stored value is 0, derives it from codigo: 1 if codigo does not parse as a
        /// long or parses below 1000000, otherwise 0. For example "12345" and null give 1 and
        /// "7891234567890" gives 0; explicitly setting 0 counts as unset and is recomputed.
        /// </summary>
        public int tipoCodigo { get{ if (_tipoCodigo == 0) { int _saida = 0; if (!long.TryParse(codigo, out long _numero) || _numero < 1000000) { _saida = 1; } return _saida; } return _tipoCodigo; } set { _tipoCodigo = value; } }
        public string codigogp { get; set; }
        public string ncm { get; set; }
        public string cest { get; set; }
        public string lista { get; set; }
        public string tipo { get; set; }
        public string codANP { get; set; }
        public string cstEntPis { get; set; }
        public string cstSaiPis { get; set; }
        public decimal aliqPis { get; set; }
        public decimal aliqCofins { get; set; }
        public string nri { get; set; }
        public string cstEntIpi { get; set; }
        public string cstSaiIpi { get; set; }
        public decimal aliqipi { get; set; }
        public string codenq { get; set; }
        public string ex { get; set; }
        public string dt { get; set; }
        public string msg { get; set; }
    }
    /// <summary>
    /// Repeats Regra's fields per rule row, except that reducaobcicms, reducaobcicmsst and
    /// icmsdeson are decimals here rather than strings.
    /// </summary>
    public class TSIMENDES_UF_DTO
    {
        public int seq { get; set; }
        public int codprod { get; set; }
        public int codregra { get; set; }
        public string uf { get; set; }
        public decimal pICMSPDV { get; set; }
        public string simbPDV { get; set; }
        public string cst { get; set; }
        public string csosn { get; set; }
        public decimal aliqicms { get; set; }
        public decimal reducaobcicms { get; set; }
        public decimal reducaobcicmsst { get; set; }
        public decimal aliqicmsst { get; set; }
        public decimal iva { get; set; }
        public decimal fcp { get; set; }
        public decimal pDifer { get; set; }
        public string antecipado { get; set; }
        public decimal icmsdeson { get; set; }
        public int cfopCompra { get; set; }
        public int cfopVenda { get; set; }
        public string cest { get; set; }
        public string desonerado { get; set; }
        public string codBenef { get; set; }
        public string excecao { get; set; }
    }
}
