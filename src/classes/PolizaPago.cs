/*
 * Keeps the payments made toward one policy and computes amounts from them. CargarInfoPoliza has
 * to run first, because it sets Id and the deadline from obtenerPolizaPorId; CargarListaPagos then
 * uses that Id to replace ListaPagos with the rows from obtenerListaPagosPorId. ImprimirPago,
 * UltimoPago and TotalPagado only read ListaPagos, so they reflect whatever was last loaded or
 * added to the list directly. The database methods open their own connections and let exceptions
 * reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;
using System.Data;



namespace Lorleza.classes
{
    public class PolizaPago
    {
        public List<Pagar> ListaPagos { get; set; }
        public decimal CantidadPagada { get; set; }
        public decimal CantidadRestante { get; set; } // Faltante para pagar la poliza por completo
        public bool Anticipo { get; set; } // Recibir anticipo
        public DateTime FechaLimite { get; set; }
        public int Id { get; set; }
        // LISTA DE COMISIONES
        public List<Impuesto> Comisiones;

        public PolizaPago()
        {
            ListaPagos = new List<Pagar>();
            Comisiones = new List<Impuesto>();
        }

        //Propdad para poder usar el bindig para JSon
        public string FechaString
        {
            get
            {
                // MinValue marks a deadline that was never set, and it yields an empty string
                // instead of 01/01/0001.
                if (this.FechaLimite != DateTime.MinValue)
                {
                    return this.FechaLimite.ToString("dd/MM/yyyy");
                } else { return ""; }
            }
        }

        // Funcion para imprimir el pago 
        public string ImprimirPago()
        {
            string respuesta = "";

            // Recorrer la lista de pagos
            foreach (Pagar pago in ListaPagos)
            {
                // The "C" format writes the amount in the current culture's currency style.
                respuesta += (pago.Forma + ":   " + pago.Cantidad.ToString("C"));

                // A FechaPago that was never set still holds the default date, so today's date is
                // printed in its place.
                if (pago.FechaPago.ToString("dd/MM/yyyy") != "01/01/0001")
                {
                    respuesta += " " + pago.FechaPago.ToString("dd/MM/yyyy");
                }
                else
                {
                    respuesta += " " + DateTime.Now.ToString("dd/MM/yyyy");
                }
                respuesta += "\n";

            }

            return respuesta;
        }

        // FUNCION PARA CARGAR LA INFO RELACIONADA A LA POLIZA
        public void CargarInfoPoliza(string ds)
        {
            using (MySqlConnection mySql = new MySqlConnection(ConnectionString.GetString()))
            {
                mySql.Open();
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerPolizaPorId", mySql);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                // ds is passed as the _id parameter; at least one row must come back, or Rows[0]
                // throws.
                mySqlDataAdapter.SelectCommand.Parameters.AddWithValue("_id", ds);

                DataSet datos = new DataSet();
                mySqlDataAdapter.Fill(datos);

                // Throws unless idpoliza holds an integer, and nothing here catches that
                // exception.
                Id = int.Parse(datos.Tables[0].Rows[0]["idpoliza"].ToString());
                try
                {
                    // Parsing uses the current culture; "N/A" (no deadline) or an unreadable limite
                    // leaves the deadline unset (MinValue) instead of failing.
                    FechaLimite = Convert.ToDateTime(datos.Tables[0].Rows[0]["limite"].ToString());
                }catch
                {
                    FechaLimite = DateTime.MinValue;
                }

                mySql.Close();
            }
        }

        // FUNCION PARA CARGAR TODA LA LISTA DE PAGOS QUE CONTIENE LA POLIZA
        public void CargarListaPagos()
        {
            using (MySqlConnection mySql = new MySqlConnection(ConnectionString.GetString()))
            {
                mySql.Open();
                MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter("obtenerListaPagosPorId", mySql);
                mySqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                mySqlDataAdapter.SelectCommand.Parameters.AddWithValue("_id", Id);

                DataSet datos = new DataSet();
                mySqlDataAdapter.Fill(datos);
                // Replaced rather than appended to, so loading again never duplicates payments.
                ListaPagos = new List<Pagar>();


                foreach (DataRow row in datos.Tables[0].Rows)
                {
                    // Fecha and FechaPago both come from the same fecha column, parsed in the
                    // current culture; an unreadable amount or date throws to the caller.
                    ListaPagos.Add(new Pagar
                    {
                        Id = int.Parse(row["idpago"].ToString()),
                        Forma = row["forma"].ToString(),
                        Cantidad = decimal.Parse(row["cantidad"].ToString()),
                        Fecha = Convert.ToDateTime(row["fecha"].ToString()),
                        FechaPago = Convert.ToDateTime(row["fecha"].ToString())
                    });
                }
                mySql.Close();

            }
        }

        // FUNCION PARA OBTENER EL ULTIMO PAGO REALIZADO EN RELACION A FECHA
        public decimal UltimoPago()
        {
            // Finds the latest FechaPago, then adds up every payment on that calendar day,
            // ignoring the time. For example, payments of 100 and 50 on the latest day plus 200 on
            // an earlier day give 150. An empty list returns 0.
            decimal respuesta = 0;

            DateTime dtMax;
            dtMax = DateTime.MinValue;
            foreach (Pagar pago in ListaPagos)
            {
                if (DateTime.Compare(pago.FechaPago, dtMax) == 1)
                {
                    dtMax = pago.FechaPago;
                }
            }

            foreach (Pagar pago in ListaPagos)
            {
                if (pago.FechaPago.ToString("dd/MM/yyyy") == dtMax.ToString("dd/MM/yyyy"))
                {
                    respuesta += pago.Cantidad;
                }
            }

            return respuesta;
        }

        /// <summary>
        /// Adds up Cantidad over ListaPagos, giving 0 for an empty list; it does not read or set
        /// CantidadPagada.
        /// </summary>
        public decimal TotalPagado()
        {
            decimal respuesta = 0;

            foreach (Pagar pago in ListaPagos)
            {
                respuesta += pago.Cantidad;
            }

            return respuesta;
        }
    }
}
