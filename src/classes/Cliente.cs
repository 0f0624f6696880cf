/*
 * Holds one client's record and moves it to and from MySQL through stored procedures, each call
 * opening its own connection from ConnectionString.GetString. The properties must be filled before
 * saving or editing: both validate them with DatosValidos, run the write procedure, and then run a
 * separate log procedure with the same user and matricula. The lookups by matricula and by name
 * copy the first matching row into this instance's own properties, and the name lookup also
 * returns the matches as new instances. Every public method catches all exceptions, so callers
 * learn the outcome only through a bool, a null list, a message box or the instance's changed
 * state.
 */
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace Lorleza.classes
{

    /* PRIMERO LLENAR LAS VARIABLES, LUEGO USAR FUNCIONES
     * Funciones:
     * BuscarClientePorMatricula(int matricula)
     * EditarCliente(string usuario)
     * BuscarClientePorNombre(string nombre)
     * GuardarNuevoCliente(string usuario)
     */

    public class Cliente
    {
        // Variables
        public string Matricula { get; set; }
        public string Adscripcion { get; set; }
        public string Nombre { get; set; }
        public string Direccion { get; set; }
        public string Telefono { get; set; }
        public string Celular { get; set; }
        /// <summary>
        /// Maps to the column and parameter named codigo; it may be empty, but otherwise it must be
        /// at most five characters and parse as an int.
        /// </summary>
        public string CodigoPostal { get; set; }
        public string Estado { get; set; }
        public string Ciudad { get; set; }
        public string Correo { get; set; }
        public string CorreoExtra { get; set; }
        public string Comentarios { get; set; }
        /// <summary>
        /// Filled from the result column cantidad with decimal.Parse in the current culture;
        /// neither the save nor the edit procedure sends it.
        /// </summary>
        public decimal SaldoAFavor { get; set; }


        // PROCEDURES PARA EL CLIENTE

        public void BuscarClientePorMatricula(int matricula)
        {
            // Built from the five values that ConnectionString reads from conexion.txt.
            string conn = ConnectionString.GetString(); // Cadena de conexion
            try
            {
                using (MySqlConnection mySql = new MySqlConnection(conn))
                {
                    mySql.Open();
                    // Runs the procedure buscarClientePorMatricula with the single parameter
                    // _matricula; the results land in Tables[0].
                    MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("buscarClientePorMatricula", mySql);
                    mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                    mySqlDataAdapter.SelectCommand.Parameters.AddWithValue("_matricula", matricula);

                    DataSet datos = new DataSet();
                    mySqlDataAdapter.Fill(datos);

                    // Only the first row is used; with no rows the properties keep whatever values
                    // they had before the call.
                    if (datos.Tables[0].Rows.Count != 0)
                    {
                        Matricula = datos.Tables[0].Rows[0]["matricula"].ToString();
                        Adscripcion = datos.Tables[0].Rows[0]["adscripcion"].ToString();
                        Nombre = datos.Tables[0].Rows[0]["nombre"].ToString();
                        Direccion = datos.Tables[0].Rows[0]["direccion"].ToString();
                        Telefono = datos.Tables[0].Rows[0]["telefono"].ToString();
                        Celular = datos.Tables[0].Rows[0]["celular"].ToString();
                        CodigoPostal = datos.Tables[0].Rows[0]["codigo"].ToString();
                        Estado = datos.Tables[0].Rows[0]["estado"].ToString();
                        Ciudad = datos.Tables[0].Rows[0]["ciudad"].ToString();
                        Correo = datos.Tables[0].Rows[0]["correo"].ToString();
                        CorreoExtra = datos.Tables[0].Rows[0]["correo_extra"].ToString();
                        Comentarios = datos.Tables[0].Rows[0]["comentarios"].ToString();
                        // A null or non-numeric cantidad makes decimal.Parse throw, and that
                        // exception also lands in the catch below, whose message speaks of the
                        // connection.
                        SaldoAFavor = decimal.Parse(datos.Tables[0].Rows[0]["cantidad"].ToString());
                    }
                    else
                    {
                        MessageBox.Show("No se encontro ningún cliente.");
                    }
                }
            }
            catch
            {
                // Any exception from Open, the procedure or the parsing ends here and is not
                // rethrown.
                MessageBox.Show("No se pudo establecer conexión con la base de datos.");
            }
        }

        // USUARIO PARA BITACORA
        public void EditarCliente(string usuario)
        {
            // A validation failure is turned into an exception so that it reaches the same catch
            // and message as a database error.
            try
            {
                // Verificar datos colocados
                if (!DatosValidos())
                    throw new System.Exception();

                // Query procedimiento
                using (MySqlConnection mySql = new MySqlConnection(ConnectionString.GetString()))
                {
                    mySql.Open();
                    // editarCliente receives every editable field plus the user, but not
                    // SaldoAFavor.
                    MySqlCommand mySqlCommand = new MySqlCommand("editarCliente", mySql);
                    mySqlCommand.CommandType = CommandType.StoredProcedure;
                    mySqlCommand.Parameters.AddWithValue("_matricula", Matricula);
                    mySqlCommand.Parameters.AddWithValue("_adscripcion", Adscripcion);
                    mySqlCommand.Parameters.AddWithValue("_nombre", Nombre);
                    mySqlCommand.Parameters.AddWithValue("_direccion", Direccion);
                    mySqlCommand.Parameters.AddWithValue("_telefono", Telefono);
                    mySqlCommand.Parameters.AddWithValue("_celular", Celular);
                    mySqlCommand.Parameters.AddWithValue("_codigo", CodigoPostal);
                    mySqlCommand.Parameters.AddWithValue("_estado", Estado);
                    mySqlCommand.Parameters.AddWithValue("_ciudad", Ciudad);
                    mySqlCommand.Parameters.AddWithValue("_correo", Correo);
                    mySqlCommand.Parameters.AddWithValue("_correo_extra", CorreoExtra);
                    mySqlCommand.Parameters.AddWithValue("_comentarios", Comentarios);
                    mySqlCommand.Parameters.AddWithValue("_usuario", usuario);

                    // If this call throws, the log procedure below never runs, so a log entry is
                    // written only after the edit has succeeded.
                    mySqlCommand.ExecuteNonQuery();

                    MySqlCommand cmd = new MySqlCommand("editarClienteBitacora", mySql);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("_usuario", usuario);
                    cmd.Parameters.AddWithValue("_matricula", Matricula);
                    
                    cmd.ExecuteNonQuery();
                    mySql.Close();
                }
                // Shown only when both procedures ran without throwing.
                MessageBox.Show("Cliente editado con exito");
            }
            catch
            {
                MessageBox.Show("Error al actualizar cliente: no se pudo conectar a la base de datos");
            }
        }

        // ES LO MISMO QUE BUSCAR LA MATRICULA SOLO QUE POR NOMBRE Y DEJANDO S DE REGISTROS
        public List<Cliente> BuscarClientePorNombre(string nombre)
        {
            // Stays empty when no rows are found, and it is returned as is in that case.
            List<Cliente> clientes = new List<Cliente>();
            try
            {
                using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
                {
                    conn.Open();
                    MySqlDataAdapter sql = new MySqlDataAdapter("buscarClientePorNombre", conn);
                    sql.SelectCommand.CommandType = CommandType.StoredProcedure;
                    sql.SelectCommand.Parameters.AddWithValue("_nombre", nombre);
                    DataSet datos = new DataSet();
                    sql.Fill(datos);

                    // With zero rows the message shows and the empty list is returned.
                    if (datos.Tables[0].Rows.Count == 0)
                    {
                        MessageBox.Show("No se encontro ningún cliente.");
                    }

                    // With two or more rows, each row becomes a new Cliente and this instance's
                    // own properties are left unchanged.
                    if (datos.Tables[0].Rows.Count > 1) {
                        for (int i = 0; i < datos.Tables[0].Rows.Count; i++) {
                            Cliente cliente = new Cliente()
                            {
                                Matricula = datos.Tables[0].Rows[i]["matricula"].ToString(),
                                Adscripcion = datos.Tables[0].Rows[i]["adscripcion"].ToString(),
                                Nombre = datos.Tables[0].Rows[i]["nombre"].ToString(),
                                Direccion = datos.Tables[0].Rows[i]["direccion"].ToString(),
                                Telefono = datos.Tables[0].Rows[i]["telefono"].ToString(),
                                Celular = datos.Tables[0].Rows[i]["celular"].ToString(),
                                CodigoPostal = datos.Tables[0].Rows[i]["codigo"].ToString(),
                                Estado = datos.Tables[0].Rows[i]["estado"].ToString(),
                                Ciudad = datos.Tables[0].Rows[i]["ciudad"].ToString(),
                                Correo = datos.Tables[0].Rows[i]["correo"].ToString(),
                                CorreoExtra = datos.Tables[0].Rows[i]["correo_extra"].ToString(),
                                Comentarios = datos.Tables[0].Rows[i]["comentarios"].ToString(),
                                SaldoAFavor = decimal.Parse(datos.Tables[0].Rows[i]["cantidad"].ToString())
                            };

                            clientes.Add(cliente);
                        }
                    }
                    else if (datos.Tables[0].Rows.Count == 1)
                    {
                        // With exactly one row, the match is copied into this instance, as
                        // BuscarClientePorMatricula does, and also into a new Cliente that is
                        // added to the list.
                        Matricula = datos.Tables[0].Rows[0]["matricula"].ToString();
                        Adscripcion = datos.Tables[0].Rows[0]["adscripcion"].ToString();
                        Nombre = datos.Tables[0].Rows[0]["nombre"].ToString();
                        Direccion = datos.Tables[0].Rows[0]["direccion"].ToString();
                        Telefono = datos.Tables[0].Rows[0]["telefono"].ToString();
                        Celular = datos.Tables[0].Rows[0]["celular"].ToString();
                        CodigoPostal = datos.Tables[0].Rows[0]["codigo"].ToString();
                        Estado = datos.Tables[0].Rows[0]["estado"].ToString();
                        Ciudad = datos.Tables[0].Rows[0]["ciudad"].ToString();
                        Correo = datos.Tables[0].Rows[0]["correo"].ToString();
                        CorreoExtra = datos.Tables[0].Rows[0]["correo_extra"].ToString();
                        Comentarios = datos.Tables[0].Rows[0]["comentarios"].ToString();
                        SaldoAFavor = decimal.Parse(datos.Tables[0].Rows[0]["cantidad"].ToString());

                        Cliente cliente = new Cliente()
                        {
                            Matricula = datos.Tables[0].Rows[0]["matricula"].ToString(),
                            Adscripcion = datos.Tables[0].Rows[0]["adscripcion"].ToString(),
                            Nombre = datos.Tables[0].Rows[0]["nombre"].ToString(),
                            Direccion = datos.Tables[0].Rows[0]["direccion"].ToString(),
                            Telefono = datos.Tables[0].Rows[0]["telefono"].ToString(),
                            Celular = datos.Tables[0].Rows[0]["celular"].ToString(),
                            CodigoPostal = datos.Tables[0].Rows[0]["codigo"].ToString(),
                            Estado = datos.Tables[0].Rows[0]["estado"].ToString(),
                            Ciudad = datos.Tables[0].Rows[0]["ciudad"].ToString(),
                            Correo = datos.Tables[0].Rows[0]["correo"].ToString(),
                            CorreoExtra = datos.Tables[0].Rows[0]["correo_extra"].ToString(),
                            Comentarios = datos.Tables[0].Rows[0]["comentarios"].ToString(),
                            SaldoAFavor = decimal.Parse(datos.Tables[0].Rows[0]["cantidad"].ToString())
                        };

                        clientes.Add(cliente);
                    }
                    return clientes;
                }
            }catch
            {
                // Any failure returns null rather than an empty list and shows no message, so
                // callers must check for null before using the result.
                return null;
            }
        }

        // USUARIO PARA BITACORA
        public bool GuardarNuevoCliente(string usuario)
        {
            try
            {
                // Verificar datos colocados
                if (!DatosValidos())
                    throw new System.Exception();

                // Query procedimiento
                using (MySqlConnection mySql = new MySqlConnection(ConnectionString.GetString()))
                {
                    // Created empty so that the variable is assigned; the inner try replaces it
                    // with the real command.
                    MySqlCommand mySqlCommand = new MySqlCommand();
                    // This inner try covers only Open and the parameter setup; a failure there
                    // shows the connection message and returns false.
                    try
                    {
                        mySql.Open();
                        mySqlCommand = new MySqlCommand("nuevoCliente", mySql);
                        mySqlCommand.CommandType = CommandType.StoredProcedure;
                        mySqlCommand.Parameters.AddWithValue("_matricula", Matricula);
                        mySqlCommand.Parameters.AddWithValue("_adscripcion", Adscripcion);
                        mySqlCommand.Parameters.AddWithValue("_nombre", Nombre);
                        mySqlCommand.Parameters.AddWithValue("_direccion", Direccion);
                        mySqlCommand.Parameters.AddWithValue("_telefono", Telefono);
                        mySqlCommand.Parameters.AddWithValue("_celular", Celular);
                        mySqlCommand.Parameters.AddWithValue("_codigo", CodigoPostal);
                        mySqlCommand.Parameters.AddWithValue("_estado", Estado);
                        mySqlCommand.Parameters.AddWithValue("_ciudad", Ciudad);
                        mySqlCommand.Parameters.AddWithValue("_correo", Correo);
                        mySqlCommand.Parameters.AddWithValue("_correo_extra", CorreoExtra);
                        mySqlCommand.Parameters.AddWithValue("_comentarios", Comentarios);
                        mySqlCommand.Parameters.AddWithValue("_usuario", usuario);
                    }
                    catch
                    {
                        MessageBox.Show("Error al guardar cliente, no se pudo conectar a la base de datos");
                        return false;
                    }
                    // An exception from running nuevoCliente falls outside the inner try, so it
                    // reaches the outer catch and its message about invalid or duplicate data.
                    mySqlCommand.ExecuteNonQuery();

                    // The log entry is written only after the insert has succeeded, with the same
                    // user and matricula.
                    MySqlCommand cmd = new MySqlCommand("agregarClienteBitacora", mySql);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("_usuario", usuario);
                    cmd.Parameters.AddWithValue("_matricula", Matricula);
                    cmd.ExecuteNonQuery();

                    mySql.Close();
                }
                MessageBox.Show("Cliente guardado con exito");
                return true;
            }
            catch
            {
                MessageBox.Show("Error al guardar cliente, verifica que los datos sean correctos y no estén duplicados");
                // Also returned when DatosValidos rejects the data.
                return false;
            }
        }

        // VALIDAR DATOS
        private bool DatosValidos()
        {
            // Matricula must parse as an int: for example "1042" passes and "A-12" makes int.Parse
            // throw, which returns false here.
            try
            {
                // COMPROBAR SI MATRICULA Y CP SON NUMEROS EN TIPO TEXTO
                int.Parse(Matricula);
                if (CodigoPostal.Length > 0)
                    int.Parse(CodigoPostal);
            }
            catch
            {
                return false;
            }

            // COMPROBAR LARGURAS MAXIAS
            if (Adscripcion.Length > 45 || Nombre.Length > 100 || Direccion.Length > 250 || Telefono.Length > 14 || CodigoPostal.Length > 5 || Estado.Length > 45 || Ciudad.Length > 45 || Correo.Length > 100 || CorreoExtra.Length > 100)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Pairs display text with a numeric key; ToString returns Text, so a list that shows items
    /// through ToString displays Text while Id stays attached to the item.
    /// </summary>
    public class ComboBoxItem
    {
        public string Text { get; set; }
        public int Id { get; set; }
        public override string ToString()
        {
            return this.Text;
        }
    }
}
