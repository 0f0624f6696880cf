/*
 * Lists suppliers in a grid, filters that list in memory by name text and by supplier type, and
 * opens the selected supplier for editing or deletes it. ActualizarTabla loads the full list into
 * listaProveedores at construction and after a deletion; searches and type changes only bind
 * filtered views of it and never query again. The user name passed in goes to the edit page and is
 * used to look up the user's Id for deletion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lorleza.classes;
using Lorleza.classes.funciones;
using Lorleza.config;

namespace Lorleza.reportes
{
    /// <summary>
    /// Interaction logic for Proveedores.xaml
    /// </summary>
    public partial class Proveedores : Page
    {
        /// <summary>
        /// User name given by the caller; used to pass on to NuevoProveedor and to find the user's
        /// Id when deleting.
        /// </summary>
        private string usuario;

        public Proveedores(string usuario)
        {
            InitializeComponent();
            this.usuario = usuario;
            List<string> tipos = new List<string> {"Todos",
                "Hotel",
                "Aerolinea",
                "Autobuses",
                "Operadora",
                "Magnicharter"
            };
            cbTipo.ItemsSource = tipos;
            cbTipo.SelectedIndex = 0;
            ActualizarTabla();
        }

        /// <summary>
        /// Unfiltered supplier list; every filter below is built from it.
        /// </summary>
        private List<Proveedor> listaProveedores = new List<Proveedor>();

        private void ActualizarTabla()
        {
            listaProveedores = ObtenerDatos.ObtenerListaProveedoresLight();
            dataProveedores.ItemsSource = null;
            dataProveedores.ItemsSource = listaProveedores;
        }

        private void DataGrid_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        //Función para realizar un scroll suave sobre los datagrids
        {
            // Integer division: a wheel notch with Delta 120 moves the offset by 40, up for a
            // positive Delta and down for a negative one.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta / 3);
        }

        private void BtnBuscar_Click(object sender, RoutedEventArgs e)
        {
            // Case-sensitive substring match on Nombre; empty text matches every supplier. The
            // type combo is not applied here, so Buscar shows name matches of every type. The
            // query is deferred and runs when the grid reads it.
            IEnumerable<Proveedor> listaBusqueda = listaProveedores.Where(proveedor => proveedor.Nombre.Contains(txtBuscar.Text));
            dataProveedores.ItemsSource = null;
            dataProveedores.ItemsSource = listaBusqueda;
        }

        private void TxtBuscar_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //Busca con enter
            if (e.Key==System.Windows.Input.Key.Return)
            {
                // Enter runs the same search as the button.
                BtnBuscar_Click(btnBuscar, e);
            }
        }

        private void CbTipo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTipo.SelectedItem.ToString()!="Todos")
            {
                // Both filters use substring matching, so a Tipo that contains the chosen word
                // also matches; the current name text is applied as well.
                IEnumerable<Proveedor> listaBusqueda = listaProveedores.Where(proveedor => proveedor.Nombre.Contains(txtBuscar.Text)).Where(proveedor => proveedor.Tipo.Contains(cbTipo.SelectedItem.ToString()));
                dataProveedores.ItemsSource = null;
                dataProveedores.ItemsSource = listaBusqueda;

            }
            else
            {
                BtnBuscar_Click(btnBuscar, e);
            }
        }

        private void DataProveedores_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both buttons are enabled on any change of selection, including when the grid is
            // rebound and the selection is cleared. The catch blocks below disable them again if
            // no supplier is selected, and otherwise show the error.
            btnEditar.IsEnabled = true;
            btnEliminar.IsEnabled = true;
        }

        private void BtnEditar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no selection the cast gives null and reading Id throws, which the catch
                // turns into disabling the button.
                Proveedor seleccionar = (Proveedor)dataProveedores.SelectedItem;
                // The grid holds the light records, so the full supplier is fetched by Id before
                // it is handed to NuevoProveedor along with the user name.
                NuevoProveedor np = new NuevoProveedor(ObtenerDatos.ObtenerProveedorUnico(seleccionar.Id), usuario);
                // This page does not reload its table after the popup.
                PopUp pp = new PopUp(np) { MinWidth = 1292 };
                pp.Show();
            }
            catch
            {
                // A supplier still selected here means the fetch or the popup failed, so the user
                // is told; otherwise the button is just disabled.
                if (dataProveedores.SelectedItem != null)
                {
                    MessageBox.Show("No fue posible abrir el proveedor");
                }
                else
                {
                    btnEditar.IsEnabled = false;
                }
            }
        }

        private void btnEliminar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The confirmation comes before the selection is checked; with nothing selected, a
                // Yes leads to the exception and the button being disabled.
                if (MessageBox.Show("¿Quieres eliminar este proveedor?", "Confirmación", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Proveedor seleccionar = (Proveedor)dataProveedores.SelectedItem;
                    // The user record is looked up by name to get the Id recorded with the
                    // deletion.
                    Usuario usu =ObtenerDatos.Usuario(usuario);
                    // Passes the supplier Id, the user Id and the supplier name.
                    BorrarDatos.Proveedor(seleccionar.Id, usu.Id, seleccionar.Nombre);
                    MessageBox.Show("Proveedor eliminado con éxito");
                    // Reloads the full list from the source, so the grid shows all suppliers again
                    // with no name or type filter.
                    ActualizarTabla();
                }

            }
            catch
            {
                // Same split as in BtnEditar_Click: an error message when a supplier is selected,
                // otherwise the button is disabled.
                if (dataProveedores.SelectedItem != null)
                {
                    MessageBox.Show("No fue posible eliminar el proveedor");
                }
                else
                {
                    btnEliminar.IsEnabled = false;
                }
            }
        }
    }
}
