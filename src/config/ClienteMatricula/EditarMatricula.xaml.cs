/*
 * Lets the user move a client from its current matrícula to a new one. The window is opened with
 * the current number and the list that opened it. On save it runs the cliente_update_matricula
 * procedure with both numbers, refreshes that list and closes.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;
using Lorleza.classes;

namespace Lorleza.config.ClienteMatricula
{
    /// <summary>
    /// Lógica de interacción para EditarMatricula.xaml
    /// </summary>
    public partial class EditarMatricula : Window
    {
        private int matriculaActual;
        private ListaClientes caller;
        public EditarMatricula(int id, ListaClientes c)
        {
            InitializeComponent();
            matriculaActual = id;
            caller = c;
            lbActual.Content = "Actual: " + id.ToString();
        }

        private void Btn_guardar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A non-numeric entry throws here and lands in the catch, so no database call is
                // made and the window stays open.
                int idNuevo = int.Parse(txt_nueva.Text);
                using (MySqlConnection conn = new MySqlConnection(ConnectionString.GetString()))
                {
                    conn.Open();
                    MySqlCommand comm = new MySqlCommand("cliente_update_matricula", conn);
                    comm.CommandType = System.Data.CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("_actual", matriculaActual);
                    comm.Parameters.AddWithValue("_nuevo", idNuevo);
                    comm.ExecuteNonQuery();
                    conn.Close();
                }
                MessageBox.Show("Matricula actualizada con éxtito", "Operación completada", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // The caller's list is reloaded before closing so it shows the new matrícula; on
                // any failure neither the reload nor the close happens.
                caller.ActualizarClientes();
                this.Close();
            }
            catch(Exception ex)
            {
                MessageBox.Show("Error al cambiar matricula\nInforación adicional\n" + ex.ToString(), "¡Error!", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
