/*
 * Builds a JSON HttpWebRequest with the login and password in the "login" and "senha" headers, but
 * does not send it; returns null when the request cannot be created, for example when Caminho is
 * malformed.
 */
using System;
using System.Net;

namespace SincImendes.DAL
{
    class Conexao_Imendes
    {
        public static HttpWebRequest Requisita(string Usuario, string Senha, string Caminho, string Operacao)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Caminho);
                request.ContentType = "application/json";
                request.Accept = "application/json";
                request.Method = Operacao;
                request.Headers.Add("login", Usuario);
                request.Headers.Add("senha", Senha);
                return request;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
