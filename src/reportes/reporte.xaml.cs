/*
 * Builds a sales report page. A search form turns the chosen client, seller, provider and date
 * range into a SQL condition string, loads the matching sales, binds payments to each sale, and
 * shows a per-seller summary table and a sales grid. Payments are fetched once at construction
 * into listaPagosTotales. ligarPagos binds them again to the current results and recomputes each
 * sale's paid and pending amounts. Clicking a seller row narrows the sales grid to that seller,
 * and selecting a sale fills a detail panel after reloading its taxes and payment policy. Export
 * builds three Excel sheets from the summary table, the sales rows and the payments, then offers a
 * save dialog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lorleza.classes;
using Microsoft.Win32;
using Lorleza.classes.funciones;
using MySql.Data.MySqlClient;

namespace Lorleza.reportes
{
    /// <summary>
    /// Lógica de interacción para Reporte.xaml
    /// </summary>
    public partial class Reporte : Page
    {
        /// <summary>
        /// Sales from the last search, with payments bound by ligarPagos; export reads it to append
        /// the fixed taxes and to build the payments sheet.
        /// </summary>
        List<Venta> listaVentas = new List<Venta>();
        /// <summary>
        /// Per-seller summary, one row per distinct alias. Its columns are added once in the
        /// constructor, actualizarTabla clears and refills it, and exportar writes it as the
        /// Vendedores sheet.
        /// </summary>
        DataTable dt = new DataTable();
        /// <summary>
        /// Copy of the last search results. The seller drill-down filters it, and convertirLista
        /// turns it into the sales sheet.
        /// </summary>
        List<Venta> listaFiltrada = new List<Venta>();
        /// <summary>
        /// Every payment, loaded once when the page is built. ligarPagos matches these to sales by
        /// policy id instead of querying for each sale.
        /// </summary>
        List<Pagar> listaPagosTotales = new List<Pagar>();
        List<Cliente> listaClientes = new List<Cliente>();
        /// <summary>
        /// Alias of the last seller row clicked in the summary grid.
        /// </summary>
        String ultimoUsuario = "";
        public Reporte()
        {
            InitializeComponent();
            // The detail panel stays hidden until a sale is selected in the sales grid.
            stackDetalles.Visibility = Visibility.Hidden;
            listaPagosTotales = ObtenerDatos.obtenerPagosTotales();
            // Called with filtrar false, so no date range limits which payments are eligible.
            ligarPagos(false);
            // Both names refer to the same list object until the first search replaces each with
            // its own copy.
            listaFiltrada = listaVentas;

            List<Cliente> listaCliente = ObtenerDatos.obtenerClientes();

            // Placeholder at index 0. btnBuscar treats index 0 as no client filter, so real
            // clients start at index 1.
            Cliente todos = new Cliente();
            todos.Nombre = "TODOS";
            listaCliente.Insert(0,todos);

            cbCliente.ItemsSource = listaCliente;
            // Providers get no placeholder; no selection (index -1) means no exact provider
            // filter.
            cbProveedor.ItemsSource = ObtenerDatos.ObtenerNombresProveedores();

            List<Usuario> listaUsuarios = ObtenerDatos.ListaUsuarios();

            // Same placeholder scheme as the client list: index 0 means no seller filter.
            Usuario u = new Usuario();
            u.Nombre = "TODOS";

            listaUsuarios.Insert(0,u);

            cbVendedor.ItemsSource = listaUsuarios;


            // These column names are the keys actualizarTabla writes into each row and the headers
            // exported to the Vendedores sheet.
            dt.Columns.Add("usuario", typeof(string));
            dt.Columns.Add("vendedor", typeof(string));
            dt.Columns.Add("cantVentas", typeof(int));
            dt.Columns.Add("totalVentas", typeof(decimal));
            dt.Columns.Add("pendientes", typeof(decimal));
            dt.Columns.Add("saldoPendiente", typeof(decimal));
            dt.Columns.Add("ra", typeof(decimal));

            // listaVentas is still empty here, so both grids open with no rows until a search is
            // run.
            actualizarTabla(listaVentas);
            actualizarTablaVentas(listaVentas);


            
            cbCliente.SelectedIndex = 0;
            cbVendedor.SelectedIndex = 0;

            // Preselects yesterday as both ends of the range, so a search that leaves the
            // calendars untouched covers that one day.
            clndrInicio.SelectedDates.Add(DateTime.Today.AddDays(-1));
            clndrFinal.SelectedDates.Add(DateTime.Today.AddDays(-1));
        }
        /// <summary>
        /// For each sale in listaVentas, attaches the payments whose IdPoliza equals the sale's
        /// policy id. It sets cantidadPagada to their sum and cantidadPendiente to Total minus that
        /// sum. With filtrar true, only payments dated inside the calendar range count, so a sale
        /// paid outside the range shows a larger pending amount.
        /// </summary>
        public void ligarPagos(bool filtrar) {
            IEnumerable<Pagar> pagos = listaPagosTotales;
            if (filtrar) {
                // If only one end is picked, the other end is left open using DateTime.MinValue or
                // DateTime.MaxValue.
                if (clndrInicio.SelectedDate != null || clndrFinal.SelectedDate != null)
                {
                    DateTime inicio = clndrInicio.SelectedDate == null ? DateTime.MinValue : (DateTime)clndrInicio.SelectedDate;
                    DateTime final = clndrFinal.SelectedDate == null ? DateTime.MaxValue : (DateTime)clndrFinal.SelectedDate;

                    TimeSpan zero = new TimeSpan(0,0,0);
                    TimeSpan full = new TimeSpan(23,59,59);

                    // Widens the range to whole days, from midnight on the first day to 23:59:59
                    // on the last. A payment at 18:30 on the final day is therefore included.
                    inicio = inicio.Date + zero;
                    final = final.Date + full;

                    // This query is deferred, so the Where is evaluated again for every sale in
                    // the loop below.
                    pagos = pagos.Where(pago => pago.FechaPago <= final && pago.FechaPago >= inicio);
                }
            }

            foreach(Venta v in listaVentas){
                decimal cant = 0;
                if (v.captura.Poliza.ListaPagos != null)
                {
                    // Clears payments bound by an earlier call so they are not listed twice.
                    v.captura.Poliza.ListaPagos.Clear();
                }
                foreach (Pagar p in pagos)
                {
                    if (v.captura.Poliza.Id == p.IdPoliza)
                    {
                        v.captura.Poliza.ListaPagos.Add(p);
                        cant = cant + p.Cantidad;
                    }
                }
                v.cantidadPagada = cant;
                // Example: a Total of 1000 with matching payments of 300 and 200 gives
                // cantidadPagada 500 and cantidadPendiente 500. With no matching payment, the
                // pending amount equals Total.
                v.cantidadPendiente = v.captura.Compra.Total - cant;
            }
        }
        /// <summary>
        /// Rebuilds the summary with one row per distinct seller alias. Each row holds the count
        /// and total of non-cancelled sales, how many still owe money, the summed pending balance,
        /// and an RA figure. The RA figure is each compra's first tax entry plus the sale's
        /// cantidadRA. Cancelled sales add nothing, but their seller still gets a row.
        /// </summary>
        public void actualizarTabla(List<Venta> lista) {
            dt.Clear();

            foreach(String usuario in lista.Select(venta => venta.usuario.Alias).Distinct().ToList()){
                List<Venta> ventasPorUsuario = lista.Where(venta => venta.usuario.Alias.Equals(usuario)).ToList();
                decimal totalVentas = 0;
                decimal cantVentas = 0;
                decimal pendiente = 0;
                decimal ventasPendientes = 0;
                decimal ra = 0;
                // The display name comes from the first sale with that alias. The list cannot be
                // empty, because the alias was taken from it.
                String nombre = ventasPorUsuario[0].usuario.Nombre;

                foreach(Venta venta in ventasPorUsuario)
                {
                    if (!venta.cancelada)
                    {
                        totalVentas += venta.captura.Compra.Total;
                        cantVentas++;
                        // Any nonzero pending amount counts here, including a negative one.
                        if (venta.cantidadPendiente != 0)
                        {
                            ventasPendientes++;
                        }
                        // If a compra has no tax entries, Impuestos[0] throws and the message is
                        // shown. The sale's pending amount, added on the line before, stays in the
                        // sums; its RA does not.
                        try
                        {
                            pendiente += venta.cantidadPendiente;
                            ra += venta.captura.Compra.Impuestos[0].Cantidad + venta.cantidadRA;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("¡A ocurrido un error inesperado!\n" + ex.ToString());
                        }
                    }
                }

                DataRow fila = dt.NewRow();
                fila["usuario"] = usuario;
                fila["vendedor"] = nombre;
                fila["totalVentas"] = totalVentas;
                fila["cantVentas"] = cantVentas;
                fila["saldoPendiente"] = pendiente;
                fila["pendientes"] = ventasPendientes;
                fila["ra"] = ra;

                dt.Rows.Add(fila);
            }
            // ItemsSource is cleared before Items.Clear because WPF throws if Items is modified
            // while an ItemsSource is bound.
            dataVendedores.ItemsSource = null;
            dataVendedores.Items.Clear();
            dataVendedores.ItemsSource = dt.DefaultView;
        }

        /// <summary>
        /// Builds a SQL condition from the filled-in fields and joins them with AND; an empty
        /// string means no condition. It passes the condition to BuscarVentas, then the radio
        /// buttons narrow the results. Payments are then bound again for the date range, both grids
        /// refresh and the form is reset.
        /// </summary>
        private void btnBuscar_Click(object sender, RoutedEventArgs e)
        {
            String betweenSql = "";

            if (cbCliente.SelectedIndex != 0)
            {
                String cliente = " T5.nombre = '" + MySqlHelper.EscapeString(cbCliente.Text) + "'";
                if (betweenSql.Equals(""))
                {
                    betweenSql = betweenSql + cliente;
                }
                else {
                    betweenSql =betweenSql + " AND " + cliente;
                }
            }
            if (cbVendedor.SelectedIndex != 0)
            {
                String usuario = " T6.nombre = '" + MySqlHelper.EscapeString(cbVendedor.Text) + "'";
                if (betweenSql.Equals(""))
                {
                    betweenSql = betweenSql + usuario;
                }
                else
                {
                    betweenSql = betweenSql + " AND " + usuario;
                }
            }
            // A picked provider gives an exact match. A typed name becomes a LIKE '%text%'
            // substring match only when no provider is picked.
            if (cbProveedor.SelectedIndex >= 0)
            {
                String prov = " T7.nombre = '" + MySqlHelper.EscapeString(cbProveedor.SelectedItem.ToString()) + "'";
                if (betweenSql.Equals(""))
                {
                    betweenSql = betweenSql + prov;
                }
                else
                {
                    betweenSql = betweenSql + " AND " + prov;
                }
            }
            if (txtProveedor.Text != "" && cbProveedor.SelectedIndex == -1)
            {
                String prov = " T7.nombre LIKE '%" + MySqlHelper.EscapeString(txtProveedor.Text) + "%'";
                if (betweenSql.Equals(""))
                {
                    betweenSql = betweenSql + prov;
                }
                else
                {
                    betweenSql = betweenSql + " AND " + prov;
                }
            }
            // Month and day are written without zero padding, and TimeSpan.ToString supplies the
            // 00:00:00 and 23:59:59 times. A missing end is replaced by DateTime.MinValue or
            // DateTime.MaxValue, as in ligarPagos.
            if (clndrInicio.SelectedDate != null || clndrFinal.SelectedDate != null)
            {
                DateTime inicio = clndrInicio.SelectedDate == null ? DateTime.MinValue : (DateTime)clndrInicio.SelectedDate;
                DateTime final = clndrFinal.SelectedDate == null ? DateTime.MaxValue : (DateTime)clndrFinal.SelectedDate;

                String finicio = inicio.Year + "-" + inicio.Month + "-" + inicio.Day;
                String ffinal = final.Year + "-" + final.Month + "-" + final.Day;

                TimeSpan zero = new TimeSpan(0,0,0);
                TimeSpan full = new TimeSpan(23,59,59);

                finicio = finicio + " " + zero.ToString();
                ffinal = ffinal + " " + full.ToString();

                String fecha = " T1.fecha <= '" + ffinal + "' AND T1.fecha >= '" + finicio + "'";
                if (betweenSql.Equals(""))
                {
                    betweenSql = betweenSql + fecha;
                }
                else
                {
                    betweenSql = betweenSql + " AND " + fecha;
                }
            }

            IEnumerable<Venta> lf = ObtenerDatos.BuscarVentas(betweenSql);

            // These filters use the cantidadPendiente values the search returned, before
            // ligarPagos recomputes them for the date range.
            if (rbAnticipo.IsChecked.Value)
            {
                lf = lf.Where(venta => venta.cantidadPendiente != 0);
            }
            if (rbPagadas.IsChecked.Value)
            {
                lf = lf.Where(venta => venta.cantidadPendiente == 0);
            }
            listaVentas = lf.ToList();
            // Must run before the calendars are reset below, because with filtrar true it reads
            // their selected dates.
            ligarPagos(true);

            // Separate list copies are passed to the grids, so listaVentas itself is never handed
            // to a grid.
            actualizarTabla(listaVentas.ToList());
            actualizarTablaVentas(listaVentas.ToList());

            listaFiltrada = listaVentas.ToList();

            if (listaFiltrada.Count() == 0)
            {
                MessageBox.Show("No se encontraron capturas");
            }
            // Puts the form back in its starting state, with yesterday preselected again.
            cbCliente.SelectedIndex = 0;
            txtProveedor.Text = "";
            cbVendedor.SelectedIndex = 0;
            cbProveedor.SelectedIndex = -1;
            // SelectedDate is set to null first so the old selection is dropped before yesterday
            // is added.
            clndrInicio.SelectedDate = null;
            clndrFinal.SelectedDate = null;

            clndrInicio.SelectedDates.Add(DateTime.Today.AddDays(-1));
            clndrFinal.SelectedDates.Add(DateTime.Today.AddDays(-1));
        }

        /// <summary>
        /// Narrows the sales grid to the clicked seller. It uses listaFiltrada, which keeps the
        /// whole search result, so another seller can be chosen afterwards.
        /// </summary>
        private void dataVendedores_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dataVendedores.SelectedItem != null)
            {
                // The column was added as "usuario". DataRow lookup by name ignores case when
                // there is no exact match, so "Usuario" finds it.
                object nombreV = (dataVendedores.SelectedItem as DataRowView).Row["Usuario"];
                List<Venta> ventasPorVendedor = listaFiltrada.Where(venta => venta.usuario.Alias.Equals(nombreV)).ToList();
                actualizarTablaVentas(ventasPorVendedor);
                // Clearing the selection lets the same row be clicked again. The event this raises
                // has a null item, and the check above ignores it.
                dataVendedores.SelectedItem = null;
                ultimoUsuario = nombreV.ToString();
            }
        }

        /// <summary>
        /// Uses the same reset order as actualizarTabla. The grid shows the very Venta objects that
        /// other methods of the page change.
        /// </summary>
        private void actualizarTablaVentas(List<Venta> ventas) {
            dataVentas.ItemsSource = null;
            dataVentas.Items.Clear();
            dataVentas.ItemsSource = ventas;
        }

        /// <summary>
        /// Any failure while building the table or inside exportar shows a generic message.
        /// </summary>
        private void btnExportar_Click(object sender, RoutedEventArgs e)
        {
            try {
                // convertirLista reads listaFiltrada and exportar reads dt and listaVentas. The
                // export therefore reflects the last search, not the seller drill-down.
                DataTable tablaGeneral = convertirLista();
                exportar(tablaGeneral);
            } catch (Exception ex) {
                MessageBox.Show("Hubo un error al exportar, intenta de nuevo");
            }
        }

        /// <summary>
        /// For each non-cancelled sale in listaVentas whose provider type equals the literal
        /// checked below, builds IVA, DESCUENTO and RA entries from the subtotal. It appends them
        /// to the compra's tax list, where convertirLista looks them up by name.
        /// </summary>
        private void agregarImpuestosFijos() {
            foreach (Venta v in listaVentas) {
                if (!v.cancelada) {
                    List<Impuesto> listaImps = new List<Impuesto>();
                    Impuesto iva = new Impuesto
                    {
                        Nombre = "IVA",
                        Porcentaje = 16,
                        Agregar = true
                    };
                    Impuesto desc = new Impuesto { Nombre = "DESCUENTO", Porcentaje = -10, Agregar = true };
                    Impuesto ra = new Impuesto { Nombre = "RA", Porcentaje = 2, Agregar = true};

                    listaImps.Add(iva);
                    listaImps.Add(desc);
                    listaImps.Add(ra);

                    if (v.proveedor.Tipo == "Magnicharter")
                    {
                        foreach (Impuesto imp in listaImps)
                        {
                            // A negative percentage is negated, applied and negated back, so the
                            // resulting amount keeps its negative sign.
                            if (imp.Porcentaje < 0)
                            {
                                imp._cantidad = (imp.Porcentaje * -1) / 100 * v.captura.Compra.Subtotal * -1;

                            }
                            else
                            {
                                imp._cantidad = imp.Porcentaje / 100 * v.captura.Compra.Subtotal;
                            }
                            switch (imp.Nombre) {
                                case "IVA":
                                    imp.Cantidad = imp._cantidad;
                                    break;
                                case "DESCUENTO":
                                    imp.Cantidad = imp._cantidad;
                                    break;
                                case "RA":
                                    // RA is not a plain percentage: it is (subtotal × 1.16) × 0.12
                                    // minus subtotal × 0.1. Example: a subtotal of 100 gives 116 ×
                                    // 0.12 − 10 = 13.92 − 10 = 3.92.
                                    decimal cant = (v.captura.Compra.Subtotal + (v.captura.Compra.Subtotal * .16m)) * 0.12m + v.captura.Compra.Subtotal * -0.1m;
                                    imp._cantidad = cant;
                                    imp.Cantidad = cant;
                                    break;
                            }
                        }
                        // The entries are appended rather than replacing the list, so taxes
                        // already on the compra stay ahead of them.
                        v.captura.Compra.Impuestos.AddRange(listaImps);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the sales-sheet table from listaFiltrada: fixed columns, then one decimal column
        /// per distinct tax name across all compras. Each non-cancelled row gets per-name tax sums,
        /// the computed taxes for the special provider type, and Pago Operadora as Total minus RA.
        /// </summary>
        public DataTable convertirLista() {
            // Tax rows for every compra. In this list, each entry's Id is compared with the compra
            // id to select a sale's taxes.
            List<Impuesto> listaImpuestos = ObtenerDatos.obtenerTodosImpuestosCompras();

            // Must run before the rows are built, because the special-provider branch below reads
            // the appended IVA, DESCUENTO and RA entries.
            agregarImpuestosFijos();

            List<String> nombresImpuestos = listaImpuestos.Select(i => i.Nombre).Distinct().ToList();

            DataTable filtrada = new DataTable();
            filtrada.Columns.Add(new DataColumn("Vendedor", typeof(String)));
            filtrada.Columns.Add(new DataColumn("Captura", typeof(String)));
            filtrada.Columns.Add(new DataColumn("Fecha", typeof(DateTime)));
            filtrada.Columns.Add(new DataColumn("Limite de pago", typeof(String)));
            filtrada.Columns.Add(new DataColumn("Subtotal", typeof(decimal)));
            filtrada.Columns.Add(new DataColumn("Total", typeof(decimal)));
            filtrada.Columns.Add(new DataColumn("Cliente", typeof(String)));
            filtrada.Columns.Add(new DataColumn("Proveedor", typeof(String)));
            filtrada.Columns.Add(new DataColumn("Cantidad Pagada", typeof(decimal)));
            filtrada.Columns.Add(new DataColumn("Saldo Pendiente", typeof(decimal)));
            filtrada.Columns.Add(new DataColumn("Servicios Extra", typeof(decimal)));
            filtrada.Columns.Add(new DataColumn("Cancelada", typeof(String)));
            filtrada.Columns.Add(new DataColumn("Devuelto a proveedor", typeof(decimal)));
            filtrada.Columns.Add(new DataColumn("RA Devolucion", typeof(decimal)));
            filtrada.Columns.Add(new DataColumn("Pago Operadora", typeof(decimal)));
            foreach (String nom in nombresImpuestos)
            {
                filtrada.Columns.Add(new DataColumn(nom, typeof(decimal)));
            }

            foreach (Venta v in listaFiltrada)
            {
                DataRow Registro = filtrada.NewRow();
                Registro["Vendedor"] = v.usuario.Nombre;
                Registro["Captura"] = v.captura.Id;
                Registro["Fecha"] = v.fechaVenta;
                // Limite de pago stays empty (DBNull) when the sale has no policy.
                if (v.captura.Poliza != null)
                {
                    Registro["Limite de pago"] = v.captura.Poliza.FechaString;
                }
                Registro["Subtotal"] = v.captura.Compra.Subtotal;
                Registro["Total"] = v.captura.Compra.Total;
                Registro["Cliente"] = v.captura.Cliente.Nombre;
                Registro["Proveedor"] = v.proveedor.Nombre;
                Registro["Cantidad Pagada"] = v.cantidadPagada;
                Registro["Saldo Pendiente"] = v.cantidadPendiente;
                Registro["Servicios Extra"] = v.serviciosExtras;

                if (v.cancelada)
                {
                    Registro["Cancelada"] = "CAPTURA CANCELADA";
                }
                else
                {
                    Registro["Cancelada"] = "";
                }
                Registro["Devuelto a proveedor"] = v.cantidadProveedor;
                Registro["RA Devolucion"] = v.cantidadRA;

                // Taxes on one compra that share a name are summed into one cell. For example, two
                // entries of 10 and 5 under the same name give 15.
                List<String> taxNames = listaImpuestos.Where(i => i.Id.Equals(v.captura.Compra.Id)).Select(i => i.Nombre).ToList();
                List<Impuesto> taxes = listaImpuestos.Where(i => i.Id.Equals(v.captura.Compra.Id)).ToList();
                if (!v.cancelada)
                {
                    foreach (String nombre in taxNames)
                    {
                        decimal suma = taxes.Where(i => i.Nombre.Equals(nombre)).Select(i => i.Cantidad).Sum();
                        Registro[nombre] = suma;
                    }

                    // FirstOrDefault returns null when no nonzero entry exists, and reading
                    // Cantidad then throws; the empty catch keeps the per-name sums already
                    // written. Writing to a column named IVA, DESCUENTO or RA also throws if no
                    // compra's taxes carried that name.
                    if (v.proveedor.Tipo == "Magnicharter")
                    {
                        try
                        {
                            decimal iva = v.captura.Compra.Impuestos.FirstOrDefault(i => i.Nombre.Equals("IVA") && i.Cantidad != 0).Cantidad;
                            decimal des = v.captura.Compra.Impuestos.FirstOrDefault(i => i.Nombre.Equals("DESCUENTO") && i.Cantidad != 0).Cantidad;
                            decimal ra = v.captura.Compra.Impuestos.FirstOrDefault(i => i.Nombre.Equals("RA") && i.Cantidad != 0).Cantidad;

                            Registro["IVA"] = iva;
                            Registro["DESCUENTO"] = des;
                            Registro["RA"] = ra;
                        }
                        catch
                        { }
                    }

                    // Tries the RA column, then R/A, and finally falls back to Total. The cast
                    // fails both when the column is absent and when the row left it as DBNull. A
                    // sale with no RA entry therefore gets a Pago Operadora equal to Total.
                    try
                    {
                        Registro["Pago Operadora"] = (decimal)Registro["Total"] - (decimal)Registro["RA"];
                    }
                    catch
                    {
                        try
                        {
                            Registro["Pago Operadora"] = (decimal)Registro["Total"] - (decimal)Registro["R/A"];
                        }
                        catch
                        {
                            Registro["Pago Operadora"] = Registro["Total"];
                        }
                    }
                }
                // Cancelled sales are still added, with the cancellation text and empty tax and
                // Pago Operadora cells.
                filtrada.Rows.Add(Registro);
            }
            return filtrada;
        }

        /// <summary>
        /// Writes three sheets with Excel interop: dt as Vendedores, the given table as Ventas, and
        /// the payments of listaVentas as Pagos. Every cell is written as text. The finally block
        /// closes the workbook without saving and quits Excel, whether the user saved, cancelled or
        /// an error occurred.
        /// </summary>
        public void exportar(DataTable filtrada){
            Microsoft.Office.Interop.Excel.Application excel = new Microsoft.Office.Interop.Excel.Application();
            Microsoft.Office.Interop.Excel.Workbook workbook = excel.Workbooks.Add();
            try
            {
                Microsoft.Office.Interop.Excel.Worksheet uno = (Microsoft.Office.Interop.Excel.Worksheet)workbook.ActiveSheet;
                uno.Name = "Vendedores";

                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    uno.Cells[1, (i + 1)] = dt.Columns[i].ColumnName;
                }
                // Row 1 holds the headers, so data starts at row 2. The counter ends on the last
                // written row, which bounds the AutoFit range.
                int row = 1;
                foreach (DataRow fila in dt.Rows)
                {
                    row++;
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        uno.Cells[row, (i + 1)] = fila[i].ToString();
                    }

                }
                uno.Range[uno.Cells[1, 1], uno.Cells[row, dt.Columns.Count]].EntireColumn.AutoFit();
                Microsoft.Office.Interop.Excel.Worksheet dos;

                // The newly added sheet is read back through ActiveSheet before it is renamed.
                dos = workbook.Worksheets.Add();
                dos = (Microsoft.Office.Interop.Excel.Worksheet)workbook.ActiveSheet;

                dos.Name = "Ventas";
                int row2 = 1;
                for (int i = 0; i < filtrada.Columns.Count; i++)
                {
                    dos.Cells[1, (i + 1)] = filtrada.Columns[i].ColumnName;
                }
                foreach (DataRow fila in filtrada.Rows)
                {
                    row2++;
                    for (int i = 0; i < filtrada.Columns.Count; i++)
                    {
                        dos.Cells[row2, (i + 1)] = fila[i].ToString();
                    }
                }
                dos.Range[dos.Cells[1, 1], dos.Cells[row2, filtrada.Columns.Count]].EntireColumn.AutoFit();

                // Payment rows come from listaVentas, so they are the payments bound by the last
                // ligarPagos call, limited to the search's date range.
                DataTable pagos = new DataTable();
                pagos.Columns.Add("Captura");
                pagos.Columns.Add("Matricula");
                pagos.Columns.Add("Nombre");
                pagos.Columns.Add("Forma");
                pagos.Columns.Add("Cantidad");
                pagos.Columns.Add("Fecha");
                foreach (Venta venta in listaVentas) {
                    foreach (Pagar paga in venta.captura.Poliza.ListaPagos) {
                        DataRow fila = pagos.NewRow();
                        fila["Captura"] = venta.captura.Id;
                        fila["Matricula"] = venta.captura.Cliente.Matricula;
                        fila["Nombre"] = venta.captura.Cliente.Nombre;
                        fila["Forma"] = paga.Forma;
                        fila["Cantidad"] = paga.Cantidad;
                        fila["Fecha"] = paga.FechaPago;
                        pagos.Rows.Add(fila);
                    }
                }
                Microsoft.Office.Interop.Excel.Worksheet tres;

                tres = workbook.Worksheets.Add();
                tres = (Microsoft.Office.Interop.Excel.Worksheet)workbook.ActiveSheet;

                tres.Name = "Pagos";
                int row3 = 1;
                for (int i = 0; i < pagos.Columns.Count; i++)
                {
                    tres.Cells[1, (i + 1)] = pagos.Columns[i].ColumnName;
                }
                foreach (DataRow fila in pagos.Rows)
                {
                    string capturaActual = fila[0].ToString();
                    // Keeps only payments whose capture id appears in the sales table, which comes
                    // from listaFiltrada. The Captura column was declared String, so Field<String>
                    // reads it directly.
                    int cantidad = filtrada.AsEnumerable().Where(c => c.Field<String>("Captura").Equals(capturaActual)).Count();
                    if (cantidad > 0)
                    {
                        row3++;
                        for (int i = 0; i < pagos.Columns.Count; i++)
                        {
                            tres.Cells[row3, (i + 1)] = fila[i].ToString();
                        }
                    }
                }
                tres.Range[tres.Cells[1, 1], tres.Cells[row3, pagos.Columns.Count]].EntireColumn.AutoFit();


                String pat = "";
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = "Excel |*.xlsx";
                sfd.DefaultExt = "xlsx";
                // If the dialog is cancelled, nothing is saved.
                if (sfd.ShowDialog() == true)
                {
                    pat = sfd.FileName;
                    // SaveAs runs inside the try, so the finally block still closes the workbook
                    // and quits Excel if saving fails.
                    workbook.SaveAs(pat);
                }
            }
            finally
            {
                workbook.Close(false);
                excel.Quit();
            }

        }

        /// <summary>
        /// An empty selection, such as after the grid's ItemsSource is replaced, hides the detail
        /// panel again.
        /// </summary>
        private void dataVentas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Venta venta = (Venta)dataVentas.SelectedItem;
            if (venta != null)
            {
                CargarDetalles(venta);
                stackDetalles.Visibility = Visibility.Visible;
            }
            else
            {
                stackDetalles.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Fills the detail panel for one sale. It reloads the compra's taxes and replaces the
        /// policy with a freshly loaded one, so the tax and payment grids show database data. The
        /// paid and pending texts keep the values ligarPagos computed for the search range.
        /// </summary>
        private void CargarDetalles(Venta venta)
        {
            txtDS.Text = venta.captura.Id + "    " + venta.fechaVenta.ToString();
            if (venta.cancelada)
            {
                txtCancelado.Visibility = Visibility.Visible;
            }
            else
            {
                txtCancelado.Visibility = Visibility.Hidden;
            }
            txtVendedor.Text = "Vendedor: " + venta.usuario.Nombre;
            txtDProveedor.Text = "Proveedor: " + venta.proveedor.Nombre;
            txtCliente.Text = "Cliente: " + venta.captura.Cliente.Nombre;

            // Adds every RA or R/A entry on the compra's current tax list to the sale's cantidadRA,
            // in a local so that selecting the sale again does not add them twice. This
            // runs before the list is reloaded on the next line, so it counts whatever taxes the
            // sale held when it was selected.
            decimal cantidadRA = venta.cantidadRA;
            foreach (Impuesto i in venta.captura.Compra.Impuestos)
            {
                if (i.Nombre == "RA" || i.Nombre == "R/A")
                {
                    cantidadRA = cantidadRA + i.Cantidad;
                }
            }

            // Replaces the whole tax list, including any entries agregarImpuestosFijos appended
            // during an export.
            venta.captura.Compra.Impuestos = ObtenerDatos.obtenerImpuestosCompra(venta.captura.Compra.Id);
            dataImpuestos.ItemsSource = venta.captura.Compra.Impuestos;
            // For the special provider type, the computed IVA, DESCUENTO and RA are shown in a
            // separate grid. The computed RA replaces cantidadRA, so Pago Operadora subtracts it
            // alone; a subtotal of 100 makes cantidadRA 3.92.
            if (venta.proveedor.Tipo == "Magnicharter")
            {
                List<Impuesto> listaImps = new List<Impuesto>();
                decimal subt = venta.captura.Compra.Subtotal;
                Impuesto iva = new Impuesto
                {
                    Nombre = "IVA",
                    Porcentaje = 16,
                    Agregar = true
                };
                Impuesto desc = new Impuesto { Nombre = "DESCUENTO", Porcentaje = -10, Agregar = true };
                Impuesto ra = new Impuesto { Nombre = "RA", Porcentaje = 2, Agregar = true };

                listaImps.Add(iva);
                listaImps.Add(desc);
                listaImps.Add(ra);
                foreach (Impuesto imp in listaImps)
                {
                    if (imp.Porcentaje < 0)
                    {
                        imp._cantidad = (imp.Porcentaje * -1) / 100 * subt * -1;

                    }
                    else
                    {
                        imp._cantidad = imp.Porcentaje / 100 * subt;
                    }
                    if (imp.Nombre == "RA")
                    {
                        decimal cant = (subt + (subt*.16m)) * 0.12m + subt*-0.1m;
                        imp._cantidad = cant;
                        cantidadRA = cant;
                    }
                }
                dataMagni.ItemsSource = listaImps;
            }
            else
            {
                dataMagni.ItemsSource = null;
            }
            // The payment limit is shown only while money is still owed.
            if (venta.cantidadPendiente == 0)
            {
                txtLimite.Visibility = Visibility.Hidden;
            }
            else
            {
                txtLimite.Visibility = Visibility.Visible;
            }
            txtSubtotal.Text = "Subtotal: " + venta.captura.Compra.Subtotal.ToString("C");
            txtServiciosExtra.Text = "Servicios extra: " + (venta.serviciosExtras).ToString("C");
            txtTotal.Text = "Total: " + venta.captura.Compra.Total.ToString("C");

            // Example: a Total of 500 with cantidadRA 3.92 shows 496.08, formatted as currency in
            // the current culture.
            txtPagoOpera.Text = "Pago operadora: " + (venta.captura.Compra.Total - cantidadRA).ToString("C");

            // A new PolizaPago is loaded by capture id, replacing the payments ligarPagos bound.
            // The payment grid therefore lists every payment of the policy, not only those in the
            // search range.
            venta.captura.Poliza = new PolizaPago();
            venta.captura.Poliza.CargarInfoPoliza(venta.captura.Id);
            venta.captura.Poliza.CargarListaPagos();

            txtLimite.Text = "Limite de pago: " + venta.captura.Poliza.FechaString;

            try
            {
                dataPagos.ItemsSource = venta.captura.Poliza.ListaPagos;
            }
            catch(Exception exx) { };
            txtCantidadPagada.Text = "Cantidad pagada: " + (venta.cantidadPagada).ToString("C");
            txtCantidadPendiente.Text = "Cantidad pendiente: " + (venta.cantidadPendiente).ToString("C");

        }
    }
}
