/*
 * Wraps one MySQL connection for running SQL text. Callers set Comando_SQL, run it as a reader or
 * as a non-query, then call DisposeMysql, which closes the reader and the connection. The next
 * call reopens the same connection object through Abrir. The class also maps reader rows onto
 * objects by column name and appends timestamped lines to a log file and to the main window's list
 * box. It also splits lists into chunks and wraps Base64 decoding and JSON serialization.
 */
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace SincImendes.DAL
{
    public class DB_Util
    {
        private MySqlConnection Conexao;
        private MySqlDataReader Reader;
        public string Comando_SQL { get; set; }

        /// <summary>
        /// Creates and opens the connection. Any failure, including a malformed connection string,
        /// returns false and may leave Conexao unset.
        /// </summary>
        public bool DB_Util_MYSQL(string conexao)
        {
            try
            {
                Conexao = new MySqlConnection(conexao);
                Conexao.Open();
                return true;
            }
            catch
            {
                return false;
            }
        }
        private void Abrir() { if (Conexao.State != ConnectionState.Open) { Conexao.Open(); } }

        public MySqlDataReader RetornarMySqlDataReader()
        {
            Abrir();
            // The reader is kept in a field so that DisposeMysql can close it, so its rows must be
            // consumed before that call.
            Reader = new MySqlCommand(Comando_SQL, Conexao).ExecuteReader();
            return Reader;
        }
        public int ExecuteMySqlData()
        {
            Abrir();
            return new MySqlCommand(Comando_SQL, Conexao).ExecuteNonQuery();
        }
        public void DisposeMysql()
        {
            if (Reader != null) { Reader.Close(); Reader = null; }
            Conexao.Close();
        }
        public List<T> DataReaderMapToList<T>(IDataReader reader)
        {
            List<T> lista = new List<T>();
            while (reader.Read())
            {
                T item = Activator.CreateInstance<T>();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // Column names match properties case-insensitively, so a column CODIGO fills
                    // property codigo. Columns with no matching property, and NULL values, are
                    // skipped and leave the property at its default.
                    PropertyInfo prop = typeof(T).GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (prop != null && !reader.IsDBNull(i)) { prop.SetValue(item, Convert.ChangeType(reader.GetValue(i), prop.PropertyType, CultureInfo.InvariantCulture)); }
                }
                lista.Add(item);
            }
            return lista;
        }
        public void gravalog(string texto)
        {
            string linha = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " - " + texto;
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SincImendes.log"), linha + Environment.NewLine);
            if (Program.telap != null) { Program.telap.lstLog.TopIndex = Program.telap.lstLog.Items.Add(linha); }
        }
        public string DecodeBase64(string texto) { return Encoding.UTF8.GetString(Convert.FromBase64String(texto)); }
        public IEnumerable<List<T>> SplitList<T>(List<T> lista, int tamanho)
        {
            // For example, 250 items with tamanho 100 give chunks of 100, 100 and 50. Tamanho must
            // be above zero.
            for (int i = 0; i < lista.Count; i += tamanho) { yield return lista.GetRange(i, Math.Min(tamanho, lista.Count - i)); }
        }
        public string ConverteObjectParaJSon(object obj) { return JsonConvert.SerializeObject(obj); }
    }
}
