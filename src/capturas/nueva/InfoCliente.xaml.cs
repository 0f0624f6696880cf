/*
 * Drives a WPF page for finding, creating and editing one client, all through the shared cliente
 * field. A search by matricula or by name either fills the twelve form boxes or shows a result
 * grid, and BtnSelect then loads the chosen row into the form. Nuevo and Editar unlock the boxes,
 * and Guardar copies them back into cliente. Whether the matricula box is unlocked decides if
 * Guardar saves a new client or an edit. Other pages read the current client through
 * ObtenerEstado, which throws when no matricula is set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lorleza.classes;

namespace Lorleza.capturas.nueva
{
    /// <summary>
    /// Lógica de interacción para InfoCliente.xaml
    /// </summary>
    public partial class InfoCliente : Page
    {
        /// <summary>
        /// Current client behind the form; a search, Nuevo or a row selection replaces it, and
        /// ObtenerEstado hands it out.
        /// </summary>
        private Cliente cliente = new Cliente();
        /// <summary>
        /// The twelve form boxes in one list, so the ForEach helpers can clear, lock or unlock them
        /// together; the comments box is included even while hidden.
        /// </summary>
        public List<TextBox> formulario;
        /// <summary>
        /// Last name-search result, bound to dataResultados; a matricula search resets it to an
        /// empty list.
        /// </summary>
        private List<Cliente> resultados = new List<Cliente>();

        /// <summary>
        /// User name passed to the save and edit calls; only the first constructor sets it.
        /// </summary>
        string usuario;
        /// <summary>
        /// Opens the page empty and locked, with the comments box and result grid hidden, ready for
        /// a search or a new client.
        /// </summary>
        public InfoCliente(string usuario)
        {
            InitializeComponent();

            this.usuario = usuario;
            
            this.formulario = new List<TextBox>() { txtMatricula,
                                            txtAdscripcion,
                                            txtNombre,
                                            txtDireccion,
                                            txtTelefono,
                                            txtCodigo,
                                            txtEstado,
                                            txtCiudad,
                                            txtCorreo,
                                            txtCorreoExtra,
                                            txtComentarios,
                                            txtCelular
                                            };

            txtComentarios.Visibility = Visibility.Collapsed;

            gridResultados.Visibility = Visibility.Collapsed;

            this.ShowsNavigationUI = false;

            formulario.ForEach(DesactivarFormulario);
        }

        /// <summary>
        /// Opens the page on an existing client, locked but with Edit enabled. The form is filled
        /// before the box list is built, which works because LlenarFormulario uses the named boxes
        /// directly.
        /// </summary>
        public InfoCliente(Cliente cliente)
        {
            this.cliente = cliente;
            InitializeComponent();

            txtComentarios.Visibility = Visibility.Collapsed;

            gridResultados.Visibility = Visibility.Collapsed;

            this.ShowsNavigationUI = false;

            LlenarFormulario(cliente);

            this.formulario = new List<TextBox>() { txtMatricula,
                                            txtAdscripcion,
                                            txtNombre,
                                            txtDireccion,
                                            txtTelefono,
                                            txtCodigo,
                                            txtEstado,
                                            txtCiudad,
                                            txtCorreo,
                                            txtCorreoExtra,
                                            txtComentarios,
                                            txtCelular
                                            };

            formulario.ForEach(DesactivarFormulario);

            CambiarEstadoBotonEditar(true);


        }

        private void BtnBuscar_Click(object sender, RoutedEventArgs e)
        {
            btnGuardar.IsEnabled = false;
            btnEditar.IsEnabled = false;
            formulario.ForEach(DesactivarFormulario);
            // Any text that isn't an integer becomes -1, which routes to the name search below;
            // typing -1 itself does the same.
            int mat = 0;
            try
            {
                mat = Int32.Parse(txtBuscar.Text);
            }catch
            {
                mat = -1;
            }   

            // Swaps in a new Cliente so the lookup starts from an empty object and nothing from
            // the previous client carries into the result.
            LimpiarObjetoCliente(cliente);

            try
            {
                // The name box wins whenever it has text: matricula 123 with name Ana searches by
                // name, and matricula abc with an empty name searches by the empty name.
                if (mat == -1 || txtBuscarNombre.Text != "")
                {
                    this.resultados = cliente.BuscarClientePorNombre(txtBuscarNombre.Text);
                    if(resultados == null)
                    {
                        // Leaves the form unchanged by jumping to the catch below, which reports it.
                        throw new Exception();
                    }
                    txtBuscar.Text = "";
                }
                else
                {
                    cliente.BuscarClientePorMatricula(mat);
                    // A matricula search has no list, so a miss does not show an earlier name search.
                    this.resultados = new List<Cliente>();
                }
                // The boxes are cleared only once the lookup has not thrown, so a failed search
                // leaves the last client's text in place.
                formulario.ForEach(LimpiarFormulario);
                // A null Matricula means no single client was found, so the result grid is shown
                // instead, unless nobody was found: Cliente has said so and the page stays on its
                // search.
                if (cliente.Matricula != null)
                {
                    LlenarFormulario(cliente);

                    CambiarEstadoBotonEditar(true);
                }
                else
                {
                    CambiarEstadoBotonEditar(false);

                    // The grid appears only when the name search returned at least one client; a
                    // matricula miss keeps it hidden because resultados is empty.
                    gridResultados.Visibility = resultados.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                    dataResultados.ItemsSource = this.resultados;

                    btnSelect.IsEnabled = false;
                }


                txtBuscar.Text = "";
                txtBuscarNombre.Text = "";
            }
            catch
            {
                MessageBox.Show("No se pudo realizar la búsqueda del cliente.");
            }
        }

        /// <summary>
        /// Starts a new client: fresh object, empty unlocked boxes, Save on, Edit off. Leaving
        /// txtMatricula enabled is what later makes BtnGuardar_Click create a client instead of
        /// editing one.
        /// </summary>
        private void BtnNuevo_Click(object sender, RoutedEventArgs e)
        {
            cliente = new Cliente();

            formulario.ForEach(LimpiarFormulario);
            formulario.ForEach(ActivarFormulario);
            btnGuardar.IsEnabled = true;
            CambiarEstadoBotonEditar(false);
            txtMatricula.Focus();

        }

        /// <summary>
        /// Unlocks the form but keeps the matricula locked, which keeps the key fixed and makes
        /// BtnGuardar_Click take the edit path.
        /// </summary>
        private void BtnEditar_Click(object sender, RoutedEventArgs e)
        {
            formulario.ForEach(ActivarFormulario);
            txtMatricula.IsEnabled = false;
            btnGuardar.IsEnabled = true;
            txtAdscripcion.Focus();

        }

        private void BtnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // The form is copied into the object before either branch runs, so both save and edit
            // send what is on screen.
            GuardarClienteEnObjeto(cliente);

            if (txtMatricula.IsEnabled == true)
            {

                // On success the form locks and Edit turns on; on failure cliente becomes a fresh
                // object while the boxes stay unlocked and Save stays on, so the user can correct
                // the data and retry.
                if (cliente.GuardarNuevoCliente(usuario))
                {
                    formulario.ForEach(DesactivarFormulario);
                    btnGuardar.IsEnabled = false;
                    CambiarEstadoBotonEditar(true);
                }else
                {
                    cliente = new Cliente();
                }
            }
            else
            {
                // The edit path locks the form and re-enables Edit straight after the call.
                cliente.EditarCliente(usuario);
                formulario.ForEach(DesactivarFormulario);
                btnGuardar.IsEnabled = false;
                CambiarEstadoBotonEditar(true);

            }
        }

        /// <summary>
        /// Copies every box into the given client, including the comments even when their box is
        /// hidden.
        /// </summary>
        private void GuardarClienteEnObjeto(Cliente cliente)
        {
            cliente.Matricula = txtMatricula.Text;
            cliente.Adscripcion = txtAdscripcion.Text;
            cliente.Nombre = txtNombre.Text;
            cliente.Direccion = txtDireccion.Text;
            cliente.Telefono = txtTelefono.Text;
            cliente.Celular = txtCelular.Text;
            cliente.CodigoPostal = txtCodigo.Text;
            cliente.Estado = txtEstado.Text;
            cliente.Ciudad = txtCiudad.Text;
            cliente.Correo = txtCorreo.Text;
            cliente.CorreoExtra = txtCorreoExtra.Text;
            cliente.Comentarios = txtComentarios.Text;
        }

        private void LlenarFormulario(Cliente cliente)
        {
            txtMatricula.Text = cliente.Matricula;
            txtAdscripcion.Text = cliente.Adscripcion;
            txtNombre.Text = cliente.Nombre;
            txtDireccion.Text = cliente.Direccion;
            txtTelefono.Text = cliente.Telefono;
            txtCelular.Text = cliente.Celular;
            txtCodigo.Text = cliente.CodigoPostal;
            txtEstado.Text = cliente.Estado;
            txtCiudad.Text = cliente.Ciudad;
            txtCorreo.Text = cliente.Correo;
            txtCorreoExtra.Text = cliente.CorreoExtra;
            txtComentarios.Text = cliente.Comentarios;
        }

        private void LimpiarObjetoCliente(Cliente cliente)
        {
            this.cliente = new Cliente();
        }

        private void LimpiarFormulario(TextBox txt)
        {
            txt.Text = "";
        }

        private void DesactivarFormulario(TextBox txt)
        {
            txt.IsEnabled = false;
        }

        private void ActivarFormulario(TextBox txt)
        {
            txt.IsEnabled = true;
        }

        /// <summary>
        /// True enables Edit in white text; false disables it and greys the text so the disabled
        /// state can be seen.
        /// </summary>
        private void CambiarEstadoBotonEditar(bool bandera)
        {
            
            if (bandera)
            {
                btnEditar.IsEnabled = true;
                btnEditar.Foreground = Brushes.White;
            }
            else
            {
                btnEditar.IsEnabled = false;
                btnEditar.Foreground = Brushes.DarkGray;
            }

        }

        /// <summary>
        /// Returns the current client to other pages and throws a plain Exception when its
        /// matricula is null or empty, so callers must catch it.
        /// </summary>
        public Cliente ObtenerEstado()
        {
            ValidarCliente();

            return this.cliente;
        }

        private void ValidarCliente()
        {
            if(cliente.Matricula =="" || cliente.Matricula == null )
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// The comments box shows only while the notes checkbox is checked; its text is kept while
        /// the box is hidden.
        /// </summary>
        private void CbNotas_Checked(object sender, RoutedEventArgs e)
        {
            txtComentarios.Visibility = Visibility.Visible;
        }

        private void CbNotas_Unchecked(object sender, RoutedEventArgs e)
        {
            txtComentarios.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Any selection change, including one that clears the selection, re-enables Select;
        /// BtnSelect_Click handles the empty case.
        /// </summary>
        private void DataResultados_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnSelect.IsEnabled = true;
        }

        /// <summary>
        /// Loads the chosen grid row into the form. With no row selected the cast gives null and
        /// reading Matricula throws, and a row with a null matricula throws on purpose; both land
        /// in the catch, which only disables Select.
        /// </summary>
        private void BtnSelect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                cliente = (Cliente)dataResultados.SelectedItem;
                if(cliente.Matricula == null)
                {
                    throw new Exception();
                }
                

                gridResultados.Visibility = Visibility.Collapsed;


                LlenarFormulario(cliente);

                CambiarEstadoBotonEditar(true);
            }
            catch
            {
                btnSelect.IsEnabled = false;
            }
        }

        /// <summary>
        /// Enter in the search box runs the same search as the button; the handler never reads its
        /// event args, so passing null is harmless.
        /// </summary>
        private void TxtBuscar_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                BtnBuscar_Click(sender, null);
            }
        }
    }
}
