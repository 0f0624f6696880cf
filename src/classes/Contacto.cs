/*
 * Holds one contact's fields, formats them as a block of text with one field per line, and deletes
 * the contact's row by Id through the borrarContacto procedure.
 */
using MySql.Data.MySqlClient;
using System.Data;
using System.Text;

namespace Lorleza.classes
{
    public class Contacto
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
        public string Puesto { get; set; }
        public string Correo { get; set; }
        public string Telefono1 { get; set; }
        public string Telefono2 { get; set; }
        /// <summary>
        /// Appends each field that is not "" followed by a newline, in the order name, position,
        /// phone 1, phone 2 and email; a null field is not equal to "" and so adds an empty line.
        /// </summary>
        public override string ToString() {

            string respuesta = "";
            string enter = "\n";

            if(Nombre != "")
            {
                respuesta += Nombre + enter;
            }

            if (Puesto != "")
            {
                respuesta += Puesto + enter;
            }

            if (Telefono1 != "")
            {
                respuesta += Telefono1 + enter;
            }

            if (Telefono2 != "")
            {
                respuesta += Telefono2 + enter;
            }

            if (Correo != "")
            {
                respuesta += Correo + enter;
            }

            return respuesta;
        }

        /// <summary>
        /// Opens its own connection and does not catch exceptions, so callers must handle them.
        /// </summary>
        public void Borrar() {
            using (MySqlConnection mysql = new MySqlConnection(ConnectionString.GetString())) {
                mysql.Open();
                MySqlCommand mySqlCommand = new MySqlCommand("borrarContacto", mysql);
                mySqlCommand.CommandType = CommandType.StoredProcedure;
                mySqlCommand.Parameters.AddWithValue("_id", this.Id);
                mySqlCommand.ExecuteNonQuery();
                mysql.Close();
            }
        }
    }
}
