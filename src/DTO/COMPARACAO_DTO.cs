/*
 * Holds rows read by the comparison and returned-products queries, filled by column name.
 * COMPARACAO_DTO pairs each product-table value with its stored counterpart, whose name ends in
 * _imd and matches a query alias, and LisComp shows these rows in a grid. Devolvidos_DTO keeps dt
 * as text.
 */
namespace SincImendes.DTO
{
    public class COMPARACAO_DTO
    {
        public int codprod { get; set; }
        public string descricao { get; set; }
        public string ncm { get; set; }
        public string ncm_imd { get; set; }
        public string cest { get; set; }
        public string cest_imd { get; set; }
        public string CSTCSOSN { get; set; }
        public string cst_imd { get; set; }
        public decimal pICMS { get; set; }
        public decimal aliqicms_imd { get; set; }
        public decimal pRedBCICMS { get; set; }
        public decimal reducaobcicms_imd { get; set; }
        public decimal pMVAST { get; set; }
        public decimal iva_imd { get; set; }
        public decimal pIPI { get; set; }
        public decimal aliqipi_imd { get; set; }
        public string CSTPISCOFINSEntrada { get; set; }
        public string cstEntPis_imd { get; set; }
        public string CSTPISCOFINSSaida { get; set; }
        public string cstSaiPis_imd { get; set; }
        public string naturezaReceitaIsentaPISCOFINS { get; set; }
        public string nri_imd { get; set; }
    }
    public class Devolvidos_DTO
    {
        public int codprod { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public string dt { get; set; }
        public string msg { get; set; }
    }
}
