/*
 * Request and response shapes for named operations of the remote service, exchanged as JSON. Each
 * request sets nomeServico by default and carries its arguments in dados. Several responses share
 * a header holding a message and a count. RDEV_Produto, a bare product code, is the list element
 * in the history, altered and removal payloads.
 */
using System.Collections.Generic;

namespace SincImendes.DTO
{
    public class HistEnvio_DTO
    {
        public string nomeServico { get; set; } = "HISTRESUMO";
        public string dados { get; set; }
    }
    public class HistRetorno_DTO
    {
        public Resumo resumo { get; set; }
        public List<RDEV_Produto> produto { get; set; }
        public class Resumo
        {
            public int produtosPendentes_Devolvidos { get; set; }
        }
    }
    public class AltEnvio_DTO
    {
        public string nomeServico { get; set; } = "ALTERADOS";
        public string CNPJ { get; set; }
        public string UF { get; set; }
        public string LIMITE { get; set; } = "0";
        /// <summary>
        /// Read-only, yet Json.NET still serializes it. CNPJ 123 with UF SP and the default LIMITE
        /// gives 123|SP|0, and a null part becomes empty text.
        /// </summary>
        public string dados { get { return CNPJ + "|" + UF + "|" + LIMITE; } }
    }
    public class AltRetorno_DTO
    {
        public Cabecalho_Op_DTO cabecalho { get; set; }
        public List<RDEV_Produto> produto { get; set; }
    }
    public class Cabecalho_Op_DTO
    {
        public string mensagem { get; set; }
        public int produtosRetornados { get; set; }
    }
    public class RDEVENV_DTO
    {
        public string nomeServico { get; set; } = "REMDEVOLVIDOS";
        /// <summary>
        /// Carries the arguments as an object, while RDEVENV_JSON_DTO sends the same operation with
        /// dados already as a string.
        /// </summary>
        public DadosDev_DTO dados { get; set; }
    }
    public class RDEVENV_JSON_DTO
    {
        public string nomeServico { get; set; } = "REMDEVOLVIDOS";
        public string dados { get; set; }
    }
    public class DadosDev_DTO
    {
        public string cnpj { get; set; }
        public List<RDEV_Produto> produtos { get; set; }
    }
    public class RDEV_Produto
    {
        public string codigo { get; set; }
    }
    public class DescEnvio_DTO
    {
        public string nomeServico { get; set; } = "DESCPRODUTOS";
        public string CNPJ { get; set; }
        public string DESCRICAO { get; set; }
        /// <summary>
        /// Uses the same pipe-joined form as AltEnvio_DTO, with the description as the second part.
        /// </summary>
        public string dados { get { return CNPJ + "|" + DESCRICAO; } }
    }
    public class DescRetorno_DTO
    {
        public Cabecalho_Op_DTO cabecalho { get; set; }
        public List<Produto_Desc> produto { get; set; }
    }
    public class Produto_Desc
    {
        public string codigo { get; set; }
        public string descricao { get; set; }
        public string ncm { get; set; }
        public string cest { get; set; }
    }
    public class RETORNO
    {
        public STATUS_DTO ret { get; set; }
        public string ExceptionMessage { get; set; }
    }
    public class STATUS_DTO
    {
        public string mensagem { get; set; }
    }
}
