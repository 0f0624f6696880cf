/*
 * Saves purchase captures and related account changes through MySQL stored procedures. Each public
 * method opens its own connection from ConnectionString.GetString() and passes its arguments as
 * named parameters. GuardarCaptura is the main path: it reads type-specific fields from the
 * purchase and either creates compra and poliza rows, taking their returned ids, or clears and
 * rewrites an existing capture. It then writes payments through NuevoPago, followed by taxes,
 * passengers, hotel rates, extras and the captura row. NuevoPago also serves later payment edits,
 * and in that mode it calls ModificarPasajeros, ModificarServicioExtra and ModificarTotalCaptura.
 * No transaction spans these calls, so an exception partway leaves the earlier writes in the
 * database.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using Lorleza.classes.compras;

namespace Lorleza.classes.funciones
{
    /// <summary>
    /// Holds no fields, so calls share nothing except the database itself.
    /// </summary>
    public static class GuardarDatos
    {
        /// <summary>
        /// The id argument is used as the capture key only when modificacion is false; on
        /// modification, captura.Id is used throughout instead. The steps run in a fixed order:
        /// compra and poliza, then payments, then taxes and type-specific rows, and the captura row
        /// last.
        /// </summary>
        public static void GuardarCaptura(string id, Captura captura, bool modificacion, string dsAnterior)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                conn.Open();
                // These start as the ids already on the objects. The insert path replaces both
                // with ids returned by the procedures. The modification path keeps the poliza id
                // and replaces the compra id with the one from modificarCompra.
                int tempcompraId = captura.Compra.Id;
                int tempPolizaId = captura.Poliza.Id;
                string tempo, tempd, tempr, tempres;
                decimal tempCE = 0;

                // The cast throws InvalidCastException for anything other than a CompraPasaje or a
                // subclass of it. The catch turns that into an empty origin and empty dates, which
                // the code below sends as null parameters.
                try
                {
                    tempo = ((CompraPasaje)captura.Compra).Origen;
                    tempd = ((CompraPasaje)captura.Compra).Salida;
                    tempr = ((CompraPasaje)captura.Compra).Regreso;
                }
                catch
                {
                    // All three are set to empty together, so a failed cast never leaves one of
                    // them unassigned for the Length checks below.
                    tempr = tempd = tempo = "";
                }

                try
                {
                    // Only a CompraHotel yields a reservation here; any other type leaves tempres
                    // empty.
                    tempres = ((CompraHotel)captura.Compra).Reservacion;
                }
                catch
                {
                    tempres = "";
                }

                // This runs after the hotel block, so for a CompraOpera its Nombre overwrites
                // tempres and is sent as _reservacion. If the cast fails, tempres keeps its
                // earlier value and tempCE stays 0.
                try
                {
                    tempres = ((CompraOpera)captura.Compra).Nombre;
                    tempCE = ((CompraOpera)captura.Compra).CargosExtra;
                }
                catch
                {
                }

                // New capture: both the compra and the poliza must exist first, because the
                // captura row inserted at the end references their ids.
                if (!modificacion)
                {
                    //insertar compra
                    MySqlDataAdapter comando = new MySqlDataAdapter("_nuevaCompra", conn);
                    comando.SelectCommand.CommandType = CommandType.StoredProcedure;
                    // This is the caller-supplied id, not captura.Id.
                    comando.SelectCommand.Parameters.AddWithValue("_idcaptura", id);
                    comando.SelectCommand.Parameters.AddWithValue("_reservacion", tempres);
                    comando.SelectCommand.Parameters.AddWithValue("_subtotal", captura.Compra.Subtotal);
                    comando.SelectCommand.Parameters.AddWithValue("_total", captura.Compra.Total);
                    comando.SelectCommand.Parameters.AddWithValue("_cargos_extra", tempCE);
                    comando.SelectCommand.Parameters.AddWithValue("_comentarios", captura.Compra.Comentarios);
                    comando.SelectCommand.Parameters.AddWithValue("_dolar", captura.Compra.Dolar);
                    comando.SelectCommand.Parameters.AddWithValue("_origen", tempo);
                    comando.SelectCommand.Parameters.AddWithValue("_destino", captura.Compra.Destino);

                    // Only the first ten characters reach the procedure. A non-empty value shorter
                    // than ten characters makes Substring throw ArgumentOutOfRangeException.
                    if (tempd.Length != 0)
                    {
                        comando.SelectCommand.Parameters.AddWithValue("_salida", tempd.Substring(0, 10));
                    }
                    else
                    {
                        comando.SelectCommand.Parameters.AddWithValue("_salida", null);
                    }
                    if (tempr.Length != 0)
                    {
                        comando.SelectCommand.Parameters.AddWithValue("_regreso", tempr.Substring(0, 10));
                    }
                    else
                    {
                        comando.SelectCommand.Parameters.AddWithValue("_regreso", null);
                    }
                    DataSet tablaId = new DataSet();
                    comando.Fill(tablaId);
                    // The procedure returns the new compra id in column id of its first row. An
                    // empty result makes Rows[0] throw, and a non-numeric value makes int.Parse
                    // throw.
                    tempcompraId = int.Parse(tablaId.Tables[0].Rows[0]["id"].ToString());

                    //insertar poliza
                    comando = new MySqlDataAdapter("_nuevaPoliza", conn);
                    comando.SelectCommand.CommandType = CommandType.StoredProcedure;
                    // The poliza is created under the same capture id as the compra.
                    comando.SelectCommand.Parameters.AddWithValue("_id", id);
                    // DateTime.MinValue means no deadline was set and is stored as null. Otherwise
                    // the text is dd/MM/yyyy whatever the machine's regional settings, as the
                    // procedure reads it.
                    if (captura.Poliza.FechaLimite != DateTime.MinValue)
                    {
                        comando.SelectCommand.Parameters.AddWithValue("_limite", captura.Poliza.FechaLimite.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        comando.SelectCommand.Parameters.AddWithValue("_limite", null);
                    }
                    tablaId = new DataSet();
                    comando.Fill(tablaId);
                    // The new poliza id is read the same way as the compra id above and is then
                    // used for payments and for the captura row.
                    tempPolizaId = int.Parse(tablaId.Tables[0].Rows[0]["id"].ToString());
                }

                // In both paths, payments are written before the taxes, type-specific rows and the
                // captura row. They use the new poliza id, or captura.Poliza.Id on modification.
                // Because nuevoPago is false here, NuevoPago only inserts unlinked payments and
                // then sets the client's balance.
                NuevoPago(captura, tempPolizaId, false, modificacion);

                if (modificacion)
                {
                    // This runs after NuevoPago and before modificarCompra and the insert loops
                    // below, so those loops add their rows after borrarCaptura has run for this
                    // capture.
                    BorrarRegistrosCaptura(captura.Id);

                    // Sends the same parameters as _nuevaCompra but is keyed by captura.Id.
                    MySqlDataAdapter comando = new MySqlDataAdapter("modificarCompra", conn);
                    comando.SelectCommand.CommandType = CommandType.StoredProcedure;
                    comando.SelectCommand.Parameters.AddWithValue("_idcaptura", captura.Id);
                    comando.SelectCommand.Parameters.AddWithValue("_reservacion", tempres);
                    comando.SelectCommand.Parameters.AddWithValue("_subtotal", captura.Compra.Subtotal);
                    comando.SelectCommand.Parameters.AddWithValue("_total", captura.Compra.Total);
                    comando.SelectCommand.Parameters.AddWithValue("_cargos_extra", tempCE);
                    comando.SelectCommand.Parameters.AddWithValue("_comentarios", captura.Compra.Comentarios);
                    comando.SelectCommand.Parameters.AddWithValue("_dolar", captura.Compra.Dolar);
                    comando.SelectCommand.Parameters.AddWithValue("_origen", tempo);
                    comando.SelectCommand.Parameters.AddWithValue("_destino", captura.Compra.Destino);

                    if (tempd.Length != 0)
                    {
                        comando.SelectCommand.Parameters.AddWithValue("_salida", tempd.Substring(0, 10));
                    }
                    else
                    {
                        comando.SelectCommand.Parameters.AddWithValue("_salida", null);
                    }
                    if (tempr.Length != 0)
                    {
                        comando.SelectCommand.Parameters.AddWithValue("_regreso", tempr.Substring(0, 10));
                    }
                    else
                    {
                        comando.SelectCommand.Parameters.AddWithValue("_regreso", null);
                    }
                    DataSet tablaId = new DataSet();
                    comando.Fill(tablaId);
                    // This procedure returns the compra id in column idcompra rather than id. The
                    // returned value becomes the link for every row inserted below.
                    tempcompraId = int.Parse(tablaId.Tables[0].Rows[0]["idcompra"].ToString());
                }

                //insertar impuestos de la compra
                for (int i = 0; i < captura.Compra.Impuestos.Count; i++)
                {
                    // One _nuevoImpuesto call is made per tax, each linked to tempcompraId. An
                    // empty tax list writes nothing.
                    MySqlCommand cmd = new MySqlCommand("_nuevoImpuesto", conn)
                    {
                        CommandType = CommandType.StoredProcedure
                    };
                    cmd.Parameters.AddWithValue("_nombre", captura.Compra.Impuestos[i].Nombre);
                    cmd.Parameters.AddWithValue("_porcentaje", captura.Compra.Impuestos[i].Porcentaje);
                    cmd.Parameters.AddWithValue("_cantidad", captura.Compra.Impuestos[i].Cantidad);
                    cmd.Parameters.AddWithValue("_idcompra", tempcompraId);
                    cmd.Parameters.AddWithValue("_agregar", captura.Compra.Impuestos[i].Agregar);

                    cmd.ExecuteNonQuery();
                }

                // Compares the exact runtime type name, so unlike the casts at the top, a subclass
                // of CompraPasaje does not match here.
                if (captura.Compra.GetType().Name == "CompraPasaje")
                {
                    // Each passenger becomes one _nuevoPasaje row under the compra id. Its own
                    // dates are sent as stored, not cut to ten characters like the compra's dates.
                    for (int i = 0; i < ((CompraPasaje)captura.Compra).Pasajeros.Count; i++)
                    {
                        MySqlCommand cmd = new MySqlCommand("_nuevoPasaje", conn)
                        {
                            CommandType = CommandType.StoredProcedure
                        };
                        cmd.Parameters.AddWithValue("_nombre", ((CompraPasaje)captura.Compra).Pasajeros[i].Nombre);
                        cmd.Parameters.AddWithValue("_tipo", ((CompraPasaje)captura.Compra).Pasajeros[i].Tipo);
                        cmd.Parameters.AddWithValue("_asiento", ((CompraPasaje)captura.Compra).Pasajeros[i].Asiento);
                        cmd.Parameters.AddWithValue("_cantidad", ((CompraPasaje)captura.Compra).Pasajeros[i].Cantidad);
                        cmd.Parameters.AddWithValue("_origen", ((CompraPasaje)captura.Compra).Pasajeros[i].Origen);
                        cmd.Parameters.AddWithValue("_destino", ((CompraPasaje)captura.Compra).Pasajeros[i].Destino);
                        cmd.Parameters.AddWithValue("_fechaSalida", ((CompraPasaje)captura.Compra).Pasajeros[i].Salida);
                        cmd.Parameters.AddWithValue("_fechaRegreso", ((CompraPasaje)captura.Compra).Pasajeros[i].Regreso);
                        cmd.Parameters.AddWithValue("_redondo", ((CompraPasaje)captura.Compra).Pasajeros[i].Redondo);
                        cmd.Parameters.AddWithValue("_idcompra", tempcompraId);
                        cmd.ExecuteNonQuery();
                    }
                }

                if (captura.Compra.GetType().Name == "CompraHotel")
                {
                    // One _nuevaReservacion row is written per rate, all under the same compra id.
                    for (int i = 0; i < ((CompraHotel)captura.Compra).Tarifas.Count; i++)
                    {
                        MySqlCommand cmd = new MySqlCommand("_nuevaReservacion", conn)
                        {
                            CommandType = CommandType.StoredProcedure
                        };
                        cmd.Parameters.AddWithValue("_habitacion", ((CompraHotel)captura.Compra).Tarifas[i].Habitacion);
                        cmd.Parameters.AddWithValue("_extra_adultos", ((CompraHotel)captura.Compra).Tarifas[i].ExtraAdultos);
                        cmd.Parameters.AddWithValue("_extra_menores", ((CompraHotel)captura.Compra).Tarifas[i].ExtraMenor);
                        cmd.Parameters.AddWithValue("_extra_junior", ((CompraHotel)captura.Compra).Tarifas[i].ExtraJunior);
                        cmd.Parameters.AddWithValue("_pex", ((CompraHotel)captura.Compra).Tarifas[i].PEX);
                        cmd.Parameters.AddWithValue("_mnr", ((CompraHotel)captura.Compra).Tarifas[i].MNR);
                        cmd.Parameters.AddWithValue("_jnr", ((CompraHotel)captura.Compra).Tarifas[i].JNR);
                        // Llegada and Salida are cut to ten characters with no empty check, so a
                        // rate whose date is null or shorter than ten characters throws.
                        cmd.Parameters.AddWithValue("_llegada", ((CompraHotel)captura.Compra).Tarifas[i].Llegada.Substring(0, 10));
                        cmd.Parameters.AddWithValue("_salida", ((CompraHotel)captura.Compra).Tarifas[i].Salida.Substring(0, 10));
                        cmd.Parameters.AddWithValue("_noches", ((CompraHotel)captura.Compra).Tarifas[i].Noches);
                        cmd.Parameters.AddWithValue("_precio", ((CompraHotel)captura.Compra).Tarifas[i].Precio);
                        cmd.Parameters.AddWithValue("_total", ((CompraHotel)captura.Compra).Tarifas[i].Total);
                        cmd.Parameters.AddWithValue("_idcompra", tempcompraId);
                        cmd.ExecuteNonQuery();
                    }

                    // Extras are inserted after the rates, again one call per item and linked to
                    // tempcompraId.
                    for (int i = 0; i < ((CompraHotel)captura.Compra).Extras.Count; i++)
                    {
                        MySqlCommand cmd = new MySqlCommand("_nuevoExtra", conn)
                        {
                            CommandType = CommandType.StoredProcedure
                        };
                        cmd.Parameters.AddWithValue("_nombre", ((CompraHotel)captura.Compra).Extras[i].Nombre);
                        cmd.Parameters.AddWithValue("_cantidad", ((CompraHotel)captura.Compra).Extras[i].Cantidad);
                        cmd.Parameters.AddWithValue("_total", ((CompraHotel)captura.Compra).Extras[i].Total);
                        cmd.Parameters.AddWithValue("_idcompra", tempcompraId);
                        cmd.ExecuteNonQuery();
                    }
                }

                if (captura.Compra.GetType().Name == "CompraOpera")
                {
                    // InsertItems receives the compra id and is skipped entirely when HasItems
                    // returns false.
                    if (((CompraOpera)captura.Compra).HasItems())
                    {
                        ((CompraOpera)captura.Compra).InsertItems(tempcompraId);
                    }
                }

                // Written last because it links the capture id, client, provider, poliza and
                // compra ids gathered in the earlier steps.
                if (!modificacion)
                {
                    //insertar captura
                    MySqlCommand cmd = new MySqlCommand("_nuevaCaptura", conn)
                    {
                        CommandType = CommandType.StoredProcedure
                    };
                    cmd.Parameters.AddWithValue("_idcaptura", id);
                    // The client's Matricula is sent as the client id. NuevoPago passes the same
                    // value to ActualizarSaldoAFavor.
                    cmd.Parameters.AddWithValue("_idcliente", captura.Cliente.Matricula);
                    cmd.Parameters.AddWithValue("_idproveedor", captura.Compra.Proveedor.Id);
                    cmd.Parameters.AddWithValue("_idpoliza", tempPolizaId);
                    cmd.Parameters.AddWithValue("_idcompra", tempcompraId);
                    cmd.Parameters.AddWithValue("_vendedor", captura.Vendedor);
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    // On modification only the user and the deadline are sent; the poliza and
                    // compra links are not passed again.
                    MySqlCommand cmd = new MySqlCommand("modificarCaptura", conn)
                    {
                        CommandType = CommandType.StoredProcedure
                    };
                    cmd.Parameters.AddWithValue("_idcaptura", captura.Id);
                    cmd.Parameters.AddWithValue("_usuario", captura.Vendedor);
                    if (captura.Poliza.FechaLimite != DateTime.MinValue)
                    {
                        // Here the deadline is sent as a DateTime value, not as the dd/MM/yyyy
                        // text sent to _nuevaPoliza. DateTime.MinValue still maps to null.
                        cmd.Parameters.AddWithValue("_limite", captura.Poliza.FechaLimite);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("_limite", null);
                    }
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }

        public static void GuardarNombreUsuario(int id, string nombre, int send)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                conn.Open();
                // Updates the user identified by id with the given name and passes send unchanged
                // as _sendid.
                MySqlCommand cmd = new MySqlCommand("actualizarNombreUsuario", conn)
                {
                    CommandType = CommandType.StoredProcedure
                };
                cmd.Parameters.AddWithValue("_uid", id);
                cmd.Parameters.AddWithValue("_nombre", nombre);
                cmd.Parameters.AddWithValue("_sendid", send);
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        public static void GuardarContrasenaUsuario(int id, string pass, int send)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                conn.Open();
                // The password text is passed exactly as received, with no transformation in this
                // method.
                MySqlCommand cmd = new MySqlCommand("actualizarContrasenaUsuario", conn)
                {
                    CommandType = CommandType.StoredProcedure
                };
                cmd.Parameters.AddWithValue("_uid", id);
                cmd.Parameters.AddWithValue("_pass", pass);
                cmd.Parameters.AddWithValue("_sendid", send);
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        public static void NuevoUsuario(Usuario usuario, string pass, int send)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                conn.Open();
                // The name, alias and level come from usuario, while the password arrives as a
                // separate argument. Nothing is read back from the procedure.
                MySqlCommand cmd = new MySqlCommand("nuevoUsuario", conn)
                {
                    CommandType = CommandType.StoredProcedure
                };
                cmd.Parameters.AddWithValue("_nombre", usuario.Nombre);
                cmd.Parameters.AddWithValue("_user", usuario.Alias);
                cmd.Parameters.AddWithValue("_pass", pass);
                cmd.Parameters.AddWithValue("_permiso", usuario.Nivel);
                cmd.Parameters.AddWithValue("_send", send);
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        public static void CancelarCapturaDevolucion(string idCaptura, int usuario, int idCliente, string razon, decimal efectivo)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                conn.Open();
                // Cancels the capture with a cash refund: the amount goes as _efectivo and the
                // reason as _comentarios.
                MySqlCommand cmd = new MySqlCommand("cancelarCapturaDevolucion", conn)
                {
                    CommandType = CommandType.StoredProcedure
                };
                cmd.Parameters.AddWithValue("_idcaptura", idCaptura);
                cmd.Parameters.AddWithValue("_usuario", usuario);
                cmd.Parameters.AddWithValue("_idcliente", idCliente);
                cmd.Parameters.AddWithValue("_comentarios", razon);
                cmd.Parameters.AddWithValue("_efectivo", efectivo);
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        public static void CancelarCapturaSaldoFavor(string idCaptura, int usuario, int idCliente, decimal saldoAFavor, string razon)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                conn.Open();
                // Counterpart of CancelarCapturaDevolucion that sends the amount as
                // _cantidadAFavor instead of a cash amount. Its parameter order also differs, with
                // the amount coming before the reason.
                MySqlCommand cmd = new MySqlCommand("cancelarCapturaSaldoFavor", conn)
                {
                    CommandType = CommandType.StoredProcedure
                };
                cmd.Parameters.AddWithValue("_idcaptura", idCaptura);
                cmd.Parameters.AddWithValue("_usuario", usuario);
                cmd.Parameters.AddWithValue("_idcliente", idCliente);
                cmd.Parameters.AddWithValue("_cantidadAFavor", saldoAFavor);
                cmd.Parameters.AddWithValue("_comentarios", razon);
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        public static void CambiarAliasUsuario(int id, string alias, int send)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                conn.Open();
                // Passes the user id as _id here, unlike the name and password updates, which use
                // _uid.
                MySqlCommand cmd = new MySqlCommand("actualizarAliasUsuario", conn)
                {
                    CommandType = CommandType.StoredProcedure
                };
                cmd.Parameters.AddWithValue("_id", id);
                cmd.Parameters.AddWithValue("_alias", alias);
                cmd.Parameters.AddWithValue("_send", send);
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        public static void CambiarPermisoUsuario(int id, int valor, int send)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                conn.Open();
                // The new level is sent as a plain int under _permiso.
                MySqlCommand cmd = new MySqlCommand("actualizarPermisoUsuario", conn)
                {
                    CommandType = CommandType.StoredProcedure
                };
                cmd.Parameters.AddWithValue("_id", id);
                cmd.Parameters.AddWithValue("_permiso", valor);
                cmd.Parameters.AddWithValue("_send", send);
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        public static void ModificarTotalCaptura(string idCaptura, decimal subtotal, decimal total, string comentarios)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                conn.Open();
                // Calls modificarTotalCompra keyed by the capture id rather than the compra id.
                // NuevoPago calls it after updating taxes and services.
                MySqlCommand cmd = new MySqlCommand("modificarTotalCompra", conn)
                {
                    CommandType = CommandType.StoredProcedure
                };
                cmd.Parameters.AddWithValue("_idcaptura", idCaptura);
                cmd.Parameters.AddWithValue("_subtotal", subtotal);
                cmd.Parameters.AddWithValue("_total", total);
                cmd.Parameters.AddWithValue("_comentarios", comentarios);
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        public static void GuardarNuevoPago(string idCaptura, DateTime? limite, int usuario, string formaPago, decimal cantidad)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                conn.Open();
                // Sends the capture id and the user to guardarNuevoPago.
                MySqlCommand cmd = new MySqlCommand("guardarNuevoPago", conn)
                {
                    CommandType = CommandType.StoredProcedure
                };
                cmd.Parameters.AddWithValue("_idCaptura", idCaptura);
                cmd.Parameters.AddWithValue("_usuario", usuario);
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        /// <summary>
        /// Sends the client's credit balance as cantidad. The stored procedure sets the balance to
        /// that value.
        /// </summary>
        public static void ActualizarSaldoAFavor(string idCliente, decimal cantidad)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand("actualizarSaldoAFavor", conn)
                {
                    CommandType = CommandType.StoredProcedure
                };
                cmd.Parameters.AddWithValue("_idcliente", idCliente);
                cmd.Parameters.AddWithValue("_cantidad", cantidad);
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        /// <summary>
        /// Opens its own connection, separate from any connection held by GuardarCaptura. It always
        /// inserts unlinked payments and sets the client's balance. The update block runs only when
        /// nuevoPago is true.
        /// </summary>
        public static void NuevoPago(Captura captura, int polizaId, bool nuevoPago, bool modificacion)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                conn.Open();
                //insertar pagos
                for (int i = 0; i < captura.Poliza.ListaPagos.Count; i++)
                {
                    // Only payments whose IdPoliza is 0 are inserted, each linked to polizaId.
                    // This method does not change IdPoliza on the payments it inserts.
                    if (captura.Poliza.ListaPagos[i].IdPoliza == 0)
                    {
                        MySqlCommand cmd = new MySqlCommand("_nuevoPago", conn)
                        {
                            CommandType = CommandType.StoredProcedure
                        };
                        cmd.Parameters.AddWithValue("_forma", captura.Poliza.ListaPagos[i].Forma);
                        cmd.Parameters.AddWithValue("_cantidad", captura.Poliza.ListaPagos[i].Cantidad);
                        cmd.Parameters.AddWithValue("_idPoli", polizaId);
                        cmd.ExecuteNonQuery();
                    }
                }

                // GuardarCaptura passes false, so this block runs only for callers that pass true.
                if (nuevoPago)
                {
                    //actualizar impuestos de la compra
                    for (int i = 0; i < captura.Compra.Impuestos.Count; i++)
                    {
                        MySqlCommand cmd = new MySqlCommand("modificarImpuestoCompra", conn)
                        {
                            CommandType = CommandType.StoredProcedure
                        };
                        cmd.Parameters.AddWithValue("_nombre", captura.Compra.Impuestos[i].Nombre);
                        cmd.Parameters.AddWithValue("_porcentaje", captura.Compra.Impuestos[i].Porcentaje);
                        cmd.Parameters.AddWithValue("_cantidad", captura.Compra.Impuestos[i].Cantidad);
                        // Taxes are updated under the id already on captura.Compra, not under an
                        // id returned by a procedure.
                        cmd.Parameters.AddWithValue("_idcompra", captura.Compra.Id);
                        cmd.Parameters.AddWithValue("_agregar", captura.Compra.Impuestos[i].Agregar);

                        cmd.ExecuteNonQuery();
                    }

                    //actualizar pasajeros si es vuelo/autobus
                    if (captura.Proveedor.Tipo == "Aerolinea" || captura.Proveedor.Tipo == "Autobuses")
                    {
                        // The branch is chosen by captura.Proveedor.Tipo, not by the compra's
                        // type. If Tipo is Aerolinea or Autobuses but the compra is not a
                        // CompraPasaje, the cast throws InvalidCastException.
                        ModificarPasajeros((CompraPasaje)captura.Compra);
                    }

                    //actualizar tarifas si es hotel
                    if (captura.Proveedor.Tipo == "Hotel")
                    {
                        // For hotels only the extras are updated; ModificarServicioExtra does not
                        // touch the rates.
                        ModificarServicioExtra((CompraHotel)captura.Compra);
                    }

                    //Actualizar total de compra
                    ModificarTotalCaptura(captura.Id, captura.Compra.Subtotal, captura.Compra.Total, captura.Compra.Comentarios);

                    // Records the payment for the capture and seller after the tax, service and
                    // total updates have run.
                    MySqlCommand comando = new MySqlCommand("bitacoraPago", conn)
                    {
                        CommandType = CommandType.StoredProcedure
                    };
                    comando.Parameters.AddWithValue("_idcaptura", captura.Id);
                    comando.Parameters.AddWithValue("_usuario", captura.Vendedor);
                    comando.ExecuteNonQuery();
                }
                conn.Close();
                // Runs on every call, after this method's connection is closed. It opens its own
                // connection and stores the in-memory SaldoAFavor as the client's balance.
                ActualizarSaldoAFavor(captura.Cliente.Matricula, captura.Cliente.SaldoAFavor);
            }
        }

        /// <summary>
        /// Updates each existing extra by its Id. It neither inserts nor deletes extras, so an
        /// empty list sends nothing.
        /// </summary>
        public static void ModificarServicioExtra(CompraHotel compra)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                conn.Open();
                foreach (ServicioExtra se in compra.Extras)
                {
                    MySqlCommand comando = new MySqlCommand("modificarExtrasCompra", conn)
                    {
                        CommandType = CommandType.StoredProcedure
                    };
                    comando.Parameters.AddWithValue("_idextra", se.Id);
                    comando.Parameters.AddWithValue("_nombre", se.Nombre);
                    comando.Parameters.AddWithValue("_cantidad", se.Cantidad);
                    comando.Parameters.AddWithValue("_total", se.Total);
                    comando.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Updates each passenger by its Id, one modificarPasajeros call per passenger. Rows for
        /// passengers that are not in the list are left as they are.
        /// </summary>
        public static void ModificarPasajeros(CompraPasaje compra)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                conn.Open();
                foreach (Pasajero p in compra.Pasajeros)
                {
                    MySqlCommand comando = new MySqlCommand("modificarPasajeros", conn)
                    {
                        CommandType = CommandType.StoredProcedure
                    };
                    comando.Parameters.AddWithValue("_nombre", p.Nombre);
                    comando.Parameters.AddWithValue("_tipo", p.Tipo);
                    comando.Parameters.AddWithValue("_cantidad", p.Cantidad);
                    comando.Parameters.AddWithValue("_origen", p.Origen);
                    comando.Parameters.AddWithValue("_destino", p.Destino);
                    comando.Parameters.AddWithValue("_fechasalida", p.Salida);
                    comando.Parameters.AddWithValue("_fecharegreso", p.Regreso);
                    comando.Parameters.AddWithValue("_redondo", p.Redondo);
                    comando.Parameters.AddWithValue("_idpasajero", p.Id);
                    comando.Parameters.AddWithValue("_asiento", p.Asiento);
                    comando.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Sends the provider amount and the cantidadRA amount for one capture in a single call.
        /// </summary>
        public static void GuardarDevolucion(decimal cantidadProveedor, decimal cantidadRA, string idCaptura)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                conn.Open();
                MySqlCommand comando = new MySqlCommand("guardarDevolucion", conn)
                {
                    CommandType = CommandType.StoredProcedure
                };
                comando.Parameters.AddWithValue("_cantidadProveedor", cantidadProveedor);
                comando.Parameters.AddWithValue("_cantidadRA", cantidadRA);
                comando.Parameters.AddWithValue("_idcaptura", idCaptura);
                comando.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// DS is passed as the capture id to borrarCaptura. GuardarCaptura calls this on
        /// modification before it re-inserts the capture's rows.
        /// </summary>
        public static void BorrarRegistrosCaptura(string DS)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                conn.Open();
                MySqlCommand comando = new MySqlCommand("borrarCaptura", conn)
                {
                    CommandType = CommandType.StoredProcedure
                };
                comando.Parameters.AddWithValue("_idCaptura", DS);
                comando.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The poliza, compra and capture ids all come from captura. The amount, comments and
        /// method come from devolucion, and the acting user is passed separately.
        /// </summary>
        public static void GuardarDevolucionParcial(Captura captura, Devolver devolucion, int usuario)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
            {
                conn.Open();
                MySqlCommand comando = new MySqlCommand("guardarDevolucionParcial", conn)
                {
                    CommandType = CommandType.StoredProcedure
                };
                comando.Parameters.AddWithValue("_cantidad", devolucion.Cantidad);
                comando.Parameters.AddWithValue("_comentarios", devolucion.Comentarios);
                comando.Parameters.AddWithValue("_metodoDev", devolucion.Metodo);
                comando.Parameters.AddWithValue("_usuario", usuario);
                comando.Parameters.AddWithValue("_idPoliza", captura.Poliza.Id);
                comando.Parameters.AddWithValue("_idCompra", captura.Compra.Id);
                comando.Parameters.AddWithValue("_idCaptura", captura.Id);
                comando.ExecuteNonQuery();
                conn.Close();
            }
        }
    }
}
