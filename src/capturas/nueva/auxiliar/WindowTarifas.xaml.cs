/*
 * Opens a window that lists the seasons (Temporada) of one provider in a grid, with the provider's
 * name in the title label.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Lorleza.classes;
using Lorleza.classes.funciones;

namespace Lorleza.capturas.nueva.auxiliar
{
    /// <summary>
    /// Lógica de interacción para WindowTarifas.xaml
    /// </summary>
    public partial class WindowTarifas : Window
    {
        public WindowTarifas(Proveedor proveedor)
        {
            InitializeComponent();
            lbProveedor.Content = "Tarifas " + proveedor.Nombre;
            List<Temporada> _listaTemporadas = new List<Temporada>();
            try
            {
                // When this query throws, the grid stays without a source and the user gets a
                // message box instead.
                _listaTemporadas = ObtenerDatos.obtenerTemporadasPorProveedor(proveedor.Id);

                dataTarifas.ItemsSource = _listaTemporadas;
            }
            catch
            {
                MessageBox.Show("No se puedieron obtener las tarifas de este proveedor");
            }
        }
    }
}
