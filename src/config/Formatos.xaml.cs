/*
 * A settings page that loads six heading texts and four commission values through ObtenerDatos
 * into text boxes, and writes them back when Aceptar is pressed. Each box is tied to its entry
 * only by list position, so loading and saving must keep the same order. Nothing is saved unless
 * every commission parses as a decimal.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Lorleza.classes.funciones;

namespace Lorleza.config
{
    /// <summary>
    /// Lógica de interacción para Formatos.xaml
    /// </summary>
    public partial class Formatos : Page
    {
        public Formatos()
        {
            InitializeComponent();
            // The fixed indexes assume at least six titles and four commissions; shorter lists
            // make the constructor throw.
            List<string> titulos = ObtenerDatos.ObtenerTitulos();
            List<string> comisiones = ObtenerDatos.ObtenerComisiones();
            txtEmpresa.Text = titulos[0];
            txtSubtitulo.Text = titulos[1];
            txtDireccion.Text = titulos[2];
            txtDelegacion.Text = titulos[3];
            txtZona.Text = titulos[4];
            txtTelefono.Text = titulos[5];

            txtDebito.Text = comisiones[0];
            txtCredito.Text = comisiones[1];
            txtTresMeses.Text = comisiones[2];
            txtSeisMeses.Text = comisiones[3];
        }

        private void BtnAceptar_Click(object sender, RoutedEventArgs e)
        {
            // The order matches the indexes used when loading: index 0 is the company, and so on
            // through index 5, the phone.
            List<string> titulos = new List<string>()
            {
                txtEmpresa.Text,
                txtSubtitulo.Text,
                txtDireccion.Text,
                txtDelegacion.Text,
                txtZona.Text,
                txtTelefono.Text
            };

            List<string> comisiones = new List<string>()
            {
                txtDebito.Text,
                txtCredito.Text,
                txtTresMeses.Text,
                txtSeisMeses.Text
            };

            // Parsing only checks the values; the original strings are what get saved. One bad
            // entry, such as "2.5x", returns before either list is written.
            foreach(string n in comisiones)
            {
                try
                {
                    decimal.Parse(n);

                }
                catch
                {
                    MessageBox.Show("Error al guardar las comisiones, favor de verificar los datos.");
                    return;
                }
            }

            // Titles and commissions are saved by two separate calls, in this order.
            ObtenerDatos.ActualizarTitulos(titulos);
            ObtenerDatos.ActualizarComisiones(comisiones);
            MessageBox.Show("Cambios registrados con éxito");
        }
    }
}
