/*
 * A page for managing users. It lists them from ObtenerDatos, and a single form either creates a
 * user or edits the selected one, chosen by the modo field ("Agregar" or "Editar").
 * BtnEditar_Click copies the selected user into the form and switches to Editar. Saving in that
 * mode writes only the fields that changed and then returns to Agregar. Every save and delete
 * passes the Id of the acting user, who is loaded in the constructor from the given name.
 * Passwords are hashed with Encrypt.GetSHA256 before they are passed on.
 */
using Lorleza.classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Lorleza.classes.funciones;

namespace Lorleza.config
{
    /// <summary>
    /// Lógica de interacción para ListaUsuarios.xaml
    /// </summary>
    public partial class ListaUsuarios : Page
    {
        /// <summary>
        /// Acting user; its Id goes with every change.
        /// </summary>
        private Usuario usuario;
        /// <summary>
        /// User loaded into the form; set only while modo is "Editar".
        /// </summary>
        private Usuario editar;
        private string modo = "Agregar";
        private List<Usuario> listaUsuarios = new List<Usuario>();
        public ListaUsuarios(string usuario)
        {
            InitializeComponent();
            try
            {
                ActualizarUsuarios();
                this.usuario = ObtenerDatos.Usuario(usuario);
            }
            catch
            {
                MessageBox.Show("No se han podido obtener los datos, favor de intentarlo más tarde");
                // Closing waits for Loaded because the page has no parent Window while it is being
                // constructed.
                Loaded += (s, e) => GetParents.GetParent<Window>(this).Close();
            }
        }

        void ActualizarUsuarios()
        {
            dataUsuarios.ItemsSource = null;
            // The same list feeds both the grid and the alias search.
            dataUsuarios.ItemsSource = listaUsuarios = ObtenerDatos.ListaUsuarios();
        }

        private void BtnAgregar_Click(object sender, RoutedEventArgs e)
        {
            if (modo == "Agregar")
            {
                try
                {
                    ValidarUsuario();
                    string contrasena = Encrypt.GetSHA256(txtContra.Password.ToString());

                    // The level codes are Admin 1, Master 100 and Vendedor 200. If no option is
                    // checked, a new user gets 50.
                    int nivel = 50;
                    if (rbAdmin.IsChecked == true)
                    {
                        nivel = 1;
                    }
                    else if (rbMaster.IsChecked == true)
                    {
                        nivel = 100;
                    }
                    else if (rbVendedor.IsChecked == true)
                    {
                        nivel = 200;
                    }
                    Usuario user = new Usuario()
                    {
                        Alias = txtUsuario.Text,
                        Nombre = txtNombre.Text,
                        Nivel = nivel
                    };

                    // Any exception, whether from validation or from saving, ends in the same
                    // generic message below.
                    GuardarDatos.NuevoUsuario(user, contrasena, usuario.Id);
                    ActualizarUsuarios();
                    LimpiarFormulario();
                    MessageBox.Show("Usuario creado con éxito.");
                }
                catch
                {
                    MessageBox.Show("Datos de usuario incorrectos, favor de revisar los datos");
                }
            }
            else
            {
                try
                {
                    ValidarEdicion();
                    // Each changed field is a separate save call, so a failure part way keeps the
                    // earlier changes and leaves the form in edit mode.
                    if (editar.Alias != txtUsuario.Text)
                    {
                        MessageBox.Show("Cambiar alias de " + editar.Alias + " a " + txtUsuario.Text + " con el id: " + editar.Id);
                        GuardarDatos.CambiarAliasUsuario(editar.Id, txtUsuario.Text,usuario.Id);
                    }
                    if (editar.Nombre != txtNombre.Text)
                    {
                        MessageBox.Show("Cambiar nombre " + editar.Nombre + " a " + txtNombre.Text + " con el id: " + editar.Id);
                        GuardarDatos.GuardarNombreUsuario(editar.Id, txtNombre.Text, usuario.Id);
                    }
                    // An empty password keeps the current one; otherwise the hash is stored.
                    if (txtContra.Password.ToString() != "")
                    {
                        if (txtContra.Password.ToString() == txtConfirmar.Password.ToString())
                        {
                            string contra = Encrypt.GetSHA256(txtContra.Password.ToString());
                            GuardarDatos.GuardarContrasenaUsuario(editar.Id, contra, usuario.Id);
                        }
                        else
                        {
                            MessageBox.Show("No coinciden las contraseñas");
                        }
                    }

                    // The level starts at 0 when no option is checked. It is saved only when it
                    // differs from the stored level, for example 100 to 200.
                    int nivel = 0;
                    if (rbAdmin.IsChecked == true)
                    {
                        nivel = 1;
                    }
                    else if (rbMaster.IsChecked == true)
                    {
                        nivel = 100;
                    }
                    else if (rbVendedor.IsChecked == true)
                    {
                        nivel = 200;
                    }
                    if (nivel != editar.Nivel)
                    {
                        GuardarDatos.CambiarPermisoUsuario(editar.Id, nivel, usuario.Id);
                    }
                    MessageBox.Show("Cambio de información guardada con éxito");
                    modo = "Agregar";
                    editar = null;
                    LimpiarFormulario();
                    lbModo.Content = "Agregar usuario";
                    btnAgregar.Content = "Agregar";
                }
                catch
                {
                    MessageBox.Show("Datos de usuario incorrectos, favor de revisar los datos");
                }
            }
            // The list is reloaded after either branch, even when it failed.
            ActualizarUsuarios();

        }

        /// <summary>
        /// Validation reports problems by throwing, and the caller's catch shows the message. A new
        /// user needs a name, an alias, and a password that matches its confirmation.
        /// </summary>
        private void ValidarUsuario()
        {
            if (txtNombre.Text == "" || txtUsuario.Text == ""){
                throw new Exception();
            }
            if (txtContra.Password.ToString() == "" || txtContra.Password.ToString() != txtConfirmar.Password.ToString())
            {
                throw new Exception();
            }
        }

        private void ValidarEdicion()
        {
            
            if (txtNombre.Text == "" || txtUsuario.Text == "")
            {
                throw new Exception();
            }
            // When editing, the password may be left empty, but any typed password must match the
            // confirmation.
            if (txtContra.Password.ToString() != "" && txtContra.Password.ToString() != txtConfirmar.Password.ToString())
            {
                throw new Exception();
            }
        }

        private void LimpiarFormulario()
        {
            txtNombre.Text = "";
            txtUsuario.Text = "";
            txtConfirmar.Password = "";
            txtContra.Password = "";
        }

        private void DataUsuarios_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            HabilitarBotones(true);
        }

        private void HabilitarBotones(bool habilitar)
        {
            // The text color follows the enabled state: white when enabled, black when disabled.
            btnEditar.IsEnabled = btnBorrar.IsEnabled = habilitar;
            if (habilitar)
            {
                btnEditar.Foreground=btnBorrar.Foreground = Brushes.White;
            }
            else
            {
                btnEditar.Foreground = btnBorrar.Foreground = Brushes.Black;
            }
        }

        private void BtnBorrar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(MessageBox.Show("¿Seguro que deseas eliminar este usuario?", "",MessageBoxButton.YesNo,MessageBoxImage.Warning)== MessageBoxResult.Yes)
                {
                    // With no row selected the cast yields null and reading Id throws. The catch
                    // then disables both buttons.
                    BorrarDatos.Usuario((((Usuario)dataUsuarios.SelectedItem)).Id, usuario.Id);
                    ActualizarUsuarios();
                }
            }
            catch
            {
                HabilitarBotones(false);
                MessageBox.Show("No se pudo borrar el usuario.");
            }
        }

        private void BtnEditar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If no row is selected, u is null, so reading u.Alias throws and the catch below
                // runs.
                Usuario u = (Usuario)dataUsuarios.SelectedItem;

                editar = u;
                modo = "Editar";
                lbModo.Content = "Editar usuairo";
                btnAgregar.Content = "Guardar";
                LimpiarFormulario();
                txtUsuario.Text = u.Alias;
                txtNombre.Text = u.Nombre;
                // A level other than 1, 100 or 200 leaves the option buttons as they were.
                switch (u.Nivel)
                {
                    case 1:
                        rbAdmin.IsChecked = true;
                        break;
                    case 100:
                        rbMaster.IsChecked = true;
                        break;
                    case 200:
                        rbVendedor.IsChecked = true;
                        break;
                }
            }
            catch
            {
                MessageBox.Show("Error");
                btnEditar.IsEnabled = false;
            }
        }

        private void BtnBuscar_Click(object sender, RoutedEventArgs e)
        {
            // The filter runs over the cached list with a case-sensitive Contains, so empty text
            // matches every user. The query is evaluated lazily by the grid.
            IEnumerable<Usuario> usuariosBuscados = listaUsuarios.Where(usuario =>usuario.Alias.Contains(txtBusqueda.Text));
            dataUsuarios.ItemsSource = null;
            dataUsuarios.ItemsSource = usuariosBuscados;
        }

        private void TxtBusqueda_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The event args are passed as null, which BtnBuscar_Click never reads.
                BtnBuscar_Click(sender, null);
            }
        }
    }
}
