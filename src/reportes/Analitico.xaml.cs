/*
 * A WPF page for a provider sales report. It loads the report rows for one provider and a date
 * range, shows them in a grid, and exports them to a two-sheet Excel workbook. The search handler
 * stores the rows, the dates and the provider name in fields that Exportar reads later, so a
 * search has to run before an export. The export button is enabled only when a search returns at
 * least one row. Every error from searching or exporting, including validation failures, is caught
 * and shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Lorleza.classes;
using Lorleza.classes.funciones;
using MessageBox = System.Windows.MessageBox;
using Page = System.Windows.Controls.Page;

namespace Lorleza.reportes
{
    /// <summary>
    /// Lógica de interacción para Analitico.xaml
    /// </summary>
    public partial class Analitico : Page
    {
        /// <summary>
        /// Holds the rows from the last successful search, and Exportar reads them. It starts
        /// empty, so an export run before any search writes only headers and zero totals.
        /// </summary>
        private List<RepRow> listaReporte = new List<RepRow>();

        /// <summary>
        /// desde and hasta are set by the search and reused by Exportar. hasta is stored one day
        /// after the end date the user picked.
        /// </summary>
        private DateTime desde;
        private DateTime hasta;
        private string nombreProveedor;

        public Analitico()
        {
            InitializeComponent();
            var listaProveedores = ObtenerDatos.ObtenerListaProveedoresLight();
            var p = new Proveedor
            {
                Nombre = "TODOS",
                Id = 0
            };
            listaProveedores.Add(p);
            cbProveedor.ItemsSource = listaProveedores;
            cbProveedor.SelectedIndex = 0;
        }

        private void BtnExportar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Exportar();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ha ocurrido un error\nInformación adicional:\n" + ex,
                    "¡Error!", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Btn_buscar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Validation throws on bad input, so the casts of SelectedDate below can't meet a
                // null date.
                ValidarFormulario();
                var prv = (Proveedor)cbProveedor.SelectedItem;
                var esMagni = prv.Tipo == "Magnicharter";
                nombreProveedor = prv.Nombre;
                desde = (DateTime)dpDesde.SelectedDate;
                hasta = (DateTime)dpHasta.SelectedDate;
                // Moves the end bound forward one day. For example, a picked end of 31/01/2024
                // 00:00 becomes 01/02/2024 00:00.
                hasta = hasta.AddDays(1);
                listaReporte = RepRow.ObtenerLista(prv.Id, desde, hasta, esMagni);
                // The grid is cleared before it gets the new list, so it rebinds even if
                // ObtenerLista returns the same list instance.
                dataAnalitico.ItemsSource = null;
                dataAnalitico.ItemsSource = listaReporte;
                btnExportar.IsEnabled = true;
                // Export is enabled first and then disabled again on an empty result, so it stays
                // enabled only when rows exist.
                if (listaReporte.Count == 0)
                {
                    MessageBox.Show("No se han encontrado capturas con estos criterios de busqueda.",
                        "¡Atención!", MessageBoxButton.OK, MessageBoxImage.Warning);
                    btnExportar.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ha ocurrido un error\nInformación adicional:\n\n" + ex,
                    "¡Error!", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ValidarFormulario()
        {
            if (cbProveedor.SelectedItem == null) throw new Exception("Proveedor nulo");
            // Equal dates pass the next check, so a range of a single day is allowed.
            if (dpDesde.SelectedDate == null || dpHasta.SelectedDate == null) throw new Exception("No se a seleccionado una fecha");
            if (dpDesde.SelectedDate > dpHasta.SelectedDate) throw new Exception("Error espacio temporal, las fechas seleccionadas no tienen sentido.");
        }

        private void Exportar()
        {
            // Starts Excel through COM interop. The finally block closes the workbook without
            // saving changes and quits Excel on every path: success, error or a cancelled save
            // dialog.
            var oXl = new Microsoft.Office.Interop.Excel.Application();
            var oWb = oXl.Workbooks.Add();
            try
            {
                var hoja = oWb.ActiveSheet;
                hoja.Name = "Pagos";
                // Adding a worksheet with no arguments places it before the active sheet, so the
                // summary sheet "Hoja 1" comes before "Pagos".
                var hoja2 = oWb.Worksheets.Add();
                hoja2.Name = "Hoja 1";
                // The trailing spaces in the headers give AutoFit a minimum column width.
                hoja.Cells[1, 1] = "DS                ";
                hoja.Cells[1, 2] = "Forma pago";
                hoja.Cells[1, 3] = "Cantidad          ";
                hoja.Cells[1, 4] = "Fecha";
                var header = hoja.Range[hoja.Cells[1, 1], hoja.Cells[1, 4]];
                header.Font.Bold = true;
                header.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.LightBlue);

                var fila = 2;

                // Each booking writes its DS once on its first row; payment rows advance fila, and a
                // booking with no payments still takes its own row.
                for (int i = 0; i < listaReporte.Count; i++)
                {
                    var filaDs = fila;
                    hoja.Cells[fila, 1] = listaReporte[i].Ds;
                    // Each booking lists its payments in three groups: out-of-time payments first,
                    // then regular ones, then future ones.
                    foreach (var pago in listaReporte[i].ListaPagosFueraTiempo)
                    {
                        hoja.Cells[fila, 2] = pago.Forma;
                        // Amounts are written as currency text in the current culture, not as
                        // numbers, so Excel can't sum these cells directly.
                        hoja.Cells[fila, 3] = pago.Cantidad.ToString("C");
                        hoja.Cells[fila, 4] = pago.FechaPago.ToString("dd/MM/yyyy HH:mm:ss");
                        fila++;
                    }
                    foreach (var pago in listaReporte[i].ListaPagos)
                    {
                        hoja.Cells[fila, 2] = pago.Forma;
                        hoja.Cells[fila, 3] = pago.Cantidad.ToString("C");
                        hoja.Cells[fila, 4] = pago.FechaPago.ToString("dd/MM/yyyy HH:mm:ss");
                        fila++;
                    }
                    // Future payments are written in full but marked "NO INCLUDED" in column 5 and
                    // shaded red across columns 1 to 5.
                    foreach (var pago in listaReporte[i].ListaPagosFuturos)
                    {
                        hoja.Cells[fila, 2] = pago.Forma;
                        hoja.Cells[fila, 3] = pago.Cantidad.ToString("C");
                        hoja.Cells[fila, 4] = pago.FechaPago.ToString("dd/MM/yyyy HH:mm:ss");
                        hoja.Cells[fila, 5] = "NO INCLUIDO EN REPORTE";
                        var row = hoja.Range[hoja.Cells[fila, 1], hoja.Cells[fila, 5]];
                        row.Font.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(156, 0, 6));
                        row.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(255, 199, 199));
                        fila++;
                    }
                    // For example, a booking that starts at row 4 with no payments leaves fila at
                    // 4, and this moves the next booking to row 5.
                    if (fila == filaDs) fila++;
                }
                // AutoFit only needs one row per column to act on whole columns, so sizing by booking
                // count rather than by fila still fits every payment row.
                var fullrange = hoja.Range[hoja.Cells[1, 1], hoja.Cells[listaReporte.Count + 1, 5]];
                fullrange.EntireColumn.AutoFit();

                // The summary sheet has a title in row 1, the office name in row 3, the period in
                // row 5 and the provider in row 6. Each is merged across columns A to C.
                hoja2.Cells[1, 1] = "REPORTE DE VENTAS POR PROVEEDOR ANALITICO";
                hoja2.Range[hoja2.Cells[1, 1], hoja2.Cells[1, 3]].Merge();
                hoja2.Cells[3, 1] = "OFICINA DE TURISMO OBDATEC AGENCIA DE VIAJES";
                hoja2.Range[hoja2.Cells[3, 1], hoja2.Cells[3, 3]].Merge();
                // hasta holds the day after the chosen end date (the exclusive bound), so one day is
                // taken off to print the end date the user picked.
                hoja2.Cells[5, 1] = "PERIODO DEL " + desde.ToString("dd/MM/yyyy") + " al " + hasta.AddDays(-1).ToString("dd/MM/yyyy");
                hoja2.Range[hoja2.Cells[5, 1], hoja2.Cells[5, 3]].Merge();
                hoja2.Cells[6, 1] = "PROVEEDOR: " + nombreProveedor;
                hoja2.Range[hoja2.Cells[6, 1], hoja2.Cells[6, 3]].Merge();

                // There are 14 headers here, and the data and total ranges below also run to
                // column 14.
                string[] columns =
                {
                    "Captura",
                    "Fecha",
                    "Cliente",
                    "Subtotal          ",
                    "Descuento          ",
                    "Impuestos      ",
                    "RA                    ",
                    "Comisiones tajeta",
                    "Total                ",
                    "Cantidad pagada    ",
                    "Pago en el periodo        ",
                    "Saldo pendiente    ",
                    "Cancelada",
                    "Pago operadora  "
                };

                for (int i = 0; i < columns.Length; i++)
                {
                    hoja2.Cells[8, i + 1] = columns[i];
                }
                var header2 = hoja2.Range[hoja2.Cells[8, 1], hoja2.Cells[8, columns.Length]];
                header2.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.LightBlue);
                header2.Font.Bold = true;

                decimal totalSubtotal = 0,
                    totalDescuento = 0,
                    totalImpuestos = 0,
                    totalRa = 0,
                    totalComisiones = 0,
                    totalTotal = 0,
                    totalPagos = 0,
                    totalPagosPeriodo = 0,
                    totalSaldo = 0,
                    totalOperadoras = 0;

                for (int i = 0; i < listaReporte.Count; i++)
                {
                    // Data rows start at row 9, just under the header in row 8.
                    int row = i + 9;
                    var pagos = listaReporte[i].GetTotalPagosFecha();
                    var pagosPeriodo = listaReporte[i].GetTotalPagosPeriodo();
                    // Saldo is the booking total minus everything paid so far. It goes negative on
                    // overpayment.
                    var saldo = listaReporte[i].Total - pagos;
                    hoja2.Cells[row, 1] = listaReporte[i].Ds;
                    hoja2.Cells[row, 2] = listaReporte[i].Fecha.ToString("dd/MM/yyyy hh:mm tt");
                    hoja2.Cells[row, 3] = listaReporte[i].NombreCliente;
                    hoja2.Cells[row, 4] = listaReporte[i].Subtotal.ToString("C");
                    hoja2.Cells[row, 5] = listaReporte[i].TotalDescuentos.ToString("C");
                    hoja2.Cells[row, 6] = listaReporte[i].TotalImpuestos.ToString("C");
                    hoja2.Cells[row, 7] = listaReporte[i].Ra.ToString("C");
                    hoja2.Cells[row, 8] = listaReporte[i].Comisiones.ToString("C");
                    hoja2.Cells[row, 9] = listaReporte[i].Total.ToString("C");
                    hoja2.Cells[row, 10] = pagos.ToString("C");
                    hoja2.Cells[row, 11] = pagosPeriodo.ToString("C");
                    hoja2.Cells[row, 12] = saldo.ToString("C");
                    hoja2.Cells[row, 13] = listaReporte[i].StringCancelado;
                    decimal operadorasnum = 0;
                    // While a balance remains, the operator gets all the payments made in the
                    // period. Once the booking is fully paid, RA and card commissions are taken
                    // out. For example, Total 1000, paid 1000, paid in period 400, RA 50 and
                    // commissions 20 give 330.
                    if (listaReporte[i].Total > pagos)
                    {
                        operadorasnum = pagosPeriodo;
                        hoja2.Cells[row, 14] = operadorasnum.ToString("C");
                    }
                    else
                    {
                        operadorasnum = pagosPeriodo - listaReporte[i].Ra - listaReporte[i].Comisiones;
                        hoja2.Cells[row, 14] = operadorasnum.ToString("C");
                    }

                    // Cancelled bookings still show their amounts, but they are left out of every
                    // total and their operator payment is overwritten with 0.
                    if (!listaReporte[i].Cancelada)
                    {
                        totalSubtotal += listaReporte[i].Subtotal;
                        totalDescuento += listaReporte[i].TotalDescuentos;
                        totalImpuestos += listaReporte[i].TotalImpuestos;
                        totalRa += listaReporte[i].Ra;
                        totalComisiones += listaReporte[i].Comisiones;
                        totalTotal += listaReporte[i].Total;
                        totalPagos += pagos;
                        totalPagosPeriodo += pagosPeriodo;
                        totalSaldo += saldo;
                        totalOperadoras += operadorasnum;
                    }
                    else
                    {
                        hoja2.Cells[row, 14] = (0).ToString("C");
                    }
                }

                var allrange = hoja2.Range[hoja2.Cells[8, 1], hoja2.Cells[listaReporte.Count + 8, 14]];
                allrange.EntireColumn.AutoFit();
                // The last data row is Count + 8, so the totals go at Count + 10 with one blank
                // row between. Column 13 (Cancelada) has no total.
                hoja2.Cells[listaReporte.Count + 10, 3] = "Total";
                hoja2.Cells[listaReporte.Count + 10, 4] = totalSubtotal.ToString("C");
                hoja2.Cells[listaReporte.Count + 10, 5] = totalDescuento.ToString("C");
                hoja2.Cells[listaReporte.Count + 10, 6] = totalImpuestos.ToString("C");
                hoja2.Cells[listaReporte.Count + 10, 7] = totalRa.ToString("C");
                hoja2.Cells[listaReporte.Count + 10, 8] = totalComisiones.ToString("C");
                hoja2.Cells[listaReporte.Count + 10, 9] = totalTotal.ToString("C");
                hoja2.Cells[listaReporte.Count + 10, 10] = totalPagos.ToString("C");
                hoja2.Cells[listaReporte.Count + 10, 11] = totalPagosPeriodo.ToString("C");
                hoja2.Cells[listaReporte.Count + 10, 12] = totalSaldo.ToString("C");
                hoja2.Cells[listaReporte.Count + 10, 14] = totalOperadoras.ToString("C");
                hoja2.Range[hoja2.Cells[listaReporte.Count + 10, 3], hoja2.Cells[listaReporte.Count + 10, 14]].Font.Bold = true;
                string filename = "";
                // Cancelling the dialog returns early. The finally block still closes Excel, and
                // the success message is skipped.
                var saveDlg = new Microsoft.Win32.SaveFileDialog { Filter = "Excel |*.xlsx", DefaultExt = "xlsx" };
                if (saveDlg.ShowDialog() == true)
                {
                    filename = saveDlg.FileName;
                }
                else
                {
                    return;
                }
                oWb.SaveAs(filename);
                var file = new FileInfo(filename);
                // The saved file is marked read-only on disk after it has been written.
                file.IsReadOnly = true;
            }
            finally
            {
                oWb.Close(false);
                oXl.Quit();
            }
            // Shown only when the workbook was saved without an exception.
            MessageBox.Show("Reporte creado con éxito");
        }
    }
}
