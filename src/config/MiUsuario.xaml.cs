/*
 * Lets a user edit their display name and, optionally, their password. The constructor loads the
 * account for the given user, fills the fields and keeps it in usuario for the later saves. Accept
 * validates the input, saves the name, then saves a SHA-256 hash of the password if one was typed,
 * and closes the host window. The validators report failure by throwing, which the accept
 * handler's catch turns into a message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lorleza.classes;
using Lorleza.classes.funciones;

namespace Lorleza.config
{
    /// <summary>
    /// Lógica de interacción para MiUsuario.xaml
    /// </summary>
    public partial class MiUsuario : Page
    {
        Usuario usuario;
        public MiUsuario(string user)
        {
            InitializeComponent();

            try
            {
                Usuario resultado = ObtenerDatos.Usuario(user);
                usuario = resultado;
                lbUsuario.Content = resultado.Alias;
                txtNombre.Text = resultado.Nombre;
            }
            catch
            {
                MessageBox.Show("No se pudieron obtener los datos de la cuenta, favor de intentarlo más tarde.");
                // Closing is deferred to Loaded so that the page is already attached to its
                // window.
                Loaded += (s, e) => GetParents.GetParent<Window>(this).Close();
            }
        }
        
        private void BtnAceptar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ValidarNombre();
                // The password is checked before any write, so a mismatched confirmation aborts
                // before the name is saved.
                if (txtPass.Password.ToString().Length > 0) ValidarContrasena();
                GuardarDatos.GuardarNombreUsuario(usuario.Id, txtNombre.Text, usuario.Id);

                // An empty password box means the password is left unchanged.
                if (txtPass.Password.ToString().Length > 0)
                {
                    ValidarContrasena();
                    string contrasena = Encrypt.GetSHA256(txtPass.Password.ToString());
                    GuardarDatos.GuardarContrasenaUsuario(usuario.Id, contrasena, usuario.Id);
                }

                MessageBox.Show("Datos guardados con éxito");
                GetParents.GetParent<Window>(this).Close();
            }
            catch
            {
                MessageBox.Show("No fue posible guardar los cambios, favor de verificar la información");
            }
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            GetParents.GetParent<Window>(this).Close();
        }

        private void ValidarNombre()
        {
            // An empty name or one longer than 255 characters is rejected.
            if (txtNombre.Text == "" || txtNombre.Text.Length > 255)
            {
                throw new Exception();
            }
        }

        private void ValidarContrasena()
        {
            if (txtPass.Password.ToString() != txtConfir.Password.ToString())
            {
                throw new Exception();
            }
        }
    }
}
