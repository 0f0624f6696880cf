using MySql.Data.MySqlClient;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Lorleza.classes;
using Lorleza.classes.funciones;

namespace Lorleza.capturas.modificar
{
    /// <summary>
    /// Interaction logic for Devolucion.xaml
    /// </summary>
    public partial class Devolucion : Window
    {
        private Captura capturaDevolucion = new Captura();
        private Devolver devolucion = new Devolver();
        private int idUsuario;

        public Devolucion(Captura captura, int usuario )
        {
            InitializeComponent();
            capturaDevolucion = captura;
            idUsuario = usuario;

            List<string> metodosDevolucion = new List<string> { "Efectivo", "Saldo a favor" };
            cbMetodo.ItemsSource = metodosDevolucion;

            // Selecting the first entry means cbMetodo.SelectedItem is never null when saving.
            cbMetodo.SelectedIndex = 0;

            lblCantidad.Content = "El saldo a devolver es de máximo $" + capturaDevolucion.Poliza.CantidadPagada.ToString();

            txtCantidad.Text = capturaDevolucion.Poliza.CantidadPagada.ToString();
        }

        private void txtCantidad_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the box always clears it, including the prefilled maximum, so the user must
            // retype the amount.
            txtCantidad.Text = "";
        }

        private void btnVolver_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A parse error and an amount that is not above 0 or over the maximum all fall into
                // the outer catch, which shows the allowed range either way.
                decimal cantidad = decimal.Parse(txtCantidad.Text);
                if (cantidad <= 0 || cantidad > capturaDevolucion.Poliza.CantidadPagada)
                {
                    throw new Exception();
                }

                // The amount is stored as a negative (outgoing money); the balance update below
                // flips it back to positive and adds it to the client's balance.
                devolucion.Cantidad = -cantidad;
                devolucion.Comentarios = txtComentarios.Text;
                devolucion.Metodo = cbMetodo.SelectedItem.ToString();

                try
                {
                    // The customer's credit balance is only updated for the credit method, and
                    // before the partial refund is saved: it is set from the balance read when the
                    // window opened, so a retry after a failed save sets the same value again
                    // instead of recording the refund twice.
                    if( devolucion.Metodo.Equals("Saldo a favor") )
                    {
                        GuardarDatos.ActualizarSaldoAFavor(capturaDevolucion.Cliente.Matricula, capturaDevolucion.Cliente.SaldoAFavor - devolucion.Cantidad);
                    }

                    GuardarDatos.GuardarDevolucionParcial(capturaDevolucion, devolucion, idUsuario);

                    DialogResult = true;
                }
                catch
                {
                    MessageBox.Show("No se pudo guardar la cancelacion, intenta de nuevo");
                }
            }
            catch
            {
                MessageBox.Show("La cantidad a devolver debe ser mayor a $0 y menor o igual a $" + capturaDevolucion.Poliza.CantidadPagada.ToString());
            }
        }

        /// <summary>
        /// Returns the same object that was filled in during save, so callers should read it only
        /// after DialogResult is true.
        /// </summary>
        public Devolver ObtenerDevolucion()
        {
            return devolucion;
        }
    }
}
