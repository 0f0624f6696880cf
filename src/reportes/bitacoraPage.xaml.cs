/*
 * Shows the log entries in a grid twenty at a time, fetched page by page from classes.Bitacora,
 * and lets the user step between pages, jump to a page, search by user and date range, and export
 * the grid's rows to an Excel workbook. The field bitacoras holds whatever was last loaded, either
 * a page or a search result, and ConvertirLista reads it for export. paginaActual and maxPaginas
 * are zero-based, and only the label turns them into one-based numbers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Lorleza.classes.funciones;
using Lorleza.classes;
using System.Data;
using Microsoft.Win32;
using Excel = Microsoft.Office.Interop.Excel;

namespace Lorleza.reportes
{
    /// <summary>
    /// Lógica de interacción para bitacoraPage.xaml
    /// </summary>
    public partial class BitacoraPage : Page
    {
        /// <summary>
        /// Total number of log entries, read once in the constructor; the pages are not recounted
        /// afterwards.
        /// </summary>
        private int count;
        private int paginaActual;
        /// <summary>
        /// Zero-based index of the last page, not the number of pages.
        /// </summary>
        private int maxPaginas;
        /// <summary>
        /// Rows currently bound to the grid; replaced on every page load or search, and the source
        /// for export.
        /// </summary>
        private List<classes.Bitacora> bitacoras = new List<classes.Bitacora>();
        private int elementosPagina = 20;



        public BitacoraPage()
        {
            InitializeComponent(); 
            count = classes.Bitacora.GetNumeroCount();
            // Example: 45 entries give 45/20 = 2 with a remainder, so pages 0 to 2 ("de 3"); 40
            // entries give 2, minus one for the exact fit, so pages 0 and 1; with 0 entries the
            // value ends up as -1.
            maxPaginas = count / elementosPagina;
            if (count % elementosPagina == 0)
            {
                maxPaginas--;
            }
            // paginaActual still holds its default 0 here, so the first page is shown.
            CargarPagina(paginaActual);
            ActualizarLabelPagina(paginaActual);

        }

        private void CargarPagina(int pag)
        {
            bitacoras = new List<classes.Bitacora>();
            bitacoras.AddRange(classes.Bitacora.Pagina(pag, elementosPagina));
            // Clearing ItemsSource first makes the grid drop its old rows before binding the new
            // list.
            dataBitacoras.ItemsSource = null;
            dataBitacoras.ItemsSource = bitacoras;
        }

        private void BtnBuscar_Click(object sender, RoutedEventArgs e)
        {
            // The dates are only compared when both have a value: if the end date is empty, the
            // lifted comparison with null is false and the search runs with an open end.
            if (dpDesde.SelectedDate != null && dpHasta!=null && dpDesde.SelectedDate > dpHasta.SelectedDate)
            {
                MessageBox.Show("Error. Fechas no validas para la busqueda.\n¿No estan las fechas alreves?");
            }
            else
            {
                // Search results replace bitacoras, so a later export writes these rows; the page
                // counter is kept, and a successful Atrás, Siguiente or Ir reloads a normal page
                // and leaves search mode.
                bitacoras = classes.Bitacora.Buscar(txtUsuario.Text, dpDesde.SelectedDate, dpHasta.SelectedDate);
                dataBitacoras.ItemsSource = null;
                dataBitacoras.ItemsSource = bitacoras;
                lbPagina.Content = "MODO BUSQUEDA";
            }
        }

        private void BtnExportar_Click(object sender, RoutedEventArgs e)
        {
            // Any error while building or writing the workbook, including failure to start Excel,
            // ends in this same message.
            try
            {
                DataTable dt = ConvertirLista();
                Exportar(dt);
            }
            catch
            {
                MessageBox.Show("Hubo un error al exportar, intenta de nuevo");
            }
        }

        /// <summary>
        /// Copies bitacoras into a DataTable with five fixed columns in the order Usuario,
        /// Descripcion, Referencia, Fecha, Tipo, which becomes the column order in the sheet; an
        /// empty bitacoras gives a table with headers only.
        /// </summary>
        public DataTable ConvertirLista()
        {
            List<classes.Bitacora> aTransformar = new List<classes.Bitacora>();
            aTransformar.AddRange(bitacoras);
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn("Usuario", typeof(string)));
            dt.Columns.Add(new DataColumn("Descripcion", typeof(string)));
            dt.Columns.Add(new DataColumn("Referencia", typeof(string)));
            dt.Columns.Add(new DataColumn("Fecha", typeof(DateTime)));
            dt.Columns.Add(new DataColumn("Tipo", typeof(string)));
            foreach (classes.Bitacora bit in aTransformar)
            {
                DataRow fila = dt.NewRow();
                fila["Usuario"] = bit.Usuario;
                fila["Descripcion"] = bit.Descripcion;
                fila["Referencia"] = bit.Referencia;
                fila["Fecha"] = bit.Fecha;
                fila["Tipo"] = bit.Tipo;
                dt.Rows.Add(fila);
            }
            return dt;
        }

        /// <summary>
        /// Writes dt into a new Excel workbook through COM interop, with headers in row 1 and one
        /// sheet row per DataRow below them, then asks where to save it.
        /// </summary>
        public void Exportar(DataTable dt)
        {
            Microsoft.Office.Interop.Excel.Application excel = new Microsoft.Office.Interop.Excel.Application();
            Excel.Workbook libro = excel.Workbooks.Add();
            try
            {
                Excel.Worksheet hoja = (Excel.Worksheet)libro.ActiveSheet;
                hoja.Name = "Bitacora";

                // Last sheet row written; it stays 1 when dt has no rows, so the autofit range
                // then covers the header only.
                int renglon = 1;

                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    hoja.Cells[1, j + 1] = dt.Columns[j].ColumnName;
                }

                foreach (DataRow row in dt.Rows)
                {
                    renglon++;
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        // Every value is passed as its ToString text rather than as its typed
                        // value.
                        hoja.Cells[renglon, j + 1] = row[j].ToString();
                    }
                }
                // Widens each used column to fit its longest content.
                hoja.Range[hoja.Cells[1, 1], hoja.Cells[renglon, dt.Columns.Count]].EntireColumn.AutoFit();
                string ruta = "";
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "Excel |*.xlsx";
                saveFileDialog.DefaultExt = "xlsx";

                // ShowDialog returns a nullable bool; only an explicit true saves.
                if (saveFileDialog.ShowDialog() == true)
                {
                    ruta = saveFileDialog.FileName;
                    libro.SaveAs(ruta);
                }
            }
            finally
            {
                // The workbook is closed without saving changes whether or not the dialog was
                // accepted, and also when an error is passed on to the caller. Cancelling the
                // dialog just throws the export away.
                libro.Close(false);

                excel.Quit();
            }
        }

        private void BtnAtras_Click(object sender, RoutedEventArgs e)
        {
            // On page 0 the method returns without reloading anything.
            if (paginaActual > 0)
            { paginaActual--; }
            else
            { return; }
            CargarPagina(paginaActual);
            ActualizarLabelPagina(paginaActual);
        }

        private void BtnSiguiente_Click(object sender, RoutedEventArgs e)
        {
            // The bound is maxPaginas itself because it is a zero-based index.
            if (paginaActual < maxPaginas)
            { paginaActual++; }
            else
            { return; }
            CargarPagina(paginaActual);
            ActualizarLabelPagina(paginaActual);
        }

        /// <summary>
        /// Receives the zero-based index; the increment only changes the local copy, so
        /// paginaActual is untouched. Example: index 2 with maxPaginas 2 shows "Página 3 de 3".
        /// </summary>
        private void ActualizarLabelPagina(int pag)
        {
            pag++;
            lbPagina.Content = "Página " + pag + " de " + (maxPaginas + 1);
        }

        private void BtnIr_Click(object sender, RoutedEventArgs e)
        {
            int pagina;
            try
            {
                // The user types a one-based number: "3" becomes index 2. Non-numeric text makes
                // int.Parse throw, and an out-of-range index throws below, so both reach the same
                // catch and leave the current page unchanged.
                pagina = int.Parse(tbPagina.Text);
                pagina--;
                if (pagina < 0 || pagina > maxPaginas)
                {
                    throw new Exception("Página fuera de rango");
                }

            }
            catch
            {
                MessageBox.Show("¡Error!\nSeleccione una pagina valida.");
                return;
            }

            paginaActual = pagina;
            CargarPagina(paginaActual);
            ActualizarLabelPagina(paginaActual);
        }

        private void TbPagina_GotFocus(object sender, RoutedEventArgs e)
        {
            // Empties the box on focus so a new number can be typed straight away.
            tbPagina.Text = "";
        }

        private void TbPagina_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Enter in the box does the same as the Ir button.
                BtnIr_Click(sender, e);
            }
        }
    }
}
