/*
 * Shapes a simulation request: one Cabecalho_S_DTO header and a list of Produto_S_DTO items, each
 * carrying a product's codes, sale price, tax situation codes and rates.
 */
using System.Collections.Generic;

namespace SincImendes.DTO
{
    public class SIMULADOR_DTO
    {
        public Cabecalho_S_DTO cabecalho { get; set; }
        public List<Produto_S_DTO> produto { get; set; }
    }
    public class Cabecalho_S_DTO
    {
        private string _hash;
        public string cnpj { get; set; }
        public string uf { get; set; }
        public int crt { get; set; }
        public int tpConsulta { get; set; }
        public string versao { get; set; }
        /// <summary>
        /// Reading hash never gives null or empty: when unset, or set to null or "", it returns
        /// "SIMULADOR", so assigning an empty string brings that default back.
        /// </summary>
        public string hash { get{ if(string.IsNullOrEmpty(_hash)){ return "SIMULADOR"; } return _hash; } set{ _hash = value; } }
    }
    public class Produto_S_DTO
    {
        public string ean { get; set; }
        public string codigoInterno { get; set; }
        public string descricao { get; set; }
        public decimal vVenda { get; set; }
        public string CSTCSOSN { get; set; }
        public decimal pICMS { get; set; }
        public decimal pRedBCICMS { get; set; }
        public decimal pMVAST { get; set; }
        public decimal vPautaST { get; set; }
        public string ncm { get; set; }
        public string cest { get; set; }
        public decimal pIPI { get; set; }
        public string CSTPISCOFINSEntrada { get; set; }
        public string CSTPISCOFINSSaida { get; set; }
        public string naturezaReceitaIsentaPISCOFINS { get; set; }
    }
}
