/*
 * A WPF page loads the log entries from ObtenerDatos.Bitacoras once and lists them in a grid. Each
 * search filters that full list by user text, type and date range, shows the result and keeps a
 * copy in filtroBitacoras. Export turns that copy, or the full list if no search has run, into a
 * DataTable. It then writes the table cell by cell into a new Excel workbook through interop and
 * saves it to a path chosen in a dialog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Excel = Microsoft.Office.Interop.Excel;
using Lorleza.classes;
using Lorleza.classes.funciones;
using Microsoft.Win32;

namespace Lorleza.reportes
{
    /// <summary>
    /// Lógica de interacción para Bitacora.xaml
    /// </summary>
    public partial class Bitacora : Page
    {
        List<classes.Bitacora> bitacoras = new List<classes.Bitacora>();
        /// <summary>
        /// Stays null until the first search; convertirLista uses null to mean "export everything".
        /// </summary>
        List<classes.Bitacora> filtroBitacoras = null;
        public Bitacora()
        {
            InitializeComponent();
            bitacoras = ObtenerDatos.Bitacoras();
            dataBitacoras.ItemsSource = bitacoras;
            List<string> tipos = new List<string>() { "Todos", "Proveedores", "Tarifas","Usuarios" };
            cbTipo.ItemsSource = tipos;
            cbTipo.SelectedIndex = 0;
        }

        private void BtnBuscar_Click(object sender, RoutedEventArgs e)
        {
            // An empty user box matches every entry, since any string contains the empty string;
            // the match is case-sensitive.
            var result = bitacoras.Where(bitacora =>
                bitacora.Usuario.Contains(txtUsuario.Text));

            if (!cbTipo.SelectedItem.ToString().Equals("Todos"))
            {
                result = result.Where(bitacora =>
                bitacora.Tipo.Contains(cbTipo.SelectedItem.ToString()));
            }

            // The date range applies only when both pickers have a value; setting just one leaves
            // dates unfiltered.
            if (dpDesde.SelectedDate != null)
            {
                if (dpHasta.SelectedDate != null)
                {
                    DateTime hasta = dpHasta.SelectedDate.Value;
                    // Moving the end one day forward makes the chosen last day inclusive: Hasta =
                    // 10 May becomes 11 May 00:00, so an entry at 10 May 18:30 is kept.
                    hasta = hasta.AddDays(1);

                    result = result.Where(bitacora =>
                     bitacora.Fecha >= dpDesde.SelectedDate && bitacora.Fecha <= hasta);

                }
            }

            dataBitacoras.ItemsSource = null;
            dataBitacoras.ItemsSource = result;

            // The query is lazy and its lambdas read the controls when enumerated, so ToList fixes
            // the matches as they were at this click.
            filtroBitacoras = result.ToList();
        }

        private void btnExportar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception from building the table or driving Excel ends in the same generic
                // message.
                var data = convertirLista();
                exportar(data);
            }
            catch
            {
                MessageBox.Show("Hubo un error al exportar, intenta de nuevo");
            }

        }

        public DataTable convertirLista()
        {
            List<classes.Bitacora> busqueda = new List<classes.Bitacora>();
            // With no search yet the full log is exported; after a search, only its matches, as the
            // grid shows them.
            if (filtroBitacoras == null)
            {
                busqueda.AddRange(bitacoras);
            }
            else
            {
                busqueda.AddRange(filtroBitacoras);
            }
            // The order in which columns are added here is the column order of the sheet.
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn("Usuario", typeof(string)));
            dt.Columns.Add(new DataColumn("Descripcion", typeof(string)));            
            dt.Columns.Add(new DataColumn("Referencia", typeof(string)));
            dt.Columns.Add(new DataColumn("Fecha", typeof(DateTime)));
            dt.Columns.Add(new DataColumn("Tipo", typeof(string)));

            foreach (classes.Bitacora bitacora in busqueda)
            {
                DataRow row = dt.NewRow();
                row["Usuario"] = bitacora.Usuario;
                row["Descripcion"] = bitacora.Descripcion;
                row["Referencia"] = bitacora.Referencia;
                row["Fecha"] = bitacora.Fecha;
                row["Tipo"] = bitacora.Tipo;
                dt.Rows.Add(row);
            }
            return dt;
        }
        public void exportar(DataTable dt)
        {
            Excel.Application xlApp = new Excel.Application();
            Excel.Workbook wBook = xlApp.Workbooks.Add(Type.Missing);
            try
            {
                Excel.Worksheet wSheet = (Excel.Worksheet)wBook.ActiveSheet;
                wSheet.Name = "Bitacora";

                // Row 1 holds the headers and the counter grows before each data row, so data
                // starts at row 2; with 3 entries it ends at 4, the last used row.
                int startRowIndex = 1;
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    wSheet.Cells[1, i + 1] = dt.Columns[i].ColumnName;
                }
                foreach (DataRow row in dt.Rows)
                {
                    startRowIndex++;
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        // Every value is written as text, so Fecha lands as its string form rather
                        // than as an Excel date.
                        wSheet.Cells[startRowIndex, j + 1] = row[j].ToString();
                    }
                }

                // Autofit covers the header row and all data rows, so columns fit the widest
                // value.
                wSheet.Range[wSheet.Cells[1, 1], wSheet.Cells[startRowIndex, dt.Columns.Count]].EntireColumn.AutoFit();

                string strSaveFileName = "";
                SaveFileDialog objDialog = new SaveFileDialog();
                objDialog.Filter = "Excel |*.xlsx";
                objDialog.DefaultExt = "xlsx";
                // If the dialog is cancelled, nothing is saved.
                if (objDialog.ShowDialog() == true)
                {
                    strSaveFileName = objDialog.FileName;
                    wBook.SaveAs(strSaveFileName, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing, Excel.XlSaveAsAccessMode.xlNoChange,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                }
            }
            finally
            {
                // Closing without saving again, and quitting, runs whether or not the dialog was
                // accepted, and also when an error is passed on to the caller.
                wBook.Close(false, Type.Missing, Type.Missing);

                xlApp.Quit();
            }
        }
    }
}
