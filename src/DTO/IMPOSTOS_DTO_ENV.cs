/*
 * Request body for a tax lookup, serialized to JSON under these property names: a header
 * describing the company's tax profile, the wanted states and the products. Produto is also filled
 * by listprod_req from columns of the same names.
 */
using System.Collections.Generic;

namespace SincImendes.DTO
{
    public class IMPOSTOS_DTO_ENV
    {
        public Cabecalho cabecalho { get; set; }
        public List<string> uf { get; set; }
        public List<Produto> produto { get; set; }
        public class Cabecalho
        {
            public string cnpj { get; set; }
            public string cnae { get; set; }
            public int crt { get; set; }
            public string regimeEspecial { get; set; }
            public string regimeTrib { get; set; }
            public int contribuinte { get; set; }
        }
        public class Produto
        {
            public string codigo { get; set; }
            public int tipoCodigo { get; set; }
            public int codIMendes { get; set; }
            public string refeicao { get; set; }
            public string descricao { get; set; }
        }
    }
}
