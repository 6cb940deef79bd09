/*
 * Loads and updates per-company settings in MySQL through a DB_Util helper. The constructor opens
 * the connection once and stores the outcome for Conexao_Aberta. Every query method clears the
 * shared consulta builder, hands the text to DB_Util.Comando_SQL, runs it and then calls
 * DisposeMysql. Because one builder and one command slot are shared, an instance runs one
 * statement at a time and calls on it must not overlap.
 */
using MySql.Data.MySqlClient;
using SincImendes.DTO;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace SincImendes.DAL
{
    public class CONFIG_DAL
    {
        private DB_Util DB_Util;
        private MySqlDataReader Reader;
        private bool ConecsStatus;
        private readonly StringBuilder consulta = new StringBuilder();

        public CONFIG_DAL(string conexao)
        {
            // Tries to connect up to six times, since cont climbs from 0 and the loop stops once
            // it passes 5, and sleeps 300 ms after each failed attempt; callers should check
            // Conexao_Aberta before querying.
            DB_Util = new DB_Util(); int cont = 0; bool status_conec = false; do { status_conec = DB_Util.DB_Util_MYSQL(conexao); cont++; if (status_conec == false) { Thread.Sleep(300); } } while (status_conec != true && cont <= 5);
            if (status_conec == false){ DB_Util.gravalog("Erro ao conectar banco de dados"); }
            ConecsStatus = status_conec;
        }
        public bool Conexao_Aberta() { return ConecsStatus; }

        /// <summary>
        /// Returns only companies whose IMDPASS is not empty, and turns any exception into an empty
        /// list instead of throwing.
        /// </summary>
        public List<CONFIG_DTO> select_config()
        {
            try
            {
                consulta.Clear();
                consulta.Append("SELECT EMPCOD,IMDUSER,EMPCNPJ,IMDPASS,CRT,regexpimd,regtribimd,contriimd,CNAE,EMPNOM FROM tsc008a where IMDPASS <> ''");
                DB_Util.Comando_SQL = consulta.ToString();
                Reader = DB_Util.RetornarMySqlDataReader();
                List<CONFIG_DTO> config = DB_Util.DataReaderMapToList<CONFIG_DTO>(Reader);
                DB_Util.DisposeMysql();
                return config;
            }
            catch
            {
                return new List<CONFIG_DTO>();
            }
        }
        public int atu_config(CONFIG_DTO config)
        {
            consulta.Clear();
            // User and password go through Escapar, but EMPCOD is formatted in as is; a null user
            // or password reaches AppendFormat as null and is written as an empty string between
            // the quotes.
            consulta.AppendFormat("UPDATE tsc008a set IMDUSER = '{0}',IMDPASS = '{1}' where EMPCOD = {2}", Escapar(config.IMDUSER), Escapar(config.IMDPASS), config.EMPCOD);
            DB_Util.Comando_SQL = consulta.ToString();
            int retorno = DB_Util.ExecuteMySqlData();
            DB_Util.DisposeMysql();
            return retorno;
        }
        public int reset_status()
        {
            consulta.Clear();
            // With no WHERE clause, every row of TSLIMENDES gets STATUS 0.
            consulta.Append("UPDATE TSLIMENDES SET STATUS = 0");
            DB_Util.Comando_SQL = consulta.ToString();
            int retorno = DB_Util.ExecuteMySqlData();
            DB_Util.DisposeMysql();
            return retorno;
        }
        private static string Escapar(string valor)
        {
            if (valor == null) { return null; }
            return MySqlHelper.EscapeString(valor);
        }

    }
}
