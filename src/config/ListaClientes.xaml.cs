/*
 * A page that lists clients from ObtenerDatos in a grid. It offers a text search, a form that adds
 * a client with the current user name, and an edit button that opens an EditarMatricula window for
 * the selected row. The full list stays in listaClientes, and searches filter that copy without
 * reloading. ActualizarClientes reloads the list and is public so that the edit window, which
 * receives this page, can refresh it. Any selection change enables the edit button, and each
 * refresh disables it again.
 */
using Lorleza.classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Lorleza.config
{
    /// <summary>
    /// Lógica de interacción para ListaClientes.xaml
    /// </summary>
    public partial class ListaClientes : Page
    {
        private List<Cliente> listaClientes = new List<Cliente>();
        /// <summary>
        /// User name given by the caller, passed on to GuardarNuevoCliente.
        /// </summary>
        private string usuario;
        public ListaClientes(string usuario)
        {
            InitializeComponent();
            this.usuario = usuario;
            listaClientes = classes.funciones.ObtenerDatos.obtenerClientes();
            actualizarTabla(listaClientes);
        }
        void actualizarTabla(List<Cliente> clientes)
        {
            // ItemsSource is cleared first because WPF does not allow Items to be changed while an
            // ItemsSource is bound.
            dataClientes.ItemsSource = null;
            dataClientes.Items.Clear();
            dataClientes.ItemsSource = clientes;
        }

        private void btnBuscar_Click(object sender, RoutedEventArgs e)
        {
            buscar();
        }

        /// <summary>
        /// Busca en la lista el texto introducido y actualiza la tabla de datos
        /// </summary>
        void buscar()
        {
            List<Cliente> clientesBusqueda = new List<Cliente>();
            if (txtBuscar.Text != "")
            {
                // Text made only of letters searches names; text with any digit, space or symbol
                // searches matrículas. For example, "Ana" matches names containing "Ana" (the
                // match is case-sensitive), while "Ana Ruiz" or "123" is looked up in Matricula.
                if (txtBuscar.Text.All(char.IsLetter))
                {
                    foreach (var cliente in listaClientes)
                    {
                        if (cliente.Nombre.Contains(txtBuscar.Text))
                        {
                            clientesBusqueda.Add(cliente);
                        }
                    }
                }
                else
                {
                    foreach (var cliente in listaClientes)
                    {
                        if (cliente.Matricula.Contains(txtBuscar.Text))
                        {
                            clientesBusqueda.Add(cliente);
                        }
                    }
                }
            }
            else
            {
                // An empty search shows the whole cached list again.
                clientesBusqueda = listaClientes;
            }
            actualizarTabla(clientesBusqueda);
            // The box is cleared after every search, so the grid keeps the last filter while the
            // text box is empty.
            txtBuscar.Text = "";
        }

        private void txtBuscar_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                buscar();
            }
        }

        private void btnAgregar_Click(object sender, RoutedEventArgs e)
        {
            Cliente clienteNuevo = new Cliente()
            {
                Adscripcion = txtAdscripcion.Text,
                Celular = txtCelular.Text,
                Ciudad = txtCiudad.Text,
                CodigoPostal = txtCodigoPostal.Text,
                Comentarios = txtComentarios.Text,
                Correo = txtCorreo.Text,
                CorreoExtra = txtCorreoAdicional.Text,
                Direccion = txtDireccion.Text,
                Estado = txtEstado.Text,
                Matricula = txtMatricula.Text,
                Nombre = txtNombre.Text,
                Telefono = txtTelefono.Text
            };

            // The Cliente saves itself using the user name. The cached list and the grid are left
            // as they are.
            clienteNuevo.GuardarNuevoCliente(usuario);
        }

        private void txtComentarios_GotFocus(object sender, RoutedEventArgs e)
        {
            // "Comentarios" acts as placeholder text and is cleared on focus; any other text is
            // kept.
            if (txtComentarios.Text == "Comentarios")
            {
                txtComentarios.Text = "";
            }
        }

        private void btn_editar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The selected row's Matricula must parse as an int. A missing selection or a
                // non-numeric value throws, and the catch shows the full exception text. This page
                // is passed in so the window can call ActualizarClientes.
                config.ClienteMatricula.EditarMatricula editarMatricula = new ClienteMatricula.EditarMatricula(int.Parse(((Cliente)dataClientes.SelectedItem).Matricula),this);
                editarMatricula.Show();
            }
            catch(Exception ex)
            {
                MessageBox.Show("Error inesperado\nInformación adicional:\n" + ex.ToString(),"Error",MessageBoxButton.OK,MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Actualiza la lista de clientes y retorna a estado default el botón editar
        /// </summary>
        public void ActualizarClientes()
        {
            // The list is fetched again, so edits made elsewhere appear, and the edit button stays
            // disabled until a new selection.
            listaClientes = classes.funciones.ObtenerDatos.obtenerClientes();
            actualizarTabla(listaClientes);
            btn_editar.IsEnabled = false;
        }

        private void dataClientes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btn_editar.IsEnabled = true;
        }
    }
}
