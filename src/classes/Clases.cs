/*
 * Data classes backed by MySQL stored procedures for a log of actions, sales captures and a
 * per-provider analytic report, plus plain holders for refunds, sales and room-rate seasons. Each
 * query method opens its own connection from ConnectionString.GetString(), fills a DataSet from a
 * stored procedure and maps every row of the first table into new objects. The counting and paging
 * methods are meant to work together: the count gives the total rows, and Pagina turns a page
 * number and page size into a row offset. Bitacora and Captura catch every failure, show a message
 * box and return what they have, while RepRow.ObtenerLista lets exceptions reach the caller.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;

namespace Lorleza.classes
{
    /// <summary>
    /// One log entry as returned by the log procedures, with every text column copied as a string
    /// and the date parsed from its text form.
    /// </summary>
    public class Bitacora
    {
        public string Usuario { get; set; }
        public string Descripcion { get; set; }
        public string Tipo { get; set; }
        public string Referencia { get; set; }
        public DateTime Fecha { get; set; }

        /// <summary>
        /// Returns the total number of log rows from the first row's "num" column; any failure
        /// shows a message box and returns 0, so callers cannot tell an empty log from a failed
        /// query.
        /// </summary>
        public static int GetNumeroCount()
        {
            int num = 0;
            try
            {
                using (MySqlConnection con = new MySqlConnection(ConnectionString.GetString()))
                {
                    con.Open();
                    MySqlDataAdapter da = new MySqlDataAdapter("count_bitacoras", con);
                    da.SelectCommand.CommandType = CommandType.StoredProcedure;
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    num = int.Parse(ds.Tables[0].Rows[0]["num"].ToString());
                    con.Close();
                }
            }
            catch { MessageBox.Show("No se pudo obtener el número de registros de la bitácora"); }
            return num;
        }

        /// <summary>
        /// Loads one page of log entries. With a zero-based page, pag 0 and epp 20 give offset 0
        /// (rows 1–20), and pag 2 gives offset 40 (rows 41–60); on failure the entries mapped so
        /// far are returned after the message box.
        /// </summary>
        public static List<Bitacora> Pagina(int pag, int epp)
        {
            List<Bitacora> res = new List<Bitacora>();
            // The offset is the product of page size and page number, so very large values can
            // overflow int without a check.
            int offset = epp * pag;
            try
            {
                using (MySqlConnection con = new MySqlConnection(ConnectionString.GetString()))
                {
                    con.Open();
                    MySqlDataAdapter da = new MySqlDataAdapter("pagina_bitacoras", con);
                    da.SelectCommand.CommandType = CommandType.StoredProcedure;
                    da.SelectCommand.Parameters.AddWithValue("_limit", epp);
                    da.SelectCommand.Parameters.AddWithValue("_offset", offset);
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        Bitacora b = new Bitacora()
                        {
                            Usuario = row["usuario"].ToString(),
                            Descripcion = row["descripcion"].ToString(),
                            Tipo = row["tipo"].ToString(),
                            Referencia = row["referencia"].ToString(),
                            Fecha = Convert.ToDateTime(row["fecha"].ToString())
                        };
                        res.Add(b);
                    }
                    con.Close();
                }
            }
            catch { MessageBox.Show("No se pudo cargar la bitácora"); }
            return res;
        }

        /// <summary>
        /// Searches log entries by text within a date range; a missing start falls back to a fixed
        /// early date and a missing end falls back to the current moment.
        /// </summary>
        public static List<Bitacora> Buscar(string busqueda, DateTime? inicio, DateTime? final)
        {
            List<Bitacora> res = new List<Bitacora>();
            if (!inicio.HasValue)
            {
                inicio = Convert.ToDateTime("2020-01-01");
            }
            if (!final.HasValue)
            {
                final = DateTime.Now;
            }
            // The end bound always moves one day forward, so an end of midnight on the 10th is
            // sent as midnight on the 11th, and a defaulted end becomes this time tomorrow.
            final = final.Value.AddDays(1);
            try
            {
                using (MySqlConnection con = new MySqlConnection(ConnectionString.GetString()))
                {
                    con.Open();
                    MySqlDataAdapter da = new MySqlDataAdapter("busqueda_bitacoras", con);
                    da.SelectCommand.CommandType = CommandType.StoredProcedure;
                    da.SelectCommand.Parameters.AddWithValue("_busqueda", busqueda);
                    da.SelectCommand.Parameters.AddWithValue("_inicio", inicio);
                    da.SelectCommand.Parameters.AddWithValue("_final", final);
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        Bitacora b = new Bitacora()
                        {
                            Usuario = row["usuario"].ToString(),
                            Descripcion = row["descripcion"].ToString(),
                            Tipo = row["tipo"].ToString(),
                            Referencia = row["referencia"].ToString(),
                            Fecha = Convert.ToDateTime(row["fecha"].ToString())
                        };
                        res.Add(b);
                    }
                    con.Close();
                }
            }
            catch { MessageBox.Show("No se pudo cargar la bitácora"); }
            return res;
        }
    }
    /// <summary>
    /// One sale capture joined with its client, purchase, payment policy and provider, all built
    /// from a single row of the capture procedures.
    /// </summary>
    public class Captura
    {
        public Cliente Cliente { get; set; }
        public classes.compras.Compra Compra { get; set; }
        public PolizaPago Poliza { get; set; }
        public string Id { get; set; }
        public string Vendedor { get; set; }
        public Proveedor Proveedor { get; set; }
        public DateTime Fecha { get; set; }
        public bool Cancelada { get; set; }

        /// <summary>
        /// Same pattern as Bitacora.GetNumeroCount: reads "num" from the first row and returns 0
        /// after a message box on any failure.
        /// </summary>
        public static int GetCount()
        {
            int n = 0;
            try
            {
                using (MySqlConnection con = new MySqlConnection(ConnectionString.GetString()))
                {
                    con.Open();
                    MySqlDataAdapter da = new MySqlDataAdapter("count_capturas", con);
                    da.SelectCommand.CommandType = CommandType.StoredProcedure;

                    DataSet ds = new DataSet();
                    da.Fill(ds);

                    n = int.Parse(ds.Tables[0].Rows[0]["num"].ToString());

                    con.Close();

                }
            }
            catch { MessageBox.Show("No se pudo obtener el número de capturas"); }
            return n;
        }
        /// <summary>
        /// Loads one page of captures using offset = epp × pag, then builds the nested Cliente,
        /// Compra, PolizaPago and Proveedor objects from each flat row.
        /// </summary>
        public static List<Captura> Pagina(int pag, int epp)
        {
            List<Captura> res = new List<Captura>();
            int offset = epp * pag;
            try
            {
                using (MySqlConnection con = new MySqlConnection(ConnectionString.GetString()))
                {
                    con.Open();
                    MySqlDataAdapter da = new MySqlDataAdapter("pagina_capturas", con);
                    da.SelectCommand.CommandType = CommandType.StoredProcedure;

                    da.SelectCommand.Parameters.AddWithValue("_limit", epp);
                    da.SelectCommand.Parameters.AddWithValue("_offset", offset);


                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        // The policy is built before the Captura because its fields depend on the
                        // "limite" column: the literal "N/A" means no deadline, anything else is
                        // parsed as a date and marks the policy as an advance payment.
                        PolizaPago pol = new PolizaPago();

                        if (row["limite"].ToString() != "N/A")
                        {
                            // Convert.ToDateTime on the raw value throws if the column holds text
                            // that is not a date, which ends the whole page in the catch.
                            pol.FechaLimite = Convert.ToDateTime(row["limite"]);
                            pol.Anticipo = true;
                        }
                        else
                        {
                            pol.Anticipo = false;
                        }
                        pol.Id = int.Parse(row["idpoliza"].ToString());
                        pol.CantidadPagada = decimal.Parse(row["cantidadPagada"].ToString());

                        // Numbers are parsed from their string form with decimal.Parse and
                        // int.Parse under the current culture; a null column becomes an empty
                        // string and throws, stopping the page at that row.
                        res.Add(new Captura()
                        {
                            Id = row["idcaptura"].ToString(),
                            Vendedor = row["nombreVendedor"].ToString(),
                            Cancelada = Convert.ToBoolean(row["cancelada"]),
                            Poliza = pol,
                            Compra = new compras.Compra()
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
                        // The remaining balance needs both the purchase total and the paid amount,
                        // so it is set after construction on the item just appended; a total of
                        // 1000 with 400 paid gives 600 remaining.
                        Captura rec = res[res.Count - 1];
                        rec.Poliza.CantidadRestante = rec.Compra.Total - rec.Poliza.CantidadPagada;
                    }
                    con.Close();

                }
            }
            catch { MessageBox.Show("No se pudieron cargar las capturas"); }

            return res;
        }
        /// <summary>
        /// Text and date-range search over captures; the defaults and the one-day end shift match
        /// Bitacora.Buscar, and each row is mapped exactly as in Pagina.
        /// </summary>
        public static List<Captura> Buscar(string busqueda, DateTime? inicio, DateTime? final)
        {
            List<Captura> res = new List<Captura>();
            if (!inicio.HasValue)
            {
                inicio = Convert.ToDateTime("2020-01-01");
            }
            if (!final.HasValue)
            {
                final = DateTime.Now;
            }
            // An end of midnight on the 10th is sent as midnight on the 11th; a defaulted end
            // becomes this time tomorrow.
            final = final.Value.AddDays(1);
            try
            {
                using (MySqlConnection con = new MySqlConnection(ConnectionString.GetString()))
                {
                    con.Open();
                    MySqlDataAdapter da = new MySqlDataAdapter("busqueda_capturas", con);
                    da.SelectCommand.CommandType = CommandType.StoredProcedure;
                    da.SelectCommand.Parameters.AddWithValue("_busqueda", busqueda);
                    da.SelectCommand.Parameters.AddWithValue("_inicio", inicio);
                    da.SelectCommand.Parameters.AddWithValue("_final", final);



                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        PolizaPago pol = new PolizaPago();

                        if (row["limite"].ToString() != "N/A")
                        {
                            pol.FechaLimite = Convert.ToDateTime(row["limite"]);
                            pol.Anticipo = true;
                        }
                        else
                        {
                            pol.Anticipo = false;
                        }
                        pol.Id = int.Parse(row["idpoliza"].ToString());
                        pol.CantidadPagada = decimal.Parse(row["cantidadPagada"].ToString());
                        res.Add(new Captura()
                        {
                            Id = row["idcaptura"].ToString(),
                            Vendedor = row["nombreVendedor"].ToString(),
                            Cancelada = Convert.ToBoolean(row["cancelada"]),
                            Poliza = pol,
                            Compra = new compras.Compra()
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
                        // Same derived balance as in Pagina: Total minus CantidadPagada, so an
                        // overpaid purchase gives a negative remainder.
                        Captura rec = res[res.Count - 1];
                        rec.Poliza.CantidadRestante = rec.Compra.Total - rec.Poliza.CantidadPagada;

                    }
                    con.Close();

                }
            }
            catch { MessageBox.Show("No se pudieron cargar las capturas"); }

            return res;
        }

    }

    /// <summary>
    /// Plain holder for a refund's comments, method and amount; it has no database logic.
    /// </summary>
    public class Devolver
    {
        public string Comentarios { get; set; }
        public string Metodo { get; set; }
        public decimal Cantidad { get; set; }
    }

    /// <summary>
    /// One report line per purchase for a provider and date range, holding the stored amounts, the
    /// tax, discount and commission totals accumulated in ObtenerLista, and the policy's payments
    /// split into three lists by date.
    /// </summary>
    public class RepRow
    {
        //Datos compra
        public string Ds { get; set; }
        public bool Cancelada { get; set; }
        public DateTime Fecha { get; set; }
        public string NombreCliente { get; set; }
        public int IdCompra { get; set; }
        public int IdPoliza { get; set; }
        public decimal Subtotal { get; set; }
        public decimal CargosExtra { get; set; }
        public decimal Total { get; set; }
        public decimal CantidadPagada { get; set; }
        public decimal CantidadPendiente { get; set; }

        //calculados
        public List<Impuesto> Impuestos { get; set; }
        public decimal TotalImpuestos { get; set; }
        public decimal TotalDescuentos { get; set; }
        public decimal Ra { get; set; }
        public decimal Comisiones { get; set; }

        /// <summary>
        /// Amount owed to the operator on the full purchase; with Total 1000, Ra 39.2 and
        /// Comisiones 50 it gives 910.8.
        /// </summary>
        public decimal PagoOperadora
        {
            get
            {
                return Total - Ra - Comisiones;
            }
        }

        /// <summary>
        /// Text for a report column: "CANCELADA" when cancelled, otherwise an empty string.
        /// </summary>
        public string StringCancelado
        {
            get
            {
                if (Cancelada)
                    return "CANCELADA";
                else
                    return "";
            }
        }

        /// <summary>
        /// Payments dated inside the report window, from desde inclusive up to hasta exclusive.
        /// </summary>
        public List<Pagar> ListaPagos { get; set; }

        /// <summary>
        /// Payments dated before desde, counted as already paid when the report starts.
        /// </summary>
        public List<Pagar> ListaPagosFueraTiempo { get; set; }

        /// <summary>
        /// Payments dated at or after hasta; they are left out of every total below.
        /// </summary>
        public List<Pagar> ListaPagosFuturos { get; set; }

        /// <summary>
        /// The lists are created here so ObtenerLista and the totals can add to and loop over them
        /// without null checks.
        /// </summary>
        public RepRow()
        {
            Impuestos = new List<Impuesto>();
            ListaPagos = new List<Pagar>();
            ListaPagosFueraTiempo = new List<Pagar>();
            ListaPagosFuturos = new List<Pagar>();
        }

        public decimal GetTotalPagosPeriodo()
        {
            decimal res = 0;
            foreach (Pagar p in ListaPagos)
            {
                res += p.Cantidad;
            }
            return res;
        }

        public decimal GetTotalPagosAnteriores()
        {
            decimal res = 0;
            foreach (Pagar p in ListaPagosFueraTiempo)
            {
                res += p.Cantidad;
            }
            return res;
        }

        /// <summary>
        /// Sum of payments made before hasta, covering both the window and earlier payments; future
        /// payments are excluded.
        /// </summary>
        public decimal GetTotalPagosFecha()
        {
            return (GetTotalPagosPeriodo() + GetTotalPagosAnteriores());
        }

        public decimal PagosAlaFecha
        {
            get
            {
                return GetTotalPagosFecha();
            }
        }

        /// <summary>
        /// Balance still owed at the end of the window; with Total 1000, 300 paid in the window and
        /// 200 before it, Debe is 500, and later payments do not lower it.
        /// </summary>
        public decimal Debe
        {
            get
            {
                return (Total - PagosAlaFecha);
            }
        }

        /// <summary>
        /// Operator amount limited to what came in during the window: 300 paid in the window with
        /// Ra 39.2 and Comisiones 50 gives 210.8, and the result can be negative when little was
        /// paid.
        /// </summary>
        public decimal PagoOperadoraTabla
        {
            get
            {
                return GetTotalPagosPeriodo() - Ra - Comisiones;
            }
        }


        /// <summary>
        /// Builds the report for one provider and window in three passes on one open connection:
        /// map the purchase rows, then for each row load its tax lines and add them up, then sort
        /// the policy's payments by date. There is no catch here, so a failed query or an
        /// unparsable column propagates to the caller.
        /// </summary>
        public static List<RepRow> ObtenerLista(int prov, DateTime desde, DateTime hasta, bool isMagni = false)
        {
            List<RepRow> res = new List<RepRow>();
            using (MySqlConnection con = new MySqlConnection(ConnectionString.GetString()))
            {
                con.Open();
                MySqlDataAdapter da = new MySqlDataAdapter("select_analitico_view", con);
                da.SelectCommand.CommandType = CommandType.StoredProcedure;
                da.SelectCommand.Parameters.AddWithValue("_idproveedor", prov);
                da.SelectCommand.Parameters.AddWithValue("_desde", desde);
                da.SelectCommand.Parameters.AddWithValue("_hasta", hasta);

                DataSet ds = new DataSet();
                da.Fill(ds);
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    res.Add(new RepRow()
                    {
                        Ds = row["idcaptura"].ToString(),
                        Cancelada = row["cancelada"].ToString() == "1",
                        IdCompra = int.Parse(row["idcompra"].ToString()),
                        IdPoliza = int.Parse(row["idpoliza"].ToString()),
                        Fecha = Convert.ToDateTime(row["fecha"].ToString()),
                        NombreCliente = row["nombre"].ToString(),
                        Subtotal = decimal.Parse(row["subtotal"].ToString()),
                        CargosExtra = decimal.Parse(row["cargos_extra"].ToString()),
                        Total = decimal.Parse(row["total"].ToString()),
                        CantidadPagada = decimal.Parse(row["cantidad_pagada"].ToString()),
                        CantidadPendiente = decimal.Parse(row["cantidad_pendiente"].ToString())
                    });
                }
                // The rows are complete before this loop, so each one issues its own tax query on
                // the same connection, which means one extra round trip per purchase.
                foreach (RepRow row in res)
                {
                    da = new MySqlDataAdapter("obtenerImpuestosCompra", con);
                    da.SelectCommand.CommandType = CommandType.StoredProcedure;
                    da.SelectCommand.Parameters.AddWithValue("_idcompra", row.IdCompra);
                    ds = new DataSet();
                    da.Fill(ds);
                    // With isMagni set, three computed lines are added before the stored ones. For
                    // Subtotal 1000: IVA 160, DESCUENTO -100, RA (1000 + 160) × 0.12 + (-100) =
                    // 39.2; these go straight into the totals and are not classified by name like
                    // the stored lines.
                    if (isMagni)
                    {
                        Impuesto iva = new Impuesto()
                        {
                            Nombre = "IVA",
                            Cantidad = row.Subtotal * 0.16m,
                            Agregar = true
                        };
                        Impuesto desc = new Impuesto()
                        {
                            Nombre = "DESCUENTO",
                            Cantidad = row.Subtotal * -0.10m,
                            Agregar = true
                        };
                        // Agregar is not set here, so the RA line keeps the property's default.
                        Impuesto ra = new Impuesto()
                        {
                            Nombre = "RA",
                            Cantidad = (row.Subtotal + iva.Cantidad) * 0.12m + desc.Cantidad,
                        };
                        row.TotalImpuestos += iva.Cantidad;
                        row.TotalDescuentos += desc.Cantidad;
                        row.Ra += ra.Cantidad;
                        row.Impuestos.Add(iva);
                        row.Impuestos.Add(desc);
                        row.Impuestos.Add(ra);
                    }
                    foreach (DataRow d in ds.Tables[0].Rows)
                    {
                        Impuesto im = new Impuesto()
                        {
                            Id = int.Parse(d["idimpuesto"].ToString()),
                            Nombre = d["nombre"].ToString(),
                            Cantidad = decimal.Parse(d["cantidad"].ToString()),
                            Agregar = d["agregar"].ToString().Equals("1")
                        };
                        row.Impuestos.Add(im);
                        // Each stored line lands in exactly one total: the name "RA" goes to Ra, a
                        // name containing "Comisión" goes to Comisiones whatever its sign, other
                        // positive amounts go to TotalImpuestos, and zero or negative amounts go
                        // to TotalDescuentos. The name checks are case-sensitive, so "ra" or
                        // "comisión" fall through to the sign test.
                        if (im.Nombre != "RA")
                        {
                            if (im.Nombre.Contains("Comisión"))
                            {
                                row.Comisiones += im.Cantidad;
                            }
                            else if (im.Cantidad > 0)
                            {
                                row.TotalImpuestos += im.Cantidad;
                            }
                            else
                            {
                                row.TotalDescuentos += im.Cantidad;
                            }
                        }
                        else
                        {
                            row.Ra += im.Cantidad;
                        }
                    }
                    // Each payment goes to exactly one list: before hasta and at or after desde
                    // into ListaPagos, before desde into ListaPagosFueraTiempo, and at or after
                    // hasta into ListaPagosFuturos. With a window from the 1st to the 31st, a
                    // payment on the 31st at midnight is already future.
                    foreach (Pagar ps in funciones.ObtenerDatos.obtenerListaPagos(row.IdPoliza))
                    {
                        if (ps.FechaPago < hasta)
                        {
                            if (ps.FechaPago >= desde)
                            {
                                row.ListaPagos.Add(ps);
                            }
                            else
                            {
                                row.ListaPagosFueraTiempo.Add(ps);
                            }
                        }
                        else
                        {
                            row.ListaPagosFuturos.Add(ps);
                        }
                    }
                }
                con.Close();
            }
            return res;
        }
    }

    /// <summary>
    /// Plain holder for a sale's related objects and amounts; it has no database logic.
    /// </summary>
    public class Venta
    {
        public Captura captura { get; set; }
        public Usuario usuario { get; set; }
        public Proveedor proveedor { get; set; }
        public DateTime fechaVenta { get; set; }
        public decimal cantidadPagada { get; set; }
        public decimal cantidadPendiente { get; set; }
        public decimal serviciosExtras { get; set; }
        public Boolean cancelada { get; set; }
        public decimal cantidadProveedor { get; set; }
        public decimal cantidadRA { get; set; }
    }

    /// <summary>
    /// One room-rate season: the date range, the weekdays it applies to, the room type and the base
    /// and extra-person rates.
    /// </summary>
    public class Temporada
    {
        public DateTime FechaInicio { get; set; }
        public DateTime FechaFinal { get; set; }

        public bool Lunes { get; set; }
        public bool Martes { get; set; }
        public bool Miercoles { get; set; }
        public bool Jueves { get; set; }
        public bool Viernes { get; set; }
        public bool Sabado { get; set; }
        public bool Domingo { get; set; }

        public string TipoHabitacion { get; set; }

        public decimal AdultoAdicional { get; set; }
        public decimal MenorAdicional { get; set; }
        public decimal JuniorAdicional { get; set; }
        public decimal Tarifa { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// Value comparison over every field except Id, so two seasons stored under different ids
        /// still match. The checks stop at the first difference (room type, then rates, then dates,
        /// then each weekday), and a null argument throws NullReferenceException on the first
        /// comparison.
        /// </summary>
        public bool EsIgual(Temporada temp)
        {
            if (TipoHabitacion == temp.TipoHabitacion)
            {
                if (
                    AdultoAdicional == temp.AdultoAdicional &&
                    MenorAdicional == temp.MenorAdicional &&
                    JuniorAdicional == temp.JuniorAdicional &&
                    Tarifa == temp.Tarifa)
                {
                    // The dates are compared as full DateTime values, so the same day with a
                    // different time of day counts as different.
                    if (FechaInicio == temp.FechaInicio && FechaFinal == temp.FechaFinal)
                    {
                        if (
                            Lunes == temp.Lunes &&
                            Martes == temp.Martes &&
                            Miercoles == temp.Miercoles &&
                            Jueves == temp.Jueves &&
                            Viernes == temp.Viernes &&
                            Sabado == temp.Sabado &&
                            Domingo == temp.Domingo
                        )
                        {
                            return true;
                        }
                        else
                            return false;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return false;
        }
    }

    
}
