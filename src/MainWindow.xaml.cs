/*
 * Login window that fills in the remembered user name from usuario.txt. On a button click or Enter
 * in the password box, it updates that file according to the remember checkbox, then checks the
 * credentials against MySQL. The password is hashed and sent with the name to the confirmarUsuario
 * stored procedure. The first returned row supplies the name, level and label passed to MainMenu,
 * and this window then closes.
 */
using System;
using System.Data;
using System.IO;
using System.Windows;
using MySql.Data.MySqlClient;
using Lorleza.classes;

namespace Lorleza
{
    /// <summary>
    /// Lógica de interacción para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            cargarUsuario();
            this.txtVersion.Text += " " + ConnectionString.GetServer();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            login();
        }

        private void txtPassword_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
                login();
        }

        private void login()
        {
            // The remembered name is saved or cleared before the credentials are checked, so it
            // changes even when the login fails. The two calls test IsChecked == false and ==
            // true, so at most one of them acts, and a null state leaves the file untouched.
            borrarUsuario();
            recordarUsuario();

            try
            {
                string usuario = txtUsuario.Text;
                string password = txtPassword.Password;

                // The procedure receives the 64-character lowercase hex digest, never the plain
                // password.
                string passwordEncriptada = Encrypt.GetSHA256(password);

                using (MySqlConnection con = new MySqlConnection(ConnectionString.GetString()))
                {
                    con.Open();
                    MySqlDataAdapter adapter = new MySqlDataAdapter("confirmarUsuario", con);
                    adapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                    adapter.SelectCommand.Parameters.AddWithValue("_usuario", usuario);
                    adapter.SelectCommand.Parameters.AddWithValue("_pass", passwordEncriptada);

                    DataSet ds = new DataSet();
                    adapter.Fill(ds); //Toda la información se carga al Dataset de c#

                    try
                    {
                        // If the procedure returns no row, Rows[0] throws and the catch below
                        // reports wrong credentials; a non-numeric permiso_nivel ends there too.
                        // The name is read again from the row, so MainMenu gets the stored
                        // spelling.
                        usuario = ds.Tables[0].Rows[0]["usuario"].ToString();
                        int nivelUsuario = int.Parse(ds.Tables[0].Rows[0]["permiso_nivel"].ToString());
                        string permiso = ds.Tables[0].Rows[0]["permiso"].ToString();

                        MainMenu menu = new MainMenu(usuario, nivelUsuario, permiso); //Incluye los permisos disponibles para el usuario
                        menu.Show();
                        this.Close();
                    }
                    catch (Exception) //Si no puede asignar ningún usuario porque no encontró coincidencia...
                    {
                        MessageBox.Show("Usuario o contraseña incorrecta");
                    }
                }
            }
            catch (Exception ex)
            {
                // Connection and procedure errors land here and show the full exception text.
                MessageBox.Show(ex.ToString());
            }
        }

        private void cargarUsuario()
        {
            // This is a relative path, resolved against the current working directory. Only the
            // first line is read, so a file blanked by borrarUsuario fills the box with empty
            // text.
            if (!File.Exists("usuario.txt")) return;

            using (var sr = new StreamReader("usuario.txt"))
            {
                var usuario = sr.ReadLine();
                this.txtUsuario.Text = usuario;
            }
        }

        private void recordarUsuario()
        {
            if (checkRecordar.IsChecked == true)
            {
                var filePath = "usuario.txt";

                string text = txtUsuario.Text;

                // A failed write is ignored so that the login still goes ahead.
                try
                {
                    using (StreamWriter writer = new StreamWriter(filePath))
                    {
                        writer.WriteLine(text);
                    }
                }
                catch
                {
                    //Nothing
                }
            }
        }

        private void borrarUsuario()
        {
            if (checkRecordar.IsChecked == false)
            {
                var filePath = "usuario.txt";
                if (!File.Exists(filePath)) return;

                var existingFile = new StreamReader(filePath);
                string existing = existingFile.ReadLine();

                existingFile.Close();

                // The file is blanked only when it holds the name now being logged in; a different
                // remembered name is kept.
                if (existing == txtUsuario.Text)
                {
                    using (StreamWriter writer = new StreamWriter(filePath))
                    {
                        writer.WriteLine(string.Empty);
                    }
                }
            }
        }
    }
}
