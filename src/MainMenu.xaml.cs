/*
 * Opens after a successful login with the user's name, numeric level and permission label, and
 * launches every work area. Each menu handler builds a page and passes it to AbrirPop, which hosts
 * it in its own non-modal PopUp window, so several areas can be open at once. The level is used
 * twice: otorgarPermisos disables menu items once in the constructor, and the capture handlers
 * derive an isAdmin flag from it.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using Lorleza.classes;
using Lorleza.capturas.modificar;
using Lorleza.capturas.nueva;
using Lorleza.reportes;
using Clientes = Lorleza.config.ListaClientes;
using Usuarios = Lorleza.config.ListaUsuarios;


namespace Lorleza
{
    /// <summary>
    /// Lógica de interacción para MainMenu.xaml
    /// </summary>
    public partial class MainMenu : Window
    {
        /// <summary>
        /// Kept from the constructor so that each handler can pass the logged-in user and level on
        /// to the pages it opens.
        /// </summary>
        private string usuario;
        private int nivelUsuario;

        /// <summary>
        /// permiso is only shown in the status bar; which menus are enabled depends on nivelUsuario
        /// alone.
        /// </summary>
        public MainMenu(string usuario, int nivelUsuario, string permiso)
        {
            InitializeComponent();
            this.usuario = usuario;
            this.nivelUsuario = nivelUsuario;

            saludo.Content = "Hola " + usuario;
            lbFecha.Content = DateTime.Now.ToString("D"); //Muestra el día de forma legible
            statusPermisos.Content = permiso;

            otorgarPermisos(nivelUsuario);

            lbServer.Content = ConnectionString.GetServer();
        }

        private void Nueva_Click(object sender, RoutedEventArgs e)
        {
            // Only level 1 counts as admin; levels 200 and 100 both give false.
            bool isAdmin = nivelUsuario == 1;
            PopUp popUpNueva = new PopUp(new NuevaCaptura(usuario, isAdmin)); //Le pasa el usuario que capturó
            popUpNueva.Show();
        }

        private void Pendientes_Click(object sender, RoutedEventArgs e)
        {
            bool isAdmin = nivelUsuario == 1;
            // Opens the same page type as Modificar_Click; the extra true argument is the only
            // difference between the two entries.
            AbrirPop(new ListaCapturas(usuario, isAdmin, true));
        }

        private void Modificar_Click(object sender, RoutedEventArgs e)
        {
            bool isAdmin = nivelUsuario == 1;
            AbrirPop(new ListaCapturas(usuario, isAdmin));
        }

        private void Reportes_Click(object sender, RoutedEventArgs e)
        {
            // PopUp widens its frame to 1292 once loaded when MinWidth is above 1000, so passing
            // 1300 gives this page the wide layout. Pages opened through the one-argument overload
            // keep the default size.
            AbrirPop(new Reporte(), 1300);
        }

        private void ReporteAnalitico_Click(object sender, RoutedEventArgs e)
        {
            AbrirPop(new Analitico());
        }

        private void Proveedores_Click(object sender, RoutedEventArgs e)
        {
            AbrirPop(new Proveedores(usuario));
        }

        private void Bitacoras_Click(object sender, RoutedEventArgs e)
        {
            AbrirPop(new BitacoraPage());
        }

        private void MiUsuario(object sender, RoutedEventArgs e)
        {
            AbrirPop(new config.MiUsuario(usuario));
        }

        private void Usuarios(object sender, RoutedEventArgs e)
        {
            AbrirPop(new Usuarios(usuario));
        }

        private void Clientes(object sender, RoutedEventArgs e)
        {
            AbrirPop(new Clientes(usuario));
        }

        private void AgregarProveedor(object sender, RoutedEventArgs e)
        {
            AbrirPop(new config.NuevoProveedor(usuario), 1300);
        }

        private void AgregarServicio(object sender, RoutedEventArgs e)
        {
            AbrirPop(new config.NuevaTarifa(usuario));
        }

        private void Formatos(object sender, RoutedEventArgs e)
        {
            AbrirPop(new config.Formatos());
        }

        private void AbrirPop(System.Windows.Controls.Page page)
        {
            PopUp popUp = new PopUp(page);
            popUp.Show();
        }

        private void AbrirPop(System.Windows.Controls.Page page, int width)
        {
            PopUp popUp = new PopUp(page);
            popUp.MinWidth = width;
            popUp.Show();
        }

        /// <summary>
        /// Level 1 matches no restriction. Level 200 loses reports, analytics, users, suppliers,
        /// tariffs and formats. Level 100 loses new and pending captures, users and formats. A
        /// level that matches no case leaves every item enabled.
        /// </summary>
        private void otorgarPermisos(int nivelUsuario)
        {
            switch (nivelUsuario)
            {
                case 1: //Admin
                    break;
                case 200: //Manager
                    menuReportes.IsEnabled = menuReporteAnalitico.IsEnabled = menuUsuarios.IsEnabled =
                    menuProveedor.IsEnabled = menuTarifa.IsEnabled = menuFormatos.IsEnabled = false;
                    break;
                case 100: //Asistente
                    menuNueva.IsEnabled = menuPendientes.IsEnabled = menuUsuarios.IsEnabled = menuFormatos.IsEnabled = false;
                    break;
            }
        }
    }
}
