using MySql.Data.MySqlClient;
using System.Data;

namespace Lorleza.classes.funciones
{
    public static class BorrarDatos
    {
        //metodo que registra la baja de un usuario
        public static void Usuario(int id, int send)
        {
            // The user id and the id of whoever performs the deactivation are both passed to the
            // procedure.
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                conn.Open();
                //instancia del procedimiento para dar de baja el usuario
                MySqlCommand cmd = new MySqlCommand("borrarUsuairo", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_id", id);
                cmd.Parameters.AddWithValue("_send", send);

                //se execulta el procedimiento
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        //metodo que registra la baja de un proveedor
        public static void Proveedor(int id, int idUsuario, string nombreProveedor)
        {
            // The supplier name is passed along with both ids and goes to the procedure together
            // with them.
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                conn.Open();
                //instancia del procedimiento para dar de baja el proveedor
                MySqlCommand cmd = new MySqlCommand("bajaProveedor", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_idProveedor", id);
                cmd.Parameters.AddWithValue("_idUsuario", idUsuario);
                cmd.Parameters.AddWithValue("_nombreProveedor", nombreProveedor);

                //se execulta el procedimiento
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }
    }
}
