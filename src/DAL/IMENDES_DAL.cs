/*
 * Sends requests to the iMendes endpoints whose URLs are read from the app settings, and turns the
 * JSON text of each answer into a DTO. Every public method goes through Requisicao, which gets a
 * prepared HttpWebRequest from Conexao_Imendes.Requisita, writes the JSON body when one is given,
 * and returns the response text. A WebException does not reach the caller. It becomes text to
 * deserialize: either the error body the server sent, or JSON carrying the exception message.
 */
using Newtonsoft.Json;
using SincImendes.DTO;
using System.Configuration;
using System.IO;
using System.Net;

namespace SincImendes.DAL
{
    public class IMENDES_DAL
    {
        public IMPOSTOS_DTO_RET IMP_PROD(string usuario, string senha, string json)
        {
            return JsonConvert.DeserializeObject<IMPOSTOS_DTO_RET>(Requisicao(usuario, senha, ConfigurationManager.AppSettings["url_impostos"], "POST", json));
        }
        /// <summary>
        /// The result type depends on nomeServico: any name not listed, such as REMDEVOLVIDOS, is
        /// read as a RETORNO.
        /// </summary>
        public dynamic Consulta_Operacoes(string usuario, string senha, string nomeServico, string json)
        {
            string resposta = Requisicao(usuario, senha, ConfigurationManager.AppSettings["url_operacoes"], "POST", json);
            switch (nomeServico)
            {
                case "HISTRESUMO": return JsonConvert.DeserializeObject<HistRetorno_DTO>(resposta);
                case "ALTERADOS": return JsonConvert.DeserializeObject<AltRetorno_DTO>(resposta);
                case "DESCPRODUTOS": return JsonConvert.DeserializeObject<DescRetorno_DTO>(resposta);
                default: return JsonConvert.DeserializeObject<RETORNO>(resposta);
            }
        }
        public RETORNO Status_Cliente(string usuario, string senha, string cnpj)
        {
            // The CNPJ is appended straight to url_status, so that setting must end where the CNPJ
            // belongs; the request is a GET with no body.
            return JsonConvert.DeserializeObject<RETORNO>(Requisicao(usuario, senha, ConfigurationManager.AppSettings["url_status"] + cnpj, "GET", null));
        }
        private string Requisicao(string usuario, string senha, string caminho, string operacao, string json)
        {
            HttpWebRequest request = Conexao_Imendes.Requisita(usuario, senha, caminho, operacao);
            try
            {
                if (json != null) { using (StreamWriter escrita = new StreamWriter(request.GetRequestStream())) { escrita.Write(json); } }
                using (WebResponse resposta = request.GetResponse()) { return new StreamReader(resposta.GetResponseStream()).ReadToEnd(); }
            }
            catch (WebException ex)
            {
                // With no response at all, this builds an answer shaped like a service error,
                // holding the message under cabecalho.mensagem and as ExceptionMessage.
                if (ex.Response == null) { return JsonConvert.SerializeObject(new { cabecalho = new STATUS_DTO { mensagem = ex.Message }, ExceptionMessage = ex.Message }); }
                // An error status that carries a body, such as a 401 refusal, returns that body as
                // if it were a normal answer.
                return new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
            }
        }
    }
}
