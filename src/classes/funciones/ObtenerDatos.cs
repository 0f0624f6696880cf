/*
 * Loads and saves the application's records through MySQL stored procedures, and turns each result
 * row into domain objects such as Proveedor, Captura, Venta, Tarifa and Pagar. Every method opens
 * its own connection from ConnectionString.GetString() and runs one procedure, or a chain of them
 * on the same connection. It reads only the first table of the result and maps columns by name, so
 * a renamed or retyped column breaks the mapping at run time. No state is shared between calls,
 * because the class holds no fields and each connection is disposed by its using block. Failure
 * handling differs per method: some catch every exception, show a MessageBox and return null, an
 * empty value or a partial list, while others let the exception reach the caller.
 */
using System;
using MySql.Data.MySqlClient;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Lorleza.classes.funciones;
using System.Windows;
using Lorleza.classes.compras;

namespace Lorleza.classes.funciones
{
    /// <summary>
    /// Has only static methods and no fields, so calls can be made in any order; each one depends
    /// only on the database and the connection string. Methods that never call Open rely on
    /// MySqlDataAdapter.Fill, which opens a closed connection for the fill and closes it again
    /// afterwards.
    /// </summary>
    public static class ObtenerDatos
    {

        /// <summary>
        /// Builds the full supplier list. It makes one call to obtenerProveedores, then three more
        /// calls per supplier on the same open connection for its contacts, taxes and bank
        /// accounts. N suppliers therefore cost 1 + 3N round trips, so 10 suppliers make 31 calls.
        /// Exceptions are not caught and leave the method; the using block still disposes the
        /// connection.
        /// </summary>
        public static List<Proveedor> ObtenerListaProveedores()
        {
            List<Proveedor> lista = new List<Proveedor>();
            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                mySqlConnection.Open();
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerProveedores", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);
                // Rows are read in the order the procedure returns them, and the returned list
                // keeps that order.
                for (int i = 0; i < dataSet.Tables[0].Rows.Count; i++)
                {
                    // int.Parse on the text of idproveedor throws FormatException when the column
                    // is null, because a DBNull value turns into an empty string. Dolar is true
                    // only when the column text is exactly "1"; "0", null or any other text gives
                    // false.
                    Proveedor proveedor = new Proveedor
                    {
                        Id = int.Parse(dataSet.Tables[0].Rows[i]["idproveedor"].ToString()),
                        Nombre = dataSet.Tables[0].Rows[i]["nombre"].ToString(),
                        Rfc = dataSet.Tables[0].Rows[i]["rfc"].ToString(),
                        Direccion = dataSet.Tables[0].Rows[i]["domicilio"].ToString(),
                        CodigoPostal = dataSet.Tables[0].Rows[i]["cp"].ToString(),
                        Estado = dataSet.Tables[0].Rows[i]["estado"].ToString(),
                        Ciudad = dataSet.Tables[0].Rows[i]["ciudad"].ToString(),
                        Observaciones = dataSet.Tables[0].Rows[i]["observaciones"].ToString(),
                        Tipo = dataSet.Tables[0].Rows[i]["tipo"].ToString(),
                        Dolar = dataSet.Tables[0].Rows[i]["dolar"].ToString() == "1",
                        Categoria = dataSet.Tables[0].Rows[i]["categoria"].ToString()
                    };

                    // Fill has already read the whole supplier result, so the same open connection
                    // can run the next procedure. The parameter is named _idp here and for taxes,
                    // but _id for banks, and each name has to match the procedure's own parameter.
                    MySqlDataAdapter contactosDA = new MySqlDataAdapter("obtenerContactosPorId", mySqlConnection);
                    contactosDA.SelectCommand.CommandType = CommandType.StoredProcedure;
                    contactosDA.SelectCommand.Parameters.AddWithValue("_idp", proveedor.Id);

                    DataSet contactosDS = new DataSet();
                    contactosDA.Fill(contactosDS);

                    for (int j = 0; j < contactosDS.Tables[0].Rows.Count; j++)
                    {
                        Contacto contacto = new Contacto
                        {
                            Id = int.Parse(contactosDS.Tables[0].Rows[j]["idcontacto"].ToString()),
                            Nombre = contactosDS.Tables[0].Rows[j]["nombre"].ToString(),
                            Puesto = contactosDS.Tables[0].Rows[j]["puesto"].ToString(),
                            Correo = contactosDS.Tables[0].Rows[j]["correo"].ToString(),
                            Telefono1 = contactosDS.Tables[0].Rows[j]["telefono_fijo"].ToString(),
                            Telefono2 = contactosDS.Tables[0].Rows[j]["telefono_movil"].ToString(),
                        };

                        // Add is called without ever assigning Contactos, so this relies on
                        // Proveedor creating the list itself; the same holds for Impuestos and
                        // Bancos below.
                        proveedor.Contactos.Add(contacto); 
                    }

                    MySqlDataAdapter impuestosDA = new MySqlDataAdapter("obtenerImpuestosPorId", mySqlConnection);
                    impuestosDA.SelectCommand.CommandType = CommandType.StoredProcedure;
                    impuestosDA.SelectCommand.Parameters.AddWithValue("_idp", proveedor.Id);

                    DataSet impuestosDS = new DataSet();
                    impuestosDA.Fill(impuestosDS);

                    for (int j = 0; j < impuestosDS.Tables[0].Rows.Count; j++)
                    {
                        // Agregar compares the text with "True", the form bool.ToString produces,
                        // while Dolar above compares with "1". The two flags therefore depend on
                        // how each column comes back from the driver. Porcentaje goes through
                        // decimal.Parse of the column text, and both the ToString and the Parse
                        // use the current culture.
                        Impuesto impuesto = new Impuesto
                        {
                            Id = int.Parse(impuestosDS.Tables[0].Rows[j]["idimpuesto"].ToString()),
                            Nombre = impuestosDS.Tables[0].Rows[j]["impuesto"].ToString(),
                            Porcentaje = decimal.Parse(impuestosDS.Tables[0].Rows[j]["porcentaje"].ToString()),
                            Agregar = impuestosDS.Tables[0].Rows[j]["incluido"].ToString() == "True"
                        };

                        proveedor.Impuestos.Add(impuesto);
                    }

                    MySqlDataAdapter bancosDA = new MySqlDataAdapter("obtenerBancosPorId", mySqlConnection);
                    bancosDA.SelectCommand.CommandType = CommandType.StoredProcedure;
                    // The bank procedure takes _id instead of _idp; renaming either side breaks
                    // the call.
                    bancosDA.SelectCommand.Parameters.AddWithValue("_id", proveedor.Id);

                    DataSet bancosDS = new DataSet();
                    bancosDA.Fill(bancosDS);

                    for (int j = 0; j < bancosDS.Tables[0].Rows.Count; j++)
                    {
                        Banco banco = new Banco()
                        {
                            Id = int.Parse(bancosDS.Tables[0].Rows[j]["idbanco"].ToString()),
                            RazonSocial = bancosDS.Tables[0].Rows[j]["razon_social"].ToString(),
                            Nombre = bancosDS.Tables[0].Rows[j]["banco"].ToString(),
                            Cuenta = bancosDS.Tables[0].Rows[j]["cuenta"].ToString(),
                            Clabe = bancosDS.Tables[0].Rows[j]["clabe"].ToString(),
                        };

                        proveedor.Bancos.Add(banco);
                    }

                    // A supplier is added only after all three child lists are filled. A failure
                    // in any child query throws out of the method, so the caller gets an exception
                    // and no list at all, never a half-built supplier.
                    lista.Add(proveedor);
                }

                mySqlConnection.Close();
            }
            return lista;

        }

        /// <summary>
        /// Loads one supplier by id, with the same fields and child lists as
        /// ObtenerListaProveedores, in four procedure calls. If obtenerProveedorPorID returns no
        /// row, Rows[0] throws IndexOutOfRangeException. Nothing catches it, so callers get an
        /// exception rather than an empty supplier.
        /// </summary>
        public static Proveedor ObtenerProveedorUnico(int idProveedor)
        {
            // This first instance is always replaced by the object built from the row below before
            // the method can return.
            Proveedor proveedor = new Proveedor();
            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                mySqlConnection.Open();
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerProveedorPorID", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                mySqlDataAdapter.SelectCommand.Parameters.AddWithValue("_idProveedor", idProveedor);

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);
                proveedor = new Proveedor
                {
                    Id = int.Parse(dataSet.Tables[0].Rows[0]["idproveedor"].ToString()),
                    Nombre = dataSet.Tables[0].Rows[0]["nombre"].ToString(),
                    Rfc = dataSet.Tables[0].Rows[0]["rfc"].ToString(),
                    Direccion = dataSet.Tables[0].Rows[0]["domicilio"].ToString(),
                    CodigoPostal = dataSet.Tables[0].Rows[0]["cp"].ToString(),
                    Estado = dataSet.Tables[0].Rows[0]["estado"].ToString(),
                    Ciudad = dataSet.Tables[0].Rows[0]["ciudad"].ToString(),
                    Observaciones = dataSet.Tables[0].Rows[0]["observaciones"].ToString(),
                    Tipo = dataSet.Tables[0].Rows[0]["tipo"].ToString(),
                    Dolar = dataSet.Tables[0].Rows[0]["dolar"].ToString() == "1",
                    Categoria = dataSet.Tables[0].Rows[0]["categoria"].ToString()
                };

                // The child queries use the idProveedor argument rather than the Id parsed from
                // the row. The two match as long as the procedure returns the requested supplier.
                MySqlDataAdapter contactosDA = new MySqlDataAdapter("obtenerContactosPorId", mySqlConnection);
                contactosDA.SelectCommand.CommandType = CommandType.StoredProcedure;
                contactosDA.SelectCommand.Parameters.AddWithValue("_idp", idProveedor);

                DataSet contactosDS = new DataSet();
                contactosDA.Fill(contactosDS);

                for (int j = 0; j < contactosDS.Tables[0].Rows.Count; j++)
                {
                    Contacto contacto = new Contacto
                    {
                        Id = int.Parse(contactosDS.Tables[0].Rows[j]["idcontacto"].ToString()),
                        Nombre = contactosDS.Tables[0].Rows[j]["nombre"].ToString(),
                        Puesto = contactosDS.Tables[0].Rows[j]["puesto"].ToString(),
                        Correo = contactosDS.Tables[0].Rows[j]["correo"].ToString(),
                        Telefono1 = contactosDS.Tables[0].Rows[j]["telefono_fijo"].ToString(),
                        Telefono2 = contactosDS.Tables[0].Rows[j]["telefono_movil"].ToString(),
                    };

                    proveedor.Contactos.Add(contacto);
                }

                MySqlDataAdapter impuestosDA = new MySqlDataAdapter("obtenerImpuestosPorId", mySqlConnection);
                impuestosDA.SelectCommand.CommandType = CommandType.StoredProcedure;
                impuestosDA.SelectCommand.Parameters.AddWithValue("_idp", idProveedor);

                DataSet impuestosDS = new DataSet();
                impuestosDA.Fill(impuestosDS);

                for (int j = 0; j < impuestosDS.Tables[0].Rows.Count; j++)
                {
                    Impuesto impuesto = new Impuesto
                    {
                        Id = int.Parse(impuestosDS.Tables[0].Rows[j]["idimpuesto"].ToString()),
                        Nombre = impuestosDS.Tables[0].Rows[j]["impuesto"].ToString(),
                        Porcentaje = decimal.Parse(impuestosDS.Tables[0].Rows[j]["porcentaje"].ToString()),
                        Agregar = impuestosDS.Tables[0].Rows[j]["incluido"].ToString() == "True"
                    };

                    proveedor.Impuestos.Add(impuesto);
                }

                MySqlDataAdapter bancosDA = new MySqlDataAdapter("obtenerBancosPorId", mySqlConnection);
                bancosDA.SelectCommand.CommandType = CommandType.StoredProcedure;
                bancosDA.SelectCommand.Parameters.AddWithValue("_id", idProveedor);

                DataSet bancosDS = new DataSet();
                bancosDA.Fill(bancosDS);

                for (int j = 0; j < bancosDS.Tables[0].Rows.Count; j++)
                {
                    Banco banco = new Banco()
                    {
                        Id = int.Parse(bancosDS.Tables[0].Rows[j]["idbanco"].ToString()),
                        RazonSocial = bancosDS.Tables[0].Rows[j]["razon_social"].ToString(),
                        Nombre = bancosDS.Tables[0].Rows[j]["banco"].ToString(),
                        Cuenta = bancosDS.Tables[0].Rows[j]["cuenta"].ToString(),
                        Clabe = bancosDS.Tables[0].Rows[j]["clabe"].ToString(),
                    };

                    proveedor.Bancos.Add(banco);
                }

                mySqlConnection.Close();
            }
            return proveedor;

        }

        /// <summary>
        /// Makes a single procedure call and sets only Id, Nombre, Estado, Ciudad and Tipo. Rfc,
        /// the address fields, Dolar, Categoria and the Contactos, Impuestos and Bancos lists stay
        /// at Proveedor's defaults. Code that needs them must load the supplier again, for example
        /// with ObtenerProveedorUnico.
        /// </summary>
        public static List<Proveedor> ObtenerListaProveedoresLight()
        {
            List<Proveedor> lista = new List<Proveedor>();
            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                mySqlConnection.Open();
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerProveedoresLight", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);
                for (int i = 0; i < dataSet.Tables[0].Rows.Count; i++)
                {
                    Proveedor proveedor = new Proveedor
                    {
                        Id = int.Parse(dataSet.Tables[0].Rows[i]["idproveedor"].ToString()),
                        Nombre = dataSet.Tables[0].Rows[i]["nombre"].ToString(),
                        Estado = dataSet.Tables[0].Rows[i]["estado"].ToString(),
                        Ciudad = dataSet.Tables[0].Rows[i]["ciudad"].ToString(),
                        Tipo = dataSet.Tables[0].Rows[i]["tipo"].ToString(),
                    };

                    lista.Add(proveedor);
                }

                mySqlConnection.Close();
            }
            return lista;

        }

        /// <summary>
        /// Loads suppliers from obtenerHoteles with the full address fields and their contacts,
        /// making one extra call per row. Unlike ObtenerListaProveedores it sets no Categoria and
        /// loads no taxes or bank accounts, so those stay at Proveedor's defaults.
        /// </summary>
        public static List<Proveedor> ObtenerHoteles()
        {
            List<Proveedor> lista = new List<Proveedor>();
            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                mySqlConnection.Open();
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerHoteles", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);
                for (int i = 0; i < dataSet.Tables[0].Rows.Count; i++)
                {
                    // Dolar follows the same exact-"1" rule as in ObtenerListaProveedores.
                    Proveedor proveedor = new Proveedor
                    {
                        Id = int.Parse(dataSet.Tables[0].Rows[i]["idproveedor"].ToString()),
                        Nombre = dataSet.Tables[0].Rows[i]["nombre"].ToString(),
                        Rfc = dataSet.Tables[0].Rows[i]["rfc"].ToString(),
                        Direccion = dataSet.Tables[0].Rows[i]["domicilio"].ToString(),
                        CodigoPostal = dataSet.Tables[0].Rows[i]["cp"].ToString(),
                        Estado = dataSet.Tables[0].Rows[i]["estado"].ToString(),
                        Ciudad = dataSet.Tables[0].Rows[i]["ciudad"].ToString(),
                        Observaciones = dataSet.Tables[0].Rows[i]["observaciones"].ToString(),
                        Tipo = dataSet.Tables[0].Rows[i]["tipo"].ToString(),
                        Dolar = dataSet.Tables[0].Rows[i]["dolar"].ToString() == "1"
                    };

                    MySqlDataAdapter contactosDA = new MySqlDataAdapter("obtenerContactosPorId", mySqlConnection);
                    contactosDA.SelectCommand.CommandType = CommandType.StoredProcedure;
                    contactosDA.SelectCommand.Parameters.AddWithValue("_idp", proveedor.Id);

                    DataSet contactosDS = new DataSet();
                    contactosDA.Fill(contactosDS);

                    for (int j = 0; j < contactosDS.Tables[0].Rows.Count; j++)
                    {
                        Contacto contacto = new Contacto
                        {
                            Id = int.Parse(contactosDS.Tables[0].Rows[j]["idcontacto"].ToString()),
                            Nombre = contactosDS.Tables[0].Rows[j]["nombre"].ToString(),
                            Puesto = contactosDS.Tables[0].Rows[j]["puesto"].ToString(),
                            Correo = contactosDS.Tables[0].Rows[j]["correo"].ToString(),
                            Telefono1 = contactosDS.Tables[0].Rows[j]["telefono_fijo"].ToString(),
                            Telefono2 = contactosDS.Tables[0].Rows[j]["telefono_movil"].ToString()
                        };

                        proveedor.Contactos.Add(contacto);

                    }
                    lista.Add(proveedor);
                }

                mySqlConnection.Close();
            }
            return lista;
        }

        /// <summary>
        /// Returns the valor column of every row in procedure order, with nothing else to identify
        /// each entry. Callers that pair these strings with fields can only do so by position,
        /// which is how ActualizarTitulos reads its list.
        /// </summary>
        public static List<string> ObtenerTitulos()
        {
            List<string> lista = new List<string>();
            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                mySqlConnection.Open();
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerTitulos", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);
                for (int i = 0; i < dataSet.Tables[0].Rows.Count; i++)
                {
                    string nombre = dataSet.Tables[0].Rows[i]["valor"].ToString();
                    lista.Add(nombre);
                }

                mySqlConnection.Close();
            }
            return lista;

        }

        /// <summary>
        /// Saves six header strings by position: index 0 goes to _empresa, 1 to _subtitulo, 2 to
        /// _direccion, 3 to _delegacion, 4 to _zona and 5 to _telefono. Every failure, including
        /// connection and procedure errors, is caught and shown with the same message box. Nothing
        /// is returned or rethrown, so callers cannot tell success from failure.
        /// </summary>
        public static void ActualizarTitulos(List<string> datos)
        {
            try
            {
                // A list longer than six is rejected by throwing into the catch below. A shorter
                // list is not stopped here, but fails at its first missing index with
                // ArgumentOutOfRangeException before the command runs. A null list also ends in
                // the catch. In every rejected case nothing is saved.
                if(datos.Count > 6)
                {
                    throw new Exception();
                }

                using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
                {
                    mySqlConnection.Open();
                    MySqlCommand cmd = new MySqlCommand("actualizarTitulos", mySqlConnection) { CommandType = System.Data.CommandType.StoredProcedure };
                    cmd.Parameters.AddWithValue("_empresa", datos[0]);
                    cmd.Parameters.AddWithValue("_subtitulo", datos[1]);
                    cmd.Parameters.AddWithValue("_direccion", datos[2]);
                    cmd.Parameters.AddWithValue("_delegacion", datos[3]);
                    cmd.Parameters.AddWithValue("_zona", datos[4]);
                    cmd.Parameters.AddWithValue("_telefono", datos[5]);

                    cmd.ExecuteNonQuery();
                    mySqlConnection.Close();
                }
            }
            catch
            {
                MessageBox.Show("Error al guardar los cambios");
            }

        }

        /// <summary>
        /// Same shape as ObtenerTitulos, for the commission values: the valor column of each row,
        /// as strings, in procedure order.
        /// </summary>
        public static List<string> ObtenerComisiones()
        {
            List<string> lista = new List<string>();
            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                mySqlConnection.Open();
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerComisiones", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);
                for (int i = 0; i < dataSet.Tables[0].Rows.Count; i++)
                {
                    string nombre = dataSet.Tables[0].Rows[i]["valor"].ToString();
                    lista.Add(nombre);
                }

                mySqlConnection.Close();
            }
            return lista;

        }

        /// <summary>
        /// Saves four commission strings by position: 0 to _debito, 1 to _credito, 2 to _3meses and
        /// 3 to _6meses. The values are sent unchanged as strings, and any error is reported only
        /// through the message box.
        /// </summary>
        public static void ActualizarComisiones(List<string> datos)
        {
            try
            {
                // More than four entries throws into the catch. Fewer than four fail at the
                // missing index before ExecuteNonQuery, so both cases show the same message and
                // nothing is saved.
                if (datos.Count > 4)
                {
                    throw new Exception();
                }

                using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
                {
                    mySqlConnection.Open();
                    MySqlCommand cmd = new MySqlCommand("actualizarComisiones", mySqlConnection) { CommandType = System.Data.CommandType.StoredProcedure };
                    cmd.Parameters.AddWithValue("_debito", datos[0]);
                    cmd.Parameters.AddWithValue("_credito", datos[1]);
                    cmd.Parameters.AddWithValue("_3meses", datos[2]);
                    cmd.Parameters.AddWithValue("_6meses", datos[3]);

                    cmd.ExecuteNonQuery();
                    mySqlConnection.Close();
                }
            }
            catch
            {
                MessageBox.Show("Error al guardar los cambios");
            }

        }

        /// <summary>
        /// Asks the _asignarId procedure for an id and returns the id column of its first row as
        /// text. Any failure, including an empty result that makes Rows[0] throw, shows a message
        /// and returns null. Callers must check for null before using the value.
        /// </summary>
        public static string ObtenerId()
        {
            try
            {
                string id;
                using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
                {
                    mySqlConnection.Open();
                    MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("_asignarId", mySqlConnection);
                    mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;

                    DataSet dataSet = new DataSet();

                    mySqlDataAdapter.Fill(dataSet);
                    id = dataSet.Tables[0].Rows[0]["id"].ToString();
                    mySqlConnection.Close();
                }
                return id;
            }
            catch
            {
                MessageBox.Show("No se pudo guardar captura en base de datos");
                return null;
            }
        }

        /// <summary>
        /// Runs _decrementoId with no parameters and ignores any result. Nothing is caught, so a
        /// database error reaches the caller.
        /// </summary>
        public static void DecrementoId()
        {
            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                mySqlConnection.Open();
                DbCommand dbCommand = new MySqlCommand("_decrementoId", mySqlConnection);
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.ExecuteNonQuery();
                mySqlConnection.Close();
            }
        }

        /// <summary>
        /// Builds one Tarifa per night for one supplier (id, sent as _idp) and room type.
        /// intervalo_dias returns dates with a weekday name in dia. For each date except the last,
        /// obtenerTarifasDia supplies that day's rate and the next date becomes the departure.
        /// Example: if the procedure returns the 1st, 2nd and 3rd, the loop runs for i = 0 and 1
        /// and yields two one-night tarifas, 1st to 2nd and 2nd to 3rd.
        /// </summary>
        public static List<Tarifa> ObtenerTemporada(int id, string habitacion, DateTime inicio, DateTime final)
        {
            List<Tarifa> lista = new List<Tarifa>();
            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                mySqlConnection.Open();
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("intervalo_dias", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                mySqlDataAdapter.SelectCommand.Parameters.AddWithValue("_inicio", inicio);
                mySqlDataAdapter.SelectCommand.Parameters.AddWithValue("_final", final);

                DataSet dataSet = new DataSet();
                mySqlDataAdapter.Fill(dataSet);

                // The bound is Count - 1 because row i + 1 supplies Salida. With one row or none
                // the loop does not run and an empty list is returned.
                for (int i = 0; i < dataSet.Tables[0].Rows.Count - 1; i++)
                {
                    // selected is used only in the error message, and Convert.ToDateTime parses
                    // the text with the current culture. The unparsed text in selected_date is
                    // what is sent as _fecha.
                    DateTime selected = Convert.ToDateTime(dataSet.Tables[0].Rows[i]["selected_date"].ToString());
                    string selected_date = dataSet.Tables[0].Rows[i]["selected_date"].ToString();
                    // The direct string cast throws InvalidCastException if dia is null. This line
                    // sits outside the try below, so that case surfaces as the cast error and not
                    // as the tarifa message.
                    string dia = (string)dataSet.Tables[0].Rows[i]["dia"];

                    MySqlDataAdapter mySqlDA = new MySqlDataAdapter("obtenerTarifasDia", mySqlConnection);
                    mySqlDA.SelectCommand.CommandType = CommandType.StoredProcedure;
                    mySqlDA.SelectCommand.Parameters.AddWithValue("_idp", id);
                    mySqlDA.SelectCommand.Parameters.AddWithValue("_dia", dia);
                    mySqlDA.SelectCommand.Parameters.AddWithValue("_fecha", selected_date);
                    mySqlDA.SelectCommand.Parameters.AddWithValue("_habitacion", habitacion);

                    DataSet ds = new DataSet();
                    mySqlDA.Fill(ds);

                    // Any failure while building the Tarifa becomes one exception that names the
                    // day in dd-MM-yyyy form. Such failures include no row from obtenerTarifasDia,
                    // a tarifa that is not a decimal, or an extra that cannot be parsed. The
                    // exception leaves the method, so the whole stay fails if a single night has
                    // no rate.
                    try
                    {
                        // Precio uses a direct (decimal) cast, so the tarifa column must arrive as
                        // decimal, while the three extras go through decimal.Parse of their text.
                        // Noches is always 1 because each entry covers a single night.
                        lista.Add(new Tarifa()
                        {
                            Habitacion = habitacion,
                            Llegada = dataSet.Tables[0].Rows[i]["selected_date"].ToString(),
                            Salida = dataSet.Tables[0].Rows[i + 1]["selected_date"].ToString(),
                            Noches = 1,
                            Precio = (decimal)ds.Tables[0].Rows[0]["tarifa"],
                            ExtraAdultos = decimal.Parse(ds.Tables[0].Rows[0]["adultoAdicional"].ToString()),
                            ExtraMenor = decimal.Parse(ds.Tables[0].Rows[0]["menorAdicional"].ToString()),
                            ExtraJunior = decimal.Parse(ds.Tables[0].Rows[0]["juniorAdicional"].ToString())
                        });
                    }
                    catch
                    {
                        throw new Exception($"No hay tarifas disponibles para el día {selected.ToString("dd-MM-yyyy")}");
                    }

                }


                mySqlConnection.Close();
            }
            return lista;
        }

        /// <summary>
        /// Loads every season row for a supplier. Direct casts require fechaInicio and fechaFinal
        /// as DateTime, the four amounts as decimal and id as int, so a null or differently typed
        /// column throws InvalidCastException. The weekday flags go through Convert.ToBoolean,
        /// which accepts boolean, numeric or "True"/"False" values. Any failure is written to the
        /// console, shown in a message box and returned as null.
        /// </summary>
        public static List<Temporada> obtenerTemporadasPorProveedor(int idProveedor)
        {
            try
            {
                List<Temporada> temporada = new List<Temporada>();
                using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
                {
                    mySqlConnection.Open();
                    MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerTemporadaPorProveedor", mySqlConnection);
                    mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                    mySqlDataAdapter.SelectCommand.Parameters.AddWithValue("_idp", idProveedor);

                    DataSet dataSet = new DataSet();

                    mySqlDataAdapter.Fill(dataSet);
                    for (int i = 0; i < dataSet.Tables[0].Rows.Count; i++)
                    {
                        DateTime inicio = (DateTime)dataSet.Tables[0].Rows[i]["fechaInicio"];
                        DateTime final = (DateTime)dataSet.Tables[0].Rows[i]["fechaFinal"];
                        temporada.Add(new Temporada()
                        {
                            FechaInicio = inicio,
                            FechaFinal = final,
                            Lunes = Convert.ToBoolean(dataSet.Tables[0].Rows[i]["lunes"]),
                            Martes = Convert.ToBoolean(dataSet.Tables[0].Rows[i]["martes"]),
                            Miercoles = Convert.ToBoolean(dataSet.Tables[0].Rows[i]["miercoles"]),
                            Jueves = Convert.ToBoolean(dataSet.Tables[0].Rows[i]["jueves"]),
                            Viernes = Convert.ToBoolean(dataSet.Tables[0].Rows[i]["viernes"]),
                            Sabado = Convert.ToBoolean(dataSet.Tables[0].Rows[i]["sabado"]),
                            Domingo = Convert.ToBoolean(dataSet.Tables[0].Rows[i]["domingo"]),
                            TipoHabitacion = dataSet.Tables[0].Rows[i]["tipoHabitacion"].ToString(),
                            AdultoAdicional = (decimal)dataSet.Tables[0].Rows[i]["adultoAdicional"],
                            MenorAdicional = (decimal)dataSet.Tables[0].Rows[i]["menorAdicional"],
                            JuniorAdicional = (decimal)dataSet.Tables[0].Rows[i]["juniorAdicional"],
                            Tarifa = (decimal)dataSet.Tables[0].Rows[i]["tarifa"],
                            Id = (int)dataSet.Tables[0].Rows[i]["id"]
                        });

                    }
                    mySqlConnection.Close();
                    // Returning from inside the using block still disposes the connection.
                    return temporada;
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e);
                MessageBox.Show("No se pudieron obtener las tarifas de este proveedor");
                return null;
            }
        }

        /// <summary>
        /// Returns the nombre of the first row for the given user name. It returns an empty string
        /// when there is no row or anything fails, because the catch swallows every exception
        /// without a message, so "" is the only sign of failure.
        /// </summary>
        public static string ObtenerNombreUsuario(string usuario)
        {
            string nombre = "";
            try
            {
                
                using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
                {
                    mySqlConnection.Open();
                    MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerNombreUsuario", mySqlConnection);
                    mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                    mySqlDataAdapter.SelectCommand.Parameters.AddWithValue("_usuario", usuario);

                    DataSet dataSet = new DataSet();

                    mySqlDataAdapter.Fill(dataSet);
                    nombre = dataSet.Tables[0].Rows[0]["nombre"].ToString();
                    mySqlConnection.Close();
                }
                
            }
            catch
            {
                
            }
            return nombre;
            
            
        }

        /// <summary>
        /// Lists the room types a supplier offers. The list is created before the try, so after a
        /// failure the message is shown and the rows added before the error are still returned. The
        /// result is never null; with no rows it is an empty list.
        /// </summary>
        public static List<string> HabitacionesDisponibles(int id)
        {
            List<string> habitaciones = new List<string>();

            try
            {
                using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
                {
                    mySqlConnection.Open();
                    MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerTiposDisponibles", mySqlConnection);
                    mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                    mySqlDataAdapter.SelectCommand.Parameters.AddWithValue("_idp", id);

                    DataSet dataSet = new DataSet();

                    mySqlDataAdapter.Fill(dataSet);
                    foreach (DataRow row in dataSet.Tables[0].Rows)
                    {
                        habitaciones.Add(row["tipoHabitacion"].ToString());
                    }

                    mySqlConnection.Close();
                }
                return habitaciones;
            }
            catch
            {
                MessageBox.Show("No se pudieron obtener los tipos de habitación de este proveedor");
                return habitaciones;
            }
        }

        /// <summary>
        /// Loads a supplier's extra services. The direct casts require precio as decimal and
        /// cantidad and id as int. On any failure a message is shown and null is returned, unlike
        /// HabitacionesDisponibles, which returns its list.
        /// </summary>
        public static List<ServicioExtra> obtenerServiciosExtra(int idProveedor)
        {
            List<ServicioExtra> servicios = new List<ServicioExtra>();
            try
            {
                using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
                {
                    mySqlConnection.Open();
                    MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerServicioPorProveedor", mySqlConnection);
                    mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                    mySqlDataAdapter.SelectCommand.Parameters.AddWithValue("_idp", idProveedor);

                    DataSet dataSet = new DataSet();

                    mySqlDataAdapter.Fill(dataSet);
                    for (int i = 0; i < dataSet.Tables[0].Rows.Count; i++)
                    {
                        servicios.Add(new ServicioExtra()
                        {
                            Nombre = dataSet.Tables[0].Rows[i]["nombre"].ToString(),
                            Precio = (decimal)dataSet.Tables[0].Rows[i]["precio"],
                            Cantidad = (int)dataSet.Tables[0].Rows[i]["cantidad"],
                            Id = (int)dataSet.Tables[0].Rows[i]["id"]
                        });
                    }

                    
                }
                return servicios;
            }
            catch
            {
                MessageBox.Show("No se pudieron obtener los servicios extra de este proveedor");
                return null;
            }
        }

        /// <summary>
        /// Fills a new Usuario with id, nombre and the usuario column for one user name; Nivel is
        /// not set here. If the procedure returns no row, Rows[0] throws and nothing catches it.
        /// Alias comes from the returned column, not from the user argument.
        /// </summary>
        public static Usuario Usuario(string user)
        {
            Usuario usuario = new Usuario();
            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                mySqlConnection.Open();
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerUsuario", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                mySqlDataAdapter.SelectCommand.Parameters.AddWithValue("_usuario", user);

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);
                usuario.Id = int.Parse(dataSet.Tables[0].Rows[0]["id"].ToString());
                usuario.Nombre = dataSet.Tables[0].Rows[0]["nombre"].ToString();
                usuario.Alias = dataSet.Tables[0].Rows[0]["usuario"].ToString();

                mySqlConnection.Close();
            }
            return usuario;
        }

        /// <summary>
        /// Lists all users with their permission level. id is cast to int and usuario and nombre to
        /// string directly, so a null in either text column throws InvalidCastException.
        /// permiso_nivel is parsed from its text instead. No exception is caught.
        /// </summary>
        public static List<Usuario> ListaUsuarios()
        {
            List<Usuario> users = new List<Usuario>();
            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                mySqlConnection.Open();
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerListaUsuarios", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);

                foreach (DataRow fila in dataSet.Tables[0].Rows)
                {
                    users.Add(new Usuario()
                    {
                        Id = (int)fila["id"],
                        Alias = (string)fila["usuario"],
                        Nombre = (string)fila["nombre"],
                        Nivel = int.Parse(fila["permiso_nivel"].ToString())
                    });
                }

                mySqlConnection.Close();
            }
            return users;
        }

        /// <summary>
        /// Builds a Captura for each row of buscarCaptura, holding its payment policy, purchase,
        /// client and a reduced supplier with only Id, Nombre and Tipo. Nothing is caught, so one
        /// row that fails to parse stops the whole load.
        /// </summary>
        public static List<Captura> obtenerCapturas()
        {
            List<Captura> capturas = new List<Captura>();
            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                mySqlConnection.Open();
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("buscarCaptura", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);
                foreach(DataRow row in dataSet.Tables[0].Rows)
                {
                    PolizaPago polizaPago = new PolizaPago();
                    // limite holds "N/A" when there is no deadline; Anticipo is then false and
                    // FechaLimite keeps its default. Any other value is converted to a date and
                    // sets Anticipo to true.
                    if (row["limite"].ToString() != "N/A")
                    {
                        polizaPago.FechaLimite = Convert.ToDateTime(row["limite"]);
                        polizaPago.Anticipo = true;
                    }
                    else
                    {
                        polizaPago.Anticipo = false;
                    }

                    polizaPago.Id = int.Parse(row["idpoliza"].ToString());
                    polizaPago.CantidadPagada = decimal.Parse(row["cantidadPagada"].ToString());

                    // Unlike obtenerClientes, the Cliente here gets SaldoAFavor but not
                    // Comentarios. Cancelada and Dolar use Convert.ToBoolean, which throws on a
                    // null column.
                    capturas.Add(new Captura()
                    {
                        Id = row["idcaptura"].ToString(),
                        Vendedor = row["nombreVendedor"].ToString(),
                        Cancelada = Convert.ToBoolean(row["cancelada"]),
                        Poliza = polizaPago,
                        Compra = new Compra()
                        {
                            Subtotal = decimal.Parse(row["subtotal"].ToString()),
                            Total = decimal.Parse(row["total"].ToString()),
                            Comentarios = row["comentarios"].ToString(),
                            Dolar = Convert.ToBoolean(row["dolar"]),
                            Id = int.Parse(row["idcompra"].ToString()),
                            NombreReservacion = row["reservacion"].ToString()
                        },

                        Cliente = new Cliente()
                        {
                            Matricula = row["matricula"].ToString(),
                            Adscripcion = row["adscripcion"].ToString(),
                            Nombre = row["nombre"].ToString(),
                            Direccion = row["direccion"].ToString(),
                            Telefono = row["telefono"].ToString(),
                            Celular = row["celular"].ToString(),
                            CodigoPostal = row["codigo"].ToString(),
                            Estado = row["estado"].ToString(),
                            Ciudad = row["ciudad"].ToString(),
                            Correo = row["correo"].ToString(),
                            CorreoExtra = row["correo_extra"].ToString(),
                            SaldoAFavor = decimal.Parse(row["saldoAFavor"].ToString())
                        },

                        Proveedor = new Proveedor()
                        {
                            Id = int.Parse(row["idproveedor"].ToString()),
                            Nombre = row["nombreProveedor"].ToString(),
                            Tipo = row["tipo"].ToString()
                        }
                    });

                    // The remaining balance is computed from the Captura just appended, once both
                    // Total and CantidadPagada are set. For example, a total of 1500 with 400 paid
                    // leaves 1100. When more than the total has been paid the result is negative,
                    // as the value is not limited.
                    var captura = capturas[capturas.Count - 1];
                    captura.Poliza.CantidadRestante = captura.Compra.Total - captura.Poliza.CantidadPagada;

                    
                }

                return capturas;
            }
        }

        /// <summary>
        /// Returns the cargos_extra amount for id. Each row overwrites cantidad, so with several
        /// rows the last one wins (rows 10 and 25 give 25). With no rows the result is 0, and a
        /// null value becomes an empty string that throws FormatException.
        /// </summary>
        public static decimal ObtenerCargosExtra(int id)
        {
            decimal cantidad = 0;
            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                mySqlConnection.Open();
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerCargoExtraMagni", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                mySqlDataAdapter.SelectCommand.Parameters.AddWithValue("_id", id);

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);

                foreach(DataRow row in dataSet.Tables[0].Rows)
                {                  
                    cantidad = decimal.Parse(row["cargos_extra"].ToString());     
                }
                
            }
            return cantidad;
        }

        /// <summary>
        /// Lists every client from buscarClientes with contact data and Comentarios; SaldoAFavor is
        /// not read here. Every column goes through ToString, so nulls become empty strings rather
        /// than errors.
        /// </summary>
        public static List<Cliente> obtenerClientes()
        {
            List<Cliente> clientes = new List<Cliente>();
            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                mySqlConnection.Open();
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("buscarClientes", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);

                foreach(DataRow row in dataSet.Tables[0].Rows)
                {
                    clientes.Add(new Cliente()
                    {
                        Matricula = row["matricula"].ToString(),
                        Adscripcion = row["adscripcion"].ToString(),
                        Nombre = row["nombre"].ToString(),
                        Direccion = row["direccion"].ToString(),
                        Telefono = row["telefono"].ToString(),
                        Celular = row["celular"].ToString(),
                        CodigoPostal = row["codigo"].ToString(),
                        Estado = row["estado"].ToString(),
                        Ciudad = row["ciudad"].ToString(),
                        Correo = row["correo"].ToString(),
                        CorreoExtra = row["correo_extra"].ToString(),
                        Comentarios = row["comentarios"].ToString()
                    });
                }
                mySqlConnection.Close();
            }
            return clientes;
        }

        /// <summary>
        /// Loads every sale from obtenerVentas as a Venta nesting a Captura (policy, purchase,
        /// client), the seller as a Usuario, and a supplier with only Nombre and Tipo. BuscarVentas
        /// maps the same columns in the same way, so a column change has to be made in both.
        /// </summary>
        public static List<Venta> ObtenerVentas()
        {
            List<Venta> ventas = new List<Venta>();
            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                mySqlConnection.Open();
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerVentas", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);

                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    PolizaPago polizaPago = new PolizaPago();

                    // As in obtenerCapturas, "N/A" means no deadline, but Anticipo is never set
                    // here and keeps whatever default PolizaPago gives it.
                    if(row["limite"].ToString() != "N/A")
                    {
                        polizaPago.FechaLimite = Convert.ToDateTime(row["limite"]);
                    }
                    

                    polizaPago.Id = int.Parse(row["idpoliza"].ToString());
                    // The purchase's tax list gets a single entry named "RA", whose amount is
                    // taken from the RA column. The full tax list of a purchase is read separately
                    // by obtenerImpuestosCompra.
                    var impuestosVenta = new List<Impuesto>();
                    var impuestoVenta = new Impuesto();
                    impuestoVenta.Nombre = "RA";
                    impuestoVenta.Cantidad = decimal.Parse(row["RA"].ToString());
                    impuestosVenta.Add(impuestoVenta);

                    // cantidadPendiente is taken as stored in saldoPendiente, not computed as
                    // Total minus the paid amount the way obtenerCapturas does.
                    ventas.Add(new Venta()
                    {
                        fechaVenta = Convert.ToDateTime(row["fechaCaptura"]),
                        cantidadPagada = decimal.Parse(row["cantidadPagada"].ToString()),
                        cantidadPendiente = decimal.Parse(row["saldoPendiente"].ToString()),
                        serviciosExtras = decimal.Parse(row["serviciosExtras"].ToString()),
                        cancelada = Convert.ToBoolean(row["cancelada"]),
                        cantidadProveedor = decimal.Parse(row["cantidadProveedor"].ToString()),
                        cantidadRA = decimal.Parse(row["cantidadRA"].ToString()),
                        captura = new Captura()
                        {
                            Id = row["referencia"].ToString(),
                            Poliza = polizaPago,
                            Compra = new Compra()
                            {
                                Subtotal = decimal.Parse(row["subtotal"].ToString()),
                                Total = decimal.Parse(row["total"].ToString()),
                                Comentarios = row["comentarios"].ToString(),
                                Dolar = Convert.ToBoolean(row["dolar"]),
                                Id = int.Parse(row["idcompra"].ToString()),
                                Impuestos = impuestosVenta
                            },

                            Cliente = new Cliente()
                            {
                                Matricula = row["matricula"].ToString(),
                                Adscripcion = row["adscripcion"].ToString(),
                                Nombre = row["nombreCliente"].ToString(),
                                Direccion = row["direccion"].ToString(),
                                Telefono = row["telefono"].ToString(),
                                Celular = row["celular"].ToString(),
                                CodigoPostal = row["codigo"].ToString(),
                                Estado = row["estado"].ToString(),
                                Ciudad = row["ciudad"].ToString(),
                                Correo = row["correo"].ToString(),
                                CorreoExtra = row["correo_extra"].ToString()
                            }
                        },
                        usuario = new Usuario()
                        {
                            Id = int.Parse(row["idusuario"].ToString()),
                            Nombre = row["nombreVendedor"].ToString(),
                            Alias = row["usuario"].ToString()
                        },

                        proveedor = new Proveedor()
                        {
                            Nombre = row["nombreProveedor"].ToString(),
                            Tipo = row["tipo"].ToString()
                        }
                    });
                }

            }

            return ventas;
        }

        /// <summary>
        /// Loads log entries and picks one Referencia per row. Columns are checked in a fixed order
        /// and each later match overwrites the earlier one: proveedor, then habitacion, then usref,
        /// then the tipo cases Capturas (referencia) and Cliente (nombreCliente). For example, a
        /// row with proveedor "A" and usref "B" gets "B". When nothing matches, Referencia keeps
        /// Bitacora's default.
        /// </summary>
        public static List<Bitacora> Bitacoras()
        {
            List<Bitacora> bitacoras = new List<Bitacora>();
            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                mySqlConnection.Open();
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerBitacoras", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);
                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    Bitacora bitacora = new Bitacora();
                    bitacora.Usuario = row["usuario"].ToString();
                    bitacora.Descripcion = row["descripcion"].ToString();
                    bitacora.Tipo = row["tipo"].ToString();
                    if (row["proveedor"].ToString() != "")
                    {
                        bitacora.Referencia = row["proveedor"].ToString();
                    }
                    if (row["habitacion"].ToString() != "")
                    {
                        bitacora.Referencia = row["habitacion"].ToString();
                    }
                    if (row["usref"].ToString() != "")
                    {
                        bitacora.Referencia = row["usref"].ToString();
                    }
                    if (row["tipo"].ToString() == "Capturas")
                    {
                        bitacora.Referencia = row["referencia"].ToString();
                    }
                    if (row["tipo"].ToString() == "Cliente")
                    {
                        bitacora.Referencia = row["nombreCliente"].ToString();
                    }

                    // fecha is cast directly, so it must arrive as DateTime; a null there throws
                    // InvalidCastException.
                    bitacora.Fecha = (DateTime)row["fecha"];

                    bitacoras.Add(bitacora);

                }
                mySqlConnection.Close();
            }

            return bitacoras;
        }

        /// <summary>
        /// Lists the passengers of a purchase. The connection is never opened here, because Fill
        /// opens and closes it for the call. Dates are cut to their first ten characters, so the
        /// text must be at least that long or Substring throws ArgumentOutOfRangeException.
        /// </summary>
        public static List<Pasajero> obtenerPasajerosId(int idCompra)
        {
            List<Pasajero> lista = new List<Pasajero>();

            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerPasajerosID", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                mySqlDataAdapter.SelectCommand.Parameters.AddWithValue("_idcompra", idCompra);

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);
                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    string regreso = "";
                    // An empty fecharegreso, including a null one, leaves Regreso as an empty
                    // string.
                    if (row["fecharegreso"].ToString() != "")
                    {
                        regreso = row["fecharegreso"].ToString().Substring(0, 10);
                    }

                    // Cantidad is parsed from text and Redondo goes through Convert.ToBoolean, so
                    // a null in either column throws and stops the whole list.
                    lista.Add(new Pasajero()
                    {
                        Nombre = row["nombre"].ToString(),
                        Tipo = row["tipo"].ToString(),
                        Asiento = row["asiento"].ToString(),
                        Cantidad = decimal.Parse(row["cantidad"].ToString()),
                        Origen = row["origen"].ToString(),
                        Destino = row["destino"].ToString(),
                        // "Fecha abierta" is longer than a date and is kept whole.
                        Salida = row["fechasalida"].ToString() == "Fecha abierta" ? "Fecha abierta" : row["fechasalida"].ToString().Substring(0, 10),
                        Regreso = regreso,
                        Redondo = Convert.ToBoolean(row["redondo"]),
                        Id = int.Parse(row["idpasajero"].ToString())

                    });

                }
            }
            return lista;
        }

        /// <summary>
        /// Lists the room reservations of a purchase, with extras and the pex, mnr and jnr counts.
        /// Llegada and Salida are first cut to ten characters. They are then replaced by
        /// GetFechaLlegada and GetFechaSalida, called on the element just added so that those
        /// methods see every field set by the initializer.
        /// </summary>
        public static List<Tarifa> obtenerReservacionesId(int idCompra)
        {
            List<Tarifa> lista = new List<Tarifa>();

            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerReservacionesId", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                mySqlDataAdapter.SelectCommand.Parameters.AddWithValue("_idcompra", idCompra);

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);
                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    // Every numeric column is parsed from its text, so a null in any of them
                    // throws FormatException and no list is returned.
                    lista.Add(new Tarifa()
                    {
                        Habitacion = row["habitacion"].ToString(),
                        ExtraAdultos = decimal.Parse(row["extra_adultos"].ToString()),
                        ExtraMenor = decimal.Parse(row["extra_menores"].ToString()),
                        ExtraJunior = decimal.Parse(row["extra_junior"].ToString()),
                        PEX = int.Parse(row["pex"].ToString()),
                        MNR = int.Parse(row["mnr"].ToString()),
                        JNR = int.Parse(row["jnr"].ToString()),
                        Llegada = row["llegada"].ToString().Substring(0, 10),
                        Salida = row["salida"].ToString().Substring(0, 10),
                        Noches = int.Parse(row["noches"].ToString()),
                        Precio = decimal.Parse(row["precio"].ToString()),
                        Total = decimal.Parse(row["total"].ToString()),
                        Id = int.Parse(row["idreservacion"].ToString())

                    });
                    lista[lista.Count - 1].Llegada = lista[lista.Count - 1].GetFechaLlegada();
                    lista[lista.Count - 1].Salida = lista[lista.Count - 1].GetFechaSalida();

                }
            }
            return lista;
        }

        /// <summary>
        /// Loads the taxes of a purchase. A zero porcentaje marks a fixed amount, which is stored
        /// through Cantidad. Any other value goes into Porcentaje, and the saved amount is written
        /// straight into the _cantidad field rather than through Cantidad. Example: porcentaje 0
        /// with cantidad 50 gives Cantidad 50, while porcentaje 16 with cantidad 160 gives
        /// Porcentaje 16 and _cantidad 160.
        /// </summary>
        public static List<Impuesto> obtenerImpuestosCompra(int idCompra)
        {
            List<Impuesto> lista = new List<Impuesto>();

            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerImpuestosCompra", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                mySqlDataAdapter.SelectCommand.Parameters.AddWithValue("_idcompra", idCompra);

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);
                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    Impuesto impuesto = new Impuesto();
                    impuesto.Nombre = row["nombre"].ToString();
                    impuesto.Agregar = Convert.ToBoolean(row["agregar"]);
                    if (decimal.Parse(row["porcentaje"].ToString()) == 0)
                    {
                        impuesto.Cantidad = decimal.Parse(row["cantidad"].ToString());
                    }
                    else
                    {
                        impuesto.Porcentaje = decimal.Parse(row["porcentaje"].ToString());
                        impuesto._cantidad = decimal.Parse(row["cantidad"].ToString());
                    }

                    lista.Add(impuesto);

                }
            }

            return lista;
        }

        /// <summary>
        /// Lists the extra services of a purchase, deriving the unit price from the stored total:
        /// total 300 with cantidad 3 gives Precio 100. A cantidad of 0 makes the decimal division
        /// throw DivideByZeroException.
        /// </summary>
        public static List<ServicioExtra> obtenerExtrasCompra(int idCompra)
        {
            List<ServicioExtra> lista = new List<ServicioExtra>();

            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerExtrasCompras", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                mySqlDataAdapter.SelectCommand.Parameters.AddWithValue("_idcompra", idCompra);

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);
                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    lista.Add(new ServicioExtra()
                    {
                        Nombre = row["nombre"].ToString(),
                        Cantidad = int.Parse(row["cantidad"].ToString()),
                        Precio = decimal.Parse(row["total"].ToString()) / int.Parse(row["cantidad"].ToString()),
                        Id = int.Parse(row["idextra"].ToString())
                    });
                }
            }

            return lista;
        }

        /// <summary>
        /// Loads tax amounts for all purchases in one call. Id holds idcompra, so all entries of
        /// the same purchase share one Id. An empty or null nombre is replaced by a single space,
        /// so no entry carries an empty name.
        /// </summary>
        public static List<Impuesto> obtenerTodosImpuestosCompras()
        {
            List<Impuesto> lista = new List<Impuesto>();
            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerTodosImpuestosCompra", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);
                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    string nombre;
                    if (row["nombre"].ToString() == "")
                    {
                        nombre = " ";
                    }
                    else
                    {
                        nombre = row["nombre"].ToString();
                    }
                    lista.Add(new Impuesto()
                    {
                        Id = int.Parse(row["idcompra"].ToString()),
                        Nombre = nombre,
                        Cantidad = decimal.Parse(row["cantidad"].ToString()),

                    });

                }
            }

            return lista;
        }

        /// <summary>
        /// Lists payments for the given id, sent as _id, each with its form, amount, date and
        /// policy id. fecha goes through Convert.ToDateTime of its text, so an empty or non-date
        /// value throws FormatException here, unlike in obtenerPagosTotales.
        /// </summary>
        public static List<Pagar> obtenerListaPagos(int id)
        {
            List<Pagar> lista = new List<Pagar>();
            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerListaPagosPorId", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                mySqlDataAdapter.SelectCommand.Parameters.AddWithValue("_id", id);

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);
                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    Pagar pago = new Pagar()
                    {
                        Id = int.Parse(row["idpago"].ToString()),
                        Forma = row["forma"].ToString(),
                        Cantidad = decimal.Parse(row["cantidad"].ToString()),
                        FechaPago = Convert.ToDateTime(row["fecha"].ToString()),
                        IdPoliza = int.Parse(row["idpoliza"].ToString())
                    };
                    lista.Add(pago);

                }
            }
            return lista;
        }

        /// <summary>
        /// Lists all payments with form, amount and policy id. A fecha whose text is "0" is treated
        /// as no date and leaves FechaPago at its default; any other text must parse as a date.
        /// </summary>
        public static List<Pagar> obtenerPagosTotales()
        {
            List<Pagar> lista = new List<Pagar>();
            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerPagosTotales", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);
                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    Pagar pago = new Pagar()
                    {
                        Forma = row["forma"].ToString(),
                        Cantidad = decimal.Parse(row["cantidad"].ToString()),
                        IdPoliza = int.Parse(row["idpoliza"].ToString())
                    };
                    if (row["fecha"].ToString() != "0")
                    {
                        pago.FechaPago = Convert.ToDateTime(row["fecha"].ToString());
                    }
                    lista.Add(pago);

                }
            }
            return lista;
        }

        /// <summary>
        /// Returns the first table of obtenerReportePagos as it is. A DataTable holds its rows in
        /// memory, so it stays usable after the using block disposes the connection.
        /// </summary>
        public static DataTable obtenerReportePagos()
        {
            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerReportePagos", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);

                return dataSet.Tables[0];
            }

            
        }

        /// <summary>
        /// Returns the fecha of the first row for the given capture id. Setting CommandType after
        /// adding the parameter works because both take effect only when Fill runs. No row makes
        /// Rows[0] throw, and the date text is parsed with the current culture.
        /// </summary>
        public static DateTime obtenerFechaCaptura(string DS)
        {
            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerFechaCaptura", mySqlConnection);
                mySqlDataAdapter.SelectCommand.Parameters.AddWithValue("_id", DS);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);
                return Convert.ToDateTime(dataSet.Tables[0].Rows[0]["fecha"].ToString());
            }
        }

        /// <summary>
        /// Loads only the id and name of each supplier, in procedure order, leaving every other
        /// Proveedor field at its default.
        /// </summary>
        public static List<Proveedor> ObtenerNombresProveedores()
        {
            List<Proveedor> lista = new List<Proveedor>();
            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                mySqlConnection.Open();
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("nombresProveedores", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);
                for (int i = 0; i < dataSet.Tables[0].Rows.Count; i++)
                {
                    Proveedor proveedor = new Proveedor
                    {
                        Id = int.Parse(dataSet.Tables[0].Rows[i]["idproveedor"].ToString()),
                        Nombre = dataSet.Tables[0].Rows[i]["nombre"].ToString(),
                    };

                    lista.Add(proveedor);
                }

                mySqlConnection.Close();
            }
            return lista;
        }

        /// <summary>
        /// Uses the same mapping as ObtenerVentas, but reads rows from obtenerVentasBuscar, with
        /// the caller's where text passed unchanged as the _whereClause parameter. This method
        /// applies no filtering of its own.
        /// </summary>
        public static List<Venta> BuscarVentas(string where)
        {
            List<Venta> ventas = new List<Venta>();
            using (MySqlConnection mySqlConnection = new MySqlConnection(ConnectionString.GetString()))
            {
                mySqlConnection.Open();
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerVentasBuscar", mySqlConnection);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                mySqlDataAdapter.SelectCommand.Parameters.AddWithValue("_whereClause", where);

                DataSet dataSet = new DataSet();

                mySqlDataAdapter.Fill(dataSet);

                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    PolizaPago polizaPago = new PolizaPago();

                    // Anticipo is not set here either; only the deadline date is read, and only
                    // when limite is not "N/A".
                    if (row["limite"].ToString() != "N/A")
                    {
                        polizaPago.FechaLimite = Convert.ToDateTime(row["limite"]);
                    }


                    polizaPago.Id = int.Parse(row["idpoliza"].ToString());
                    var impuestosVenta = new List<Impuesto>();
                    var impuestoVenta = new Impuesto();
                    impuestoVenta.Nombre = "RA";
                    impuestoVenta.Cantidad = decimal.Parse(row["RA"].ToString());
                    impuestosVenta.Add(impuestoVenta);

                    ventas.Add(new Venta()
                    {
                        fechaVenta = Convert.ToDateTime(row["fechaCaptura"]),
                        cantidadPagada = decimal.Parse(row["cantidadPagada"].ToString()),
                        cantidadPendiente = decimal.Parse(row["saldoPendiente"].ToString()),
                        serviciosExtras = decimal.Parse(row["serviciosExtras"].ToString()),
                        cancelada = Convert.ToBoolean(row["cancelada"]),
                        cantidadProveedor = decimal.Parse(row["cantidadProveedor"].ToString()),
                        cantidadRA = decimal.Parse(row["cantidadRA"].ToString()),
                        captura = new Captura()
                        {
                            Id = row["referencia"].ToString(),
                            Poliza = polizaPago,
                            Compra = new Compra()
                            {
                                Subtotal = decimal.Parse(row["subtotal"].ToString()),
                                Total = decimal.Parse(row["total"].ToString()),
                                Comentarios = row["comentarios"].ToString(),
                                Dolar = Convert.ToBoolean(row["dolar"]),
                                Id = int.Parse(row["idcompra"].ToString()),
                                Impuestos = impuestosVenta
                            },

                            Cliente = new Cliente()
                            {
                                Matricula = row["matricula"].ToString(),
                                Adscripcion = row["adscripcion"].ToString(),
                                Nombre = row["nombreCliente"].ToString(),
                                Direccion = row["direccion"].ToString(),
                                Telefono = row["telefono"].ToString(),
                                Celular = row["celular"].ToString(),
                                CodigoPostal = row["codigo"].ToString(),
                                Estado = row["estado"].ToString(),
                                Ciudad = row["ciudad"].ToString(),
                                Correo = row["correo"].ToString(),
                                CorreoExtra = row["correo_extra"].ToString()
                            }
                        },
                        usuario = new Usuario()
                        {
                            Id = int.Parse(row["idusuario"].ToString()),
                            Nombre = row["nombreVendedor"].ToString(),
                            Alias = row["usuario"].ToString()
                        },

                        proveedor = new Proveedor()
                        {
                            Nombre = row["nombreProveedor"].ToString(),
                            Tipo = row["tipo"].ToString()
                        }
                    });
                }

                mySqlConnection.Close();
            }

            return ventas;
        }
    }
}
