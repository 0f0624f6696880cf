/*
 * Holds one bank account of a supplier. It formats the account as multi-line text for display and
 * deletes its row through the borrarBanco stored procedure, keyed on Id.
 */
using System.Text;
using MySql.Data.MySqlClient;

namespace Lorleza.classes
{
    public class Banco
    {
        public int Id { get; set; }
        public string RazonSocial { get; set; }
        public string Cuenta { get; set; }
        public string Nombre { get; set; }
        public string Clabe { get; set; }

        /// <summary>
        /// Builds one line per field that isn't empty, each ending in \n; for example RazonSocial
        /// "A", Nombre "", Cuenta "12" and Clabe "" give "A\nCuenta: 12\n".
        /// </summary>
        public override string ToString()
        {
            string texto = "";
            string salto = "\n";

            if(RazonSocial != "")
            {
                texto += RazonSocial + salto;
            }
            if (Nombre != "")
            {
                texto += Nombre + salto;
            }
            if (Cuenta != "")
            {
                texto += "Cuenta: " + Cuenta + salto;
            }
            if (Clabe != "")
            {
                texto += "Clabe: " + Clabe + salto;
            }

            return texto;
        }

        public void Borrar()
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                conn.Open();
                // Deletes by Id alone; the supplier page only calls this for banks whose Id isn't
                // 0.
                MySqlCommand comm = new MySqlCommand("borrarBanco", conn);
                comm.CommandType = System.Data.CommandType.StoredProcedure;
                comm.Parameters.AddWithValue("_id", Id);
                comm.ExecuteNonQuery();
                conn.Close();
            }
        }
    }
}
