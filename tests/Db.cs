using System;
using System.Data;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using Lorleza.classes;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lorleza.Tests
{
    /// <summary>What the tests share: the users' culture, direct calls, and fresh names.</summary>
    public static class Db
    {
        [ModuleInitializer]
        internal static void Cultura()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("es-MX");
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("es-MX");
        }

        private static int contador = Environment.TickCount % 100000;

        /// <summary>A name or number no earlier test has used.</summary>
        public static int Nuevo() => ++contador * 7 + 1000000;

        /// <summary>Calls a stored procedure as the pages do and returns its first result set.</summary>
        public static DataTable Sp(string nombre, params (string, object)[] parametros)
        {
            using (var con = new MySqlConnection(ConnectionString.GetString()))
            {
                con.Open();
                var adapter = new MySqlDataAdapter(nombre, con);
                adapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                foreach (var (n, v) in parametros) adapter.SelectCommand.Parameters.AddWithValue(n, v);
                var ds = new DataSet();
                adapter.Fill(ds);
                return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
            }
        }

        /// <summary>Reads the database directly, to check what a call left there.</summary>
        public static object Scalar(string sql, params (string, object)[] parametros)
        {
            using (var con = new MySqlConnection(ConnectionString.GetString()))
            {
                con.Open();
                var cmd = new MySqlCommand(sql, con);
                foreach (var (n, v) in parametros) cmd.Parameters.AddWithValue(n, v);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>Runs the calls with the database unreachable (a closed port) and returns the messages they showed.</summary>
        public static System.Collections.Generic.List<string> SinServidor(Action llamadas)
        {
            string puerto = ConnectionString.port;
            var mensajes = Mensajes();
            ConnectionString.port = "1";
            try { llamadas(); } finally { ConnectionString.port = puerto; }
            return mensajes;
        }

        /// <summary>Clears the recorded messages and returns the list.</summary>
        public static System.Collections.Generic.List<string> Mensajes()
        {
            MessageBox.Mensajes.Clear();
            return MessageBox.Mensajes;
        }
    }
}
